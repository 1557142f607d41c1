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
	internal unsafe static int AddEventHandler(sTelsalinInterfaces* sdyalog, Type t, object o, int idx, Hashtable events, int inst, int cls, string evtname, string funname)
	{
		throw new NotImplementedException("events");
	}

	internal unsafe static int _RaiseEvent(sTelsalinInterfaces* sdyalog, void* handle, byte* name, LOCALP* args)
	{
		throw new NotImplementedException("events");
	}

	internal unsafe static int _GetEventArgs(sTelsalinInterfaces* sdyalog, void* handle, byte* name, LOCALP* args, void** iargs, void** imethod)
	{
		throw new NotImplementedException("events");
	}
}
