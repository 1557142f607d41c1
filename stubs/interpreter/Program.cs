// Stand-in for the interpreter, the host program that loads the bridge (the interpreter itself is
// not part of this project). It maps a workspace, starts the bridge with InitBridge and then
// drives it through the thunk table from commands typed one a line.
using System;
using System.Text;

namespace Interpreter
{
	public static unsafe class Program
	{
		static Commands served;

		/// <summary>
		/// Started by an exported class in a program of its own: the interpreter runs the workspace
		/// the class's assembly carries and serves its calls, from this domain.
		/// </summary>
		public static void Serve(string name, byte[] workspace)
		{
			Workspace ws = new Workspace();
			served = new Commands(new Bridge(ws, name));
			foreach (string line in Encoding.UTF8.GetString(workspace).Split('\n'))
				if (line.Trim().Length > 0) served.Run(line.Trim());
			Bridge.Host("GetDelegateThunks", (IntPtr)ws.Interfaces);
		}

		public static int Main(string[] args)
		{
			Workspace ws = new Workspace();
			Bridge b = new Bridge(ws, args.Length > 0 ? args[0] : "CLEAR WS");
			Console.WriteLine("bridge started: {0} slots", b.SlotCount);
			Commands c = new Commands(b);
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0) continue;
				if (line == ")off") break;
				try
				{
					Console.WriteLine(c.Run(line));
				}
				catch (Exception e)
				{
					Console.WriteLine("error: " + (e.InnerException ?? e).Message);
				}
			}
			Console.WriteLine("BinAppDomain: {0}", b.BinAppDomain());
			return 0;
		}
	}
}
