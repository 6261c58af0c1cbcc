using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace tangooboera_
{
	/// <summary>
	/// 単語表を表示するメインウィンドウです。
	/// </summary>
	public class TrainWindow : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem_file;
		private System.Windows.Forms.MenuItem menuItem_new;
		private System.Windows.Forms.MenuItem menuItem_open;
		private System.Windows.Forms.MenuItem menuItem_save;
		private System.Windows.Forms.MenuItem menuItem_separator;
		private System.Windows.Forms.MenuItem menuItem_exit;
		private System.Windows.Forms.MenuItem menuItem_tool;
		private System.Windows.Forms.MenuItem menuItem_setting;
		private System.Windows.Forms.MenuItem menuItem_seiseki;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button button_prevpage;
		private System.Windows.Forms.Label label_page;
		private System.Windows.Forms.Button button_nextpage;
		private System.Windows.Forms.TextBox textBox_search;
		private System.Windows.Forms.Button button_searchnext;
		private System.Windows.Forms.Button button_searchprev;
		private System.Windows.Forms.TabControl tabControl1;
		private ExTabPage tabPage1;
		private TableControl table;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		private SettingRecorder settingRecorder;
		private SettingWindow settingWindow;
		private Seiseki seiseki = new Seiseki();
		private bool removePause = false;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		public TrainWindow()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();

			this.Text = string.Format("単語覚えらー {0}.{1}.{2}", misc.Version[0], misc.Version[1], misc.Version[2]);
		}

		public bool RemovePause
		{
			get { return removePause; }
			set { removePause = value; }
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
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem_file = new System.Windows.Forms.MenuItem();
			this.menuItem_new = new System.Windows.Forms.MenuItem();
			this.menuItem_open = new System.Windows.Forms.MenuItem();
			this.menuItem_save = new System.Windows.Forms.MenuItem();
			this.menuItem_separator = new System.Windows.Forms.MenuItem();
			this.menuItem_exit = new System.Windows.Forms.MenuItem();
			this.menuItem_tool = new System.Windows.Forms.MenuItem();
			this.menuItem_setting = new System.Windows.Forms.MenuItem();
			this.menuItem_seiseki = new System.Windows.Forms.MenuItem();
			this.panel1 = new System.Windows.Forms.Panel();
			this.button_prevpage = new System.Windows.Forms.Button();
			this.label_page = new System.Windows.Forms.Label();
			this.button_nextpage = new System.Windows.Forms.Button();
			this.textBox_search = new System.Windows.Forms.TextBox();
			this.button_searchnext = new System.Windows.Forms.Button();
			this.button_searchprev = new System.Windows.Forms.Button();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPage1 = new ExTabPage();
			this.table = new TableControl();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.panel1.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuItem_file,
				this.menuItem_tool});
			// 
			// menuItem_file
			// 
			this.menuItem_file.Index = 0;
			this.menuItem_file.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuItem_new,
				this.menuItem_open,
				this.menuItem_save,
				this.menuItem_separator,
				this.menuItem_exit});
			this.menuItem_file.Text = "ファイル(&F)";
			// 
			// menuItem_new
			// 
			this.menuItem_new.Index = 0;
			this.menuItem_new.Text = "新規(&N)";
			this.menuItem_new.Click += new System.EventHandler(this.menuItem_new_Click);
			// 
			// menuItem_open
			// 
			this.menuItem_open.Index = 1;
			this.menuItem_open.Text = "開く(&O)...";
			this.menuItem_open.Click += new System.EventHandler(this.menuItem_open_Click);
			// 
			// menuItem_save
			// 
			this.menuItem_save.Index = 2;
			this.menuItem_save.Text = "保存(&S)...";
			this.menuItem_save.Click += new System.EventHandler(this.menuItem_save_Click);
			// 
			// menuItem_separator
			// 
			this.menuItem_separator.Index = 3;
			this.menuItem_separator.Text = "-";
			// 
			// menuItem_exit
			// 
			this.menuItem_exit.Index = 4;
			this.menuItem_exit.Text = "終了(&X)";
			this.menuItem_exit.Click += new System.EventHandler(this.menuItem_exit_Click);
			// 
			// menuItem_tool
			// 
			this.menuItem_tool.Index = 1;
			this.menuItem_tool.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuItem_setting,
				this.menuItem_seiseki});
			this.menuItem_tool.Text = "ツール(&T)";
			// 
			// menuItem_setting
			// 
			this.menuItem_setting.Index = 0;
			this.menuItem_setting.Text = "設定(&S)...";
			this.menuItem_setting.Click += new System.EventHandler(this.menuItem_setting_Click);
			// 
			// menuItem_seiseki
			// 
			this.menuItem_seiseki.Index = 1;
			this.menuItem_seiseki.Text = "総合成績(&R)...";
			this.menuItem_seiseki.Click += new System.EventHandler(this.menuItem_seiseki_Click);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.button_searchprev);
			this.panel1.Controls.Add(this.button_searchnext);
			this.panel1.Controls.Add(this.textBox_search);
			this.panel1.Controls.Add(this.button_nextpage);
			this.panel1.Controls.Add(this.label_page);
			this.panel1.Controls.Add(this.button_prevpage);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(792, 32);
			this.panel1.TabIndex = 0;
			// 
			// button_prevpage
			// 
			this.button_prevpage.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.button_prevpage.Location = new System.Drawing.Point(8, 4);
			this.button_prevpage.Name = "button_prevpage";
			this.button_prevpage.Size = new System.Drawing.Size(80, 24);
			this.button_prevpage.TabIndex = 0;
			this.button_prevpage.Text = "前のページ";
			this.button_prevpage.Click += new System.EventHandler(this.button_prevpage_Click);
			// 
			// label_page
			// 
			this.label_page.Location = new System.Drawing.Point(96, 8);
			this.label_page.Name = "label_page";
			this.label_page.Size = new System.Drawing.Size(88, 16);
			this.label_page.TabIndex = 1;
			this.label_page.Text = "1 / 1 ページ";
			this.label_page.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// button_nextpage
			// 
			this.button_nextpage.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.button_nextpage.Location = new System.Drawing.Point(192, 4);
			this.button_nextpage.Name = "button_nextpage";
			this.button_nextpage.Size = new System.Drawing.Size(80, 24);
			this.button_nextpage.TabIndex = 2;
			this.button_nextpage.Text = "次のページ";
			this.button_nextpage.Click += new System.EventHandler(this.button_nextpage_Click);
			// 
			// textBox_search
			// 
			this.textBox_search.Location = new System.Drawing.Point(296, 6);
			this.textBox_search.Name = "textBox_search";
			this.textBox_search.Size = new System.Drawing.Size(160, 19);
			this.textBox_search.TabIndex = 3;
			this.textBox_search.Text = "";
			// 
			// button_searchnext
			// 
			this.button_searchnext.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.button_searchnext.Location = new System.Drawing.Point(464, 4);
			this.button_searchnext.Name = "button_searchnext";
			this.button_searchnext.Size = new System.Drawing.Size(72, 24);
			this.button_searchnext.TabIndex = 4;
			this.button_searchnext.Text = "次を検索";
			this.button_searchnext.Click += new System.EventHandler(this.button_searchnext_Click);
			// 
			// button_searchprev
			// 
			this.button_searchprev.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.button_searchprev.Location = new System.Drawing.Point(544, 4);
			this.button_searchprev.Name = "button_searchprev";
			this.button_searchprev.Size = new System.Drawing.Size(72, 24);
			this.button_searchprev.TabIndex = 5;
			this.button_searchprev.Text = "前を検索";
			this.button_searchprev.Click += new System.EventHandler(this.button_searchprev_Click);
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabPage1);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Location = new System.Drawing.Point(0, 32);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(792, 441);
			this.tabControl1.TabIndex = 1;
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.table);
			this.tabPage1.Location = new System.Drawing.Point(4, 21);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Size = new System.Drawing.Size(784, 416);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "単語帳";
			// 
			// table
			// 
			this.table.Dock = System.Windows.Forms.DockStyle.Fill;
			this.table.Location = new System.Drawing.Point(0, 0);
			this.table.Name = "table";
			this.table.Size = new System.Drawing.Size(784, 416);
			this.table.TabIndex = 0;
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.Filter = "CSV (*.csv)|*.csv|ORZ (*.orz)|*.orz|PDIC辞書 LearnOffの単語 (*.dic)|*.dic|PDIC辞書 すべての単語 (*.dic)|*.dic|PDIC一行テキスト (*.txt)|*.txt";
			this.openFileDialog1.Title = "開くファイルを選択してください";
			// 
			// saveFileDialog1
			// 
			this.saveFileDialog1.Filter = "CSV (*.csv)|*.csv|ORZ (*.orz)|*.orz";
			this.saveFileDialog1.FilterIndex = 2;
			this.saveFileDialog1.Title = "保存先のファイルを選択してください";
			// 
			// TrainWindow
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(792, 473);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.panel1);
			this.Menu = this.mainMenu1;
			this.Name = "TrainWindow";
			this.Text = "単語覚えらー";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.TrainWindow_Closing);
			this.Load += new System.EventHandler(this.TrainWindow_Load);
			this.panel1.ResumeLayout(false);
			this.tabControl1.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// アプリケーションのメイン エントリ ポイントです。
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new TrainWindow());
		}

		private void TrainWindow_Load(object sender, System.EventArgs e)
		{
			// SettingWindow applies the saved modes and font to the table's cells, which the
			// table makes when it is laid out.
			settingRecorder = new SettingRecorder(this.Font);
			settingWindow = new SettingWindow(settingRecorder.LoadSettingWindowParams(), table, this);
			// The page label follows every move and load, a load ending on the table's timer.
			Application.Idle += new EventHandler(this.Application_Idle);
		}

		private void TrainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			Application.Idle -= new EventHandler(this.Application_Idle);
			settingRecorder.SaveSettingWindowParams(new SettingRecorder.SettingWindowParams(settingWindow, table));
		}

		private void Application_Idle(object sender, System.EventArgs e)
		{
			this.label_page.Text = string.Format("{0} / {1} ページ", table.CurrentPage+1, table.Pages);
		}

		private void menuItem_new_Click(object sender, System.EventArgs e)
		{
			table.ClearAll();
		}

		private void menuItem_open_Click(object sender, System.EventArgs e)
		{
			// The filter lists TableControl.Format in its order.
			if ( openFileDialog1.ShowDialog(this) == DialogResult.OK )
			{
				table.LoadData(openFileDialog1.FileName, (TableControl.Format)(openFileDialog1.FilterIndex-1));
			}
		}

		private void menuItem_save_Click(object sender, System.EventArgs e)
		{
			if ( saveFileDialog1.ShowDialog(this) == DialogResult.OK )
			{
				table.SaveData(saveFileDialog1.FileName, (TableControl.Format)(saveFileDialog1.FilterIndex-1));
			}
		}

		private void menuItem_exit_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void menuItem_setting_Click(object sender, System.EventArgs e)
		{
			settingWindow.Show();
		}

		private void menuItem_seiseki_Click(object sender, System.EventArgs e)
		{
			seiseki.Show();
		}

		private void button_prevpage_Click(object sender, System.EventArgs e)
		{
			table.MovePrevPage();
		}

		private void button_nextpage_Click(object sender, System.EventArgs e)
		{
			table.MoveNextPage();
		}

		void SetRetriever()
		{
			if ( textBox_search.Text != table.KeyCurrentRetrieve )
				table.SetRetriever(textBox_search.Text);
		}

		private void button_searchnext_Click(object sender, System.EventArgs e)
		{
			SetRetriever();
			table.RetrieveNext();
		}

		private void button_searchprev_Click(object sender, System.EventArgs e)
		{
			SetRetriever();
			table.RetrievePrev();
		}
	}
}
