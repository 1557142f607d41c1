// Stand-in for the interpreter: the commands that call the bridge's slots.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Interpreter
{
	public unsafe class Commands
	{
		readonly Bridge b;
		public readonly Values V;

		/// <summary>The saved array of the session's assemblies, as `using` leaves it.</summary>
		public void* Assemblies;

		/// <summary>The workspace's functions: each shows its arguments and gives back the first (or the only one; with none, its name).</summary>
		readonly HashSet<string> functions = new HashSet<string>();

		/// <summary>The workspace file each export workspace carries.</summary>
		readonly Dictionary<IntPtr, string> workspaceFiles = new Dictionary<IntPtr, string>();

		/// <summary>The control inside each container that NetControlLoad made.</summary>
		readonly Dictionary<IntPtr, IntPtr> inners = new Dictionary<IntPtr, IntPtr>();

		/// <summary>The number of classes defined for export so far.</summary>
		int classCount;

		/// <summary>The maps of the .NET threads started; thread n is maps[n-1].</summary>
		readonly List<IntPtr> maps = new List<IntPtr>();

		[DllImport("win32")] static extern void* CreateSemaphoreA(void* attributes, int initial, int maximum, byte* name);
		[DllImport("win32")] static extern int ReleaseSemaphore(void* h, int count, int* previous);
		[DllImport("win32")] static extern uint WaitForSingleObject(void* h, uint ms);

		/// <summary>The saved Hashtable of the handlers hooked to each object's events.</summary>
		readonly Dictionary<IntPtr, IntPtr> events = new Dictionary<IntPtr, IntPtr>();

		public Commands(Bridge bridge)
		{
			b = bridge;
			V = new Values(bridge.Ws);
			bridge.Ws.Function = Function;
			bridge.Ws.Field = Field;
			Run("AV");
			Run("using");
		}

		/// <summary>
		/// After a slot gave an error code: the exception shown through DisplayException, as the
		/// interpreter shows it.
		/// </summary>
		string Failure(int code)
		{
			((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, int, int>)b["DisplayException"])(b.Sd, b.Ws.Exception, 0);
			return "EXCEPTION " + code;
		}

		IntPtr Function(string name, IntPtr args)
		{
			if (!functions.Contains(name)) return IntPtr.Zero;
			Pocket* p = (Pocket*)args;
			b.Ws.Output(name + " " + V.Format(p));
			if (p->Type.ATYP == 6 && p->Type.NDIM == 1)
				return p->Dims[0] > 0 ? (IntPtr)p->data[1] : (IntPtr)V.Parse("'" + name + "'");
			return args;
		}

		/// <summary>The fields of exported classes, as the interpreter keeps them.</summary>
		readonly Dictionary<string, IntPtr> fields = new Dictionary<string, IntPtr>();

		IntPtr Field(string name, IntPtr value)
		{
			if (value != IntPtr.Zero)
			{
				b.Ws.Output(name + " ← " + V.Format((Pocket*)value));
				return fields[name] = value;
			}
			b.Ws.Output(name);
			return fields.TryGetValue(name, out value) ? value : (IntPtr)V.Parse("0");
		}

		/// <summary>
		/// A function as the interpreter lays it out for export (see Module1.Export.cs): its name
		/// through the names and labels tables, its .NET signatures, its attribute cells.
		/// </summary>
		Pocket* ExportedFunction(string name, string rest)
		{
			string[] parts = rest.Split('|');
			Pocket* sym = (Pocket*)b.Ws.Alloc((uint)(9 + name.Length));
			for (int i = 0; i < name.Length; i++) ((byte*)sym)[8 + i] = (byte)Array.IndexOf(V.Av, name[i]);
			int* names = (int*)b.Ws.Alloc(12), labels = (int*)b.Ws.Alloc(12), fn = (int*)b.Ws.Alloc(24);
			names[2] = (int)sym;
			labels[2] = 112 << 8;
			fn[1] = 3;
			fn[2] = (int)names;
			fn[3] = (int)labels;
			fn[4] = (int)V.Parse(parts[0].Trim());
			for (int i = parts.Length - 1; i > 0; i--)
			{
				string a = parts[i].Trim();
				int eq = a.IndexOf('=');
				int* cell = (int*)b.Ws.Alloc(20);
				cell[2] = eq > 0 && a[0] != '(' && a[0] != '\'' ? (int)V.Parse("'" + a.Substring(0, eq) + "'") : 0;
				cell[3] = fn[5];
				cell[4] = (int)V.Parse(cell[2] != 0 ? a.Substring(eq + 1) : a);
				fn[5] = (int)cell;
			}
			return (Pocket*)fn;
		}

		/// <summary>The lines that define the workspace's functions, as a workspace file holds them.</summary>
		public string WorkspaceText()
		{
			return functions.Count == 0 ? "" : "def " + string.Join(" ", functions) + "\n";
		}

		void* Events(void* obj)
		{
			IntPtr table;
			if (!events.TryGetValue((IntPtr)obj, out table))
				events[(IntPtr)obj] = table = (IntPtr)V.Handle(Run("new System.Collections.Hashtable"));
			return (void*)table;
		}

		/// <summary>Whether the handle's object is a type (the interpreter knows its class refs).</summary>
		bool IsTypeHandle(void* h)
		{
			byte* desc = (byte*)b.Ws.Alloc(64);
			((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, void*, byte*, int, int, int>)b["GetDesc"])(b.Sd, h, null, desc, 64, 0);
			return new string((sbyte*)desc) == "System.RuntimeType";
		}

		void* TypeOrHandle(string target)
		{
			if (target.StartsWith("#")) return V.Handle(target);
			void* t = null;
			((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, byte*, void**, int>)b["IsType"])(b.Sd, Assemblies, Text(target), &t);
			return t != null ? t : TypeNamed(target);
		}

		/// <summary>
		/// target.Name args: a method call, or a property or field read, as IsMember tells; with
		/// ← value a property or field set (the args before the arrow index the property). A
		/// #n target is an object, any other a type (its static members).
		/// </summary>
		string Member(string head, string rest)
		{
			int dot = head.LastIndexOf('.');
			string target = head.Substring(0, dot), name = head.Substring(dot + 1);
			void* obj = target.StartsWith("#") ? V.Handle(target) : null;
			void* type = obj == null || IsTypeHandle(obj) ? TypeOrHandle(target) : null;
			if (type != null) obj = null;
			int syn = 0;
			void* list = null;
			int kind = ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, void*, byte*, int*, void**, int, int>)b["IsMember"])(b.Sd, obj, type, Text(name), &syn, &list, 0);
			if (kind == 0) return "VALUE ERROR: no member " + name;
			int arrow = rest.IndexOf('←');
			string value = arrow < 0 ? null : rest.Substring(arrow + 1).Trim();
			if (arrow >= 0) rest = rest.Substring(0, arrow).Trim();
			LOCALP* lp = Slot();
			lp->val = value == null ? (rest == "" ? null : V.Parse(rest)) : rest == "" ? V.Parse(value) : V.Nest((IntPtr)V.Parse(rest), (IntPtr)V.Parse(value));
			string slot = value == null ? new[] { "", "CallMethod", "GetProperty", "GetField" }[kind] : new[] { "", "", "SetProperty", "SetField" }[kind];
			int code;
			if (slot == "CallMethod")
				code = ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, void*, LOCALP*, int, int>)b[slot])(b.Sd, obj, list, lp, 0);
			else if (slot == "SetProperty")
				code = ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, void*, LOCALP*, int, int>)b[slot])(b.Sd, obj, list, lp, rest == "" ? 0 : 1);
			else if (slot != "")
				code = ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, void*, LOCALP*, int>)b[slot])(b.Sd, obj, list, lp);
			else
				return "SYNTAX ERROR: " + name + " cannot be set";
			if (code != 0) return Failure(code);
			if (value != null) return "";
			Pocket* r = lp->val;
			return r != null && r->t == Pocket.NSR && r->Value == 0 ? "" : V.Format(r);
		}

		LOCALP* Slot()
		{
			return (LOCALP*)b.Ws.Alloc((uint)sizeof(LOCALP));
		}

		void* TypeNamed(string name)
		{
			void* type = ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, byte*, void*>)b["GetTypeOf"])(b.Sd, null, Text(name));
			if (type == null) throw new ArgumentException("no type " + name);
			return type;
		}

		static string Word(ref string rest)
		{
			int sp = rest.IndexOf(' ');
			string w = sp < 0 ? rest : rest.Substring(0, sp);
			rest = sp < 0 ? "" : rest.Substring(sp + 1).Trim();
			return w;
		}

		byte* Text(string s)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(s);
			byte* p = (byte*)b.Ws.Alloc((uint)bytes.Length + 1);
			for (int i = 0; i < bytes.Length; i++) p[i] = bytes[i];
			return p;
		}

		/// <summary>Runs one line: the command word, then its arguments.</summary>
		public string Run(string line)
		{
			int sp = line.IndexOf(' ');
			string cmd = sp < 0 ? line : line.Substring(0, sp);
			string rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
			sTelsalinInterfaces* sd = b.Sd;
			if (cmd.IndexOf('.') > 0 && (cmd[0] == '#' || char.IsLetter(cmd[0])))
				return Member(cmd, rest);
			switch (cmd)
			{
				case "Compact":
				case "BridgeStop":
				case "ClearAppDomain":
					return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, int>)b[cmd])(sd).ToString();
				case "CheckThreadAbort":
					return ((delegate* unmanaged[Cdecl]<int>)b[cmd])().ToString();
				case "_Sync":
					return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, int>)b[cmd])(sd, null).ToString();
				case "Break":
					return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, byte*, int>)b[cmd])(sd, Text(rest)).ToString();
				case "InSysError":
					return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, int, int, int>)b[cmd])(sd, 0, 0).ToString();
				case "ExitApplication":
					return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, int, int>)b[cmd])(sd, int.Parse(rest)).ToString();
				case "SetThunks":
					((delegate* unmanaged[Cdecl]<int, void>)b[cmd])((int)sd);
					return "ok";
				case "GetDelegateThunks":
					b.Thunks = (void**)(int)Bridge.Host(cmd, (IntPtr)sd);
					return "table " + ((IntPtr)b.Thunks).ToString("x");
				case "GetDelegate":
					IntPtr saved = (IntPtr)Bridge.Host(cmd, (IntPtr)sd);
					b.Thunks = (void**)(int)Bridge.Host("GetThunksFromSavedDelegate", saved);
					return "table " + ((IntPtr)b.Thunks).ToString("x");
				case "BinAppDomain":
					return b.BinAppDomain().ToString();
				case "AV":
					if (rest.Length > 0) V.Av[int.Parse(Word(ref rest))] = rest[0];
					fixed (char* av = V.Av)
						return ((delegate* unmanaged[Cdecl]<char*, int>)b["SetUnicodeTable"])(av).ToString();
				case "using":
					void* loaded = ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, void*, byte*, void*>)b["LoadAssemblies"])(sd, b.Domain, Assemblies, Text(rest));
					if (loaded == null) return "not loaded";
					Assemblies = loaded;
					return "ok";
				case "LoadAssembly":
					return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, byte*, int, int>)b[cmd])(sd, Text(rest), 1).ToString();
				case "IsType":
					void* th = null;
					int isType = ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, byte*, void**, int>)b[cmd])(sd, Assemblies, Text(rest), &th);
					return isType == 0 ? "0" : "1 " + V.Ref(th);
				case "IsNamespace":
					return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, byte*, bool>)b[cmd])(sd, Assemblies, Text(rest)) ? "1" : "0";
				case "IsTypeOrNamespace":
					return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, byte*, int>)b[cmd])(sd, Text(rest)).ToString();
				case "GetMyType":
					void* parent = rest.StartsWith("#") ? V.Handle(Word(ref rest)) : null;
					return V.Ref(((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, void*, byte*, void*>)b[cmd])(sd, parent, Assemblies, Text(rest)));
				case "GetMembers":
					void* mt = V.Handle(Word(ref rest));
					int classes = rest == "" ? 0 : int.Parse(Word(ref rest));
					return V.Format(((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, void*, int, int, Pocket*>)b[cmd])(sd, null, mt, classes | int.MinValue, rest == "nonpublic" ? 1 : 0));
				case "IsMember":
					void* target = V.Handle(Word(ref rest));
					int syn = 0;
					void* list = null;
					bool targetIsType = IsTypeHandle(target);
					int kind = ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, void*, byte*, int*, void**, int, int>)b[cmd])(sd, targetIsType ? null : target, targetIsType ? target : null, Text(rest), &syn, &list, 0);
					return kind + " " + syn + " " + V.Ref(list);
				case "GetMemberFlags":
					void* ft = V.Handle(Word(ref rest));
					return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, byte*, uint, uint>)b[cmd])(sd, ft, Text(rest), (uint)rest.Length).ToString();
				case "GetTypeFlags":
					return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, uint>)b[cmd])(sd, V.Handle(rest)).ToString();
				case "GetClassTree":
					LOCALP* tree = Slot();
					int found = ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, void*, LOCALP*, int>)b[cmd])(sd, null, V.Handle(rest), tree);
					return found == 0 ? "0" : V.Format(tree->val);
				case "IsInterfaceMethod":
					void* it = V.Handle(Word(ref rest));
					return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, byte*, int>)b[cmd])(sd, it, Text(rest)).ToString();
				case "ClassImplementsMember":
					void* ct = V.Handle(Word(ref rest)), iface = V.Handle(Word(ref rest));
					return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, void*, byte*, uint, bool>)b[cmd])(sd, ct, iface, Text(rest), (uint)rest.Length) ? "1" : "0";
				case "NameIsEvent":
					void* eo = V.Handle(Word(ref rest));
					return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, void*, byte*, int>)b[cmd])(sd, eo, null, Text(rest)).ToString();
				case "GetBaseImplementation":
					return V.Ref(((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, void*, void*>)b[cmd])(sd, null, V.Handle(rest)));
				case "GetConstructors":
					int cflags = 0;
					return V.Ref(((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, int*, void*>)b[cmd])(sd, V.Handle(rest), &cflags));
				case "FindNetDefaultProp":
					uint psyn = 0;
					void* prop = ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, void*, uint*, void*>)b[cmd])(sd, null, V.Handle(rest), &psyn);
					return prop == null ? "null" : V.Ref(prop) + " " + psyn;
				case "ListAllMetaData":
					return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, int>)b[cmd])(sd).ToString();
				case "InstallMetaDataForType":
					return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, byte*, int>)b[cmd])(sd, Text(rest)).ToString();
				case "new":
					string typeName = Word(ref rest);
					LOCALP* ctorArgs = Slot();
					ctorArgs->val = rest == "" ? null : V.Parse(rest);
					void* made = ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, byte*, void*, LOCALP*, void*>)b["Load"])(sd, Assemblies, Text(typeName), null, ctorArgs);
					return made == null ? Failure(b.Ws.Error) : V.Ref(made);
				case "Cast":
					void* castType = TypeOrHandle(Word(ref rest));
					LOCALP* castValue = Slot();
					castValue->val = rest.StartsWith("#") ? null : V.Parse(rest);
					void* cast = ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, int, void*, void*, LOCALP*, void*>)b[cmd])(sd, 0, castType, rest.StartsWith("#") ? V.Handle(rest) : null, castValue);
					return cast == null ? Failure(b.Ws.Error) : V.Ref(cast) + ": " + Run("GetDesc " + V.Ref(cast));
				case "CallBaseConstructor":
					void* self = V.Handle(Word(ref rest)), baseType = TypeOrHandle(Word(ref rest));
					LOCALP* baseArgs = Slot();
					baseArgs->val = rest == "" ? null : V.Parse(rest);
					int baseCode = ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, void*, Pocket**, int>)b[cmd])(sd, self, baseType, (Pocket**)baseArgs);
					return baseCode == 0 ? "0" : Failure(baseCode);
				case "CreateException":
					LOCALP* message = Slot();
					message->val = V.Parse(rest);
					return V.Ref(((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, LOCALP*, void*>)b[cmd])(sd, message));
				case "CreateTelsalinException":
					int number = int.Parse(Word(ref rest));
					return V.Ref(((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, int, byte*, byte*, byte*, void*>)b[cmd])(sd, number, Text(rest), Text(""), Text("")));
				case "DisplayException":
					return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, int, int>)b[cmd])(sd, V.Handle(rest), 0).ToString();
				case "free":
					string freedRef = Word(ref rest);
					int destroyed = ((delegate* unmanaged[Cdecl]<void*, int, int>)b["Destroy"])(V.Handle(freedRef), rest == "dispose" ? 1 : 0);
					V.Freed.Add(int.Parse(freedRef.Substring(1)) - 1);
					return destroyed.ToString();
				case "dup":
					return V.Ref(((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, void*>)b["DupHandle"])(sd, V.Handle(rest)));
				case "same":
					void* first = V.Handle(Word(ref rest));
					return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, void*, int>)b["Equality"])(sd, first, V.Handle(rest)).ToString();
				case "inuse":
					return ((delegate* unmanaged[Cdecl]<void*, int>)b["InUse"])(V.Handle(rest)).ToString();
				case "each":
					return V.Ref(((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, void*>)b["EnumeratorCreate"])(sd, V.Handle(rest)));
				case "next":
					LOCALP* item = Slot();
					int more = ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, LOCALP*, int>)b["EnumeratorGetNext"])(sd, V.Handle(rest), item);
					return more == 0 ? "end" : V.Format(item->val);
				case "all":
					LOCALP* items = Slot();
					((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, LOCALP*, int>)b["EnumeratorGetAll"])(sd, V.Handle(rest), items);
					return V.Format(items->val);
				case "op":
					string left = Word(ref rest), fn = Word(ref rest);
					LOCALP* operand = Slot(), opResult = Slot();
					if (!left.StartsWith("#")) operand->val = V.Parse(left);
					if (!rest.StartsWith("#")) operand->val = V.Parse(rest);
					int ran = ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, LOCALP*, void*, void*, LOCALP*, int, int>)b["RunOperator"])(sd, operand, left.StartsWith("#") ? V.Handle(left) : null, rest.StartsWith("#") ? V.Handle(rest) : null, opResult, fn[0]);
					return ran == 0 ? "no operator" : V.Format(opResult->val);
				case "mop":
					string mfn = Word(ref rest);
					LOCALP* mResult = Slot();
					int mran = ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, LOCALP*, void*, int, int>)b["RunmOperator"])(sd, mResult, V.Handle(rest), mfn[0]);
					return mran == 0 ? "no operator" : V.Format(mResult->val);
				case "sort":
					bool down = rest.EndsWith(" down");
					string[] refs = (down ? rest.Substring(0, rest.Length - 5) : rest).Split(' ');
					void** sorted = (void**)b.Ws.Alloc((uint)(refs.Length * sizeof(void*)));
					for (int i = 0; i < refs.Length; i++) sorted[i] = V.Handle(refs[i]);
					if (((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void**, int, int, int>)b["SortRefArray"])(sd, sorted, refs.Length, down ? 0 : 1) == 0) return "no operator";
					StringBuilder order = new StringBuilder();
					for (int i = 0; i < refs.Length; i++) order.Append(i == 0 ? "" : " ").Append(V.Ref(sorted[i]));
					return order.ToString();
				case "gettable":
				case "settable":
					void* table = V.Handle(Word(ref rest));
					LOCALP* rows = Slot(), tflags = Slot();
					if (cmd == "gettable")
					{
						tflags->val = rest == "" ? null : V.Parse(rest);
						((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, LOCALP*, LOCALP*, int>)b["GetDataTableContents"])(sd, table, rows, tflags);
						return V.Format(rows->val);
					}
					bool replace = rest.StartsWith("replace ");
					rows->val = V.Parse(replace ? rest.Substring(8) : rest);
					tflags->val = V.Parse(replace ? "1" : "0");
					return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, LOCALP*, LOCALP*, int>)b["SetDataTableContents"])(sd, table, rows, tflags).ToString();
				case "stack":
					return V.Format(((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, int, Pocket*>)b["GetNthStackSection"])(sd, int.Parse(rest)));
				case "def":
					functions.UnionWith(rest.Split(' '));
					return "";
				case "on":
					void* source = V.Handle(Word(ref rest));
					string evt = Word(ref rest);
					return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, int, void*, int, int, byte*, byte*, int>)b["SetEventHandler"])(sd, source, 0, Events(source), 0, 0, Text(evt), rest == "" ? null : Text(rest)).ToString();
				case "off":
					void* hooked = V.Handle(rest);
					return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, void*, int>)b["RemoveAllEvents"])(sd, hooked, Events(hooked)).ToString();
				case "raise":
					void* raiser = V.Handle(Word(ref rest));
					string raised = Word(ref rest);
					LOCALP* eventArgs = Slot();
					eventArgs->val = rest == "" ? null : V.Parse(rest);
					int raiseCode = ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, byte*, LOCALP*, int>)b["RaiseEvent"])(sd, raiser, Text(raised), eventArgs);
					return raiseCode == 0 ? "0" : Failure(raiseCode);
				case "thread":
					ThreadMap* map = (ThreadMap*)b.Ws.Alloc((uint)sizeof(ThreadMap));
					map->hSecondRequest = (int)CreateSemaphoreA(null, 0, int.MaxValue, null);
					map->hAnswer = (int)CreateSemaphoreA(null, 0, int.MaxValue, null);
					maps.Add((IntPtr)map);
					return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, int>)b["CreateNetThread"])(sd, map) == 0 ? "0" : "thread " + maps.Count;
				case "on-thread":
					ThreadMap* m = (ThreadMap*)maps[int.Parse(Word(ref rest)) - 1];
					string head = Word(ref rest);
					int dot = head.LastIndexOf('.');
					string on = head.Substring(0, dot);
					m->target = on.StartsWith("#") ? V.Handle(on) : null;
					int msyn = 0;
					void* mlist = null;
					int mkind = ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, void*, byte*, int*, void**, int, int>)b["IsMember"])(sd, m->target, m->target == null ? TypeOrHandle(on) : null, Text(head.Substring(dot + 1)), &msyn, &mlist, 0);
					m->members = mlist;
					m->request = new[] { (ThreadMap.RequestKind)0, ThreadMap.RequestKind.CallMethod, ThreadMap.RequestKind.GetProperty, ThreadMap.RequestKind.GetField }[mkind];
					m->args = Slot();
					m->args->val = rest == "" ? null : V.Parse(rest);
					ReleaseSemaphore((void*)m->hSecondRequest, 1, null);
					if (WaitForSingleObject((void*)m->hAnswer, 10000) != 0) return "no answer";
					if (m->mTelsalinCode != 0)
					{
						b.Ws.Exception = (void*)m->mcookie;
						return Failure(m->mTelsalinCode);
					}
					return m->handle == null ? "" : V.Format(((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, int, Pocket*>)b["delObjectToPock"])(sd, m->handle, 1));
				case "abort":
					return ((delegate* unmanaged[Cdecl]<void*, int>)b["AbortNetThread"])((void*)maps[int.Parse(rest) - 1]).ToString();
				case "workspace":
					string wsName = Word(ref rest);
					System.IO.File.WriteAllText(rest + ".ws", WorkspaceText());
					void* nws = ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, byte*, byte*, byte*, int, int, int, void*>)b["NewWorkspace"])(sd, Text(wsName), Text(rest + ".ws"), Text(rest), 0, (int)b.Thunks, 0);
					workspaceFiles[(IntPtr)nws] = rest + ".ws";
					return V.Ref(nws);
				case "class":
					void* cws = V.Handle(Word(ref rest));
					void* outer = rest.StartsWith("#") ? V.Handle(Word(ref rest)) : null;
					string className = Word(ref rest), baseName = Word(ref rest);
					LOCALP* classSlot = Slot();
					void* ns = ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, void*, LOCALP*, int, byte*, byte*, byte*, byte*, void*, int, void*>)b["NewNamespace"])(sd, cws, outer, classSlot, ++classCount, Text(className), Text(baseName), Text(rest), Text(""), Assemblies, 0);
					return ns == null ? Failure(b.Ws.Error) : V.Ref(ns);
				case "fn":
				case "field":
				case "event":
					void* ews = V.Handle(Word(ref rest)), ens = V.Handle(Word(ref rest));
					LOCALP* member = Slot();
					if (cmd == "fn")
					{
						string fname = Word(ref rest);
						member->val = ExportedFunction(fname, rest);
						return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, void*, LOCALP*, int>)b["EmitFunction"])(sd, ews, ens, member).ToString();
					}
					bool isStatic = rest.EndsWith(" static");
					member->val = V.Parse(isStatic ? rest.Substring(0, rest.Length - 7) : rest);
					if (cmd == "field")
						return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, void*, LOCALP*, uint, int>)b["EmitField"])(sd, ews, ens, member, isStatic ? 0x40u : 0).ToString();
					return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, void*, LOCALP*, int>)b["EmitEvent"])(sd, ews, ens, member).ToString();
				case "finish":
					return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, int>)b["FinalizeNamespace"])(sd, V.Handle(rest)).ToString();
				case "save":
					void* sws = V.Handle(Word(ref rest));
					return V.Ref(((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, byte*, byte*, byte*, void*>)b["FinalizeWorkspace"])(sd, sws, Text(""), Text(""), Text(rest == "" ? workspaceFiles[(IntPtr)sws] : rest)));
				case "control":
					string controlType = Word(ref rest);
					LOCALP* controlArgs = Slot();
					controlArgs->val = rest == "" ? null : V.Parse(rest);
					void* inner = null;
					void* outerControl = ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, byte*, LOCALP*, void**, void*>)b["NetControlLoad"])(sd, Assemblies, Text(controlType), controlArgs, &inner);
					if (outerControl == null) return "null";
					inners[(IntPtr)outerControl] = (IntPtr)inner;
					return V.Ref(outerControl) + " " + V.Ref(inner);
				case "resize":
					string container = Word(ref rest), width = Word(ref rest);
					Run(container + ".Width ← " + width);
					Run(container + ".Height ← " + rest);
					string innerRef = V.Ref((void*)inners[(IntPtr)V.Handle(container)]);
					void* hwnd = ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, void*>)b["GetControlHandle"])(sd, V.Handle(innerRef));
					return Run(innerRef + ".Width") + " " + Run(innerRef + ".Height") + " handle " + ((long)hwnd).ToString("x");
				case "IUnknown":
					void* unknown = null;
					int hr = ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, void**, int>)b["NetControlGetIUnknown"])(sd, V.Handle(rest), &unknown);
					// The interpreter holds the interface no longer than the command: it releases it (IUnknown::Release).
					uint unknownRefs = unknown == null ? 0 : ((delegate* unmanaged[Cdecl]<void*, uint>)(*(void***)unknown)[2])(unknown);
					return hr.ToString("x") + " " + ((long)unknown).ToString("x") + " released, " + unknownRefs + " left";
				case "AddAPLSupport":
					return Bridge.Host(rest == "64" ? "AddAPLSupport64" : "AddAPLSupport", IntPtr.Zero).ToString();
				case "GetNetConfigFile":
					byte* config = (byte*)b.Ws.Alloc(1024);
					Bridge.Host(cmd, (IntPtr)config, 1024);
					return new string((sbyte*)config);
				case "Error":
					return b.Ws.Error + " " + V.Ref(b.Ws.Exception);
				case "As":
				case "Object":
					void* type = cmd == "As" ? TypeNamed(Word(ref rest)) : null;
					void* h = ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, Pocket*, void*, void*>)b["delPockToType"])(sd, V.Parse(rest), type);
					return h == null ? "null" : V.Ref(h) + ": " + Run("GetDesc " + V.Ref(h));
				case "Pock":
					void* ph = V.Handle(Word(ref rest));
					return V.Format(((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, int, Pocket*>)b["delObjectToPock"])(sd, ph, rest == "destroy" ? 1 : 0));
				case "ToString":
					LOCALP* lp = Slot();
					int ok = ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, void*, LOCALP*, int>)b["_ToString"])(sd, V.Handle(rest), null, lp);
					return ok == 0 ? "0" : V.Format(lp->val);
				case "GetDesc":
					byte* buf = (byte*)b.Ws.Alloc(256);
					((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, void*, byte*, int, int, int>)b["GetDesc"])(sd, V.Handle(rest), null, buf, 256, 1);
					return new string((sbyte*)buf);
				case "ReadUnicodeFile":
					string file = Word(ref rest);
					return V.Format(((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, byte*, int, Pocket*>)b["ReadUnicodeFile"])(sd, Text(file), rest == "" ? -1 : int.Parse(rest)));
			}
			throw new ArgumentException("unknown command " + cmd);
		}
	}
}
