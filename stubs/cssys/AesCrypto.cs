// Stands in for cssys.Crypto.AesCrypto from the author's cssys library (not in the repository).
// Holds the AES key (16, 24 or 32 bytes) that cssys.Crypto.Crypto uses.
namespace cssys.Crypto;

public class AesCrypto
{
    public byte[] Key { get; }

    public AesCrypto(byte[] key)
    {
        Key = key;
    }
}
