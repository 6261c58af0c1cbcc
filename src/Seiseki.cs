using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Text;

namespace tangooboera_
{
	/// <summary>
	/// Seiseki の概要の説明です。
	/// </summary>
	public class Seiseki : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Button button3;

		private System.Windows.Forms.SaveFileDialog sfd = new SaveFileDialog(); 

		public Seiseki()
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
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.button3 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// textBox1
			// 
			this.textBox1.Cursor = System.Windows.Forms.Cursors.Default;
			this.textBox1.Location = new System.Drawing.Point(8, 8);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			this.textBox1.Size = new System.Drawing.Size(440, 392);
			this.textBox1.TabIndex = 1;
			this.textBox1.Text = "実装中です。";
			// 
			// button1
			// 
			this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.button1.Location = new System.Drawing.Point(360, 408);
			this.button1.Name = "button1";
			this.button1.TabIndex = 2;
			this.button1.Text = "閉じる";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button2
			// 
			this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button2.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.button2.Location = new System.Drawing.Point(272, 408);
			this.button2.Name = "button2";
			this.button2.TabIndex = 3;
			this.button2.Text = "内容をコピー";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// button3
			// 
			this.button3.CausesValidation = false;
			this.button3.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button3.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.button3.Location = new System.Drawing.Point(184, 408);
			this.button3.Name = "button3";
			this.button3.TabIndex = 4;
			this.button3.Text = "テキスト出力";
			this.button3.Click += new System.EventHandler(this.button3_Click);
			// 
			// Seiseki
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(456, 438);
			this.Controls.Add(this.button3);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.textBox1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Seiseki";
			this.ShowInTaskbar = false;
			this.Text = "総合成績";
			this.TopMost = true;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Seiseki_Closing);
			this.ResumeLayout(false);
		}
		#endregion

		private void button1_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void Seiseki_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			e.Cancel = true;
			this.Hide();
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			// Passing true keeps the copied text on the clipboard after the program exits.
			Clipboard.SetDataObject(this.textBox1.Text, true);
			MessageBox.Show("クリップボードにコピーしました！", "内容をコピー");
		}

		private void button3_Click(object sender, System.EventArgs e)
		{
			SaveFile();
		}

		void SaveFile()
		{
			// Only a suggested name; the filter offers just .txt files, and replacing an existing
			// file asks the learner first.
			this.sfd.FileName = "単語覚えらー総合成績";
			this.sfd.Filter = "テキスト文章(.txt)|*.txt";
			this.sfd.FilterIndex = 1;
			this.sfd.Title = "保存先のファイルを選択してください";
			this.sfd.OverwritePrompt = true;
			this.sfd.CheckPathExists = true;

			if ( sfd.ShowDialog() == DialogResult.OK )
			{
				// Code page 932 is Shift-JIS; false replaces any existing file instead of
				// appending to it.
				StreamWriter sw = new StreamWriter(sfd.FileName, 
					false, System.Text.Encoding.GetEncoding(932));

				// WriteLine adds one line break after the text.
				sw.WriteLine(textBox1.Text);

				sw.Close();
			}
		}	
	}
}
