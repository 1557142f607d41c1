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
	internal unsafe static object PockToType(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		throw new NotImplementedException("values");
	}

	internal unsafe static object PockToObject(sTelsalinInterfaces* sdyalog, Pocket* p)
	{
		throw new NotImplementedException("values");
	}

	internal unsafe static object NSRtoObject(sTelsalinInterfaces* sdyalog, Pocket* p)
	{
		throw new NotImplementedException("values");
	}

	internal unsafe static Type xt(Type t, Pocket* p)
	{
		throw new NotImplementedException("values");
	}

	internal unsafe static Pocket* xa(sTelsalinInterfaces* sdyalog, object obj, int n)
	{
		throw new NotImplementedException("values");
	}

	internal unsafe static object APLCHARToObject(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		throw new NotImplementedException("values");
	}

	internal unsafe static object APLBOOLToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		throw new NotImplementedException("values");
	}

	internal unsafe static object APLSINTPockToBoolArray(sTelsalinInterfaces* sdyalog, Pocket* p)
	{
		throw new NotImplementedException("values");
	}

	internal unsafe static object APLINTGPockToBoolArray(sTelsalinInterfaces* sdyalog, Pocket* p)
	{
		throw new NotImplementedException("values");
	}

	internal unsafe static object APLLONGPockToBoolArray(sTelsalinInterfaces* sdyalog, Pocket* p)
	{
		throw new NotImplementedException("values");
	}

	internal unsafe static Pocket* _ReadUnicodeFile(sTelsalinInterfaces* sdyalog, string file, int bytes_to_read)
	{
		throw new NotImplementedException("values");
	}

	internal unsafe static int __ToString(sTelsalinInterfaces* sdyalog, void* handle, void* type, LOCALP* lp)
	{
		throw new NotImplementedException("values");
	}
}

public partial class ToTelsalinDelegates
{
	public unsafe void* delPockToType(sTelsalinInterfaces* sdyalog, Pocket* p, void* type)
	{
		throw new NotImplementedException("values");
	}
}
