using System;
using System.Threading;

internal partial class Module1
{
	const uint INFINITE = 0xffffffffu;

	/// <summary>
	/// The loop a .NET thread runs for the interpreter: it waits for each request on the map, runs
	/// it through the slot of its kind with the map (so the result or the exception is left in
	/// the map), and signals the answer. It ends when the thread is aborted.
	/// </summary>
	internal unsafe static void RunSync(sTelsalinInterfaces* sdyalog, ThreadMap* map, void* p2, void* p3)
	{
		while (true)
		{
			WaitForSingleObject((void*)map->hSecondRequest, INFINITE);
			SetRequestResult(map, null);
			SetRequestException(map, null);
			switch (map->request)
			{
				case ThreadMap.RequestKind.CallMethod: _CallMethod(sdyalog, map->target, map->members, map->args, 0, map); break;
				case ThreadMap.RequestKind.GetProperty: _GetProperty(sdyalog, map->target, map->members, map->args, map); break;
				case ThreadMap.RequestKind.SetProperty: _SetProperty(sdyalog, map->target, map->members, map->args, map, 0); break;
				case ThreadMap.RequestKind.GetField: _GetField(sdyalog, map->target, map->members, map->args, map); break;
				case ThreadMap.RequestKind.SetField: _SetField(sdyalog, map->target, map->members, map->args, map); break;
				case ThreadMap.RequestKind.Load: map->handle = _Load(sdyalog, null, null, map->target, map->args, map); break;
			}
			ReleaseSemaphore((void*)map->hAnswer, 1, null);
		}
	}

	/// <summary>
	/// The thread of the map is being aborted in a request: the interpreter waiting for the answer
	/// is let go, with no result and no exception. No map, nothing to do.
	/// </summary>
	internal unsafe static void SyncAbortThread(ThreadMap* map)
	{
		if (map == null) return;
		SetRequestResult(map, null);
		SetRequestException(map, null);
		ReleaseSemaphore((void*)map->hAnswer, 1, null);
	}
}

public partial class ThreadSync
{
	/// <summary>
	/// Starts the .NET thread of the map, which runs StartSync.
	/// </summary>
	public unsafe ThreadSync(sTelsalinInterfaces* sdyalog, ThreadMap* map)
	{
		_sdyalog = sdyalog;
		_map = map;
		_thread = new Thread(StartSync);
		_thread.IsBackground = true;
		_thread.Start();
	}
}
