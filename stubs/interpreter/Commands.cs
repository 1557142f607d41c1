// Stand-in for the interpreter: the commands that call the bridge's slots.
using System;
using System.Text;

namespace Interpreter
{
	public unsafe class Commands
	{
		readonly Bridge b;

		public Commands(Bridge bridge)
		{
			b = bridge;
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
			}
			throw new ArgumentException("unknown command " + cmd);
		}
	}
}
