using System;
using System.Reflection;
using System.Threading;

namespace TelsalinNet
{
	/// <summary>
	/// Reflection helpers the bridge uses to tell kinds of exceptions, members and types apart.
	/// </summary>
	public class Utils
	{
		public static bool IsThreadAbortException(Exception e)
		{
			return e is ThreadAbortException;
		}

		public static bool IsTargetInvocationException(Exception e)
		{
			return e is TargetInvocationException;
		}

		public static bool IsConstructor(MethodBase m)
		{
			return m is ConstructorInfo;
		}

		/// <summary>
		/// The name of the type's default member (its DefaultMemberAttribute, inherited too), or null.
		/// </summary>
		public static string FindDefaultProperty(Type t)
		{
			object[] atts = t.GetCustomAttributes(typeof(DefaultMemberAttribute), true);
			return atts.Length > 0 ? ((DefaultMemberAttribute)atts[0]).MemberName : null;
		}

		public static Type typeof_Object()
		{
			return typeof(object);
		}

		public static bool Type_IsArray(Type t)
		{
			return t.IsArray;
		}

		public static bool ObjectIsArray(object o)
		{
			return o is Array;
		}

		public static bool IsVoid(Type t)
		{
			return t == typeof(void);
		}
	}

	/// <summary>
	/// An interpreter error raised into .NET, with the interpreter's error number, stack and source.
	/// </summary>
	public class TelsalinException : Exception
	{
		public int error;
		private string stack;

		public TelsalinException(int error, string message, string stack, string source)
			: base(message)
		{
			this.error = error;
			this.stack = stack;
			Source = source;
		}

		public override string StackTrace
		{
			get { return stack; }
		}
	}

	/// <summary>
	/// The interpreter's atomic vector: the Unicode character of each one-byte character. It is
	/// the identity until the interpreter sets its table.
	/// </summary>
	public class AV
	{
		private static char[] table = Identity();

		private static char[] Identity()
		{
			char[] t = new char[256];
			for (int i = 0; i < 256; i++) t[i] = (char)i;
			return t;
		}

		public static void SetUnicodeTable(char[] unicode)
		{
			table = unicode;
		}

		public static char ToUnicode(int c)
		{
			return table[c & 255];
		}

		/// <summary>
		/// The one-byte character of a Unicode character, or -1 where the table has none.
		/// </summary>
		public static int FromUnicode(char c)
		{
			return Array.IndexOf(table, c);
		}
	}
}
