// Stand-in for the maker's Privevex.Noah.InternalComponents: setup keys and the reversible string encrypter.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Privevex.Noah.InternalComponents
{
	public enum ManufacturerDataType
	{
		ManufacturerSetupKeyForUserManagerOldPassword,
	}

	public enum ComponentName
	{
		UserManagerName,
	}

	public static class Util
	{
		public static string MakeManufacturerSetupKey(ManufacturerDataType dataType, ComponentName component, string name)
		{
			return dataType + "." + component + "." + name;
		}
	}

	// AES with a key that is fixed in the program: it keeps text out of plain sight, and gives it back.
	public static class SimpleStringEncrypter
	{
		static ICryptoTransform Transform(bool encrypt)
		{
			using (Aes aes = Aes.Create())
			using (SHA256 sha = SHA256.Create())
			{
				aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes("Noah.SimpleStringEncrypter"));
				aes.IV = new byte[16];
				return encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor();
			}
		}

		public static string Encrypt(string text)
		{
			byte[] plain = Encoding.UTF8.GetBytes(text ?? "");
			return Convert.ToBase64String(Transform(true).TransformFinalBlock(plain, 0, plain.Length));
		}

		public static string Decrypt(string text)
		{
			byte[] cipher = Convert.FromBase64String(text);
			return Encoding.UTF8.GetString(Transform(false).TransformFinalBlock(cipher, 0, cipher.Length));
		}
	}
}
