/*
 * Types for the protocol tests: each gives the Name it is registered under and a NewObject that
 * returns a fresh instance of itself. Hello holds a field of most supported kinds, from nullables
 * and jagged arrays to a dictionary and nested Item objects. ObjectRoundTrips expects its
 * [Transient] Skip and underscore-named _hidden to come back as 0.
 */
using CsCPOH;

namespace CsCPOH.Tests;

public class Item : ProtocolClass
{
    public override string Name => "Item";
    public override IProtocolBase NewObject() => new Item();
    public long L;
    public bool B;
}

public class Hello : ProtocolClass
{
    public override string Name => "Hello";
    public override IProtocolBase NewObject() => new Hello();
    public byte By;
    public short S;
    public int I;
    public int? NI;
    public long? NL;
    public float F;
    public double D;
    public string Text;
    public string Nothing;
    public bool Flag;
    public byte[] Bytes;
    public double[] Values;
    public string[] Strs;
    public int[][] Grid;
    public byte[][] Rows;
    public int?[] NInts;
    public long?[] NLongs;
    public int?[][] NGrid;
    public object[] Objs;
    public Dictionary<string, object> Meta;
    public Item Child;
    public Item[] Items;
    [Transient] public int Skip;
    public int _hidden;
}

/// <summary>
/// Gives no Name of its own; Derived inherits BaseId, which InheritedFieldIsWrittenOnce expects to
/// be written once.
/// </summary>
public abstract class Header : ProtocolClass
{
    public int BaseId;
}

public class Derived : Header
{
    public override string Name => "Derived";
    public override IProtocolBase NewObject() => new Derived();
    public string Text;
}

/// <summary>Registered only by AddAllProtocolClasses.</summary>
public class Late : ProtocolClass
{
    public override string Name => "Late";
    public override IProtocolBase NewObject() => new Late();
    public int N;
}

public class MyPacket : PacketClass
{
}
