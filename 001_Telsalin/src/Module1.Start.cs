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
	internal unsafe static int _InitBridge(int sdyalog, byte* name, void** idomain)
	{
		throw new NotImplementedException("start");
	}
}

public partial class ToTelsalinDelegates
{
	public unsafe void SetThunks(sTelsalinInterfaces* sdyalog)
	{
		throw new NotImplementedException("start");
	}

	public void Free()
	{
		throw new NotImplementedException("start");
	}
}
