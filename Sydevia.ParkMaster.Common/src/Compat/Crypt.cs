/*
 * Encrypts and decrypts with Rijndael under a 16-byte key that OpenNETCF's PasswordDeriveBytes
 * derives from the password with no salt, and a fixed IV. The string overloads wrap the byte ones:
 * UTF-8 then Base64 going out, Base64 then text reading back. Both directions derive the key the
 * same way, so the same password must be used for both.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Sydevia.ParkMaster.Common.Compat
{
	public sealed class Crypt
	{
		private Crypt()
		{
		}

		public static byte[] Encrypt(byte[] data, string password)
		{
			SymmetricAlgorithm symmetricAlgorithm = Rijndael.Create();
			byte[] key = new OpenNETCF.Security.Cryptography.PasswordDeriveBytes(password, null).GetBytes(16);
			ICryptoTransform transform = symmetricAlgorithm.CreateEncryptor(key, new byte[16]);
			MemoryStream memoryStream = new MemoryStream();
			CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
			cryptoStream.Write(data, 0, data.Length);
			// Writes the padded final block; without it, ToArray would miss the tail of the
			// ciphertext.
			cryptoStream.FlushFinalBlock();
			return memoryStream.ToArray();
		}

		public static string Encrypt(string data, string password)
		{
			return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(data), password));
		}

		public static byte[] Decrypt(byte[] data, string password)
		{
			CryptoStream cryptoStream = InternalDecrypt(data, password);
			BinaryReader binaryReader = new BinaryReader(cryptoStream);
			// Padding makes the ciphertext at least as long as the plaintext, so data.Length is an
			// upper bound; ReadBytes stops at the end of the stream and returns exactly the
			// plaintext.
			return binaryReader.ReadBytes(data.Length);
		}

		public static string Decrypt(string data, string password)
		{
			CryptoStream cryptoStream = InternalDecrypt(Convert.FromBase64String(data), password);
			StreamReader streamReader = new StreamReader(cryptoStream);
			return streamReader.ReadToEnd();
		}

		private static CryptoStream InternalDecrypt(byte[] data, string password)
		{
			SymmetricAlgorithm symmetricAlgorithm = Rijndael.Create();
			byte[] key = new OpenNETCF.Security.Cryptography.PasswordDeriveBytes(password, null).GetBytes(16);
			ICryptoTransform transform = symmetricAlgorithm.CreateDecryptor(key, new byte[16]);
			MemoryStream stream = new MemoryStream(data);
			// Returns an unread stream; decryption and padding errors only happen when the caller
			// reads it.
			return new CryptoStream(stream, transform, CryptoStreamMode.Read);
		}
	}
}
