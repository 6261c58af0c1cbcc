/*
 * Reads dictionary files in this binary format and yields every entry as a keyword, translation,
 * attribute flags and level. The constructor opens the file, parses the fixed 256-byte header by
 * major version and then the index of data block ids. Enumeration opens its own FileMapping on the
 * same file and walks the data blocks in index order. Entries are decoded with a text decoder
 * chosen from the header's encoding flags, which may be the custom BOCU decoder at the end. The
 * parsed Header struct, including the decoder and index array, is copied into every enumerator.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Collections;

namespace tangooboera_.Database
{
	public class PDICReader : IDisposable, IEnumerable
	{
		#region 構造体宣言

		/// <summary>
		/// CRLF (128) is the value left when no encoding is set. Masking it with EncodeMask (111)
		/// gives 0, so it falls to the Shift_JIS case in ReadIndex.
		/// </summary>
		private enum EncodeTypeEnum : uint
		{
			Shift_JIS = 0,
			Unicode   = 1,
			UTF8      = 2,
			BOCU      = 4,
			EncodeMask = 111,
			CRLF      = 128,
		}

		private enum Endian
		{
			Big    = 0,
			Little = 1,
		}

		/// <summary>
		/// Values match the attribute byte bits 0x10 to 0x80, so MoveNext can test each bit and set
		/// the matching flag.
		/// </summary>
		public enum WordAttributeEnum
		{
			Extend   = 16,
            LearnOff = 32,
			Modified = 64,
			Normal   = 128,
		}

		/// <summary>
		/// Holds the header fields parsed by ReadHeader, plus the open stream, parsed index and
		/// decoder that the enumerators need.
		/// </summary>
		private struct Header {
			public uint major_version;
			public uint minor_version;
			public uint keyword_length;
			public uint tr_length;
			public uint exam_length;
			public uint pron_length;
			public uint block_size;
			public uint index_block;
			public uint empty_block;
			public uint num_index;
			public uint num_block;
			public uint num_words;
			public uint extheader_size;
			public uint bits;
			/// <summary>
			/// Byte length of the index area that sits between the header (plus extended header)
			/// and the first data block.
			/// </summary>
			public uint index_size;
			public EncodeTypeEnum encodeType;
			public Stream stream;
			public Index[] index;
			/// <summary>
			/// One decoder instance is shared by the reader and every enumerator, because the
			/// struct copy keeps the same reference.
			/// </summary>
			public Decoder dec;
			public Endian endian;
			
			/// <summary>
			/// The parameter is unused. It exists because this struct constructor must take a
			/// parameter, and it starts every field from zero with Little endian and the code page
			/// 932 decoder.
			/// </summary>
			public Header(object o) {
				major_version
					= minor_version
					= keyword_length
					= tr_length
					= exam_length
					= pron_length
					= index_size
					= block_size
					= index_block
					= empty_block
					= num_index
					= num_block
					= num_words
					= extheader_size
					= bits
					= 0;
				stream = null;
				encodeType = EncodeTypeEnum.CRLF;
				index = null;
				dec = Encoding.GetEncoding(932).GetDecoder();
				endian = Endian.Little;
			}
		}

		public class WordEntity
		{
			public WordAttributeEnum Attribute;
			public byte Level;
			public string Keyword;
			public string Translation;

			public WordEntity() {}
		}
		#endregion 構造体宣言
		#region メンバ変数宣言
		private Header header;
		private string filename;

		/// <summary>
		/// Walks the data blocks listed in the index. It keeps its own stream position, index
		/// cursor and previous key for prefix decompression.
		/// </summary>
		private class PDICEnumerator : IEnumerator, IDisposable
		{
			private Index index_next;
			private Header header;
			private string filename;
			/// <summary>
			/// Position in header.index of the next block to visit. Reset consumes entry 0
			/// directly, so this starts at 1.
			/// </summary>
			private int index_next_i = 1;
			/// <summary>
			/// Allocated once and overwritten on every MoveNext, so a caller that keeps Current
			/// must copy it first.
			/// </summary>
			private WordEntity currentWord = new WordEntity();
			private byte[] prev_key = null;
			private FileMapping stream = null;

			public PDICEnumerator(string filename, Header header) {
				this.header = header;
				this.filename = filename;
				Reset();
			}

			public object Current {
				get {
					return currentWord;
				}
			}

			/// <summary>
			/// Collects bytes up to a NUL terminator (two zero bytes for Unicode) or until the
			/// stream reaches next_position. The terminator is consumed but not returned.
			/// </summary>
			private byte[] ReadStringByte(long next_position) {
				ArrayList ret = new ArrayList();
				if (header.encodeType == EncodeTypeEnum.Unicode) {
					do {
						byte b1 = stream.ReadByte();
						byte b2 = stream.ReadByte();
						if (b1 == 0 && b2 == 0)
							break;
						ret.Add(b1);
						ret.Add(b2);
					} while (stream.Position != next_position);
				} else {
					do {
						byte b = stream.ReadByte();
						if (b == 0)
							break;
						ret.Add(b);
					} while (stream.Position != next_position);
				}
                return (byte[])ret.ToArray(typeof(byte));
			}

			private string ReadString(long next_position) {
				byte[] b = ReadStringByte(next_position);

				char[] c = new char[b.Length];
				int len = header.dec.GetChars(b, 0, b.Length, c, 0);
				return new string(c, 0, len);
			}
			
			/// <summary>
			/// Each record starts with a 2-byte length. A zero length marks the end of the current
			/// block, so the loop jumps to the next indexed block. It returns false once the index
			/// is used up and closes the stream then.
			/// </summary>
			public bool MoveNext() {
				long this_position = stream.Position;
				byte[] buf = { 0, 0, 0, 0 };
				byte[] readdata = stream.ReadBytes(2);
				buf[0] = readdata[0];
				buf[1] = readdata[1];
				while (buf[0] == 0 && buf[1] == 0 && buf[2] == 0 && buf[3] == 0) {
					if (index_next_i == header.index.Length) {
						this.stream.Close();
						this.stream = null;
						return false;
					}
					index_next = header.index[index_next_i];
					index_next_i++;
					// Block address is 256 + extended header + index area + id × block_size, plus
					// 2. For example, with ext 0, index_size 4096, block_size 1024 and id 3, it
					// seeks to 256 + 4096 + 3072 + 2 = 7426.
					stream.Seek(256 + header.extheader_size + header.index_size + index_next.id * header.block_size + 2, SeekOrigin.Begin);
					this_position = stream.Position;
					// Keys are prefix-compressed only within a block, so a new block restarts with
					// a full key.
					prev_key = null;
					buf[0] = buf[1] = buf[2] = buf[3] = 0;
					readdata = stream.ReadBytes(2);
					buf[0] = readdata[0];
					buf[1] = readdata[1];
				}
				uint len = Byte2UInt(buf[0], buf[1], header.endian);

				// Counts how many leading bytes of the previous key are reused. Unicode doubles it
				// because each character takes two bytes.
				int length = stream.ReadByte();
				if (header.encodeType == EncodeTypeEnum.Unicode)
					length *= 2;
				
				long next_position;
				byte[] keybyte;
				int att;
				// Versions up to 4 store the key before the attribute byte, while version 5 stores
				// the attribute first, with one more fixed byte. For a record at 1000 with len 20,
				// the next record is at 1023 (v4) or 1024 (v5).
				if (header.major_version <= 4) {
					next_position = this_position + len + 3;
					keybyte = ReadStringByte(next_position);
					att = stream.ReadByte();
				} else {
					next_position = this_position + len + 4;
					att = stream.ReadByte();
					keybyte = ReadStringByte(next_position);
				}
				
				char[] keystr = null;
				int strlen;
				if (prev_key == null) {
					keystr = new char[keybyte.Length];
					strlen = header.dec.GetChars(keybyte, 0, keybyte.Length, keystr, 0);
					prev_key = keybyte;
				} else {
					// A shared-prefix length longer than the previous key cannot be rebuilt, so
					// the record is rejected.
					if (length < 0 || length > prev_key.Length)
						throw new InvalidDataException("辞書データの見出し語の共通部分の長さが不正です。");
					keystr = new char[keybyte.Length + prev_key.Length];
					// Rebuilds the full key from the first `length` bytes of the previous key plus
					// the new suffix. For example, prev "abcd" with length 2 and suffix "xy" gives
					// "abxy". That rebuilt key then becomes prev_key for the next record.
					byte[] bufbuf = new byte[keybyte.Length + length];
					int i;
					for (i = 0;i < length;i++)
						bufbuf[i] = prev_key[i];
					i = length;
					for (int j = 0;j < keybyte.Length;j++) {
						bufbuf[i] = keybyte[j];
						i++;
					}
					strlen = header.dec.GetChars(bufbuf, 0, bufbuf.Length, keystr, 0);
					prev_key = bufbuf;
				}
				currentWord.Keyword = new String(keystr, 0, strlen);
				currentWord.Attribute = 0;
				if ((att & 0x80) != 0)
					currentWord.Attribute |= WordAttributeEnum.Normal;
				if ((att & 0x40) != 0)
					currentWord.Attribute |= WordAttributeEnum.Modified;
                if ((att & 0x20) != 0)
                    currentWord.Attribute |= WordAttributeEnum.LearnOff;
				if ((att & 0x10) != 0)
					currentWord.Attribute |= WordAttributeEnum.Extend;
				// The low three bits of the attribute byte give a level of 0 to 7.
				currentWord.Level = (byte)(att & 0x07);
				currentWord.Translation = ReadString(next_position);

				// The translation read stops at its NUL, so this seek skips any bytes left before
				// the next record.
				stream.Seek(next_position, SeekOrigin.Begin);
				return true;
			}
			
			/// <summary>
			/// Rewinds to the first indexed block. It reopens the file if a finished enumeration or
			/// Dispose closed it.
			/// </summary>
			public void Reset() {
				index_next = header.index[0];
				index_next_i = 1;
				prev_key = null;
				if (stream == null)
					stream = new FileMapping(filename);
				stream.Seek(256 + header.extheader_size + header.index_size + index_next.id * header.block_size + 2, SeekOrigin.Begin);
			}

			public void Dispose() {
				if (stream != null) {
					stream.Close();
					stream = null;
				}
			}

			~PDICEnumerator() {
				Dispose();
			}
		}

		/// <summary>
		/// One index entry: a data block id and the head keyword of that block.
		/// </summary>
		private struct Index {
			public uint id;
			public string keyword_head;

			public Index(uint id, string str) {
				this.id = id;
				keyword_head = str;
			}
		}

		#endregion メンバ変数宣言

		/// <summary>
		/// The reader keeps the FileStream open in header.stream until Dispose. Enumerators open
		/// the file again by name.
		/// </summary>
		public PDICReader(string filename)
		{
			this.filename = filename;
			header = new Header(null);
			header.stream = new FileStream(filename, FileMode.Open, FileAccess.Read);
			ReadHeader();
			ReadIndex();
		}

		#region プロパティ
		public uint Words {
			get { return header.num_words; }
		}

		public uint MajorVersion {
			get { return header.major_version; }
		}

		public uint MinorVersion {
			get { return header.minor_version; }
		}
		#endregion プロパティ
		#region メソッド

		/// <summary>
		/// Combines four bytes in the given order. Little-endian 0x78,0x56,0x34,0x12 gives
		/// 0x12345678.
		/// </summary>
		private static uint Byte2UInt(byte b1, byte b2, byte b3, byte b4, Endian endian) {
			if (endian == Endian.Little)
				return (uint)b1
					+ (uint)b2 * 0x100
					+ (uint)b3 * 0x10000
					+ (uint)b4 * 0x1000000;
			else
				return (uint)b4
					+ (uint)b3 * 0x100
					+ (uint)b2 * 0x10000
					+ (uint)b1 * 0x1000000;
		}

		/// <summary>
		/// Little-endian 0x34,0x12 gives 0x1234, and big-endian gives 0x3412.
		/// </summary>
		private static uint Byte2UInt(byte b1, byte b2, Endian endian) {
			if (endian == Endian.Little)
				return (uint)b1
					+ (uint)b2 * 0x100;
			else
				return (uint)b2
					+ (uint)b1 * 0x100;
		}

		/// <summary>
		/// Field offsets and widths depend on the major version at byte 141. Versions 4 and 5 use
		/// 32-bit counts at different offsets. Any other version leaves the counts at zero.
		/// </summary>
		private void ReadHeader() {
			Byte[] buf = new Byte[256];
			header.stream.Read(buf, 0, 256);
			
			header.major_version = buf[141];
			header.minor_version = buf[140];

			switch (header.major_version) {
				case 2:
					header.keyword_length = 128;
					header.tr_length = 300;
					header.block_size = Byte2UInt(buf[146], buf[147], header.endian);
					header.exam_length = 300;
					header.pron_length = 0;
					header.index_block = Byte2UInt(buf[148], buf[149], header.endian);
					// Two 0xFF bytes are kept as the 32-bit all-ones value, not widened to 0xFFFF.
					if (buf[154] == 0xFF && buf[155] == 0xFF)
						header.empty_block = 0xFFFFFFFF;
					else
						header.empty_block = Byte2UInt(buf[154], buf[155], header.endian);
					header.num_block = Byte2UInt(buf[158], buf[159], header.endian);
					header.num_index = Byte2UInt(buf[156], buf[157], header.endian);
					header.num_words = Byte2UInt(buf[160], buf[161], buf[162], buf[163], header.endian);
					header.encodeType = EncodeTypeEnum.CRLF;
					header.extheader_size = 0;
					header.bits = 16;
					// Versions 2 and 3 size the index in fixed 2048-byte units, so 4 index blocks
					// give 8192 bytes.
					header.index_size = Byte2UInt(buf[148], buf[149], header.endian) * 2048;
					break;

				case 3:
					header.keyword_length = 248;
					header.tr_length = 3000;
					header.block_size = Byte2UInt(buf[146], buf[147], header.endian);
					header.exam_length = 20000;
					header.pron_length = 1000;
					header.index_block = Byte2UInt(buf[148], buf[149], header.endian);
					if (buf[154] == 0xFF && buf[155] == 0xFF)
						header.empty_block = 0xFFFFFFFF;
					else
						header.empty_block = Byte2UInt(buf[154], buf[155], header.endian);
					header.num_block = Byte2UInt(buf[158], buf[159], header.endian);
					header.num_index = Byte2UInt(buf[156], buf[157], header.endian);
					header.num_words = Byte2UInt(buf[160], buf[161], buf[162], buf[163], header.endian);
					header.encodeType = EncodeTypeEnum.CRLF;
					header.extheader_size = 0;
					header.bits = 16;
					header.index_size = header.index_block * 2048;
					break;

				case 4:
					header.keyword_length = 248;
					header.tr_length = 3000;
					header.block_size = Byte2UInt(buf[146], buf[147], header.endian);
					header.exam_length = 20000;
					header.pron_length = 1000;
					header.index_block = Byte2UInt(buf[148], buf[149], header.endian);
					if (buf[189] == 0xFF && buf[188] == 0xFF && buf[187] == 0xFF && buf[186] == 0xFF)
						header.empty_block = 0xFFFFFFFF;
					else
						header.empty_block = Byte2UInt(buf[186], buf[187], buf[188], buf[189], header.endian);
					header.num_block = Byte2UInt(buf[194], buf[195], buf[196], buf[197], header.endian);
					header.num_index = Byte2UInt(buf[190], buf[191], buf[192], buf[193], header.endian);
					header.num_words = Byte2UInt(buf[160], buf[161], buf[162], buf[163], header.endian);
					header.encodeType = EncodeTypeEnum.CRLF;
					header.extheader_size = Byte2UInt(buf[182], buf[183], buf[184], buf[185], header.endian);
					header.bits = (uint)(buf[198] == 0 ? 16 : 32);
					// Here the index is sized in data blocks: index_block 4 with block_size 1024
					// gives 4096.
					header.index_size = header.index_block * header.block_size;
					break;

				case 5:
					// Endianness is set before any multi-byte field is read, so every later
					// Byte2UInt in this case uses it.
					if (buf[0] == 0xFE && buf[1] == 0xFF)
						header.endian = Endian.Big;
					header.keyword_length = 248;
					header.tr_length = 3000;
					header.block_size = Byte2UInt(buf[146], buf[147], header.endian);
					header.exam_length = 20000;
					header.pron_length = 1000;
					header.index_block = Byte2UInt(buf[148], buf[149], header.endian);
					if (buf[191] == 0xFF && buf[190] == 0xFF && buf[189] == 0xFF && buf[188] == 0xFF)
						header.empty_block = 0xFFFFFFFF;
					else
						header.empty_block = Byte2UInt(buf[188], buf[189], buf[190], buf[191], header.endian);
					header.num_block = Byte2UInt(buf[196], buf[197], buf[198], buf[199], header.endian);
					header.num_index = Byte2UInt(buf[192], buf[193], buf[194], buf[195], header.endian);
					header.num_words = Byte2UInt(buf[160], buf[161], buf[162], buf[163], header.endian);
					// The Unicode flag at byte 165 wins over the encoding code at byte 167. An
					// unlisted code at byte 167 keeps the CRLF default.
					if (buf[165] == 0x10) {
						header.encodeType = EncodeTypeEnum.Unicode;
					} else switch (buf[167])
					{
						case 0x00:
						case 0x01:
						case 0x02:
							header.encodeType = EncodeTypeEnum.CRLF;
							break;
						case 0x10:
							header.encodeType = EncodeTypeEnum.UTF8;
							break;
						case 0x20:
							header.encodeType = EncodeTypeEnum.BOCU;
							break;
					}
					header.extheader_size = Byte2UInt(buf[184], buf[185], buf[186], buf[187], header.endian);
					header.bits = (uint)(buf[182] == 0 ? 16 : 32);
					header.index_size = header.index_block * header.block_size;
					break;
			}
			// Leaves the stream at the start of the index area, which ReadIndex reads next.
			header.stream.Seek(header.extheader_size, SeekOrigin.Current);
		}

		/// <summary>
		/// Picks the decoder, then reads entries of a block id (2 or 4 bytes, per bits) followed by
		/// a NUL-terminated head keyword. The first zero id is still stored. A second zero id ends
		/// the index.
		/// </summary>
		private void ReadIndex() {
			int empty_counter = 0;
			uint id;
			byte[] buf4 = new byte[4];
			ArrayList arr = new ArrayList();

			// After the mask: Unicode is 1, UTF8 is 2, BOCU is 4, and CRLF becomes 0, which maps
			// to Shift_JIS.
			switch (header.encodeType & EncodeTypeEnum.EncodeMask)
			{
				case EncodeTypeEnum.BOCU:
					header.dec = new BOCUDecoder();
					break;
				case EncodeTypeEnum.UTF8:
					header.dec = Encoding.UTF8.GetDecoder();
					break;
				case EncodeTypeEnum.Unicode:
					if (header.endian == Endian.Big)
						header.dec = Encoding.BigEndianUnicode.GetDecoder();
					else
						header.dec = Encoding.Unicode.GetDecoder();
					break;
				case EncodeTypeEnum.Shift_JIS:
				default:
					header.dec = Encoding.GetEncoding(932).GetDecoder();
					break;
			}
			while (true) {
				buf4[0] = buf4[1] = buf4[2] = buf4[3] = 0;
				header.stream.Read(buf4, 0, (int)header.bits / 8);

				id = header.bits == 16 ? Byte2UInt(buf4[0], buf4[1], header.endian)
					: Byte2UInt(buf4[0], buf4[1], buf4[2], buf4[3], header.endian);

				if (id == 0) {
					empty_counter++;
					if (empty_counter == 2)
						break;
				}

				ArrayList str = new ArrayList();
				while (true) {
					if (header.encodeType == EncodeTypeEnum.Unicode) {
						byte b1 = (byte)header.stream.ReadByte();
						byte b2 = (byte)header.stream.ReadByte();
						if (b1 == 0 && b2 == 0)
							break;
						str.Add(b1);
						str.Add(b2);
					} else {
						byte b = (byte)header.stream.ReadByte();
						if (b == 0)
							break;
						str.Add(b);
					}
				}

				byte[] bb = (byte[])str.ToArray(typeof(byte));
				char[] c = new char[bb.Length];
				int len = header.dec.GetChars(bb, 0, bb.Length, c, 0);
				string s = new string(c, 0, len);
				arr.Add(new Index(id, s));
			}

			header.index = (Index[])arr.ToArray(typeof(Index));
		}
		#endregion メソッド

		#region IEnumerable メンバ
		/// <summary>
		/// Each call returns a new enumerator with its own file handle, starting at the first
		/// block.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return new PDICEnumerator(filename, header);
		}
		#endregion

		#region IDisposable メンバ

		/// <summary>
		/// Closes only the reader's header stream. Enumerators close their own streams.
		/// </summary>
		public void Dispose()
		{
			if (header.stream != null)
			{
				header.stream.Close();
				header.stream = null;
			}
		}

		~PDICReader()
		{
			Dispose();
		}
		#endregion

		/// <summary>
		/// Decodes BOCU-1 bytes into UTF-16 characters. It keeps a running base value (prev) that
		/// each code point is coded relative to.
		/// </summary>
		private class BOCUDecoder : Decoder
		{
			#region 変換テーブル
			private byte[] byteToTrail = {
											 255, 0,   1,   2,   3,   4,   5,   255, 255, 255, 255,
    255, 255, 255, 255, 255, 6,   7,   8,   9,   10,  11,  12,  13,  14,  15,  255,
    255, 16,  17,  18,  19,  255,
};
			#endregion

			public BOCUDecoder()
			{
			}

			public override int GetCharCount(byte[] bytes, int index, int count) { return -1; }

			/// <summary>
			/// Decodes all input into 16-bit code units first, then writes as many as fit into
			/// array_out. It returns the number of characters written.
			/// </summary>
			public override int GetChars(byte[] array_in, int start_in, int count_in,
			   char[] array_out, int index_out)
			{
				/* BOCU-1デコード関数 */
				int d = start_in;
				ArrayList tmp = new ArrayList();
				ushort prev = 64; /* previous state value */
				ushort cp = 0;
				Decoder dec = Encoding.Unicode.GetDecoder();

				int dist = 0;

				for (d = start_in; d < start_in + count_in; )
				{
					byte c1, c2;
					c1 = c2 = 0;
					byte b = array_in[d];
					// Up to two following bytes are taken as trail values. Bytes up to 32 go
					// through byteToTrail, and the others are reduced by 13. Near the end of
					// input, a missing trail byte stays 0.
					if (d < start_in + count_in - 1)
					{
						c1 = array_in[d + 1];
						if (c1 <= 32) c1 = byteToTrail[c1];
						else c1 -= 13;
					}
					if (d < start_in + count_in - 2)
					{
						c2 = array_in[d + 2];
						if (c2 <= 32) c2 = byteToTrail[c2];
						else c2 -= 13;
					}

					dist = 1;

					// The lead byte decides the form. Bytes up to 32 are literal, 0x50 to 0xCF is
					// a one-byte offset from prev, and the outer ranges add one or two trail
					// bytes. For example, with prev 0x40, lead 0x91 gives 0x40 + 1 = 0x41.
					if (b <= 32) cp = b;
					else if (b >= 0x50 && b <= 0xcf) cp = (ushort)(prev + (b - 0x90));
					else if (b >= 0x25 && b <= 0x4f) { cp = (ushort)(prev + (b - 0x50) * 243 - 64 + c1); dist = 2; }
					else if (b >= 0xd0 && b <= 0xfa) { cp = (ushort)(prev + (b - 0xd0) * 243 + 64 + c1); dist = 2; }
					else if (b >= 0x21 && b <= 0x24) { cp = (ushort)(prev + (b - 0x25) * 243 * 243 - 10513 + c1 * 243 + c2); dist = 3; }
					else if (b >= 0xfb && b <= 0xfe) { cp = (ushort)(prev + (b - 0xfb) * 243 * 243 + 10513 + c1 * 243 + c2); dist = 3; }

					// A literal control byte resets prev to 0x40, except a space, which keeps it.
					// Any other code point moves prev to a fixed centre for kana, CJK or Hangul
					// ranges, or else to its own 128-block plus 0x40. For 0x41 that gives 0x40.
					if (b <= 32)
					{
						tmp.Add((ushort)b);
						if (b != 0x20) prev = 0x40;
					}
					else if (b != 0xFF)
					{
						tmp.Add(cp);
						if (cp >= 0x3040 && cp <= 0x309F) prev = 0x3070;
						else if (cp >= 0x4e00 && cp <= 0x9fa5) prev = 0x7711;
						else if (cp >= 0xac00 && cp <= 0xd7a3) prev = 0xc1d1;
						else prev = (ushort)((cp & 0xFF80) + 0x40);
					}
					else prev = 0x40;

					d += dist;
				}

				// Each code unit is split into little-endian bytes and run through a UTF-16
				// decoder, one output character per unit.
				for (d = 0; d < array_out.Length && d < tmp.Count; d++)
				{
					byte[] s = new byte[2];
					ushort data = ((ushort[])tmp.ToArray(typeof(ushort)))[d];
					s[0] = (byte)(data & 0xFF);
					s[1] = (byte)((data >> 8) & 0xFF);
					dec.GetChars(s, 0, 2, array_out, d);
				}

				return d;
			}
		}
	}
}
