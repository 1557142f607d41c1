/*
 * Hooks interpreter functions to .NET events and delegates through one shared session. It checks
 * what the hooked function is called with, how a delegate's result comes back, and how unhooking,
 * unknown names, failing callbacks and explicit raising behave.
 */
using Xunit;

namespace Bridge121.Tests
{
	public class EventsTests : IClassFixture<Session>
	{
		readonly Session s;

		public EventsTests(Session session)
		{
			s = session;
			s.Run("using System");
			// Defines changed and twice, the interpreter functions the events and delegates below
			// call by name.
			s.Run("def changed twice");
		}

		string Collection()
		{
			// The generic argument is written in double brackets with its assembly name, giving
			// ObservableCollection<string>.
			return s.Run("new System.Collections.ObjectModel.ObservableCollection`1[[System.String,mscorlib]]");
		}

		[Fact]
		public void AnAddedItemCallsTheHookedFunctionWithTheSenderAndTheEventArgs()
		{
			string c = Collection();
			Assert.Equal("1", s.Run("NameIsEvent " + c + " CollectionChanged"));
			Assert.Equal("1", s.Run("on " + c + " CollectionChanged changed"));
			s.Shown.Clear();
			s.Run(c + ".Add 'x'");
			Assert.Single(s.Shown);
			// The single shown line reads: function name, sender handle, event-args handle.
			string[] call = s.Shown[0].Split(' ');
			Assert.Equal("changed", call[0]);
			Assert.Equal("1", s.Run("same " + c + " " + call[1]));
			Assert.Equal("System.Collections.Specialized.NotifyCollectionChangedEventArgs", s.Run("GetDesc " + call[2]).Split(':')[0]);
			// NewItems holds the added 'x'. A one-character string reads back as the 1-element
			// vector 1⍴'x'.
			Assert.Equal("1⍴'x'", s.Run(s.Run(call[2] + ".NewItems") + ".Item 0"));
		}

		[Fact]
		public void ADelegateWithAResultGetsTheFunctionsResult()
		{
			// A Func<int,int> backed by the interpreter function twice. Invoke 21 gives 21 back,
			// and the call shows as twice 21.
			string f = s.Run("new System.Func`2[System.Int32,System.Int32] (0 0 'twice')");
			Assert.Equal("21", s.Run(f + ".Invoke 21"));
			Assert.Equal("twice 21", s.Shown[s.Shown.Count - 1]);
		}

		[Fact]
		public void RemoveAllEventsStopsTheCalls()
		{
			string c = Collection();
			s.Run("on " + c + " CollectionChanged changed");
			Assert.Equal("1", s.Run("off " + c));
			s.Shown.Clear();
			s.Run(c + ".Add 'y'");
			Assert.Empty(s.Shown);
			// With the handlers removed the collection still takes the item, so Count is 1.
			Assert.Equal("1", s.Run(c + ".Count"));
		}

		[Fact]
		public void AnUnknownEventNameHooksNothing()
		{
			Assert.Equal("0", s.Run("on " + Collection() + " NoSuchEvent changed"));
		}

		[Fact]
		public void ACallbackThatFailsRaisesTheInterpretersErrorInDotNet()
		{
			string f = s.Run("new System.Func`2[System.Int32,System.Int32] (0 0 'undefined')");
			// No function is named undefined, so Workspace.Call gets zero from Function and
			// returns 6. Inside .NET that becomes an exception whose text mentions error 6, and
			// the line gives EXCEPTION 90.
			Assert.Equal("EXCEPTION 90", s.Run(f + ".Invoke 1"));
			Assert.Contains("error 6", s.Shown[s.Shown.Count - 1]);
		}

		[Fact]
		public void RaiseEventRunsTheObjectsOnMethod()
		{
			string c = Collection();
			s.Run("on " + c + " CollectionChanged changed");
			// 4 is Reset in NotifyCollectionChangedAction. Reset event args need no item list.
			string reset = s.Run("Cast System.Collections.Specialized.NotifyCollectionChangedAction 4").Split(':')[0];
			string args = s.Run("new System.Collections.Specialized.NotifyCollectionChangedEventArgs " + reset);
			s.Shown.Clear();
			// raise gives 0 and runs the collection's own raising method, so the hooked function
			// changed is called.
			Assert.Equal("0", s.Run("raise " + c + " CollectionChanged " + args));
			Assert.StartsWith("changed", s.Shown[0]);
		}
	}
}
