/*
 * SBItem describes one field of a binary layout and reads that field's value lazily from a window
 * of raw bytes shared by every item through a static SBStructures reference. Items form a chain
 * through their previous-item links. Each item's address is the previous item's address plus its
 * size, so items must be read in order for their addresses to be right. Reading a value converts
 * bytes by type and byte order, caches the result, and records how many bytes were used as the
 * item's size. For arrays, each element is read in turn while a running offset is kept.
 * Structures, functions and scripts hand the read to SBStructure.CalcValues or to a script
 * function, which reports the size it used. ClearCache resets the cached values so the layout can
 * be worked out again.
 */
namespace SxBinary
{
	using System;
	using System.Text;
    using System.Collections.Generic;
	using System.Linq;
	using scbscript;

    public class SBItem : SyntaxBase, IBValue
    {
		/// <summary>
		/// The order of the numeric values matters, because constructors and properties test ranges
		/// of them. Values below Bits8 are scalars, Bits8 to Bits64 are bit fields, String8 to
		/// StringFix are strings, and the rest are composite. s_sizes is indexed by these values.
		/// </summary>
		public enum Types
		{
			Int8 = 0,
			UInt8 = 1,
			Int16 = 2,
			UInt16 = 3,
			Int32 = 4,
			UInt32 = 5,
			Int64 = 6,
			UInt64 = 7,
			Float = 8,
			Double = 9,
			Bits8 = 10,
			Bits16 = 11,
			Bits32 = 12,
			Bits64 = 13,
			String8 = 14,
			String16 = 15,
			String32 = 16,
			StringNull = 17,
			StringFix = 18,
			Structure = 19,
			StartAddress = 20,
			Function = 21,
			Script = 22,
		}

		/// <summary>
		/// This is shared by all items and supplies Window (the raw bytes) and RootStructure (the
		/// limits and the interpreter). It must be set before any value is read.
		/// </summary>
		private static SBStructures _main = null;

		private string _name;
		private Types _type;
		private SBItem _previousItem;
		/// <summary>
		/// When non-null, the item is an array. The element count is evaluated from this value each
		/// time the array is read.
		/// </summary>
		private IBValue _arrayCount;
		private int _startBit;
		private int _bitCount;
		private SBinaryEdit.Encodings _encoding;
		private IBValue _stringFixSize;
		private SBStructure _struct;
		private scbscript.SValue _function;
		private object _value;
		/// <summary>
		/// A value of -1 means the size is only known after the value has been read. Otherwise this
		/// is the fixed size that ClearCache restores.
		/// </summary>
		private long _originalSize = -1;
		/// <summary>
		/// A value of -1 means not yet worked out. GetAddress fills it in from the previous item.
		/// </summary>
		private long _address = -1;
		private long _size = -1;
		/// <summary>
		/// This becomes false when an array holds more elements than can be displayed, so String
		/// can append "...".
		/// </summary>
		private bool _arrayInRanges = true;

		public static SBStructures Structures
		{
			get { return _main; }
			set { _main = value; }
		}

		/// <summary>
		/// This constructor is for scalar types Int8 to Double only. The size comes from s_sizes,
		/// so for example Int32 gives a size of 4 bytes.
		/// </summary>
		public SBItem(string name, Types type, SBItem previousItem, IBValue arrayCount = null)
		{
			if (type >= Types.Bits8)
			{
				throw new InvalidOperationException();
			}
			this._name = name;
			this._type = type;
			this._previousItem = previousItem;
			_size = _originalSize = s_sizes[(int)type];
			_arrayCount = arrayCount;
		}

		/// <summary>
		/// This constructor is for string types. The size stays -1 because it depends on the data.
		/// Only StringFix takes, and needs, a fixed size.
		/// </summary>
		public SBItem(string name, Types type, SBItem previousItem, SBinaryEdit.Encodings encoding, IBValue fixSize = null, IBValue arrayCount = null)
		{
			if (type < Types.String8 || type >= Types.Structure)
			{
				throw new InvalidOperationException();
			}
			if (type == Types.StringFix && fixSize == null)
			{
				throw new InvalidOperationException();
			}
			if (type != Types.StringFix && fixSize != null)
			{
				throw new InvalidOperationException();
			}
			this._name = name;
			this._type = type;
			this._previousItem = previousItem;
			this._encoding = encoding;
			this._stringFixSize = fixSize;
			this._arrayCount = arrayCount;
		}

		/// <summary>
		/// This constructor is for bit fields. Only the field marked isEndOfBits takes the
		/// container's size. The others have size 0, so the next item starts at the same address
		/// and shares the container. For example, Bits16 with startBit 12 and bitCount 4 passes (12
		/// + 4 ≤ 16), but startBit 13 with the same count throws.
		/// </summary>
		public SBItem(string name, Types type, SBItem previousItem, int startBit, int bitCount, bool isEndOfBits)
		{
			if (type < Types.Bits8 || type >= Types.String8)
			{
				throw new InvalidOperationException();
			}
			this._name = name;
			this._type = type;
			this._previousItem = previousItem;
			int sz = s_sizes[(int)type];
			_size = _originalSize = isEndOfBits ? sz : 0;
			if (startBit < 0 || startBit + bitCount > sz * 8)
			{
				throw new InvalidOperationException();
			}
			this._startBit = startBit;
			this._bitCount = bitCount;
		}

		/// <summary>
		/// The size of a structure item stays -1 until CalcValues reports how many bytes the
		/// structure used.
		/// </summary>
		public SBItem(string name, SBStructure structure, SBItem previousItem)
		{
			this._struct = structure;
			this._name = name;
			this._type = Types.Structure;
			this._previousItem = previousItem;
		}

		/// <summary>
		/// This constructor accepts Function or Script, the only types whose value is Function or
		/// higher.
		/// </summary>
		public SBItem(string name, Types type, scbscript.SValue function, SBItem previousItem)
		{
			if (type < Types.Function)
			{
				throw new InvalidOperationException();
			}
			this._function = function;
			this._name = name;
			this._type = type;
			this._previousItem = previousItem;
		}

		/// <summary>
		/// This creates the anchor of a chain: a StartAddress item with size 0 whose address is set
		/// from outside.
		/// </summary>
		public SBItem()
		{
			this._name = "_";
			this._type = Types.StartAddress;
			_size = 0;
		}

		public Types Type { get { return this._type; } }

		public string Name { get { return this._name; } }

		public object Value { get { return GetValue(); } }

		/// <summary>
		/// The getter works out the address lazily through GetAddress. Only the StartAddress anchor
		/// can be given an address directly.
		/// </summary>
		public long Address {
			get { return GetAddress(); }
			set
			{
				if(this._type != Types.StartAddress)
				{
					throw new InvalidOperationException();
				}
				this._address = value;
			}
		}
		/// <summary>
		/// The setter writes the original size as well, so ClearCache restores the value that was
		/// set.
		/// </summary>
		public long Size { get { return this._size; } set { _size = _originalSize = value; } }

		public SBItem PreviousItem { get { return this._previousItem; } set { _previousItem = value; } }

		const int BlockBuffer = 0x400;

		/// <summary>
		/// For Function items this reads Value, which may run the script function.
		/// </summary>
		public bool IsLong
		{
			get
			{
				if(_arrayCount != null)
				{
					return false;
				}
				if (_type < Types.String8)
				{
					return true;
				}
				if(_type == SBItem.Types.Function)
				{
					long? lv = Value as long?;
					double? dv = Value as double?;
					if (lv == null && dv == null)
					{
						return false;
					}
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// GetOneValue stores every integer type below UInt64, and every bit field, boxed as long.
		/// That is why a direct unbox works for them.
		/// </summary>
		public long Long
		{
			get
			{
				if (_arrayCount != null)
				{
					throw new SBErrorException(this, "It is illegal convertion to long.");
				}
				if(_type < Types.UInt64)
				{
					return (long)Value;
				}
				// UInt64 is boxed as ulong. In the default unchecked context, values above
				// long.MaxValue come out negative.
				if(_type == Types.UInt64)
				{
					return (long)(ulong)Value;
				}
				if(_type == Types.Float)
				{
					return (long)(float)Value;
				}
				if(_type == Types.Double)
				{
					return (long)(double)Value;
				}
				if (_type < Types.String8)
				{
					return (long)Value;
				}
				// A function result may be a long, a double or a string. A double is cut toward
				// zero, and a string throws.
				if (_type == SBItem.Types.Function)
				{
					long? lv = Value as long?;
					double? dv = Value as double?;
					if (lv == null && dv == null)
					{
						throw new SBErrorException(this, "It is illegal convertion to long.");
					}
					if(lv == null)
					{
						return (long)(double)dv;
					}
					return lv.Value;
				}
				throw new SBErrorException(this, "It is illegal convertion to long.");
			}
		}

		/// <summary>
		/// This formats a single value, or joins array elements with ", ". For example, 5 Int32
		/// elements with a display limit of 3 give "1, 2, 3...".
		/// </summary>
		public string String
		{
			get
			{
				if (_arrayCount == null)
				{
					object obj = Value;
					switch (_type)
					{
						case Types.Int8:
						case Types.UInt8:
						case Types.Int16:
						case Types.UInt16:
						case Types.Int32:
						case Types.UInt32:
						case Types.Int64:
							{
								long item = (long)obj;
								return item.ToString();
							}
						case Types.UInt64:
							{
								ulong item = (ulong)obj;
								return item.ToString();
							}
						case Types.Float:
							{
								float item = (float)obj;
								return item.ToString();
							}
						case Types.Double:
							{
								double item = (double)obj;
								return item.ToString();
							}
						case Types.Bits8:
						case Types.Bits16:
						case Types.Bits32:
						case Types.Bits64:
							{
								long item = (long)obj;
								return item.ToString();
							}
						case Types.String8:
						case Types.String16:
						case Types.String32:
						case Types.StringNull:
						case Types.StringFix:
							{
								string item = (string)obj;
								return item;
							}
						case Types.Function:
							{
								return obj.ToString();
							}
						case Types.Structure:
						case Types.Script:
							{
								return Constants.StructureValue;
							}
						default:
							{
								throw new InvalidOperationException();
							}
					}
				}
				else
				{
					// This array holds only the elements that can be displayed, not the full
					// count.
					object[] objs = (object[])Value;
					string over = _arrayInRanges ? string.Empty : "...";
					switch(_type)
					{
						case Types.Int8:
						case Types.UInt8:
						case Types.Int16:
						case Types.UInt16:
						case Types.Int32:
						case Types.UInt32:
						case Types.Int64:
							{
								StringBuilder values = new StringBuilder();
								for(int i = 0; i < objs.Length; i++)
								{
									if(i > 0)
									{
										values.Append(", ");
									}
									long item = (long)objs[i];
									values.Append(item.ToString());
								}
								values.Append(over);
								return values.ToString();
							}
						case Types.UInt64:
							{
								StringBuilder values = new StringBuilder();
								for (int i = 0; i < objs.Length; i++)
								{
									if (i > 0)
									{
										values.Append(", ");
									}
									ulong item = (ulong)objs[i];
									values.Append(item.ToString());
								}
								values.Append(over);
								return values.ToString();
							}
						case Types.Float:
							{
								StringBuilder values = new StringBuilder();
								for (int i = 0; i < objs.Length; i++)
								{
									if (i > 0)
									{
										values.Append(", ");
									}
									float item = (float)objs[i];
									values.Append(item.ToString());
								}
								values.Append(over);
								return values.ToString();
							}
						case Types.Double:
							{
								StringBuilder values = new StringBuilder();
								for (int i = 0; i < objs.Length; i++)
								{
									if (i > 0)
									{
										values.Append(", ");
									}
									double item = (double)objs[i];
									values.Append(item.ToString());
								}
								values.Append(over);
								return values.ToString();
							}
						case Types.Bits8:
						case Types.Bits16:
						case Types.Bits32:
						case Types.Bits64:
							{
								StringBuilder values = new StringBuilder();
								for (int i = 0; i < objs.Length; i++)
								{
									if (i > 0)
									{
										values.Append(", ");
									}
									long item = (long)objs[i];
									values.Append(item.ToString());
								}
								values.Append(over);
								return values.ToString();
							}
						case Types.String8:
						case Types.String16:
						case Types.String32:
						case Types.StringNull:
						case Types.StringFix:
							{
								StringBuilder values = new StringBuilder();
								for (int i = 0; i < objs.Length; i++)
								{
									if (i > 0)
									{
										values.Append(", ");
									}
									string item = (string)objs[i];
									values.Append(item);
								}
								values.Append(over);
								return values.ToString();
							}
						case Types.Function:
							{
								StringBuilder values = new StringBuilder();
								for (int i = 0; i < objs.Length; i++)
								{
									if (i > 0)
									{
										values.Append(", ");
									}
									values.Append(objs[i].ToString());
								}
								values.Append(over);
								return values.ToString();
							}
						// The elements of a structure array are null, so only a fixed marker
						// string is returned.
						case Types.Structure:
							{
								return Constants.StructureValue;
							}
						default:
							{
								throw new InvalidOperationException();
							}
					}
				}
			}
		}

		//for array
		internal IBValue ArrayCount { get { return this._arrayCount; } set { _arrayCount = value; } }

		/// <summary>
		/// This restores the fixed size, or marks the size unknown. It also drops the derived
		/// address and cached value so the next read works them out again. The StartAddress anchor
		/// keeps its address and size, because they are set from outside.
		/// </summary>
		public void ClearCache()
		{
			if (_originalSize >= 0)
			{
				this._size = _originalSize;
			}
			else if(_type != Types.StartAddress)
			{
				_size = -1;
			}
			if(_type != Types.StartAddress)
			{
				_address = -1;
			}
			_value = null;
		}

		/// <summary>
		/// Null results are not cached. Structure and Script items, which return null, are
		/// therefore read again on every access.
		/// </summary>
		protected object GetValue()
		{
			if (_value != null)
			{
				return _value;
			}
			if (_arrayCount == null)
			{
				// Offset starts at 0, and GetOneValue advances it by the bytes it used. That total
				// becomes the item's size.
				long addOffset = 0;
				_value = GetOneValue(ref addOffset);
				_size = addOffset;
				return _value;
			}

			// The count is read from another value, which may itself trigger a read.
			long count = _arrayCount.Long;
			if (_type != Types.Structure)
			{
				if (count < 0 || count > _main.RootStructure.MaxBasicArrayCount)
				{
					throw new SBErrorException(this, $"The array count '{count}' is out of ranges.");
				}
			}
			if (_type == Types.Structure)
			{
				if (count < 0 || count > _main.RootStructure.MaxStructureArrayCount)
				{
					throw new SBErrorException(this, $"The array count '{count}' is out of ranges.");
				}
			}
			// The displayed count is capped by MaxDispBasicArrayCount for both basic and structure
			// arrays. For example, a count of 5000 with a cap of 1000 stores 1000 elements.
			int dispCount = (int)count;
			if (dispCount > _main.RootStructure.MaxDispBasicArrayCount)
			{
				dispCount = (int)_main.RootStructure.MaxDispBasicArrayCount;
				_arrayInRanges = false;
			}
			else
			{
				_arrayInRanges = true;
			}
			object[] values = new object[dispCount];

			long offset = 0;
			// The start of a structure array is the end of the previous item, so a structure array
			// needs a previous item.
			if(_type == Types.Structure)
			{
				_address = _previousItem.Address + _previousItem.Size;
			}
			// The loop runs over the full count, not just the displayed elements, so the size
			// covers the whole array.
			for(int i = 0; i < count; i++)
			{
				if (i < dispCount)
				{
					values[i] =  GetOneValue(ref offset);
				}
				else
				{
					GetOneValue(ref offset);
				}
			}
			_value = values;
			_size = offset;
			return values;
		}
		/// <summary>
		/// This reads one element at GetAddress() + offset, checks it against the window size, and
		/// adds the element's byte count to offset. The boxed type it returns is what Long and
		/// String expect.
		/// </summary>
		protected object GetOneValue(ref long offset)
		{
			long address;
			byte[] bytes;
			switch (_type)
			{
				case Types.Int8:
					{
						bytes = new byte[1];
						address = GetAddress() + offset;
						// For fixed types, _size still holds the element width here. The
						// constructor or ClearCache set it before this read.
						if (address < 0 || address + _size > _main.Window.Size)
						{
							throw new SBErrorException(this, "The data is out of ranges.");
						}
						_main.Window.GetRawBytes(address, bytes);
						offset += _size;
						// The cast to sbyte sign-extends the byte, so 0xFF becomes -1.
						return (long)(sbyte)bytes[0];
					}
				case Types.UInt8:
					{
						bytes = new byte[1];
						address = GetAddress() + offset;
						if (address < 0 || address + _size > _main.Window.Size)
						{
							throw new SBErrorException(this, "The data is out of ranges.");
						}
						_main.Window.GetRawBytes(address, bytes);
						offset += _size;
						return (long)bytes[0];
					}
				case Types.Int16:
					{
						bytes = new byte[sizeof(Int16)];
						address = GetAddress() + offset;
						if (address < 0 || address + _size > _main.Window.Size)
						{
							throw new SBErrorException(this, "The data is out of ranges.");
						}
						_main.Window.GetRawBytes(address, bytes);
						// BitConverter reads in the host's byte order. The bytes are reversed when
						// the editor's BigEndian flag is set.
						if (SBinaryEdit.Self.BigEndian)
						{
							bytes = Enumerable.Reverse(bytes).ToArray();
						}
						offset += _size;
						return (long)BitConverter.ToInt16(bytes);
					}
				case Types.UInt16:
					{
						bytes = new byte[sizeof(UInt16)];
						address = GetAddress() + offset;
						if (address < 0 || address + _size > _main.Window.Size)
						{
							throw new SBErrorException(this, "The data is out of ranges.");
						}
						_main.Window.GetRawBytes(address, bytes);
						if (SBinaryEdit.Self.BigEndian)
						{
							bytes = Enumerable.Reverse(bytes).ToArray();
						}
						offset += _size;
						return (long)BitConverter.ToUInt16(bytes);
					}
				case Types.Int32:
					{
						bytes = new byte[sizeof(Int32)];
						address = GetAddress() + offset;
						if (address < 0 || address + _size > _main.Window.Size)
						{
							throw new SBErrorException(this, "The data is out of ranges.");
						}
						_main.Window.GetRawBytes(address, bytes);
						if (SBinaryEdit.Self.BigEndian)
						{
							bytes = Enumerable.Reverse(bytes).ToArray();
						}
						offset += _size;
						return (long)BitConverter.ToInt32(bytes);
					}
				case Types.UInt32:
					{
						bytes = new byte[sizeof(UInt32)];
						address = GetAddress() + offset;
						if (address < 0 || address + _size > _main.Window.Size)
						{
							throw new SBErrorException(this, "The data is out of ranges.");
						}
						_main.Window.GetRawBytes(address, bytes);
						if (SBinaryEdit.Self.BigEndian)
						{
							bytes = Enumerable.Reverse(bytes).ToArray();
						}
						offset += _size;
						return (long)BitConverter.ToUInt32(bytes);
					}
				case Types.Int64:
					{
						bytes = new byte[sizeof(Int64)];
						address = GetAddress() + offset;
						if (address < 0 || address + _size > _main.Window.Size)
						{
							throw new SBErrorException(this, "The data is out of ranges.");
						}
						_main.Window.GetRawBytes(address, bytes);
						if (SBinaryEdit.Self.BigEndian)
						{
							bytes = Enumerable.Reverse(bytes).ToArray();
						}
						offset += _size;
						// Int64 is returned as long, but UInt64 below stays ulong. That is why
						// Long and String have separate ulong branches.
						return BitConverter.ToInt64(bytes);
					}
				case Types.UInt64:
					{
						bytes = new byte[sizeof(UInt64)];
						address = GetAddress() + offset;
						if (address < 0 || address + _size > _main.Window.Size)
						{
							throw new SBErrorException(this, "The data is out of ranges.");
						}
						_main.Window.GetRawBytes(address, bytes);
						offset += _size;
						if (SBinaryEdit.Self.BigEndian)
						{
							bytes = Enumerable.Reverse(bytes).ToArray();
						}
						return BitConverter.ToUInt64(bytes);
					}
				case Types.Float:
					{
						bytes = new byte[sizeof(float)];
						address = GetAddress() + offset;
						if (address < 0 || address + _size > _main.Window.Size)
						{
							throw new SBErrorException(this, "The data is out of ranges.");
						}
						_main.Window.GetRawBytes(address, bytes);
						if (SBinaryEdit.Self.BigEndian)
						{
							bytes = Enumerable.Reverse(bytes).ToArray();
						}
						offset += _size;
						return BitConverter.ToSingle(bytes);
					}
				case Types.Double:
					{
						bytes = new byte[sizeof(double)];
						address = GetAddress() + offset;
						if (address < 0 || address + _size > _main.Window.Size)
						{
							throw new SBErrorException(this, "The data is out of ranges.");
						}
						_main.Window.GetRawBytes(address, bytes);
						if (SBinaryEdit.Self.BigEndian)
						{
							bytes = Enumerable.Reverse(bytes).ToArray();
						}
						offset += _size;
						return BitConverter.ToDouble(bytes);
					}
				// Bit fields read their whole container and then extract bits. Offset grows by
				// _size, which is 0 unless this is the field marked as the end.
				case Types.Bits8:
					{
						bytes = new byte[sizeof(byte)];
						address = GetAddress() + offset;
						if (address < 0 || address + _size > _main.Window.Size)
						{
							throw new SBErrorException(this, "The data is out of ranges.");
						}
						_main.Window.GetRawBytes(address, bytes);
						offset += _size;
						return GetBits(bytes[0]);
					}
				case Types.Bits16:
					{
						bytes = new byte[sizeof(UInt16)];
						address = GetAddress() + offset;
						if (address < 0 || address + _size > _main.Window.Size)
						{
							throw new SBErrorException(this, "The data is out of ranges.");
						}
						_main.Window.GetRawBytes(address, bytes);
						if (SBinaryEdit.Self.BigEndian)
						{
							bytes = Enumerable.Reverse(bytes).ToArray();
						}
						offset += _size;
						return GetBits(BitConverter.ToUInt16(bytes));
					}
				case Types.Bits32:
					{
						bytes = new byte[sizeof(UInt32)];
						address = GetAddress() + offset;
						if (address < 0 || address + _size > _main.Window.Size)
						{
							throw new SBErrorException(this, "The data is out of ranges.");
						}
						_main.Window.GetRawBytes(address, bytes);
						if (SBinaryEdit.Self.BigEndian)
						{
							bytes = Enumerable.Reverse(bytes).ToArray();
						}
						offset += _size;
						return GetBits(BitConverter.ToUInt32(bytes));
					}
				case Types.Bits64:
					{
						bytes = new byte[sizeof(UInt64)];
						address = GetAddress() + offset;
						if (address < 0 || address + _size > _main.Window.Size)
						{
							throw new SBErrorException(this, "The data is out of ranges.");
						}
						_main.Window.GetRawBytes(address, bytes);
						if (SBinaryEdit.Self.BigEndian)
						{
							bytes = Enumerable.Reverse(bytes).ToArray();
						}
						offset += _size;
						return GetBits(BitConverter.ToUInt64(bytes));
					}
				// The prefix is one byte, so the length is 0 to 255. The bytes used are the prefix
				// plus the length: a prefix of 5 uses 6 bytes.
				case Types.String8:
					{
						bytes = new byte[sizeof(byte)];
						address = GetAddress() + offset;
						if (address < 0 || address + sizeof(byte) > _main.Window.Size)
						{
							throw new SBErrorException(this, "The data is out of ranges.");
						}
						_main.Window.GetRawBytes(address, bytes);
						int length = bytes[0];
						bytes = new byte[length];
						if (address + sizeof(byte) + length > _main.Window.Size)
						{
							throw new SBErrorException(this, "The data is out of ranges.");
						}
						_main.Window.GetRawBytes(address + sizeof(byte), bytes);
						offset += sizeof(byte) + length;
						return this.GetEncoding().GetString(bytes);
					}
				case Types.String16:
					{
						bytes = new byte[sizeof(UInt16)];
						address = GetAddress() + offset;
						if (address < 0 || address + sizeof(UInt16) > _main.Window.Size)
						{
							throw new SBErrorException(this, "The data is out of ranges.");
						}
						_main.Window.GetRawBytes(address, bytes);
						if (SBinaryEdit.Self.BigEndian)
						{
							bytes = Enumerable.Reverse(bytes).ToArray();
						}
						// A ushort length is never negative. Only the MaxStringLength cap can
						// reject it.
						int length = BitConverter.ToUInt16(bytes);
						if (length < 0 || length > _main.RootStructure.MaxStringLength)
						{
							throw new SBErrorException(this, $"The string length '{length}' is out of ranges.");
						}
						bytes = new byte[length];
						if (address + sizeof(UInt16) + length > _main.Window.Size)
						{
							throw new SBErrorException(this, "The data is out of ranges.");
						}
						_main.Window.GetRawBytes(address + sizeof(UInt16), bytes);
						offset += sizeof(UInt16) + length;
						return this.GetEncoding().GetString(bytes);
					}
				case Types.String32:
					{
						bytes = new byte[sizeof(UInt32)];
						address = GetAddress() + offset;
						if (address < 0 || address + sizeof(UInt32) > _main.Window.Size)
						{
							throw new SBErrorException(this, "The data is out of ranges.");
						}
						_main.Window.GetRawBytes(address, bytes);
						if (SBinaryEdit.Self.BigEndian)
						{
							bytes = Enumerable.Reverse(bytes).ToArray();
						}
						// Lengths above int.MaxValue become negative through the cast, so the
						// range check rejects them.
						int length = (int)BitConverter.ToUInt32(bytes);
						if (length < 0 || length > _main.RootStructure.MaxStringLength)
						{
							throw new SBErrorException(this, $"The string length '{length}' is out of ranges.");
						}
						bytes = new byte[length];
						if (address + sizeof(UInt32) + length > _main.Window.Size)
						{
							throw new SBErrorException(this, "The data is out of ranges.");
						}
						_main.Window.GetRawBytes(address + sizeof(UInt32), bytes);
						offset += sizeof(UInt32) + length;
						return this.GetEncoding().GetString(bytes);
					}
				case Types.StringNull:
					{
						bytes = GetNullTerminateString(offset);
						// The offset also skips the terminating zero byte.
						offset += bytes.Length + 1; //length + '\0'
						return this.GetEncoding().GetString(bytes);
					}
				case Types.StringFix:
					{
						bytes = GetFixNullTerminateString(offset);
						// The full declared size is always used, even when a zero byte ends the
						// text earlier.
						offset += _stringFixSize.Long;
						return this.GetEncoding().GetString(bytes);
					}
				case Types.Structure:
					{
						// ClearCache first drops this item's derived address and size, so the
						// address is worked out again from the chain. Listeners get start and end
						// notifications around CalcValues. CalcValues returns the structure's byte
						// count.
						ClearCache();
						address = GetAddress() + offset;
						long structSize;
						if (SBStructures.Self.OnGetValue != null)
						{
							SBStructures.Self.OnGetValue(Name, null, address, -1, SBStructures.Kind.StartStructure);
						}
						structSize = _struct.CalcValues(address);
						offset += structSize;
						if (SBStructures.Self.OnGetValue != null)
						{
							SBStructures.Self.OnGetValue(Name, null, address, structSize, SBStructures.Kind.EndStructure);
						}
						return null;
					}
				case Types.Function:
					{
						address = GetAddress() + offset;
						if (address < 0 || address >= _main.Window.Size)
						{
							throw new SBErrorException(this, "The data is out of ranges.");
						}
						GlobalFunctions.Syntax = this;
						// The function gets the address and must return an array. Element 0 is the
						// value and element 1 is the bytes used. For example, [42, 4] gives the
						// value 42 and moves offset on by 4.
						var rv = _function.CallFunction(SBStructures.Self.RootStructure.Interpreter, new SValue[] { new SValue(SBStructures.Self.RootStructure.Script, address) }, null).Array;
						if (rv == null)
						{
							throw new SBErrorException(this, "The script function return value is illegal.");
						}
						// Only long, double or string results are accepted.
						object obj = rv[0].Value;
						if (!(obj is long) && !(obj is double) && !(obj is string))
						{
							throw new SBErrorException(this, "The script function return value is illegal.");
						}
						if (obj is long || obj is double)
						{
							_value = obj is long ? (long)obj : (long)(double)obj;
						}
						else
						{
							_value = null;
						}
						// A size of zero or less is rejected, so each read moves the offset
						// forward.
						long securedSize = rv[1].Integer;
						if (securedSize <= 0)
						{
							throw new SBErrorException(this, "The script function return value is illegal.");
						}
						offset += securedSize;
						return obj;
					}
				case Types.Script:
					{
						address = GetAddress() + offset;
						if (address < 0 || address >= _main.Window.Size)
						{
							throw new SBErrorException(this, "The data is out of ranges.");
						}
						GlobalFunctions.Syntax = this;
						// A Script returns only the number of bytes it used. It has no value.
						var rv = _function.CallFunction(SBStructures.Self.RootStructure.Interpreter, new SValue[] { new SValue(SBStructures.Self.RootStructure.Script, address) }, null);
						_value = null;
						long securedSize = rv.Integer;
						if (securedSize <= 0)
						{
							throw new SBErrorException(this, "The script function return value is illegal.");
						}
						offset += securedSize;
						return null;
					}
				default:
					throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// The address is stored once it is known. An item with no previous item sits at 0.
		/// Otherwise the address is the previous item's address plus its Size, which may be -1
		/// unless that item's value has already been read. For example, an anchor at 0x100 followed
		/// by Int32 and then Int16 puts the Int16 at 0x104.
		/// </summary>
		protected long GetAddress()
		{
			return _address = _address >= 0 ? _address : _previousItem == null ? 0 : _previousItem.Address + _previousItem.Size;
		}

		/// <summary>
		/// This reads 0x400-byte blocks and scans each one for a zero byte. At every scanned
		/// position it checks the window end and MaxStringLength, and it returns the bytes before
		/// the zero. For example, a zero at position 1500 appends the first full block, stops at i
		/// = 476 in the second, and returns 1500 bytes.
		/// </summary>
		protected byte[] GetNullTerminateString(long addressOffset)
		{
			byte[] bytes = new byte[BlockBuffer];
			List<byte> result = new List<byte>();
			long address = GetAddress() + addressOffset;
			if(address < 0)
			{
				throw new SBErrorException(this, "The data is out of ranges.");
			}
			int offset = 0;
			while(true)
			{
				_main.Window.GetRawBytes(address + offset, bytes);

				int i = 0;
				for (; i < BlockBuffer; i++)
				{
					if (address + offset + i >= _main.Window.Size)
					{
						throw new SBErrorException(this, "The data is out of ranges.");
					}
					if (offset + i > _main.RootStructure.MaxStringLength)
					{
						throw new SBErrorException(this, $"The string length '{offset + i}' is out of ranges.");
					}
					if (bytes[i] == 0)
					{
						break;
					}
				}

				if (i < BlockBuffer)
				{
					result.AddRange(bytes.Take(i));
					return result.ToArray();
				}
				result.AddRange(bytes);
				offset += BlockBuffer;
			}
		}

		/// <summary>
		/// This returns the bytes up to the first zero inside the fixed length, or all of them if
		/// there is no zero.
		/// </summary>
		protected byte[] GetFixNullTerminateString(long addressOffset)
		{
			int length = (int)_stringFixSize.Long;
			if (length < 0 || length > _main.RootStructure.MaxStringLength)
			{
				throw new SBErrorException(this, $"The string length '{length}' is out of ranges.");
			}
			long address = GetAddress() + addressOffset;
			if (address < 0 || address + length > _main.Window.Size)
			{
				throw new SBErrorException(this, "The data is out of ranges.");
			}
			byte[] bytes = new byte[length];
			_main.Window.GetRawBytes(GetAddress() + addressOffset, bytes);
			int i = 0;
			for (; i < length; i++)
			{
				if (bytes[i] == 0)
				{
					break;
				}
			}
			if (i < length)
			{
				byte[] nbytes = new byte[i];
				Buffer.BlockCopy(bytes, 0, nbytes, 0, i);
				return nbytes;
			}
			return bytes;
		}

		/// <summary>
		/// This shifts right without sign (&gt;&gt;&gt;) and then masks. For example, v = 0xABCD
		/// with startBit 4 and bitCount 8 gives 0xBC.
		/// </summary>
		protected long GetBits(ulong v)
		{
			return (long)v >>> _startBit & (long)BitsMask;
		}

		/// <summary>
		/// This builds a mask of bitCount one-bits: 4 gives 0xF, 64 gives all ones, and 0 gives 0.
		/// </summary>
		protected ulong BitsMask
		{
			get
			{
				ulong m = 0UL;
				for (int i = 0; i < _bitCount; i++)
				{
					m <<= 1;
					m |= 1;
				}
				return m;
			}
		}

		/// <summary>
		/// Shift_JIS, iso-2022-jp and EUC-JP are code-page encodings. On .NET Core they need the
		/// code-page encoding provider registered before GetEncoding can find them.
		/// </summary>
		protected Encoding GetEncoding()
		{
			switch (_encoding)
			{
				case SBinaryEdit.Encodings.ASCII:
					return Encoding.ASCII;
				case SBinaryEdit.Encodings.SJIS:
					return Encoding.GetEncoding("SHIFT_JIS");
				case SBinaryEdit.Encodings.JIS:
					return Encoding.GetEncoding("iso-2022-jp");
				case SBinaryEdit.Encodings.EUC:
					return Encoding.GetEncoding("EUC-JP");
				case SBinaryEdit.Encodings.UTF8:
					return Encoding.UTF8;
				case SBinaryEdit.Encodings.Unicode:
					return Encoding.Unicode;
				default:
					throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// These are byte widths indexed by Types, for Int8 through Bits64 only. Float is 4 bytes
		/// and Double is 8.
		/// </summary>
		internal static int[] s_sizes = new int[] { 1, 1, 2, 2, 4, 4, 8, 8, 4, 8, 1, 2, 4, 8 };

		/// <summary>
		/// This builds text from the base text, the name and the type. "[]" is added for arrays.
		/// Bit fields show the start bit and bit count instead.
		/// </summary>
		public string ToString()
		{
			string name = base.ToString()+ ":" + _name;
			string array = _arrayCount != null ? "[]" : string.Empty;
			switch (_type)
			{
				case Types.Int8:
					return name + ":int8" + array;
				case Types.UInt8:
					return name + ":uint8" + array;
				case Types.Int16:
					return name + ":int16" + array;
				case Types.UInt16:
					return name + ":uint16" + array;
				case Types.Int32:
					return name + ":int32" + array;
				case Types.UInt32:
					return name + ":uint32" + array;
				case Types.Int64:
					return name + ":int64" + array;
				case Types.UInt64:
					return name + ":uint64" + array;
				case Types.Float:
					return name + ":float" + array;
				case Types.Double:
					return name + ":double" + array;
				case Types.Bits8:
					return $"{name}:bits8({_startBit}({_bitCount}))";
				case Types.Bits16:
					return $"{name}:bits16({_startBit}({_bitCount}))";
				case Types.Bits32:
					return $"{name}:bits32({_startBit}({_bitCount}))";
				case Types.Bits64:
					return $"{name}:bits64({_startBit}({_bitCount}))";
				case Types.String8:
					return name + ":string:head8:" + _encoding.ToString() + array;
				case Types.String16:
					return name + ":string:head16:" + _encoding.ToString() + array;
				case Types.String32:
					return name + ":string:head32:" + _encoding.ToString() + array;
				case Types.StringNull:
					return name + ":string:null:" + _encoding.ToString() + array;
				case Types.StringFix:
					return name + ":string:fix():" + _encoding.ToString() + array;
				case Types.Structure:
					return name + ":struct" + array;
				case Types.Function:
					return name + ":function" + array;
				case Types.Script:
					return name + ":script";
				default:
					{
						throw new InvalidOperationException();
					}
			}
		}
	}
}
