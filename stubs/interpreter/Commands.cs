// Stand-in for the interpreter: the commands that call the bridge's slots.
using System;
using System.Text;

namespace Interpreter
{
	public unsafe class Commands
	{
		readonly Bridge b;
		public readonly Values V;

		public Commands(Bridge bridge)
		{
			b = bridge;
			V = new Values(bridge.Ws);
			Run("AV");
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
