// Stand-in for Noah's licence upgrade program, which is the maker's and not to be had here.
// It says what it was asked and refuses to register any licence.
using System;

namespace NoahLicenseUpgrade
{
	static class Program
	{
		static int Main(string[] args)
		{
			Console.WriteLine("NoahLicenseUpgrade stand-in asked: " + string.Join(" ", args));
			Console.WriteLine("No licence can be registered here.");
			return 1;
		}
	}
}
