using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using TelsalinNet;

// How the interpreter describes what it exports, read by the code below and built by the
// interpreter (stubs/interpreter builds them so):
// - A function: a pocket of kind 3. Word 2 points to its table of names and word 3 to its labels
//   (FunctionName and get_lab read the name through them); word 4 points to its .NET
//   signatures, a character vector or a nested vector of them, one an overload, as
//   "[static] [property] ResultType Name(ArgType argName, ...)" with "Void" for no result and
//   Interface.Name for an interface method; word 5 points to its first attribute cell, or is 0.
// - An attribute cell: word 2 (con) is 0 for the member itself or points to the name of the
//   parameter it belongs to, word 3 (tail) points to the next cell or is 0, and word 4 points to
//   the attribute: its type's name, or a nested vector of the name and the constructor's
//   arguments.
// - A field or an event: a character vector, "Type Name".

internal partial class Module1
{
	/// <summary>
	/// The interpreter's session in this domain, as SetThunks last saw it, for the classes it
	/// exported; 0 where none runs.
	/// </summary>
	internal static unsafe sTelsalinInterfaces* Session;
	internal static int SessionThunks;

	/// <summary>
	/// The attribute of a cell: its type found among the assemblies, made with the constructor
	/// that takes the cell's arguments.
	/// </summary>
	internal unsafe static CustomAttributeBuilder GetAttribute(sTelsalinInterfaces* sdyalog, Assembly[] assemblies, Pocket* h)
	{
		object a = PockToObject(sdyalog, (Pocket*)((int*)h)[4]);
		object[] parts = a as object[] ?? new object[] { a };
		string name = (string)parts[0];
		Type t = _IsType(assemblies, name) ?? _IsType(assemblies, name + "Attribute") ?? Type.GetType(name);
		if (t == null) return null;
		object[] args = parts.Skip(1).ToArray();
		foreach (ConstructorInfo c in t.GetConstructors())
		{
			ParameterInfo[] ps = c.GetParameters();
			if (ps.Length != args.Length) continue;
			try
			{
				return new CustomAttributeBuilder(c, args.Select((v, i) => FitTo(v, ps[i].ParameterType)).ToArray());
			}
			catch (TelsalinNoConversionException)
			{
			}
		}
		return null;
	}

	/// <summary>
	/// A call from an exported class to its interpreter function Name (or property PropName):
	/// the arguments as a vector of pockets through the interpreter's sync interface, and its
	/// result as RsltType. An error in the interpreter is raised as a TelsalinException.
	/// </summary>
	internal unsafe static object SyncCall(sTelsalinInterfaces* sdyalog, int target, int idx_class, int thunks, string Name, string PropName, object args, Type RsltType)
	{
		LOCALP r;
		r.val = null;
		int error;
		fixed (char* name = PropName ?? Name)
		{
			error = ((delegate* unmanaged[Cdecl]<char*, int, int, Pocket*, LOCALP*, int>)sdyalog->sync->Call)(name, target, idx_class, ObjectToPock(sdyalog, args), &r);
		}
		if (error != 0)
			throw new TelsalinException(error, "The interpreter function " + (PropName ?? Name) + " failed with error " + error, null, Name);
		return RsltType == null || Utils.IsVoid(RsltType) ? null : PockToType(sdyalog, r.val, -1, RsltType);
	}

	/// <summary>
	/// Reads (Value null) or writes an exported class's field, kept in the interpreter, through
	/// the sync interface; the value read comes back as FieldType.
	/// </summary>
	internal unsafe static object SyncAccessField(sTelsalinInterfaces* sdyalog, int idx, int idx_class, int thunks, string FieldName, object Value, Type FieldType)
	{
		LOCALP r;
		r.val = null;
		int error;
		fixed (char* name = FieldName)
		{
			error = ((delegate* unmanaged[Cdecl]<char*, int, int, Pocket*, LOCALP*, int>)sdyalog->sync->AccessField)(name, idx, idx_class, Value == null ? null : ObjectToPock(sdyalog, Value), &r);
		}
		if (error != 0)
			throw new TelsalinException(error, "The field " + FieldName + " failed with error " + error, null, FieldName);
		return Value != null ? null : PockToType(sdyalog, r.val, -1, FieldType);
	}

	/// <summary>
	/// Tells the interpreter that the domain of an exported assembly is being unloaded.
	/// </summary>
	internal unsafe static void SyncUnloadDomain(sTelsalinInterfaces* sdyalog, int thunks, byte* friendlyName, byte* assemblyName)
	{
		((delegate* unmanaged[Cdecl]<byte*, byte*, void>)sdyalog->sync->UnloadDomain)(friendlyName, assemblyName);
	}
}

public partial class ToTelsalin
{
	/// <summary>
	/// Sets this up for the exported class t: its class index (the class's _idx), and the
	/// interpreter's session: the one running in this domain, or else the interpreter (its
	/// stand-in, beside the bridge) started on the workspace that the assembly carries in its
	/// BinaryAttribute. 1 when set up, 0 when no interpreter can be had.
	/// </summary>
	private unsafe int _ToTelsalin(Assembly ass, string name, int dbg, Type t)
	{
		idx_class = (int)t.GetField("_idx", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);
		debug = dbg;
		_AssemblyName = ass.GetName().Name;
		if (Module1.Session == null)
		{
			BinaryAttribute ws = (BinaryAttribute)Attribute.GetCustomAttribute(ass, typeof(BinaryAttribute));
			string host = Path.Combine(Path.GetDirectoryName(typeof(ToTelsalin).Assembly.Location), "interpreter.exe");
			if (ws == null || !File.Exists(host)) return 0;
			Assembly.LoadFrom(host).GetType("Interpreter.Program").GetMethod("Serve").Invoke(null, new object[] { name, ws._ws });
		}
		sdyalog = Module1.Session;
		_ptrs = (IntPtr)Module1.SessionThunks;
		delegates = new ToTelsalinDelegates(Module1.SessionThunks);
		AppDomain.CurrentDomain.DomainUnload += unload_domain;
		return 1;
	}
}

partial class TelsalinWorkspace
{
	/// <summary>
	/// A new assembly named name, to be saved as file, for the interpreter's classes; wsid is the
	/// workspace file that the saved assembly carries.
	/// </summary>
	public unsafe TelsalinWorkspace(sTelsalinInterfaces* sdyalog, byte* name, byte* wsid, byte* file, int flags, int ptrs, int isolation)
	{
		this.sdyalog = sdyalog;
		_File = Path.GetFullPath(new string((sbyte*)file));
		_src_file = wsid;
		_flags = flags;
		_ptrs = ptrs;
		_NamespaceDictionary = new Hashtable();
		_AssemblyName = new AssemblyName(new string((sbyte*)name));
		_AssemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(_AssemblyName, AssemblyBuilderAccess.RunAndSave, Path.GetDirectoryName(_File));
		_ModuleBuilder = _AssemblyBuilder.DefineDynamicModule(_AssemblyName.Name, Path.GetFileName(_File));
		_AssemblyBuilder.SetCustomAttribute(new CustomAttributeBuilder(typeof(TelsalinIsolationAttribute).GetConstructor(new Type[] { typeof(int) }), new object[] { isolation }));
	}

	public unsafe TelsalinNamespace AddNamespace(LOCALP* Class, int id, byte* name, byte* @base, byte* ints, byte* file, void* asms, int dbg)
	{
		TelsalinNamespace ns = new TelsalinNamespace(sdyalog, asms);
		ns.Define(this, null, id, new string((sbyte*)name), @base, ints, file, dbg);
		return ns;
	}

	/// <summary>
	/// Saves the assembly, with the workspace wsid in its BinaryAttribute; its saved handle.
	/// </summary>
	public unsafe void* FinalizeWorkspace(byte* name, byte* resource, byte* wsid)
	{
		if (wsid != null && *wsid != 0) CreateResource(wsid);
		_AssemblyBuilder.Save(Path.GetFileName(_File));
		return Module1.SaveObject(_AssemblyBuilder);
	}

	public void AddWorkspaceAttribute(AssemblyBuilder ab, byte[] ws)
	{
		ab.SetCustomAttribute(new CustomAttributeBuilder(typeof(BinaryAttribute).GetConstructor(new Type[] { typeof(byte[]) }), new object[] { ws }));
	}
}

internal partial class TelsalinNamespace
{
	const uint FieldStatic = 0x40;
	TelsalinWorkspace _Workspace;

	/// <summary>
	/// Begins the class: its base type and interfaces, its class index _idx and ToTelsalin in
	/// static fields set by the type initializer, a public constructor that runs the base's, and
	/// the field initializers.
	/// </summary>
	public unsafe void Define(TelsalinWorkspace ws, TelsalinNamespace outer, int id, string name, byte* @base, byte* ints, byte* file, int dbg)
	{
		_Workspace = ws;
		_Name = name;
		_debug = dbg;
		_idxTemplate = id;
		_AssemblyBuilder = ws._AssemblyBuilder;
		_NamespaceDictionary = ws._NamespaceDictionary;
		_PropDictionary = new Hashtable();
		_EventTypes = new ArrayList();
		_InitializedInstanceFields = new ArrayList();
		_InitializedSharedFields = new ArrayList();
		string b = @base == null ? "" : new string((sbyte*)@base);
		Type baseType = b == "" ? typeof(object) : FindType(b);
		Type[] interfaces = (ints == null ? "" : new string((sbyte*)ints)).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(i => FindType(i.Trim())).ToArray();
		_nsr_flags = baseType == null ? AttrInterface : 0;
		TypeAttributes atts = baseType == null ? TypeAttributes.Interface | TypeAttributes.Abstract : TypeAttributes.Class;
		_TypeBuilder = outer == null
			? ws._ModuleBuilder.DefineType(name, TypeAttributes.Public | atts, baseType, interfaces)
			: outer._TypeBuilder.DefineNestedType(name, TypeAttributes.NestedPublic | atts, baseType, interfaces);
		_NamespaceDictionary[name] = _TypeBuilder;
		if (file != null && *file != 0)
			_TypeBuilder.SetCustomAttribute(new CustomAttributeBuilder(typeof(TelsalinSourceFileAttribute).GetConstructor(new Type[] { typeof(string) }), new object[] { new string((sbyte*)file) }));
		_TypeBuilder.SetCustomAttribute(new CustomAttributeBuilder(typeof(TelsalinDebugAttribute).GetConstructor(new Type[] { typeof(int) }), new object[] { dbg }));
		if (IsInterface() != 0) return;
		_idxBuilder = _TypeBuilder.DefineField("_idx", typeof(int), FieldAttributes.Public | FieldAttributes.Static);
		_ToTelsalinBuilder = _TypeBuilder.DefineField("_ToTelsalin", typeof(ToTelsalin), FieldAttributes.Public | FieldAttributes.Static);
		_InitializeInstanceFields = _TypeBuilder.DefineMethod("_InitializeInstanceFields", MethodAttributes.Private, null, Type.EmptyTypes);
		_InitializeSharedFields = _TypeBuilder.DefineMethod("_InitializeSharedFields", MethodAttributes.Private | MethodAttributes.Static, null, Type.EmptyTypes);
		ILGenerator cctor = _TypeBuilder.DefineTypeInitializer().GetILGenerator();
		cctor.Emit(OpCodes.Ldc_I4, id);
		cctor.Emit(OpCodes.Stsfld, _idxBuilder);
		cctor.Emit(OpCodes.Ldtoken, _TypeBuilder);
		cctor.Emit(OpCodes.Call, typeof(Type).GetMethod("GetTypeFromHandle"));
		cctor.Emit(OpCodes.Callvirt, typeof(Type).GetProperty("Assembly").GetGetMethod());
		cctor.Emit(OpCodes.Ldstr, ws._AssemblyName.Name);
		cctor.Emit(OpCodes.Ldc_I4, dbg);
		cctor.Emit(OpCodes.Ldtoken, _TypeBuilder);
		cctor.Emit(OpCodes.Call, typeof(Type).GetMethod("GetTypeFromHandle"));
		cctor.Emit(OpCodes.Newobj, typeof(ToTelsalin).GetConstructor(new Type[] { typeof(Assembly), typeof(string), typeof(int), typeof(Type) }));
		cctor.Emit(OpCodes.Stsfld, _ToTelsalinBuilder);
		cctor.Emit(OpCodes.Call, _InitializeSharedFields);
		cctor.Emit(OpCodes.Ret);
		ILGenerator ctor = TypeBuilder_DefineConstructor(_TypeBuilder, Type.EmptyTypes).GetILGenerator();
		_HasConstructor = EmitBaseConstructor(_TypeBuilder, ctor);
		ctor.Emit(OpCodes.Ldarg_0);
		ctor.Emit(OpCodes.Call, _InitializeInstanceFields);
		ctor.Emit(OpCodes.Ret);
	}

	/// <summary>
	/// A type by name: a class being exported, one of the session's assemblies, a core type with
	/// or without its System. prefix; else null.
	/// </summary>
	Type FindType(string name)
	{
		if (name == "Void") return typeof(void);
		return _NamespaceDictionary[name] as Type ?? Module1._IsType(_assemblies, name) ?? Module1._IsType(_assemblies, "System." + name) ?? Type.GetType(name);
	}

	public unsafe TelsalinNamespace AddNamespace(LOCALP* Class, int id, byte* name, byte* @base, byte* ints, byte* file, void* asms, int dbg)
	{
		TelsalinNamespace ns = new TelsalinNamespace(sdyalog, asms);
		ns.Define(_Workspace, this, id, new string((sbyte*)name), @base, ints, file, dbg);
		return ns;
	}

	/// <summary>
	/// One .NET method an overload of the function: its body hands the arguments to the
	/// interpreter function through ToTelsalin.Call and returns its result. A property becomes a
	/// read-only property whose getter does so; an override of a virtual base method gets its
	/// $BASE form; Interface.Name implements that interface's method.
	/// </summary>
	public unsafe void EmitFunctionOverloads(Hashtable _NamespaceDictionary, LOCALP* fn)
	{
		string function = FunctionName(fn->val);
		foreach (FunctionDefinition fd in GetFunctionDefinitions(fn))
		{
			bool isStatic = (fd.atts & MethodAttributes.Static) != 0, property = (fd.atts & MethodAttributes.SpecialName) != 0;
			string name = property ? "get_" + fd.Name : fd.Name.Contains('.') ? fd.Name.Replace('.', '_') : fd.Name;
			MethodBuilder mb = isStatic ? TypeBuilder_DefineStaticMethod(_TypeBuilder, name, fd.ReturnType, fd.ArgTypes) : TypeBuilder_DefineVirtualMethod(_TypeBuilder, name, fd.ReturnType, fd.ArgTypes);
			if (isStatic) mb.SetImplementationFlags(MethodImplAttributes.IL);
			for (int i = 0; i < fd.ArgTypes.Length; i++)
				AddParameterAttributes(mb.DefineParameter(i + 1, ParameterAttributes.None, fd.ArgNames[i]), fn);
			AddMethodAttributes(mb, fn);
			if (IsInterface() == 0)
				EmitCall(mb.GetILGenerator(), function, property ? function : null, fd.ReturnType, fd.ArgTypes, isStatic ? 0 : 1);
			if (property)
			{
				PropertyBuilder pb = _TypeBuilder.DefineProperty(fd.Name, PropertyAttributes.None, fd.ReturnType, null);
				pb.SetGetMethod(mb);
			}
			else if (fd.Name.Contains('.'))
				OverrideInterfaceMethod(mb, fd.Name, 0);
			else if (!isStatic)
				EmitBaseDefinitionCall(mb, fd.ArgTypes);
		}
	}

	/// <summary>
	/// IL for return (result)_ToTelsalin.Call(function, property, 0, new object[] { args }, typeof(result)),
	/// with the arguments from argument first on.
	/// </summary>
	void EmitCall(ILGenerator IL, string function, string property, Type result, Type[] args, int first)
	{
		IL.Emit(OpCodes.Ldsfld, _ToTelsalinBuilder);
		IL.Emit(OpCodes.Ldstr, function);
		if (property == null) IL.Emit(OpCodes.Ldnull); else IL.Emit(OpCodes.Ldstr, property);
		IL.Emit(OpCodes.Ldc_I4_0);
		IL.Emit(OpCodes.Ldc_I4, args.Length);
		IL.Emit(OpCodes.Newarr, typeof(object));
		for (int i = 0; i < args.Length; i++)
		{
			IL.Emit(OpCodes.Dup);
			IL.Emit(OpCodes.Ldc_I4, i);
			IL.Emit(OpCodes.Ldarg, (short)(i + first));
			if (args[i].IsValueType) IL.Emit(OpCodes.Box, args[i]);
			IL.Emit(OpCodes.Stelem_Ref);
		}
		EmitTypeOf(IL, result);
		IL.Emit(OpCodes.Callvirt, typeof(ToTelsalin).GetMethod("Call"));
		EmitResult(IL, result);
	}

	static void EmitTypeOf(ILGenerator IL, Type t)
	{
		IL.Emit(OpCodes.Ldtoken, t);
		IL.Emit(OpCodes.Call, typeof(Type).GetMethod("GetTypeFromHandle"));
	}

	static void EmitResult(ILGenerator IL, Type result)
	{
		if (result == typeof(void))
			IL.Emit(OpCodes.Pop);
		else
			IL.Emit(OpCodes.Unbox_Any, result);
		IL.Emit(OpCodes.Ret);
	}

	/// <summary>
	/// A field of the class, kept in the interpreter: a property whose getter and setter go
	/// through ToTelsalin's GetTriggeredField and SetTriggeredField. flags 0x40 makes it static.
	/// </summary>
	public unsafe void EmitField(Hashtable _NamespaceDictionary, LOCALP* fld, uint flags)
	{
		string[] decl = Module1.PockToString(fld->val).Split(' ');
		Type t = FindType(decl[0]);
		string name = decl[1];
		bool isStatic = (flags & FieldStatic) != 0;
		int first = isStatic ? 0 : 1;
		PropertyBuilder pb = _TypeBuilder.DefineProperty(name, PropertyAttributes.None, t, null);
		MethodBuilder get = isStatic ? TypeBuilder_DefineStaticMethod(_TypeBuilder, "get_" + name, t, Type.EmptyTypes) : TypeBuilder_DefineMethod(_TypeBuilder, "get_" + name, t, Type.EmptyTypes);
		ILGenerator IL = get.GetILGenerator();
		IL.Emit(OpCodes.Ldsfld, _ToTelsalinBuilder);
		IL.Emit(OpCodes.Ldc_I4_0);
		IL.Emit(OpCodes.Ldstr, name);
		EmitTypeOf(IL, t);
		IL.Emit(OpCodes.Callvirt, typeof(ToTelsalin).GetMethod("GetTriggeredField"));
		EmitResult(IL, t);
		MethodBuilder set = isStatic ? TypeBuilder_DefineStaticMethod(_TypeBuilder, "set_" + name, null, new Type[] { t }) : TypeBuilder_DefineMethod(_TypeBuilder, "set_" + name, null, new Type[] { t });
		IL = set.GetILGenerator();
		IL.Emit(OpCodes.Ldsfld, _ToTelsalinBuilder);
		IL.Emit(OpCodes.Ldc_I4_0);
		IL.Emit(OpCodes.Ldstr, name);
		IL.Emit(OpCodes.Ldarg, (short)first);
		if (t.IsValueType) IL.Emit(OpCodes.Box, t);
		EmitTypeOf(IL, t);
		IL.Emit(OpCodes.Callvirt, typeof(ToTelsalin).GetMethod("SetTriggeredField"));
		IL.Emit(OpCodes.Ret);
		pb.SetGetMethod(get);
		pb.SetSetMethod(set);
		_PropDictionary[name] = pb;
	}

	/// <summary>
	/// An event of the class with its delegate in a field, and On&lt;Name&gt;, taking the
	/// delegate's arguments, to raise it.
	/// </summary>
	public unsafe void EmitEvent(Hashtable _NamespaceDictionary, LOCALP* @event)
	{
		string[] decl = Module1.PockToString(@event->val).Split(' ');
		Type t = FindType(decl[0]);
		string name = decl[1];
		_EventTypes.Add(t);
		FieldBuilder field = _TypeBuilder.DefineField("_" + name, t, FieldAttributes.Private);
		EventBuilder eb = _TypeBuilder.DefineEvent(name, EventAttributes.None, t);
		foreach (string kind in new string[] { "add", "remove" })
		{
			MethodBuilder m = _TypeBuilder.DefineMethod(kind + "_" + name, MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig, null, new Type[] { t });
			ILGenerator IL = m.GetILGenerator();
			IL.Emit(OpCodes.Ldarg_0);
			IL.Emit(OpCodes.Ldarg_0);
			IL.Emit(OpCodes.Ldfld, field);
			IL.Emit(OpCodes.Ldarg_1);
			IL.Emit(OpCodes.Call, typeof(Delegate).GetMethod(kind == "add" ? "Combine" : "Remove", new Type[] { typeof(Delegate), typeof(Delegate) }));
			IL.Emit(OpCodes.Castclass, t);
			IL.Emit(OpCodes.Stfld, field);
			IL.Emit(OpCodes.Ret);
			if (kind == "add") eb.SetAddOnMethod(m); else eb.SetRemoveOnMethod(m);
		}
		MethodInfo invoke = t.GetMethod("Invoke");
		Type[] args = invoke.GetParameters().Select(p => p.ParameterType).ToArray();
		ILGenerator raise = TypeBuilder_DefineVirtualMethod(_TypeBuilder, "On" + name, invoke.ReturnType, args).GetILGenerator();
		Label none = raise.DefineLabel();
		raise.Emit(OpCodes.Ldarg_0);
		raise.Emit(OpCodes.Ldfld, field);
		raise.Emit(OpCodes.Brfalse, none);
		raise.Emit(OpCodes.Ldarg_0);
		raise.Emit(OpCodes.Ldfld, field);
		for (int i = 0; i < args.Length; i++) raise.Emit(OpCodes.Ldarg, (short)(i + 1));
		raise.Emit(OpCodes.Callvirt, invoke);
		raise.MarkLabel(none);
		raise.Emit(OpCodes.Ret);
	}

	/// <summary>
	/// Makes the class: the field initializers' bodies, then the type. 1.
	/// </summary>
	public int FinalizeNamespace()
	{
		if (IsInterface() == 0)
		{
			DefineInstanceFieldInitializers();
			DefineSharedFieldInitializers();
		}
		_TypeBuilder.CreateType();
		return 1;
	}

	/// <summary>
	/// The .NET overloads of a function, read from its signatures (see the top of this file).
	/// </summary>
	public unsafe FunctionDefinition[] GetFunctionDefinitions(LOCALP* Fn)
	{
		object sigs = Module1.PockToObject(sdyalog, (Pocket*)((int*)Fn->val)[4]);
		FunctionDefinition[] all = new FunctionDefinition[0];
		foreach (string sig in sigs as object[] ?? new object[] { sigs })
		{
			FunctionDefinition fd = new FunctionDefinition();
			string[] head = sig.Substring(0, sig.IndexOf('(')).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			string[] args = sig.Substring(sig.IndexOf('(') + 1).TrimEnd(')', ' ').Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			fd.atts = (head.Contains("static") ? MethodAttributes.Static : 0) | (head.Contains("property") ? MethodAttributes.SpecialName : 0);
			fd.ReturnType = GetActiveType(_NamespaceDictionary, null, 0, typeof(object), head[head.Length - 2], 1);
			fd.Name = head[head.Length - 1];
			fd.ArgTypes = args.Select(a => GetActiveType(_NamespaceDictionary, null, 0, typeof(object), a.Trim().Split(' ')[0], 1)).ToArray();
			fd.ArgNames = args.Select(a => a.Trim().Split(' ').Last()).ToArray();
			all = fd.Append(all);
		}
		return all;
	}

	/// <summary>
	/// The type named by the pocket p, or by desc when there is no pocket: a class being
	/// exported, or one of the session's assemblies; tDefault when none is found and n is not 0.
	/// </summary>
	public unsafe Type GetActiveType(Hashtable _NamespaceDictionary, Pocket* p, uint flags, Type tDefault, string desc, int n)
	{
		Type t = FindType(p != null ? Module1.PockToString(p) : desc);
		return t ?? (n != 0 ? tDefault : null);
	}

	public unsafe Type GetActiveType(Hashtable _NamespaceDictionary, Pocket* p, uint flags, Type tDefault, byte* desc, int n)
	{
		return GetActiveType(_NamespaceDictionary, p, flags, tDefault, desc == null ? null : new string((sbyte*)desc), n);
	}

	/// <summary>
	/// The first attribute cell of a function (see the top of this file), or null.
	/// </summary>
	public unsafe Pocket* GetAtts(LOCALP* Fn)
	{
		return (Pocket*)((int*)Fn->val)[5];
	}

	/// <summary>
	/// The member name of Interface.Name; with property flags (get 1, set 2) its accessor's name.
	/// </summary>
	public string GetPropertyAccessorName(string name, uint flags, bool n)
	{
		string last = name.Substring(name.LastIndexOf('.') + 1);
		return (flags & 1) != 0 ? "get_" + last : (flags & 2) != 0 ? "set_" + last : last;
	}

	/// <summary>
	/// IL that sets an initialized field to the value the interpreter keeps for it.
	/// </summary>
	public void EmitInstanceFieldInitializerIL(ILGenerator IL, FieldBuilder field)
	{
		IL.Emit(OpCodes.Ldarg_0);
		EmitFieldValue(IL, field);
		IL.Emit(OpCodes.Stfld, field);
	}

	public void EmitSharedFieldInitializerIL(ILGenerator IL, FieldBuilder field)
	{
		EmitFieldValue(IL, field);
		IL.Emit(OpCodes.Stsfld, field);
	}

	void EmitFieldValue(ILGenerator IL, FieldBuilder field)
	{
		IL.Emit(OpCodes.Ldsfld, _ToTelsalinBuilder);
		IL.Emit(OpCodes.Ldc_I4_0);
		IL.Emit(OpCodes.Ldstr, field.Name);
		EmitTypeOf(IL, field.FieldType);
		IL.Emit(OpCodes.Callvirt, typeof(ToTelsalin).GetMethod("GetTriggeredField"));
		IL.Emit(OpCodes.Unbox_Any, field.FieldType);
	}
}
