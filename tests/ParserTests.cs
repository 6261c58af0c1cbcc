/*
 * Tests the static Parser loaders and savers on files in the test folder. It covers the ORZ round
 * trip with its escapes, histories and per-page test counts, CSV quoting, the PDIC one-line
 * import, and saves that end at the last word written.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

using tangooboera_.Database;

namespace tangooboera_.Tests
{
	public class ParserTests
	{
		[Fact]
		public void OrzKeepsEscapesHistoriesAndTestCountsThroughASaveAndALoad()
		{
			// The list starts with no pages. The hand-made page, with test count 7, is added as
			// its only page.
			PageDataList list = new PageDataList(2, 0);
			PageData pd = new PageData(2, 7);
			pd.SetWord(0, "a,b\\2c");
			pd.SetAnswer(0, "x\\y");
			pd.SetHistory(0, "o,x");
			pd.SetWord(1, "w");
			pd.SetAnswer(1, "m");
			list.Add(pd);
			string path = Path.Combine(TestUtil.Dir, "escapes.orz");
			Assert.True(Parser.SaveAsORZ(path, list, 2));
			// A comma or a backslash in a field is written as a backslash and the character's two
			// hex digits, so "a,b\2c" becomes "a\2cb\5c2c". The history is the third field, and 7
			// heads the page.
			Assert.Equal(new string[] { "7", "a\\2cb\\5c2c,x\\5cy,o\\2cx", "w,m," }, File.ReadAllLines(path));

			PageDataList back = Parser.LoadFromORZ(path, 2);
			Assert.Equal("a,b\\2c", back[0][0].Word);
			Assert.Equal("x\\y", back[0][0].Answer);
			Assert.Equal("o,x", back[0][0].History);
			Assert.Equal(7, back[0].TestCount);
		}

		[Fact]
		public void OrzKeepsALastPageCutShortAndGivesNullForABadCountLine()
		{
			// A UTF-8 file with a byte order mark still loads. Its second page holds one word
			// where two fit, so LastCountWritten is 1.
			string path = TestUtil.Write("cut.orz", "0\r\n猫,cat,\r\nb,2,\r\n5\r\nc,3,\r\n", new UTF8Encoding(true));
			PageDataList list = Parser.LoadFromORZ(path, 2);
			Assert.Equal(2, list.Count);
			Assert.Equal("猫", list[0][0].Word);
			Assert.Equal("c", list[1][0].Word);
			Assert.Equal(5, list[1].TestCount);
			Assert.Equal(1, list[1].LastCountWritten);

			// A count line that is not a number makes the whole load return null.
			Assert.Null(Parser.LoadFromORZ(TestUtil.Write("bad.orz", "x\r\na,1,\r\n", TestUtil.SJIS), 2));
		}

		[Fact]
		public void CsvTakesQuotedFieldsWithCommasAndSkipsEmptyLines()
		{
			// The blank line still takes a slot as an empty word, and doubled quotes inside a
			// quoted field become one quote. CountWords counts the three real words.
			string path = TestUtil.Write("quoted.csv", "\"a, b\",\"c,d\",e\r\n\r\nplain,訳\r\n\"say \"\"hi\"\"\",x\r\n", TestUtil.SJIS);
			PageDataList list = Parser.LoadFromCSV(path, 50);
			Assert.Equal("a, b", list[0][0].Word);
			Assert.Equal("c,d", list[0][0].Answer);
			Assert.Equal("", list[0][1].Word);
			Assert.Equal("訳", list[0][2].Answer);
			Assert.Equal("say \"hi\"", list[0][3].Word);
			Assert.Equal(3, Parser.CountWords);
		}

		[Fact]
		public void OneLineTextTakesTheTranslationUpToASecondSlashAndSkipsABlankLine()
		{
			string path = TestUtil.Write("one.txt", "go /// 行く / 進む\r\n\r\nrun /// 走る\r\n", TestUtil.SJIS);
			PageDataList list = Parser.ImportFromPDICOneLine(path, 50);
			Assert.Equal("go", list[0][0].Word);
			Assert.Equal("行く", list[0][0].Answer);
			Assert.Equal("", list[0][1].Word);
			Assert.Equal("走る", list[0][2].Answer);
		}

		[Fact]
		public void SavesStopAtTheLastWordWritten()
		{
			string orz = Path.Combine(TestUtil.Dir, "last.orz"), csv = Path.Combine(TestUtil.Dir, "last.csv");
			PageDataList list = new PageDataList(3, 3);
			Assert.True(Parser.SaveAsCSV(csv, list, 3));
			Assert.True(Parser.SaveAsORZ(orz, list, 3));
			// A list with no word writes only the first page's count line.
			Assert.Equal(new string[] { "0" }, File.ReadAllLines(orz));

			list[1].SetWord(1, "x");
			list[1].SetAnswer(1, "y");
			Assert.True(Parser.SaveAsORZ(orz, list, 3));
			// With a word at page 1, cell 1, ORZ writes all of page 0 and page 1 up to that cell.
			// The CSV has one line per slot up to it: 3 + 2 = 5.
			Assert.Equal(new string[] { "0", ",,", ",,", ",,", "0", ",,", "x,y," }, File.ReadAllLines(orz));
			Assert.True(Parser.SaveAsCSV(csv, list, 3));
			string[] lines = File.ReadAllLines(csv);
			Assert.Equal(5, lines.Length);
			Assert.Equal("\"x\",\"y\"", lines[4]);
		}
	}
}
