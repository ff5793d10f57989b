/*
 * Checks that objects written by one Protocol are read back by another, with and without
 * compression and AES, and across sender versions. Reading finds the class by its name in a static
 * registry, so the constructor registers Hello and Item before each test. Names that are not
 * registered come back as PacketClass, or as the type set by SetAutoPacketClass, with their fields
 * read by name. Bad input shows up either as an SProtocolException with a fixed message or as a
 * null result.
 */
using cssys.Crypto;
using CsCPOH;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CsCPOH.Tests;

// The class registry and the serialize manager are static, so the tests run one at a time.
public class ProtocolTests
{
    /// <summary>
    /// A fixed 32-byte key shared by the writer and the reader in the encrypted cases.
    /// </summary>
    static readonly AesCrypto Key = new AesCrypto(Enumerable.Range(1, 32).Select(i => (byte)i).ToArray());

    public ProtocolTests()
    {
        Protocol.AddProtocolClass(typeof(Hello));
        Protocol.AddProtocolClass(typeof(Item));
    }

    /// <summary>
    /// The skip and hidden parameters let the same builder make the expected result, in which Skip
    /// and _hidden come back as 0. Meta's "_k" key is kept even though the _hidden field is not.
    /// </summary>
    static Hello Sample(int skip = 9, int hidden = 7) => new Hello {
        By = 200, S = -2, I = 123456, NI = 5, NL = null, F = 1.5f, D = -2.25, Text = "日本語 text", Flag = true,
        Bytes = new byte[] { 1, 2, 3 }, Values = new[] { 0.5, 1e300 }, Strs = new[] { "a", "" },
        Grid = new[] { new[] { 1, 2 }, new[] { 3 } }, Rows = new[] { new byte[] { 9 }, new byte[] { 8, 7 } },
        NInts = new int?[] { 1, null }, NLongs = new long?[] { null, 2 }, NGrid = new[] { new int?[] { null }, new int?[] { 3, null } },
        Objs = new object[] { 1, "x", null, 2.5 },
        Meta = new Dictionary<string, object> { ["n"] = 1, ["_k"] = "kept", ["nil"] = null, ["it"] = new Item { L = 3 } },
        Child = new Item { L = long.MinValue, B = true }, Items = new[] { new Item { L = 1 }, new Item { L = 2, B = true } },
        Skip = skip, _hidden = hidden,
    };

    /// <summary>
    /// A PacketClass tree under names that no class is registered for.
    /// </summary>
    static PacketClass Remote()
    {
        PacketClass child = new PacketClass("RemoteChild");
        child.SetObject("Id", 2);
        PacketClass p = new PacketClass("Remote");
        p.SetObject("Id", 1);
        p.SetObject("Text", "hi");
        p.SetObject("Child", child);
        return p;
    }

    [Theory]
    [InlineData(false, false, (short)3)]
    [InlineData(true, false, (short)3)]
    [InlineData(false, true, (short)3)]
    [InlineData(false, false, (short)2)] // an older peer is read too
    public void ObjectRoundTrips(bool noCompress, bool encrypted, short senderVersion)
    {
        Protocol sender = new Protocol { ProtocolVersion = senderVersion };
        AesCrypto aes = encrypted ? Key : null;
        byte[] bytes = noCompress ? sender.ProtocolToBytesNoCompress(Sample(), aes) : sender.ProtocolToBytes(Sample(), aes);

        Protocol receiver = new Protocol();
        IProtocolBase back = noCompress ? receiver.BytesToProtocolNoCompress(bytes, aes) : receiver.BytesToProtocol(bytes, aes);

        // getCryptoMode reads the mode from the bytes: 1 for encrypted data, 0 for plain.
        Assert.Equal(encrypted ? 1 : 0, receiver.getCryptoMode(bytes));
        Assert.Equivalent(Sample(skip: 0, hidden: 0), back, strict: true);
        // GetHashString gives each Meta value as text, keeps null as null, and gives a nested
        // object as its type's full name.
        Assert.Equal(new Dictionary<string, string> { ["n"] = "1", ["_k"] = "kept", ["nil"] = null, ["it"] = typeof(Item).FullName }, back.GetHashString("Meta"));
    }

    [Fact]
    public void InheritedFieldIsWrittenOnce()
    {
        Protocol.AddProtocolClass(typeof(Derived));
        Protocol protocol = new Protocol();
        byte[] bytes = protocol.ProtocolToBytesNoCompress(new Derived { BaseId = 5, Text = "t" });

        byte[] name = System.Text.Encoding.UTF8.GetBytes("BaseId");
        // Equal first and last positions mean the UTF-8 name appears once; the round trip below
        // shows it appears at all, which rules out two -1 results.
        Assert.Equal(bytes.AsSpan().IndexOf(name), bytes.AsSpan().LastIndexOf(name));
        Assert.Equivalent(new Derived { BaseId = 5, Text = "t" }, protocol.BytesToProtocolNoCompress(bytes), strict: true);
    }

    [Fact]
    public void FieldNameThatMatchesNoField()
    {
        // A version-2 Item that carries a field, Gone, which Item does not have.
        PacketClass older = new PacketClass("Item");
        older.SetObject("L", 5L);
        older.SetObject("Gone", 1);
        Protocol sender = new Protocol { ProtocolVersion = 2 };
        byte[] bytes = sender.ProtocolToBytes(older);

        Assert.Equal(5, Assert.IsType<Item>(new Protocol().BytesToProtocol(bytes)).L); // an older peer's field is skipped
        Assert.Null(sender.BytesToProtocol(bytes)); // the same version fails the read
        // On a registered class an unknown name throws when set and gives null when read.
        Assert.Throws<SProtocolException>(() => new Item().SetObject("Gone", 1));
        Assert.Null(new Item().GetHashString("Gone"));
    }

    [Theory]
    [InlineData(3, true, false, false, "AESが設定されていません。")]
    [InlineData(3, false, true, false, "暗号化されていないプロトコルデータです。")]
    [InlineData(3, false, false, true, "プロトコルデータが不正です。")]
    [InlineData(4, false, false, false, "このプロトコルバージョンをサポートしていません。")]
    public void BadPacketThrows(short senderVersion, bool encrypted, bool readWithAes, bool tamper, string message)
    {
        byte[] bytes = new Protocol { ProtocolVersion = senderVersion }.ProtocolToBytes(Sample(), encrypted ? Key : null);
        if (tamper) {
            // Flipping one bit of the last byte must be caught as invalid data.
            bytes[^1] ^= 1;
        }

        var ex = Assert.Throws<SProtocolException>(() => new Protocol().BytesToProtocol(bytes, readWithAes ? Key : null));
        Assert.Equal(message, ex.Message);
    }

    [Fact]
    public void WrongKeyGivesNull()
    {
        byte[] bytes = new Protocol().ProtocolToBytes(Sample(), Key);

        // A key other than the writer's gives null rather than an exception.
        Assert.Null(new Protocol().BytesToProtocol(bytes, new AesCrypto(new byte[32])));
    }

    [Fact]
    public void UnregisteredClassComesBackAsPacketClass()
    {
        Protocol protocol = new Protocol();

        IProtocolBase back = protocol.BytesToProtocol(protocol.ProtocolToBytes(Remote()));

        Assert.IsType<PacketClass>(back);
        Assert.Equal("Remote", back.Name);
        Assert.Equal(1, back.GetInt("Id"));
        Assert.Equal("hi", back.GetString("Text"));
        Assert.Equal(2, back.GetClassObject("Child").GetInt("Id"));
    }

    [Fact]
    public void AutoPacketClassReplacesPacketClass()
    {
        Protocol protocol = new Protocol();
        // This is a static setting, so the finally resets it and later tests get plain PacketClass
        // again.
        Protocol.SetAutoPacketClass(typeof(MyPacket));
        try {
            IProtocolBase back = protocol.BytesToProtocol(protocol.ProtocolToBytes(Remote()));

            Assert.IsType<MyPacket>(back);
            Assert.Equal("Remote", back.Name);
            Assert.Equal(1, back.GetInt("Id"));
        } finally {
            Protocol.SetAutoPacketClass(null);
        }
    }

    [Fact]
    public void AddAllProtocolClassesRegistersTheAssembly()
    {
        Protocol protocol = new Protocol();
        byte[] bytes = protocol.ProtocolToBytes(new Late { N = 4 });
        // Late is not registered yet, so the same bytes first come back as PacketClass.
        Assert.IsType<PacketClass>(protocol.BytesToProtocol(bytes));

        // After this call the same bytes read back as Late, with its field.
        Protocol.AddAllProtocolClasses(typeof(Late));

        Late back = Assert.IsType<Late>(protocol.BytesToProtocol(bytes));
        Assert.Equal(4, back.N);
    }
}
