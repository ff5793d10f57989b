/*
 * Holds the parser token numbering, fixed window and buffer sizes, file-size thresholds, default
 * array and string limits, and a few naming and timing constants. It also defines a small
 * interface and a struct for carrying values. Every member of Constants is const, so each value is
 * fixed at compile time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Visibility = System.Windows.Visibility;

namespace SxBinary
{
    /// <summary>
    /// Each member has an explicit number, running without gaps from 2 (error) to 70, so reordering
    /// members leaves existing values unchanged.
    /// </summary>
    public enum Tokens {error=2,EOF=3,VALUE=4,ID=5,TYPE=6,INT8=7,UINT8=8,INT16=9,UINT16=10,
                    INT32=11,UINT32=12,INT64=13,UINT64=14,FLOAT=15,DOUBLE=16,STRING=17,
                    MAXARRAYCOUNT=18,MAXARRAYSHOWCOUNT=19,MAXSTRUCTARRAYCOUNT=20,MAXSTRINGLEN=21,
                    DEFAULTENCODING=22,ASCII=23,SJIS=24,EUC=25,JIS=26,UTF8=27,UNICODE=28,
                    NULL=29,FIX=30,HEAD8=31,HEAD16=32,HEAD32=33,STRUCT=34,SIZEOF=35,TYPEDEF=36,
                    SCRIPT=37,FUNCTION=38,SHARP=39,PL=40,MI=41,MUL=42,DIV=43,MOD=44,AND2=45,OR2=46,
                    GT=47,GE=48,LT=49,LE=50,EQ=51,NE=52,QUESTION=53,COLON=54,AL=55,AR=56,BL=57,BR=58,
                    CL=59,CR=60,COMMA=61,UID=62,END=63,UNKNOWN=64,HV_VCOMMAND=65,OR=66,AND=67,XOR=68,
                    HV_MI=69,HV_FUNC=70}
    static class Constants
    {
        public const int WindowWidth = 680;
        /// <summary>
        /// Equals 262,144 bytes, or 256 KiB.
        /// </summary>
        public const int BinaryWindowSize = (1024 * 256);
        public const int BytesFileSizeThreshold = 1024*1024;

        public const string ApplicationName = "SxBinary";
        /// <summary>
        /// Built from ApplicationName by constant concatenation, so renaming the application also
        /// changes this pipe name.
        /// </summary>
        public const string ApplicationPipeName = "IXLETO-" + Constants.ApplicationName + "-Pipe";
        public const string HistoryFolderName = "history";
        public const int BufferSize = 1024 * 1024;

        public const int OnMemorySizeThresholdBlockM = 64;      // これよりファイルサイズが大きい場合はメモリ節約モードになる
        /// <summary>
        /// 64 * 1024 * 1024 gives 67,108,864 bytes. The product is computed in int and only then
        /// widened to long, so it stays correct only while it fits in int.
        /// </summary>
        public const long OnMemorySizeThresholdBlock = OnMemorySizeThresholdBlockM * 1024 * 1024;      // これよりファイルサイズが大きい場合はメモリ節約モードになる


        public const int ReserveBufferSize = 2048;

        public const int StringBoxLength = 4096;


        public const int StringBoxSize = 8192;
        public const int StringMaxSize = 16384;
        public const int MouseHitTestXDelta = 2;
        /// <summary>
        /// TimeSpan ticks are 100 ns each, so 10,000,000 ticks make one second, which is then
        /// multiplied by the seconds, minutes and hours in a day.
        /// </summary>
        public const long OneDayTicks = 10000000L * 60 * 60 * 24;//864000000000
        public const int DefaultMarksExpireDays = 90;
        public const string NewDocumentPrefix = "NewBinary";

        public const long DefaultMaxBasicTypeArrayCount = 8192;
        public const long DefaultMaxDispBasicTypeArrayCount = 16;
        public const long DefaultMaxStructureTypeArrayCount = 1024;
        public const long DefaultMaxStringLength = 4096;

        /// <summary>
        /// The concatenated constants give a backspace character, then #{struct}#, then another
        /// backspace, and the result is still a compile-time constant.
        /// </summary>
        public const string StructureValue = "\u0008#" + "{" + "struct" + "}" + "#\u0008";

        public const int OutputMaximumLines = 512;
        public const int ObserveChangingFileDuration = 1500;
    }
    public interface IBValue
    {
        long Long { get; }
    }
    /// <summary>
    /// Inside namespace SxBinary this name hides System.ValueType. Each internal field holds one
    /// kind of value: a 64-bit integer, a string, an IBValue expression, a type node, an encoding,
    /// an item or a structure.
    /// </summary>
    public struct ValueType
    {
        internal Int64 v;
        internal string str;
        internal IBValue expr;
        internal TypeNode typenode;
        internal SBinaryEdit.Encodings encode;
        internal SBItem item;
        internal SBStructure stru;
    }
}
