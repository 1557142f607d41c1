// Stand-in for the interpreter: it starts the bridge as the host does, through InitBridge, and
// from then on calls it only through the slots of the thunk table.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Interpreter
{
	public unsafe class Bridge
	{
		static readonly Type module = typeof(ToTelsalinDelegates).Assembly.GetType("Module1", true);
		static readonly string[] names = typeof(ToTelsalinDelegates.delegates_DotNetFns).GetFields()
			.OrderBy(f => f.MetadataToken).Select(f => f.Name).ToArray();

		public readonly Workspace Ws;
		public readonly sTelsalinInterfaces* Sd;
		public void** Thunks;
		public void* Domain;

		public Bridge(Workspace ws, string name)
		{
			Ws = ws;
			Sd = ws.Interfaces;
			byte* n = (byte*)ws.Alloc((uint)name.Length + 1);
			for (int i = 0; i < name.Length; i++) n[i] = (byte)name[i];
			void** domain = (void**)ws.Alloc((uint)sizeof(void*));
			Thunks = (void**)(int)Host("InitBridge", (int)Sd, (IntPtr)n, (IntPtr)domain);
			Domain = *domain;
			ws.Free(n);
		}

		/// <summary>Calls one of the bridge's exports, as the host calls them.</summary>
		public static object Host(string export, params object[] args)
		{
			MethodInfo m = module.GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
				.First(x => x.Name == export && x.GetParameters().Length == args.Length);
			object r = m.Invoke(null, args);
			return r is Pointer ? (object)(IntPtr)Pointer.Unbox(r) : r;
		}

		public int SlotCount { get { return names.Length; } }

		/// <summary>The function pointer in the table slot of that name.</summary>
		public void* this[string slot]
		{
			get
			{
				int i = Array.IndexOf(names, slot);
				if (i < 0) throw new ArgumentException("no slot " + slot);
				return Thunks[i];
			}
		}

		/// <summary>Unloads the workspace's domain; 0 when there is none left to unload.</summary>
		public int BinAppDomain()
		{
			void** domain = (void**)Ws.Alloc((uint)sizeof(void*));
			*domain = Domain;
			int r = (int)Host("BinAppDomain", (IntPtr)Sd, (IntPtr)domain);
			Domain = *domain;
			Ws.Free(domain);
			return r;
		}
	}
}
