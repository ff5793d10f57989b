/*
 * Models one structure definition: an ordered chain of items with a name index, plus a script
 * environment whose globals hold encoding constants and a Members table. CompileScript loads only
 * the %script sections of the definition file into that script, then parses and runs them for a
 * root structure, while a nested structure reuses its parent's script instead. CalcValues then
 * walks the items from a start address, copies integer values into Members so scripts can read
 * them, reports each value through SBStructures.Self.OnGetValue and stores the total in Size. Name
 * lookups fall back through the parent chain.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using cssys;
using scbscript;
using scbscript.Notifies;
using scbscript.Parsing;

namespace SxBinary
{
	/// <summary>
	/// SxBinaryで使う構造体情報
	/// </summary>
	public class SBStructure : SyntaxBase
	{
		private Script			_script;
		private Interpreter		_interpreter;
		private SBStructure			_parent;
		private string				_path;
		/// <summary>
		/// Holds only named items; "_" items live just in _items, so they keep their place in the
		/// layout but cannot be found by name.
		/// </summary>
		private Dictionary<string, SBItem>	_itemsHash = new Dictionary<string, SBItem>();
		private List<SBItem>			_items = new List<SBItem>();
		/// <summary>
		/// Sentinel placed before the first item; CalcValues sets its Address to the start address,
		/// so the first real item also has a PreviousItem.
		/// </summary>
		private SBItem				_startItem;
		private SBinaryEdit.Encodings			_defaultEncode;
		private long				_maxBasicArrayCount;
		private long				_maxDispBasicArrayCount;
		private long				_maxStructureArrayCount;
		private long				_maxStringLength;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="parent">親の構造体。無い場合はnull。</param>
		/// <param name="path">ファイル名。</param>
		public SBStructure(SBStructure parent, string path)
		{
			_script = new Script(MainWindow.RegionCode, new string[0]);
			_script.OutputDelegateManager.AddNotifyDelegate(MainWindow.Self.Notify);
			_script.OutputDelegateManager.AddWarningDelegate(MainWindow.Self.Warning);
			_script.OutputDelegateManager.AddErrorDelegate(MainWindow.Self.Error);

			// The encoding names become script globals with fixed integers, Default being -1, so
			// definition scripts can pass encodings as numbers.
			_script.AddGlobalVariable(new SVariable(_script, "Default", -1));
			_script.AddGlobalVariable(new SVariable(_script, "ASCII", 0));
			_script.AddGlobalVariable(new SVariable(_script, "SJIS", 1));
			_script.AddGlobalVariable(new SVariable(_script, "JIS", 2));
			_script.AddGlobalVariable(new SVariable(_script, "EUC", 3));
			_script.AddGlobalVariable(new SVariable(_script, "UTF8", 4));
			_script.AddGlobalVariable(new SVariable(_script, "Unicode", 5));
			// Starts empty; each CalcValues run fills it with pairs of item name and integer
			// value.
			_script.AddGlobalVariable(new SVariable(_script, "Members", new Dictionary<string, SVariable>()));

			_parent = parent;
			_path = path;
			_startItem = new SBItem();
			_defaultEncode = SBinaryEdit.Encodings.ASCII;
			_maxBasicArrayCount = Constants.DefaultMaxBasicTypeArrayCount;
			_maxDispBasicArrayCount = Constants.DefaultMaxDispBasicTypeArrayCount;
			_maxStructureArrayCount = Constants.DefaultMaxStructureTypeArrayCount;
			_maxStringLength = Constants.DefaultMaxStringLength;
		}

		/// <summary>
		/// 親の構造体を返す。
		/// </summary>
		public SBStructure Parent
		{
			get {
				return _parent;
			}
		}

		/// <summary>
		/// 構造体サイズ
		/// </summary>
		public long Size
		{
			get;
			private set;
		}

		/// <summary>
		/// 基本型のデフォルトの配列要素数
		/// </summary>
		public long MaxBasicArrayCount
		{
			get {
				return _maxBasicArrayCount;
			}
			set {
				_maxBasicArrayCount = value;
			}
		}

		/// <summary>
		/// 基本型のデフォルトのダンプ配列要素数
		/// </summary>
		public long MaxDispBasicArrayCount
		{
			get {
				return _maxDispBasicArrayCount;
			}
			set {
				_maxDispBasicArrayCount = value;
			}
		}

		/// <summary>
		/// 構造体のデフォルトの配列要素数
		/// </summary>
		public long MaxStructureArrayCount
		{
			get {
				return _maxStructureArrayCount;
			}
			set {
				_maxStructureArrayCount = value;
			}
		}

		/// <summary>
		/// ストリングの最大文字数
		/// </summary>
		public long MaxStringLength
		{
			get {
				return _maxStringLength;
			}
			set {
				_maxStringLength = value;
			}
		}

		/// <summary>
		/// 文字列のデフォルトエンコーディング
		/// </summary>
		public SBinaryEdit.Encodings DefaultEncode
		{
			get {
				return _defaultEncode;
			}
			set {
				_defaultEncode = value;
			}
		}

		/// <summary>
		/// runモードのスクリプト
		/// </summary>
		public Script Script
		{
			get {
				return _script;
			}
		}

		/// <summary>
		/// runモードのスクリプトのインタープリタ
		/// </summary>
		public Interpreter Interpreter
		{
			get {
				return _interpreter;
			}
		}

		/// <summary>
		/// メンバを持っているか
		/// </summary>
		public bool HasItems
		{
			get;
			set;
		}

		/// <summary>
		/// 要素を追加
		/// </summary>
		public bool Add(string name, SBItem item)
		{
			// A duplicate name is refused with false, but "_" may repeat any number of times.
			if (name != "_" && _itemsHash.ContainsKey(name))
			{
				return false;
			}
			// Each item is linked to the item added before it; the first one is linked to
			// _startItem.
			if (_items.Count == 0)
			{
				item.PreviousItem = _startItem;
			}
			else
			{
				item.PreviousItem = _items[_items.Count - 1];
			}
			_items.Add(item);
			if (name != "_")
			{
				_itemsHash.Add(name, item);
			}
			return true;
		}

		/// <summary>
		/// 要素名で要素を検索し、見付からなかったら親を当たる。<br/>
		/// 無かった場合はnull
		/// </summary>
		public SBItem SearchItem(string name)
		{
			// The structure's own items win over the parent's, so a nested structure can shadow an
			// outer name; the walk ends at the root and then gives null.
			if (_itemsHash.ContainsKey(name))
			{
				return _itemsHash[name];
			}
			if (_parent != null)
			{
				return _parent.SearchItem(name);
			}
			return null;
		}

		/// <summary>
		/// キャッシュをクリア
		/// </summary>
		public void ClearCache()
		{
			foreach (var item in _items)
			{
				item.ClearCache();
			}
		}

		/// <summary>
		/// 値を求めて返す。
		/// </summary>
		public long CalcValues(long startAddress)
		{
			// Only a structure without a parent registers itself as the root; a nested structure
			// never changes that setting.
			if (_parent == null)
			{
				SBStructures.Self.RootStructure = this;
			}
			_startItem.Address = startAddress;

			// Cached item values are dropped first, so every item is worked out again for the new
			// start address.
			ClearCache();
			Dictionary<SValue, SValue> members = _script.GetGlobalVariable("Members").Hash;
			long size = 0;
			foreach (var item in _items)
			{
				string valueText = item.String;
				// Only items with an integer value go into Members, keyed by item name; a later
				// run overwrites entries of the same name.
				if (item.IsLong)
				{
					SValue val = new SValue(_script, item.Long);
					members[new SValue(_script, item.Name)] = val;
				}
				// Items whose text equals Constants.StructureValue are not reported here, but
				// their sizes still count.
				if (valueText != Constants.StructureValue)
				{
					if (SBStructures.Self.OnGetValue != null)
					{
						SBStructures.Self.OnGetValue(item.Name, valueText, item.Address, item.Size, SBStructures.Kind.Item);
					}
				}
				size += item.Size;
			}
			// Size is the plain sum of the item sizes, e.g. items of 4, 2 and 8 bytes give 14.
			return Size = size;
		}

		/// <summary>
		/// 関数を検索し、見付からなかったらnullを返す。
		/// </summary>
		public SValue SearchFunction(string name)
		{
			if (_script.GlobalFunctions.ContainsKey(name))
			{
				return _script.GlobalFunctions[name];
			}
			return null;
		}

		/// <summary>
		/// スクリプトをコンパイル。<br/>
		/// エラー数を返す。
		/// </summary>
		internal int CompileScript()
		{
			// A nested structure shares its parent's Script, so globals, functions and Members are
			// common to both; it creates no Interpreter of its own and reports zero errors.
			if (_parent != null)
			{//親がある場合は親のスクリプト環境を引き継ぐ
				_script = _parent._script;
				return 0;
			}

			//文法を追加
			MainWindow.Self.InitScript();

			try
			{
				bool debugMode = MainWindow.Settings.DebugMode;
				List<string> lines = new List<string>();
				// Lines outside the %script and %% markers, and the two marker lines, are replaced
				// by empty strings instead of being dropped, so error line numbers still match the
				// file.
				System.IO.StreamReader sr = new System.IO.StreamReader(_path, System.Text.Encoding.GetEncoding("UTF-8"));
				bool inScript = false;
				while (sr.Peek() != -1)
				{
					string line = sr.ReadLine();
					if (!inScript)
					{
						if (line.Trim() == "%script")
						{
							inScript = true;
						}
						line = string.Empty;
					}
					else if (line.Trim() == "%%")
					{
						inScript = false;
						line = string.Empty;
					}
					lines.Add(line);
				}
				sr.Close();

				// Each of the three stages (load, parse, run) stops at its first failure, sends
				// every error to the main window as path and start line, and returns the error
				// count.
				if (_script.SetScriptCodeFromLines(_path, lines) > 0)//スクリプト本文をセット
				{
					foreach (var item in _script.Notifies.ErrorList)
					{
						MainWindow.Self.Error($"'{item.Path}'({item.StartLine}) : {item.OriginalMessage}");
					}
					return _script.Notifies.ErrorCount;
				}
				if (_script.Parse() != 0)//スクリプトを解析
				{
					foreach (var item in _script.Notifies.ErrorList)
					{
						MainWindow.Self.Error($"'{item.Path}'({item.StartLine}) : {item.OriginalMessage}");
					}
					return _script.Notifies.ErrorCount;
				}
				_interpreter = new Interpreter(_script, debugMode, null);
				_interpreter.DebuggerTitle = "SxBinary debugger";
				// Closing the debugger window turns the debug setting off, so later compiles run
				// without it.
				_interpreter.OnDebuggerClosed = () => { MainWindow.Settings.DebugMode = false; };
				_interpreter.DebugOperation = DebugOperation.StepIn;
				if (!_interpreter.Run(false))//スクリプト本文を実行
				{
					foreach (var item in _script.Notifies.ErrorList)
					{
						MainWindow.Self.Error($"'{item.Path}'({item.StartLine}) : {item.OriginalMessage}");
					}
					return _script.Notifies.ErrorCount;
				}
				return _script.Notifies.ErrorCount;
			}
			catch (System.IO.FileNotFoundException)
			{
				// A missing file counts as exactly one error.
				_script.OutErrorString("Can not open file '" + _path + "'.");
				return 1;
			}
		}
	}
}
