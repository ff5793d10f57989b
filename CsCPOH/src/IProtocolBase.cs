/*
 * Defines the contract between protocol objects and the serializer. Each object has a name that
 * the reader uses to find its concrete type, can produce a fresh instance of its own type, pushes
 * its fields into the active serializer from WriteObject, and accepts decoded values back through
 * SetField and SetObject. The getters read a stored value by field name as a scalar, an array, an
 * array of arrays or a dictionary.
 */
namespace CsCPOH;

/// <summary>
/// プロトコルパケット共通処理
/// </summary>
public interface IProtocolBase
{
    /// <summary>
    /// クラス名のGetter。
    /// </summary>
    public string Name { get; }
    
    /// <summary>
    /// このインスタンスと型が同じ新しいインスタンスを作成し返す
    /// </summary>
    /// <returns>新しいインスタンス</returns>
    public IProtocolBase NewObject();
    
    /// <summary>
    /// Serialize時にシリアライズマネージャに登録する物
    /// </summary>
    public void WriteObject();
    
    /// <summary>
    /// Deserialize時にフィールドへの登録を行う
    /// </summary>
    /// <param name="parentType">親のインスタンスの型</param>
    /// <param name="obj">登録したい値</param>
    /// <param name="name">フィールドの名前</param>
    public void SetField(Type parentType, object obj, string name);
    
    /// <summary>
    /// Deserialize時にフィールドへの登録を行う
    /// </summary>
    /// <param name="name">フィールドの名前</param>
    /// <param name="v">登録したい値</param>
    public void SetObject(string name, object v);

    #region プロパティゲッター
    //-----------------------------------------------------
    /// <summary>
    /// フィールドにセットされている値を返す。
    /// </summary>
    /// <param name="name">フィールドの名前</param>
    /// <returns>値</returns>
    public byte[]   GetBytes(string         name);
    public short[]  GetShorts(string        name);
    public int[]    GetInts(string          name);
    public long[]   GetLongs(string         name);
    public float[]  GetFloats(string        name);
    public double[] GetDoubles(string       name);
    public string[] GetStrings(string       name);
    public bool[]   GetBooleans(string      name);
    /// <summary>
    /// Nested protocol objects are returned as PacketClass, matching the serializer's fallback type
    /// for class names it does not know.
    /// </summary>
    public PacketClass[] GetClassObjects(string name);
    public object[] GetObjects(string       name);

    /// <summary>
    /// The jagged-array getters correspond to the serializer's array-of-arrays encoding, which
    /// writes a length for each row, so rows may differ in length.
    /// </summary>
    public byte[][]   GetBytesArray(string         name);
    public short[][]  GetShortsArray(string        name);
    public int[][]    GetIntsArray(string          name);
    public long[][]   GetLongsArray(string         name);
    public float[][]  GetFloatsArray(string        name);
    public double[][] GetDoublesArray(string       name);
    public string[][] GetStringsArray(string       name);
    public bool[][]   GetBooleansArray(string      name);
    public object[][] GetObjectsArray(string       name);

    /// <summary>
    /// Dictionary values come from the serializer's hash encoding, where each entry carries its own
    /// type tag under its key.
    /// </summary>
    public Dictionary<string, object> GetHash(string name);
    public Dictionary<string, string> GetHashString(string name);

    /// <summary>
    /// The scalar getters return nullable types, so a null result is possible for any of them.
    /// </summary>
    public byte?  GetByte(string            name);
    public short? GetShort(string           name);
    public int?   GetInt(string             name);
    public long?  GetLong(string            name);
    public float? GetFloat(string           name);
    public double?GetDouble(string          name);
    public string?GetString(string          name);
    public bool?  GetBoolean(string         name);
    public PacketClass? GetClassObject(string name);
    public object?GetObject(string          name);
    //-----------------------------------------------------
    #endregion

}
