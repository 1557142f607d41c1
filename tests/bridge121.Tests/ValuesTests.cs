/*
 * Tests how values cross between the interpreter's arrays and .NET objects. RoundTrip sends a
 * value, optionally forced to a type with As, reads it back with Pock, and the tests compare the
 * .NET type name and the formatted value. Other tests call bridge entry points directly through
 * unmanaged function pointers looked up by name on the Bridge, passing its Sd pointer first.
 */
using System;
using Interpreter;
using Xunit;

namespace Bridge121.Tests
{
	public unsafe class ValuesTests : IClassFixture<Session>
	{
		readonly Session s;

		public ValuesTests(Session session)
		{
			s = session;
		}

		/// <summary>
		/// The reply is split on colons. The text before the first colon is the handle given to
		/// Pock, and the text after the first ": " up to the next colon is the type name. The
		/// result reads as the type, a space, then the value.
		/// </summary>
		string RoundTrip(string type, string value)
		{
			string sent = s.Run((type == null ? "Object " : "As " + type + " ") + value);
			return sent.Substring(sent.IndexOf(": ") + 2).Split(':')[0] + " " + s.Run("Pock " + sent.Split(':')[0]);
		}

		[Fact]
		public void SimpleValuesGoEachWay()
		{
			Assert.Equal("System.Double 3", RoundTrip("System.Double", "3"));
			Assert.Equal("System.Int32 ¯7", RoundTrip("System.Int32", "¯7"));
			Assert.Equal("System.Double 2.5", RoundTrip(null, "2.5"));
			// Forcing System.Object lets the bridge pick the type, and ¯7 comes back as Int16.
			Assert.Equal("System.Int16 ¯7", RoundTrip("System.Object", "¯7"));
		}

		[Fact]
		public void ARank2ArrayKeepsItsShapeAndType()
		{
			Assert.Equal("System.Int16[,] 2 3⍴1 2 3 ¯4 5 6", RoundTrip("System.Int16[,]", "2 3⍴1 2 3 ¯4 5 6"));
			// Without a type, a 2 by 2 character matrix becomes a rank-2 Char array.
			Assert.Equal("System.Char[,] 2 2⍴'abcd'", RoundTrip(null, "2 2⍴'abcd'"));
			Assert.Equal("System.Double[,,] 2 1 2⍴1 2 3 4", RoundTrip("System.Double[,,]", "2 1 2⍴1 2 3 4"));
		}

		[Fact]
		public void ANestedVectorGoesElementByElement()
		{
			// A mixed nested vector becomes Object[], with each element converted on its own.
			Assert.Equal("System.Object[] (1 2) 'ab' 3", RoundTrip(null, "(1 2) 'ab' 3"));
			Assert.Equal("System.String[] 'ab' 'cd'", RoundTrip("System.String[]", "'ab' 'cd'"));
		}

		[Fact]
		public void StringsInEachCharacterWidth()
		{
			Assert.Equal("System.String 'héllo'", RoundTrip(null, "'héllo'"));
			Assert.Equal("System.String 'a⍴b'", RoundTrip(null, "'a⍴b'"));
			// The last string holds a character outside the Basic Multilingual Plane, which a .NET
			// string stores as a surrogate pair.
			Assert.Equal("System.String 'a𝔸b'", RoundTrip(null, "'a𝔸b'"));
			// One-byte characters taken as code points (element type 7), which typed input never makes.
			int[] words = Pockets.Make(7, new[] { 3 }, new byte[] { 0x41, 0xE9, 0x42 });
			// The words are pinned so that their address stays fixed while ARRAYToObject reads
			// them.
			fixed (int* w = words)
			{
				Assert.Equal("AéB", Telsalin.APs.ARRAYToObject(IntPtr.Zero, (IntPtr)w, typeof(string)));
			}
		}

		[Fact]
		public void AnObjectReferenceGivesBackTheSameObject()
		{
			string first = s.Run("As System.Int32[] 1 2 3").Split(':')[0];
			// Wrapping an existing handle with Object yields a second handle. The Equality entry
			// returns 1 for the pair.
			string second = s.Run("Object " + first).Split(':')[0];
			void* a = s.C.V.Handle(first), b = s.C.V.Handle(second);
			Assert.Equal(1, ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, void*, int>)s.B["Equality"])(s.B.Sd, a, b));
		}

		[Fact]
		public void OneByteCharactersGoThroughTheAvTable()
		{
			// After "AV 200 ⍴", the parsed 'a⍴' keeps ATYP 0. Its second byte reads back as 200,
			// and it still formats as 'a⍴', so ⍴ passes through the table at that position.
			s.Run("AV 200 ⍴");
			Pocket* p = s.C.V.Parse("'a⍴'");
			Assert.Equal(0, p->Type.ATYP);
			void* h = ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, Pocket*, void*, void*>)s.B["delPockToType"])(s.B.Sd, p, null);
			Pocket* back = ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, int, Pocket*>)s.B["delObjectToPock"])(s.B.Sd, h, 1);
			Assert.Equal(0, back->Type.ATYP);
			Assert.Equal(200, ((byte*)(back->data + 1))[1]);
			Assert.Equal("'a⍴'", s.C.V.Format(back));
			Assert.Equal("System.Char[,] 2 2⍴'a⍴bc'", RoundTrip(null, "2 2⍴'a⍴bc'"));
		}

		[Fact]
		public void ScalarsAndEmptyArraysKeepTheirRank()
		{
			// An empty vector keeps rank 1 as Int32[], and an empty string stays a String rather
			// than becoming an array.
			Assert.Equal("System.Int32[] ⍬", RoundTrip("System.Int32[]", "⍬"));
			Assert.Equal("System.Boolean[] 1 0 1", RoundTrip(null, "1 0 1"));
			Assert.Equal("System.String ''", RoundTrip("System.String", "''"));
		}

		[Fact]
		public void ATypeThatDoesNotFitIsKeptAsTheInterpretersError()
		{
			// A DateTime cannot be made from 5, so As returns null. Error then begins with 90 and
			// a handle whose description names TelsalinNoConversionException.
			Assert.Equal("null", s.Run("As System.DateTime 5"));
			Assert.StartsWith("90 #", s.Run("Error"));
			Assert.StartsWith("TelsalinNoConversionException", s.Run("GetDesc " + s.Run("Error").Split(' ')[1]));
		}
	}
}
