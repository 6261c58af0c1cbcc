using System;
using System.Collections;
using System.IO;
using Xunit;

using tangooboera_.Database;

namespace tangooboera_.Tests
{
	public class PdicReaderTests
	{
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
		[InlineData(4, "Shift-JIS")]
		[InlineData(5, "Shift-JIS")]
		[InlineData(5, "UTF-8")]
		[InlineData(5, "UTF-16")]
		[InlineData(5, "BOCU-1")]
		public void ReadsKeywordsSharingAPrefixAcrossBlocks(int version, string encoding)
		{
			string path = Path.Combine(TestUtil.Dir, version + encoding + ".dic");
			PdicWriter.Write(path, version, encoding, Keys, Translations, Attributes, 2);
			Assert.Equal(6u, new PDICReader(path).Words);
			Assert.Equal(new string[] {
				"apple=りんご:128:0", "application=応用:160:3", "apply=適用する:128:1",
				"さくら=桜:0:0", "さくらんぼ=さくらんぼの実:32:0", "桜=さくら:144:0" }, Read(path).ToArray(typeof(string)));
		}

		[Fact]
		public void RefusesASharedLengthLongerThanThePreviousKeyword()
		{
			string path = Path.Combine(TestUtil.Dir, "broken.dic");
			PdicWriter.Write(path, 4, "Shift-JIS", new string[] { "ab", "abc" }, new string[] { "x", "y" }, new byte[2], 2);
			FileStream fs = new FileStream(path, FileMode.Open);
			// Block 0 follows the header and one index block; the second record's shared length
			// stands 13 bytes into it.
			fs.Position = 256 + PdicWriter.BlockSize + 13;
			fs.WriteByte(9);
			fs.Close();
			Assert.Throws<InvalidDataException>(delegate { Read(path); });
		}
	}
}
