using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

internal partial class Module1
{
	/// <summary>
	/// Starts the bridge for a workspace: an application domain named after it, the delegates made
	/// in that domain, and their thunk table returned. *idomain gets the domain's saved handle,
	/// which BinAppDomain takes to unload it.
	/// </summary>
	internal unsafe static int _InitBridge(int sdyalog, byte* name, void** idomain)
	{
		Assembly bridge = typeof(ToTelsalinDelegates).Assembly;
		AppDomainSetup setup = new AppDomainSetup();
		setup.ApplicationBase = Path.GetDirectoryName(bridge.Location);
		AppDomain domain = AppDomain.CreateDomain(new string((sbyte*)name), null, setup);
		ToTelsalinDelegates delegates = (ToTelsalinDelegates)domain.CreateInstanceAndUnwrap(bridge.FullName, typeof(ToTelsalinDelegates).FullName);
		delegates.SetThunks(sdyalog);
		*idomain = SaveObject(domain);
		return delegates.GetThunksAndStick();
	}
}

public partial class ToTelsalinDelegates
{
	/// <summary>
	/// Binds a delegate of each slot's del_ type to the wrapper of the slot's name, and lays their
	/// function pointers out in field order in a table of interpreter memory. A later call keeps
	/// the table and delegates that the interpreter already holds.
	/// </summary>
	public unsafe void SetThunks(sTelsalinInterfaces* sdyalog)
	{
		this._sdyalog = sdyalog;
		this.failed = 0;
		Module1.Session = sdyalog;
		if (this.thunks != 0) return;
		FieldInfo[] slots = typeof(delegates_DotNetFns).GetFields().OrderBy(f => f.MetadataToken).ToArray();
		void** table = (void**)((delegate* unmanaged[Cdecl]<uint, void*>)sdyalog->memory->Alloc)((uint)(slots.Length * sizeof(void*)));
		object fns = this.Fns;
		for (int i = 0; i < slots.Length; i++)
		{
			Type type = typeof(ToTelsalinDelegates).Assembly.GetType("del_" + slots[i].Name, true);
			Delegate d = Delegate.CreateDelegate(type, this, slots[i].Name);
			slots[i].SetValue(fns, d);
			table[i] = (void*)Marshal.GetFunctionPointerForDelegate(d);
		}
		this.Fns = (delegates_DotNetFns)fns;
		this.thunks = (int)table;
		Module1.SessionThunks = this.thunks;
	}

	public unsafe void SetThunks(int idyalog)
	{
		this.SetThunks((sTelsalinInterfaces*)idyalog);
	}

	/// <summary>
	/// Gives the thunk table back to the interpreter's memory and lets the delegates go.
	/// </summary>
	public unsafe void Free()
	{
		if (this.thunks != 0)
		{
			((delegate* unmanaged[Cdecl]<void*, void>)this._sdyalog->memory->Free)((void*)this.thunks);
		}
		this.thunks = 0;
		this.Fns = new delegates_DotNetFns();
	}
}
