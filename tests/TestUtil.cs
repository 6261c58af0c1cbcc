/*
 * Shared helpers for the tests. The static constructor makes a fresh temp folder for each run and
 * points XDG_CONFIG_HOME into it, so the settings land there. KeyTable hosts a TableControl on a
 * form of its own. Pump and Load drive the message loop until the windows settle. PdicWriter
 * builds PDIC dictionaries byte by byte. Parallel runs are turned off because the tests share the
 * settings file, the static Parser.CountWords and Application.OpenForms.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tangooboera_.Tests
{
	/// <summary>
	/// Files in a folder of the test's own, the settings folder among them, and a message pump
	/// for the tests that run the windows.
	/// </summary>
	public class TestUtil
	{
		/// <summary>
		/// Set once per run by the static constructor, and a GUID in the name keeps runs apart.
		/// </summary>
		public static string Dir;

		static TestUtil()
		{
			Dir = Path.Combine(Path.GetTempPath(), "tangooboera_tests_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Dir);
			// Where the platform takes ApplicationData from XDG_CONFIG_HOME, SettingsFile resolves
			// inside Dir, which SettingRecorderTests checks.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Dir, "config"));
		}

		public static string SettingsFile
		{
			// The tests expect the settings as TangoOboera.xml in a TangoOboera folder under
			// ApplicationData.
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TangoOboera" + Path.DirectorySeparatorChar + "TangoOboera.xml"); }
		}

		public static string Write(string name, string text, Encoding encoding)
		{
			string path = Path.Combine(Dir, name);
			File.WriteAllText(path, text, encoding);
			return path;
		}

		/// <summary>
		/// Code page 932 is Shift-JIS, the encoding most test books are written in.
		/// </summary>
		public static Encoding SJIS { get { return Encoding.GetEncoding(932); } }

		/// <summary>
		/// A table on a form of its own, shown and laid out; Key hands a key to its
		/// ProcessDialogKey as the form does.
		/// </summary>
		public class KeyTable : TableControl
		{
			/// <summary>
			/// Each test disposes this form itself through table.Form.Dispose().
			/// </summary>
			public Form Form = new Form();

			public KeyTable()
			{
				this.Dock = DockStyle.Fill;
				Form.ClientSize = new System.Drawing.Size(800, 500);
				Form.Controls.Add(this);
				Form.Show();
				// Waits until the grid has rows, so tests start on a laid-out table.
				Pump(delegate { return Grid(this).RowsCount > 0; });
			}

			public bool Key(Keys keys)
			{
				// ProcessDialogKey is protected, so this subclass is how tests press Tab and
				// Enter.
				return ProcessDialogKey(keys);
			}
		}

		public static SourceGrid2.Grid Grid(TableControl table)
		{
			// The grid is taken to be the table's first child control.
			return (SourceGrid2.Grid)table.Controls[0];
		}

		public static bool Loading()
		{
			// A load counts as running while a WaitingProcessSplash is visible.
			foreach (Form f in Application.OpenForms)
				if (f is WaitingProcessSplash && f.Visible) return true;
			return false;
		}

		public static void Load(TableControl table, string path, TableControl.Format format)
		{
			table.LoadData(path, format);
			// LoadData returns while the work goes on behind the splash. The pump waits for the
			// splash to close, and the test fails after ten seconds.
			Assert.True(Pump(delegate { return !Loading(); }));
		}

		public delegate bool Condition();

		/// <summary>
		/// Runs the message loop until the condition holds; false after ten seconds.
		/// </summary>
		public static bool Pump(Condition done)
		{
			// Polls every 10 ms. The extra DoEvents after success lets messages queued by the
			// final change run before the caller checks.
			DateTime end = DateTime.Now.AddSeconds(10);
			while (!done())
			{
				if (DateTime.Now > end) return false;
				Application.DoEvents();
				Thread.Sleep(10);
			}
			Application.DoEvents();
			return true;
		}
	}

	/// <summary>
	/// Writes small PDIC dictionaries in the layout PDICReader reads: a 256-byte header, one
	/// index of block numbers and first keywords, then blocks of records whose keywords share
	/// a prefix with the one before in the same block. A big-endian one is a version 5 that
	/// starts with FE FF.
	/// </summary>
	public class PdicWriter
	{
		/// <summary>
		/// Data blocks and the index are both padded to this size.
		/// </summary>
		public const int BlockSize = 1024;

		/// <summary>
		/// Write sets this first, so Put and WriteUInt use the byte order asked for.
		/// </summary>
		static bool big;

		public static void Write(string path, int version, string encoding, string[] keys, string[] translations, byte[] attributes, int perBlock, bool bigEndian)
		{
			big = bigEndian;
			bool utf16 = encoding == "UTF-16";
			int charSize = utf16 ? 2 : 1;
			MemoryStream index = new MemoryStream();
			ArrayList blocks = new ArrayList();
			// Each block gets an index entry: its number in two bytes, then its first keyword in
			// full, ended by a zero character.
			for (int first = 0; first < keys.Length; first += perBlock)
			{
				WriteUInt(index, blocks.Count, 2);
				byte[] head = Encode(encoding, keys[first]);
				index.Write(head, 0, head.Length);
				index.Write(new byte[charSize], 0, charSize);
				MemoryStream block = new MemoryStream();
				WriteUInt(block, 1, 2);
				byte[] prev = null;
				for (int i = first; i < keys.Length && i < first + perBlock; i++)
				{
					byte[] key = Encode(encoding, keys[i]);
					byte[] tr = Encode(encoding, translations[i]);
					int common = 0;
					while (prev != null && common < prev.Length && common < key.Length && prev[common] == key[common]) common++;
					common -= common % charSize;
					int rest = key.Length - common;
					// In version 4 the length counts the keyword tail, the translation, two
					// terminators and the attribute byte. For "apply" after "apple" in Shift-JIS
					// that is 1 + 8 + 2 + 1 = 12. Version 5 puts the attribute before the keyword
					// tail and leaves it out of the length.
					WriteUInt(block, version <= 4 ? rest + tr.Length + 2 * charSize + 1 : rest + tr.Length + 2 * charSize, 2);
					block.WriteByte((byte)(common / charSize));
					if (version > 4) block.WriteByte(attributes[i]);
					block.Write(key, common, rest);
					block.Write(new byte[charSize], 0, charSize);
					if (version <= 4) block.WriteByte(attributes[i]);
					block.Write(tr, 0, tr.Length);
					block.Write(new byte[charSize], 0, charSize);
					prev = key;
				}
				// A two-byte zero length ends the block, which is then zero-padded to BlockSize.
				block.Write(new byte[2], 0, 2);
				block.SetLength(BlockSize);
				blocks.Add(block.ToArray());
			}
			// A zero block number ends the index, and the index is rounded up to whole blocks, so
			// 30 bytes become one block of 1024.
			WriteUInt(index, 0, 2);
			int indexBlocks = (int)(index.Length + BlockSize - 1) / BlockSize;
			index.SetLength(indexBlocks * BlockSize);

			byte[] header = new byte[256];
			if (big) Put(header, 0, 0xFEFF, 2);
			header[141] = (byte)version;
			Put(header, 146, BlockSize, 2);
			Put(header, 148, indexBlocks, 2);
			Put(header, 160, keys.Length, 4);
			// The version 5 fields lie two bytes later than the version 4 ones. Both write -1 and
			// the block count twice.
			if (version <= 4)
			{
				Put(header, 186, -1, 4);
				Put(header, 190, blocks.Count, 4);
				Put(header, 194, blocks.Count, 4);
			}
			else
			{
				// Only version 5 flags a non-Shift-JIS encoding. Shift-JIS leaves both flag bytes
				// zero.
				if (utf16) header[165] = 0x10;
				else if (encoding == "UTF-8") header[167] = 0x10;
				else if (encoding == "BOCU-1") header[167] = 0x20;
				Put(header, 188, -1, 4);
				Put(header, 192, blocks.Count, 4);
				Put(header, 196, blocks.Count, 4);
			}
			FileStream fs = new FileStream(path, FileMode.Create);
			fs.Write(header, 0, header.Length);
			index.WriteTo(fs);
			foreach (byte[] b in blocks) fs.Write(b, 0, b.Length);
			fs.Close();
		}

		static void Put(byte[] buf, int offset, int value, int size)
		{
			// Writes the low size bytes of value, least significant first, or in reverse order
			// when big is set. A value of -1 fills every byte with 0xFF.
			for (int i = 0; i < size; i++) buf[offset + (big ? size - 1 - i : i)] = (byte)(value >> (8 * i));
		}

		static void WriteUInt(Stream s, int value, int size)
		{
			byte[] b = new byte[size];
			Put(b, 0, value, size);
			s.Write(b, 0, size);
		}

		static byte[] Encode(string encoding, string text)
		{
			switch (encoding)
			{
				case "UTF-8": return new UTF8Encoding(false).GetBytes(text);
				case "UTF-16": return Encoding.Unicode.GetBytes(text);
				case "BOCU-1": return Bocu(text);
				default: return Encoding.GetEncoding(932).GetBytes(text);
			}
		}

		static readonly byte[] TrailBytes = { 1, 2, 3, 4, 5, 6, 0x10, 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18, 0x19, 0x1c, 0x1d, 0x1e, 0x1f };

		static byte Trail(int t)
		{
			// Values from 20 up are shifted by 13. Lower ones are looked up in TrailBytes.
			return t < 20 ? TrailBytes[t] : (byte)(t + 13);
		}

		static int FloorDiv(int a, int b)
		{
			// Rounds toward negative infinity, unlike C# division: FloorDiv(-1, 243) is -1, not 0.
			return (a - ((a % b) + b) % b) / b;
		}

		/// <summary>
		/// BOCU-1 for characters of the Basic Multilingual Plane.
		/// </summary>
		static byte[] Bocu(string text)
		{
			MemoryStream ms = new MemoryStream();
			// Each character is written as its difference from prev, which moves after every
			// character.
			int prev = 0x40;
			foreach (char ch in text)
			{
				int cp = ch;
				// Control characters and space are written as themselves, and every one of them
				// except space resets prev.
				if (cp <= 0x20)
				{
					ms.WriteByte((byte)cp);
					if (cp != 0x20) prev = 0x40;
					continue;
				}
				int d = cp - prev;
				// Small differences take one byte. For 'a' (0x61) after the starting 0x40, d = 33,
				// which is written as 0x90 + 33 = 0xB1.
				if (d >= -64 && d <= 63)
					ms.WriteByte((byte)(0x90 + d));
				else if (d >= 64 && d < 10513)
				{
					ms.WriteByte((byte)(0xd0 + (d - 64) / 243));
					ms.WriteByte(Trail((d - 64) % 243));
				}
				else if (d < -64 && d >= -10513)
				{
					// Negative differences use floor division, so the trail value stays between 0
					// and 242.
					int m = d + 64, lead = FloorDiv(m, 243);
					ms.WriteByte((byte)(0x50 + lead));
					ms.WriteByte(Trail(m - lead * 243));
				}
				else
				{
					int m = d >= 0 ? d - 10513 : d + 10513, lead = FloorDiv(m, 243 * 243), r = m - lead * 243 * 243;
					ms.WriteByte((byte)((d >= 0 ? 0xfb : 0x25) + lead));
					ms.WriteByte(Trail(r / 243));
					ms.WriteByte(Trail(r % 243));
				}
				// Hiragana, the common CJK ideographs and Hangul syllables each get a fixed base.
				// Any other character sets prev to the middle of its 128-code block.
				if (cp >= 0x3040 && cp <= 0x309f) prev = 0x3070;
				else if (cp >= 0x4e00 && cp <= 0x9fa5) prev = 0x7711;
				else if (cp >= 0xac00 && cp <= 0xd7a3) prev = 0xc1d1;
				else prev = (cp & 0xff80) + 0x40;
			}
			return ms.ToArray();
		}
	}
}
