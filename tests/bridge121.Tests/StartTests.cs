/*
 * Checks the bridge's start-up and teardown. Each test builds a Bridge over a new Workspace under
 * its own name and drives it through Commands. Each test ends with BinAppDomain, which returns 1
 * the first time and 0 when repeated, as the first test shows.
 */
using System;
using System.Threading;
using Interpreter;
using Xunit;

namespace Bridge121.Tests
{
	public unsafe class StartTests
	{
		[Fact]
		public void InitBridgeGivesATableOfTheSlotsAndBinAppDomainEndsIt()
		{
			Bridge b = new Bridge(new Workspace(), "START");
			Commands c = new Commands(b);
			Assert.Equal(82, b.SlotCount);
			Assert.Equal("1", c.Run("Compact"));
			Assert.Equal("0", c.Run("CheckThreadAbort"));
			Assert.Equal("1", c.Run("BridgeStop"));
			Assert.Equal(1, b.BinAppDomain());
			Assert.Equal(0, b.BinAppDomain());
		}

		[Fact]
		public void SetThunksKeepsTheTableTheInterpreterHolds()
		{
			Bridge b = new Bridge(new Workspace(), "RESET");
			Commands c = new Commands(b);
			// From a thread that then ends, so that no stale word on a stack keeps the old delegates.
			Thread t = new Thread(() => c.Run("SetThunks"));
			t.Start();
			t.Join();
			// Three rounds of collecting and finalizing give the delegates that were dropped with
			// the thread's stack a chance to be reclaimed. The later SetThunks, Compact and
			// CheckThreadAbort calls then run against a table that has been through collection.
			for (int i = 0; i < 3; i++)
			{
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}
			Assert.Equal("ok", c.Run("SetThunks"));
			Assert.Equal("1", c.Run("Compact"));
			Assert.Equal("0", c.Run("CheckThreadAbort"));
			Assert.Equal(1, b.BinAppDomain());
		}

		[Fact]
		public void ASavedDelegateGivesAWorkingTableInTheCallersDomain()
		{
			Bridge b = new Bridge(new Workspace(), "SAVED");
			Commands c = new Commands(b);
			// GetDelegate answers with text that begins "table". Compact and BinAppDomain then
			// show that the bridge still works and shuts down afterwards.
			Assert.StartsWith("table", c.Run("GetDelegate"));
			Assert.Equal("1", c.Run("Compact"));
			Assert.Equal(1, b.BinAppDomain());
		}
	}
}
