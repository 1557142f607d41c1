using System;
using System.Runtime.InteropServices;

/// <summary>
/// The start-up plumbing of a mixed-mode module: its state, its exit lists and the handles that
/// keep managed objects for native code. Nothing in the bridge's jobs calls it.
/// </summary>
namespace CrtImplementationDetails
{
	public class Progress
	{
		public enum State
		{
			NotStarted,
			Started,
			Finished
		}
	}

	public unsafe struct LanguageSupport
	{
		public MessageRoot handle;
	}

	public struct hv
	{
	}
}

namespace CrtImplementationDetails
{
	/// <summary>
	/// Its first 4 bytes hold a GCHandle value, or 0 when none is assigned.
	/// </summary>
	public struct ObjectRoot
	{
		public int handle;
	}

	public class ThisModule
	{
	}
}

/// <summary>
/// Its first 4 bytes hold a GCHandle value that targets a string.
/// </summary>
public struct StringRoot
{
	public int handle;
}

/// <summary>
/// Its first word holds a GCHandle that targets the message of the step being run.
/// </summary>
public unsafe struct MessageRoot
{
	public void* handle;
}

public enum __enative_startup_state
{
	__uninitialized,
	__initializing,
	__initialized
}

internal partial class Module1
{
	internal static uint __native_dllmain_reason = 0xffffffffu;
	internal static uint __native_vcclrit_reason = 0xffffffffu;
	internal static __enative_startup_state __native_startup_state;
	internal static bool InitializedPerProcess, Initialized, InitializedNative, NativeStartedHere;
	internal static int LoadedDomainCount;
	internal static int ReportSum, ReportDump, ReportCmp, ReportSnap;
	internal unsafe static delegate*<void>* __onexitbegin_m;
	internal unsafe static delegate*<void>* __onexitend_m;
	internal static uint __exit_list_size;

	internal static bool HasPerProcess()
	{
		return true;
	}

	internal static bool HasNative()
	{
		return true;
	}

	internal static void Initialize()
	{
		InitializedPerProcess = true;
		Initialized = true;
	}

	internal static void InitializeNative()
	{
		__native_startup_state = __enative_startup_state.__initialized;
		InitializedNative = true;
		NativeStartedHere = true;
	}

	internal unsafe static void InitializeLanguageSupport(CrtImplementationDetails.LanguageSupport* languageSupport)
	{
		Initialize();
	}

	internal static void Uninitialize()
	{
		Initialized = false;
	}

	internal unsafe static void FreeMessage(MessageRoot* root)
	{
		GCHandle.FromIntPtr((IntPtr)root->handle).Free();
		root->handle = null;
	}

	internal unsafe static void SetMessage(MessageRoot* root, string message)
	{
		GCHandle h = GCHandle.FromIntPtr((IntPtr)root->handle);
		h.Target = message;
	}

	internal unsafe static string GetMessage(MessageRoot* root)
	{
		return (string)GCHandle.FromIntPtr((IntPtr)root->handle).Target;
	}

	internal unsafe static void AssignObjectRoot(CrtImplementationDetails.ObjectRoot* root, object value)
	{
		if (root->handle == 0)
			root->handle = (int)(IntPtr)GCHandle.Alloc(value);
		else
		{
			GCHandle h = GCHandle.FromIntPtr((IntPtr)root->handle);
			h.Target = value;
		}
	}

	/// <summary>
	/// Appends a routine to the app-domain exit list, whose bounds are kept encoded.
	/// </summary>
	internal unsafe static int _atexit_m_appdomain(delegate*<void> func)
	{
		delegate*<void>* begin = (delegate*<void>*)_decode_pointer(__onexitbegin_app_domain);
		delegate*<void>* end = (delegate*<void>*)_decode_pointer(__onexitend_app_domain);
		if (end - begin >= __exit_list_size_app_domain)
			return -1;
		*end++ = func;
		__onexitend_app_domain = (delegate*<void>*)_encode_pointer(end);
		return 0;
	}

	/// <summary>
	/// Runs an exit list, last routine first.
	/// </summary>
	internal unsafe static void RunExitList(delegate*<void>* begin, delegate*<void>* end)
	{
		begin = (delegate*<void>*)_decode_pointer(begin);
		end = (delegate*<void>*)_decode_pointer(end);
		while (begin != null && end > begin)
			(*--end)();
	}

	internal unsafe static void _app_exit_callback()
	{
		RunExitList(__onexitbegin_app_domain, __onexitend_app_domain);
	}

	internal unsafe static void _exit_callback()
	{
		RunExitList(__onexitbegin_m, __onexitend_m);
	}

	internal static void OnAppDomainExit()
	{
		_exit_callback();
	}
}
