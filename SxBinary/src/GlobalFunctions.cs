using System;
using System.Text;
using System.Xaml;
using scbscript;
using cssys;
using static cssys.SUtils;
using static cssys.SStrings;
using static cssys.SConverter;
using static cssys.SArrayOperator;

namespace SxBinary
{
	static class GlobalFunctions
	{
		public static SBStructures Structures { get; set; }
		public static SyntaxBase Syntax { get; set; }

		public static long fileSize { get { return Structures.Window.Size; } }
		const int BlockBuffer = 1024;

		public static byte getUInt8(long address)
		{
			var window = Structures.Window;
			if (address < 0 || address + 1 > window.Size)
				throw new SBErrorException(Syntax, "The data is out of ranges.");
			var ret = new byte[1];
			window.GetRawBytes(address, ret);
			return ret[0];
		}
		public static sbyte getInt8(long address)
		{
			var window = Structures.Window;
			if (address < 0 || address + 1 > window.Size)
				throw new SBErrorException(Syntax, "The data is out of ranges.");
			var ret = new byte[1];
			window.GetRawBytes(address, ret);
			return (sbyte)ret[0];
		}
		public static Int16 getInt16(long address)
		{
			var window = Structures.Window;
			if (address < 0 || address + 2 > window.Size)
				throw new SBErrorException(Syntax, "The data is out of ranges.");
			var ret = new byte[2];
			window.GetRawBytes(address, ret);
			return BitConverter.ToInt16(ret);
		}
		public static UInt16 getUInt16(long address)
		{
			var window = Structures.Window;
			if (address < 0 || address + 2 > window.Size)
				throw new SBErrorException(Syntax, "The data is out of ranges.");
			var ret = new byte[2];
			window.GetRawBytes(address, ret);
			return BitConverter.ToUInt16(ret);
		}
		public static Int32 getInt32(long address)
		{
			var window = Structures.Window;
			if (address < 0 || address + 4 > window.Size)
				throw new SBErrorException(Syntax, "The data is out of ranges.");
			var ret = new byte[4];
			window.GetRawBytes(address, ret);
			return BitConverter.ToInt32(ret);
		}
		public static UInt32 getUInt32(long address)
		{
			var window = Structures.Window;
			if (address < 0 || address + 4 > window.Size)
				throw new SBErrorException(Syntax, "The data is out of ranges.");
			var ret = new byte[4];
			window.GetRawBytes(address, ret);
			return BitConverter.ToUInt32(ret);
		}
		public static Int64 getInt64(long address)
		{
			var window = Structures.Window;
			if (address < 0 || address + 8 > window.Size)
				throw new SBErrorException(Syntax, "The data is out of ranges.");
			var ret = new byte[8];
			window.GetRawBytes(address, ret);
			return BitConverter.ToInt64(ret);
		}
		public static UInt64 getUInt64(long address)
		{
			var window = Structures.Window;
			if (address < 0 || address + 8 > window.Size)
				throw new SBErrorException(Syntax, "The data is out of ranges.");
			var ret = new byte[8];
			window.GetRawBytes(address, ret);
			return BitConverter.ToUInt64(ret);
		}
		public static float getFloat(long address)
		{
			var window = Structures.Window;
			if (address < 0 || address + 4 > window.Size)
				throw new SBErrorException(Syntax, "The data is out of ranges.");
			var ret = new byte[4];
			window.GetRawBytes(address, ret);
			return BitConverter.ToSingle(ret);
		}
		public static double getDouble(long address)
		{
			var window = Structures.Window;
			if (address < 0 || address + 8 > window.Size)
				throw new SBErrorException(Syntax, "The data is out of ranges.");
			var ret = new byte[8];
			window.GetRawBytes(address, ret);
			return BitConverter.ToDouble(ret);
		}
		public static object[] getBytes(long address, int size)
		{
			var window = Structures.Window;
			if (address < 0 || address + size > window.Size)
				throw new SBErrorException(Syntax, "The data is out of ranges.");
			var ret = new byte[size];
			window.GetRawBytes(address, ret);
			object[] result = new object[size];
			for (int i = 0; i < size; i++)
				result[i] = ret[i];
			return result;
		}

		public static object[] getStringHead8(long address, int encoding)
		{
			var window = Structures.Window;
			var length = new byte[1];
			if (address < 0 || address + 1 > window.Size) 
				throw new SBErrorException(Syntax, "The data is out of ranges.");
			window.GetRawBytes(address, length);
			int stringSize = length[0];
			length = new byte[stringSize];
            if(address + 1 + stringSize > window.Size)
            {
                throw new SBErrorException(Syntax, "The data is out of ranges.");
            }
			window.GetRawBytes(address + 1, length);
			return new object[] { GetEncoding(encoding).GetString(length), 1 + stringSize };
		}
		public static object[] getStringHead16(long address, int encoding)
		{
			var window = Structures.Window;
			var length = new byte[2];

			if (address < 0 || address + 2 > window.Size) 
				throw new SBErrorException(Syntax, "The data is out of ranges.");
			window.GetRawBytes(address, length);
			int stringSize = BitConverter.ToUInt16(length);
			length = new byte[stringSize];
            if(address + 2 + stringSize > window.Size)
            {
                throw new SBErrorException(Syntax, "The data is out of ranges.");
            }
			window.GetRawBytes(address + 2, length);
			return new object[] { GetEncoding(encoding).GetString(length), 2 + stringSize };
		}

		public static object[] getStringHead32(long address, int encoding)
		{
			var window = Structures.Window;
			var length = new byte[4];
			if (address < 0 || address + 4 > window.Size)
				throw new SBErrorException(Syntax, "The data is out of ranges.");
			window.GetRawBytes(address, length);
			uint stringSize = BitConverter.ToUInt32(length);
            if(address + 4 + stringSize > window.Size)
            {
		        throw new SBErrorException(Syntax, "The data is out of ranges.");
		    }
			length = new byte[stringSize];
			window.GetRawBytes(address + 4, length);
			return new object[] { GetEncoding(encoding).GetString(length), 4 + stringSize };
		}
		public static object[] getStringNull(long address, int encoding)
		{
			var window = Structures.Window;
			// Room for the longest string allowed, its terminator and the byte past it that the
			// length check stops at.
			var ret = new byte[Math.Max(BlockBuffer, Structures.RootStructure.MaxStringLength + 2)];
			if (address < 0) 
				throw new SBErrorException(Syntax, "The data is out of ranges.");
			int offset = 0;
			window.GetRawBytes(address + offset, ret);
			int i = 0;
			for (; i < ret.Length; i++)
			{
				if (address + offset + i >= window.Size)
					throw new SBErrorException(Syntax, "The data is out of ranges.");
				if (offset + i > Structures.RootStructure.MaxStringLength)
					throw new SBErrorException(Syntax, $"The string length '{offset + i}' is out of ranges.");
				if (ret[offset + i] == 0)
					break;
			}
			if (i < ret.Length)
			{
				var bytes = new byte[offset + i];
				Buffer.BlockCopy(ret, 0, bytes, 0, offset + i);
				ret = bytes;
			}
			return new object[] { GetEncoding(encoding).GetString(ret), offset + i + 1 };
		}
		public static object[] getStringFix(long address,int stringSize,int encoding)
		{
			var window = Structures.Window;
            var length = stringSize;
			if (length < 0 || length > Structures.RootStructure.MaxStringLength)
                throw new SBErrorException(Syntax, $"The string length '{stringSize}' is out of ranges.");
            if (address < 0 || address + length > window.Size)
            {
                throw new SBErrorException(Syntax, "The data is out of ranges.");
            }

			var ret = new byte[length];
			window.GetRawBytes(address, ret);
			int offset = 0;
			for (; offset < length; offset++)
			{
				if (ret[offset] == 0)
					break;
			}
            if (offset < length)
            {
			    var bytes = new byte[offset];
			    Buffer.BlockCopy(ret, 0, bytes, 0, offset);
			    ret = bytes;
            }
			return new object[] { GetEncoding(encoding).GetString(ret), stringSize }; 		
		}

        public static string getString(scbscript.SValue[] obytes,int encoding)
        {
            var window = Structures.Window;

            var ret = new byte[obytes.Length];

            for (int i = 0; i < obytes.Length; i++)
            {
                ret[i] = (byte)obytes[i].Integer;
            }     

            return GetEncoding(encoding).GetString(ret);
        }

		public static void addItem(string name, string value, long address, long size)
		{
			var window = Structures.Window;
			if (address < 0 || address + size > window.Size)
				throw new SBErrorException(Syntax, "The data is out of ranges.");
			if (Structures.OnGetValue != null)
			{
				Structures.OnGetValue(name, value, address, size, SBStructures.Kind.Item);

#if DEBUG
				var b = new byte[size];
				window.GetRawBytes(address, b);
				var s = new StringBuilder();
				foreach (var ch in b)
				{
					s.AppendFormat("{0:X02},", ch);
				}
				DebugTrace("{0,-10}:{1}", name, s);
#endif
			}
		}

		private static Encoding GetEncoding(int encoding)
		{
			if (encoding < 0)
				encoding = (int)Structures.RootStructure.DefaultEncode;
			switch (encoding)
			{
				case 0:
					return Encoding.ASCII;
				case 1:
					return Encoding.GetEncoding("SHIFT_JIS");
				case 2:
					return Encoding.GetEncoding("iso-2022-jp");
				case 3:
					return Encoding.GetEncoding("EUC-JP");
				case 4:
					return Encoding.UTF8;
				case 5:
					return Encoding.Unicode;
				default:
					throw new SBErrorException(Syntax, "Unknown encoding.");
			}
		}
	}
}
