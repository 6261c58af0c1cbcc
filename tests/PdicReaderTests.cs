/*
 * Tests PDICReader on dictionaries built by PdicWriter. Every version, encoding and byte order
 * must read back the same keywords, translations, attributes and levels. A corrupted shared length
 * must throw, and FileMapping must seek beyond 4 GiB and back.
 */
using System;
using System.Collections;
using System.IO;
using Xunit;

using tangooboera_.Database;

namespace tangooboera_.Tests
{
	public class PdicReaderTests
	{
		/// <summary>
		/// Neighbouring keys share prefixes, and blocks hold two keys each, so the reader must
		/// rebuild each key from the one before and restart at each block.
		/// </summary>
		static string[] Keys = { "apple", "application", "apply", "さくら", "さくらんぼ", "桜" };
		static string[] Translations = { "りんご", "応用", "適用する", "桜", "さくらんぼの実", "さくら" };
		static byte[] Attributes = { 0x80, 0xa3, 0x81, 0x00, 0x20, 0x90 };

		static ArrayList Read(string path)
		{
			PDICReader reader = new PDICReader(path);
			ArrayList words = new ArrayList();
			foreach (PDICReader.WordEntity w in reader)
				words.Add(string.Format("{0}={1}:{2}:{3}", w.Keyword, w.Translation, (int)w.Attribute, w.Level));
			reader.Dispose();
			return words;
		}

		[Theory]
		[InlineData(4, "Shift-JIS", false)]
		[InlineData(5, "Shift-JIS", false)]
		[InlineData(5, "UTF-8", false)]
		[InlineData(5, "UTF-16", false)]
		[InlineData(5, "BOCU-1", false)]
		[InlineData(5, "Shift-JIS", true)]
		public void ReadsKeywordsSharingAPrefixAcrossBlocks(int version, string encoding, bool bigEndian)
		{
			string path = Path.Combine(TestUtil.Dir, version + encoding + bigEndian + ".dic");
			PdicWriter.Write(path, version, encoding, Keys, Translations, Attributes, 2, bigEndian);
			// Words comes from the word count that PdicWriter puts in the header.
			Assert.Equal(6u, new PDICReader(path).Words);
			// Attribute and level come out of one byte: 0xa3 reads back as attribute 160 and level
			// 3, and 0x81 as 128 and level 1.
			Assert.Equal(new string[] {
				"apple=りんご:128:0", "application=応用:160:3", "apply=適用する:128:1",
				"さくら=桜:0:0", "さくらんぼ=さくらんぼの実:32:0", "桜=さくら:144:0" }, Read(path).ToArray(typeof(string)));
		}

		[Fact]
		public void RefusesASharedLengthLongerThanThePreviousKeyword()
		{
			string path = Path.Combine(TestUtil.Dir, "broken.dic");
			PdicWriter.Write(path, 4, "Shift-JIS", new string[] { "ab", "abc" }, new string[] { "x", "y" }, new byte[2], 2, false);
			FileStream fs = new FileStream(path, FileMode.Open);
			// Block 0 follows the header and one index block; the second record's shared length
			// stands 13 bytes into it.
			fs.Position = 256 + PdicWriter.BlockSize + 13;
			// 9 is longer than the two bytes of "ab", the keyword before.
			fs.WriteByte(9);
			fs.Close();
			Assert.Throws<InvalidDataException>(delegate { Read(path); });
		}

		[Fact]
		public void FileMappingReadsPast4GiBAndBackAndReleasesItsViews()
		{
			string path = Path.Combine(TestUtil.Dir, "large.bin");
			FileStream fs = new FileStream(path, FileMode.Create);
			// The file is set to 5 GiB, so the second write and read lie beyond 4 GiB.
			fs.SetLength(5L << 30);
			fs.Write(new byte[] { 1, 2, 3 }, 0, 3);
			fs.Position = (4L << 30) + 100;
			fs.Write(new byte[] { 4, 5, 6 }, 0, 3);
			fs.Close();
			FileMapping fm = new FileMapping(path);
			fm.Seek((4L << 30) + 100, SeekOrigin.Begin);
			Assert.Equal(new byte[] { 4, 5, 6 }, fm.ReadBytes(3));
			fm.Seek(0, SeekOrigin.Begin);
			Assert.Equal(new byte[] { 1, 2, 3 }, fm.ReadBytes(3));
			fm.Close();
			File.Delete(path);

			path = Path.Combine(TestUtil.Dir, "views.dic");
			PdicWriter.Write(path, 4, "Shift-JIS", Keys, Translations, Attributes, 2, false);
			// Each pass opens, reads and disposes a reader, and all 100 passes in a row must give
			// six words.
			for (int i = 0; i < 100; i++)
				Assert.Equal(6, Read(path).Count);
		}
	}
}
