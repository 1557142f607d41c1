using System;
using System.Reflection;
using Telsalin;
using TelsalinNet;

internal partial class Module1
{
	/// <summary>
	/// The score of a pocket as an argument for a parameter of type t (higher fits better, 0 not
	/// at all), by the pocket's kind: a function for a delegate (ScoreFunction), numbers
	/// (ScoreNumber, ScoreReal), characters (ScoreCharacters), a nested array (ScoreNested), an
	/// object reference (ScoreObjectReference). An array parameter takes a simple array scored by
	/// its element type; an integer other than 0 or 1 is no Boolean; a value no scorer takes fits
	/// a conversion operator of t (2), or Object (4).
	/// </summary>
	internal unsafe static int CallCanCoerce(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, TypeCode tcode)
	{
		p = Unwrap(p);
		if (p == null) return 0;
		if (p->Type.PER == Pocket.NSR) return ScoreObjectReference(sdyalog, p, t, tcode);
		if (t.IsByRef)
		{
			t = t.GetElementType();
			tcode = Type.GetTypeCode(t);
		}
		if (_IsFunction(p) != null) return ScoreFunction(p, t, tcode);
		if (p->Type.PER != 15 && p->Type.PER != 7) return 0;
		int atyp = p->Type.ATYP;
		if (t.IsArray && atyp != 6) tcode = Type.GetTypeCode(t.GetElementType());
		int score;
		if (atyp == 0 || atyp >= 7) score = ScoreCharacters(p, t, tcode);
		else if (atyp == 5) score = t.IsArray ? ScoreReal(p, t.GetElementType(), tcode) : ScoreReal(p, t, tcode);
		else if (atyp == 6) score = ScoreNested(sdyalog, p, t, tcode);
		else score = t.IsArray ? ScoreNumber(p, t.GetElementType(), tcode) : ScoreNumber(p, t, tcode);
		if (atyp >= 2 && atyp <= 4 && tcode == TypeCode.Boolean) score = 0;
		if (score == 0 && HasConversionOperator(sdyalog, p, t, tcode) != 0) score = 2;
		if (score == 0 && t == typeof(object)) score = 4;
		return score;
	}

	/// <summary>
	/// 1 when a conversion operator (op_Implicit or op_Explicit) of t takes the pocket's value.
	/// </summary>
	internal unsafe static int HasConversionOperator(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, TypeCode tcode)
	{
		object o = NSRtoObject(sdyalog, p);
		return o != null && ConversionOperator(t, o.GetType()) != null ? 1 : 0;
	}

	static MethodInfo ConversionOperator(Type t, Type from)
	{
		foreach (MethodInfo m in t.GetMethods(BindingFlags.Public | BindingFlags.Static))
		{
			if ((m.Name == "op_Implicit" || m.Name == "op_Explicit") && m.ReturnType == t && m.GetParameters()[0].ParameterType.IsAssignableFrom(from))
				return m;
		}
		return null;
	}

	/// <summary>
	/// A value made to fit type t: as it is, an array element by element, an enum from its number,
	/// through a conversion operator of t, or by Convert.
	/// </summary>
	internal static object FitTo(object o, Type t)
	{
		if (t.IsByRef) t = t.GetElementType();
		if (o == null || t.IsInstanceOfType(o)) return o;
		try
		{
			if (t.IsArray && o is Array) return CopyArray((Array)o, t.GetElementType());
			if (t.IsEnum) return Enum.ToObject(t, o);
			MethodInfo op = ConversionOperator(t, o.GetType());
			if (op != null) return op.Invoke(null, new object[] { o });
			return Convert.ChangeType(o, t);
		}
		catch (Exception e)
		{
			if (Utils.IsThreadAbortException(e)) throw;
			throw new TelsalinNoConversionException("Cannot convert " + o.GetType() + " to " + t);
		}
	}

	/// <summary>
	/// Whether *args holds no arguments: no pocket, or an empty array.
	/// </summary>
	static unsafe bool NoArguments(LOCALP* args)
	{
		Pocket* p = args == null ? null : Unwrap(args->val);
		return p == null || (p->Type.PER == 15 || p->Type.PER == 7) && Bound(p) == 0;
	}

	/// <summary>
	/// The argument pocket as a method of count (1 or more) parameters takes it: a single
	/// argument enclosed (in the 4 words at enclosure), several as a vector of that many items;
	/// null when it does not fit that count.
	/// </summary>
	static unsafe Pocket* Arguments(LOCALP* args, int count, int* enclosure)
	{
		Pocket* p = args == null ? null : Unwrap(args->val);
		if (p == null) return null;
		if (count == 1)
		{
			enclosure[1] = 15 | (1 << 4) | (6 << 8);
			enclosure[2] = 1;
			enclosure[3] = (int)p;
			return (Pocket*)enclosure;
		}
		return (p->Type.PER == 15 || p->Type.PER == 7) && p->Type.NDIM == 1 && p->Dims[0] == count ? p : null;
	}

	/// <summary>
	/// The index of the method or constructor whose parameters the arguments fit best (by
	/// ScoreArguments), or -1 when none scores at least n.
	/// </summary>
	internal unsafe static int FindMatch(sTelsalinInterfaces* sdyalog, MethodBase[] methods, LOCALP* args, int n)
	{
		int best = -1, score = n - 1;
		int* enclosure = stackalloc int[4];
		for (int i = 0; i < methods.Length; i++)
		{
			ParameterInfo[] ps = methods[i].GetParameters();
			Pocket* p = ps.Length == 0 ? null : Arguments(args, ps.Length, enclosure);
			int s = ps.Length == 0 ? (NoArguments(args) ? 1 : 0) : p == null || !ScalarsFit(p, ps) ? 0 : ScoreArguments(sdyalog, p, ps);
			if (s > score)
			{
				best = i;
				score = s;
			}
		}
		return best;
	}

	/// <summary>
	/// Whether each scalar (primitive or enum) parameter gets no more than one element: an item
	/// of a nested argument vector, or one element of a simple one.
	/// </summary>
	static unsafe bool ScalarsFit(Pocket* p, ParameterInfo[] ps)
	{
		if (p->Type.ATYP != 6) return true;
		for (int i = 0; i < ps.Length; i++)
		{
			Type t = ps[i].ParameterType.IsByRef ? ps[i].ParameterType.GetElementType() : ps[i].ParameterType;
			Pocket* item = Unwrap((Pocket*)p->data[p->Type.NDIM + i]);
			if ((t.IsPrimitive || t.IsEnum) && (item->Type.PER == 15 || item->Type.PER == 7) && item->Type.NDIM > 0 && Bound(item) != 1)
				return false;
		}
		return true;
	}

	internal unsafe static object[] CoerceParameters(sTelsalinInterfaces* sdyalog, MethodBase method, LOCALP* args)
	{
		ParameterInfo[] ps = method.GetParameters();
		int* enclosure = stackalloc int[4];
		return ps.Length == 0 ? new object[0] : ArgumentsFor(sdyalog, Arguments(args, ps.Length, enclosure), ps);
	}

	/// <summary>
	/// The score for a function given as a delegate: 100 when t is a delegate type, else 0.
	/// </summary>
	internal static int IsDelegate(Type t)
	{
		return typeof(Delegate).IsAssignableFrom(t) && t != typeof(Delegate) && t != typeof(MulticastDelegate) ? 100 : 0;
	}

	/// <summary>
	/// Whether a result goes back to the interpreter as a handle: any object but null, a string,
	/// a primitive value, a decimal and an array, which go back as pockets.
	/// </summary>
	internal unsafe static bool should_save_object(object o, MethodInfo mi, void** rslt)
	{
		return !(o == null || o is string || o is decimal || o is Array || o.GetType().IsPrimitive);
	}

	/// <summary>
	/// Picks the overload in the request's saved methods that its arguments fit (from_apl-&gt;Args
	/// holds the LOCALP of the argument pocket on entry) and readies the request for the invoke:
	/// the overload's index, the converted arguments and the ByRef arguments, saved. A ByRef
	/// object given for a parameter passes its value, and gets the new one back after the call.
	/// A delegate type is made from the interpreter's instance, class and function name instead.
	/// </summary>
	static unsafe void MatchRequest(sTelsalinInterfaces* sdyalog, tagNET_FROM_APL* from_apl)
	{
		MethodBase[] ms = (MethodBase[])GetSavedObject(from_apl->Method);
		LOCALP* args = (LOCALP*)from_apl->Args;
		from_apl->fn_cmd = 0;
		bool named = ms.Length > 0 && ms[0] is ConstructorInfo && IsDelegate(ms[0].DeclaringType) != 0;
		int i = named ? 0 : FindMatch(sdyalog, ms, args, 1);
		if (i < 0) throw new MissingMethodException("No overload of " + (ms.Length > 0 ? ms[0].DeclaringType + "." + ms[0].Name : "the member") + " fits the arguments");
		from_apl->method_indx = i;
		object[] a = named ? (object[])PockToType(sdyalog, args->val, -1, typeof(object[])) : CoerceParameters(sdyalog, ms[i], args);
		ParameterInfo[] ps = ms[i].GetParameters();
		ByRef[] byrefs = new ByRef[a.Length];
		bool any = false;
		for (int k = 0; k < a.Length; k++)
		{
			ByRef br = ByRef.Convert(a[k]);
			if (br != null && ps[k].ParameterType != typeof(ByRef))
			{
				a[k] = FitTo(br.Value, ps[k].ParameterType);
				byrefs[k] = br;
				any = true;
			}
		}
		from_apl->Args = SaveObject(a);
		from_apl->ByRef = any ? SaveObject(byrefs) : null;
	}

	internal unsafe static int _FindMethodMatch(sTelsalinInterfaces* sdyalog, tagNET_FROM_APL* from_apl)
	{
		try
		{
			MatchRequest(sdyalog, from_apl);
		}
		catch (Exception e)
		{
			ReportException(e, from_apl);
			return 0;
		}
		return _InvokeMethodMatch(sdyalog, from_apl);
	}

	internal unsafe static int _FindPropMatch(sTelsalinInterfaces* sdyalog, tagNET_FROM_APL* from_apl)
	{
		try
		{
			MatchRequest(sdyalog, from_apl);
		}
		catch (Exception e)
		{
			DeleteSavedObject(from_apl->Method);
			from_apl->Method = null;
			ReportException(e, from_apl);
			return 0;
		}
		return _InvokePropMatch(sdyalog, from_apl);
	}

	/// <summary>
	/// Runs a call as a request on the object of handle: the overload of methods that args fit,
	/// through the method or property form, with baseclass for a $BASE call. The result is
	/// handed back as Returned does, or the exception as Failed does.
	/// </summary>
	static unsafe int Request(sTelsalinInterfaces* sdyalog, void* handle, MethodBase[] methods, LOCALP* args, void* baseclass, bool prop, ThreadMap* map)
	{
		tagNET_FROM_APL r = new tagNET_FROM_APL();
		r.Thing = handle;
		r.Method = SaveObject(methods);
		r.Args = args;
		r.baseclass = baseclass;
		r.tc = map;
		if (prop)
			_FindPropMatch(sdyalog, &r);
		else
		{
			_FindMethodMatch(sdyalog, &r);
			DeleteSavedObject(r.Method);
		}
		if (r.Args != args) DeleteSavedObject(r.Args);
		DeleteSavedObject(r.ByRef);
		if (r.fn_cmd != 0) return Failed(sdyalog, (Exception)DeleteSavedObject(r.obj), map);
		return Returned(sdyalog, DeleteSavedObject(r.Result), args, map);
	}

	/// <summary>
	/// A result for the interpreter: in the request map for a .NET thread, else as a pocket in *lp.
	/// </summary>
	static unsafe int Returned(sTelsalinInterfaces* sdyalog, object result, LOCALP* lp, ThreadMap* map)
	{
		if (map != null)
			SetRequestResult(map, result);
		else
			*(Pocket**)lp = ObjectToPock(sdyalog, result);
		return 0;
	}

	/// <summary>
	/// An exception for the interpreter, as _SetField reports it: in the request map for a .NET
	/// thread (a thread abort aborts it), else kept as the interpreter's error.
	/// </summary>
	static unsafe int Failed(sTelsalinInterfaces* sdyalog, Exception e, ThreadMap* map)
	{
		e = GetInnerException(e);
		if (map == null) return ReturnException(sdyalog, e);
		if (Utils.IsThreadAbortException(e))
			SyncAbortThread(map);
		else
			SetRequestException(map, e);
		return 0;
	}

	/// <summary>
	/// A new object of the saved type, or the type of that name: the constructor that fits the
	/// arguments best, or a value type's default with no arguments. Null when it fails, with
	/// the exception kept as the interpreter's error.
	/// </summary>
	internal unsafe static void* _Load(sTelsalinInterfaces* sdyalog, void* ass, byte* name, void* type, LOCALP* args, ThreadMap* map)
	{
		try
		{
			Type t = type != null ? GetSavedType(null, type) : _IsType(ass, name);
			if (t == null) throw new TypeLoadException("No type " + new string((sbyte*)name));
			if (t.IsValueType && NoArguments(args))
				return SaveObject(Activator.CreateInstance(t));
			tagNET_FROM_APL r = new tagNET_FROM_APL();
			r.Method = SaveObject(t.GetConstructors());
			r.Args = args;
			r.tc = map;
			_FindMethodMatch(sdyalog, &r);
			DeleteSavedObject(r.Method);
			if (r.Args != args) DeleteSavedObject(r.Args);
			DeleteSavedObject(r.ByRef);
			if (r.fn_cmd != 0) throw (Exception)DeleteSavedObject(r.obj);
			return r.Result;
		}
		catch (Exception e)
		{
			Failed(sdyalog, e, map);
			return null;
		}
	}

	/// <summary>
	/// Runs the constructor of the saved base type (or the object's base type) that fits the
	/// arguments on the object of handle. 0, or the error code.
	/// </summary>
	internal unsafe static int _CallBaseConstructor(sTelsalinInterfaces* sdyalog, void* handle, void* type, Pocket** args)
	{
		try
		{
			object o = GetSavedObject(handle);
			Type t = type != null ? GetSavedType(null, type) : o.GetType().BaseType;
			ConstructorInfo[] cs = t.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			int i = FindMatch(sdyalog, cs, (LOCALP*)args, 1);
			if (i < 0) throw new MissingMethodException("No constructor of " + t + " fits the arguments");
			cs[i].Invoke(o, CoerceParameters(sdyalog, cs[i], (LOCALP*)args));
		}
		catch (Exception e)
		{
			return ReturnException(sdyalog, e);
		}
		return 0;
	}

	/// <summary>
	/// The object of handle, or the value of the pocket in args when there is no handle, made to
	/// fit the saved type; its saved handle, or null with the error kept.
	/// </summary>
	internal unsafe static void* _Cast(sTelsalinInterfaces* sdyalog, int code, void* type, void* handle, LOCALP* args)
	{
		try
		{
			Type t = GetSavedType(null, type);
			object o = handle != null ? FitTo(GetSavedObject(handle), t) : PockToType(sdyalog, args->val, -1, t);
			return SaveObject(o);
		}
		catch (Exception e)
		{
			ReturnException(sdyalog, e);
			return null;
		}
	}

	/// <summary>
	/// Calls the overload of the saved methods that the arguments in *args fit, on the object of
	/// handle (none for a static method); baseref calls the $BASE form. The result goes in *args.
	/// </summary>
	internal unsafe static int _CallMethod(sTelsalinInterfaces* sdyalog, void* handle, void* methods, LOCALP* args, int baseref, ThreadMap* map)
	{
		return Request(sdyalog, handle, (MethodBase[])GetSavedObject(methods), args, (void*)baseref, false, map);
	}

	/// <summary>
	/// Reads the saved property (with the index arguments in *args for an indexed one); the value
	/// goes in *args.
	/// </summary>
	internal unsafe static int _GetProperty(sTelsalinInterfaces* sdyalog, void* handle, void* method, LOCALP* args, ThreadMap* map)
	{
		PropertyInfo[] props = (PropertyInfo[])GetSavedObject(method);
		return Request(sdyalog, handle, Array.ConvertAll(props, p => (MethodBase)p.GetGetMethod(true)), args, null, true, map);
	}

	/// <summary>
	/// Sets the saved property to the value in *args; an indexable one takes the index arguments
	/// followed by the value.
	/// </summary>
	internal unsafe static int _SetProperty(sTelsalinInterfaces* sdyalog, void* handle, void* method, LOCALP* args, ThreadMap* map, int indexable)
	{
		PropertyInfo[] props = (PropertyInfo[])GetSavedObject(method);
		if (indexable != 0)
			return Request(sdyalog, handle, Array.ConvertAll(props, p => (MethodBase)p.GetSetMethod(true)), args, null, true, map);
		try
		{
			props[0].SetValue(GetSavedObject(handle), PockToType(sdyalog, args->val, -1, props[0].PropertyType), null);
		}
		catch (Exception e)
		{
			return Failed(sdyalog, e, map);
		}
		return 0;
	}

	/// <summary>
	/// Reads the first of the saved fields; the value goes in *args.
	/// </summary>
	internal unsafe static int _GetField(sTelsalinInterfaces* sdyalog, void* handle, void* method, LOCALP* args, ThreadMap* map)
	{
		object value;
		try
		{
			value = ((FieldInfo[])GetSavedObject(method))[0].GetValue(GetSavedObject(handle));
		}
		catch (Exception e)
		{
			return Failed(sdyalog, e, map);
		}
		return Returned(sdyalog, value, args, map);
	}

	/// <summary>
	/// Keeps the exception, unwrapped from a reflection call, as the interpreter's error 90 and
	/// returns 90 for the slot to hand back.
	/// </summary>
	internal unsafe static int ReturnException(sTelsalinInterfaces* sdyalog, Exception e)
	{
		e = GetInnerException(e);
		((delegate* unmanaged[Cdecl]<int, void*, void>)sdyalog->telsalin->SetException)(90, SaveObject(e));
		return 90;
	}

	/// <summary>
	/// Shows the exception's type and message in the session, and its stack trace too when debug
	/// is not 0.
	/// </summary>
	internal unsafe static void _DisplayException(sTelsalinInterfaces* sdyalog, Exception e, int debug)
	{
		if (e == null) return;
		e = GetInnerException(e);
		string text = e.GetType().FullName + ": " + e.Message + (debug != 0 ? "\n" + e.StackTrace : "");
		fixed (char* c = text)
		{
			((delegate* unmanaged[Cdecl]<char*, void>)sdyalog->telsalin->Show)(c);
		}
	}
}
