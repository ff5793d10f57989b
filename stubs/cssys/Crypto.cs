// Stands in for cssys.Crypto.Crypto from the author's cssys library (not in the repository).
// Hands on to the BCL's AES-GCM. The encrypted array is nonce (12 bytes) | tag (16 bytes) | ciphertext.
using System.Security.Cryptography;

namespace cssys.Crypto;

public static class Crypto
{
    private const int NONCE_SIZE = 12;
    private const int TAG_SIZE   = 16;

    /// <summary>
    /// Encrypts data[offset..offset+length); a length of -1 runs to the end of the array.
    /// </summary>
    public static byte[] Encrypt(AesCrypto aes, byte[] data, int offset, int length)
    {
        if (length == -1) {
            length = data.Length - offset;
        }
        byte[] ret = new byte[NONCE_SIZE + TAG_SIZE + length];
        Span<byte> nonce = ret.AsSpan(0, NONCE_SIZE);
        RandomNumberGenerator.Fill(nonce);
        using (AesGcm gcm = new AesGcm(aes.Key, TAG_SIZE)) {
            gcm.Encrypt(nonce, data.AsSpan(offset, length), ret.AsSpan(NONCE_SIZE + TAG_SIZE), ret.AsSpan(NONCE_SIZE, TAG_SIZE));
        }
        return ret;
    }

    /// <summary>
    /// Decrypts what Encrypt made; returns null when the key is wrong, the data was changed or
    /// anything else fails.
    /// </summary>
    public static byte[] Decrypt(AesCrypto aes, byte[] data, int offset, int length)
    {
        try {
            if (length == -1) {
                length = data.Length - offset;
            }
            ReadOnlySpan<byte> src = data.AsSpan(offset, length);
            byte[] ret = new byte[length - NONCE_SIZE - TAG_SIZE];
            using (AesGcm gcm = new AesGcm(aes.Key, TAG_SIZE)) {
                gcm.Decrypt(src.Slice(0, NONCE_SIZE), src.Slice(NONCE_SIZE + TAG_SIZE), src.Slice(NONCE_SIZE, TAG_SIZE), ret);
            }
            return ret;
        } catch (Exception) {
            return null;
        }
    }
}
