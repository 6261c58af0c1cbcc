/*
 * End-to-end tests that open a TrainWindow or a bare KeyTable and drive it through menus, buttons,
 * keys and grid edits. They then check the SourceGrid2 cells, the page data and the files that
 * come out. Loads go through TestUtil.Load, which waits until the WaitingProcessSplash form has
 * gone, so each assertion sees a finished job. Books are written fresh into the test folder: a
 * two-page ORZ, PDIC dictionaries from PdicWriter, CSV and one-line text. The settings XML is
 * written before a window starts, so the window reads it on start. Each test closes or disposes
 * its form, so later tests find no stale window among Application.OpenForms.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Xunit;

using tangooboera_.Database;

namespace tangooboera_.Tests
{
	/// <summary>
	/// One short test a job, through the windows as the program joins them.
	/// </summary>
	public class JobTests
	{
		/// <summary>
		/// Searches the control tree depth first and returns the first control of the type. A child
		/// is checked before that child's own children. Returns null when nothing matches.
		/// </summary>
		static Control Find(Control parent, Type type)
		{
			foreach (Control c in parent.Controls)
			{
				if (type.IsInstanceOfType(c)) return c;
				Control found = Find(c, type);
				if (found != null) return found;
			}
			return null;
		}

		/// <summary>
		/// Only visible forms count, so a dialog that is hidden but not disposed is not returned.
		/// </summary>
		static Form Shown(Type type)
		{
			foreach (Form f in Application.OpenForms)
				if (type.IsInstanceOfType(f) && f.Visible) return f;
			return null;
		}

		/// <summary>
		/// Shows the window and pumps messages until it is visible, so the table and its grid exist
		/// before the TableControl is looked up.
		/// </summary>
		static TrainWindow Start(out TableControl table)
		{
			TrainWindow w = new TrainWindow();
			w.Show();
			TestUtil.Pump(delegate { return w.Visible; });
			table = (TableControl)Find(w, typeof(TableControl));
			return w;
		}

		/// <summary>
		/// Overwrites the settings file the window reads at start. The font is written as family,
		/// size and four flags; an empty font string is written as it is.
		/// </summary>
		static void WriteSettings(string arrange, string enter, string font)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(TestUtil.SettingsFile));
			File.WriteAllText(TestUtil.SettingsFile, "<TangoOboera><SettingWindow><TimeLimit>4</TimeLimit><ArrangeMode>" + arrange
				+ "</ArrangeMode><EnterEnum>" + enter + "</EnterEnum><RemovePause>False</RemovePause><TableFont>" + font
				+ "</TableFont></SettingWindow></TangoOboera>");
		}

		/// <summary>
		/// Page 1: word0..word49, page 2: extra0 and extra1, in Shift-JIS.
		/// </summary>
		static string TwoPageOrz()
		{
			// Each page opens with its test count line: 3 for page 1 and 1 for page 2. The 50
			// words fill page 1, so extra0 starts page 2.
			StringBuilder sb = new StringBuilder("3\r\n");
			for (int i = 0; i < 50; i++) sb.AppendFormat("word{0},意味{0},oxxo\r\n", i);
			sb.Append("1\r\nextra0,追加0,\r\nextra1,追加1,x\r\n");
			return TestUtil.Write("book.orz", sb.ToString(), TestUtil.SJIS);
		}

		[Fact]
		public void StartShowsTheTableWithSavedSettings()
		{
			// The horizontal arrangement numbers words across each row. Row 1 therefore shows 2 in
			// its second number column and row 25 ends at 50.
			WriteSettings("Horz", "Yoko", Control.DefaultFont.FontFamily.Name + ",20,False,False,False,False");
			TableControl table;
			TrainWindow w = Start(out table);
			SourceGrid2.Grid grid = TestUtil.Grid(table);
			// 26 rows are one header row plus 25 rows of two words each, which gives 50 words per
			// page.
			Assert.Equal(26, grid.RowsCount);
			Assert.Equal("単語", grid[0, 2].Value);
			Assert.Equal("意味", grid[0, 7].Value);
			Assert.Equal("履歴", grid[0, 8].Value);
			Assert.Equal(2, grid[1, 5].Value);
			Assert.Equal(50, grid[25, 5].Value);
			Assert.Equal(TableControl.EnterEnum.Yoko, table.EE);
			// A 20-point table font must make the rows taller than 25 pixels.
			Assert.True(grid.Rows[1].Height > 25);
			w.Close();
		}

		[Fact]
		public void OpensAnOrzBook()
		{
			TestUtil.KeyTable table = new TestUtil.KeyTable();
			TestUtil.Load(table, TwoPageOrz(), TableControl.Format.ORZ);
			SourceGrid2.Grid grid = TestUtil.Grid(table);
			// The first entry's word and meaning sit in columns 2 and 3. The second entry sits in
			// column 6 of the same row.
			Assert.Equal(2, table.Pages);
			Assert.Equal("word0", grid[1, 2].Value);
			Assert.Equal("意味0", grid[1, 3].Value);
			// The stored history "oxxo" shows in the history cell as "xxo".
			Assert.Equal("xxo", grid[1, 4].Value);
			Assert.Equal("word1", grid[1, 6].Value);
			table.Form.Dispose();
		}

		[Fact]
		public void OpensACsvFile()
		{
			TestUtil.KeyTable table = new TestUtil.KeyTable();
			// The quoted first field keeps its comma. The second line becomes the word beside it,
			// in column 6.
			TestUtil.Load(table, TestUtil.Write("book.csv", "\"cat, dog\",猫と犬\r\nbird,鳥,extra\r\n", TestUtil.SJIS), TableControl.Format.CSV);
			SourceGrid2.Grid grid = TestUtil.Grid(table);
			Assert.Equal("cat, dog", grid[1, 2].Value);
			Assert.Equal("猫と犬", grid[1, 3].Value);
			Assert.Equal("bird", grid[1, 6].Value);
			Assert.Equal("鳥", grid[1, 7].Value);

			// An empty CSV still gives one blank page that takes edits, and the grid edit writes
			// through to Keywords[0].
			TestUtil.Load(table, TestUtil.Write("empty.csv", "", TestUtil.SJIS), TableControl.Format.CSV);
			Assert.Equal(1, table.Pages);
			Assert.Equal("", grid[1, 2].Value);
			grid[1, 2].Value = "new";
			Assert.Equal("new", table.CurrentPageData.Keywords[0]);
			table.Form.Dispose();
		}

		static string Dictionary()
		{
			string path = Path.Combine(TestUtil.Dir, "dict.dic");
			// With two words per block, apple and apply share a block and さくら starts a second one.
			PdicWriter.Write(path, 4, "Shift-JIS", new string[] { "apple", "apply", "さくら" },
				new string[] { "りんご", "適用する", "桜" }, new byte[] { 0x80, 0xa0, 0xa1 }, 2, false);
			return path;
		}

		[Fact]
		public void ImportsEveryWordOfAPdicDictionary()
		{
			TestUtil.KeyTable table = new TestUtil.KeyTable();
			TestUtil.Load(table, Dictionary(), TableControl.Format.PDIC_All);
			SourceGrid2.Grid grid = TestUtil.Grid(table);
			Assert.Equal("apple", grid[1, 2].Value);
			Assert.Equal("適用する", grid[1, 7].Value);
			// Words fill across a row, so the third word starts row 2.
			Assert.Equal("さくら", grid[2, 2].Value);
			Assert.Equal("桜", grid[2, 3].Value);
			table.Form.Dispose();
		}

		[Fact]
		public void ImportsOnlyTheLearnOffWordsOfAPdicDictionary()
		{
			TestUtil.KeyTable table = new TestUtil.KeyTable();
			// The learn-off import keeps apply and さくら but not apple, whose attribute byte differs
			// from theirs. The third row slot stays empty.
			TestUtil.Load(table, Dictionary(), TableControl.Format.PDIC_LearnOff);
			SourceGrid2.Grid grid = TestUtil.Grid(table);
			Assert.Equal("apply", grid[1, 2].Value);
			Assert.Equal("さくら", grid[1, 6].Value);
			Assert.Equal("", grid[2, 2].Value);
			table.Form.Dispose();
		}

		[Fact]
		public void ImportsAPdicOneLineText()
		{
			TestUtil.KeyTable table = new TestUtil.KeyTable();
			// Only the text before the second " / " becomes the meaning, so 見捨てる is not taken.
			TestUtil.Load(table, TestUtil.Write("one.txt", "abandon /// 捨てる / 見捨てる\r\nability /// 能力\r\n", TestUtil.SJIS), TableControl.Format.PDIC_OneLine);
			SourceGrid2.Grid grid = TestUtil.Grid(table);
			Assert.Equal("abandon", grid[1, 2].Value);
			Assert.Equal("捨てる", grid[1, 3].Value);
			Assert.Equal("能力", grid[1, 7].Value);
			table.Form.Dispose();
		}

		[Fact]
		public void StoppingAPdicImportKeepsTheTable()
		{
			// 60000 keys at 30 per block make an import long enough to stop while the splash
			// counts. The keys are zero-padded so they sort in number order.
			int n = 60000;
			string[] keys = new string[n], translations = new string[n];
			for (int i = 0; i < n; i++) { keys[i] = "w" + i.ToString("D6"); translations[i] = "訳" + i; }
			string path = Path.Combine(TestUtil.Dir, "long.dic");
			PdicWriter.Write(path, 4, "Shift-JIS", keys, translations, new byte[n], 30, false);
			TestUtil.KeyTable table = new TestUtil.KeyTable();
			TestUtil.Load(table, TwoPageOrz(), TableControl.Format.ORZ);

			// LoadData returns before the import ends. The splash shown meanwhile holds a progress
			// label and a stop button.
			table.LoadData(path, TableControl.Format.PDIC_All);
			Form splash = Shown(typeof(WaitingProcessSplash));
			Label progress = (Label)Find(splash, typeof(Label));
			// The pump waits until the label shows the total of 60000, then the stop button is
			// clicked.
			Assert.True(TestUtil.Pump(delegate { return progress.Text.Contains("/ 60000"); }));
			((Button)Find(splash, typeof(Button))).PerformClick();
			Assert.True(TestUtil.Pump(delegate { return !TestUtil.Loading(); }));
			// A Parser.CountWords below 60000 shows the import stopped part way. The ORZ book
			// loaded earlier must still fill the table.
			Assert.True(Parser.CountWords < n);
			Assert.Equal(2, table.Pages);
			Assert.Equal("word0", TestUtil.Grid(table)[1, 2].Value);
			table.Form.Dispose();
		}

		[Fact]
		public void SavesAsOrz()
		{
			TestUtil.KeyTable table = new TestUtil.KeyTable();
			TestUtil.Load(table, TwoPageOrz(), TableControl.Format.ORZ);
			string path = Path.Combine(TestUtil.Dir, "saved.orz");
			table.SaveData(path, TableControl.Format.ORZ);
			string[] lines = File.ReadAllLines(path);
			Assert.Equal(new string[] { "3", "word0,意味0,oxxo" }, new string[] { lines[0], lines[1] });
			Assert.Equal(new string[] { "1", "extra0,追加0,", "extra1,追加1,x" }, new string[] { lines[51], lines[52], lines[53] });
			Assert.Equal(54, lines.Length);
			table.Form.Dispose();
		}

		[Fact]
		public void SavesAsCsv()
		{
			TestUtil.KeyTable table = new TestUtil.KeyTable();
			TestUtil.Load(table, TwoPageOrz(), TableControl.Format.ORZ);
			string path = Path.Combine(TestUtil.Dir, "saved.csv");
			table.SaveData(path, TableControl.Format.CSV);
			string[] lines = File.ReadAllLines(path);
			// CSV drops counts and histories and quotes both fields, one line per word: 50 + 2 =
			// 52.
			Assert.Equal("\"word0\",\"意味0\"", lines[0]);
			Assert.Equal("\"extra1\",\"追加1\"", lines[51]);
			Assert.Equal(52, lines.Length);
			table.Form.Dispose();
		}

		[Fact]
		public void EditsFollowIntoThePageAndTheSearch()
		{
			TestUtil.KeyTable table = new TestUtil.KeyTable();
			SourceGrid2.Grid grid = TestUtil.Grid(table);
			// Row 2, column 6 holds the second word of row 2, which is index 3 on the page.
			grid[2, 6].Value = "zebra";
			grid[2, 7].Value = "しまうま";
			Assert.Equal("zebra", table.CurrentPageData.Keywords[3]);
			Assert.Equal("しまうま", table.CurrentPageData.Answers[3]);
			table.SetRetriever("zeb");
			table.RetrieveNext();
			// A search hit is marked by turning the number cell beside the word black.
			Assert.Equal(Color.Black, grid[2, 5].VisualModel.BackColor);
			table.Form.Dispose();
		}

		[Fact]
		public void PagesThroughAndAddsAPagePastTheLast()
		{
			TestUtil.KeyTable table = new TestUtil.KeyTable();
			TestUtil.Load(table, TwoPageOrz(), TableControl.Format.ORZ);
			// Moving past the last page adds a blank third page. Moving before the first page
			// stays on page 0.
			table.MoveNextPage();
			Assert.Equal(1, table.CurrentPage);
			Assert.Equal("extra0", TestUtil.Grid(table)[1, 2].Value);
			table.MoveNextPage();
			Assert.Equal(2, table.CurrentPage);
			Assert.Equal(3, table.Pages);
			table.MovePrevPage();
			table.MovePrevPage();
			table.MovePrevPage();
			Assert.Equal(0, table.CurrentPage);
			Assert.Equal("word0", TestUtil.Grid(table)[1, 2].Value);
			table.Form.Dispose();
		}

		[Fact]
		public void SearchJumpsToTheHitsPageAndBlinksItsNumber()
		{
			TestUtil.KeyTable table = new TestUtil.KeyTable();
			TestUtil.Load(table, TwoPageOrz(), TableControl.Format.ORZ);
			// The second RetrieveNext reaches extra1 on page 2, so the table turns to page index 1
			// and marks its number cell.
			table.SetRetriever("extra");
			table.RetrieveNext();
			table.RetrieveNext();
			Assert.Equal(1, table.CurrentPage);
			SourceGrid2.Grid grid = TestUtil.Grid(table);
			Assert.Equal(Color.Black, grid[1, 5].VisualModel.BackColor);
			// The mark blinks, so pumping messages must turn it white within ten seconds.
			Assert.True(TestUtil.Pump(delegate { return grid[1, 5].VisualModel.BackColor == Color.White; }));
			table.RetrievePrev();
			Assert.Equal(Color.Black, grid[1, 1].VisualModel.BackColor);
			// Stepping back marks extra0, and the cell left behind goes light gray.
			Assert.Equal(Color.LightGray, grid[1, 5].VisualModel.BackColor);
			table.Form.Dispose();
		}

		[Fact]
		public void TheSearchBoxSearchesABookOpenedAfterwardsAfresh()
		{
			if (File.Exists(TestUtil.SettingsFile)) File.Delete(TestUtil.SettingsFile);
			TableControl table;
			TrainWindow w = Start(out table);
			TestUtil.Load(table, TwoPageOrz(), TableControl.Format.ORZ);
			// With no settings file the window starts in the vertical arrangement. After the CSV
			// loads, the same search text must be searched from its start, so the fourth word,
			// extra, is marked at row 4, column 1.
			w.Controls.Find("textBox_search", true)[0].Text = "extra";
			Button next = (Button)w.Controls.Find("button_searchnext", true)[0];
			next.PerformClick();
			Assert.Equal(1, table.CurrentPage);
			TestUtil.Load(table, TestUtil.Write("other.csv", "a,1\r\nb,2\r\nc,3\r\nextra,4\r\n", TestUtil.SJIS), TableControl.Format.CSV);
			next.PerformClick();
			Assert.Equal(Color.Black, TestUtil.Grid(table)[4, 1].VisualModel.BackColor);
			w.Close();
		}

		[Fact]
		public void TabWalksWordMeaningNextWordAndEnterStepsDown()
		{
			TestUtil.KeyTable table = new TestUtil.KeyTable();
			SourceGrid2.Grid grid = TestUtil.Grid(table);
			// Tab goes from word to meaning and then to the next word in column 6. Enter from
			// there lands on column 2 of row 2.
			grid.SetFocusCell(grid[1, 2]);
			Assert.True(table.Key(Keys.Tab));
			Assert.Equal(3, grid.FocusCell.Column);
			table.Key(Keys.Tab);
			Assert.Equal(new Point(6, 1), new Point(grid.FocusCell.Column, grid.FocusCell.Row));
			Assert.True(table.Key(Keys.Enter));
			Assert.Equal(new Point(2, 2), new Point(grid.FocusCell.Column, grid.FocusCell.Row));
			table.Form.Dispose();
		}

		[Fact]
		public void NewClearsTheWholeTable()
		{
			TestUtil.KeyTable table = new TestUtil.KeyTable();
			TestUtil.Load(table, TwoPageOrz(), TableControl.Format.ORZ);
			table.MoveNextPage();
			table.ClearAll();
			Assert.Equal(1, table.Pages);
			Assert.Equal(0, table.CurrentPage);
			Assert.Equal("", TestUtil.Grid(table)[1, 2].Value);
			table.Form.Dispose();
		}

		static SettingWindow OpenSettings(TrainWindow w)
		{
			// The settings dialog is the first item of the second menu, and the grades window is
			// the second.
			w.Menu.MenuItems[1].MenuItems[0].PerformClick();
			TestUtil.Pump(delegate { return Shown(typeof(SettingWindow)) != null; });
			return (SettingWindow)Shown(typeof(SettingWindow));
		}

		[Fact]
		public void SettingsDialogChangesTheTableAndOpensAgain()
		{
			WriteSettings("Vert", "Tate", "");
			TableControl table;
			TrainWindow w = Start(out table);
			SettingWindow sw = OpenSettings(w);
			// The time limit of 4 from the file shows with its suffix.
			Assert.Equal("4秒", sw.Controls["textBox_timelimit"].Text);
			((CheckBox)sw.Controls["checkBox_cellorder_left_right"]).Checked = true;
			((CheckBox)sw.Controls["checkBox_enter_down"]).Checked = false;
			((CheckBox)sw.Controls["checkBox_pause"]).Checked = true;
			// Ticking the boxes takes effect at once, before Apply: the arrangement, the Enter
			// direction and the pause flag all switch.
			Assert.Equal(TableControl.ArrangeModeEnum.Horz, table.ArrangeMode);
			Assert.Equal(2, TestUtil.Grid(table)[1, 5].Value);
			Assert.Equal(TableControl.EnterEnum.Yoko, table.EE);
			Assert.True(w.RemovePause);
			((Button)sw.Controls["button_apply"]).PerformClick();
			// Apply only hides the dialog, and opening it again gives back the same instance.
			Assert.True(TestUtil.Pump(delegate { return !sw.Visible; }));
			Assert.Same(sw, OpenSettings(w));
			sw.Hide();
			w.Close();
		}

		[Fact]
		public void SettingsAreKeptForTheNextStart()
		{
			WriteSettings("Horz", "Tate", "");
			TableControl table;
			TrainWindow w = Start(out table);
			SettingWindow sw = OpenSettings(w);
			((CheckBox)sw.Controls["checkBox_cellorder_left_right"]).Checked = false;
			sw.Hide();
			w.Close();
			// The settings are written out when the window closes. The next window reads them
			// back, so the vertical arrangement shows 26 in row 1's second number cell.
			Assert.Contains("<ArrangeMode>Vert</ArrangeMode>", File.ReadAllText(TestUtil.SettingsFile));
			w = Start(out table);
			Assert.Equal(TableControl.ArrangeModeEnum.Vert, table.ArrangeMode);
			Assert.Equal(26, TestUtil.Grid(table)[1, 5].Value);
			w.Close();
		}

		[Fact]
		public void GradesWindowShowsItsTextHidesAndOpensAgain()
		{
			TableControl table;
			TrainWindow w = Start(out table);
			w.Menu.MenuItems[1].MenuItems[1].PerformClick();
			Seiseki s = (Seiseki)Shown(typeof(Seiseki));
			// The grades window holds a fixed text. Its close button only hides it, and the menu
			// shows that same instance again.
			Assert.Equal("実装中です。", s.Controls["textBox_seiseki"].Text);
			((Button)s.Controls["button_close"]).PerformClick();
			Assert.True(TestUtil.Pump(delegate { return !s.Visible; }));
			Assert.False(s.IsDisposed);
			w.Menu.MenuItems[1].MenuItems[1].PerformClick();
			Assert.Same(s, Shown(typeof(Seiseki)));
			s.Hide();
			w.Close();
		}

		[Fact]
		public void TellsWhetherThePageShownHasNoWord()
		{
			TestUtil.KeyTable table = new TestUtil.KeyTable();
			// Only the page shown counts. A word in the last cell of page 0 makes it non-empty,
			// and the blank next page is empty again.
			Assert.True(table.IsKeyWordsEmpty());
			TestUtil.Grid(table)[25, 6].Value = "last";
			Assert.False(table.IsKeyWordsEmpty());
			table.MoveNextPage();
			Assert.True(table.IsKeyWordsEmpty());
			table.Form.Dispose();
		}
	}
}
