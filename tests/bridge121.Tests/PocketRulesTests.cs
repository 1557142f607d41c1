/*
 * Checks, without a session, the bridge's rules for reading hand-built pockets. It covers boolean
 * bit order, a one-element pocket standing for any index, null and chained wrappers that lead to
 * no function, and rank-2 filling order.
 */
using System;
using Xunit;

namespace Bridge121.Tests
{
	public unsafe class PocketRulesTests
	{
		[Fact]
		public void NthintReadsBooleansMostSignificantBitFirst()
		{
			// Ten booleans 1000000000 1 ... : byte 0 = 0x80, byte 1 = 0x20 sets element 10.
			int[] words = Pockets.Make(1, new[] { 11 }, new byte[] { 0x80, 0x20 });
			fixed (int* w = words)
			{
				Pocket* p = (Pocket*)w;
				Assert.Equal(1, Module1.nthint(p, 0, -1));
				Assert.Equal(0, Module1.nthint(p, 1, -1));
				Assert.Equal(1, Module1.nthint(p, 10, -1));
				// Index 11 lies past the 11 elements, so nthint gives the -1 default.
				Assert.Equal(-1, Module1.nthint(p, 11, -1));
			}
		}

		[Fact]
		public void NthintTakesASingleElementAsAScalar()
		{
			int[] words = Pockets.Make(3, new[] { 1 }, Pockets.Int16s(-7));
			fixed (int* w = words)
			{
				// A one-element pocket acts as a scalar, so index 5 gives its -7 rather than the
				// 99 default.
				Assert.Equal(-7, Module1.nthint((Pocket*)w, 5, 99));
			}
		}

		[Fact]
		public void AWrapperChainEndingInNoPocketIsNoFunction()
		{
			Assert.True(Module1._IsFunction(null) == null);
			// A hand-written three-word block in place of Make's output. Like null, it must give
			// no function.
			int[] words = { 0, 9, 5 };
			fixed (int* w = words)
			{
				Assert.True(Module1._IsFunction((Pocket*)w) == null);
			}
		}

		[Fact]
		public void FillArrayWalksARank2PocketInRowMajorOrder()
		{
			int[] words = Pockets.Make(3, new[] { 2, 3 }, Pockets.Int16s(1, 2, 3, -4, 5, 6));
			int[,] array = new int[2, 3];
			fixed (int* w = words)
			{
				Module1.APLINTGFillArrayInt32(null, (Pocket*)w, typeof(int[,]), array);
			}
			// Row-major order fills row 0 with the first three values. The -4 landing at [1,0]
			// shows the 16-bit elements are read signed.
			Assert.Equal(new[,] { { 1, 2, 3 }, { -4, 5, 6 } }, array);
		}
	}
}
