/*
 * Tests TableControl's mapping from grid cells to words and its key handling on a KeyTable. Cells
 * must map to word indexes under both arrangements, a resize must keep the page shown, Tab and
 * Enter must wrap at the page ends, and search must wrap round.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace tangooboera_.Tests
{
	public class TableControlTests
	{
		/// <summary>
		/// Returns the row first and then the column, so the points below read as (row, column).
		/// </summary>
		static Point Focus(SourceGrid2.Grid grid)
		{
			return new Point(grid.FocusCell.Row, grid.FocusCell.Column);
		}

		[Fact]
		public void AnEditLandsInTheWordOfItsNumberUnderBothArrangeModes()
		{
			TestUtil.KeyTable table = new TestUtil.KeyTable();
			SourceGrid2.Grid grid = TestUtil.Grid(table);
			table.ArrangeMode = TableControl.ArrangeModeEnum.Vert;
			// Under Vert, row 3 of the second word column is number 28, which is index 27. Under
			// Horz the same word moves to row 14.
			grid[3, 6].Value = "down";
			Assert.Equal("down", table.CurrentPageData.Keywords[27]);
			table.ArrangeMode = TableControl.ArrangeModeEnum.Horz;
			Assert.Equal("down", grid[14, 6].Value);
			// Under Horz, row 3's second word is number 6, which is index 5.
			grid[3, 7].Value = "across";
			Assert.Equal("across", table.CurrentPageData.Answers[5]);
			table.Form.Dispose();
		}

		[Fact]
		public void ANewLayoutKeepsThePageShown()
		{
			TestUtil.KeyTable table = new TestUtil.KeyTable();
			SourceGrid2.Grid grid = TestUtil.Grid(table);
			grid[1, 2].Value = "kept";
			// Shrinking the form makes the table lay itself out again, and the edited word must
			// survive.
			table.Form.ClientSize = new Size(400, 200);
			Assert.True(TestUtil.Pump(delegate { return grid.Width < 500; }));
			Assert.Equal("kept", grid[1, 2].Value);
			table.Form.Dispose();
		}

		[Fact]
		public void TabAndEnterWrapAtThePageEnds()
		{
			TestUtil.KeyTable table = new TestUtil.KeyTable();
			SourceGrid2.Grid grid = TestUtil.Grid(table);
			// From the last meaning cell, Tab wraps to the first word and Shift+Tab wraps back.
			// Under Tate, Enter from there moves to the top of column 3. Under Yoko it moves to
			// the first word.
			grid.SetFocusCell(grid[25, 7]);
			table.Key(Keys.Tab);
			Assert.Equal(new Point(1, 2), Focus(grid));
			table.Key(Keys.Shift | Keys.Tab);
			Assert.Equal(new Point(25, 7), Focus(grid));
			table.Key(Keys.Enter);
			Assert.Equal(new Point(1, 3), Focus(grid));
			table.Key(Keys.Shift | Keys.Enter);
			Assert.Equal(new Point(25, 7), Focus(grid));
			table.EE = TableControl.EnterEnum.Yoko;
			table.Key(Keys.Enter);
			Assert.Equal(new Point(1, 2), Focus(grid));
			table.Form.Dispose();
		}

		[Fact]
		public void SearchWrapsRoundBothWays()
		{
			TestUtil.KeyTable table = new TestUtil.KeyTable();
			SourceGrid2.Grid grid = TestUtil.Grid(table);
			grid[1, 2].Value = "ant";
			grid[2, 6].Value = "ape";
			// With hits at indexes 0 and 3, the third RetrieveNext wraps to the first hit and
			// RetrievePrev wraps back to the last.
			table.SetRetriever("a");
			table.RetrieveNext();
			table.RetrieveNext();
			Assert.Equal(Color.Black, grid[2, 5].VisualModel.BackColor);
			table.RetrieveNext();
			Assert.Equal(Color.Black, grid[1, 1].VisualModel.BackColor);
			table.RetrievePrev();
			Assert.Equal(Color.Black, grid[2, 5].VisualModel.BackColor);
			table.Form.Dispose();
		}
	}
}
