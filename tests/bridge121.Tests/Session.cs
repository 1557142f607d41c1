using System;
using Interpreter;

namespace Bridge121.Tests
{
	/// <summary>
	/// A bridge started through the interpreter stand-in, for one test class; its domain is
	/// unloaded at the end.
	/// </summary>
	public unsafe class Session : IDisposable
	{
		public readonly Bridge B;
		public readonly Commands C;

		public Session()
		{
			B = new Bridge(new Workspace(), GetType().Name);
			C = new Commands(B);
		}

		public string Run(string line)
		{
			return C.Run(line);
		}

		public void Dispose()
		{
			B.BinAppDomain();
		}
	}
}
