using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace tangooboera_
{
	/// <summary>
	/// 読み込み中の進み具合を示し、中止ボタンで読み込みを止めるウィンドウです。
	/// </summary>
	public class WaitingProcessSplash : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button button_stop;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		public event EventHandler StopLoading;

		public WaitingProcessSplash()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.button_stop = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(232, 24);
			this.label1.TabIndex = 0;
			this.label1.Text = "読み込み中です。";
			// 
			// button_stop
			// 
			this.button_stop.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.button_stop.Location = new System.Drawing.Point(96, 44);
			this.button_stop.Name = "button_stop";
			this.button_stop.Size = new System.Drawing.Size(72, 24);
			this.button_stop.TabIndex = 1;
			this.button_stop.Text = "中止";
			this.button_stop.Click += new System.EventHandler(this.button_stop_Click);
			// 
			// WaitingProcessSplash
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(264, 112);
			this.ControlBox = false;
			this.Controls.Add(this.button_stop);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "WaitingProcessSplash";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "読み込み中";
			this.ResumeLayout(false);
		}
		#endregion

		public void Start(int wordsToRead)
		{
			Progress(0, wordsToRead);
			this.Show();
		}

		public void Progress(int countWords, int wordsToRead)
		{
			// The total is shown only when it is known, that is, not -1.
			if ( wordsToRead != -1 )
				this.label1.Text = string.Format("{0} / {1} 語を読み込みました。", countWords, wordsToRead);
			else
				this.label1.Text = string.Format("{0} 語を読み込みました。", countWords);
		}

		public void Finish()
		{
			this.Hide();
		}

		private void button_stop_Click(object sender, System.EventArgs e)
		{
			if ( StopLoading != null )
				StopLoading(this, e);
		}
	}
}
