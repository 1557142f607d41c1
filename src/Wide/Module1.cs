/*
 * Bridges an interpreter to .NET reflection, working on UTF-16 (`char*`) text and on native
 * "pockets". Objects cross the boundary as `GCHandle` pointers: `SaveObject` allocates a handle
 * and records it in `SavedList`, and `GetSavedObject` resolves one back. The invoke paths read the
 * saved arguments, overloads, target and by-ref holders from `tagNET_FROM_APL`, and release the
 * argument and by-ref handles before calling. They then write the result handle and `RetEvent`
 * back into the same structure. Around these sit member searches and filters, type lookup across
 * assemblies, pocket-to-string decoding and a bounded description writer.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using Telsalin;

namespace Wide
{
// The wide-string (UTF-16) repeats of the interpreter-facing functions; every entry point uses
// the one-byte forms of the global Module1.
internal partial class Module1 : global::Module1
{

  /// <summary>
  /// Runs the overload the interpreter picked (method_index into the saved MethodBase array) on the
  /// saved target and returns the result as a new saved handle in from_apl-&gt;function. Exceptions
  /// are reported through ReportException, so the return value is always 0.
  /// </summary>
  internal unsafe static int
  _InvokeMethodMatch(sTelsalinInterfaces* sdyalog, tagNET_FROM_APL* from_apl)
  {
    MethodBase Method = null;
    object result;
    int i;

    object[] args = null;
    object obj = null;

    try
    {
      // The args and byref handles are deleted before the method runs, so an invoke that throws
      // still leaves them released. The local variables keep the objects alive for the call.
      args = (object[])GetSavedObject(from_apl->args);
      MethodBase[] ms = (MethodBase[])GetSavedObject(from_apl->methods);
      Method = ms[from_apl->method_index];

      obj = GetSavedObject(from_apl->handle);

      // Kept in a local because `from_apl->byref` is zeroed below, yet `FillByRefs` must still
      // know whether by-ref holders were supplied.
      void* byrefHandle = from_apl->byref;
      ByRef[] byref = (ByRef[])GetSavedObject(byrefHandle);

      DeleteSavedObject(from_apl->args);
      from_apl->args = (void*)IntPtr.Zero;

      DeleteSavedObject(from_apl->byref);
      from_apl->byref = (void*)IntPtr.Zero;
      from_apl->RetEvent = 0;

      string mname = Method.DeclaringType.ToString();
      // Constructors give back a new object, so `RetEvent` is set to 1 without consulting
      // `should_save_object`. Delegate types are built through `CreateDelegate` instead of their
      // constructor.
      if (TelsalinNet.Utils.IsConstructor(Method))
      {
        if (IsDelegate(Method.DeclaringType) != 0)
          result = CreateDelegate(sdyalog, Method.DeclaringType, args);
        else
          result = ((System.Reflection.ConstructorInfo)Method).Invoke(args);
        from_apl->RetEvent = 1;
      }
      else
      {
        // For a static flag, the call is redirected to a method named "$BASE" plus the original
        // name, with identical parameter types. For example, `Foo(int)` becomes `$BASEFoo(int)`.
        // If no such method exists, `bm` is null and the invoke below throws, which the catch
        // reports.
        if (from_apl->is_static != 0)
        {
          ParameterInfo[] parameterInfos = Method.GetParameters();
          Type[] parameterTypes = new Type[parameterInfos.Length];
          String baseMethodName = "$BASE" + Method.Name;
          for (i = 0; i < parameterTypes.Length; i++)
            parameterTypes[i] = parameterInfos[i].ParameterType;
          MethodInfo bm = Method.DeclaringType.GetMethod(baseMethodName, parameterTypes);
          Method = bm;
        }

        result = Method.Invoke(obj, args);
        if (result != null)
        {
          // The cast holds here because constructors were handled in the other branch.
          // `should_save_object` decides `RetEvent` and may fill `HValue`.
          MethodInfo mi2 = (MethodInfo)Method;
          from_apl->RetEvent = (should_save_object(result, mi2, &(from_apl->HValue))) ? 1 : 0;
        }
      }

      // `Invoke` writes out and ref results back into `args`, so they are copied to the `ByRef`
      // holders only after the call.
      if (byrefHandle != (void*)0)
        FillByRefs(byref, args);

      // A null result yields a zero handle, because `SaveObject` allocates nothing for null.
      from_apl->function = SaveObject(result);
    }
    catch (Exception e)
    {
      ReportException(e, from_apl);
    }
    return 0;
  }

  /// <summary>
  /// Same flow as `_InvokeMethodMatch` for property accessors, without the constructor or "$BASE"
  /// branches. It also frees the overload array handle before invoking.
  /// </summary>
  internal unsafe static int
  _InvokePropMatch(sTelsalinInterfaces* sdyalog, tagNET_FROM_APL* from_apl)
  {
    MethodBase method = null;

    object[] args = null;
    object obj = null;
    object result;
    try
    {
      args = (object[])GetSavedObject(from_apl->args);
      MethodBase[] ms = (MethodBase[])GetSavedObject(from_apl->methods);
      method = ms[from_apl->method_index];

      obj = GetSavedObject(from_apl->handle);

      void* byrefHandle = from_apl->byref;
      ByRef[] byref = (ByRef[])GetSavedObject(byrefHandle);

      DeleteSavedObject(from_apl->args);
      from_apl->args = (void*)IntPtr.Zero;

      DeleteSavedObject(from_apl->byref);
      from_apl->byref = (void*)IntPtr.Zero;

      DeleteSavedObject(from_apl->methods);
      from_apl->methods = (void*)IntPtr.Zero;
      from_apl->RetEvent = 0;

      result = method.Invoke(obj, args);
      if (result != null)
      {
        // A `MethodBase` that is not a `MethodInfo` throws here, and the catch reports it through
        // `ReportException`.
        MethodInfo mi2 = (MethodInfo)method;
        from_apl->RetEvent = (should_save_object(result, mi2, &(from_apl->HValue))) ? 1 : 0;
      }

      if (byrefHandle != (void*)0)
        FillByRefs(byref, args);

      from_apl->function = SaveObject(result);
    }
    catch (Exception e)
    {
      ReportException(e, from_apl);
    }
    return 0;
  }

  /// <summary>
  /// Returns the name of the first overload in a saved `MethodBase` array. It returns null when the
  /// handle resolves to null or the array is empty, and swallows a bad cast as well.
  /// </summary>
  internal unsafe static string
  MethodName(void* methods)
  {
    MethodBase[] ms = null;
    Object obj = null;
    try
    {
      obj = GetSavedObject(methods);
      ms = (MethodBase[])obj;
      if (ms != null)
        return ms[0].Name;
    }
    catch (Exception)
    {
    }
    return null;
  }

  /// <summary>
  /// Converts the pocket to the first field's type with `PockToType`, then assigns it on the saved
  /// target. On failure, a non-null thread map receives the inner exception, or a thread abort
  /// triggers `SyncAbortThread`, and 0 is returned. Without a map, the exception goes out through
  /// `ReturnException`.
  /// </summary>
  internal unsafe static int
  _SetField(sTelsalinInterfaces* sdyalog, void* handle, void* method, LOCALP* args, ThreadMap* map)
  {
    object obj = null;
    FieldInfo[] fields = null;
    String name = null;
    object value = null;

    try
    {
      obj = GetSavedObject(handle);
      fields = (FieldInfo[])GetSavedObject(method);
      name = fields[0].Name;
      value = PockToType(sdyalog, *args, -1, fields[0].FieldType);
      fields[0].SetValue(obj, value);
    }
    catch (Exception e)
    {
      Exception inner = GetInnerException(e);
      if (map != null)
      {
        if (TelsalinNet.Utils.IsThreadAbortException(inner))
          SyncAbortThread(map);
        else
          SetRequestException(map, inner);
        return 0;
      }
      else
      {
        return ReturnException(sdyalog, inner);
      }
    }
    return 0;
  }

  /// <summary>
  /// Null name or handler pointers become null strings before forwarding to `AddEventHandler`.
  /// </summary>
  internal unsafe static int
  _SetEventHandler(sTelsalinInterfaces* sdyalog, Type t, object o, int idx, System.Collections.Hashtable d, int inst, int cls, char* name, char* fn)
  {
    String handler = null;

    String ename =
    (name != null) ? new String(name)
                  : null;

    handler =
    (fn != null) ? new String(fn)
                  : null;

    return AddEventHandler(sdyalog, t, o, idx, d, inst, cls, ename, handler);
  }

  /// <summary>
  /// `Type.FilterName` matches the name exactly. Because only `MemberTypes.Method` is requested,
  /// every `as` cast yields a `MethodInfo`.
  /// </summary>
  internal static MethodInfo[] FindMethods(Type t, BindingFlags binding, string name)
  {
    int i;
    MemberInfo[] memberInfo = null;
    MethodInfo[] methodInfo = null;

    memberInfo = t.FindMembers(MemberTypes.Method, binding, Type.FilterName, name);

    methodInfo = new MethodInfo[memberInfo.Length];

    for (i = 0; i < memberInfo.Length; i++)
      methodInfo[i] = memberInfo[i] as MethodInfo;

    return methodInfo;
  }

  /// <summary>
  /// `which` is a zero-terminated one-byte name. The first pass counts matching return types to
  /// size the array, and the second copies them in order. For example, three overloads with two
  /// returning the target type give an array of length 2.
  /// </summary>
  internal unsafe static MethodInfo[]
  FindMethodsByReturnType(byte* which, Type t, Type target)
  {
    MethodInfo[] mi = null;
    int i, j, k, l;

    MethodInfo[] matches = null;

    mi = FindMethods(t, BindingFlags.Instance | BindingFlags.Static |
              BindingFlags.Public, new string((sbyte*)which));

    l = 0;
    for (j = 0; j < mi.Length; j++)
    {
      if (mi[j].ReturnType.Equals(target))
        l = l + 1;
    }
    matches = new MethodInfo[l];

    k = 0;
    for (i = 0; i < mi.Length; i++)
    {
      if (mi[i].ReturnType.Equals(target))
      {
        matches[k] = mi[i];
        k = k + 1;
      }
    }
    return matches;

  }

  /// <summary>
  /// Returns the count of public events with that name, so 0 means the name is not an event.
  /// </summary>
  internal unsafe static int
  _IsEvent(Type t, char* name)
  {
    MemberInfo[] mInfo = null;
    String n = null;

    n = new string(name);

    mInfo = t.FindMembers(MemberTypes.Event, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static, Type.FilterName, n);

    return mInfo.Length;
  }

  /// <summary>
  /// Drops inherited members that a more derived member with the same signature text replaces. For
  /// example, with `t` = `Derived`, `Object.ToString()` is nulled when `Derived.ToString()` is also
  /// present, because both print as "System.String ToString()". The array is modified in place.
  /// </summary>
  internal static MemberInfo[]
  CheckBaseClasses(Type t, MemberInfo[] mInfo)
  {
    int i, j, k, l;
    MemberInfo[] m = null;


    l = mInfo.Length;

    for (i = 0; i < mInfo.Length; i++)
    {
      if (mInfo[i] != null)
        if (!mInfo[i].DeclaringType.Equals(t))
        {
          for (j = 0; j < mInfo.Length; j++)
          {
            // The `mInfo[i] != null` test stops counting further once entry i is removed, so `l`
            // drops at most once per entry.
            if ((i != j) && (mInfo[j] != null) && (mInfo[i] != null))
              if (0 == String.Compare(mInfo[i].ToString(), mInfo[j].ToString()))
              {
                Type first = mInfo[j].DeclaringType;
                Type second = mInfo[i].DeclaringType;

                if (first.IsSubclassOf(second))
                {
                  mInfo[i] = null;
                  l = l - 1;
                }
              }
          }
        }


    }
    m = new MemberInfo[l];
    int next = 0;
    for (k = 0; k < mInfo.Length; k++)
    {
      if (mInfo[k] != null)
      {
        m[next] = mInfo[k];
        next = next + 1;
      }

    }

    return m;
  }

  /// <summary>
  /// Flags members whose names start with "$", such as the "$BASE" helpers above, and special-name
  /// methods such as property or event accessors and operators.
  /// </summary>
  internal static int Bin(MemberInfo item)
  {
    String bin = null;
    MethodBase method = null;

    bin = "$";

    if (item.Name.StartsWith(bin))
      return 1;


    if (item.MemberType == MemberTypes.Method)
    {
      method = (MethodBase)item;
      if (method.IsSpecialName == true)
        return 1;
    }

    return 0;
  }


  internal static MemberInfo[]
  BinUnwanteds(MemberInfo[] Old)
  {
    int i;
    int j;
    MemberInfo[] New = null;

    j = 0;
    for (i = 0; i < Old.Length; i++)
      if (Bin(Old[i]) == 0)
        j = j + 1;

    New = new MemberInfo[j];

    // `j = i` resets `j` to 0, so the second pass fills `New` from the start. Its length equals
    // the count from the first pass.
    for (i = 0, j = i; i < Old.Length; i++)
      if (Bin(Old[i]) == 0)
      {
        New[j] = Old[i];
        j = j + 1;
      }

    return New;
  }

  /// <summary>
  /// Leaves `*lp` untouched when the type has no default property, the property is not found, or
  /// reading it throws.
  /// </summary>
  internal unsafe static void
  _GetDefaultProperty(sTelsalinInterfaces* sdyalog, object o, Type t, LOCALP* lp)
  {
    PropertyInfo p = null;
    String pName = null;
    object pValue = null;
    pName = TelsalinNet.Utils.FindDefaultProperty(t);
    try
    {
      if (pName != null)
      {
        p = t.GetProperty(pName);
        if (p != null)
        {
          pValue = p.GetValue(o, null);
          *lp = ObjectToPock(sdyalog, pValue);
        }

      }
    }
    catch (Exception)
    {
    }
    return;
  }

  /// <summary>
  /// Does nothing and returns 0 when no default property exists. Conversion or setter failures go
  /// out through `ReturnException`.
  /// </summary>
  internal unsafe static int
  _SetDefaultProperty(sTelsalinInterfaces* sdyalog, object o, Type t, LOCALP* lp)
  {
    PropertyInfo p = null;
    String pName = null;
    object pValue = null;
    pName = TelsalinNet.Utils.FindDefaultProperty(t);
    try
    {
      if (pName != null)
      {
        p = t.GetProperty(pName);
        if (p != null)
        {
          pValue = PockToObject(sdyalog, *lp);
          p.SetValue(o, pValue, null);
        }

      }
    }
    catch (Exception e)
    {
      return ReturnException(sdyalog, e);
    }
    return 0;
  }

  internal unsafe static int
  InitBridge(int sdyalog, char* name, void** idomain)
  {
    return _InitBridge(sdyalog, name, idomain);
  }

  internal static void
  _ExitApplication(int n)
  {
    System.Environment.Exit(n);
    return;
  }

  internal static void
  ExitApplication(int n)
  {
    _ExitApplication(n);
    return;
  }



  // Unload App domain
  internal unsafe static int
  BinAppDomain(int* sdyalog, void** domain)
  {
    int rc = 0;
    AppDomain adom = null;

    // `rc` becomes 1, and `*domain` is cleared, only when both the delete and the unload succeed.
    if (*domain != null)
    {
      try
      {
        adom = (AppDomain)DeleteSavedObject(*domain);
        AppDomain.Unload(adom);
        *domain = (void*)IntPtr.Zero;
        rc = 1;
      }
      catch (Exception) { }
    }
    return rc;

  }

  /// <summary>
  /// Writes a zero-terminated description into `cp`, which holds `len` chars; one char is reserved
  /// for the terminator. With `full` set, and when `ToString` differs from the type name, it
  /// appends `:'text'`, truncating with "...". Example: `len` 20 with a 7-char type name leaves 12.
  /// A 13-char text gives `i` 12, which is more than 6, so 6 chars plus "..." are written. That
  /// makes 7 + 2 + 6 + 3 + 1 + 1 = 20.
  /// </summary>
  internal unsafe static int
  _GetDesc(void* handle, void* type, char* cp, int len, int full)
  {
    String astring = null;
    int n;
    String name = null;
    object o = null;
    char* cp2;
    int i;
    char* stype;
    Exception e = null;

    Type t = null;

    o = GetSavedObject(handle);

    if (o != null)
    {
      char* cp1 = cp;

      t = GetSavedType(o, type);

      name = t.ToString();
      len = len - 1;

      stype = StringToHGlobal(name);
      n = (len < name.Length) ? len : name.Length;

      wmemmove(cp, stype, (uint)n);
      cp = cp + n;
      len = len - n;

      if (full != 0)
      {
        try
        {
          astring = o.ToString();
        }
        catch (Exception ee)
        {
          e = ee;
          // A `ToString` that throws is described by its inner exception's message instead.
          astring = GetInnerException(e).Message;
        }
        if ((astring != null) && (len > 6) && 0 != String.Compare(astring, name))
        {
          cp2 = StringToHGlobal(astring);
          *cp = ':';
          cp = cp + 1;
          *cp = '\'';
          cp = cp + 1;

          i = (len < astring.Length) ? len : astring.Length;
          // The 6 chars held back cover the two opening marks, the three dots and the closing
          // quote.
          if (i > (len - 6))
          {
            wmemmove(cp, cp2, (uint)(len - 6));
            cp = cp + (len - 6);
            *cp = '.';
            cp = cp + 1;
            *cp = '.';
            cp = cp + 1;
            *cp = '.';
            cp = cp + 1;
          }
          else
          {
            wmemmove(cp, cp2, (uint)i);
            cp = cp + i;
          }
          *cp = '\'';
          cp = cp + 1;
          FreeHGlobal(cp2);
        }
      }
      *cp = (char)0;
      cp = cp + 1;
      FreeHGlobal(stype);
      return 1;
    }
    else
      return 0;
  }

  /// <summary>
  /// Returns the type from the first non-null assembly that defines it, or null when none does.
  /// </summary>
  internal static Type _IsType(Assembly[] Assemblies, String s)
  {
    int i;
    Type t = null;
    for (i = 0; i < Assemblies.Length; i++)
    {
      if (Assemblies[i] != null)
      {
        t = Assemblies[i].GetType(s);
        if (t != null)
          break;
      }
    }
    return t;
  }

  /// <summary>
  /// Returns null for a null handle, an empty name, a handle that is not an `Assembly[]`, or any
  /// exception.
  /// </summary>
  internal unsafe static Type
  _IsType(void* ass, String s)
  {
    Assembly[] Assemblies = null;
    Type t = null;

    Object obj = null;

    try
    {
      obj = GetSavedObject(ass);

      if ((ass != null) && (s.Length != 0))
      {
        Assemblies = (Assembly[])GetSavedObject(ass);
        return _IsType(Assemblies, s);
      }
    }
    catch (Exception)
    {
    }
    return t;
  }

  internal unsafe static Type
  _IsType(void* ass, char* cp)
  {
    String s = null;
    s = new string(cp);
    return _IsType(ass, s);

  }

  internal unsafe static Type
  _IsType(Assembly[] Assemblies, char* cp)
  {
    String s = null;
    s = new string(cp);

    return _IsType(Assemblies, s);
  }

  /// <summary>
  /// Wraps the interpreter's error number, message, stack and source text in a `TelsalinException`
  /// and returns a saved handle to it.
  /// </summary>
  internal unsafe static void*
  _CreateTelsalinException(int error, char* msg, char* stack, char* source)
  {
    TelsalinNet.TelsalinException e = null;
    e = new TelsalinNet.TelsalinException(error, AVToString(msg), AVToString(stack), AVToString(source));
    return SaveObject(e);
  }

  /// <summary>
  /// Builds a plain `Exception` whose message is the pocket's text. `PockToString` yields null for
  /// pocket types it does not decode.
  /// </summary>
  internal unsafe static void*
  _CreateException(LOCALP* lp)
  {
    Exception e = null;
    String msg = null;
    msg = PockToString(*lp);
    e = new Exception(msg);
    return SaveObject(e);
  }

  internal static void
  _BridgeStop()
  {
    int i = 0;
  }

  /// <summary>
  /// Returns 1 whenever `LoadFrom` succeeded. A later exception from `ReadAssembly` is swallowed
  /// and does not change the result.
  /// </summary>
  internal unsafe static int
  _LoadAssembly(sTelsalinInterfaces* sdyalog, char* file, int read)
  {
    Assembly ass = null;
    String fname = null;
    try
    {
      fname = new string(file);
      ass = Assembly.LoadFrom(fname);
      if ((ass != null) && (read != 0))
        ReadAssembly(sdyalog, ass);
    }
    catch (Exception) { }

    return (null != ass) ? 1 : 0;
  }

  /// <summary>
  /// Compares only the file-name parts, ignoring case. For example, `C:\x\Foo.DLL` matches a
  /// CodeBase ending in `foo.dll`. Assemblies whose CodeBase throws are skipped.
  /// </summary>
  internal static Assembly
  FindAssemblyByFileName(Assembly[] all, String name)
  {
    int i;
    String fileName;
    String candidate;

    fileName = System.IO.Path.GetFileName(name);

    for (i = 0; i < all.Length; i++)
    {
      try
      {
        candidate = System.IO.Path.GetFileName(all[i].CodeBase);
        if (0 == String.Compare(fileName, candidate, true))
          return all[i];
      }
      catch (Exception) { }
    }
    return null;
  }

  /// <summary>
  /// Saves the base type of the object's saved type. A type without a base, or a null type, gives a
  /// zero handle.
  /// </summary>
  internal unsafe static void*
  _GetBaseImplementation(sTelsalinInterfaces* sdyalog, void* handle, void* type)
  {
    Type TBase = null;
    Object obj;
    obj = GetSavedObject(handle);
    TBase = GetSavedType(obj, type);

    if (TBase != null)
      TBase = TBase.BaseType;

    return SaveObject(TBase);
  }

  internal static Type
  GetTypeFromCurrentDomain(String name)
  {
    int i;
    Type t;
    Assembly[] Assemblies;
    AppDomain d = null;

    t = null;
    Assemblies = null;

    d = AppDomain.CurrentDomain;

    Assemblies = d.GetAssemblies();
    for (i = 0; i < Assemblies.Length; i++)
    {
      t = Assemblies[i].GetType(name);
      if (t != null)
        break;
    }
    return t;
  }



  /// <summary>
  /// Forces a full garbage collection and always reports 1.
  /// </summary>
  internal static int
  _Compact()
  {
    System.GC.Collect();
    return 1;
  }

/*
   Adds enum entries of type assuming that hl and hr are object containing values of enummeration,
   and it can add them with bitsOR
   Name: AddEnum
   IN arguments:
   void *hl, void *hr - left and right object
   */

  internal unsafe static int
  AddEnum(sTelsalinInterfaces* sdyalog, LOCALP* args, void* hl, void* hr, LOCALP* rslt)
  {
    Type tl;
    object ol = null;
    object or = null;
    tl = null;
    if (((hl != null) && (hr != null)))
    {
      ol = GetSavedObject(hl);
      or = GetSavedObject(hr);

      tl = ol.GetType();
      Type tr = or.GetType();
      // Only two values of the same enum type are combined, OR-ed as `Int32`. For example,
      // `FileAccess.Read` (1) and `FileAccess.Write` (2) give 3, which is `ReadWrite`. Returns 0
      // otherwise, leaving `*rslt` untouched.
      if ((tl.Equals(tr)) && (tl.IsEnum))
      {
        int r = System.Convert.ToInt32(ol);
        r |= System.Convert.ToInt32(or);
        object n = System.Enum.ToObject(tl, r);
        *rslt = ObjectToPock(sdyalog, n);
        return 1;
      }
    }
    return 0;
  }

  /// <summary>
  /// Converts whatever `_RunOperator` returns and reports 1 only for a non-null result.
  /// </summary>
  internal unsafe static int
  RunBinaryOperator(sTelsalinInterfaces* sdyalog, LOCALP* args, void* hl, void* hr, LOCALP* rslt, char* name, int fn)
  {
    Object r = null;

    r = _RunOperator(sdyalog, args, hl, hr, name, fn);
    *rslt = ObjectToPock(sdyalog, r);

    return (null != r) ? 1 : 0;
  }

  /// <summary>
  /// Same steps as `RunBinaryOperator`, for operators whose result is boolean.
  /// </summary>
  internal unsafe static int
  RunBoolOperator(sTelsalinInterfaces* sdyalog, LOCALP* args, void* hl, void* hr, LOCALP* rslt, char* name, int fn)
  {
    Object r = null;
    r = _RunOperator(sdyalog, args, hl, hr, name, fn);
    *rslt = ObjectToPock(sdyalog, r);

    return (null != r) ? 1 : 0;
  }

  internal static
  void _InSysError()
  {
    System.Diagnostics.Debugger.Break();
    return;
  }
  /// <summary>
  /// When a parent type handle is given, looks the name up as a nested type. Otherwise it searches
  /// the saved assembly array. A miss yields a zero handle.
  /// </summary>
  internal unsafe static void*
  _GetMyType(sTelsalinInterfaces* sdyalog, void* ptype, void* ass, char* name)
  {
    Type t;
    String typeName = null;
    Type parentType = null;

    t = null;



    typeName = new string(name);
    if (ptype != null)
    {
      parentType = (Type)GetSavedObject(ptype);
      t = parentType.GetNestedType(typeName);
    }
    else
      t = _IsType(ass, typeName);

    return SaveObject(t);

  }

  internal unsafe static Type[]
  AppendTypes(Type[] all, Type[] some)
  {
    int i, j;
    Type[] Res = null;

    Res = new Type[all.Length + some.Length];
    for (i = 0; i < all.Length; i++)
      Res[i] = all[i];

    // `i` carries on from the first loop, so `some` is placed right after `all`.
    for (j = 0; j < some.Length; j++, i++)
      Res[i] = some[j];

    return Res;
  }

  /// <summary>
  /// Only the first method found with the name decides the flags: 0x8000 virtual, 0x0040 static and
  /// 0x0001 public. A public static non-virtual method gives 0x0041.
  /// </summary>
  internal unsafe static uint
  _GetMemberFlags(void* type, char* name, uint nlen)
  {
    uint flags;
    MethodBase[] mb;
    MemberInfo[] mi;
    Type t;

    String n;
    t = null;
    mi = null;
    mb = null;
    n = AVToString(name, nlen);

    t = (Type)GetSavedObject(type);

    flags = 0;

    mi = t.FindMembers(MemberTypes.Method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,        Type.FilterName, n);

    if (mi.Length > 0)
    {
      mb = Array.ConvertAll(mi, m => (MethodBase)m);

      if (0 != (mb[0].Attributes & MethodAttributes.Virtual))
        flags |= 0x8000; //(1 << 15); 

      if (0 != (mb[0].Attributes & MethodAttributes.Static))
        flags |= 0x0040; //(1 <<  6);

      // Access is an enumerated field, not separate bits. `Family` (4) shares bits with `Public`
      // (6), so it is masked and compared for equality.
      if ((mb[0].Attributes & MethodAttributes.MemberAccessMask) == MethodAttributes.Public)
        flags |= 0x0001; //1 << 0;
    }
    return flags;
  }

  /// <summary>
  /// Returns 1 when the class has a method with the interface method's name and exact parameter
  /// types.
  /// </summary>
  internal unsafe static uint
  _ClassImplementsMember(void* cType, void* iType, char* name, uint n_len)
  {
    int i;
    ParameterInfo[] pInfo;
    Type[] pTypes;
    MethodInfo m1, m2;
    String s;
    Type TClass;
    TClass = GetSavedType(null, cType);

    Type IClass;
    IClass = GetSavedType(null, iType);

    s = null;
    m1 = null;
    m2 = null;
    pInfo = null;
    pTypes = null;
    s = new string(name, 0, (int)n_len);
    m1 = IClass.GetMethod(s, BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
    if (m1 != null)
    {
      pInfo = m1.GetParameters();
      pTypes = new Type[pInfo.Length];
      for (i = 0; i < pTypes.Length; i++)
        pTypes[i] = pInfo[i].ParameterType;
      m2 = TClass.GetMethod(s, pTypes);
    }
    return (uint)((null != m2)?1:0);

  }

  /// <summary>
  /// Counts 16-bit units up to, but not including, the zero terminator.
  /// </summary>
  internal unsafe static uint
  symlen(ushort* sp)
  {
    uint i = 0U;

    while (*sp++ != 0)
      ++i;

    return i;
  }

  /// <summary>
  /// Copies the zero-terminated UTF-16 symbol that starts at `pf.simple_char` into a string.
  /// </summary>
  internal unsafe static string
  SymToString(Pocket* sym)
  {
    int i;
    ushort* C;
    uint l;
    char[] s;
    s = null;
    l = 0;
    l = symlen(&(sym->pf.simple_char));
    s = new char[l];
    C = &(sym->pf.simple_char);
    for (i = 0; i < l; i++)
    {
      ushort n = *C;
      s[i] = (char)n;
      C += 1;

    }
    return new string(s);
  }

  /// <summary>
  /// Writes each dimension's length into `p-&gt;pd`, and starts `elem` at the lower bounds for
  /// later iteration. For example, bounds 1..3 give a length of 3.
  /// </summary>
  internal unsafe static void
  FillArrayShape(Array array, Pocket* p, int[] lower, int[] upper, int[] elem)
  {

    int i, rank;
    rank = array.Rank;
    for (i = 0; i < rank; i++)
    {
      upper[i] = array.GetUpperBound(i);
      lower[i] = array.GetLowerBound(i);
      p->pd[i] = upper[i] + 1 - lower[i];
      elem[i] = lower[i];
    }

  }

  internal unsafe static Pocket*
  ObjectToPock(sTelsalinInterfaces* sdyalog, Object obj)
  {
    return ValueToPock(sdyalog, obj, 1);
  }

  internal unsafe static Pocket*
  ObjectToNewPock(sTelsalinInterfaces* sdyalog, Object obj)
  {
    return ValueToPock(sdyalog, obj, 0);
  }

  /// <summary>
  /// For the two `pt.type` codes tested, the count is the product of the `rank` dimensions. The
  /// other recognised cases count as 1, and everything else as 0.
  /// </summary>
  internal unsafe static uint
  Bound(Pocket* p)
  {

    uint i;
    i = 0;
    if (p != null)
    {
      if ((p->pt.type == 15) || (p->pt.type == 7))
      {
        i = 1;
        for (var j = 0; j < p->pt.rank; j++)
          i *= (uint)(p->pd[j]);

      }

      else if (p->ps == 22741)
        i = 1;

      else if (_IsFunction(p) != null)
        i = 1;

    }

    return i;
  }

  internal unsafe static string
  AVToString(char* buf, uint len)
  {
    return new string(buf, 0, (int)len);
  }

  internal unsafe static string
  AVToString(char* buf)
  {
    return new string(buf);
  }

  /// <summary>
  /// Character data begins right after the `rank` dimension words, at `pd[rank]`. Types 1 to 6 and
  /// unknown types give null.
  /// </summary>
  internal unsafe static string
  PockToString(Pocket* p)
  {
    uint i;
    uint* C;
    int cc;
    String rslt = null;
    uint bound;
    byte* b;
    char[] t;
    System.Text.UTF32Encoding u;
    char[] s = null;
    u = null;
    t = null;

    if (p != null)
    {
      bound = Bound(p);
      switch (p->pt.type)
      {
      // Simplechar
      case 0:
        rslt = AVToString((char*)&p->pd[p->pt.rank], Bound(p));
        break;
      case 1:
        break;
      case 2:
        break;
      case 3:
        break;
      case 4:
        break;
      case 5:
        break;
      case 6:
        break;
      // Char
      case 7:
        // One-byte chars are widened directly, so byte values map to U+0000 to U+00FF.
        s = new char[bound];
        b = (byte*)&(p->pd[p->pt.rank]);
        for (i = 0; i < bound; i++)
        {
          byte n = *b;
          s[i] = (char)n;
          b += 1;
        }
        rslt = new string(s);
        break;
      // Widechar
      case 8:
        ushort* c = (ushort*)&(p->pd[p->pt.rank]);
        rslt = new string((char*)c, 0, (int)bound);
        break;
      // Quadchar
      case 9:
        // The first pass counts UTF-16 units so `t` is sized exactly. A code point above U+FFFF,
        // such as 0x1F600, takes two chars.
        cc = 0;
        u = new System.Text.UTF32Encoding();
        C = (uint*)&(p->pd[p->pt.rank]);
        for (i = 0; i < bound; i++)
        {
          byte []z = System.BitConverter.GetBytes(*C);
          cc += u.GetCharCount(z);
          C += 1;
        }
        t = new char[cc];
        C = (uint*)&(p->pd[p->pt.rank]);
        cc = 0;
        for (i = 0; i < bound; i++)
        {
          byte []z = System.BitConverter.GetBytes(*C);
          cc += u.GetChars(z, 0, 4, t, cc);
          C += 1;
        }
        rslt = new string(t);
        break;
      default:
        rslt = null;
        break;
      }
    }
    else
      rslt = null;
    return rslt;
  }

  /// <summary>
  /// Stores `val` as a `bool` or as a 0/1 byte at index `elem`. With `inc` set, `elem` then
  /// advances like an odometer. For example, with `dims` {2,3}, `elem` {0,2} becomes {0,3} and
  /// carries to {1,0}. The first index is never wrapped.
  /// </summary>
  internal static
  void SetBooleanElement(Array array, int val, uint[] elem, uint[] dims, int inc, int bools)
  {
    int i;
    int rank = dims.Length;

    if (bools != 0)
    {
      bool b = (0 != val) ? true : false;
      array.SetValue(b, Array.ConvertAll(elem, e => (int)e));
    }
    else
    {
      byte x, y;
      if (0 != val)
        x = 1;
      else
        x = 0;
      y = x;
      array.SetValue(y, Array.ConvertAll(elem, e => (int)e));
    }
    if (inc != 0)
    {
      elem[rank - 1] += 1;
      for (i = rank - 1; i >= 0; i--)
      {
        if (i > 0 && elem[i] >= dims[i])
        {
          elem[i - 1] += 1;
          elem[i] = 0;
        }
      }
    }


  }

  /// <summary>
  /// Handles are `GCHandle` values passed as pointers. Null gives null, and any exception from
  /// resolving the handle also gives null.
  /// </summary>
  internal unsafe static Object
  GetSavedObject(void* i)
  {
    if (i == null)
      return null;

    try
    {
      return ((GCHandle)((IntPtr)i)).Target;
    }
    catch (Exception) { return null; }
  }

  /// <summary>
  /// Each call allocates a new normal `GCHandle`, which keeps the object reachable until it is
  /// freed, and records it in `SavedList`. A null object gives a zero handle.
  /// </summary>
  internal unsafe static void*
  SaveObject(Object @object)
  {
    void* rslt;
    GCHandle gch;
    String type;
    rslt = (void*)(IntPtr)0;
    int alloc = SavedList.count();
    if (@object != null)
    {
      gch = GCHandle.Alloc(@object);
      rslt = (void*)(IntPtr)gch;

      type = @object.ToString();

      SavedList.add(@object, rslt);
      // Each report flag triggers its `SavedList` action once and is then cleared.
      if (ReportSum != 0)
      {
        SavedList.sum();
        ReportSum = 0;
      }
      if (ReportDump != 0)
      {
        SavedList.dump();
        ReportDump= 0;
      }
      if (ReportCmp != 0)
      {
        SavedList.cmp();
        ReportCmp = 0;
      }
      if (ReportSnap != 0)
      {
        SavedList.snap();
        ReportSnap = 0;
      }

    }
    return rslt;
  }
}
}
