// Stand-in for the interpreter: typed values to pockets in its workspace, and pockets back to text,
// in the plain notation below.
//   5  ¯2.5  1 0 1     numbers: the tightest of boolean, int8, int16, int32, else double
//   'text'  ''         characters: one-byte where the AV table has them, else UTF-16 or code points
//   (1 2) 'ab' #3      several items, any not a simple scalar: a nested vector
//   2 3⍴1 2 3 4 5 6    a shape in front: an array of that rank
//   ⍬  #n  null        the empty vector, an object reference, the null reference
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Interpreter
{
	public unsafe class Values
	{
		readonly Workspace ws;

		/// <summary>The saved handles the session has been given; #n is Handles[n-1].</summary>
		public readonly List<IntPtr> Handles = new List<IntPtr>();

		/// <summary>The interpreter's atomic vector: the Unicode character of each one-byte character.</summary>
		public readonly char[] Av = Enumerable.Range(0, 256).Select(i => (char)i).ToArray();

		public Values(Workspace workspace)
		{
			ws = workspace;
		}

		public string Ref(void* handle)
		{
			if (handle == null) return "null";
			int i = Handles.FindIndex(h => h == (IntPtr)handle);
			while (i >= 0 && Freed.Contains(i)) i = Handles.FindIndex(i + 1, h => h == (IntPtr)handle);
			if (i < 0)
			{
				Handles.Add((IntPtr)handle);
				i = Handles.Count - 1;
			}
			return "#" + (i + 1);
		}

		/// <summary>The entries of handles freed: a handle value given out again gets a new #n.</summary>
		public readonly HashSet<int> Freed = new HashSet<int>();

		public void* Handle(string token)
		{
			return token == "null" ? null : (void*)Handles[int.Parse(token.Substring(1)) - 1];
		}

		Pocket* New(int atyp, int[] dims, int bytes)
		{
			Pocket* p = (Pocket*)ws.Alloc((uint)(8 + 4 * dims.Length + bytes));
			p->t = 15 | (dims.Length << 4) | (atyp << 8);
			for (int r = 0; r < dims.Length; r++) p->Dims[r] = dims[r];
			return p;
		}

		static byte* Data(Pocket* p)
		{
			return (byte*)(p->data + p->Type.NDIM);
		}

		public Pocket* Parse(string text)
		{
			int at = 0;
			Pocket* p = ParseItems(text, ref at);
			if (at < text.Length) throw new FormatException("unexpected " + text.Substring(at));
			return p;
		}

		Pocket* ParseItems(string s, ref int at)
		{
			List<object> items = new List<object>();
			int[] shape = null;
			while (true)
			{
				while (at < s.Length && s[at] == ' ') at++;
				if (at >= s.Length || s[at] == ')') break;
				char c = s[at];
				if (c == '⍴')
				{
					shape = items.Select(x => Convert.ToInt32(x)).ToArray();
					items.Clear();
					at++;
				}
				else if (c == '(')
				{
					at++;
					items.Add((IntPtr)ParseItems(s, ref at));
					at++;
				}
				else if (c == '\'')
				{
					StringBuilder b = new StringBuilder();
					for (at++; !(s[at] == '\'' && (at + 1 >= s.Length || s[at + 1] != '\'')); at++)
					{
						if (s[at] == '\'') at++;
						b.Append(s[at]);
					}
					at++;
					items.Add(b.ToString());
				}
				else
				{
					int start = at;
					while (at < s.Length && " ()'⍴".IndexOf(s[at]) < 0) at++;
					string word = s.Substring(start, at - start);
					if (word == "⍬") items.Add(new double[0]);
					else if (word[0] == '#' || word == "null") items.Add(Ref(Handle(word)));
					else items.Add(double.Parse(word.Replace('¯', '-'), CultureInfo.InvariantCulture));
				}
			}
			if (items.Count == 1 && shape == null) return Item(items[0], false);
			if (shape == null) shape = new[] { items.Count };
			int count = shape.Aggregate(1, (x, y) => x * y);
			if (items.All(x => x is double))
				return Numbers(shape, Enumerable.Range(0, count).Select(i => (double)items[i % items.Count]).ToArray());
			if (items.Count == 1 && items[0] is string)
			{
				string t = (string)items[0];
				return Chars(shape, Enumerable.Range(0, count).Select(i => t[i % t.Length]).ToArray());
			}
			Pocket* p = New(6, shape, count * 4);
			for (int i = 0; i < count; i++) ((int*)Data(p))[i] = (int)Item(items[i % items.Count], true);
			return p;
		}

		Pocket* Item(object item, bool enclose)
		{
			if (item is IntPtr) return (Pocket*)(IntPtr)item;
			if (item is double) return Numbers(new int[0], new[] { (double)item });
			if (item is double[]) return Numbers(new[] { 0 }, new double[0]);
			if (item is string && ((string)item).StartsWith("#") || "null".Equals(item))
			{
				Pocket* r = New(0, new int[0], 4);
				r->t = Pocket.NSR;
				r->Value = (int)Handle((string)item);
				return r;
			}
			string s = (string)item;
			return Chars(s.Length == 1 && enclose ? new int[0] : new[] { s.Length }, s.ToCharArray());
		}

		Pocket* Numbers(int[] shape, double[] v)
		{
			int atyp = v.All(x => x == 0 || x == 1) ? 1
				: v.All(x => x == Math.Floor(x) && x >= sbyte.MinValue && x <= sbyte.MaxValue) ? 2
				: v.All(x => x == Math.Floor(x) && x >= short.MinValue && x <= short.MaxValue) ? 3
				: v.All(x => x == Math.Floor(x) && x >= int.MinValue && x <= int.MaxValue) ? 4 : 5;
			Pocket* p = New(atyp, shape, atyp == 1 ? (v.Length + 7) / 8 : v.Length * new[] { 0, 0, 1, 2, 4, 8 }[atyp]);
			byte* d = Data(p);
			for (int i = 0; i < v.Length; i++)
			{
				if (atyp == 1) d[i >> 3] |= (byte)(v[i] == 1 ? 128 >> (i & 7) : 0);
				else if (atyp == 2) ((sbyte*)d)[i] = (sbyte)v[i];
				else if (atyp == 3) ((short*)d)[i] = (short)v[i];
				else if (atyp == 4) ((int*)d)[i] = (int)v[i];
				else ((double*)d)[i] = v[i];
			}
			return p;
		}

		Pocket* Chars(int[] shape, char[] c)
		{
			string s = new string(c);
			bool av = c.All(x => Array.IndexOf(Av, x) >= 0);
			int[] cps = Enumerable.Range(0, s.Length).Where(i => !char.IsLowSurrogate(s[i])).Select(i => char.ConvertToUtf32(s, i)).ToArray();
			int atyp = av ? 0 : cps.Length < c.Length && shape.Length == 1 ? 9 : 8;
			if (atyp == 9) shape = new[] { cps.Length };
			Pocket* p = New(atyp, shape, c.Length * new[] { 1, 0, 0, 0, 0, 0, 0, 0, 2, 4 }[atyp]);
			for (int i = 0; i < c.Length; i++)
			{
				if (atyp == 0) Data(p)[i] = (byte)Array.IndexOf(Av, c[i]);
				else if (atyp == 8) ((char*)Data(p))[i] = c[i];
				else if (i < cps.Length) ((int*)Data(p))[i] = cps[i];
			}
			return p;
		}

		/// <summary>A nested vector of the given pockets.</summary>
		public Pocket* Nest(params IntPtr[] items)
		{
			Pocket* p = New(6, new[] { items.Length }, items.Length * 4);
			for (int i = 0; i < items.Length; i++) ((int*)Data(p))[i] = (int)items[i];
			return p;
		}

		/// <summary>A pocket in the notation that Parse reads.</summary>
		public string Format(Pocket* p)
		{
			if (p == null) return "(no pocket)";
			while (p->Type.PER == 9) p = p->arg;
			if (p->Type.PER == Pocket.NSR) return Ref((void*)p->Value);
			int rank = p->Type.NDIM, atyp = p->Type.ATYP, n = 1;
			for (int r = 0; r < rank; r++) n *= p->Dims[r];
			string shape = rank > 1 || rank == 1 && n == 1 && atyp != 6 ? string.Join(" ", Enumerable.Range(0, rank).Select(r => p->Dims[r])) + "⍴" : "";
			byte* d = Data(p);
			if (atyp == 0 || atyp >= 7)
			{
				StringBuilder b = new StringBuilder();
				for (int i = 0; i < n; i++)
				{
					if (atyp == 0) b.Append(Av[d[i]]);
					else if (atyp == 7) b.Append((char)d[i]);
					else if (atyp == 8) b.Append(((char*)d)[i]);
					else b.Append(char.ConvertFromUtf32(((int*)d)[i]));
				}
				return shape + "'" + b.ToString().Replace("'", "''") + "'";
			}
			if (n == 0) return shape + "⍬";
			string[] items = new string[n];
			for (int i = 0; i < n; i++)
			{
				double v = atyp == 1 ? (d[i >> 3] >> (7 - (i & 7))) & 1 : atyp == 2 ? ((sbyte*)d)[i] : atyp == 3 ? ((short*)d)[i] : atyp == 4 ? ((int*)d)[i] : ((double*)d)[i];
				items[i] = atyp == 6 ? Nested((Pocket*)((int*)d)[i]) : v.ToString("R", CultureInfo.InvariantCulture).Replace('-', '¯');
			}
			return shape + string.Join(" ", items);
		}

		string Nested(Pocket* p)
		{
			string s = Format(p);
			return p->Type.PER == 15 && p->Type.NDIM > 0 && p->Type.ATYP != 0 && p->Type.ATYP < 7 ? "(" + s + ")" : s;
		}
	}
}
