/*
 * Edits training settings and pushes most changes straight to the shared TableControl and
 * TrainWindow as each control changes, not on apply. The constructor loads its starting values
 * from a SettingRecorder.SettingWindowParams, sets the table's arrange and Enter modes directly,
 * then sets the checkboxes, whose change handlers may write the same values again. The time limit,
 * cell order, pause flag and font are read back through properties, and closing only hides the
 * form so the instance and its state persist.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace tangooboera_
{
	/// <summary>
	/// SettingWindow の概要の説明です。
	/// </summary>
	public class SettingWindow : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBox_timelimit;
		private System.Windows.Forms.TrackBar trackBar_timelimit;
		private System.Windows.Forms.CheckBox checkBox_cellorder_left_right;
		private System.Windows.Forms.CheckBox checkBox_enter_down;
		private TableControl tcontrol;
		private System.Windows.Forms.FontDialog fontDialog1;
		private System.Windows.Forms.Button button_changefont;
		private System.Windows.Forms.TextBox textBox_currentFont;
		private System.Windows.Forms.Button button_apply;
		private System.Windows.Forms.CheckBox checkBox_pause;
		private TrainWindow trainWindow;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		public SettingWindow(SettingRecorder.SettingWindowParams swp, TableControl tcontrol, TrainWindow trainWindow)
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();

			this.tcontrol = tcontrol;
			this.trainWindow = trainWindow;
			// Value must lie in the trackbar's 1 to 5 range or TrackBar throws, and setting it
			// raises no Scroll, so ChangeTimeLimit is called to fill the text box.
			this.trackBar_timelimit.Value = swp.timeLimit;
			this.ChangeTimeLimit();

			// Set directly because assigning Checked below raises CheckedChanged only when the
			// value differs from unchecked, so a Vert mode would leave the handler unrun.
			tcontrol.ArrangeMode = swp.arrangeMode;
			tcontrol.EE = swp.ee;
			this.checkBox_cellorder_left_right.Checked = swp.arrangeMode == TableControl.ArrangeModeEnum.Horz;
			this.checkBox_enter_down.Checked = swp.ee == TableControl.EnterEnum.Tate;
			this.checkBox_pause.Checked = swp.removePause;
			
			// UpdateFontText also hands a clone of this font to the table, so the table gets its
			// font at construction.
			fontDialog1.Font = swp.tableFont;
			UpdateFontText();
		}

		public System.Drawing.Font TableFont
		{
			get
			{
				return fontDialog1.Font;
			}
		}
		public bool RemovePause
		{
			get
			{
				return checkBox_pause.Checked;
			}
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SettingWindow));
			this.trackBar_timelimit = new System.Windows.Forms.TrackBar();
			this.label1 = new System.Windows.Forms.Label();
			this.textBox_timelimit = new System.Windows.Forms.TextBox();
			this.button_apply = new System.Windows.Forms.Button();
			this.checkBox_cellorder_left_right = new System.Windows.Forms.CheckBox();
			this.checkBox_pause = new System.Windows.Forms.CheckBox();
			this.checkBox_enter_down = new System.Windows.Forms.CheckBox();
			this.fontDialog1 = new System.Windows.Forms.FontDialog();
			this.button_changefont = new System.Windows.Forms.Button();
			this.textBox_currentFont = new System.Windows.Forms.TextBox();
			((System.ComponentModel.ISupportInitialize)(this.trackBar_timelimit)).BeginInit();
			this.SuspendLayout();
			// 
			// trackBar_timelimit
			// 
			this.trackBar_timelimit.LargeChange = 1;
			this.trackBar_timelimit.Location = new System.Drawing.Point(80, 32);
			this.trackBar_timelimit.Maximum = 5;
			this.trackBar_timelimit.Minimum = 1;
			this.trackBar_timelimit.Name = "trackBar_timelimit";
			this.trackBar_timelimit.Size = new System.Drawing.Size(136, 45);
			this.trackBar_timelimit.TabIndex = 0;
			this.trackBar_timelimit.Value = 3;
			this.trackBar_timelimit.Scroll += new System.EventHandler(this.trackBar_timelimit_Scroll);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(24, 40);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(56, 16);
			this.label1.TabIndex = 1;
			this.label1.Text = "制限時間";
			// 
			// textBox_timelimit
			// 
			this.textBox_timelimit.Location = new System.Drawing.Point(224, 40);
			this.textBox_timelimit.Name = "textBox_timelimit";
			this.textBox_timelimit.ReadOnly = true;
			this.textBox_timelimit.Size = new System.Drawing.Size(56, 19);
			this.textBox_timelimit.TabIndex = 2;
			this.textBox_timelimit.TabStop = false;
			this.textBox_timelimit.Text = "";
			// 
			// button_apply
			// 
			this.button_apply.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.button_apply.Location = new System.Drawing.Point(120, 232);
			this.button_apply.Name = "button_apply";
			this.button_apply.Size = new System.Drawing.Size(56, 24);
			this.button_apply.TabIndex = 3;
			this.button_apply.Text = "適用";
			this.button_apply.Click += new System.EventHandler(this.button_apply_Click);
			// 
			// checkBox_cellorder_left_right
			// 
			this.checkBox_cellorder_left_right.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.checkBox_cellorder_left_right.Location = new System.Drawing.Point(25, 100);
			this.checkBox_cellorder_left_right.Name = "checkBox_cellorder_left_right";
			this.checkBox_cellorder_left_right.Size = new System.Drawing.Size(248, 15);
			this.checkBox_cellorder_left_right.TabIndex = 4;
			this.checkBox_cellorder_left_right.Text = "セル順序を横優先にする";
			this.checkBox_cellorder_left_right.CheckedChanged += new System.EventHandler(this.checkBox_cellorder_left_right_CheckedChanged);
			// 
			// checkBox_pause
			// 
			this.checkBox_pause.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.checkBox_pause.Location = new System.Drawing.Point(25, 125);
			this.checkBox_pause.Name = "checkBox_pause";
			this.checkBox_pause.Size = new System.Drawing.Size(136, 15);
			this.checkBox_pause.TabIndex = 5;
			this.checkBox_pause.Text = "ポーズ機能オフ";
			this.checkBox_pause.CheckedChanged += new System.EventHandler(this.checkBox_pause_CheckedChanged);
			// 
			// checkBox_enter_down
			// 
			this.checkBox_enter_down.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.checkBox_enter_down.Location = new System.Drawing.Point(25, 150);
			this.checkBox_enter_down.Name = "checkBox_enter_down";
			this.checkBox_enter_down.Size = new System.Drawing.Size(128, 15);
			this.checkBox_enter_down.TabIndex = 6;
			this.checkBox_enter_down.Text = "Enterを縦に動かす";
			this.checkBox_enter_down.CheckedChanged += new System.EventHandler(this.checkBox_enter_down_CheckedChanged);
			// 
			// button_changefont
			// 
			this.button_changefont.Location = new System.Drawing.Point(224, 176);
			this.button_changefont.Name = "button_changefont";
			this.button_changefont.Size = new System.Drawing.Size(72, 24);
			this.button_changefont.TabIndex = 7;
			this.button_changefont.Text = "フォント変更";
			this.button_changefont.Click += new System.EventHandler(this.button_changefont_Click);
			// 
			// textBox_currentFont
			// 
			this.textBox_currentFont.Location = new System.Drawing.Point(8, 176);
			this.textBox_currentFont.Name = "textBox_currentFont";
			this.textBox_currentFont.ReadOnly = true;
			this.textBox_currentFont.Size = new System.Drawing.Size(200, 19);
			this.textBox_currentFont.TabIndex = 8;
			this.textBox_currentFont.Text = "";
			// 
			// SettingWindow
			// 
			this.AcceptButton = this.button_apply;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(310, 326);
			this.ControlBox = false;
			this.Controls.Add(this.textBox_currentFont);
			this.Controls.Add(this.button_changefont);
			this.Controls.Add(this.checkBox_enter_down);
			this.Controls.Add(this.checkBox_pause);
			this.Controls.Add(this.checkBox_cellorder_left_right);
			this.Controls.Add(this.button_apply);
			this.Controls.Add(this.textBox_timelimit);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.trackBar_timelimit);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(312, 328);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(312, 328);
			this.Name = "SettingWindow";
			this.ShowInTaskbar = false;
			this.Text = "設定";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.SettingWindow_Closing);
			this.Load += new System.EventHandler(this.SettingWindow_Load);
			((System.ComponentModel.ISupportInitialize)(this.trackBar_timelimit)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		void ChangeTimeLimit()
		{
			// A trackbar value of 3 is shown as "3秒".
			this.textBox_timelimit.Text = 
				this.trackBar_timelimit.Value.ToString() + "秒";
		}
		void EnterArrange()
		{
		}

		/// <summary>
		/// Read live from the trackbar, so it reflects the latest scroll and lies between 1 and 5.
		/// </summary>
		public int TimeLimit
		{
			get
			{
				return this.trackBar_timelimit.Value;			
			}
		}

		/// <summary>
		/// True when the horizontal-first cell order box is checked, which matches
		/// ArrangeModeEnum.Horz on the table.
		/// </summary>
		public bool RightDown
		{
			get
			{
				return this.checkBox_cellorder_left_right.Checked;			
			}
		}
		private void trackBar_timelimit_Scroll(object sender, System.EventArgs e)
		{
			System.Windows.Forms.Application.EnableVisualStyles();
			ChangeTimeLimit();
		}

		private void SettingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Hidden instead of closed so the settings and held references survive, and the apply
			// button reaches here through Close.
			e.Cancel = true;
			this.Hide();
		}

		private void button_apply_Click(object sender, System.EventArgs e)
		{
			System.Windows.Forms.Application.EnableVisualStyles();
			this.Close();
		}

		private void SettingWindow_Load(object sender, System.EventArgs e)
		{
		
		}

		private void checkBox_cellorder_left_right_CheckedChanged(object sender, System.EventArgs e)
		{
			System.Windows.Forms.Application.EnableVisualStyles();
			// Checked selects Horz, unchecked selects Vert, and the change applies at once.
			this.tcontrol.ArrangeMode = 
				this.checkBox_cellorder_left_right.Checked ? 
				TableControl.ArrangeModeEnum.Horz :
				TableControl.ArrangeModeEnum.Vert;
		}

		private void checkBox_enter_down_CheckedChanged(object sender, System.EventArgs e)
		{
			System.Windows.Forms.Application.EnableVisualStyles();
			// Checked selects Tate, unchecked selects Yoko.
			tcontrol.EE = checkBox_enter_down.Checked? TableControl.EnterEnum.Tate : TableControl.EnterEnum.Yoko;
		}

		private void checkBox_pause_CheckedChanged(object sender, System.EventArgs e)
		{
			// The train window's pause flag is set only here, so it follows the box only when the
			// box changes.
			this.trainWindow.RemovePause = this.checkBox_pause.Checked;
		}
		void UpdateFontText()
		{
			// Only the family name and point size are shown, so a style change such as bold does
			// not alter this text.
			textBox_currentFont.Text = string.Format("{0}, {1}pt", 
				fontDialog1.Font.FontFamily.Name,
				fontDialog1.Font.Size);
			// A copy, since Mono's FontDialog disposes its own font when another one is chosen.
			tcontrol.TableFont = (System.Drawing.Font)fontDialog1.Font.Clone();
		}
		private void button_changefont_Click(object sender, System.EventArgs e)
		{
			// A cancelled dialog leaves both the shown text and the table font unchanged.
			if (fontDialog1.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
			{
				UpdateFontText();
			}
		}
	}
}
