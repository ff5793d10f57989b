/*
 * Collects diagnostics of three kinds (error, warning, notice) for an SBStructures owner and drops
 * exact repeats. Each Out* overload formats its text with OldC.sprintf, builds a Notify and hands
 * it to Add. Add checks a hash set before appending to an ordered list. The matching counter rises
 * only when Add accepts the entry. Notify compares every field for equality, so the same text,
 * path and span is kept once. Callers read filtered copies by kind, the live list, or text from
 * Message and MessageForBuild, and Clear resets the list, the set and all three counters together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using cssys;

using QUT.Gppg;
using System.IO;

namespace SxBinary
{
	/// <summary>
	/// Collects the notices for one SBStructures owner. Each entry is stamped with the path given
	/// to the report or else that owner's current file path at the moment it is reported, so the
	/// path in effect when a report is made decides which file it is tagged with.
	/// </summary>
	public class Notifies
	{
		/// <summary>
		/// Each counter rises only for entries Add accepted, so it equals the number of entries of
		/// that kind in the list until Clear resets it.
		/// </summary>
		protected int errorCount;
		protected int warningCount;
		protected int notifyCount;

		protected SBStructures main;

		public Notifies( SBStructures main )
		{
			this.main = main;
		}

		/// <summary>
		/// The list keeps report order until Sort is called. The set mirrors it so duplicate checks
		/// are hash lookups, and Add and Clear always change both together.
		/// </summary>
		protected List<Notify> notifies = new List<Notify>();
		protected HashSet<Notify> notifyHashes = new HashSet<Notify>();

		/// <summary>
		/// Clearing only one collection would let the set reject new reports the list no longer
		/// holds, or let repeats in.
		/// </summary>
		public void Clear()
		{
			notifies.Clear();
			notifyHashes.Clear();

			errorCount = 0;
			warningCount = 0;
			notifyCount = 0;
		}

		public int ErrorCount { get { return errorCount; } }
		public int WarningCount { get { return warningCount; } }
		public int NotifyCount { get { return notifyCount; } }

		/// <summary>
		/// Each getter builds a new list on every call, so changing the result leaves the collector
		/// untouched.
		/// </summary>
		public List<Notify> ErrorList { get { return ( from item in notifies where item.Type == NotifyType.Error select item ).ToList(); } }
		public List<Notify> WarningList { get { return ( from item in notifies where item.Type == NotifyType.Warning select item ).ToList(); } }
		public List<Notify> NotifyList { get { return ( from item in notifies where item.Type == NotifyType.Notify select item ).ToList(); } }
		public List<Notify> OtherThanErrorNotifies { get { return ( from item in notifies where item.Type != NotifyType.Error select item ).ToList(); } }

		/// <summary>
		/// Sorts the stored list in place using Notify.CompareTo, which also changes the order
		/// AllNotifies returns.
		/// </summary>
		public void Sort() { notifies.Sort(); }
		/// <summary>
		/// Returns the internal list itself, so adding to it skips both the duplicate set and the
		/// counters.
		/// </summary>
		public List<Notify> AllNotifies { get { return notifies; } }

		public void OutError( string format, params object[] parameters )
		{
			// Passing -1 for every position means no location, and Message then prints only the
			// kind and the text.
			OutError( -1, -1, -1, -1, format, parameters );
		}

		public void OutError( int line, string format, params object[] parameters )
		{
			OutError( line, -1, -1, -1, format, parameters );
		}

		public void OutError( int startLine, int startColumn, int endLine, int endColumn, string format, params object[] parameters )
		{
			// The text is formatted before Add, so repeats are detected on the final message
			// rather than on the format and arguments.
			string message = OldC.sprintf( format, parameters );
			if ( Add( new Notify( NotifyType.Error, main.CurrentFilePath, message, startLine, endLine, startColumn, endColumn ) ) )
				errorCount++;
		}
		public void OutError( LexLocation location, string format, params object[] parameters )
		{
			string message = OldC.sprintf( format, parameters );
			if ( Add( new Notify( NotifyType.Error, main.CurrentFilePath, message, location ) ) )
				errorCount++;
		}
		public void OutError( SyntaxBase syntaxBase, string format, params object[] parameters )
		{
			string message = OldC.sprintf( format, parameters );
			if ( Add( new Notify( NotifyType.Error, main.CurrentFilePath, message, syntaxBase ) ) )
				errorCount++;
		}

		public void OutWarn( string format, params object[] parameters )
		{
			OutWarn( -1, -1, -1, -1, format, parameters );
		}

		/// <summary>
		/// The only warning overload whose entry does not take main.CurrentFilePath. The endLine of
		/// -1 makes the constructor copy startLine, and both columns stay -1.
		/// </summary>
		public void OutWarn( string path, int line, string format, params object[] parameters )
		{
			string message = OldC.sprintf( format, parameters );
			if ( Add( new Notify( NotifyType.Warning, path, message, line, -1 ) ) )
				warningCount++;
		}

		public void OutWarn( int startLine, int startColumn, int endLine, int endColumn, string format, params object[] parameters )
		{
			string message = OldC.sprintf( format, parameters );
			if ( Add( new Notify( NotifyType.Warning, main.CurrentFilePath, message, startLine, endLine, startColumn, endColumn ) ) )
				warningCount++;
		}
		public void OutWarn( LexLocation location, string format, params object[] parameters )
		{
			string message = OldC.sprintf( format, parameters );
			if ( Add( new Notify( NotifyType.Warning, main.CurrentFilePath, message, location ) ) )
				warningCount++;
		}
		public void OutWarn( SyntaxBase syntaxBase, string format, params object[] parameters )
		{
			string message = OldC.sprintf( format, parameters );
			if ( Add( new Notify( NotifyType.Warning, main.CurrentFilePath, message, syntaxBase ) ) )
				warningCount++;
		}

		public void OutNotify( string format, params object[] parameters )
		{
			OutNotify( -1, -1, -1, -1, format, parameters );
		}

		public void OutNotify( string path, int line, string format, params object[] parameters )
		{
			string message = OldC.sprintf( format, parameters );
			if ( Add( new Notify( NotifyType.Notify, path, message, line, -1 ) ) )
				notifyCount++;
		}

		public void OutNotify( int startLine, int startColumn, int endLine, int endColumn, string format, params object[] parameters )
		{
			string message = OldC.sprintf( format, parameters );
			if ( Add( new Notify( NotifyType.Notify, main.CurrentFilePath, message, startLine, endLine, startColumn, endColumn ) ) )
				notifyCount++;
		}
		public void OutNotify( LexLocation location, string format, params object[] parameters )
		{
			string message = OldC.sprintf( format, parameters );
			if ( Add( new Notify( NotifyType.Notify, main.CurrentFilePath, message, location ) ) )
				notifyCount++;
		}
		public void OutNotify( SyntaxBase syntaxBase, string format, params object[] parameters )
		{
			string message = OldC.sprintf( format, parameters );
			if ( Add( new Notify( NotifyType.Notify, main.CurrentFilePath, message, syntaxBase ) ) )
				notifyCount++;
		}

		/// <summary>
		/// Returns true only for the first occurrence. The set decides this through Notify.Equals
		/// and GetHashCode.
		/// </summary>
		private bool Add( Notify notify )
		{
			if ( !notifyHashes.Contains( notify ) )
			{
				notifyHashes.Add( notify );
				notifies.Add( notify );
				return true;
			}
			return false;
		}

		public override string ToString()
		{
			return "Errors:" + errorCount + " Warnings:" + warningCount + " Notifies:" + notifyCount;
		}

		public enum NotifyType
		{
			Notify,
			Warning,
			Error,
		}

		public class Notify : IComparable<Notify>
		{
			/// <summary>
			/// Mutating these public fields after the entry is added changes its hash, and the set
			/// in Notifies would no longer find it.
			/// </summary>
			public NotifyType type;
			public string path;
			public string message;
			public int startLine;
			public int endLine;
			/// <summary>
			/// Columns are stored as short, so the constructors' casts drop the upper bits of
			/// values beyond 32767.
			/// </summary>
			public short startColumn;
			public short endColumn;

			public Notify( NotifyType type, string path, string message, int startLine, int endLine, int startColumn = -1, int endColumn = -1 )
			{
				this.type = type;
				this.path = path;
				this.message = message;
				this.startLine = startLine;
				// A negative end falls back to the start, so startLine 5 with endLine -1 gives the
				// span 5..5. The same rule makes a start column of -1 leave the end column at -1.
				if ( endLine >= 0 )
					this.endLine = endLine;
				else
					this.endLine = this.startLine;
				this.startColumn = (short)startColumn;
				if ( endColumn >= 0 )
					this.endColumn = (short)endColumn;
				else
					this.endColumn = this.startColumn;
			}

			/// <summary>
			/// Takes the LexLocation values as they are, with none of the fallback the first
			/// constructor applies to negative ends.
			/// </summary>
			public Notify( NotifyType type, string path, string message, LexLocation location )
			{
				this.type = type;
				this.path = path;
				this.message = message;
				this.startLine = location.StartLine;
				this.endLine = location.EndLine;
				this.startColumn = (short)location.StartColumn;
				this.endColumn = (short)location.EndColumn;
			}

			public Notify( NotifyType type, string path, string message, SyntaxBase syntaxBase )
			{
				this.type = type;
				this.path = path;
				this.message = message;
				this.startLine = syntaxBase.Line;
				this.endLine = syntaxBase.EndLine;
				this.startColumn = (short)syntaxBase.Column;
				this.endColumn = (short)syntaxBase.EndColumn;
			}

			public NotifyType Type { get { return type; } }
			public string Path { get { return path; } }

			public string Message
			{
				get
				{
					string rt;
					if ( startLine > 0 && startColumn > 0 && path != null )
						rt = OldC.sprintf( "'%s'(%d:%d) : %s : %s", path, startLine, startColumn, type.ToString(), message );
					else if ( startLine > 0 && startColumn > 0 && path == null )
						rt = OldC.sprintf( "(%d:%d) : %s : %s", startLine, startColumn, type.ToString(), message );
					else if ( startLine > 0 && path != null )
						rt = OldC.sprintf( "'%s'(%d) : %s : %s", path, startLine, type.ToString(), message );
					else if ( startLine > 0 && path == null )
						rt = OldC.sprintf( "(%d) : %s : %s", startLine, type.ToString(), message );
					else
						rt = OldC.sprintf( "%s : %s", type.ToString(), message );
					return rt;
				}
			}

			public string MessageForBuild
			{
				get
				{
					string rt;
					// Same layout as Message, but the column is written as a start-end range and
					// the path is made absolute against the current directory. The field keeps the
					// path as reported, since the hash reads it.
					if ( startLine > 0 && startColumn > 0 && path != null )
					{
						rt = OldC.sprintf( "'%s'(%d:%d-%d) : %s : %s", System.IO.Path.GetFullPath( path ), startLine, startColumn, endColumn, type.ToString(), message );
					}
					else if ( startLine > 0 && startColumn > 0 && path == null )
						rt = OldC.sprintf( "(%d:%d-%d) : %s : %s", startLine, startColumn, endColumn, type.ToString(), message );
					else if ( startLine > 0 && path != null )
					{
						rt = OldC.sprintf( "'%s'(%d) : %s : %s", System.IO.Path.GetFullPath( path ), startLine, type.ToString(), message );
					}
					else if ( startLine > 0 && path == null )
						rt = OldC.sprintf( "(%d) : %s : %s", startLine, type.ToString(), message );
					else
						rt = OldC.sprintf( "%s : %s", type.ToString(), message );
					return rt;
				}
			}

			public int StartLine { get { return startLine; } }
			public int StartColumn { get { return startColumn; } }
			public int EndLine { get { return endLine; } }
			public int EndColumn { get { return endColumn; } }

			public override int GetHashCode()
			{
				// Uses the same fields Equals compares, so equal entries hash alike. A column of
				// -1 makes its multiplier zero, so that line contributes 0 to the hash.
				return (int)type * 12345 ^ ( path != null ? path.GetHashCode() : 0 ) ^ message.GetHashCode() ^ startLine * ( startColumn + 1 ) ^ endLine * ( endColumn + 1 );
			}

			public override bool Equals( object obj )
			{
				Notify other = obj as Notify;
				if ( other == null )
					return false;
				// The static string.Equals treats two null paths as equal.
				return type == other.type
					&& string.Equals( path, other.path )
					&& message.Equals( other.message )
					&& startLine == other.startLine
					&& startColumn == other.startColumn
					&& endLine == other.endLine
					&& endColumn == other.endColumn;
			}

			/// <summary>
			/// Orders by kind (Notify, then Warning, then Error by enum value), then by path, then
			/// by start line. Columns and text are not compared, so entries tying on all three have
			/// no fixed order after List.Sort. A null other sorts before this entry.
			/// </summary>
			public int CompareTo( Notify other )
			{
				if ( other == null )
					return +1;
				if ( type != other.type )
					return (int)type - (int)other.type;
				if ( path != other.path )
					return string.Compare( path, other.path );
				return startLine - other.startLine;
			}

			public override string ToString()
			{
				// Delegates to Message so string conversion shows the formatted line.
				return Message;
			}
		}

	}
}
