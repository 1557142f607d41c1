using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using TelsalinNet;

internal partial class Module1
{
	/// <summary>
	/// The names the conversion routines give each element type of a pocket (bits 8-11 of its
	/// type word): APL&lt;name&gt;To&lt;Target&gt; and APL&lt;name&gt;FillArray&lt;Target&gt;.
	/// </summary>
	static readonly string[] ElementNames = { "NCHAR", "BOOL", "SINT", "INTG", "LONG", "DOUB", "PNTR", "WCHAR8", "WCHAR16", "WCHAR32" };

	/// <summary>
	/// The .NET element type a pocket of each element type becomes when no type is asked for.
	/// </summary>
	static readonly Type[] ElementTypes = { typeof(char), typeof(bool), typeof(short), typeof(short), typeof(int), typeof(double), typeof(object), typeof(char), typeof(char), typeof(char) };

	internal unsafe delegate object Conversion(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t);

	static Dictionary<string, Conversion> conversions;

	/// <summary>
	/// The APL&lt;type&gt;To&lt;Target&gt; routine of that name, or null where there is none.
	/// </summary>
	static Conversion FindConversion(string name)
	{
		if (conversions == null)
		{
			Dictionary<string, Conversion> all = new Dictionary<string, Conversion>();
			foreach (MethodInfo m in typeof(Module1).GetMethods(BindingFlags.Static | BindingFlags.NonPublic))
			{
				if (m.Name.StartsWith("APL") && m.ReturnType == typeof(object) && m.GetParameters().Length == 4)
					all[m.Name] = (Conversion)Delegate.CreateDelegate(typeof(Conversion), m);
			}
			conversions = all;
		}
		Conversion c;
		conversions.TryGetValue(name, out c);
		return c;
	}

	/// <summary>
	/// The target part of a routine's name for a scalar or element type.
	/// </summary>
	static string TargetName(Type t)
	{
		if (t.IsEnum) return "Enum";
		switch (Type.GetTypeCode(t))
		{
			case TypeCode.Boolean:
			case TypeCode.Byte:
			case TypeCode.Char:
			case TypeCode.Int16:
			case TypeCode.UInt16:
			case TypeCode.Int32:
			case TypeCode.UInt32:
			case TypeCode.Single:
			case TypeCode.Double:
			case TypeCode.String:
				return Type.GetTypeCode(t).ToString();
		}
		return "Object";
	}

	/// <summary>
	/// Skips the wrapper pockets (kind 9) in front of the real one.
	/// </summary>
	static unsafe Pocket* Unwrap(Pocket* p)
	{
		while (p != null && p->Type.PER == 9) p = p->arg;
		return p;
	}

	/// <summary>
	/// Converts a pocket, or its element el when el is not negative, to the type t: through the
	/// routine for the pocket's element type and the target, else through the pocket's own .NET
	/// value converted to t. An object-reference pocket gives its object.
	/// </summary>
	internal unsafe static object PockToType(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		p = Unwrap(p);
		if (p == null) return null;
		if (p->Type.PER == Pocket.NSR) return NSRtoObject(sdyalog, p);
		if (t == null) return PockToObject(sdyalog, p);
		if (t.IsByRef) t = t.GetElementType();
		int atyp = p->Type.ATYP;
		if (atyp >= ElementNames.Length)
			throw new TelsalinNoConversionException("No conversion from element type " + atyp + " to " + t);
		Conversion c = FindConversion("APL" + ElementNames[atyp] + "To" + TargetName(ElementTypeOf(t, p)));
		object o;
		if (c != null)
			o = c(sdyalog, p, el, t);
		else if (t.IsArray)
			o = FindConversion("APL" + ElementNames[atyp] + "ToObject")(sdyalog, p, -1, NaturalType(p));
		else
			o = FindConversion("APL" + ElementNames[atyp] + "ToObject")(sdyalog, p, el > 0 ? el : 0, typeof(object));
		return FitTo(o, t);
	}

	/// <summary>
	/// The array type a pocket of rank 1 or more becomes when no type is asked for.
	/// </summary>
	static unsafe Type NaturalType(Pocket* p)
	{
		Type e = ElementTypes[p->Type.ATYP];
		return p->Type.NDIM == 1 ? e.MakeArrayType() : e.MakeArrayType(p->Type.NDIM);
	}

	/// <summary>
	/// Converts a pocket with no requested type, through the APL&lt;type&gt;ToObject routines: a
	/// scalar to its value, an array to a .NET array of its rank, characters to a string.
	/// </summary>
	internal unsafe static object PockToObject(sTelsalinInterfaces* sdyalog, Pocket* p)
	{
		p = Unwrap(p);
		if (p == null) return null;
		if (p->Type.PER == Pocket.NSR) return NSRtoObject(sdyalog, p);
		if (p->Type.PER != 15 && p->Type.PER != 7) return null;
		int atyp = p->Type.ATYP;
		if (atyp >= ElementNames.Length)
			throw new TelsalinNoConversionException("No conversion from element type " + atyp);
		if (p->Type.NDIM == 0 && atyp == 6) return PockToObject(sdyalog, (Pocket*)p->data[0]);
		Conversion c = FindConversion("APL" + ElementNames[atyp] + "ToObject");
		if (p->Type.NDIM == 0) return c(sdyalog, p, 0, typeof(object));
		return c(sdyalog, p, -1, ElementTypes[atyp] == typeof(char) ? typeof(object) : NaturalType(p));
	}

	/// <summary>
	/// The object whose saved handle an object-reference pocket holds; any other pocket is
	/// converted as it is.
	/// </summary>
	internal unsafe static object NSRtoObject(sTelsalinInterfaces* sdyalog, Pocket* p)
	{
		p = Unwrap(p);
		if (p != null && p->Type.PER == Pocket.NSR) return GetSavedObject((void*)p->Value);
		return PockToObject(sdyalog, p);
	}

	/// <summary>
	/// The type of each element of an array target; any other target is its own element type.
	/// </summary>
	internal unsafe static Type ElementTypeOf(Type t, Pocket* p)
	{
		return t.IsArray ? t.GetElementType() : t;
	}

	/// <summary>
	/// Characters in any width: an array target of the pocket's rank, element el (or a scalar) as a
	/// char, and a vector as a string. A character matrix with no array target is a char array.
	/// </summary>
	internal unsafe static object APLCHARToObject(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		int rank = p->Type.NDIM;
		if (t.IsArray || rank > 1)
		{
			Array a = CreateSimpleArray(p, t.IsArray ? t : typeof(char).MakeArrayType(rank));
			switch (p->Type.ATYP)
			{
				case 7: APLWCHAR8FillArrayChar(sdyalog, p, t, a); break;
				case 8: APLWCHAR16FillArrayChar(sdyalog, p, t, a); break;
				case 9: APLWCHAR32FillArrayChar(sdyalog, p, t, a); break;
				default: APLNCHARFillArrayChar(sdyalog, p, t, a); break;
			}
			return a;
		}
		if (el >= 0 || rank == 0)
			return FindConversion("APL" + ElementNames[p->Type.ATYP] + "ToChar")(sdyalog, p, el > 0 ? el : 0, typeof(char));
		return PockToString(p);
	}

	internal unsafe static object APLBOOLToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		if (t.IsArray)
		{
			Array a = CreateSimpleArray(p, t);
			APLLONGFillArrayInt32(sdyalog, p, t, a);
			return a;
		}
		return nthint(p, el > 0 ? el : 0, 0);
	}

	internal unsafe static object APLSINTPockToBoolArray(sTelsalinInterfaces* sdyalog, Pocket* p)
	{
		return PockToBoolArray(p);
	}

	internal unsafe static object APLINTGPockToBoolArray(sTelsalinInterfaces* sdyalog, Pocket* p)
	{
		return PockToBoolArray(p);
	}

	internal unsafe static object APLLONGPockToBoolArray(sTelsalinInterfaces* sdyalog, Pocket* p)
	{
		return PockToBoolArray(p);
	}

	/// <summary>
	/// A bool array of the pocket's shape, true where an integer element is not zero.
	/// </summary>
	static unsafe Array PockToBoolArray(Pocket* p)
	{
		Array a = CreateSimpleArray(p, typeof(bool[]));
		uint n = Bound(p);
		int[] elem = new int[a.Rank];
		uint[] dims = new uint[a.Rank];
		for (int r = 0; r < a.Rank; r++) dims[r] = (uint)a.GetLength(r);
		for (uint i = 0; i < n; i++)
			SetBooleanElement(a, nthint(p, (int)i, 0), elem, dims, i < n - 1 ? 1 : 0, 1);
		return a;
	}

	/// <summary>
	/// A new pocket for a .NET value, in interpreter memory: booleans as bits, integers in the
	/// tightest of int8, int16 and int32 (else double), reals as double, characters as
	/// CharsToPock makes them, arrays of any rank, arrays of other objects as nested pockets, and
	/// any other object, null too, as an object reference. n is handed on to nested items.
	/// </summary>
	internal unsafe static Pocket* ValueToPock(sTelsalinInterfaces* sdyalog, object obj, int n)
	{
		if (obj is string) return CharsToPock(sdyalog, (string)obj, new int[] { ((string)obj).Length });
		if (obj is char) return CharsToPock(sdyalog, obj.ToString(), new int[0]);
		Array a = obj as Array;
		Type e = a != null ? a.GetType().GetElementType() : obj != null ? obj.GetType() : null;
		IEnumerable values = a != null ? (IEnumerable)a : new object[] { obj };
		int count = a != null ? a.Length : 1;
		int[] dims = new int[a != null ? a.Rank : 0];
		for (int r = 0; r < dims.Length; r++) dims[r] = a.GetLength(r);
		TypeCode code = e == null ? TypeCode.Empty : e.IsEnum ? TypeCode.Int64 : Type.GetTypeCode(e);
		Pocket* p;
		int i = 0;
		if (code == TypeCode.Boolean)
		{
			p = NewPocket(sdyalog, 1, dims, (count + 7) / 8);
			byte* bits = (byte*)(p->data + dims.Length);
			foreach (bool b in values)
			{
				if (b) bits[i >> 3] |= (byte)(128 >> (i & 7));
				i++;
			}
		}
		else if (code >= TypeCode.SByte && code <= TypeCode.UInt64)
		{
			long min = 0, max = 0;
			foreach (object v in values)
			{
				min = Math.Min(min, Convert.ToInt64(v));
				max = Math.Max(max, Convert.ToInt64(v));
			}
			int atyp = min >= sbyte.MinValue && max <= sbyte.MaxValue ? 2 : min >= short.MinValue && max <= short.MaxValue ? 3 : min >= int.MinValue && max <= int.MaxValue ? 4 : 5;
			p = NewPocket(sdyalog, atyp, dims, count * new int[] { 0, 0, 1, 2, 4, 8 }[atyp]);
			byte* d = (byte*)(p->data + dims.Length);
			foreach (object v in values)
			{
				long l = Convert.ToInt64(v);
				if (atyp == 2) ((sbyte*)d)[i] = (sbyte)l;
				else if (atyp == 3) ((short*)d)[i] = (short)l;
				else if (atyp == 4) ((int*)d)[i] = (int)l;
				else ((double*)d)[i] = l;
				i++;
			}
		}
		else if (code == TypeCode.Single || code == TypeCode.Double || code == TypeCode.Decimal)
		{
			p = NewPocket(sdyalog, 5, dims, count * 8);
			double* d = (double*)(p->data + dims.Length);
			foreach (object v in values) d[i++] = Convert.ToDouble(v);
		}
		else if (code == TypeCode.Char)
		{
			char[] c = new char[count];
			foreach (char v in values) c[i++] = v;
			p = CharsToPock(sdyalog, new string(c), dims);
		}
		else if (a != null)
		{
			p = NewPocket(sdyalog, 6, dims, count * 4);
			int* d = (int*)(p->data + dims.Length);
			foreach (object v in values) d[i++] = (int)ValueToPock(sdyalog, v, n);
		}
		else
		{
			p = NewPocket(sdyalog, 0, dims, 4);
			p->t = Pocket.NSR;
			p->Value = (int)SaveObject(obj);
		}
		return p;
	}

	/// <summary>
	/// Characters of the given shape: one-byte AV characters where the AV table has them all,
	/// else UTF-16, or code points (UTF-32) for a vector that holds a surrogate pair.
	/// </summary>
	static unsafe Pocket* CharsToPock(sTelsalinInterfaces* sdyalog, string s, int[] dims)
	{
		bool av = true, pairs = false;
		foreach (char c in s)
		{
			av &= AV.FromUnicode(c) >= 0;
			pairs |= char.IsSurrogate(c);
		}
		Pocket* p;
		if (av)
		{
			p = NewPocket(sdyalog, 0, dims, s.Length);
			byte* d = (byte*)(p->data + dims.Length);
			for (int i = 0; i < s.Length; i++) d[i] = (byte)AV.FromUnicode(s[i]);
		}
		else if (pairs && dims.Length == 1)
		{
			byte[] utf32 = new System.Text.UTF32Encoding().GetBytes(s);
			dims[0] = utf32.Length / 4;
			p = NewPocket(sdyalog, 9, dims, utf32.Length);
			System.Runtime.InteropServices.Marshal.Copy(utf32, 0, (IntPtr)(p->data + 1), utf32.Length);
		}
		else
		{
			p = NewPocket(sdyalog, 8, dims, s.Length * 2);
			char* d = (char*)(p->data + dims.Length);
			for (int i = 0; i < s.Length; i++) d[i] = s[i];
		}
		return p;
	}

	/// <summary>
	/// An array pocket of the given element type and shape, allocated through the interpreter's
	/// memory interface with room for bytes of elements.
	/// </summary>
	static unsafe Pocket* NewPocket(sTelsalinInterfaces* sdyalog, int atyp, int[] dims, int bytes)
	{
		Pocket* p = (Pocket*)((delegate* unmanaged[Cdecl]<uint, void*>)sdyalog->memory->Alloc)((uint)(8 + 4 * dims.Length + bytes));
		p->t = 15 | (dims.Length << 4) | (atyp << 8);
		for (int r = 0; r < dims.Length; r++) p->Dims[r] = dims[r];
		return p;
	}

	internal unsafe static Pocket* _ReadUnicodeFile(sTelsalinInterfaces* sdyalog, string file, int bytes_to_read)
	{
		char[] s = __ReadUnicodeFile(file, bytes_to_read);
		return s == null ? null : ObjectToPock(sdyalog, new string(s));
	}

	/// <summary>
	/// Puts the object's text in *lp; a ToString that throws gives its message. 0 for no object.
	/// </summary>
	internal unsafe static int __ToString(sTelsalinInterfaces* sdyalog, void* handle, void* type, LOCALP* lp)
	{
		object o = GetSavedObject(handle);
		string s;
		if (o == null) return 0;
		try
		{
			s = o.ToString();
		}
		catch (Exception e)
		{
			s = GetInnerException(e).Message;
		}
		*(Pocket**)lp = ObjectToPock(sdyalog, s);
		return 1;
	}
}

public partial class ToTelsalinDelegates
{
	/// <summary>
	/// The saved handle of a pocket converted to the saved type, or with no type to its own value.
	/// </summary>
	public unsafe void* delPockToType(sTelsalinInterfaces* sdyalog, Pocket* p, void* type)
	{
		try
		{
			return Module1.SaveObject(Module1.PockToType(sdyalog, p, -1, (Type)Module1.GetSavedObject(type)));
		}
		catch (Exception e)
		{
			Module1.ReturnException(sdyalog, e);
			return null;
		}
	}
}
