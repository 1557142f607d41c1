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
	internal unsafe static int CallCanCoerce(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, TypeCode tcode)
	{
		throw new NotImplementedException("calls");
	}

	internal unsafe static int xg(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, TypeCode tcode)
	{
		throw new NotImplementedException("calls");
	}

	internal unsafe static int FindMatch(sTelsalinInterfaces* sdyalog, MethodBase[] methods, LOCALP* args, int n)
	{
		throw new NotImplementedException("calls");
	}

	internal unsafe static object[] CoerceParameters(sTelsalinInterfaces* sdyalog, MethodBase method, LOCALP* args)
	{
		throw new NotImplementedException("calls");
	}

	internal static int IsDelegate(Type t)
	{
		throw new NotImplementedException("calls");
	}

	internal unsafe static Delegate CreateNamedDelegate(sTelsalinInterfaces* sdyalog, int inst, int cls, Type t, string fn)
	{
		throw new NotImplementedException("calls");
	}

	internal unsafe static bool should_save_object(object o, MethodInfo mi, void** rslt)
	{
		throw new NotImplementedException("calls");
	}

	internal unsafe static void* _Load(sTelsalinInterfaces* sdyalog, void* ass, byte* name, void* type, LOCALP* args, ThreadMap* map)
	{
		throw new NotImplementedException("calls");
	}

	internal unsafe static int _CallBaseConstructor(sTelsalinInterfaces* sdyalog, void* handle, void* type, Pocket** args)
	{
		throw new NotImplementedException("calls");
	}

	internal unsafe static void* _Cast(sTelsalinInterfaces* sdyalog, int code, void* type, void* handle, LOCALP* args)
	{
		throw new NotImplementedException("calls");
	}

	internal unsafe static int _CallMethod(sTelsalinInterfaces* sdyalog, void* handle, void* methods, LOCALP* args, int baseref, ThreadMap* map)
	{
		throw new NotImplementedException("calls");
	}

	internal unsafe static int _FindMethodMatch(sTelsalinInterfaces* sdyalog, tagNET_FROM_APL* from_apl)
	{
		throw new NotImplementedException("calls");
	}

	internal unsafe static int _FindPropMatch(sTelsalinInterfaces* sdyalog, tagNET_FROM_APL* from_apl)
	{
		throw new NotImplementedException("calls");
	}

	internal unsafe static int _GetProperty(sTelsalinInterfaces* sdyalog, void* handle, void* method, LOCALP* args, ThreadMap* map)
	{
		throw new NotImplementedException("calls");
	}

	internal unsafe static int _SetProperty(sTelsalinInterfaces* sdyalog, void* handle, void* method, LOCALP* args, ThreadMap* map, int indexable)
	{
		throw new NotImplementedException("calls");
	}

	internal unsafe static int _GetField(sTelsalinInterfaces* sdyalog, void* handle, void* method, LOCALP* args, ThreadMap* map)
	{
		throw new NotImplementedException("calls");
	}

	/// <summary>
	/// Keeps the exception, unwrapped from a reflection call, as the interpreter's error 90 and
	/// returns 90 for the slot to hand back.
	/// </summary>
	internal unsafe static int ReturnException(sTelsalinInterfaces* sdyalog, Exception e)
	{
		e = GetInnerException(e);
		((delegate* unmanaged[Cdecl]<int, void*, void>)sdyalog->telsalin->SetException)(90, SaveObject(e));
		return 90;
	}

	/// <summary>
	/// Shows the exception's type and message in the session, and its stack trace too when debug
	/// is not 0.
	/// </summary>
	internal unsafe static void _DisplayException(sTelsalinInterfaces* sdyalog, Exception e, int debug)
	{
		if (e == null) return;
		e = GetInnerException(e);
		string text = e.GetType().FullName + ": " + e.Message + (debug != 0 ? "\n" + e.StackTrace : "");
		fixed (char* c = text)
		{
			((delegate* unmanaged[Cdecl]<char*, void>)sdyalog->telsalin->Show)(c);
		}
	}
}
