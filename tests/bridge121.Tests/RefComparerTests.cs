/*
 * Sorts indices by calling the objects' own op_LessThan and op_GreaterThan. Equal objects compare
 * as 0.
 */
using System;
using Telsalin;
using Xunit;

namespace Bridge121.Tests
{
	public class RefComparerTests
	{
		[Fact]
		public void SortsIndicesByTheObjectsOwnOperators()
		{
			object[] refs = { TimeSpan.FromHours(3), TimeSpan.FromHours(1), TimeSpan.FromHours(2), TimeSpan.FromHours(1) };
			RefComparer c = new RefComparer(refs, typeof(TimeSpan).GetMethod("op_LessThan"), typeof(TimeSpan).GetMethod("op_GreaterThan"));
			int[] order = { 0, 1, 2, 3 };
			Array.Sort(order, c);
			Assert.Equal(1.0, ((TimeSpan)refs[order[0]]).TotalHours);
			Assert.Equal(1.0, ((TimeSpan)refs[order[1]]).TotalHours);
			// Indices 1 and 3 both hold one hour, so only their values are checked for the first
			// two places, then 2 hours (index 2) and 3 hours (index 0).
			Assert.Equal(new[] { 2, 0 }, new[] { order[2], order[3] });
			Assert.Equal(0, c.Compare(1, 3));
		}
	}
}
