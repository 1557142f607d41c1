/*
 * Builds a workspace assembly once per class and checks it in two ways: through the session, and
 * through C# run in a separate csharp process that loads the saved file. Exported methods, a
 * property-like field and an event each call back into interpreter functions, which show their
 * calls on the session's Shown list. Base calls, overrides, interface members, saved attributes
 * and the clean-up of old domain files are covered too.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Bridge121.Tests
{
	/// <summary>
	/// A session that exports a class Calculator (an Add method with an attribute, a ToString
	/// override, IComparable's CompareTo, a field and an event) and a class Writer (two overloads
	/// of StringWriter's Write) and saves them to a file.
	/// </summary>
	public class ExportSession : Session
	{
		/// <summary>
		/// A fresh folder under the temp path for each session, so saved files from different runs
		/// never collide.
		/// </summary>
		public readonly string File = Path.Combine(Path.GetTempPath(), "bridge121-" + Guid.NewGuid().ToString("N"), "Calc.dll");

		/// <summary>
		/// The class must be finished before the workspace is saved, and saved before using Calc
		/// makes Calculator and Writer reachable by name.
		/// </summary>
		public ExportSession()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(File));
			Run("def Add Greet changed");
			string ws = Run("workspace Calc " + File);
			string cls = Run("class " + ws + " Calculator Object System.IComparable");
			// The part after the first bar puts ObsoleteAttribute with message 'old' on the
			// method. The part after the second bar puts ParamArrayAttribute on parameter b.
			Run("fn " + ws + " " + cls + " Add 'Int32 Add(Int32 a, Int32 b)' | ('System.ObsoleteAttribute' 'old') | b='System.ParamArrayAttribute'");
			Run("fn " + ws + " " + cls + " Greet 'String ToString()'");
			// The interpreter function Add also backs IComparable's CompareTo.
			Run("fn " + ws + " " + cls + " Add 'Int32 CompareTo(Object other)'");
			Run("field " + ws + " " + cls + " 'Int32 Count'");
			Run("event " + ws + " " + cls + " 'System.EventHandler Changed'");
			Run("finish " + cls);
			string writer = Run("class " + ws + " Writer System.IO.StringWriter");
			// Both Write overloads of Writer go to the one interpreter function Greet.
			Run("fn " + ws + " " + writer + " Greet 'Void Write(Char value)'");
			Run("fn " + ws + " " + writer + " Greet 'Void Write(String value)'");
			Run("finish " + writer);
			Run("save " + ws);
			Run("using Calc");
		}
	}

	public unsafe class ExportTests : IClassFixture<ExportSession>
	{
		readonly ExportSession s;

		public ExportTests(ExportSession session)
		{
			s = session;
		}

		/// <summary>Runs C# in a program of its own (csharp) beside the bridge, with the saved file.</summary>
		string Program(string code)
		{
			// -r loads the bridge and the saved file. Within the -e text each \\\" in these C#
			// literals becomes \", a quote kept inside the double-quoted argument.
			ProcessStartInfo p = new ProcessStartInfo("csharp", "-r:bridge121.dll -r:" + s.File + " -e \"" + code + "\"");
			// Runs from the test's base folder, where the relative bridge121.dll reference
			// resolves.
			p.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
			p.UseShellExecute = false;
			p.RedirectStandardOutput = true;
			using (Process run = Process.Start(p))
			{
				string output = run.StandardOutput.ReadToEnd();
				run.WaitForExit();
				return output.Replace("\r", "");
			}
		}

		[Fact]
		public void AnExportedMethodCallsTheInterpreterAndItsAnswerComesBackAsInt32()
		{
			string c = s.Run("new Calculator");
			s.Shown.Clear();
			Assert.Equal("2", s.Run(c + ".Add 2 3"));
			Assert.Equal("Add 2 3", s.Shown[0]);
			// The separate program prints both the interpreter call Add 2 3 and a result of type
			// Int32 with value 2.
			Assert.Equal("Add 2 3\nSystem.Int32 2\n", Program("var c = new Calculator(); var r = c.Add(2, 3); print(r.GetType() + \\\" \\\" + r);"));
		}

		[Fact]
		public void TheSavedFileHoldsTheTypesSignaturesAndAttributes()
		{
			// Add's parameters are a then b, so GetParameters()[1] is b and carries
			// ParamArrayAttribute. The two True values are exactly one BinaryAttribute on the
			// assembly, and Calculator implementing IComparable.
			Assert.Equal("Int32 Add(Int32, Int32) old System.ParamArrayAttribute True True\n", Program(
				"var t = typeof(Calculator); var m = t.GetMethod(\\\"Add\\\"); " +
				"print(m + \\\" \\\" + ((ObsoleteAttribute)m.GetCustomAttributes(false)[0]).Message + \\\" \\\" + m.GetParameters()[1].GetCustomAttributes(false)[0] + \\\" \\\" + " +
				"(t.Assembly.GetCustomAttributes(typeof(BinaryAttribute), false).Length == 1) + \\\" \\\" + typeof(IComparable).IsAssignableFrom(t));"));
		}

		[Fact]
		public void AnOverrideOfAVirtualBaseMethodRunsInTheInterpreter()
		{
			string c = s.Run("new Calculator");
			s.Shown.Clear();
			Assert.Equal("'Greet'", s.Run(c + ".ToString"));
			Assert.Equal("Greet ⍬", s.Shown[0]);
			// The $BASE prefix reaches Object's ToString, which gives the type name and not
			// Greet's answer.
			Assert.StartsWith("'Calculator'", s.Run(c + ".$BASEToString"));
		}

		[Fact]
		public void ABaseCallRunsTheBaseOverloadThatTheArgumentsFit()
		{
			string w = s.Run("new Writer");
			string[] member = s.Run("IsMember " + w + " Write").Split(' ');
			LOCALP* args = (LOCALP*)s.B.Ws.Alloc((uint)sizeof(LOCALP));
			args->val = s.C.V.Parse("'x'");
			// The assertion on ToString shows StringWriter's own Write stored the 'x'. The return
			// value 0 is checked as well.
			Assert.Equal(0, s.On(() => ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, void*, LOCALP*, int, int>)s.B["CallMethod"])(s.B.Sd, s.C.V.Handle(w), s.C.V.Handle(member[2]), args, 1)));
			Assert.Equal("1⍴'x'", s.Run(w + ".ToString"));
		}

		[Fact]
		public void AFieldIsReadAndWrittenThroughTheTriggers()
		{
			string c = s.Run("new Calculator");
			s.Shown.Clear();
			Assert.Equal("", s.Run(c + ".Count ← 5"));
			Assert.Equal("5", s.Run(c + ".Count"));
			// Each access runs the interpreter: the write shows Count ← 5, and the read shows
			// Count.
			Assert.Equal(new[] { "Count ← 5", "Count" }, s.Shown.ToArray());
		}

		[Fact]
		public void AnEventIsAddedAndRaised()
		{
			string c = s.Run("new Calculator");
			Assert.Equal("1", s.Run("on " + c + " Changed changed"));
			string empty = s.Run("System.EventArgs.Empty");
			s.Shown.Clear();
			// raise passes the calculator as sender and EventArgs.Empty as the arguments, and the
			// hooked function changed is called.
			Assert.Equal("0", s.Run("raise " + c + " Changed " + c + " " + empty));
			Assert.StartsWith("changed #", s.Shown[s.Shown.Count - 1]);
		}

		[Fact]
		public void DeleteOldRemovesOnlyTheOldDomainFiles()
		{
			string dir = Path.GetDirectoryName(s.File);
			// A file named like an old domain file beside the saved assembly. Only it is to be
			// removed.
			File.WriteAllText(Path.Combine(dir, "ws_ad_1telsalin120.dll"), "old");
			ToTelsalin.DeleteOld(dir);
			Assert.False(File.Exists(Path.Combine(dir, "ws_ad_1telsalin120.dll")));
			Assert.True(File.Exists(s.File));
		}

		[Fact]
		public void TheClassImplementsTheInterfaceThroughTheInterpreter()
		{
			string c = s.Run("new Calculator");
			string comparable = s.Run("Cast System.IComparable " + c).Split(':')[0];
			s.Shown.Clear();
			Assert.Equal("7", s.Run(comparable + ".CompareTo 7"));
			// CompareTo through the IComparable cast runs Add, the function that backs it, with
			// the single argument 7.
			Assert.Equal("Add 7", s.Shown[0]);
		}
	}
}
