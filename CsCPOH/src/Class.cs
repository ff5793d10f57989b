/*
 * Turns objects into named values for a serializer and back, in two ways: ProtocolClass keeps
 * values in public instance fields of derived classes and reaches them by reflection, while
 * PacketClass keeps them in a name-to-value dictionary. Both send each name, type and value to the
 * static SSerializeProtocolManager through WriteObjectImpl, take values by name through SetObject
 * or SetField, and return them through typed getters built on GetObject. The getters differ on a
 * wrong type. ProtocolClass casts directly and throws InvalidCastException, while PacketClass uses
 * `as` and returns null. Each class has its own static manager field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using cssys;

namespace CsCPOH
{
	/////////////////////////////////////////////////////////////////////
	//
	// プロトコルクラスの基底クラス
	//
	/////////////////////////////////////////////////////////////////////
	public abstract class ProtocolClass : IProtocolBase
	{
		/// <summary>
		/// Shared by every ProtocolClass instance and separate from PacketClass._serializeManager.
		/// It must hold a manager before WriteObject runs or SetField fails, or those calls end in
		/// a NullReferenceException.
		/// </summary>
		public static SSerializeProtocolManager _serializeManager;

		
		public abstract string Name
		{
			get;
		}

		public abstract IProtocolBase NewObject();

		
		public ProtocolClass(){
		}

		
		/// <summary>
		/// Stores obj into the field called name on this instance, starting the search at
		/// parentType. When access is refused it climbs one base type and tries again, and it stops
		/// before ProtocolClass.
		/// </summary>
		public void SetField(Type parentType, Object obj, string name)
		{
			while(parentType!=null 
				&& parentType!=typeof(ProtocolClass)){
				try {
					// GetField(string) finds public fields, inherited ones too, so a field
					// declared on a base class is usually found at the first level.
					FieldInfo fi = parentType.GetField(name);
					if(fi==null)break;
					// If obj does not fit the field's type, SetValue throws ArgumentException,
					// which is not caught here and reaches SetObject.
					fi.SetValue(this, obj);
					return;
				}catch(System.FieldAccessException){
					// 親クラスを探す
					parentType = parentType.BaseType;
					continue;
				}
			}
			// Reached when every level refused access, when no public field has the name, or
			// when parentType was null or ProtocolClass on entry.
			_serializeManager.ThrowCannotWriteField();
		}

		
		/// <summary>
		/// Visits the concrete type first, then each base type up to but excluding ProtocolClass,
		/// writing the fields each declares.
		/// </summary>
		public void WriteObject()
		{
			// The concrete type is written first, then each base, so the fields of a base class
			// come after those of its subclass.
			for(Type klass=GetType(); 
					klass!=null && klass!=typeof(ProtocolClass); 
					klass=klass.BaseType){
				// DeclaredOnly matters because each loop pass already visits one level. Without
				// it, inherited public fields would be fetched again at every level and written
				// more than once.
				FieldInfo[] fields = klass.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				foreach(FieldInfo field in fields){
					WriteField(field);
				}
			}
		}

		/// <summary>
		/// Uses the declared field type, not the runtime type of the value, so a null field value
		/// still has a type. Access failures are logged to stderr and that field is skipped, while
		/// the remaining fields are still written.
		/// </summary>
		void WriteField(FieldInfo field)
		{
			if(!IsValidField(field))return;

			try {
				_serializeManager.WriteObjectImpl(field.FieldType, field.Name, field.GetValue(this), true);
			}catch(System.FieldAccessException ex){
				Console.Error.WriteLine(ex.StackTrace);
			}catch(System.Reflection.TargetException ex){
				Console.Error.WriteLine(ex.StackTrace);
			}
		}

		/// <summary>
		/// A field is written only if it is public, non-static and has no TransientAttribute,
		/// inherited ones included. Marking a field [Transient] leaves it out of the output.
		/// </summary>
		protected bool IsValidField(FieldInfo field){
			object[] attributes = field.GetCustomAttributes(typeof(TransientAttribute), true);
			if((attributes==null || attributes.Length==0) 
					&& field.IsStatic==false 
					&& field.IsPublic==true){
				return true;
			}
			return false;
		}

		
		//
		// コンストラクタの優先度
		// 1. フィールドに値を設定
		// 2. SetObject(name, value)メソッドに値を設定
		//
		public void SetObject(string name, Object v)
		{
			// The search starts at the runtime type, so fields of every subclass level can be
			// reached.
			try {
				SetField(GetType(), v, name);
			}catch(Exception ex){
				// An ArgumentException, for example setting the string "abc" into an int field
				// named count, becomes SProtocolException("Can not set to filed 'count'."). The
				// original exception is not kept as the inner one.
				if(ex is ArgumentException || ex is System.AccessViolationException || ex is SProtocolException){
					// フィールドに値を入れるのを失敗した場合、
					// コンストラクタ内でSetObjectで値を入れる。
					throw new SProtocolException("Can not set to filed '"+name+"'.");
				}else{
					throw ex;
				}
			}
		}

		
		/// <summary>
		/// Like every typed getter below, this casts GetObject's result directly. A missing field
		/// gives null, and a value of another type throws InvalidCastException.
		/// </summary>
		public byte[] GetBytes(string name)
		{
			return (byte[])GetObject(name);
		}

		
		public short[] GetShorts(string name)
		{
			return (short[])GetObject(name);
		}

		
		public int[] GetInts(string name)
		{
			return (int[])GetObject(name);
		}

		
		public long[] GetLongs(string name)
		{
			return (long[])GetObject(name);
		}

		
		public float[] GetFloats(string name)
		{
			return (float[])GetObject(name);
		}

		
		public double[] GetDoubles(string name)
		{
			return (double[])GetObject(name);
		}

		
		public string[] GetStrings(string name)
		{
			return (string[])GetObject(name);
		}

		   
		public bool[] GetBooleans(string name)
		{
			return (bool[])GetObject(name);
		}

		
		public PacketClass[] GetClassObjects(string name)
		{
			return (PacketClass[])GetObject(name);
		}

		
		public object[] GetObjects(string name)
		{
			return (object[])GetObject(name);
		}

		
		public byte[][] GetBytesArray(string name)
		{
			return (byte[][])GetObject(name);
		}

		
		public short[][] GetShortsArray(string name)
		{
			return (short[][])GetObject(name);
		}

		
		public int[][] GetIntsArray(string name)
		{
			return (int[][])GetObject(name);
		}

		public long[][] GetLongsArray(string name)
		{
			return (long[][])GetObject(name);
		}

		
		public float[][] GetFloatsArray(string name)
		{
			return (float[][])GetObject(name);
		}

		public double[][] GetDoublesArray(string name)
		{
			return (double[][])GetObject(name);
		}

		
		public string[][] GetStringsArray(string name)
		{
			return (string[][])GetObject(name);
		}

		
		public bool[][] GetBooleansArray(string name)
		{
			return (bool[][])GetObject(name);
		}

		
		public object[][] GetObjectsArray(string name)
		{
			return (object[][])GetObject(name);
		}

		
		public Dictionary<string, object> GetHash(string name)
		{
			return (Dictionary<string, object>)GetObject(name);
		}

		
		/// <summary>
		/// A missing field gives null through the ?. operator, and a field that is not a
		/// Dictionary&lt;string, object&gt; throws InvalidCastException.
		/// </summary>
		public Dictionary<string, string> GetHashString(string name)
		{
			// Every value is turned into a string with ToString, and a null value stays null.
			return ((Dictionary<string, object>)GetObject(name))?.ToDictionary((KeyValuePair<string, object> v)=> {return v.Key;}, (KeyValuePair<string, object> v)=> {return v.Value?.ToString();});
		}

		
		/// <summary>
		/// Unboxing to byte? needs a boxed byte, so a field declared int holding 5 throws
		/// InvalidCastException rather than converting.
		/// </summary>
		public byte? GetByte(string name)
		{
			return (byte?)GetObject(name);
		}

		
		public short? GetShort(string name)
		{
			return (short?)GetObject(name);
		}

		
		public int? GetInt(string name)
		{
			return (int?)GetObject(name);
		}

		
		public long? GetLong(string name)
		{
			return (long?)GetObject(name);
		}

		
		public float? GetFloat(string name)
		{
			return (float?)GetObject(name);
		}

		
		public double? GetDouble(string name)
		{
			return (double?)GetObject(name);
		}

		
		public string GetString(string name)
		{
			return (string)GetObject(name);
		}

		
		public bool? GetBoolean(string name)
		{
			return (bool?)GetObject(name);
		}

		
		public PacketClass GetClassObject(string name)
		{
			return (PacketClass)GetObject(name);
		}

		
		/// <summary>
		/// Returns null in three cases: the field is absent, its value is null, or reading it
		/// failed with one of the listed exceptions. Callers cannot tell these apart. GetField also
		/// finds public static fields, which WriteObject never writes.
		/// </summary>
		public object GetObject(string name)
		{
			try {
				FieldInfo field = GetType().GetField(name);
				if (field != null) {
					return field.GetValue(this);
				}
				return null;
			}
			catch (Exception ex) {
				if(ex is TargetException || ex is System.FieldAccessException || ex is System.ArgumentException){
					return null;
				}else{
					throw ex;
				}
			}
		}
	}

	/////////////////////////////////////////////////////////////////////
	//
	// プロトコルクラス
	// 汎用使用時に利用するクラス
	//
	/////////////////////////////////////////////////////////////////////
	public class PacketClass : IProtocolBase
	{
		/// <summary>
		/// Separate from ProtocolClass._serializeManager, so each must be assigned on its own
		/// before WriteObject is called.
		/// </summary>
		public static SSerializeProtocolManager _serializeManager;

		private string _name;
		
		/// <summary>
		/// 無名プロトコルクラス
		/// </summary>
		public PacketClass() : this("AnnonymousPacket"){
		}
		
		
		/// <summary>
		/// The values themselves. WriteObject writes them in the dictionary's enumeration order,
		/// not in a fixed field order.
		/// </summary>
		private Dictionary<string, object> _fields = new Dictionary<string,object>();
		
		
		/// <summary>
		/// プロトコルクラス
		/// </summary>
		/// <param name="name">プロトコル名</param>
		public PacketClass(string name){
			// Any string is kept as given. NewObject copies only this name.
			_name = name;
		}
		
		
		/// <summary>
		/// プロトコル名
		/// </summary>
		public string Name {
			get {
				return _name;
			}
			set {
				_name = value;
			}
		}
		
		
		/// <summary>
		/// 新規作成
		/// </summary>
		/// <returns>空のオブジェクト</returns>
		public IProtocolBase NewObject()
		{
			// The copy has the same name but no values.
			return new PacketClass(_name);
		}
		
		
		/// <summary>
		/// parentType is ignored. This is an insert-or-replace that never fails for a non-null
		/// name.
		/// </summary>
		public void SetField(Type parentType, Object obj, string name)
		{
			if(_fields.ContainsKey(name)){
				_fields[name] = obj;
			}else{
				_fields.Add(name, obj);
			}
		}

		
		/// <summary>
		/// Entries with null values are written too. WriteField handles them.
		/// </summary>
		public void WriteObject()
		{
			foreach(KeyValuePair<string, object> field in _fields){
				WriteField(field);
			}
		}
		
		
		/// <summary>
		/// A non-null value is described by its runtime type. Null is sent as typeof(Object),
		/// because null has no type to ask. An ArgumentException from the manager is logged and
		/// that entry is skipped.
		/// </summary>
		private void WriteField(KeyValuePair<string, object> field)
		{
			try {
				object obj = field.Value;
				if(obj!=null){
					_serializeManager.WriteObjectImpl(obj.GetType(), field.Key, obj, true);
				}else{
					_serializeManager.WriteObjectImpl(typeof(Object), field.Key, null, true);
				}
			}catch(System.ArgumentException ex){
				Console.Error.WriteLine(ex.StackTrace);
			}
		}

		
		//
		// コンストラクタの優先度
		// 1. フィールドに値を設定
		// 2. SetObject(name, value)メソッドに値を設定
		//
		public void SetObject(string name, Object v)
		{
			// Remove followed by Add leaves the same result as the replacement in SetField. A null
			// name throws ArgumentNullException from the dictionary.
			if(_fields.ContainsKey(name)){
				_fields.Remove(name);
				_fields.Add(name, v);
			}else{
				_fields.Add(name, v);
			}
		}

		
		/// <summary>
		/// Like every typed getter below, this returns null both for a missing name and for a value
		/// of another type, because of `as`.
		/// </summary>
		public byte[] GetBytes(string name)
		{
			if(!_fields.ContainsKey(name)){
				return null;
			}
			return _fields[name] as byte[];
		}

		
		public short[] GetShorts(string name)
		{
			if(!_fields.ContainsKey(name)){
				return null;
			}
			return _fields[name] as short[];
		}

		
		public int[] GetInts(string name)
		{
			if(!_fields.ContainsKey(name)){
				return null;
			}
			return _fields[name] as int[];
		}

		
		public long[] GetLongs(string name)
		{
			if(!_fields.ContainsKey(name)){
				return null;
			}
			return _fields[name] as long[];
		}

		
		public float[] GetFloats(string name)
		{
			if(!_fields.ContainsKey(name)){
				return null;
			}
			return _fields[name] as float[];
		}

		
		public double[] GetDoubles(string name)
		{
			if(!_fields.ContainsKey(name)){
				return null;
			}
			return _fields[name] as double[];
		}

		
		public string[] GetStrings(string name)
		{
			if(!_fields.ContainsKey(name)){
				return null;
			}
			return _fields[name] as string[];
		}

		   
		public bool[] GetBooleans(string name)
		{
			if(!_fields.ContainsKey(name)){
				return null;
			}
			return _fields[name] as bool[];
		}

		
		public PacketClass[] GetClassObjects(string name)
		{
			if(!_fields.ContainsKey(name)){
				return null;
			}
			return _fields[name] as PacketClass[];
		}

		
		public object[] GetObjects(string name)
		{
			if(!_fields.ContainsKey(name)){
				return null;
			}
			return _fields[name] as object[];
		}

		
		public byte[][] GetBytesArray(string name)
		{
			if(!_fields.ContainsKey(name)){
				return null;
			}
			return _fields[name] as byte[][];
		}

		
		public short[][] GetShortsArray(string name)
		{
			if(!_fields.ContainsKey(name)){
				return null;
			}
			return _fields[name] as short[][];
		}

		
		public int[][] GetIntsArray(string name)
		{
			if(!_fields.ContainsKey(name)){
				return null;
			}
			return _fields[name] as int[][];
		}

		public long[][] GetLongsArray(string name)
		{
			if(!_fields.ContainsKey(name)){
				return null;
			}
			return _fields[name] as long[][];
		}

		
		public float[][] GetFloatsArray(string name)
		{
			if(!_fields.ContainsKey(name)){
				return null;
			}
			return _fields[name] as float[][];
		}

		public double[][] GetDoublesArray(string name)
		{
			if(!_fields.ContainsKey(name)){
				return null;
			}
			return _fields[name] as double[][];
		}

		
		public string[][] GetStringsArray(string name)
		{
			if(!_fields.ContainsKey(name)){
				return null;
			}
			return _fields[name] as string[][];
		}

		
		public bool[][] GetBooleansArray(string name)
		{
			if(!_fields.ContainsKey(name)){
				return null;
			}
			return _fields[name] as bool[][];
		}

		
		public object[][] GetObjectsArray(string name)
		{
			if(!_fields.ContainsKey(name)){
				return null;
			}
			return _fields[name] as object[][];
		}

		
		public Dictionary<string, object> GetHash(string name)
		{
			if(!_fields.ContainsKey(name)){
				return null;
			}
			return _fields[name] as Dictionary<string, object>;
		}

		
		public Dictionary<string, string> GetHashString(string name)
		{
			if(!_fields.ContainsKey(name)){
				return null;
			}
			// A value that is present but not a dictionary also gives null here.
			Dictionary<string, object> hash = _fields[name] as Dictionary<string, object>;
			if(hash==null){
				return null;
			}
			// Values are converted with ToString, and a null entry stays null.
			return hash.ToDictionary(i=>i.Key, i=>i.Value?.ToString());
		}

		
		/// <summary>
		/// `as byte?` gives null for a boxed int, where ProtocolClass.GetByte would throw.
		/// </summary>
		public byte? GetByte(string name)
		{
			if(!_fields.ContainsKey(name)){
				return null;
			}
			return _fields[name] as byte?;
		}

		
		public short? GetShort(string name)
		{
			if(!_fields.ContainsKey(name)){
				return null;
			}
			return _fields[name] as short?;
		}

		
		public int? GetInt(string name)
		{
			if(!_fields.ContainsKey(name)){
				return null;
			}
			return _fields[name] as int?;
		}

		
		public long? GetLong(string name)
		{
			if(!_fields.ContainsKey(name)){
				return null;
			}
			return _fields[name] as long?;
		}

		
		public float? GetFloat(string name)
		{
			if(!_fields.ContainsKey(name)){
				return null;
			}
			return _fields[name] as float?;
		}

		
		public double? GetDouble(string name)
		{
			if(!_fields.ContainsKey(name)){
				return null;
			}
			return _fields[name] as double?;
		}

		
		public string GetString(string name)
		{
			if(!_fields.ContainsKey(name)){
				return null;
			}
			return _fields[name] as string;
		}

		
		public bool? GetBoolean(string name)
		{
			if(!_fields.ContainsKey(name)){
				return null;
			}
			return _fields[name] as bool?;
		}

		
		public PacketClass GetClassObject(string name)
		{
			if(!_fields.ContainsKey(name)){
				return null;
			}
			return _fields[name] as PacketClass;
		}

		
		/// <summary>
		/// The only getter here that returns the stored value untouched, whatever its type.
		/// </summary>
		public object GetObject(string name)
		{
			if(!_fields.ContainsKey(name)){
				return null;
			}
			return _fields[name];
		}
	}
}
