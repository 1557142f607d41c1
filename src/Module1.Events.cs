using System;
using System.Collections;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using TelsalinNet;

internal partial class Module1
{
	/// <summary>
	/// Hooks the named event of the object (or, with none, the type's static event) to the
	/// interpreter function funname, whatever the event's delegate type, and keeps the delegate
	/// in events under the event's name for RemoveAllEvents; with no function name the handlers
	/// kept for that event are taken off. 1, or 0 when the type has no such event.
	/// </summary>
	internal unsafe static int AddEventHandler(sTelsalinInterfaces* sdyalog, Type t, object o, int idx, Hashtable events, int inst, int cls, string evtname, string funname)
	{
		EventInfo ei = t.GetEvent(evtname);
		if (ei == null) return 0;
		Delegate kept = events[evtname] as Delegate;
		if (string.IsNullOrEmpty(funname))
		{
			if (kept != null) ei.RemoveEventHandler(o, kept);
			events.Remove(evtname);
			return 1;
		}
		Delegate d = CreateNamedDelegate(sdyalog, inst, cls, ei.EventHandlerType, funname);
		ei.AddEventHandler(o, d);
		events[evtname] = Delegate.Combine(kept, d);
		return 1;
	}

	/// <summary>
	/// A delegate of type t that calls the interpreter function fn (of instance inst and class
	/// cls) with its arguments, and gives back the function's result as its return type.
	/// </summary>
	internal unsafe static Delegate CreateNamedDelegate(sTelsalinInterfaces* sdyalog, int inst, int cls, Type t, string fn)
	{
		MethodInfo invoke = t.GetMethod("Invoke");
		InterpreterFunction f = new InterpreterFunction(sdyalog, inst, cls, fn, invoke.ReturnType);
		ParameterExpression[] ps = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
		Expression call = Expression.Call(Expression.Constant(f), typeof(InterpreterFunction).GetMethod("Call"),
			Expression.NewArrayInit(typeof(object), ps.Select(p => Expression.Convert(p, typeof(object)))));
		Expression body = Utils.IsVoid(invoke.ReturnType) ? call : Expression.Convert(call, invoke.ReturnType);
		return Expression.Lambda(t, body, ps).Compile();
	}

	/// <summary>
	/// Raises the object's event from the interpreter: its On&lt;name&gt; method run with the
	/// arguments in *args. 0, or the error code.
	/// </summary>
	internal unsafe static int _RaiseEvent(sTelsalinInterfaces* sdyalog, void* handle, byte* name, LOCALP* args)
	{
		void* iargs, imethod, irslt;
		int rc = _GetEventArgs(sdyalog, handle, name, args, &iargs, &imethod);
		if (rc != 0) return rc;
		rc = CallEvent(sdyalog, handle, iargs, imethod, &irslt);
		if (rc == 0) DeleteSavedObject(irslt);
		return rc;
	}

	/// <summary>
	/// Readies the raising of the object's event for CallEvent: *imethod the saved On&lt;name&gt;
	/// method (public or not) that the arguments in *args fit, *iargs the saved arguments
	/// converted for it. 0, or the error code.
	/// </summary>
	internal unsafe static int _GetEventArgs(sTelsalinInterfaces* sdyalog, void* handle, byte* name, LOCALP* args, void** iargs, void** imethod)
	{
		try
		{
			object o = GetSavedObject(handle);
			string on = "On" + new string((sbyte*)name);
			MethodBase[] ms = o.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.Name == on).ToArray();
			int i = FindMatch(sdyalog, ms, args, 1);
			if (i < 0) throw new MissingMethodException("No " + on + " of " + o.GetType() + " fits the arguments");
			*iargs = SaveObject(CoerceParameters(sdyalog, ms[i], args));
			*imethod = SaveObject(ms[i]);
		}
		catch (Exception e)
		{
			return ReturnException(sdyalog, e);
		}
		return 0;
	}
}

/// <summary>
/// An interpreter function as a delegate calls it: the arguments go as a vector of pockets
/// through the interpreter's Call, and its result comes back as the delegate's return type. An
/// error in the function is raised as a TelsalinException.
/// </summary>
public unsafe class InterpreterFunction
{
	readonly sTelsalinInterfaces* sdyalog;
	readonly int inst, cls;
	readonly string fn;
	readonly Type result;

	public InterpreterFunction(sTelsalinInterfaces* sdyalog, int inst, int cls, string fn, Type result)
	{
		this.sdyalog = sdyalog;
		this.inst = inst;
		this.cls = cls;
		this.fn = fn;
		this.result = result;
	}

	public object Call(object[] args)
	{
		LOCALP r;
		r.val = null;
		int error;
		fixed (char* name = fn)
		{
			error = ((delegate* unmanaged[Cdecl]<char*, int, int, Pocket*, LOCALP*, int>)sdyalog->telsalin->Call)(name, inst, cls, Module1.ObjectToPock(sdyalog, args), &r);
		}
		if (error != 0)
			throw new TelsalinException(error, "The interpreter function " + fn + " failed with error " + error, null, fn);
		return Utils.IsVoid(result) ? null : Module1.PockToType(sdyalog, r.val, -1, result);
	}
}
