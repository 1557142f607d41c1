/*
 * Tests the bridge's reflection commands, which resolve type names to handles, tell namespaces
 * from types, list members and class trees, and check interfaces. The constructor runs "using
 * System.Xml" on the shared Session, so every test sees that assembly loaded. Type asserts that a
 * name resolves and returns the handle text, which later commands take as an argument.
 */
using Xunit;

namespace Bridge121.Tests
{
	public class TypesTests : IClassFixture<Session>
	{
		readonly Session s;

		public TypesTests(Session session)
		{
			s = session;
			s.Run("using System.Xml");
		}

		/// <summary>
		/// IsType answers "1 #..." for a known type. Substring(2) drops the leading "1 ", so the
		/// handle starting with # can be passed on.
		/// </summary>
		string Type(string name)
		{
			string r = s.Run("IsType " + name);
			Assert.StartsWith("1 #", r);
			return r.Substring(2);
		}

		[Fact]
		public void AnAssemblyLoadedByNameResolvesItsTypes()
		{
			// System.Data was never loaded, so its DataTable is not found.
			Assert.Equal("0", s.Run("IsType System.Data.DataTable"));
			Type("System.Xml.XmlDocument");
			// InstallMetaDataForType takes an assembly-qualified name and returns a count that
			// must exceed 100. Afterwards the workspace's type list for System.Xml names
			// XmlDocument.
			Assert.True(int.Parse(s.Run("InstallMetaDataForType System.Xml.XmlDocument, System.Xml")) > 100);
			Assert.Contains("System.Xml.XmlDocument", s.B.Ws.Types["System.Xml"]);
		}

		[Fact]
		public void ANamespaceIsToldFromAType()
		{
			Assert.Equal("1", s.Run("IsNamespace System.Xml"));
			Assert.Equal("1", s.Run("IsNamespace System"));
			Assert.Equal("0", s.Run("IsNamespace System.Xml.XmlDocument"));
			// IsTypeOrNamespace gives 2 for a namespace, 1 for a type and 0 for an unknown name.
			Assert.Equal("2", s.Run("IsTypeOrNamespace System.Collections.Generic"));
			Assert.Equal("1", s.Run("IsTypeOrNamespace System.Text.StringBuilder"));
			Assert.Equal("0", s.Run("IsTypeOrNamespace No.Such.Thing"));
		}

		[Fact]
		public void TheMembersOfATypeAndWhatEachNameIs()
		{
			string doc = Type("System.Xml.XmlDocument");
			string members = s.Run("GetMembers " + doc);
			Assert.Contains("'LoadXml'", members);
			Assert.Contains("'DocumentElement'", members);
			// Property accessors are not listed under their get_ names; only the property name
			// appears.
			Assert.DoesNotContain("get_DocumentElement", members);
			// IsMember replies with two numbers and a handle, or "0 0 null" for an unknown name.
			// The first number is 1 for the methods LoadXml and CreateElement, 2 for the property
			// and 4 for the event.
			Assert.StartsWith("1 3 #", s.Run("IsMember " + doc + " LoadXml"));
			Assert.StartsWith("1 7 #", s.Run("IsMember " + doc + " CreateElement"));
			Assert.StartsWith("2 5 #", s.Run("IsMember " + doc + " DocumentElement"));
			Assert.StartsWith("4 1 #", s.Run("IsMember " + doc + " NodeInserted"));
			Assert.Equal("0 0 null", s.Run("IsMember " + doc + " NoSuchMember"));
			Assert.Equal("32769", s.Run("GetMemberFlags " + doc + " LoadXml"));
			Assert.Equal("0", s.Run("GetMemberFlags " + doc + " MemberwiseClone"));
			Assert.Equal("65", s.Run("GetMemberFlags " + Type("System.Math") + " Max"));
		}

		[Fact]
		public void TheClassTreeOfADerivedType()
		{
			string tree = s.Run("GetClassTree " + Type("System.Xml.XmlDocument"));
			// The tree starts with the type itself and ends with System.Object, each entry in
			// parentheses. Implemented interfaces such as ICloneable appear within it.
			Assert.StartsWith("('System.Xml.XmlDocument') ('System.Xml.XmlNode' ", tree);
			Assert.Contains("'System.ICloneable'", tree);
			Assert.EndsWith("('System.Object')", tree);
		}

		[Fact]
		public void AnUnknownAssemblyIsShownAndLeavesTheListAsItWas()
		{
			// A failed load replies "not loaded" and shows a FileNotFoundException. XmlDocument
			// still resolves afterwards, so the assembly list was left intact.
			Assert.Equal("not loaded", s.Run("using No.Such.Assembly"));
			Assert.StartsWith("System.IO.FileNotFoundException", s.Shown[s.Shown.Count - 1]);
			Type("System.Xml.XmlDocument");
		}

		[Fact]
		public void NestedTypesAndNonPublicMembers()
		{
			string env = s.Run("GetMyType System.Environment");
			string folder = s.Run("GetMyType " + env + " SpecialFolder");
			// The trailing 4 and the word nonpublic are passed on to GetMembers. StringBuilder's
			// private field shows up only when nonpublic is given.
			Assert.Contains("'Desktop'", s.Run("GetMembers " + folder + " 4"));
			string sb = s.Run("GetMyType System.Text.StringBuilder");
			Assert.DoesNotContain("'m_ChunkChars'", s.Run("GetMembers " + sb + " 4"));
			Assert.Contains("'m_ChunkChars'", s.Run("GetMembers " + sb + " 4 nonpublic"));
		}

		[Fact]
		public void InterfaceMembersAndTheirImplementations()
		{
			string cloneable = Type("System.ICloneable");
			string doc = Type("System.Xml.XmlDocument");
			Assert.Equal("1", s.Run("GetTypeFlags " + cloneable));
			Assert.Equal("5", s.Run("IsInterfaceMethod " + cloneable + " Clone"));
			// XmlDocument implements ICloneable.Clone, while XmlReader does not.
			Assert.Equal("1", s.Run("ClassImplementsMember " + doc + " " + cloneable + " Clone"));
			Assert.Equal("0", s.Run("ClassImplementsMember " + Type("System.Xml.XmlReader") + " " + cloneable + " Clone"));
		}
	}
}
