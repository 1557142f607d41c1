using System;
using System.Collections;
using System.IO;
using System.Reflection;
using TelsalinNet;

internal partial class Module1
{
	/// <summary>
	/// The member kinds that IsMember reports: 0 when the name is none of them.
	/// </summary>
	internal const int MemberMethod = 1, MemberProperty = 2, MemberField = 3, MemberEvent = 4;

	/// <summary>
	/// Loads the named assemblies into this (the workspace's) domain and hands back the saved
	/// array of the session's assemblies: those already in ass, and the named ones after them.
	/// </summary>
	internal unsafe static void* _LoadAssemblies(sTelsalinInterfaces* sdyalog, void* domain, void* ass, byte* names)
	{
		return SaveObject(GetAssemblyArray(ass, names, 1));
	}

	/// <summary>
	/// The saved assembly array at asms, with the assemblies named in names (separated by commas,
	/// semicolons or new lines: simple or full names, or files) loaded and added. With no saved
	/// array the list starts empty, or from the core library when n is not 0.
	/// </summary>
	internal unsafe static object GetAssemblyArray(void* asms, byte* names, int n)
	{
		ArrayList all = new ArrayList();
		Assembly[] saved = GetSavedObject(asms) as Assembly[];
		if (saved != null)
			all.AddRange(saved);
		else if (n != 0)
			all.Add(typeof(object).Assembly);
		if (names != null)
		{
			foreach (string name in new string((sbyte*)names).Split(new char[] { ',', ';', '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				Assembly a = LoadNamed(name.Trim());
				if (!all.Contains(a)) all.Add(a);
			}
		}
		return (Assembly[])all.ToArray(typeof(Assembly));
	}

	/// <summary>
	/// An assembly already loaded under that name or file name, else loaded by name, else from
	/// the file; throws when none can be had.
	/// </summary>
	static Assembly LoadNamed(string name)
	{
		Assembly a = FindAssembly(name);
		if (a == null) a = FindAssemblyByFileName(AppDomain.CurrentDomain.GetAssemblies(), name);
		if (a != null) return a;
		if (File.Exists(name)) return Assembly.LoadFrom(name);
		try
		{
			return Assembly.Load(name);
		}
		catch (FileNotFoundException)
		{
#pragma warning disable 618
			a = Assembly.LoadWithPartialName(name);
#pragma warning restore 618
		}
		if (a == null) throw new FileNotFoundException("Could not load assembly " + name, name);
		return a;
	}

	/// <summary>
	/// Whether any type of the saved assemblies lies in that namespace or one below it.
	/// </summary>
	internal unsafe static bool _IsNamespace(sTelsalinInterfaces* sdyalog, void* ass, byte* name)
	{
		Assembly[] all = GetSavedObject(ass) as Assembly[];
		return all != null && IsNamespaceIn(all, new string((sbyte*)name));
	}

	static bool IsNamespaceIn(Assembly[] all, string name)
	{
		foreach (Assembly a in all)
		{
			foreach (Type t in ExportedTypes(a))
			{
				if (t.Namespace != null && (t.Namespace == name || t.Namespace.StartsWith(name + ".")))
					return true;
			}
		}
		return false;
	}

	internal static Type[] ExportedTypes(Assembly a)
	{
		try
		{
			return a.IsDynamic ? new Type[0] : a.GetExportedTypes();
		}
		catch (Exception)
		{
			return new Type[0];
		}
	}

	/// <summary>
	/// 1 when the name is a type of the domain's assemblies, 2 when it is a namespace, else 0.
	/// </summary>
	internal static int _IsTypeOrNamespace(string list)
	{
		if (GetTypeFromCurrentDomain(list) != null) return 1;
		return IsNamespaceIn(AppDomain.CurrentDomain.GetAssemblies(), list) ? 2 : 0;
	}

	/// <summary>
	/// What a name is on a type, or on an object of it: a method, property, field or event (see
	/// MemberMethod ...), or 0. *list gets the saved members of that name (MethodBase[],
	/// PropertyInfo[], FieldInfo[] or EventInfo[]) and *fnsyn their syntax: 1 the member exists,
	/// 2 it takes arguments, 4 it gives a result. Non-public members count only when flags is
	/// not 0.
	/// </summary>
	internal unsafe static int _IsMember(Type t, object o, byte* name, int* fnsyn, void** list, int flags)
	{
		BindingFlags binding = BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.FlattenHierarchy;
		if (flags != 0) binding |= BindingFlags.NonPublic;
		MemberInfo[] found = CheckBaseClasses(t, t.GetMember(new string((sbyte*)name), binding));
		if (found.Length == 0) return 0;
		int kind, syn = 1;
		Array members;
		switch (found[0].MemberType)
		{
			case MemberTypes.Method:
				MethodBase[] methods = Array.ConvertAll(found, m => m as MethodBase);
				foreach (MethodInfo m in methods)
				{
					if (m.GetParameters().Length > 0) syn |= 2;
					if (!Utils.IsVoid(m.ReturnType)) syn |= 4;
				}
				kind = MemberMethod;
				members = methods;
				break;
			case MemberTypes.Property:
				PropertyInfo[] props = Array.ConvertAll(found, m => m as PropertyInfo);
				foreach (PropertyInfo pi in props)
				{
					if (pi.GetIndexParameters().Length > 0) syn |= 2;
					if (pi.CanRead) syn |= 4;
				}
				kind = MemberProperty;
				members = props;
				break;
			case MemberTypes.Field:
				syn |= 4;
				kind = MemberField;
				members = Array.ConvertAll(found, m => m as FieldInfo);
				break;
			case MemberTypes.Event:
				kind = MemberEvent;
				members = Array.ConvertAll(found, m => m as EventInfo);
				break;
			default:
				return 0;
		}
		*fnsyn = syn;
		if (list != null) *list = SaveObject(members);
		return kind;
	}

	/// <summary>
	/// The names of the type's members, once each, as a pocket. The low bits of classes pick the
	/// kinds (a MemberTypes mask; 0 for all but constructors); property accessors, operators and
	/// $ names are left out.
	/// </summary>
	internal unsafe static Pocket* _GetMembers(sTelsalinInterfaces* sdyalog, Type t, int classes, BindingFlags flags)
	{
		int kinds = classes & 0xff;
		ArrayList names = new ArrayList();
		foreach (MemberInfo m in BinUnwanteds(t.GetMembers(flags)))
		{
			bool wanted = kinds == 0 ? m.MemberType != MemberTypes.Constructor : (kinds & (int)m.MemberType) != 0;
			if (wanted && !names.Contains(m.Name)) names.Add(m.Name);
		}
		return ObjectToPock(sdyalog, names.ToArray(typeof(string)));
	}

	/// <summary>
	/// The class tree of the object's (or the saved) type, as names: one item a level, from the
	/// type down to Object, each the class followed by the interfaces it adds. 0 with no type.
	/// </summary>
	internal unsafe static int _GetClassTree(sTelsalinInterfaces* sdyalog, void* handle, void* type, LOCALP* rslt)
	{
		Type t = GetSavedType(GetSavedObject(handle), type);
		if (t == null) return 0;
		ArrayList levels = new ArrayList();
		for (; t != null; t = t.BaseType)
		{
			ArrayList level = new ArrayList();
			level.Add(t.FullName);
			foreach (Type i in t.GetInterfaces())
			{
				if (t.BaseType == null || !i.IsAssignableFrom(t.BaseType)) level.Add(i.FullName);
			}
			levels.Add(level.ToArray(typeof(string)));
		}
		*(Pocket**)rslt = ObjectToPock(sdyalog, levels.ToArray());
		return 1;
	}

	/// <summary>
	/// The saved default property of the type (PropertyInfo[]), with its syntax in *fnsyn as
	/// IsMember gives it; null when the type has none.
	/// </summary>
	internal unsafe static void* _FindNetDefaultProp(sTelsalinInterfaces* sdyalog, Type t, uint* fnsyn)
	{
		string name = t == null ? null : Utils.FindDefaultProperty(t);
		PropertyInfo[] props = name == null ? new PropertyInfo[0] : Array.FindAll(t.GetProperties(), p => p.Name == name);
		if (props.Length == 0) return null;
		uint syn = 1;
		foreach (PropertyInfo pi in props)
		{
			if (pi.GetIndexParameters().Length > 0) syn |= 2;
			if (pi.CanRead) syn |= 4;
		}
		*fnsyn = syn;
		return SaveObject(props);
	}
}

partial class MetadataReader
{
	public unsafe MetadataReader(sTelsalinInterfaces* sdyalog)
	{
		this.sdyalog = sdyalog;
	}

	/// <summary>
	/// Tells the interpreter each public type of the assembly, with the assembly's name, through
	/// its objects interface, and counts them.
	/// </summary>
	public unsafe int ReadAssembly(Assembly Ass)
	{
		int n = 0;
		string assembly = GetAssemblyName(Ass);
		foreach (Type t in Module1.ExportedTypes(Ass))
		{
			fixed (char* a = assembly, name = t.FullName)
			{
				((delegate* unmanaged[Cdecl]<char*, char*, void>)sdyalog->objects->AddType)(a, name);
			}
			n++;
		}
		return n;
	}
}

public partial class ToTelsalinDelegates
{
	/// <summary>
	/// The saved type of that name, from any assembly of the domain; with no name, the type of the
	/// handle's object.
	/// </summary>
	public unsafe void* GetTypeOf(sTelsalinInterfaces* sdyalog, void* handle, byte* name)
	{
		Type t = name != null && *name != 0 ? Module1.GetTypeFromCurrentDomain(new string((sbyte*)name)) : Module1.GetSavedType(Module1.GetSavedObject(handle), null);
		void* result = Module1.SaveObject(t);
		return result;
	}
}
