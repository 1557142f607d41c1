using System;
using System.Collections;
using System.IO;
using System.Xml;

internal partial class Module1
{
	/// <summary>
	/// The machine.config files of the .NET Framework versions installed for that bitness: under
	/// the InstallRoot that the registry gives (in its 64-bit or 32-bit view), each version's
	/// CONFIG folder.
	/// </summary>
	internal unsafe static FileInfo[] GetInstalledConfigFiles(int is64bit)
	{
		const uint KEY_READ = 0x20019, KEY_WOW64_64KEY = 0x100, KEY_WOW64_32KEY = 0x200;
		HKEY__* key;
		byte* root = stackalloc byte[1024];
		uint size = 1024, type;
		byte* path = StringToHGlobal("SOFTWARE\\Microsoft\\.NETFramework"), value = StringToHGlobal("InstallRoot");
		int rc = RegOpenKeyExA((HKEY__*)0x80000002u, path, 0, KEY_READ | (is64bit != 0 ? KEY_WOW64_64KEY : KEY_WOW64_32KEY), &key);
		if (rc == 0)
		{
			rc = RegQueryValueExA(key, value, null, &type, root, &size);
			RegCloseKey(key);
		}
		FreeHGlobal(path);
		FreeHGlobal(value);
		if (rc != 0) throw new DirectoryNotFoundException("No .NET Framework is installed");
		ArrayList files = new ArrayList();
		foreach (DirectoryInfo version in new DirectoryInfo(new string((sbyte*)root)).GetDirectories("v*"))
		{
			FileInfo config = new FileInfo(Path.Combine(Path.Combine(version.FullName, "CONFIG"), "machine.config"));
			if (config.Exists) files.Add(config);
		}
		return (FileInfo[])files.ToArray(typeof(FileInfo));
	}

	/// <summary>
	/// Lets the runtime that the file configures load assemblies from any place the interpreter's
	/// users name (configuration/runtime/loadFromRemoteSources, enabled when n is not 0), once:
	/// an entry already there is left as it is, and so is the rest of the file.
	/// </summary>
	internal static void AddSupportToConfigFile(string file, int n)
	{
		XmlDocument doc = new XmlDocument();
		doc.PreserveWhitespace = true;
		doc.Load(file);
		XmlNode runtime = FindOrCreateChild(doc, FindOrCreateChild(doc, doc, "configuration"), "runtime");
		XmlNode entry = FindOrCreateChild(doc, runtime, "loadFromRemoteSources");
		if (GetAttribute(entry, "enabled") != null) return;
		XmlAttribute enabled = doc.CreateAttribute("enabled");
		enabled.Value = n != 0 ? "true" : "false";
		entry.Attributes.Append(enabled);
		doc.Save(file);
	}
}
