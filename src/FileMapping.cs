/*
 * Gives byte-level, read-only access to a file through a Win32 file mapping, keeping a single
 * mapped view and a logical read position. The constructor opens the file, creates a mapping over
 * its whole size and maps a first view from offset 0. Every read, seek and Position change then
 * goes through MovePointer, which remaps the view, aligned down to the allocation granularity,
 * whenever the requested bytes lie outside it. Reads copy bytes from the view into managed memory,
 * and Close or Dispose unmaps the view and closes both handles.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace tangooboera_
{
	/// <summary>
	/// ファイルをメモリマップして読み込むクラス。
	/// </summary>
	public class FileMapping : IDisposable 
	{
		//使いそうなやつだけ
		enum FileAccess : uint
		{
			/// <summary>
			/// Access values for CreateFile; only READ is used here.
			/// </summary>
			ALL = 0x10000000, EXECUTE = 0x20000000, WRITE = 0x40000000, READ = 0x80000000
		}
		enum FileMode : uint
		{
			CREATE_NEW = 1, CREATE_ALWAYS = 2, OPEN_EXISTING = 3, OPEN_ALWAYS = 4, TRUNCATE_EXISTING = 5
		}
		enum FileShare : uint
		{
			READ = 0x00000001, WRITE = 0x00000002, DELETE = 0x00000004
		}
		enum FileAttribute : uint
		{
			NORMAL = 0x00000080
		}
		/// <summary>
		/// Protection values for CreateFileMapping; only READONLY is used.
		/// </summary>
		enum PageProtection : uint
		{
			NOACCESS                = 0x01,
			READONLY                = 0x02,
			READWRITE               = 0x04,
			WRITECOPY               = 0x08,
			EXECUTE                 = 0x10,
			EXECUTE_READ            = 0x20,
			EXECUTE_READWRITE       = 0x40,
			EXECUTE_WRITECOPY       = 0x80,
			GUARD                   = 0x100,
			NOCACHE                 = 0x200,
			WRITECOMBINE            = 0x400,
		}
		/// <summary>
		/// Access values for MapViewOfFile; only READ is used.
		/// </summary>
		enum FileMapMode : uint
		{
			COPY = 0x0001, WRITE = 0x0002, READ = 0x0004, ALL_ACCESS = 0x001f
		}

		/// <summary>
		/// Mirrors the Win32 SYSTEM_INFO layout filled by GetSystemInfo; the constructor reads only
		/// dwAllocationGranularity from it.
		/// </summary>
		public struct SYSTEM_INFO
		{
			internal _PROCESSOR_INFO_UNION uProcessorInfo;
			public uint dwPageSize;
			public uint lpMinimumApplicationAddress;
			public uint lpMaximumApplicationAddress;
			public uint dwActiveProcessorMask;
			public uint dwNumberOfProcessors;
			public uint dwProcessorType;
			public uint dwAllocationGranularity;
			public uint dwProcessorLevel;
			public uint dwProcessorRevision;
		}
		[StructLayout(LayoutKind.Explicit)]
		public struct _PROCESSOR_INFO_UNION
		{
			[FieldOffset(0)]
			internal uint dwOemId;
			[FieldOffset(0)]
			internal ushort wProcessorArchitecture;
			[FieldOffset(2)]
			internal ushort wReserved;
		}

		[DllImport("kernel32.dll", EntryPoint="GetSystemInfo")]
		private static extern void GetSystemInfo(out SYSTEM_INFO lpSystemInfo);

		[DllImport("kernel32.dll", EntryPoint="GetFileSize")]
		private static extern uint GetFileSize(IntPtr hFile, [MarshalAs(UnmanagedType.U4)] out uint sizeHigh);

		[DllImport("kernel32.dll",SetLastError=true,CharSet=CharSet.Auto)]
		private static extern IntPtr CreateFile(string filename, [MarshalAs(UnmanagedType.U4)] tangooboera_.FileMapping.FileAccess fileaccess, 
			[MarshalAs(UnmanagedType.U4)] tangooboera_.FileMapping.FileShare fileshare, int securityattributes, 
			[MarshalAs(UnmanagedType.U4)] tangooboera_.FileMapping.FileMode creationdisposition, 
			[MarshalAs(UnmanagedType.U4)] tangooboera_.FileMapping.FileAttribute attrib, IntPtr template);

		[DllImport("kernel32.dll",SetLastError=true)]
		private static extern bool CloseHandle(IntPtr hObject);

		[DllImport("kernel32.dll",SetLastError=true,CharSet=CharSet.Auto)]
		private static extern IntPtr CreateFileMapping(IntPtr hFile, IntPtr lpFileMappingAttributes, 
			tangooboera_.FileMapping.PageProtection flProtect, uint dwMaximumSizeHigh, uint dwMaximumSizeLow, string name);

		[DllImport("kernel32.dll")]
		private static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject, [MarshalAs(UnmanagedType.U4)] tangooboera_.FileMapping.FileMapMode desiredAccess, 
				uint dwFileOffsetHigh, uint dwFileOffsetLow, uint dwNumberOfBytesToMap);

		[DllImport("kernel32.dll")]
		private static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);

		/// <summary>
		/// Two RtlMoveMemory bindings: this one copies into a managed array for ReadBytes, and the
		/// next copies into a single byte for ReadByte.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint="RtlMoveMemory")]
		private static extern void CopyMemory([MarshalAs(UnmanagedType.LPArray)] byte[] dest, IntPtr src, uint length);

		[DllImport("kernel32.dll", EntryPoint="RtlMoveMemory")]
		private static extern void CopyMemory(out byte dest, IntPtr src, uint length);

		/// <summary>
		/// Zero means not opened or not mapped, and Close checks each handle against zero.
		/// </summary>
		private IntPtr hFile = IntPtr.Zero;
		private IntPtr hFMap = IntPtr.Zero;
		private IntPtr pmap = IntPtr.Zero;

		private ulong size;
		private uint unitsize;


		/// <summary>
		/// currentpoint is the logical file position, viewtop the file offset where the mapped view
		/// starts, viewpointer is currentpoint minus viewtop, and viewsize is the view's length in
		/// bytes.
		/// </summary>
		private ulong currentpoint;
		private int viewpointer;
		private ulong viewtop;

		private ulong viewsize;

		public FileMapping (string filename)
		{
			SYSTEM_INFO si;
			GetSystemInfo(out si);
			unitsize = si.dwAllocationGranularity; //must to be a power of two

			this.hFile = CreateFile (filename, FileMapping.FileAccess.READ, FileShare.READ, 0, FileMode.OPEN_EXISTING, FileAttribute.NORMAL, IntPtr.Zero);
			if ( this.hFile == new IntPtr(-1) )
			{	//失敗ならInvalidHandleでhFileが-1で帰ってくる
				// Resetting to zero keeps Close from passing the invalid handle to CloseHandle.
				this.hFile = IntPtr.Zero;
				throw new System.Exception();
			}
			uint sizeHigh;
			uint sizeLow = GetFileSize (this.hFile, out sizeHigh);
			// Joins the two 32-bit halves that GetFileSize returns into one 64-bit size.
			this.size = sizeLow + ((ulong)sizeHigh) * 0x100000000;


			//バッファobjectを作る
			this.hFMap = CreateFileMapping (hFile, IntPtr.Zero, PageProtection.READONLY, sizeHigh, sizeLow, null);
			//CreateFileMappingはmemoryを確保してない

			currentpoint = 0;
			viewtop = 0;//とりあえず0地点で初期化（SEGV予防）
			// A view is capped at 0x7fffffff bytes, so its length fits the uint argument and
			// offsets within it fit viewpointer's int.
			if ( this.size < 0x7fffffff )
			{
				viewsize = this.size;
			}
			else
			{
				viewsize = 0x7fffffff;
			}
			pmap = MapViewOfFile(hFMap, FileMapping.FileMapMode.READ, 0, 0, (uint)this.viewsize);
			//MapViewOfFileはmemoryを確保してbaseaddressを返す機能
		}

		/// <summary>
		/// ファイルマッピングとファイルのハンドルを閉じる
		/// </summary>
		public void Close ()
		{
			if ( this.pmap != IntPtr.Zero )
				UnmapViewOfFile(this.pmap);
			if ( this.hFMap != IntPtr.Zero )
				CloseHandle(this.hFMap);
			if ( this.hFile != IntPtr.Zero )
				CloseHandle(this.hFile);
		}

		public void Dispose ()
		{
			Close();
		}

		public long Position
		{
			get
			{
				return (long) currentpoint;
			}
			set
			{
				// Moves with a zero-byte demand, which remaps only if the new point lies outside
				// the view.
				MovePointer((ulong)value, 0);
			}
		}

		public byte[] ReadBytes (uint count)
		{
			ulong start = currentpoint;
			// count is clipped to the bytes left in the file and then to what the view holds from
			// currentpoint; reading at or past the end gives an empty array.
			ulong remain = start < size ? size - start : 0;
			uint length = count > remain ? (uint)remain : count;
			if ( length > 0 )
			{
				MovePointer(start, length);
				ulong inview = viewtop + viewsize - currentpoint;
				if ( pmap == IntPtr.Zero )
					length = 0;
				else if ( length > inview )
					length = (uint)inview;
			}
			byte[] data = new byte[length];
			if ( length > 0 )
				CopyMemory(data, (IntPtr)(pmap.ToInt64() + viewpointer), length);
			// The position advances by the requested count, not by the bytes copied. With a
			// 100-byte file at position 90, ReadBytes(20) returns 10 bytes and leaves Position at
			// 110, where ReadByte throws EndOfStreamException.
			MovePointer(start+count, 0);

			return data;
		}

		public byte ReadByte ()
		{
			byte data;
			if ( currentpoint >= size )
				throw new EndOfStreamException();
			MovePointer(currentpoint, 1);
			if ( pmap == IntPtr.Zero )
				throw new EndOfStreamException();
			CopyMemory(out data, (IntPtr)(pmap.ToInt64() + viewpointer), 1);
			MovePointer(currentpoint+1, 0);

			return data;
		}

		public void Seek(long position, SeekOrigin origin)
		{
			// Any other origin value leaves this at 0. A result below zero becomes a very large
			// unsigned position when cast, so ReadByte then throws and ReadBytes returns an empty
			// array.
			long newposition = 0;
			switch (origin)
			{
				case SeekOrigin.Begin:
					newposition = position;
					break;
				case SeekOrigin.Current:
					newposition = position + (long)currentpoint;
					break;
				case SeekOrigin.End:
					newposition = (long)size + position;
					break;
			}

			MovePointer((ulong)newposition, 0);
		}

		/// <summary>
		/// Remaps when the requested range starts before or ends beyond the current view or when no
		/// view exists. The range is first clipped to the file end. With a unitsize of 65536 and a
		/// point of 200000, viewtop is 196608 and viewpointer is 3392.
		/// </summary>
		private void MovePointer (ulong point, ulong size_demand)
		{
			if ( point >= size ) size_demand = 0;
			else if ( point + size_demand > size ) size_demand = size - point;

			if ( point + size_demand > viewtop + viewsize || point < viewtop || pmap == IntPtr.Zero )
			{
				viewtop = (point / unitsize)*unitsize;

				// viewsize is the rest of the file from viewtop, capped at 0x7fffffff.
				if ( size - viewtop < 0x7fffffff )
				{
					viewsize = size - viewtop;
				}
				else
				{
					viewsize = 0x7fffffff;
				}

				// The old view is released before the new one is mapped, so at most one view is
				// held at a time.
				if ( pmap != IntPtr.Zero ) UnmapViewOfFile(this.pmap);
				// The 64-bit viewtop is split into the high and low 32-bit offset words
				// MapViewOfFile expects. A failed map leaves pmap zero, which both read methods
				// check.
				this.pmap = MapViewOfFile(hFMap, FileMapping.FileMapMode.READ, (uint)(this.viewtop >> 32), (uint)(this.viewtop & 0xffffffff), (uint)viewsize);
			}
			currentpoint = point;
			viewpointer = (int)(currentpoint - viewtop);
		}
    }
}
