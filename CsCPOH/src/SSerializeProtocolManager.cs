/*
 * Encodes protocol objects into a tagged byte stream and decodes them back, with optional SLZ4
 * compression of the whole stream. Each entry is a header byte (type code in the low four bits, 16
 * for arrays), a name and a payload; a class payload is its name, the fields its WriteObject
 * emits, then a lone end byte of 32. Static tables map names to registered types for reading, with
 * PacketClass or the type set by SetAutoPacketClass as fallback. An instance must be opened first,
 * which also points ProtocolClass and PacketClass at it; Close returns the bytes and frees the
 * buffer.
 */
using System.Collections.Concurrent;
using System.Reflection;

using cssys;

namespace CsCPOH;

/// <summary>
/// プロトコルシリアライズ用マネージャ。
/// </summary>
public class SSerializeProtocolManager
{
    /// <summary>
    /// Field name used for the top-level object; it does not start with "_", so WriteObjectImpl
    /// never skips it.
    /// </summary>
    const string ROOT_NAME = "[Root]";

    /// <summary>
    /// Type codes 0 to 14 fit under TYPE_BIT_MASK; ARRAY_BIT_MASK is ORed onto a header, so int[]
    /// is written as 2 | 16 = 18. CLASS_END_BIT_MASK is never combined with a type and is written
    /// as a byte on its own.
    /// </summary>
    public const int TYPE_BYTE      = 0;
    public const int TYPE_SHORT     = 1;
    public const int TYPE_INT       = 2;
    /// <summary>
    /// TYPE_LINT and TYPE_LLONG are the codes for int? and long?, whose arrays carry a tag before
    /// each element so that nulls can be stored.
    /// </summary>
    public const int TYPE_LINT      = 3;
    public const int TYPE_LONG      = 4;
    public const int TYPE_LLONG     = 5;
    public const int TYPE_FLOAT     = 6;
    public const int TYPE_DOUBLE    = 7;
    public const int TYPE_STRING    = 8;
    public const int TYPE_BOOLEAN   = 9;
    public const int TYPE_CLASS     = 10;
    public const int TYPE_OBJECT    = 11;
    public const int TYPE_ARRAY     = 12;
    public const int TYPE_HASH      = 13;
    public const int TYPE_NULL      = 14;
    public const int TYPE_BIT_MASK  = 15;
    public const int ARRAY_BIT_MASK = 16;
    public const int CLASS_END_BIT_MASK = 32;

    /// <summary>
    /// Looked up by exact type, so int and int? get different codes; byte[] is absent because
    /// arrays are detected through Type.IsArray.
    /// </summary>
    private static Dictionary<Type, int> _types = new Dictionary<Type, int>();
    /// <summary>
    /// Wire name to concrete type; AddClass keeps the first type registered under a name.
    /// </summary>
    private static Dictionary<string, Type> _classes = new Dictionary<string, Type>();

    /// <summary>
    /// Types reached as nested types of another protocol class; GetObject constructs these with
    /// stricter error handling.
    /// </summary>
    private static ConcurrentDictionary<Type, bool> _nestClasses = new ConcurrentDictionary<Type, bool>();
    /// <summary>
    /// One prototype instance per type; ReadGenerateClass calls NewObject on it for each decoded
    /// object.
    /// </summary>
    private static ConcurrentDictionary<Type, object> _classObjects = new ConcurrentDictionary<Type, object>();

    /// <summary>
    /// Type used for class names not found in _classes; when null, plain PacketClass is used.
    /// </summary>
    private static Type? _autoPacketClass = null;

    static SSerializeProtocolManager()
    {
        _types.Add(typeof(byte),   TYPE_BYTE);
        _types.Add(typeof(short),  TYPE_SHORT);
        _types.Add(typeof(int),    TYPE_INT);
        _types.Add(typeof(int?),   TYPE_LINT);
        _types.Add(typeof(long),   TYPE_LONG);
        _types.Add(typeof(long?),  TYPE_LLONG);
        _types.Add(typeof(float),  TYPE_FLOAT);
        _types.Add(typeof(double), TYPE_DOUBLE);
        _types.Add(typeof(bool),   TYPE_BOOLEAN);
        _types.Add(typeof(string), TYPE_STRING);
        _types.Add(typeof(object), TYPE_OBJECT);
    }

    /// <summary>
    /// バッファ。
    /// </summary>
    private ByteBuffer _buffer;

    /// <summary>
    /// 書き込みモードか
    /// </summary>
    private bool _isWriting;

    /// <summary>
    /// パケット同士のバージョンチェック
    /// </summary>
    private bool _isVersionMatched = true;

    /// <summary>
    /// Chosen by the open method and read only by Close.
    /// </summary>
    private bool _noCompress = false;

    /// <summary>
    /// SSerializeProtocolManagerのコンストラクタです。
    /// </summary>
    public SSerializeProtocolManager()
    {
    }
    
    /// <summary>
    /// A Type argument registers its own assembly; any other object registers the assembly of its
    /// runtime type.
    /// </summary>
    public static void AddAllProtocolClasses(object obj)
    {
        if (obj is Type type) {
            AddAllProtocolClasses(type.Assembly);
        } else {
            AddAllProtocolClasses(obj.GetType().Assembly);
        }
    }

    public static void AddAllProtocolClasses(Assembly assembly)
    {
        // Only concrete types whose base chain reaches ProtocolClass are registered; ProtocolClass
        // itself is excluded by IsInheritProtocolClass.
        foreach (Type type in assembly.GetTypes().Where(type => IsInheritProtocolClass(type) && !type.IsAbstract).ToList()) {
            AddClass(type);
        }
    }

    /// <summary>
    /// プロトコルクラス登録のクリア
    /// </summary>
    public static void ClearProtocolClasses()
    {
        // Only the name map is cleared; prototypes in _classObjects and _nestClasses stay until
        // Clear is called.
        _classes.Clear();
    }

    public static void AddClass(Type type)
    {
        // A temporary instance is built to read Name; a null result (a MemberAccessException while
        // constructing) leaves the type unregistered.
        IProtocolBase? v = GetObject(type);
        if (v != null) {
            if (!_classes.ContainsKey(v.Name)) {
                _classes.Add(v.Name, type);
            }
        }
    }

    public static void SetAutoPacketClass(Type type)
    {
        _autoPacketClass = type;
    }

    /// <summary>
    /// シリアライズの開始。
    /// </summary>
    public void SerializeOpen()
    {
        // A second open while a buffer exists is ignored, so mode and compression from the first
        // open hold until Close.
        if (_buffer != null) {
            // すでに生成済み
            return;
        }
        // These statics refer to whichever manager was opened most recently, so a protocol
        // object's WriteObject or SetField goes through that manager.
        ProtocolClass._serializeManager = this;
        PacketClass._serializeManager   = this;
        _isWriting = true;
        _buffer = new ByteBuffer();
        _noCompress = false;
    }

    public void SerializeOpenNoCompress()
    {
        if (_buffer != null) {
            // すでに生成済み
            return;
        }
        ProtocolClass._serializeManager = this;
        PacketClass._serializeManager   = this;
        _isWriting = true;
        _buffer = new ByteBuffer();
        _noCompress = true;
    }

    /// <summary>
    /// IProtocolBase型のオブジェクトをシリアライズします。
    /// </summary>
    /// <param name="obj">オブジェクト。このオブジェクトからフィールドをシリアライズする。</param>
    public void WriteObject(IProtocolBase obj)
    {
        if (_isWriting) {
            // The root is written under ROOT_NAME; in read mode the call does nothing.
            WriteObjectImpl(obj.GetType(), ROOT_NAME, obj);
        }
    }

    /// <summary>
    /// デシリアライズの開始。
    /// </summary>
    /// <param name="data">シリアライズされたデータ</param>
    public void DeserializeOpen(byte[] data, bool isVersionMatched)
    {
        if (_buffer != null) {
            // すでに生成済み
            return;
        }
        // Decides whether SetField failures become exceptions or are silently dropped.
        _isVersionMatched = isVersionMatched;
        ProtocolClass._serializeManager = this;
        PacketClass._serializeManager   = this;
        _isWriting = false;
        // The whole input is decompressed before any reading, and the buffer then holds the plain
        // bytes.
        byte[] buf = SLZ4.Decompress(data);
        _buffer = new ByteBuffer(buf);
    }

    public void DeserializeOpenNoCompress(byte[] data, bool isVersionMatched)
    {
        if (_buffer != null) {
            // すでに生成済み
            return;
        }
        _isVersionMatched = isVersionMatched;
        ProtocolClass._serializeManager = this;
        PacketClass._serializeManager   = this;
        _isWriting = false;
        _buffer = new ByteBuffer(data);
    }

    /// <summary>
    /// IProtocolBase型のオブジェクトインスタンスにデシリアライズしたオブジェクトをセットします。
    /// </summary>
    public IProtocolBase? ReadObject()
    {
        // フィールド
        if (!_isWriting) {
            // Decodes the first entry; with no parent and no dictionary nothing is assigned, and
            // the value itself is returned.
            return (IProtocolBase?)ReadObjectImpl(null);
        }
        return null;
    }

    /// <summary>
    /// バッファを閉じ、シリアライズ済みのデータを取り出す
    /// </summary>
    /// <returns>シリアライズ済みのデータ</returns>
    public byte[]? Close()
    {
        byte[]? ret = null;
        // In read mode the result is null, but the buffer is still dropped so the instance can be
        // opened again.
        if (_buffer != null && _isWriting) {
            if (_noCompress) {
                ret = _buffer.ToArray();
            } else {
                ret = SLZ4.Compress(_buffer.ToArray());
            }
        }
        _buffer = null;
        return ret;
    }

    /// <summary>
    /// 指定された型のフィールドをシリアライズする。
    /// </summary>
    /// <param name="type">MemberInfoのType</param>
    /// <param name="name">フィールドの名前</param>
    /// <param name="obj">シリアライズするオブジェクト</param>
    public void WriteObjectImpl(Type type, string name, object? obj, bool noHash = true)
    {
        // Field names starting with "_" are skipped; dictionary entries pass false, so a key such
        // as "_id" is still written.
        if (noHash && name.StartsWith("_")) {
            return;
        }

        // A null value is a TYPE_NULL header and its name with no payload, whatever its declared
        // type.
        if (obj == null) {
            _buffer.PutByte((byte)TYPE_NULL);
            _buffer.PutString(name);
            return;
        }

        // シリアライズ開始
        int uLen;
        // タグからビットを取得
        bool bIsArray = type.IsArray;
        // For arrays the element type picks the code and the array length is written later, so the
        // code describes the elements.
        if (bIsArray) {
            type = type.GetElementType()!;
            uLen = ((Array)obj).Length;
        } else {
            uLen = 0;
        }
        // Only Dictionary<string, object> and types derived from it are encoded as hashes.
        bool bIsHash = typeof(Dictionary<string, object>).IsAssignableFrom(type);
        if (bIsHash) {
            uLen = ((Dictionary<string, object>)obj).Count;
        }
        // Basic types are matched first, then arrays of arrays, then hashes; anything else is
        // treated as a protocol class. For int[][] the element type int[] is not in _types but is
        // an array, so the code is TYPE_ARRAY and the header 12 | 16 = 28.
        int uType;
        if (_types.ContainsKey(type)) {
            uType = _types[type];
        } else if (bIsArray && type.IsArray) {
            uType = TYPE_ARRAY;
        } else if (bIsHash) {
            uType = TYPE_HASH;
        } else {
            uType = TYPE_CLASS;
        }
        int uHeader = uType | (bIsArray ? ARRAY_BIT_MASK : 0);

        // 送信データ作成開始
        _buffer.PutByte((byte)uHeader);
        _buffer.PutString(name);

        // A hash is its count followed by one complete entry per key, each with its own header,
        // using the key as the name.
        if (bIsHash) {
            Dictionary<string, object> hash = (Dictionary<string, object>)obj;

            // 連想配列長
            _buffer.PutInt(uLen);

            object v;
            foreach (string k in hash.Keys) {
                v = hash[k];
                // A null value is written as TYPE_NULL whatever type is passed, so object is used
                // only to satisfy the call.
                WriteObjectImpl(v?.GetType() ?? typeof(object), k, v, false);
            }
        } else if (!bIsArray) {
            // Int以外の配列型は別処理
            if (uType < TYPE_CLASS) {
                // 基本型の場合
                WriteBasicTypeObject(uType, obj);
            } else {
                // The object's WriteObject writes its fields back into this manager through the
                // static reference set at open, and the end byte lets the reader stop its field
                // loop.
                IProtocolBase p = (IProtocolBase)obj;
                WriteGenerateClass(p);
                p.WriteObject();
                _buffer.PutByte(CLASS_END_BIT_MASK);
            }
        } else {
            // 配列
            _buffer.PutInt(uLen);

            // BASIC以外の配列型
            object? v;
            if (uType < TYPE_CLASS) {
                // Byte arrays are written as one block right after the length, with no per-element
                // tags.
                if (uType == TYPE_BYTE) {
                    _buffer.PutByteArray((Byte[])obj);
                    return;
                }
                for (int i = 0; i < uLen; i++) {
                    v = ((Array)obj).GetValue(i);
                    // For int?[] or long?[] each element is preceded by a tag: {1, null} gives
                    // length 2, then 3 and the int 1, then 14.
                    if (IsNullable(type)) {
                        // int?とlong?の要素はnullがあり得るので、要素ごとに型を書く
                        _buffer.PutByte((byte)(v == null ? TYPE_NULL : uType));
                        if (v == null) {
                            continue;
                        }
                    }
                    WriteBasicTypeObject(uType, v);
                }
            } else if (uType == TYPE_ARRAY) {
                // The inner element type must be basic; its code is written once, after the outer
                // length.
                type = type.GetElementType()!;
                if (!_types.ContainsKey(type)) {
                    throw new SProtocolException("配列の配列に基本型以外は指定できません。");
                }
                uType = _types[type];
                _buffer.PutByte((byte)uType);

                int rowLength = 0;
                // Each row is written as its length and then its elements, encoded as for a
                // one-dimensional array of that type.
                if (uLen > 0) {
                    for (int i = 0; i < uLen; i++) {
                       // 行ごとに長さを書く
                       v = ((Array)obj).GetValue(i);
                       rowLength = ((Array)(v!)).Length;
                       _buffer.PutInt(rowLength);
                       if (uType == TYPE_BYTE) {
                            _buffer.PutByteArray((Byte[])((Array)obj).GetValue(i));
                       } else if (uType == TYPE_OBJECT) {
                            // Rows of object arrays tag each element with its own code, as in the
                            // object[] case below.
                            object[] objs = (object[])((Array)obj).GetValue(i);
                            for (int n = 0; n < rowLength; n++) {
                                v = objs.GetValue(n);
                                if (v == null) {
                                    _buffer.PutByte((byte)TYPE_NULL);
                                    continue;
                                }
                                if (!_types.ContainsKey(v.GetType())) {
                                    throw new SProtocolException("objectの配列に基本型以外は指定できません。");
                                }
                                int typeNo = _types[v.GetType()];
                                _buffer.PutByte((byte)typeNo);
                                WriteBasicTypeObject(typeNo, v);
                            }
                        } else {
                            object objs = ((Array)obj).GetValue(i)!;
                            for (int n = 0; n < rowLength; n++) {
                                v = ((Array)objs).GetValue(n);
                                if (IsNullable(type)) {
                                    _buffer.PutByte((byte)(v == null ? TYPE_NULL : uType));
                                    if (v == null) {
                                        continue;
                                    }
                                }
                                WriteBasicTypeObject(uType, v);
                            }
                        }
                    }
                }
            } else if (uType == TYPE_OBJECT) {
                // Each element of object[] is written as its own basic type code followed by its
                // value; null elements are a lone TYPE_NULL byte.
                for (int i = 0; i < uLen; i++) {
                    v = ((Array)obj).GetValue(i);
                    if (v == null) {
                        _buffer.PutByte((byte)TYPE_NULL);
                        continue;
                    }
                    if (!_types.ContainsKey(v.GetType())) {
                        throw new SProtocolException("objectの配列に基本型以外は指定できません。");
                    }
                    uType = _types[v.GetType()];
                    _buffer.PutByte((byte)uType);
                    WriteBasicTypeObject(uType, v);
                }
            } else {
                // The element type's name is written once for the reader's GetTypeClass, then each
                // element repeats its own name, fields and end byte.
                _buffer.PutString(GetObject(type).Name);
                for (int i = 0; i < uLen; i++) {
                    v = ((Array)obj).GetValue(i);
                    IProtocolBase p = (IProtocolBase)v!;
                    WriteGenerateClass(p);
                    p.WriteObject();
                    _buffer.PutByte(CLASS_END_BIT_MASK);
                }

            }
        }
    }

    /// <summary>
    /// 基本型（int型配列以外の配列）のオブジェクトを送信バッファに書き込みます。
    /// </summary>
    /// <param name="typeNo">送信するオブジェクトの型を示すコード</param>
    /// <param name="obj">オブジェクト</param>
    private void WriteBasicTypeObject(int typeNo, object? obj)
    {
        // Nullable codes share the non-nullable encoding, a bool is one byte of 1 or 0, and a null
        // string is written as an empty string.
        switch (typeNo) {
        case TYPE_BYTE:
            _buffer.PutByte((byte)obj!);
            break;
        case TYPE_SHORT:
            _buffer.PutShort((short)obj!);
            break;
        case TYPE_INT:
        case TYPE_LINT:
            _buffer.PutInt((int)obj!);
            break;
        case TYPE_LONG:
        case TYPE_LLONG:
            _buffer.PutLong((long)obj!);
            break;
        case TYPE_FLOAT:
            _buffer.PutFloat((float)obj!);
            break;
        case TYPE_DOUBLE:
            _buffer.PutDouble((double)obj!);
            break;
        case TYPE_BOOLEAN:
            _buffer.PutByte((bool)obj! ? (byte)1 : (byte)0);
            break;
        case TYPE_STRING:
            _buffer.PutString(obj != null ? (String)obj : "");
            break;
        }
    }
    
    private void WriteGenerateClass(IProtocolBase obj)
    {
        // A class is identified on the wire only by its Name, which must match a key in the
        // reader's _classes to be rebuilt as that type.
        _buffer.PutString(obj.Name);
    }
    
    /// <summary>
    /// 受信バッファでポイントしているフィールドをobjectに格納します。
    /// </summary>
    /// <param name="parent">親のシリアライズオブジェクト</param>
    /// <param name="parentHash">親の連想配列</param>
    public object? ReadObjectImpl(IProtocolBase? parent, Dictionary<string, object>? parentHash = null)
    {
        // ReadObjectImpl returns the manager itself on the end byte, a value no field can hold, so
        // the class loops below end when they see it.
        int uHeader = _buffer.GetByte();
        if ((uHeader & SSerializeProtocolManager.CLASS_END_BIT_MASK) != 0) {
            return this;
        }
        int uType = uHeader & SSerializeProtocolManager.TYPE_BIT_MASK;
        bool bIsArray = (uHeader & SSerializeProtocolManager.ARRAY_BIT_MASK) != 0;

        Type? parentType = null;
        if (parent != null) {
            parentType = parent.GetType();
        }

        // フィールド名取りだし
        string sFieldName = _buffer.GetString();

        // Null entries have no payload; the field is set to null.
        if (uType == SSerializeProtocolManager.TYPE_NULL) {
            SetField(parent, parentType, null, sFieldName, parentHash);
            return null;
        }

        // Entries are read with the new dictionary as target, so each lands in it under its name
        // instead of on a parent.
        if (uType == SSerializeProtocolManager.TYPE_HASH) {
            Dictionary<string, object> hash = new Dictionary<string, object>();
            int count = _buffer.GetInt();
            for (int i = 0; i < count; i++) {
                ReadObjectImpl(null, hash);
            }
            SetField(parent, parentType, hash, sFieldName, parentHash);
            return hash;
        }
        if (!bIsArray) {
            // Int以外の配列型は別処理
            if (uType < SSerializeProtocolManager.TYPE_CLASS) {
                // 基本型の場合
                object? o = ReadBasicTypeObject(uType);
                SetField(parent, parentType, o, sFieldName, parentHash);
                return o;
            } else {
                // The new object is assigned to its parent before its own fields are read, and
                // each field until the end byte is set on it.
                IProtocolBase p = ReadGenerateClass();
                SetField(parent, parentType, p, sFieldName, parentHash);
                while (ReadObjectImpl(p) != this);
                return p;
            }
        }
        // 配列
        int uLen = _buffer.GetInt();
        // Every array entry carries its length right after the name, whatever its element type.
        object obj;
        if (uType == SSerializeProtocolManager.TYPE_BYTE) {
            obj = _buffer.GetByteArray(uLen);
        } else if (uType < SSerializeProtocolManager.TYPE_CLASS) {
            // byte[]以外の配列
            obj = Array.CreateInstance(GetTypeClass(uType), uLen);
            object? o;
            for (int i = 0; i < uLen; i++) {
                // Nullable element types read a tag before each element; a tag of 14 gives null
                // without reading a value.
                o = ReadBasicTypeObject(uType == SSerializeProtocolManager.TYPE_LINT || uType == SSerializeProtocolManager.TYPE_LLONG ? _buffer.GetByte() : uType);
                ((Array)obj).SetValue(o, i);
            }
        } else if (uType == SSerializeProtocolManager.TYPE_ARRAY) {
            // byte[]以外の配列の配列
            uType = _buffer.GetByte();
            // The byte after the length is the inner element code, which selects the row array
            // type, such as int[] for code 2.
            obj = Array.CreateInstance(GetTypeArrayClass(uType), uLen);
            if (uLen > 0) {
                if (uType == SSerializeProtocolManager.TYPE_BYTE) {
                    for (int i = 0; i < uLen; i++) {
                        int rowLength = _buffer.GetInt();
                        object? o = _buffer.GetByteArray(rowLength);
                        ((Array)obj).SetValue(o, i);
                    }
                } else if (uType == SSerializeProtocolManager.TYPE_OBJECT) {
                    for (int i = 0; i < uLen; i++) {
                       int rowLength = _buffer.GetInt();
                       // Rows of object arrays read a type tag before every element.
                       object? objs = Array.CreateInstance(GetTypeClass(uType), rowLength);
                        ((Array)obj).SetValue(objs, i);

                        for (int n = 0; n < rowLength; n++) {
                            object? o = ReadBasicTypeObject(_buffer.GetByte());
                            ((Array)objs).SetValue(o, n);
                        }
                    }
                } else {
                    for (int i = 0; i < uLen; i++) {
                        int rowLength = _buffer.GetInt();
                        object? objs = Array.CreateInstance(GetTypeClass(uType), rowLength);
                        ((Array)obj).SetValue(objs, i);

                        for (int n = 0; n < rowLength; n++) {
                            object? o = ReadBasicTypeObject(uType == SSerializeProtocolManager.TYPE_LINT || uType == SSerializeProtocolManager.TYPE_LLONG ? _buffer.GetByte() : uType);
                            ((Array)objs).SetValue(o, n);
                        }
                    }
               }
            }
        } else if (uType == SSerializeProtocolManager.TYPE_OBJECT) {
            // Each element of object[] starts with its own type code; a code of 14 yields null.
            obj = Array.CreateInstance(GetTypeClass(uType), uLen);
            for (int i = 0; i < uLen; i++) {
                uType = _buffer.GetByte();
                object? o = ReadBasicTypeObject(uType);
                ((Array)obj).SetValue(o, i);
            }
        } else {
            // ProtocolClass
            obj = Array.CreateInstance(GetTypeClass(uType), uLen);
            // GetTypeClass has already read the element type name written by the writer, and each
            // element then begins with its own name and ends at the end byte.
            for (int i = 0; i < uLen; i++) {
                IProtocolBase p = ReadGenerateClass();
                ((Array)obj).SetValue(p, i);
                while (ReadObjectImpl(p) != this);
            }
        }
        SetField(parent, parentType, obj, sFieldName, parentHash);
        return obj;
    }

    /// <summary>
    /// Dictionary targets use Add, so a repeated key in one hash throws. Otherwise the parent
    /// assigns the field; ArgumentException or AccessViolationException is raised as
    /// SProtocolException only when versions match, and when they differ the value is dropped. With
    /// neither target, as for the root, nothing is assigned.
    /// </summary>
    private void SetField(IProtocolBase? parent, Type? parentClass, object? obj, string? name, Dictionary<string, object>? parentHash)
    {
        if (parentHash != null) {
            parentHash.Add(name!, obj!);
            return;
        }
        if (parent != null) {
            try {
                parent!.SetField(parentClass!, obj!, name!);
            } catch (Exception e) {
                if (e is ArgumentException || e is AccessViolationException) {
                    if (_isVersionMatched) {
                        throw new SProtocolException("プロトコルクラスのフィールドに値を書き込めませんでした。");
                    }
                } else {
                    throw;
                }
            }
        }
    }

    /// <summary>
    /// Same version rule as SetField, for callers that detect an unwritable field themselves.
    /// </summary>
    public void ThrowCannotWriteField()
    {
        if (_isVersionMatched) {
            throw new SProtocolException("プロトコルクラスのフィールドに値を書き込めませんでした。");
        }
    }

    /// <summary>
    /// 受信バッファから基本型のオブジェクトにデータをセットして返します。返されたオブジェクトはボクシングされています。
    /// </summary>
    /// <param name="typeNo">型のコード</param>
    /// <returns>オブジェクト。</returns>
    private object ReadBasicTypeObject(int typeNo)
    {
        // Class, object, null and unknown codes read nothing and return null, so the buffer
        // position is unchanged for them.
        switch (typeNo) {
        case SSerializeProtocolManager.TYPE_BYTE:
            return _buffer.GetByte();
        case SSerializeProtocolManager.TYPE_SHORT:
            return _buffer.GetShort();
        case SSerializeProtocolManager.TYPE_INT:
        case SSerializeProtocolManager.TYPE_LINT:
            return _buffer.GetInt();
        case SSerializeProtocolManager.TYPE_LONG:
        case SSerializeProtocolManager.TYPE_LLONG:
            return _buffer.GetLong();
        case SSerializeProtocolManager.TYPE_FLOAT:
            return _buffer.GetFloat();
        case SSerializeProtocolManager.TYPE_DOUBLE:
            return _buffer.GetDouble();
        case SSerializeProtocolManager.TYPE_BOOLEAN:
            return _buffer.GetByte() != 0;
        case SSerializeProtocolManager.TYPE_STRING:
            return _buffer.GetString();
        case SSerializeProtocolManager.TYPE_CLASS:
            break;
        case SSerializeProtocolManager.TYPE_OBJECT:
            break;
        case SSerializeProtocolManager.TYPE_NULL:
            return null!;
        default:
            break;
        }
        return null!;
    }

    /// <summary>
    /// TYPE_CLASS is the one case that reads from the buffer: it consumes the element class name
    /// written before a class array.
    /// </summary>
    private Type GetTypeClass(int typeNo)
    {
        switch (typeNo) {
        case SSerializeProtocolManager.TYPE_BYTE:
            return typeof(byte);
        case SSerializeProtocolManager.TYPE_SHORT:
            return typeof(short);
        case SSerializeProtocolManager.TYPE_INT:
            return typeof(int);
        case SSerializeProtocolManager.TYPE_LINT:
            return typeof(int?);
        case SSerializeProtocolManager.TYPE_LONG:
            return typeof(long);
        case SSerializeProtocolManager.TYPE_LLONG:
            return typeof(long?);
        case SSerializeProtocolManager.TYPE_FLOAT:
            return typeof(float);
        case SSerializeProtocolManager.TYPE_DOUBLE:
            return typeof(double);
        case SSerializeProtocolManager.TYPE_BOOLEAN:
            return typeof(bool);
        case SSerializeProtocolManager.TYPE_STRING:
            return typeof(string);
        case SSerializeProtocolManager.TYPE_CLASS: {
            string name = _buffer.GetString();
            if (_classes.ContainsKey(name)) {
                return _classes[name];
            }
            if (_autoPacketClass == null) {
                return typeof(PacketClass);
            } else {
                return _autoPacketClass;
            }
        }
        case SSerializeProtocolManager.TYPE_OBJECT:
            return typeof(object);
        default:
            break;
        }
        return null!;
    }

    /// <summary>
    /// Gives the row type for an array of arrays; TYPE_CLASS and unknown codes throw.
    /// </summary>
    private Type GetTypeArrayClass(int typeNo)
    {
        switch (typeNo) {
        case SSerializeProtocolManager.TYPE_BYTE:
            return typeof(byte[]);
        case SSerializeProtocolManager.TYPE_SHORT:
            return typeof(short[]);
        case SSerializeProtocolManager.TYPE_INT:
            return typeof(int[]);
        case SSerializeProtocolManager.TYPE_LINT:
            return typeof(int?[]);
        case SSerializeProtocolManager.TYPE_LONG:
            return typeof(long[]);
        case SSerializeProtocolManager.TYPE_LLONG:
            return typeof(long?[]);
        case SSerializeProtocolManager.TYPE_FLOAT:
            return typeof(float[]);
        case SSerializeProtocolManager.TYPE_DOUBLE:
            return typeof(double[]);
        case SSerializeProtocolManager.TYPE_BOOLEAN:
            return typeof(bool[]);
        case SSerializeProtocolManager.TYPE_STRING:
            return typeof(string[]);
        case SSerializeProtocolManager.TYPE_OBJECT:
            return typeof(object[]);
        default:
            break;
        }
        throw new SProtocolException("Unknown array type.");
    }

    /// <summary>
    /// Registered names get a fresh instance from the cached prototype; other names become a
    /// PacketClass, or an instance of the auto class through its parameterless constructor, falling
    /// back to PacketClass if that fails.
    /// </summary>
    private IProtocolBase ReadGenerateClass()
    {
        string name = _buffer.GetString();
        if (_classes.ContainsKey(name)) {
            Type type = _classes[name];
            return ((IProtocolBase)_classObjects.GetOrAdd(type, t => GetObject(t)!)).NewObject();
        }
        if (_autoPacketClass == null) {
            return new PacketClass(name);
        } else {
            try {
                PacketClass p = (PacketClass)_autoPacketClass.GetConstructor(new Type[] {})!.Invoke(new object?[] {})!;
                p.Name = name;
                return p;
            } catch(Exception) {
                return new PacketClass(name);
            }
        }
    }

    /// <summary>
    /// PacketClass is built directly. Types flagged as nested must construct, and all reflection
    /// failures become SProtocolException. Other types are cached and then every nested type is
    /// flagged and built in turn, while a MemberAccessException returns null for AddClass to skip.
    /// </summary>
    private static IProtocolBase? GetObject(Type type)
    {
        if (type == typeof(PacketClass)) {
            return new PacketClass();
        } else if (_nestClasses.ContainsKey(type) && _nestClasses[type]) {
            ConstructorInfo? info = type.GetConstructor(new Type[] {});
            if (info == null) {
                throw new SProtocolException("The class " + type.Name + " does not have default contructors.");
            }
            IProtocolBase p;
            try {
                p = (info.Invoke(new object?[]{}) as IProtocolBase)!;
                if (p == null) {
                    throw new SProtocolException("The class " + type.Name + " is not IProtocolBase class.");
                }
            } catch (Exception e) {
                if (e is MemberAccessException || e is MethodAccessException || e is TargetInvocationException) {
                    throw new SProtocolException("The class " + type.Name + " can not instantiate.");
                } else {
                    throw;
                }
            }
            _classObjects.TryAdd(type, p);
            return p;
        } else {
            ConstructorInfo? info = type.GetConstructor(new Type[] {});
            if (info == null) {
                throw new SProtocolException("The class " + type.Name + " does not have default contructors.");
            }
            try {
                IProtocolBase p = (info.Invoke(new object?[]{}) as IProtocolBase)!;
                if (p == null) {
                    throw new SProtocolException("The class " + type.Name + " is not IProtocolBase class.");
                }
                _classObjects.TryAdd(type, p);
                foreach (Type ntype in type.GetNestedTypes()) {
                    _nestClasses.TryAdd(ntype, true);
                    GetObject(ntype);
                }
                return p;
            } catch (Exception e) {
                if (e is MemberAccessException) {
                    return null;
                } else if (e is MethodAccessException || e is TargetInvocationException) {
                    throw new SProtocolException("The class " + type.Name + " can not instantiate.");
                } else {
                    throw;
                }
            }
        }
    }

    /// <summary>
    /// True only for Nullable&lt;T&gt; types such as int? and long?, which are the types whose
    /// array elements get per-element tags.
    /// </summary>
    private static bool IsNullable(Type type)
    {
        return Nullable.GetUnderlyingType(type) != null;
    }

    /// <summary>
    /// Walks the base-type chain; a type matches only if ProtocolClass appears above it.
    /// </summary>
    private static bool IsInheritProtocolClass(Type type)
    {
        if (type == typeof(ProtocolClass)) {
            return false;
        }
        while (type != null) {
            if (type == typeof(ProtocolClass)) {
                return true;
            }
            type = type.BaseType!;
        }
        return false;
    }

    /// <summary>
    /// Both tables are static, so this resets the prototype and nested-type caches for every
    /// manager instance, not just this one.
    /// </summary>
    public void Clear()
    {
        _nestClasses.Clear();
        _classObjects.Clear();
    }
}

/// <summary>
/// シリアライズを行わないフィールドにつける属性。
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
public class TransientAttribute : Attribute
{
    public TransientAttribute()
    {
    }
}
