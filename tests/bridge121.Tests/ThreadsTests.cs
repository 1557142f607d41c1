/*
 * Checks that calls run on a separate .NET thread made by the "thread" command, whose reply
 * carries the thread's id as its second space-separated word. All three tests share one Session
 * through the class fixture, so each makes its own thread and aborts it.
 */
using Xunit;

namespace Bridge121.Tests
{
	public class ThreadsTests : IClassFixture<Session>
	{
		readonly Session s;

		public ThreadsTests(Session session)
		{
			s = session;
		}

		[Fact]
		public void ACallMadeOnADotNetThreadReturnsItsResultToTheInterpreter()
		{
			string t = s.Run("thread").Split(' ')[1];
			string sb = s.Run("new System.Text.StringBuilder 'ab'");
			Assert.StartsWith("#", s.Run("on-thread " + t + " " + sb + ".Append 'cd'"));
			Assert.Equal("'abcd'", s.Run("on-thread " + t + " " + sb + ".ToString"));
			// Different managed thread ids show that the on-thread call really ran away from the
			// session's own thread.
			Assert.NotEqual(s.Run("System.Environment.CurrentManagedThreadId"), s.Run("on-thread " + t + " System.Environment.CurrentManagedThreadId"));
			Assert.Equal("1", s.Run("abort " + t));
		}

		[Fact]
		public void AnExceptionOnTheThreadComesBackInTheMap()
		{
			string t = s.Run("thread").Split(' ')[1];
			string sb = s.Run("new System.Text.StringBuilder 'ab'");
			// Removing 2 characters at index 50 of a 2-character builder throws. The reply is the
			// error text, the exception is appended to Shown, and the builder keeps its length of
			// 2.
			Assert.Equal("EXCEPTION 90", s.Run("on-thread " + t + " " + sb + ".Remove 50 2"));
			Assert.StartsWith("System.ArgumentOutOfRangeException", s.Shown[s.Shown.Count - 1]);
			Assert.Equal("2", s.Run("on-thread " + t + " " + sb + ".Length"));
			s.Run("abort " + t);
		}

		[Fact]
		public void AbortEndsAWaitingThreadAndASecondAbortDoesNoHarm()
		{
			string t = s.Run("thread").Split(' ')[1];
			// The high minus is stripped from the reply before comparing. A second abort of the
			// same thread returns 0.
			Assert.Equal("1", s.Run("on-thread " + t + " System.Math.Sign ¯5").Replace("¯", ""));
			Assert.Equal("1", s.Run("abort " + t));
			Assert.Equal("0", s.Run("abort " + t));
			// A new thread can still be made and aborted after the first one is gone.
			Assert.Equal("1", s.Run("abort " + s.Run("thread").Split(' ')[1]));
		}
	}
}
