using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using Telsalin;
using TelsalinNet;


internal partial class Module1
{
	internal static FileInfo[] GetInstalledConfigFiles(int is64bit)
	{
		throw new NotImplementedException("forms");
	}

	internal static void AddSupportToConfigFile(string file, int n)
	{
		throw new NotImplementedException("forms");
	}
}
