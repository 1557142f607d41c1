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
	internal unsafe static void RunSync(sTelsalinInterfaces* sdyalog, ThreadMap* map, void* p2, void* p3)
	{
		throw new NotImplementedException("threads");
	}

	internal unsafe static void SyncAbortThread(ThreadMap* map)
	{
		throw new NotImplementedException("threads");
	}
}

public partial class ThreadSync
{
	public unsafe ThreadSync(sTelsalinInterfaces* sdyalog, ThreadMap* map)
	{
		throw new NotImplementedException("threads");
	}
}
