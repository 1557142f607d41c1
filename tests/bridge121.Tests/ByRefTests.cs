/*
 * Tests the by-reference holder on its own, without a session. A value written to it is converted
 * to the type of the value it was made with. An array it was made with is overwritten in place.
 */
using System;
using Telsalin;
using Xunit;

namespace Bridge121.Tests
{
	public class ByRefTests
	{
		[Fact]
		public void ValueIsConvertedToTheTypeItStartedWith()
		{
			ByRef r = new ByRef(0.0);
			r.Value = 3;
			Assert.IsType<double>(r.Value);
			Assert.Equal(3.0, r.Value);
		}

		[Fact]
		public void AValueThatCannotBeConvertedRaisesByRefException()
		{
			ByRef r = new ByRef(0);
			Assert.Throws<ByRefException>(() => r.Value = "not a number");
		}

		[Fact]
		public void AnArrayArgumentIsUpdatedInPlaceAndRejectsNull()
		{
			int[] original = { 1, 2, 3 };
			ByRef r = new ByRef(original);
			// Two values over three: 7 and 8 replace the first two elements and the 3 stays, so
			// the caller's array keeps its length.
			r.Value = new[] { 7, 8 };
			Assert.Equal(new[] { 7, 8, 3 }, original);
			Assert.Throws<ByRefException>(() => r.Value = null);
		}
	}
}
