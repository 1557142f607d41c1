// Stand-in for the interpreter (the host program, which is not part of this project): its
// workspace memory below 2 GiB and the native interfaces it hands the bridge.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Interpreter
{
	public unsafe class Workspace
	{
		[DllImport("libc")]
		static extern IntPtr mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

		const int PROT_READ_WRITE = 3, MAP_PRIVATE_ANONYMOUS = 0x22, MAP_FIXED_NOREPLACE = 0x100000;
		const long Size = 32L << 20;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate void* AllocFn(uint bytes);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate void FreeFn(void* p);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate void ShowFn(char* text);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate void SetExceptionFn(int error, void* exception);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate void AddTypeFn(char* assembly, char* type);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int CallFn(char* fn, int inst, int cls, Pocket* args, LOCALP* result);

		/// <summary>
		/// The interpreter's side of a call from .NET: a function of the workspace is given the
		/// arguments and gives a result (or an error number); null when the name is no function.
		/// </summary>
		public Func<string, IntPtr, IntPtr> Function = (name, args) => IntPtr.Zero;

		/// <summary>The interpreter's side of an exported class's field: written (value not zero) or read.</summary>
		public Func<string, IntPtr, IntPtr> Field = (name, value) => IntPtr.Zero;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int FieldFn(char* field, int inst, int cls, Pocket* value, LOCALP* result);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate void UnloadFn(byte* domain, byte* assembly);

		/// <summary>The types .NET has told the interpreter of, by assembly.</summary>
		public readonly Dictionary<string, List<string>> Types = new Dictionary<string, List<string>>();

		/// <summary>Where the bridge's text goes; the session prints it.</summary>
		public Action<string> Output = Console.WriteLine;

		/// <summary>The interpreter's last error from .NET: its number and the exception's handle.</summary>
		public int Error;
		public void* Exception;

		readonly List<Delegate> keep = new List<Delegate>();
		readonly Dictionary<uint, Stack<IntPtr>> freed = new Dictionary<uint, Stack<IntPtr>>();
		byte* next, end;

		/// <summary>The interfaces the bridge is started with.</summary>
		public sTelsalinInterfaces* Interfaces;

		public Workspace()
		{
			for (long at = 0x20000000; next == null && at < 0x7e000000; at += Size)
			{
				IntPtr p = mmap((IntPtr)at, (UIntPtr)(ulong)Size, PROT_READ_WRITE, MAP_PRIVATE_ANONYMOUS | MAP_FIXED_NOREPLACE, -1, IntPtr.Zero);
				if ((long)p == at) next = (byte*)p;
			}
			if (next == null) throw new OutOfMemoryException("no room for the workspace below 2 GiB");
			end = next + Size;
			Interfaces = (sTelsalinInterfaces*)Alloc((uint)sizeof(sTelsalinInterfaces));
			Interfaces->telsalin = (ITelsalin*)Alloc((uint)sizeof(ITelsalin));
			Interfaces->objects = (ITelsalinObjects*)Alloc((uint)sizeof(ITelsalinObjects));
			Interfaces->memory = (ITelsalinMemoryManager*)Alloc((uint)sizeof(ITelsalinMemoryManager));
			Interfaces->trans = (ITelsalinTranslate*)Alloc((uint)sizeof(ITelsalinTranslate));
			Interfaces->sync = (ITelsalinSync*)Alloc((uint)sizeof(ITelsalinSync));
			Interfaces->memory->Alloc = Export(new AllocFn(Alloc));
			Interfaces->memory->Free = Export(new FreeFn(Free));
			Interfaces->telsalin->Show = Export(new ShowFn(t => Output(new string(t))));
			Interfaces->objects->AddType = Export(new AddTypeFn(AddType));
			Interfaces->telsalin->Call = Export(new CallFn(Call));
			Interfaces->sync->Call = Export(new CallFn(Call));
			Interfaces->sync->AccessField = Export(new FieldFn((f, inst, cls, value, result) => { result->val = (Pocket*)Field(new string(f), (IntPtr)value); return 0; }));
			Interfaces->sync->UnloadDomain = Export(new UnloadFn((d, a) => Output("unloaded " + new string((sbyte*)d) + " (" + new string((sbyte*)a) + ")")));
			Interfaces->telsalin->SetException = Export(new SetExceptionFn((n, e) => { Error = n; Exception = e; }));
		}

		int Call(char* fn, int inst, int cls, Pocket* args, LOCALP* result)
		{
			IntPtr r = Function(new string(fn), (IntPtr)args);
			if (r == IntPtr.Zero) return 6;
			result->val = (Pocket*)r;
			return 0;
		}

		void AddType(char* assembly, char* type)
		{
			string a = new string(assembly);
			if (!Types.ContainsKey(a)) Types[a] = new List<string>();
			Types[a].Add(new string(type));
		}

		/// <summary>A function pointer for an interface slot; the delegate is kept alive.</summary>
		public void* Export(Delegate d)
		{
			keep.Add(d);
			return (void*)Marshal.GetFunctionPointerForDelegate(d);
		}

		/// <summary>Zero-filled memory, 8-aligned, with its size kept in the word before it.</summary>
		public void* Alloc(uint bytes)
		{
			lock (freed)
			{
				bytes = (bytes + 7) & ~7u;
				byte* p;
				Stack<IntPtr> reuse;
				if (freed.TryGetValue(bytes, out reuse) && reuse.Count > 0)
					p = (byte*)reuse.Pop();
				else
				{
					if (next + bytes + 8 > end) throw new OutOfMemoryException("workspace full");
					*(uint*)next = bytes;
					p = next + 8;
					next += bytes + 8;
				}
				for (uint i = 0; i < bytes; i++) p[i] = 0;
				return p;
			}
		}

		public void Free(void* p)
		{
			if (p == null) return;
			lock (freed)
			{
				uint bytes = *(uint*)((byte*)p - 8);
				if (!freed.ContainsKey(bytes)) freed[bytes] = new Stack<IntPtr>();
				freed[bytes].Push((IntPtr)p);
			}
		}
	}
}
