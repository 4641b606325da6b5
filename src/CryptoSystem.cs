using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// AES helpers whose keys come from strings set on the singleton instance.
/// </summary>
public class CryptoSystem : Singleton<CryptoSystem>
{
	// Local key, format: 32 characters
	public string		m_keyLocal;

	// Request key, format: 16 characters.
	public string		m_keyRequest;

	// Local key, format: 32 characters
	public static	string KeyLocal { get { return Instance.m_keyLocal; }}
	
	// Request key, format: 16 characters.
	public static 	string KeyRequest { get { return Instance.m_keyRequest; }}

	// Creating an Aes obj. w/ ecb mode.
	private static Aes		CreateAes()
	{
		Aes aes = new AesCryptoServiceProvider();
		// The key string is turned into bytes as UTF-8, so 32 one-byte characters give 32 bytes,
		// the 256 bits set here. Other byte lengths make the Key setter throw.
		aes.KeySize = 256;
		// ECB uses no IV, so the same text and key always give the same ciphertext.
		aes.Mode = CipherMode.ECB;
		aes.Key = Encoding.UTF8.GetBytes(KeyLocal);

		return aes;
	}

	private static Aes		CreateAesWithKey(string p_key)
	{
		Aes aes = new AesCryptoServiceProvider();
		aes.KeySize = 256;
		aes.Mode = CipherMode.ECB;
		aes.Key = Encoding.UTF8.GetBytes(p_key);
		
		return aes;
	}


	// Encryption a given string
	// - param[in] p_text -> String to encrypt
	// - return -> base64 string encrypted
	public static string	Encryption(string p_text)
	{
		// Text is encoded as UTF-16, so Decryption must decode with the same encoding. Example:
		// "ab" is 4 bytes, padded to one 16-byte block.
		byte[] input = Encoding.Unicode.GetBytes (p_text);
		
		return Convert.ToBase64String (EncryptionBytes(input));
	}
	
	// Encryption of given bytes
	// - param[in] p_input -> Bytes to encrypt
	// - return -> encrypted bytes
	public static byte[]	EncryptionBytes(byte[] p_input)
	{		
		// A new Aes object is made on every call, so there is no shared state between calls.
		Aes aes = CreateAes();		
		ICryptoTransform encrypter = aes.CreateEncryptor();
		
		return encrypter.TransformFinalBlock(p_input, 0, p_input.Length);
	}
	
	// Encryption a given string with given key
	// - param[in] p_text -> String to encrypt
	// - param[in] p_key -> Key of encryption, 32 chars
	// - return -> base64 string encrypted
	public static string	EncryptionWithKey(string p_text, string p_key)
	{
		byte[] input = Encoding.Unicode.GetBytes (p_text);
		// p_key follows the same UTF-8 length rule as the local key.
		Aes aes = CreateAesWithKey(p_key);
		
		ICryptoTransform encrypter = aes.CreateEncryptor();
		
		return Convert.ToBase64String(encrypter.TransformFinalBlock(input, 0, input.Length)) ;
	}
	
	// Decrypting a given string
	// - param[in] cypherText -> Encrypted string by the AES ecb mode method.
	// - return -> the decrypted string
	public static string	Decryption(string cypherText)
	{
		// Input must be base64 text produced by Encryption with the same local key.
		byte[] input = Convert.FromBase64String (cypherText);
		
		return Encoding.Unicode.GetString(DecryptionBytes(input));
	}
	
	// Decrypting given bytes
	// - param[in] p_input -> Bytes encrypted by the AES ecb mode method.
	// - return -> the decrypted bytes
	public static byte[]	DecryptionBytes(byte[] p_input)
	{		
		Aes aes = CreateAes();
		ICryptoTransform decrypter = aes.CreateDecryptor();
		
		return decrypter.TransformFinalBlock(p_input, 0, p_input.Length);
	}
}
