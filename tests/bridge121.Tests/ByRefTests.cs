using System;
using System.Reflection;
using Telsalin;
using Xunit;

namespace Bridge121.Tests
{
	public class ByRefTests
	{
		static ByRef Make(Type type, object original, uint flags)
		{
			ByRef r = new ByRef();
			BindingFlags f = BindingFlags.Instance | BindingFlags.NonPublic;
			typeof(ByRef).GetField("_type", f).SetValue(r, type);
			typeof(ByRef).GetField("_original", f).SetValue(r, original);
			typeof(ByRef).GetField("_flags", f).SetValue(r, flags);
			return r;
		}

		[Fact]
		public void ValueIsConvertedToTheDeclaredValueType()
		{
			ByRef r = Make(typeof(double), null, 0);
			r.Value = 3;
			Assert.IsType<double>(r.Value);
			Assert.Equal(3.0, r.Value);
		}

		[Fact]
		public void AValueThatCannotBeConvertedRaisesByRefException()
		{
			ByRef r = Make(typeof(int), null, 0);
			Assert.Throws<ByRefException>(() => r.Value = "not a number");
		}

		[Fact]
		public void AnArrayArgumentIsUpdatedInPlaceAndRejectsNull()
		{
			int[] original = { 1, 2, 3 };
			ByRef r = Make(typeof(int[]), original, 4);
			r.Value = new[] { 7, 8 };
			Assert.Equal(new[] { 7, 8, 3 }, original);
			Assert.Throws<ByRefException>(() => r.Value = null);
		}
	}
}
