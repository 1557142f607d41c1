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
	internal unsafe static void* _LoadAssemblies(sTelsalinInterfaces* sdyalog, void* domain, void* ass, byte* names)
	{
		throw new NotImplementedException("types");
	}

	internal unsafe static bool _IsNamespace(sTelsalinInterfaces* sdyalog, void* ass, byte* name)
	{
		throw new NotImplementedException("types");
	}

	internal static int _IsTypeOrNamespace(string list)
	{
		throw new NotImplementedException("types");
	}

	internal unsafe static object GetAssemblyArray(void* asms, byte* names, int n)
	{
		throw new NotImplementedException("types");
	}

	internal unsafe static int _IsMember(Type t, object o, byte* name, int* fnsyn, void** list, int flags)
	{
		throw new NotImplementedException("types");
	}

	internal unsafe static Pocket* _GetMembers(sTelsalinInterfaces* sdyalog, Type t, int classes, BindingFlags flags)
	{
		throw new NotImplementedException("types");
	}

	internal unsafe static int _GetClassTree(sTelsalinInterfaces* sdyalog, void* handle, void* type, LOCALP* rslt)
	{
		throw new NotImplementedException("types");
	}

	internal unsafe static void* _FindNetDefaultProp(sTelsalinInterfaces* sdyalog, Type t, uint* fnsyn)
	{
		throw new NotImplementedException("types");
	}
}

partial class MetadataReader
{
	public unsafe MetadataReader(sTelsalinInterfaces* sdyalog)
	{
		throw new NotImplementedException("types");
	}

	public int ReadAssembly(Assembly Ass)
	{
		throw new NotImplementedException("types");
	}
}

public partial class ToTelsalinDelegates
{
	/// <summary>
	/// The saved type of that name, from any assembly of the domain; with no name, the type of the
	/// handle's object.
	/// </summary>
	public unsafe void* GetTypeOf(sTelsalinInterfaces* sdyalog, void* handle, byte* name)
	{
		Type t = name != null && *name != 0 ? Module1.GetTypeFromCurrentDomain(new string((sbyte*)name)) : Module1.GetSavedType(Module1.GetSavedObject(handle), null);
		void* result = Module1.SaveObject(t);
		return result;
	}
}
