/*
 * Shows the parsed layout of the current document as a tree for the structure chosen from a list,
 * and keeps this window docked beside the main window. CalcValues installs a callback on the
 * SBStructures object passed to the constructor and then runs GetValues. The start, end and item
 * events that GetValues raises are assembled into TreeItem nodes with a stack. Expansion flags of
 * structure nodes are saved before each rebuild and reapplied by position, so recomputing keeps
 * branches open or closed as the user left them. Selecting a node marks its byte range in the
 * editor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using cssys;
using static cssys.SUtils;
using static cssys.SStrings;
using static cssys.SConverter;
using static cssys.SArrayOperator;
using System.Runtime;
using System.Windows.Interop;
using scbscript;
using SSys;

namespace SxBinary
{
	public partial class StructureWindow : SDialog
	{
		public class ListItem
		{
			public string Name { get; set; }
			public ListItem(string name)
			{
				Name = name;
			}
		}
		public class TreeItem
		{
			public ImageSource Icon { get; set; }
			public string Name { get; set; }
			public string Value { get; set; }
			public long Address { get; set; }
			public long Size { get; set; }
			public Visibility ShowValue { get; set; }

			public List<TreeItem> Children { get; set; } = new List<TreeItem>();
			public bool IsExpanded { get; set; } = true;
			public TreeItem(bool isStructure, string name, string value, long address, long size)
			{
				Icon = MainWindow.Images[isStructure ? "struct" : "item"];
				Name = name == "_" ? string.Empty : name;
				Value = value;
				Address = address;
				Size = size;
				// Structure nodes hide their value column. A ShowValue of Collapsed is also how
				// GetExpanded tells a structure node from an item.
				ShowValue = isStructure ? Visibility.Collapsed : Visibility.Visible;
			}
			public TreeItem(string error)
			{
				Icon = MainWindow.Images["error"];
				Name = error;
				Value = string.Empty;
				Address = 0;
				Size = 0;
				ShowValue = Visibility.Collapsed;
			}
		}

		public ObservableCollection<ListItem> StructList { get; private set; } = new ObservableCollection<ListItem>();
		public ObservableCollection<TreeItem> Items { get; private set; } = new ObservableCollection<TreeItem>();
		SBStructures _structures;
		internal bool IsLocationChanging;

		private List<bool> _expands = new List<bool>();

		public StructureWindow(SBStructures structures)
		{
			InitializeComponent();

			_structures = structures;
			WindowStartupLocation = WindowStartupLocation.CenterScreen;
			IsMinimizeButtonEnabled = false;
		}
		public override void Initialize()
		{
			base.Initialize();
			// Structures are compiled before their names are read, so the list reflects the
			// current definitions.
			MainWindow.Self.CompileStructures();
			foreach (var st in _structures.Structures)
				StructList.Add(new ListItem(st.Key));
			DataContext = this;
		}
		private void SToolWindow_Loaded(object sender, RoutedEventArgs e)
		{
			Initialize();
			Title = MainWindow.GetStr("Structure view", "構造体ビュー");
			Icon = MainWindow.Images["struct"];
			Top = MainWindow.Self.Top;
			// Overlaps the main window's right edge by 2 pixels; SDialog_LocationChanged applies
			// the inverse offset.
			Left = MainWindow.Self.Left + MainWindow.Self.Width - 2;
			Height = MainWindow.Self.Height;
		}

		private void SDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			MainWindow.Self.OnCloseStructureWindow();
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void StructList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			CalcValues();
		}

		private void SDialog_LocationChanged(object sender, EventArgs e)
		{
			if (IsLocationChanging)
				return;
			var mainWindow = MainWindow.Self;
			mainWindow.IsLocationChanging = true;
			// This is the inverse of the docking offset: with a main window 800 wide, moving this
			// window to Left 900 puts the main window at 102. The main window's IsLocationChanging
			// flag is raised during the move, just as this window's own flag makes this handler
			// return early, so the two windows do not keep moving each other.
			mainWindow.Left = Left - (mainWindow.Width - 2);
			mainWindow.Top = Top;
			mainWindow.IsLocationChanging = false;
		}

		private void Tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			var item = (TreeItem)_tree.SelectedItem;
			if (item != null)
			{
				MainWindow.Self.Editor.SetMarkSelection(item.Address, item.Size);
			}
		}
		/// <summary>
		/// With no argument, this restarts from the first root node. Every structure node is
		/// recorded, empty ones too, in the same pre-order that StartStructure events arrive in.
		/// </summary>
		private void GetExpanded(TreeItem item = null)
		{
			if (item == null)
			{
                // With no nodes, the previous flags are kept rather than cleared.
                if (Items.Count == 0)
                    return;
			    _expands.Clear();
				item = Items[0];
			}
			if (item.ShowValue == Visibility.Collapsed)
			{
				_expands.Add(item.IsExpanded);
				foreach (var child in item.Children)
					GetExpanded(child);
			}
		}
		internal void CalcValues()
		{
			// Flags must be captured before Items.Clear below discards the tree.
			GetExpanded();
			var document = MainWindow.Self.CurrentDocument;
			if (document == null || _structList.SelectedIndex < 0)
				return;
			Items.Clear();

			var itemStack = new Stack<TreeItem>();
			int index = 0;
			_structures.OnGetValue = (name, value, startAddress, size, kind) =>
			{
				switch (kind)
				{
					case SBStructures.Kind.StartStructure:
					{
						var tree = new TreeItem(true, name, string.Empty, 0, 0);
						itemStack.Push(tree);
						// Start events arrive in pre-order, so index matches the order that
						// GetExpanded recorded: for a root A containing B and C, both give A=0,
						// B=1, C=2. Nodes without a saved entry stay expanded.
						if (_expands.Count > index)
							tree.IsExpanded = _expands[index];
						index++;
						break;
					}
					case SBStructures.Kind.EndStructure:
					{
						var tree = itemStack.Pop();
						// A structure's address and size are known only at its end event, so it is
						// attached to its parent only then.
						tree.Address = startAddress;
						tree.Size = size;
						if (itemStack.Count > 0)
							itemStack.Peek().Children.Add(tree);
						else
							Items.Add(tree);
						break;
					}
					case SBStructures.Kind.Item:
					{
						var tree = new TreeItem(false, name, value, startAddress, size);
						if (itemStack.Count > 0)
							itemStack.Peek().Children.Add(tree);
						else
							Items.Add(tree);
						break;
					}
				}
			};
			var li = (ListItem)_structList.SelectedItem;
			// Nodes added before an error are kept. When there are errors, each one is logged with
			// its path and line, and an error row is appended after the nodes.
			int errorCount = _structures.GetValues(document.Window, li.Name);
			if (errorCount > 0)
			{
				//エラー数が0より大きいなら…
				foreach (var notify in _structures.Notifies.ErrorList)
				{
					MainWindow.Self.Error($"'{notify.Path}'({notify.StartLine}) : {notify.message}");
				}
				Items.Add(new TreeItem(MainWindow.GetStr("An error has been occurred.", "エラーが発生しました。")));
				return;
			}
		}
	}
}
