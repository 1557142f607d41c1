/*
 * Checks, through one shared session, enumerating collections, operators between objects reached
 * by handles, sorting handles, filling and reading a DataTable, and the bridge's stack sections.
 * Several tests end with a failing case. There the operation still gives a plain answer, and the
 * exception's text is the last line shown.
 */
using Xunit;

namespace Bridge121.Tests
{
	public class CollectionsTests : IClassFixture<Session>
	{
		readonly Session s;

		public CollectionsTests(Session session)
		{
			s = session;
			// DataTable lives in System.Data. That namespace is brought into use once, when the
			// fixture builds this class.
			s.Run("using System.Data");
		}

		[Fact]
		public void AListIsEnumeratedOneByOneAndWhole()
		{
			string list = s.Run("new System.Collections.Generic.List`1[System.Int32]");
			s.Run(list + ".Add 10");
			s.Run(list + ".Add 20");
			string e = s.Run("each " + list);
			Assert.Equal("10", s.Run("next " + e));
			Assert.Equal("20", s.Run("next " + e));
			Assert.Equal("end", s.Run("next " + e));
			// all is given a fresh enumerator, because e has already reached its end.
			Assert.Equal("10 20", s.Run("all " + s.Run("each " + list)));
		}

		[Fact]
		public void AnEnumeratorThatThrowsPartWayGivesWhatCameBeforeAndShowsTheError()
		{
			string list = s.Run("new System.Collections.Generic.List`1[System.Int32]");
			s.Run(list + ".Add 1");
			string e = s.Run("each " + list);
			Assert.Equal("1", s.Run("next " + e));
			// Adding to a List changes it under a live enumerator, so the next move throws
			// InvalidOperationException. Only the 1 already taken came before the throw, and next
			// consumed it, so all gets nothing and gives the empty ⍬.
			s.Run(list + ".Add 2");
			Assert.Equal("⍬", s.Run("all " + e));
			Assert.StartsWith("System.InvalidOperationException", s.Shown[s.Shown.Count - 1]);
		}

		[Fact]
		public void TwoTimeSpansAreAddedAndCompared()
		{
			string a = s.Run("System.TimeSpan.FromMinutes 90"), b = s.Run("System.TimeSpan.FromMinutes 30");
			string sum = s.Run("op " + a + " + " + b);
			Assert.Equal("120", s.Run(sum + ".TotalMinutes"));
			Assert.Equal("1", s.Run("op " + b + " < " + a));
			// mop applies a one-argument operator. Negating 90 minutes gives ¯90, written with the
			// interpreter's high minus.
			Assert.Equal("¯90", s.Run(s.Run("mop - " + a) + ".TotalMinutes"));
			// TimeSpan defines no multiplication of one TimeSpan by another, so × finds no
			// operator.
			Assert.Equal("no operator", s.Run("op " + a + " × " + b));
		}

		[Fact]
		public void EnumFlagsAreCombinedOnlyWithinOneEnumType()
		{
			// Cast gives a handle, a colon, then more text; only the handle is kept.
			// FileAttributes ReadOnly is 1 and Hidden is 2, so their ∨ is 3.
			string hidden = s.Run("Cast System.IO.FileAttributes 2").Split(':')[0];
			string readOnly = s.Run("Cast System.IO.FileAttributes 1").Split(':')[0];
			Assert.Equal("3", s.Run("op " + hidden + " ∨ " + readOnly));
			string monday = s.Run("Cast System.DayOfWeek 1").Split(':')[0];
			// Hidden is a FileAttributes and Monday a DayOfWeek; no or-operator takes one of each.
			Assert.Equal("no operator", s.Run("op " + hidden + " ∨ " + monday));
		}

		[Fact]
		public void HandlesAreSortedByTheirObjectsOperatorsBothWays()
		{
			string a = s.Run("System.TimeSpan.FromMinutes 3"), b = s.Run("System.TimeSpan.FromMinutes 1"), c = s.Run("System.TimeSpan.FromMinutes 2");
			// The objects are 3, 1 and 2 minutes, so ascending order is b c a. down reverses it to
			// a c b.
			Assert.Equal(b + " " + c + " " + a, s.Run("sort " + a + " " + b + " " + c));
			Assert.Equal(a + " " + c + " " + b, s.Run("sort " + a + " " + b + " " + c + " down"));
			string list = s.Run("new System.Collections.ArrayList");
			// ArrayList defines no comparison operators, so even a list against itself cannot be
			// sorted.
			Assert.Equal("no operator", s.Run("sort " + list + " " + list));
		}

		[Fact]
		public void ADataTableIsFilledAndReadBack()
		{
			string table = s.Run("new System.Data.DataTable");
			string columns = s.Run(table + ".Columns");
			s.Run(columns + ".Add 'Name'");
			s.Run(columns + ".Add 'Age' " + s.Run("System.Type.GetType 'System.Int32'"));
			// Two columns and no rows give an empty 0-by-2 matrix.
			Assert.Equal("0 2⍴⍬", s.Run("gettable " + table));
			Assert.Equal("2", s.Run("settable " + table + " 2 2⍴'Ann' 30 'Bob' 41"));
			// With the extra 1 the column names come first as a row, so two data rows read back as
			// 3 rows.
			Assert.Equal("3 2⍴'Name' 'Age' 'Ann' 30 'Bob' 41", s.Run("gettable " + table + " 1"));
			// replace leaves only the one new row, and the 1 counts the rows written. A null cell
			// reads back as null.
			Assert.Equal("1", s.Run("settable " + table + " replace 1 2⍴'Cy' null"));
			Assert.Equal("1 2⍴'Cy' null", s.Run("gettable " + table));
		}

		[Fact]
		public void ASortOrATableFillThatThrowsShowsTheErrorAndGivesWhatItDid()
		{
			string version = s.Run("System.Version.Parse '1.2'"), builder = s.Run("new System.Text.StringBuilder");
			// The ArgumentException is raised while comparing a Version with a StringBuilder. sort
			// still gives its plain no-operator answer.
			Assert.Equal("no operator", s.Run("sort " + version + " " + builder));
			Assert.StartsWith("System.ArgumentException", s.Shown[s.Shown.Count - 1]);
			string table = s.Run("new System.Data.DataTable");
			string columns = s.Run(table + ".Columns");
			s.Run(columns + ".Add 'Name'");
			s.Run(columns + ".Add 'Score' " + s.Run("System.Type.GetType 'System.Double'"));
			// 'notanumber' cannot go into the Double column. It is in the first row, so the count
			// of rows written is 0.
			Assert.Equal("0", s.Run("settable " + table + " 2 2⍴'Bad' 'notanumber' 'Ann' 1"));
			Assert.StartsWith("TelsalinNoConversionException", s.Shown[s.Shown.Count - 1]);
		}

		[Fact]
		public void StackSectionsRunFromOneEntryIntoTheBridgeToTheNext()
		{
			// Section 0 is the bridge's own entry that reports the sections. Section 1 reaches
			// back to the interpreter's Run.
			Assert.Equal("'ToTelsalinDelegates.GetNthStackSection'", s.Run("stack 0"));
			Assert.Contains("'Interpreter.Commands.Run'", s.Run("stack 1"));
			// There are fewer than ten sections, so index 9 finds no pocket.
			Assert.Equal("(no pocket)", s.Run("stack 9"));
		}
	}
}
