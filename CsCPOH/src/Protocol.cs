/*
 * Frames a serialized IProtocolBase as bytes, optionally AES-encrypted, and reads such frames
 * back. The output starts with a 16-bit header whose low 13 bits hold the version and bits 13–14 a
 * crypto flag. Next comes a 32-bit XXHash of the plain serialized payload, then the payload,
 * encrypted after hashing. Decoding checks the crypto flag against whether a key was passed, then
 * the hash after decryption, then rejects versions newer than this instance's. It then
 * deserializes through the same single manager via an open, read and close sequence.
 */
using System;
using cssys;
using cssys.Crypto;
using System.Reflection;

namespace CsCPOH
{
	public class Protocol
	{
		/// <summary>
		/// 0x1FFF keeps 13 bits, so versions run from 0 to 8191. The setter masks with it, so
		/// setting 0x2005 stores 5.
		/// </summary>
		public const int VERSION_BIT_MASK = 0x1FFF;

		/// <summary>
		/// Two bits above the version, bits 13 and 14. Encoding only ever writes 0 or 1 there.
		/// </summary>
		public const int CRYPTO_MODE_BIT_MASK = 0x03;
		public const int CRYPTO_MODE_BIT_SHIFT = 13;

		/// <summary>
		/// One manager per Protocol, reused for every call. Each conversion opens it and closes it
		/// again.
		/// </summary>
		private SSerializeProtocolManager _serializeManager = new SSerializeProtocolManager();

		/// <summary>
		/// Sent in every header. On decode it is also the highest version accepted.
		/// </summary>
		private short _version = 3;
		public short ProtocolVersion{
			get {
				return _version;
			}
			set {
				_version = (short)(value & VERSION_BIT_MASK);
			}
		}

		public Protocol()
		{
		}

		public static void AddAllProtocolClasses(Object obj){
			SSerializeProtocolManager.AddAllProtocolClasses(obj);
		}

		public static void AddAllProtocolClasses(Assembly assembly){
			SSerializeProtocolManager.AddAllProtocolClasses(assembly);
		}

		public static void AddProtocolClass(Type type){
			SSerializeProtocolManager.AddClass(type);
		}

		public static void SetAutoPacketClass(Type type){
			SSerializeProtocolManager.SetAutoPacketClass(type);
		}

		public byte[] ProtocolToBytes(IProtocolBase protocol){
			return ProtocolToBytesImpl(protocol, null, false);
		}

		public byte[] ProtocolToBytesNoCompress(IProtocolBase protocol){
			return ProtocolToBytesImpl(protocol, null, true);
		}

		public byte[] ProtocolToBytes(IProtocolBase protocol, AesCrypto aes){
			return ProtocolToBytesImpl(protocol, aes, false);
		}
		public byte[] ProtocolToBytesNoCompress(IProtocolBase protocol, AesCrypto aes){
			return ProtocolToBytesImpl(protocol, aes, true);
		}

		private byte[] ProtocolToBytesImpl(IProtocolBase protocol, AesCrypto aes, bool noCompress){
			ByteBuffer bytes = new ByteBuffer(0);

			// Example: version 3 with a key gives 3 | (1 << 13) = 0x2003. Without a key the header
			// is just 3.
			short mixedVersion = _version;
			// set Crypto Mode
			mixedVersion |= (short)(((aes!=null)?1:0) << CRYPTO_MODE_BIT_SHIFT);
			bytes.PutShort(mixedVersion);
			
			if(noCompress){
				_serializeManager.SerializeOpenNoCompress();
			}else{
				_serializeManager.SerializeOpen();
			}

			_serializeManager.WriteObject(protocol);
			byte[] data = _serializeManager.Close();

			// XXHash
			bytes.PutInt(XXHash.GetXXHash(data, 0, -1));
			// Encryption comes after hashing, so the hash covers the plaintext and the decoder can
			// only check it after decrypting.
			if(aes!=null){
				data = Crypto.Encrypt(aes, data, 0, -1);
			}
			// enroll length and data
			bytes.PutByteArray(data);

			return bytes.ToArray();
		}

		/*
		 * バイト配列からオブジェクトに変換
		 */
		public IProtocolBase BytesToProtocol(byte[] data){
			return BytesToProtocol(data, null, false);
		}
		public IProtocolBase BytesToProtocolNoCompress(byte[] data){
			return BytesToProtocol(data, null, true);
		}

		/*
		 * バイト配列からオブジェクトに変換 (暗号付き)
		 */
		public IProtocolBase BytesToProtocol(byte[] data, AesCrypto aes){
			return BytesToProtocol(data, aes, false);
		}
		public IProtocolBase BytesToProtocolNoCompress(byte[] data, AesCrypto aes){
			return BytesToProtocol(data, aes, true);
		}

		/*
		 * バイト配列からオブジェクトに変換
		 */
		public IProtocolBase BytesToProtocol(byte[] data, AesCrypto aes, bool noCompress){
			ByteBuffer bytes = new ByteBuffer(data, 0);

			// Masking with 0xFFFF undoes sign extension of the short. 0x2003 becomes 8195, which
			// splits into version 3 and crypto mode 1.
			int mixedVersion = bytes.GetShort() & 0xFFFF;
			int protocolVersion = mixedVersion & VERSION_BIT_MASK;
			int cryptoMode = (mixedVersion >> CRYPTO_MODE_BIT_SHIFT) & CRYPTO_MODE_BIT_MASK;
			// check XXHash
			int hashValue = bytes.GetInt();
			// Everything after the 2-byte header and 4-byte hash is taken as the payload.
			byte[] rdata = bytes.GetByteArray(data.Length - bytes.Current);
			//
			// Decrypt
			//
			if(cryptoMode!=0){
				if(aes==null){
					throw new SProtocolException("AESが設定されていません。");
				}
				rdata = Crypto.Decrypt(aes, rdata, 0, -1);
				if(rdata==null){
					return null;
				}
			}else if(aes!=null){
				throw new SProtocolException("暗号化されていないプロトコルデータです。");
			}
			if(hashValue!=XXHash.GetXXHash(rdata, 0, -1)){
				throw new SProtocolException("プロトコルデータが不正です。");
			}

			// Older versions are accepted, and the manager is told whether the version matches
			// exactly so it can read the older layout.
			if(protocolVersion>_version){
				throw new SProtocolException("このプロトコルバージョンをサポートしていません。");
			}
			if(noCompress){
				_serializeManager.DeserializeOpenNoCompress(rdata, protocolVersion==_version);
			}else{
				_serializeManager.DeserializeOpen(rdata, protocolVersion==_version);
			}
			IProtocolBase protocol = null;
			// A read failure of this type is swallowed, so the caller gets null while Close still
			// runs.
			try{
				protocol = _serializeManager.ReadObject();
			}catch(SProtocolException){
				// failed to read. give up
			}
			_serializeManager.Close();

			return protocol;
		}

		/// <summary>
		/// Reads the crypto bits straight from the second byte, without decoding anything. Shifting
		/// by 5 takes bits 5–6 of that byte, which are bits 13–14 of the header when that byte
		/// holds its high half.
		/// </summary>
		public int getCryptoMode(byte[] data){
			return ((data[1] & 0xFF) >> 5) & CRYPTO_MODE_BIT_MASK;
		}
	}
}
