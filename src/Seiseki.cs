/*
 * Shows report text in a read-only, multi-line box inside a topmost dialog, with buttons to copy
 * the text to the clipboard or write it to a text file. Closing is intercepted and the form is
 * only hidden, so one instance can be shown again with its text and save dialog kept.
 */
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
		private System.Windows.Forms.TextBox textBox_seiseki;
		private System.Windows.Forms.Button button_close;
		private System.Windows.Forms.Button button_copy;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Button button_save;

		/// <summary>
		/// One dialog is reused for every save, and SaveFile sets its file name, filter and title
		/// again before each showing.
		/// </summary>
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
			this.textBox_seiseki = new System.Windows.Forms.TextBox();
			this.button_close = new System.Windows.Forms.Button();
			this.button_copy = new System.Windows.Forms.Button();
			this.button_save = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// textBox_seiseki
			// 
			this.textBox_seiseki.Cursor = System.Windows.Forms.Cursors.Default;
			this.textBox_seiseki.Location = new System.Drawing.Point(8, 8);
			this.textBox_seiseki.Multiline = true;
			this.textBox_seiseki.Name = "textBox_seiseki";
			this.textBox_seiseki.ReadOnly = true;
			this.textBox_seiseki.Size = new System.Drawing.Size(440, 392);
			this.textBox_seiseki.TabIndex = 1;
			this.textBox_seiseki.Text = "実装中です。";
			// 
			// button_close
			// 
			this.button_close.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button_close.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.button_close.Location = new System.Drawing.Point(360, 408);
			this.button_close.Name = "button_close";
			this.button_close.TabIndex = 2;
			this.button_close.Text = "閉じる";
			this.button_close.Click += new System.EventHandler(this.button_close_Click);
			// 
			// button_copy
			// 
			this.button_copy.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button_copy.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.button_copy.Location = new System.Drawing.Point(272, 408);
			this.button_copy.Name = "button_copy";
			this.button_copy.TabIndex = 3;
			this.button_copy.Text = "内容をコピー";
			this.button_copy.Click += new System.EventHandler(this.button_copy_Click);
			// 
			// button_save
			// 
			this.button_save.CausesValidation = false;
			this.button_save.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button_save.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.button_save.Location = new System.Drawing.Point(184, 408);
			this.button_save.Name = "button_save";
			this.button_save.TabIndex = 4;
			this.button_save.Text = "テキスト出力";
			this.button_save.Click += new System.EventHandler(this.button_save_Click);
			// 
			// Seiseki
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(456, 438);
			this.Controls.Add(this.button_save);
			this.Controls.Add(this.button_copy);
			this.Controls.Add(this.button_close);
			this.Controls.Add(this.textBox_seiseki);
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

		private void button_close_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void Seiseki_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Cancelling the close and hiding keeps the form alive, and both the close button and
			// the title-bar close end up here.
			e.Cancel = true;
			this.Hide();
		}

		private void button_copy_Click(object sender, System.EventArgs e)
		{
			// The true argument keeps the text on the clipboard after the application exits.
			Clipboard.SetDataObject(this.textBox_seiseki.Text, true);
			MessageBox.Show("クリップボードにコピーしました！", "内容をコピー");
		}

		private void button_save_Click(object sender, System.EventArgs e)
		{
			SaveFile();
		}

		void SaveFile()
		{
			this.sfd.FileName = "単語覚えらー総合成績";
			this.sfd.Filter = "テキスト文章(.txt)|*.txt";
			this.sfd.FilterIndex = 1;
			this.sfd.Title = "保存先のファイルを選択してください";
			this.sfd.OverwritePrompt = true;
			this.sfd.CheckPathExists = true;

			// If the user cancels the dialog, no file is opened or written.
			if ( sfd.ShowDialog() == DialogResult.OK )
			{
				// Passing false overwrites rather than appends, since the dialog's overwrite
				// prompt has already confirmed replacing an existing file, and the text is written
				// with code page 932.
				StreamWriter sw = new StreamWriter(sfd.FileName, 
					false, System.Text.Encoding.GetEncoding(932));

				sw.WriteLine(textBox_seiseki.Text);

				sw.Close();
			}
		}	
	}
}
