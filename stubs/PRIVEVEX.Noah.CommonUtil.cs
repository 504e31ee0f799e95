// Stand-in for the maker's PRIVEVEX.Noah.CommonUtil: the texts, the client password hash and the program paths.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PRIVEVEX.Noah.CommonUtil
{
	// "Set:key" is looked up in Set.txt beside the program, a "key=text" line each; a missing key shows itself.
	public static class Text
	{
		static readonly Dictionary<string, Dictionary<string, string>> sets = new Dictionary<string, Dictionary<string, string>>();

		public static string Get(string name)
		{
			string[] parts = name.Split(new[] { ':' }, 2);
			Dictionary<string, string> texts;
			lock (sets)
			{
				if (!sets.TryGetValue(parts[0], out texts))
				{
					string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, parts[0] + ".txt");
					texts = !File.Exists(file) ? new Dictionary<string, string>() : File.ReadAllLines(file)
						.Where(line => line.Contains("="))
						.ToDictionary(line => line.Substring(0, line.IndexOf('=')), line => line.Substring(line.IndexOf('=') + 1));
					sets[parts[0]] = texts;
				}
			}
			string text;
			return parts.Length == 2 && texts.TryGetValue(parts[1], out text) ? text : name;
		}
	}

	public static class PasswordHash
	{
		public static string CreateClientHash(string password)
		{
			using (SHA256 sha = SHA256.Create())
			{
				return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password)));
			}
		}
	}

	public static class Util
	{
		public static string GetNoahLicenseUpgradePath()
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NoahLicenseUpgrade.exe");
		}
	}
}
