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
	internal unsafe static CustomAttributeBuilder GetAttribute(sTelsalinInterfaces* sdyalog, Assembly[] assemblies, Pocket* h)
	{
		throw new NotImplementedException("export");
	}

	internal unsafe static object SyncCall(sTelsalinInterfaces* sdyalog, int target, int idx_class, int thunks, string Name, string PropName, object args, Type RsltType)
	{
		throw new NotImplementedException("export");
	}

	internal unsafe static object SyncAccessField(sTelsalinInterfaces* sdyalog, int idx, int idx_class, int thunks, string FieldName, object Value, Type FieldType)
	{
		throw new NotImplementedException("export");
	}

	internal unsafe static void SyncUnloadDomain(sTelsalinInterfaces* sdyalog, int thunks, byte* friendlyName, byte* assemblyName)
	{
		throw new NotImplementedException("export");
	}
}

public partial class ToTelsalin
{
	private int _ToTelsalin(Assembly ass, string name, int dbg, Type t)
	{
		throw new NotImplementedException("export");
	}
}

partial class TelsalinWorkspace
{
	public unsafe TelsalinWorkspace(sTelsalinInterfaces* sdyalog, byte* name, byte* wsid, byte* file, int flags, int ptrs, int isolation)
	{
		throw new NotImplementedException("export");
	}

	public unsafe TelsalinNamespace AddNamespace(LOCALP* Class, int id, byte* name, byte* @base, byte* ints, byte* file, void* asms, int dbg)
	{
		throw new NotImplementedException("export");
	}

	public unsafe void* FinalizeWorkspace(byte* name, byte* resource, byte* wsid)
	{
		throw new NotImplementedException("export");
	}

	public void AddWorkspaceAttribute(AssemblyBuilder ab, byte[] ws)
	{
		throw new NotImplementedException("export");
	}
}

internal partial class TelsalinNamespace
{
	public unsafe TelsalinNamespace AddNamespace(LOCALP* Class, int id, byte* name, byte* @base, byte* ints, byte* file, void* asms, int dbg)
	{
		throw new NotImplementedException("export");
	}

	public unsafe void EmitFunctionOverloads(Hashtable _NamespaceDictionary, LOCALP* fn)
	{
		throw new NotImplementedException("export");
	}

	public unsafe void EmitField(Hashtable _NamespaceDictionary, LOCALP* fld, uint flags)
	{
		throw new NotImplementedException("export");
	}

	public unsafe void EmitEvent(Hashtable _NamespaceDictionary, LOCALP* @event)
	{
		throw new NotImplementedException("export");
	}

	public int FinalizeNamespace()
	{
		throw new NotImplementedException("export");
	}

	public unsafe FunctionDefinition[] GetFunctionDefinitions(LOCALP* Fn)
	{
		throw new NotImplementedException("export");
	}

	public unsafe Type GetActiveType(Hashtable _NamespaceDictionary, Pocket* p, uint flags, Type tDefault, byte* desc, int n)
	{
		throw new NotImplementedException("export");
	}

	public unsafe Pocket* GetAtts(LOCALP* Fn)
	{
		throw new NotImplementedException("export");
	}

	public string GetPropertyAccessorName(string name, uint flags, bool n)
	{
		throw new NotImplementedException("export");
	}

	public void EmitInstanceFieldInitializerIL(ILGenerator IL, FieldBuilder field)
	{
		throw new NotImplementedException("export");
	}

	public void EmitSharedFieldInitializerIL(ILGenerator IL, FieldBuilder field)
	{
		throw new NotImplementedException("export");
	}
}
