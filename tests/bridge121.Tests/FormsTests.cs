/*
 * Checks hosting Windows Forms controls in a container, and adding the support entry to .NET
 * Framework's machine.config files. The configuration tests build a fake installation under the
 * temp path and point NETFRAMEWORK_INSTALLROOT at it.
 */
using System;
using System.IO;
using Xunit;

namespace Bridge121.Tests
{
	public class FormsTests : IClassFixture<Session>
	{
		readonly Session s;

		public FormsTests(Session session)
		{
			s = session;
			s.Run("using System.Windows.Forms,System.Drawing");
		}

		[Fact]
		public void AHostedControlKeepsTheSizeOfItsContainer()
		{
			// The reply's first word is the container handle and its second the control handle.
			// resize uses the first and Text the second.
			string[] loaded = s.Run("control System.Windows.Forms.Button").Split(' ');
			s.Run(loaded[1] + ".Text ← 'Press me'");
			string[] shown = s.Run("resize " + loaded[0] + " 300 120").Split(' ');
			// After resize the reply gives the new width and height, the word handle, and a window
			// handle that must not be 0.
			Assert.Equal(new[] { "300", "120", "handle" }, new[] { shown[0], shown[1], shown[2] });
			Assert.NotEqual("0", shown[3]);
			Assert.Equal("'Press me'", s.Run(loaded[1] + ".Text"));
		}

		[Fact]
		public void AControlTypeWithNoFittingConstructorLoadsNothing()
		{
			// A Button constructor that takes three numbers does not exist, and an unknown type
			// cannot be loaded; both give null.
			Assert.Equal("null", s.Run("control System.Windows.Forms.Button 1 2 3"));
			Assert.Equal("null", s.Run("control No.Such.Control"));
		}

		[Fact]
		public void AControlThatCannotBeHostedIsAnError()
		{
			// A Form cannot be hosted. The line gives null, and Error's second word is the handle
			// of an ArgumentException.
			Assert.Equal("null", s.Run("control System.Windows.Forms.Form"));
			Assert.StartsWith("System.ArgumentException", s.Run("GetDesc " + s.Run("Error").Split(' ')[1]));
		}

		/// <summary>A .NET installation under a folder of its own, as the registry stand-in finds it.</summary>
		static string Installation(string config)
		{
			string root = Path.Combine(Path.GetTempPath(), "bridge121-net-" + Guid.NewGuid().ToString("N"));
			foreach (string bits in new[] { "Framework", "Framework64" })
			{
				// Builds both the 32-bit Framework and the 64-bit Framework64 trees. With a null
				// config the folders exist but no machine.config is written.
				Directory.CreateDirectory(Path.Combine(root, bits, "v4.0.30319", "CONFIG"));
				if (config != null) File.WriteAllText(Path.Combine(root, bits, "v4.0.30319", "CONFIG", "machine.config"), config);
			}
			// The variable is set for the whole process, so later calls look at this root until
			// another test sets it.
			Environment.SetEnvironmentVariable("NETFRAMEWORK_INSTALLROOT", root);
			return root;
		}

		[Fact]
		public void AConfigurationFileGetsTheSupportEntryOnce()
		{
			string root = Installation("<?xml version=\"1.0\"?>\n<configuration>\n  <!-- kept -->\n  <runtime />\n</configuration>\n");
			Assert.Equal("1", s.Run("AddAPLSupport 64"));
			// A second run still succeeds without adding the entry again. Splitting on the entry
			// gives one more piece than it has occurrences, so 1 means exactly once.
			Assert.Equal("1", s.Run("AddAPLSupport 64"));
			string config = File.ReadAllText(Path.Combine(root, "Framework64", "v4.0.30319", "CONFIG", "machine.config"));
			Assert.Contains("<!-- kept -->", config);
			Assert.Equal(1, config.Split(new[] { "loadFromRemoteSources enabled=\"true\"" }, StringSplitOptions.None).Length - 1);
			// With 64 only the Framework64 file is changed. The comment and other content are
			// kept.
			Assert.DoesNotContain("loadFromRemoteSources", File.ReadAllText(Path.Combine(root, "Framework", "v4.0.30319", "CONFIG", "machine.config")));
		}

		[Fact]
		public void AConfigurationFileThatCannotBeReadFailsTheInstall()
		{
			Installation("this is not XML");
			// The file is not XML, so the install gives 0. GetNetConfigFile still names the
			// machine.config path.
			Assert.Equal("0", s.Run("AddAPLSupport"));
			Assert.EndsWith("machine.config", s.Run("GetNetConfigFile"));
		}
	}
}
