/*
 * Drives one shared session with interpreter lines and checks the text each line gives back:
 * making .NET objects, calling methods, reading and setting properties and fields, copying and
 * freeing handles, overload choice, by-reference arguments and errors. The last test also calls
 * the bridge's FindMethodMatch entry point directly. It builds the request for that call in
 * workspace memory and runs the call on the session's thread.
 */
using System;
using Xunit;

namespace Bridge121.Tests
{
	public unsafe class CallsTests : IClassFixture<Session>
	{
		readonly Session s;

		public CallsTests(Session session)
		{
			s = session;
		}

		[Fact]
		public void AStringBuilderIsMadeAppendedToAndReadBack()
		{
			string sb = s.Run("new System.Text.StringBuilder 'abc'");
			s.Run(sb + ".Append 'de'");
			s.Run(sb + ".Append 42");
			// 'abc' with 'de' and the number 42 appended as text gives 'abcde42', seven
			// characters, which the Length check confirms.
			Assert.Equal("'abcde42'", s.Run(sb + ".ToString"));
			Assert.Equal("7", s.Run(sb + ".Length"));
		}

		[Fact]
		public void AnIndexedPropertyIsSetAndRead()
		{
			string sb = s.Run("new System.Text.StringBuilder 'abc'");
			// A property assignment gives an empty result. Index 1 is the second character, so
			// 'abc' becomes 'aXc'.
			Assert.Equal("", s.Run(sb + ".Chars 1 ← 'X'"));
			Assert.Equal("'X'", s.Run(sb + ".Chars 1"));
			Assert.Equal("'aXc'", s.Run(sb + ".ToString"));
		}

		[Fact]
		public void FieldsAreReadAndSetAndStaticMembersReachedThroughTheType()
		{
			string pair = s.Run("new System.ValueTuple`2[System.Int32,System.Int32] 1 2");
			Assert.Equal("", s.Run(pair + ".Item1 ← 5"));
			Assert.Equal("5", s.Run(pair + ".Item1"));
			Assert.StartsWith("3.14159", s.Run("System.Math.PI"));
			Assert.Equal("5", s.Run("System.Math.Max 3 5"));
		}

		[Fact]
		public void ADisposedHandleIsNoLongerInUse()
		{
			string stream = s.Run("new System.IO.MemoryStream");
			// dup gives a second handle to the same stream, which the same check confirms is one
			// object.
			string copy = s.Run("dup " + stream);
			Assert.Equal("1", s.Run("same " + stream + " " + copy));
			// Freeing with dispose disposes the stream and releases the first handle, so inuse
			// then gives 0 and a second free gives -1.
			Assert.Equal("1", s.Run("free " + stream + " dispose"));
			Assert.Equal("0", s.Run("inuse " + stream));
			Assert.Equal("-1", s.Run("free " + stream));
			// The copied handle still reaches the stream, now disposed, so CanRead gives 0.
			Assert.Equal("0", s.Run(copy + ".CanRead"));
		}

		[Fact]
		public void DoubleIsPickedOverSingleAndInt32OverObject()
		{
			// 1.5 as an 8-byte IEEE double is 0x3FF8000000000000, little-endian 0 0 0 0 0 0 248
			// 63. A 4-byte single would give 0 0 192 63, so eight bytes show that the double
			// overload was chosen.
			Assert.Equal("0 0 0 0 0 0 248 63", s.Run("System.BitConverter.GetBytes 1.5"));
			// A rank-0 pocket of element type 4 whose four element bytes hold 100000. The coercion
			// scores for Int32, Object and Boolean are compared against it.
			int[] words = Pockets.Make(4, new int[0], BitConverter.GetBytes(100000));
			fixed (int* w = words)
			{
				Pocket* p = (Pocket*)w;
				Assert.True(Module1.CallCanCoerce(null, p, typeof(int), TypeCode.Int32) > Module1.CallCanCoerce(null, p, typeof(object), TypeCode.Object));
				Assert.True(Module1.CallCanCoerce(null, p, typeof(object), TypeCode.Object) > 0);
				Assert.Equal(0, Module1.CallCanCoerce(null, p, typeof(bool), TypeCode.Boolean));
			}
		}

		[Fact]
		public void AByRefArgumentIsFilledBack()
		{
			s.Run("using bridge121");
			string r = s.Run("new Telsalin.ByRef 0");
			// TryParse returns true, shown as 1, and the parsed 42 is written back into the ByRef
			// handle passed as its out argument.
			Assert.Equal("1", s.Run("System.Int32.TryParse '42' " + r));
			Assert.Equal("42", s.Run(r + ".Value"));
		}

		[Fact]
		public void NoMatchingOverloadIsAnError()
		{
			// Max has no overload that takes three numbers, so the line gives the error. The
			// MissingMethodException text is the last line shown.
			Assert.Equal("EXCEPTION 90", s.Run("System.Math.Max 1 2 3"));
			Assert.StartsWith("System.MissingMethodException", s.Shown[s.Shown.Count - 1]);
			Assert.Equal("EXCEPTION 90", s.Run("new System.Text.StringBuilder (1 2) (3 4) (5 6)"));
		}

		[Fact]
		public void AnExceptionFromTheCalledMethodIsSavedInTheRequest()
		{
			string sb = s.Run("new System.Text.StringBuilder 'abc'");
			Assert.Equal("EXCEPTION 90", s.Run(sb + ".Remove 50 2"));
			// Removing 2 characters at index 50 of a 3-character builder is out of range. Error
			// gives a line whose second word is the exception's handle, and GetDesc describes that
			// handle.
			Assert.StartsWith("System.ArgumentOutOfRangeException", s.Run("GetDesc " + s.Run("Error").Split(' ')[1]));
			// The third word of the IsMember reply is the member's handle. It is used as the
			// request's Method below.
			string[] member = s.Run("IsMember " + sb + " Remove").Split(' ');
			// Workspace Alloc zero-fills, so every request field not set below starts at zero.
			tagNET_FROM_APL* r = (tagNET_FROM_APL*)s.B.Ws.Alloc((uint)sizeof(tagNET_FROM_APL));
			LOCALP* args = (LOCALP*)s.B.Ws.Alloc((uint)sizeof(LOCALP));
			args->val = s.C.V.Parse("50 2");
			r->Thing = s.C.V.Handle(sb);
			r->Method = s.C.V.Handle(member[2]);
			r->Args = args;
			// s.On runs the call on the session's thread, as all calls into the bridge are made.
			s.On(() => ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, tagNET_FROM_APL*, int>)s.B["FindMethodMatch"])(s.B.Sd, r));
			// The direct call fills the request the same way the interpreter line did: 90 in
			// fn_cmd and the exception in obj.
			Assert.Equal(90, r->fn_cmd);
			Assert.StartsWith("System.ArgumentOutOfRangeException", s.Run("GetDesc " + s.C.V.Ref(r->obj)));
		}
	}
}
