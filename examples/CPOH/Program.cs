// Declares a protocol class, turns an object into bytes and back, and prints it.
using CsCPOH;

Protocol.AddProtocolClass(typeof(Greeting));

Protocol protocol = new Protocol();
byte[] bytes = protocol.ProtocolToBytes(new Greeting { Id = 7, Text = "hello", Tags = new[] { "a", "b" } });
Console.WriteLine($"{bytes.Length} bytes: {Convert.ToHexString(bytes)}");

Greeting back = (Greeting)protocol.BytesToProtocol(bytes);
Console.WriteLine($"{back.Name}: Id={back.Id} Text={back.Text} Tags={string.Join(",", back.Tags)}");

public class Greeting : ProtocolClass
{
    public override string Name => "Greeting";
    public override IProtocolBase NewObject() => new Greeting();
    public int Id;
    public string Text;
    public string[] Tags;
}
