/*
 * Encrypts and decrypts strings with TripleDES and returns Base64 text. The key and IV are cut
 * from a SHA-384 hash of a phrase, by default the current Windows user name, so only the same
 * phrase can decrypt. Each call builds a fresh encryptor or decryptor from the shared provider and
 * runs the bytes through Transform.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;

namespace Rss.Helper
{
	public class SimpleCrypt
	{
		/// <summary>
		/// Shared by all instances and used only to create transforms from each instance's key and
		/// IV.
		/// </summary>
		private static TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
		// strings are converted using the unicode (UTF-16) encoding
		private static Encoding stringEncoding = Encoding.Unicode;
		private byte[] _key;
		private byte[] _vector;
    
		/// <summary>
		/// constructor that uses the current windows user name as secret phrase
		/// </summary>
		public SimpleCrypt()
		{
			GenerateKey(WindowsIdentity.GetCurrent().Name);
		}

		/// <summary>
		/// constructor that allows you to provide your own secret phrase
		/// </summary>
		/// <param name="secretPhrase"></param>
		public SimpleCrypt(string secretPhrase)
		{
			GenerateKey(secretPhrase);
		}
    
		/// <summary>
		/// The 48-byte hash supplies the 24-byte key from bytes 0..23 and the 8-byte IV from bytes
		/// 32..39; bytes 24..31 and 40..47 are not used. The same phrase always gives the same key
		/// and IV.
		/// </summary>
		private void GenerateKey(string secretPhrase)
		{
			// in order to get a 192 bit encryption key, you have to step the secret phrase string
			// through the SHA384, the result will serve as the secret encryption and decryption key
			_key = new byte[192 / 8];
        
			// the initialization vector is 64 bits long
			_vector = new byte[192 / 8 / 3];
        
			// get some bytes out of the string
			byte[] secretPhraseBytes = stringEncoding.GetBytes(secretPhrase);
        
			// run them through the SHA384
			SHA384Managed sha = new SHA384Managed();
			sha.ComputeHash(secretPhraseBytes);

			// extract the first 192 bits of the hash to the key
			byte[] hash = sha.Hash;
			for(int i = 0; i < 192 / 8; i++)
			{
				_key[i] = hash[i];
			}

			// and the initialization vector to the second part
			for(int j = 256/ 8; j < (256 / 8) + _vector.Length ; j++)
			{
				_vector[j - 256/ 8] = hash[j];
			}
		}
        
		/// <summary>
		/// To encrypt a string, just call this method passing the string as first argument.
		/// The result is a Base64 encoded string.
		/// </summary>
		/// <param name="plainText">the plain text string to be encrypted</param>
		/// <returns></returns>
		public string Encrypt(string plainText)
		{
			if (plainText == null)
			{
				return null;
			}

			// encrypt the incoming text
			byte[] encryptedText =
				Transform(
				stringEncoding.GetBytes(plainText),
				des.CreateEncryptor(_key, _vector));
			// With the provider's default CBC mode and PKCS7 padding, "abc" is 6 UTF-16 bytes,
			// padded to one 8-byte block and encoded as 12 Base64 characters.
			return Convert.ToBase64String(encryptedText);
		}

		/// <summary>
		/// To decrypt a string, just call this method passing the string as first argument.
		/// The result is the plain string.
		/// </summary>
		/// <param name="cypherText">the encrypted string that is to be decrypted</param>
		public string Decrypt(string cypherText)
		{
			if (cypherText == null)
			{
				return null;
			}
			// decrypt the incoming text
			byte[] encryptedText = Convert.FromBase64String(cypherText);
			// FromBase64String above throws on text that is not Base64, and a wrong key or corrupt
			// data can fail the padding check with a CryptographicException.
			return stringEncoding.GetString(
				Transform(
				encryptedText,
				des.CreateDecryptor(_key, _vector))
				);
		}
        
		/// <summary>
		/// This method performes the encryption or decryption operation on input using cryptoTransform
		/// </summary>
		/// <param name="input">the input string to be encrypted or decrypted</param>
		/// <param name="cryptoTransform">the crypto transform to be used</param>
		/// <returns>the encrypted outcome</returns>
		private static byte[] Transform(byte[] input, ICryptoTransform cryptoTransform)
		{
			if (input == null)
			{
				return null;
			}

			// create the necessary streams
			MemoryStream memStream = new MemoryStream();
			CryptoStream crypStream = new CryptoStream(memStream, cryptoTransform, CryptoStreamMode.Write);

			// transform the bytes as requested
			crypStream.Write(input, 0, input.Length);
			// FlushFinalBlock pads and writes the last block; without it the output would lack its
			// final block.
			crypStream.FlushFinalBlock();

			// hand back the transformed buffer
			return memStream.ToArray();
		}
	}
}
