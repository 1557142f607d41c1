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
	internal unsafe static void* _EnumeratorCreate(void* handle)
	{
		throw new NotImplementedException("collections");
	}

	internal unsafe static object _RunOperator(sTelsalinInterfaces* sdyalog, LOCALP* args, void* hl, void* hr, byte* name, int fn)
	{
		throw new NotImplementedException("collections");
	}

	internal unsafe static int _SortRefArray(sTelsalinInterfaces* sdyalog, void** handles, int len, int up)
	{
		throw new NotImplementedException("collections");
	}

	internal unsafe static int _GetDataTableContents(sTelsalinInterfaces* sdyalog, void* handle, LOCALP* data, LOCALP* flags)
	{
		throw new NotImplementedException("collections");
	}

	internal unsafe static int _SetDataTableContents(sTelsalinInterfaces* sdyalog, void* handle, LOCALP* data, LOCALP* flags)
	{
		throw new NotImplementedException("collections");
	}

	internal unsafe static Pocket* _GetNthStackSection(sTelsalinInterfaces* sdyalog, int n)
	{
		throw new NotImplementedException("collections");
	}
}

public partial class ToTelsalinDelegates
{
	public unsafe int RunOperator(sTelsalinInterfaces* sdyalog, LOCALP* args, void* hl, void* hr, LOCALP* res, int fn)
	{
		throw new NotImplementedException("collections");
	}
}

public partial class ToTelsalinDelegates
{
	public unsafe int RunmOperator(sTelsalinInterfaces* sdyalog, LOCALP* args, void* hr, int fn)
	{
		throw new NotImplementedException("collections");
	}
}
