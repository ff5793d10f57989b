/*
 * Registry and build state for all structures in a definition file. CompileStructureCode resets
 * that state, reads the file with its script sections blanked out and hands the lines to a Parser
 * built on this instance; the stack of structures, LastItem, the bit offset and the type table
 * hold state during that parse, and CreateSBItem and CloseLastBits pack bit fields into shared
 * containers. GetValues then evaluates one named structure from address 0, bracketing the item
 * reports with StartStructure and EndStructure callbacks and turning thrown errors into Notifies
 * entries. The constructor publishes itself through static references, so the most recently built
 * instance is the active one.
 */
using System;
using System.Collections.Generic;
using System.Xaml;
using scbscript.Notifies;
using cssys;

namespace SxBinary
{
	/// <summary>
	/// SxBinaryで使う構造体の全体情報
	/// </summary>
	public class SBStructures
	{
		public enum Kind
		{
			Item,
			StartStructure,
			EndStructure,
			Error,
		}

		public static SBStructures		Self { get; private set; }
		private Notifies				_notifies;
		private Dictionary<string, SBStructure>	_itemsHash = new Dictionary<string, SBStructure>();
		private List<SBStructure>		_items = new List<SBStructure>();
		private Dictionary<string, TypeNode>	_typeNodes = new Dictionary<string, TypeNode>();
		/// <summary>
		/// Structures under construction, innermost on top; Current peeks it and gives null when it
		/// is empty.
		/// </summary>
		private Stack<SBStructure>	_current = new Stack<SBStructure>();
		private string				_currentPath;
		private SBItem				_lastItem;
		private SBStructure			_rootStructure;
		/// <summary>
		/// Bit offset within the container opened by the last bit-field item; CreateSBItem advances
		/// it and CloseLastBits resets it to 0.
		/// </summary>
		private int _currentStartBit;
		private SBinaryWindow		_window;

		public SBStructures()
		{
			Self = this;
			SBItem.Structures = this;
			GlobalFunctions.Structures = this;
			_notifies = new Notifies(this);
		}

		/// <summary>
		/// ウインドウ
		/// </summary>
		public SBinaryWindow Window
		{
			get {
				return _window;
			}
			set {
				_window = value;
			}
		}

		/// <summary>
		/// _rootStructureを返す。
		/// </summary>
		public SBStructure RootStructure
		{
			get {
				return _rootStructure;
			}
			set {
				_rootStructure = value;
			}
		}

		/// <summary>
		/// 構造体のリストを返す
		/// </summary>
		public List<SBStructure> Items
		{
			get {
				return _items;
			}
		}

		/// <summary>
		/// エラー情報
		/// </summary>
		public Notifies Notifies
		{
			get {
				return _notifies;
			}
		}

		/// <summary>
		/// 構造体の辞書を返す。
		/// </summary>
		public Dictionary<string, SBStructure> Structures
		{
			get {
				return _itemsHash;
			}
		}

		/// <summary>
		/// 数値と文字列のハッシュを返す処理
		/// </summary>
		public Action<string, string, long, long, Kind> OnGetValue
		{
			get; set;
		}

		/// <summary>
		/// クリア
		/// </summary>
		public void Clear()
		{
			_items.Clear();
			_itemsHash.Clear();
		}

		/// <summary>
		/// 構造体コードをコンパイル
		/// </summary>
		/// <returns>エラー数</returns>
		public int CompileStructureCode(string filePath)
		{
			// Build state is reset so each compile starts with an empty stack, offset 0, no root
			// and no types; registered structures are left for Clear to remove.
			_notifies.Clear();
			_current.Clear();
			_lastItem = null;
			_currentStartBit = 0;
			_rootStructure = null;
			_typeNodes.Clear();

			SPath path = SPath.FromPath(filePath);
			string fpath = path.SlashedFullPath;
			_currentPath = fpath;

			try
			{
				List<string> lines = new List<string>();
				System.IO.StreamReader sr = new System.IO.StreamReader(fpath, System.Text.Encoding.GetEncoding("UTF-8"));
				// The reverse of SBStructure.CompileScript: script sections, including the %script
				// and %% lines, become empty lines, so the parser sees only structure code at
				// unchanged line numbers.
				bool inScript = false;
				while (sr.Peek() != -1)
				{
					string line = sr.ReadLine();
					if (!inScript)
					{
						if (line.Trim() == "%script")
						{
							inScript = true;
							line = string.Empty;
						}
					}
					else
					{
						if (line.Trim() == "%%")
						{
							inScript = false;
						}
						line = string.Empty;
					}
					lines.Add(line);
				}
				sr.Close();

				Parser p = new Parser(this);
				p.Run(lines);

				return _notifies.ErrorCount;
			}
			catch (System.IO.FileNotFoundException)
			{
				Notifies.OutError("Can not open file '%s'.", path.SlashedFullPath);
				return 1;
			}
		}

		/// <summary>
		/// 値コードをコンパイル
		/// </summary>
		/// <returns>エラー数</returns>
		public int GetValues(SBinaryWindow window, string structureName)
		{
			_window = window;
			_notifies.Clear();
			if (!_itemsHash.ContainsKey(structureName))
			{
				_notifies.OutError("The structure named '" + structureName + "' is not found.");
				return 1;
			}

			if (Self.OnGetValue != null)
			{
				// Size -1 in the start report means the size is not known yet; the end report
				// carries the computed size.
				Self.OnGetValue(structureName, null, 0, -1, Kind.StartStructure);
			}
			try
			{
				long size = _itemsHash[structureName].CalcValues(0);
				if (Self.OnGetValue != null)
				{
					Self.OnGetValue(structureName, null, 0, size, Kind.EndStructure);
				}
				return _notifies.ErrorCount;
			}
			catch (SBErrorException e)
			{
				_notifies.OutError(e.Syntax, e.Message);
				return 1;
			}
			catch (scbscript.DebuggerException e)
			{
				if (e.InnerException is SBErrorException)
				{
					SBErrorException se = (SBErrorException)e.InnerException;
					_notifies.OutError(se.Syntax, se.Message);
				}
				else
				{
					SyntaxBase s = new SyntaxBase();
					s.File = e.Syntax.File;
					s.Line = e.Syntax.Line;
					s.Column = e.Syntax.Column;
					_notifies.OutError(s, e.Message);
				}
				return 1;
			}
		}

		/// <summary>
		/// 要素を追加
		/// </summary>
		public bool Add(string name, SBStructure item)
		{
			if (name != "_" && _itemsHash.ContainsKey(name))
			{
				return false;
			}
			_items.Add(item);
			if (name != "_")
			{
				_itemsHash.Add(name, item);
			}
			return true;
		}

		/// <summary>
		/// ルート要素を削除
		/// </summary>
		public void DeleteRoot()
		{
			// The hash entry is found by scanning values for the root object, since its name is
			// not kept; a root added as "_" has no entry and only leaves the list.
			_items.Remove(_rootStructure);
			string key = null;
			foreach (var item in _itemsHash)
			{
				if (item.Value == _rootStructure)
				{
					key = item.Key;
					break;
				}
			}
			if (key != null)
			{
				_itemsHash.Remove(key);
			}
		}

		/// <summary>
		/// 要素名で要素を検索し、見付からなかったら親を当たる。<br/>
		/// 無かった場合はnull
		/// </summary>
		public SBStructure SearchItem(string name)
		{
			if (_itemsHash.ContainsKey(name))
			{
				return _itemsHash[name];
			}
			return null;
		}

		/// <summary>
		/// 型を追加
		/// </summary>
		public void AddType(string typeName, TypeNode type)
		{
			// A later definition under the same name replaces the earlier one.
			_typeNodes[typeName] = type;
		}

		/// <summary>
		/// 型を取得。<br/>
		/// 無かったらnull。
		/// </summary>
		public TypeNode GetType(string typeName)
		{
			if (_typeNodes.ContainsKey(typeName))
			{
				return _typeNodes[typeName];
			}
			return null;
		}

		/// <summary>
		/// 現在のSBuilderに積む
		/// </summary>
		internal void PushStruct(SBStructure item)
		{
			_current.Push(item);
		}

		/// <summary>
		/// 現在のSBuilderから降ろす
		/// </summary>
		internal void PopStruct()
		{
			_current.Pop();
		}

		/// <summary>
		/// 現在のSBuilderを返す
		/// </summary>
		internal SBStructure Current
		{
			get {
				if (_current.Count <= 0)
				{
					return null;
				}
				return _current.Peek();
			}
		}

		/// <summary>
		/// 現在のファイル名
		/// </summary>
		internal string CurrentFilePath
		{
			get {
				return _currentPath;
			}
		}

		/// <summary>
		/// 最後の要素
		/// </summary>
		internal SBItem LastItem
		{
			get {
				return _lastItem;
			}
			set {
				_lastItem = value;
			}
		}

		/// <summary>
		/// 要素を作る
		/// </summary>
		internal SBItem CreateSBItem(string name, TypeNode node, IBValue arrayCount = null)
		{
			// The branches rely on the order of SBItem.Types: types below Bits8, then bit fields
			// up to String8, strings up to Structure, and Function through Script; anything else
			// throws.
			if (node.Type < SBItem.Types.Bits8)
			{//配列
				return new SBItem(name, node.Type, LastItem, arrayCount);
			}
			else if (node.Type < SBItem.Types.String8)
			{//変数
				// Width in bits of the container for this bit type; a field wider than that is
				// refused with null.
				int size = SBItem.s_sizes[(int)node.Type] * 8;
				if (node.BitCount > size)
				{
					return null;
				}
				bool isEndOfBits = false;
				// If the field does not fit in the bits that remain, the previous bit item is
				// closed at full container size and the field starts a new container at bit 0. For
				// an 8-bit container at offset 5, a 4-bit field gives 5 + 4 = 9 > 8, so it starts
				// at 0 and the offset becomes 4.
				if (_currentStartBit + node.BitCount > size)
				{
					if ((LastItem.Type < SBItem.Types.Bits8) || (LastItem.Type >= SBItem.Types.String8))
					{
						throw new InvalidOperationException();
					}
					LastItem.Size = SBItem.s_sizes[(int)LastItem.Type];
					_currentStartBit = 0;
				}
				SBItem item = new SBItem(name, node.Type, LastItem, _currentStartBit, node.BitCount, isEndOfBits);
				_currentStartBit += node.BitCount;
				return item;
			}
			else if (node.Type < SBItem.Types.Structure)
			{//文字列
				return new SBItem(name, node.Type, LastItem, node.Encode, node.FixStringLength, arrayCount);
			}
			else if ((node.Type >= SBItem.Types.Function) && (node.Type <= SBItem.Types.Script))
			{//関数
				return new SBItem(name, node.Type, node.Function, LastItem);
			}
			throw new InvalidOperationException();
		}

		/// <summary>
		/// 最後のビット値項目を閉じる<br/>
		/// </summary>
		internal void CloseLastBits()
		{
			SBItem item = LastItem;
			if (item == null)
			{
				return;
			}
			// Only a bit item whose container is partly used gets its full size; the offset is
			// reset in every case.
			if ((item.Type >= SBItem.Types.Bits8) && (item.Type < SBItem.Types.String8) && (_currentStartBit > 0))
			{
				item.Size = SBItem.s_sizes[(int)item.Type];
			}
			_currentStartBit = 0;
		}
	}
}
