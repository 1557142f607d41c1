using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Interpreter;

namespace Bridge121.Tests
{
	/// <summary>
	/// A bridge started through the interpreter stand-in, for one test class, driven from a thread
	/// of its own as the interpreter drives it (an exception inside .NET must not meet the test
	/// runner's frames on its way); its domain is unloaded at the end.
	/// </summary>
	public unsafe class Session : IDisposable
	{
		public Bridge B;
		public Commands C;

		/// <summary>The text the bridge showed, last line last.</summary>
		public readonly List<string> Shown = new List<string>();

		readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

		public Session()
		{
			Thread t = new Thread(() => { foreach (Action a in work.GetConsumingEnumerable()) a(); });
			t.IsBackground = true;
			t.Start();
			On(() =>
			{
				B = new Bridge(new Workspace(), GetType().Name);
				B.Ws.Output = Shown.Add;
				C = new Commands(B);
				return 0;
			});
		}

		/// <summary>Runs f on the session's thread and gives back what it gives.</summary>
		public T On<T>(Func<T> f)
		{
			T result = default(T);
			string error = null;
			using (ManualResetEventSlim done = new ManualResetEventSlim())
			{
				work.Add(() =>
				{
					try
					{
						result = f();
					}
					catch (Exception e)
					{
						error = e.ToString();
					}
					done.Set();
				});
				done.Wait();
			}
			if (error != null) throw new InvalidOperationException(error);
			return result;
		}

		public string Run(string line)
		{
			return On(() => C.Run(line));
		}

		public void Dispose()
		{
			On(() => B.BinAppDomain());
			work.CompleteAdding();
		}
	}
}
