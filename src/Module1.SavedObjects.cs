internal partial class Module1
{
    /// <summary>
    /// Handle values freed and not given out again: Mono cannot tell a freed handle without
    /// crashing, so whatever takes a handle back looks here first (IsFreed).
    /// </summary>
    static System.Collections.Generic.HashSet<System.IntPtr> Freed = new System.Collections.Generic.HashSet<System.IntPtr>();

    /// <summary>
    /// Every access to Freed in this class takes the lock on the set itself, so a lookup never runs
    /// while another thread is adding or removing a handle value.
    /// </summary>
    internal static unsafe bool IsFreed(void* handle)
    {
        lock (Freed) return Freed.Contains((System.IntPtr)handle);
    }

    /// <summary>
    /// Pins an object behind a normal GCHandle and returns the handle as a raw pointer. The handle
    /// must later be released through DeleteSavedObject or _Destroy. A null object allocates
    /// nothing and returns null.
    /// </summary>
    internal static unsafe void* SaveObject(object @object)
    {
        void* handle;
        System.Runtime.InteropServices.GCHandle g;
        string s = null;
        handle = null;
        int c = SavedList.count();
        if (@object != null)
        {
            // A normal (strong) handle keeps the object reachable until the handle is freed, even
            // if nothing else refers to it.
            g = System.Runtime.InteropServices.GCHandle.Alloc(@object);
            handle = (void*)(System.IntPtr)g;
            // The runtime may give out a handle value that was freed earlier. Dropping it from
            // Freed here stops IsFreed from reporting the new, live handle as freed.
            lock (Freed) Freed.Remove((System.IntPtr)g);
            s = @object.ToString();
            // SavedList records the object under its handle. DeleteSavedObject and _Destroy remove
            // that entry when the handle is released.
            SavedList.add(@object, handle);
            // The ReportSum, ReportDump, ReportCmp and ReportSnap flags each fire their SavedList
            // report once, then reset to zero.
            if (ReportSum != 0)
            {
                SavedList.sum();
                ReportSum = 0;
            }
            if (ReportDump != 0)
            {
                SavedList.dump();
                ReportDump = 0;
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
        void* ReturnValue = handle;
        return ReturnValue;
    }

    /// <summary>
    /// Releases a handle made by SaveObject and returns the object it held, so the caller keeps a
    /// managed reference after the handle is gone. A null or already freed handle returns null and
    /// is left untouched.
    /// </summary>
    internal static unsafe object DeleteSavedObject(void* i)
    {
        object v = null;
        v = null;
        object ReturnValue;
        System.IntPtr ptr;
        System.Runtime.InteropServices.GCHandle g;
        int c = SavedList.count();
        // IsFreed is checked before the pointer is cast back to a GCHandle, because the cast and
        // Target read are what must not run on a freed handle.
        if (i != null && !IsFreed(i))
        {
            try
            {
                ptr = new System.IntPtr(i);
                g = (System.Runtime.InteropServices.GCHandle)ptr;
                // The target is read before Free, since a freed handle can no longer yield it. If
                // a later step throws, the object already read is still returned.
                v = g.Target;
                SavedList.remove(v, i);
                g.Free();
                // Recording the value in Freed makes a second delete of the same pointer a no-op
                // instead of touching a dead handle.
                lock (Freed) Freed.Add(ptr);
            }
            catch (System.Exception)
            {
            }
        }
        ReturnValue = v;
        return ReturnValue;
    }

    /// <summary>
    /// Frees a handle and, when dispose is nonzero, disposes its target if it implements
    /// IDisposable. Returns -1 if the handle was already freed or the release threw, and 1
    /// otherwise, including for a null handle.
    /// </summary>
    internal static unsafe int _Destroy(void* handle, int dispose)
    {
        object o = null;
        System.IDisposable iD = null;
        int ReturnValue;
        System.IntPtr handleh;
        System.Runtime.InteropServices.GCHandle g;
        int c = SavedList.count();
        if (handle != null)
        {
            if (IsFreed(handle)) return -1;
            try
            {
                handleh = new System.IntPtr(handle);
                g = (System.Runtime.InteropServices.GCHandle)handleh;
                o = g.Target;
                // Unlike DeleteSavedObject, this frees the handle before removing the SavedList
                // entry; the object reference in o stays valid for the Dispose step below.
                g.Free();
                lock (Freed) Freed.Add(handleh);
                SavedList.remove(o, handle);
            }
            catch (System.Exception)
            {
                ReturnValue = -1;
                return ReturnValue;
            }
            // A failing Dispose is swallowed and the result stays 1, because the handle itself has
            // already been released.
            if (o != null && dispose != 0)
            {
                try
                {
                    iD = o as System.IDisposable;
                    if (iD != null)
                    {
                        iD.Dispose();
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }
        ReturnValue = 1;
        return ReturnValue;
    }

    /// <summary>
    /// Makes a weak handle: the object can still be collected, and the handle's Target then reads
    /// null. It is not added to SavedList, so the report flags and SavedList counts never see it.
    /// </summary>
    internal static unsafe void* SaveObjectWeak(object @object)
    {
        void* ReturnValue;
        System.Runtime.InteropServices.GCHandle g = System.Runtime.InteropServices.GCHandle.Alloc(@object, System.Runtime.InteropServices.GCHandleType.Weak);
        ReturnValue = (void*)(System.IntPtr)g;
        lock (Freed) Freed.Remove((System.IntPtr)g);
        return ReturnValue;
    }

    /// <summary>
    /// Reports 1 for a handle whose target is still there, 0 for a freed handle or a null target
    /// (such as a collected weak handle), and uint.MaxValue if the cast or checks throw. A null
    /// pointer also reports 1.
    /// </summary>
    internal static unsafe uint IsAllocated(void* i)
    {
        uint ReturnValue = 1;
        if (i != null)
        {
            if (IsFreed(i)) return 0;
            try
            {
                System.IntPtr h = new System.IntPtr(i);
                System.Runtime.InteropServices.GCHandle g = (System.Runtime.InteropServices.GCHandle)h;
                if (g.IsAllocated && null != g.Target)
                {
                    ReturnValue = 1;
                }
                else
                {
                    ReturnValue = 0;
                }
            }
            catch (System.Exception)
            {
                ReturnValue = uint.MaxValue;
            }
        }
        return ReturnValue;
    }

    /// <summary>
    /// Gives the same object a second, separate strong handle. Each of the two handles must be
    /// released on its own.
    /// </summary>
    internal static unsafe void* DupSavedObject(void* handle)
    {
        void* ReturnValue;
        object o = null;
        ReturnValue = null;
        if (handle != null)
        {
            o = GetSavedObject(handle);
            // If the lookup yields null, SaveObject allocates nothing and this returns null.
            ReturnValue = SaveObject(o);
        }
        return ReturnValue;
    }

    /// <summary>
    /// Compares two handles by object identity, not by Equals. Two handles from DupSavedObject
    /// compare equal, while equal but distinct objects do not. Returns 0 if either side resolves to
    /// null or the lookup throws.
    /// </summary>
    internal static unsafe int _Equality(void* id1, void* id2)
    {
        object o2;
        object o = null;
        o2 = null;
        int ReturnValue;
        int i = 0;
        try
        {
            o = GetSavedObject(id1);
            o2 = GetSavedObject(id2);
            if (o == null || o2 == null)
            {
                ReturnValue = 0;
                return ReturnValue;
            }
            i = object.ReferenceEquals(o, o2) ? 1 : 0;
        }
        catch (System.Exception)
        {
        }
        ReturnValue = i;
        return ReturnValue;
    }

    /// <summary>
    /// Counts 16-bit units up to the first zero unit, excluding it. For example, 'a','b',0 gives 2.
    /// The buffer must be zero-terminated, or the loop runs past its end.
    /// </summary>
    internal static unsafe int wstrlen(char* buf)
    {
        int ReturnValue = 0;
        while (*(ushort*)buf != 0)
        {
            buf++;
            ReturnValue = ReturnValue + 1;
        }
        return ReturnValue;
    }

    /// <summary>
    /// Each call builds a fresh MetadataReader over sdyalog and returns the count its ReadAssembly
    /// reports.
    /// </summary>
    internal static unsafe int ReadAssembly(sTelsalinInterfaces* sdyalog, System.Reflection.Assembly Ass)
    {
        MetadataReader r = null;
        r = new MetadataReader(sdyalog);
        int ReturnValue = r.ReadAssembly(Ass);
        return ReturnValue;
    }

    /// <summary>
    /// Reads the whole assembly that holds the type's module, not just the type. Returns 0 when the
    /// module or assembly is null.
    /// </summary>
    internal static unsafe int ReadMetadata(sTelsalinInterfaces* sdyalog, System.Type t)
    {
        System.Reflection.Assembly a;
        System.Reflection.Module m = null;
        a = null;
        int ReturnValue = 0;
        m = t.Module;
        if (null != m)
        {
            a = m.Assembly;
            if (null != a)
            {
                ReturnValue = ReadAssembly(sdyalog, a);
            }
        }
        return ReturnValue;
    }

    /// <summary>
    /// Sums the counts from ReadAssembly over the assemblies loaded in the current AppDomain at the
    /// time of the call. Assemblies loaded later are not included.
    /// </summary>
    internal static unsafe int _ListAllMetaData(sTelsalinInterfaces* sdyalog)
    {
        int i;
        int cn;
        System.Reflection.Assembly[] assemlist;
        System.AppDomain domain = null;
        assemlist = null;
        domain = System.AppDomain.CurrentDomain;
        assemlist = domain.GetAssemblies();
        cn = 0;
        for (i = 0; i < assemlist.Length; i++)
        {
            cn = cn + ReadAssembly(sdyalog, assemlist[i]);
        }
        int ReturnValue = cn;
        return ReturnValue;
    }

    /// <summary>
    /// Type.GetType resolves an unqualified name only within the calling assembly and the core
    /// library; other types need an assembly-qualified name. An unresolved name returns 0.
    /// </summary>
    internal static unsafe int _InstallMetaDataForType(sTelsalinInterfaces* sdyalog, string type)
    {
        System.Type t = null;
        int ReturnValue = 0;
        t = System.Type.GetType(type);
        if (null != t)
        {
            ReturnValue = ReadMetadata(sdyalog, t);
        }
        return ReturnValue;
    }

    /// <summary>
    /// Passes the zero-terminated byte string straight to DeleteFileA and returns its result
    /// unchanged. CopyFile below does the same with CopyFileA.
    /// </summary>
    internal static unsafe int DeleteFile(byte* lpFileName)
    {
        int ReturnValue = DeleteFileA(lpFileName);
        return ReturnValue;
    }

    internal static unsafe int CopyFile(byte* lpExistingFileName, byte* lpNewFileName, int bFailIfExists)
    {
        int ReturnValue = CopyFileA(lpExistingFileName, lpNewFileName, bFailIfExists);
        return ReturnValue;
    }

    /// <summary>
    /// AssemblyBuilder derives from Assembly, so the as-cast only returns null when ab itself is
    /// null.
    /// </summary>
    internal static System.Reflection.Assembly CastAssembly(System.Reflection.Emit.AssemblyBuilder ab)
    {
        System.Reflection.Assembly ReturnValue = null;
        ReturnValue = ab as System.Reflection.Assembly;
        return ReturnValue;
    }

    /// <summary>
    /// Returns the text after the last dot. For example, "System.Text.Encoding" splits into three
    /// parts and gives "Encoding", and a name with no dot comes back whole.
    /// </summary>
    internal static string LastName(string FullName)
    {
        char[] cSeparator = null;
        string[] sSplit = null;
        cSeparator = new char[1];
        cSeparator[0] = '.';
        sSplit = FullName.Split(cSeparator);
        string ReturnValue = sSplit[sSplit.Length - 1];
        return ReturnValue;
    }

    /// <summary>
    /// Builds a TelsalinWorkspace and returns a strong handle to it. If construction throws, the
    /// exception is shown through _DisplayException and null is returned.
    /// </summary>
    internal static unsafe void* _NewWorkspace(sTelsalinInterfaces* sdyalog, byte* name, byte* wsid, byte* file, int flags, int ptrs, int isolation)
    {
        void* ws;
        System.Exception e = null;
        ws = null;
        try
        {
            ws = SaveObject(new TelsalinWorkspace(sdyalog, name, wsid, file, flags, ptrs, isolation));
        }
        catch (System.Exception er)
        {
            e = er;
            _DisplayException(sdyalog, e, 0);
        }
        void* ReturnValue = ws;
        return ReturnValue;
    }

    /// <summary>
    /// Resolves both handles and asks the namespace to emit the function's overloads against the
    /// workspace's namespace dictionary. _EmitField and _EmitEvent follow the same pattern.
    /// Exceptions from the emit step propagate to the caller.
    /// </summary>
    internal static unsafe int _EmitFunction(void* ws, void* ns, LOCALP* fn)
    {
        TelsalinWorkspace a;
        TelsalinNamespace b = null;
        a = null;
        b = GetSavedObject(ns) as TelsalinNamespace;
        a = GetSavedObject(ws) as TelsalinWorkspace;
        b.EmitFunctionOverloads(a._NamespaceDictionary, fn);
        int ReturnValue = 1;
        return ReturnValue;
    }

    internal static unsafe int _EmitField(void* ws, void* ns, LOCALP* fld, uint flags)
    {
        TelsalinWorkspace a;
        TelsalinNamespace b = null;
        a = null;
        b = GetSavedObject(ns) as TelsalinNamespace;
        a = GetSavedObject(ws) as TelsalinWorkspace;
        b.EmitField(a._NamespaceDictionary, fld, flags);
        int ReturnValue = 1;
        return ReturnValue;
    }

    internal static unsafe int _EmitEvent(void* ws, void* ns, LOCALP* @event)
    {
        TelsalinWorkspace a;
        TelsalinNamespace b = null;
        a = null;
        b = GetSavedObject(ns) as TelsalinNamespace;
        a = GetSavedObject(ws) as TelsalinWorkspace;
        b.EmitEvent(a._NamespaceDictionary, @event);
        int ReturnValue = 1;
        return ReturnValue;
    }

    /// <summary>
    /// Adds a namespace nested in hNS when that handle is non-null, or else a top-level one in
    /// workspace hWS. The new namespace is returned as a fresh strong handle that the caller must
    /// release.
    /// </summary>
    internal static unsafe void* _NewNamespace(void* hWS, void* hNS, LOCALP* Class, int id, byte* name, byte* @base, byte* ints, byte* file, void* asms, int dbg)
    {
        void* ns;
        TelsalinWorkspace ws;
        TelsalinNamespace p = null;
        ws = null;
        ns = null;
        if (hNS != null)
        {
            p = GetSavedObject(hNS) as TelsalinNamespace;
            ns = SaveObject(p.AddNamespace(Class, id, name, @base, ints, file, asms, dbg));
        }
        else
        {
            ws = GetSavedObject(hWS) as TelsalinWorkspace;
            ns = SaveObject(ws.AddNamespace(Class, id, name, @base, ints, file, asms, dbg));
        }
        void* ReturnValue = ns;
        return ReturnValue;
    }

    /// <summary>
    /// Returns whatever the workspace's FinalizeWorkspace returns. The hEmit handle is not released
    /// here.
    /// </summary>
    internal static unsafe void* _FinalizeWorkspace(void* hEmit, byte* name, byte* resource, byte* wsid)
    {
        TelsalinWorkspace a = null;
        a = GetSavedObject(hEmit) as TelsalinWorkspace;
        void* p = a.FinalizeWorkspace(name, resource, wsid);
        return p;
    }

    /// <summary>
    /// Gives the namespace's _TypeBuilder field as a System.Type; the handle stays allocated.
    /// </summary>
    internal static unsafe System.Type _GetTypeBuilder(void* hEmit)
    {
        TelsalinNamespace a = null;
        a = GetSavedObject(hEmit) as TelsalinNamespace;
        System.Type ReturnValue = a._TypeBuilder;
        return ReturnValue;
    }

    internal static unsafe int _FinalizeNamespace(void* hEmit)
    {
        TelsalinNamespace a = null;
        a = GetSavedObject(hEmit) as TelsalinNamespace;
        int ReturnValue = a.FinalizeNamespace();
        return ReturnValue;
    }

    /// <summary>
    /// Returns the first loaded assembly whose simple name matches exactly. string.Compare here is
    /// case-sensitive, so the case must match; no match gives null.
    /// </summary>
    internal static System.Reflection.Assembly FindAssembly(string aName)
    {
        int i;
        System.Reflection.Assembly[] assemlist;
        System.Reflection.Assembly returnValue;
        System.AppDomain domain = null;
        assemlist = null;
        domain = System.AppDomain.CurrentDomain;
        assemlist = domain.GetAssemblies();
        for (i = 0; i < assemlist.Length; i++)
        {
            if (0 == (string.Compare(assemlist[i].GetName().Name, aName)))
            {
                returnValue = assemlist[i];
                return returnValue;
            }
        }
        returnValue = null;
        return returnValue;
    }

    internal static System.Reflection.Emit.AssemblyBuilder DelegateAssembly()
    {
        System.Reflection.Emit.AssemblyBuilder ReturnValue = TelsalinDelegateAssembly.GetAssembly();
        return ReturnValue;
    }

    /// <summary>
    /// Matches on Type.Name only, without the namespace, so the first type in GetTypes order with
    /// that short name is returned.
    /// </summary>
    internal static System.Type FindType(System.Reflection.Assembly assembly, string Name)
    {
        int i;
        System.Type[] atypes = null;
        atypes = assembly.GetTypes();
        System.Type ReturnValue;
        for (i = 0; i < atypes.Length; i++)
        {
            if (0 == (string.Compare(atypes[i].Name, Name)))
            {
                ReturnValue = atypes[i];
                return ReturnValue;
            }
        }
        ReturnValue = null;
        return ReturnValue;
    }

    /// <summary>
    /// Args must hold the instance number at index 0 and the class number at index 1, both
    /// converted with Convert.ToInt32, and the delegate name as a string at index 2.
    /// </summary>
    internal static unsafe System.Delegate CreateDelegate(sTelsalinInterfaces* sdyalog, System.Type t, object[] Args)
    {
        System.Delegate ReturnValue;
        int cls;
        int inst = System.Convert.ToInt32(Args[0]);
        cls = System.Convert.ToInt32(Args[1]);
        ReturnValue = CreateNamedDelegate(sdyalog, inst, cls, t, (string)Args[2]);
        return ReturnValue;
    }

    internal static void _EmitClearAppDomain()
    {
    }

    /// <summary>
    /// Counts the function definitions parsed from Fn for which the type at the handle has an
    /// instance method (public or not) with the same name and exact argument types. That method
    /// must be virtual and have an equal return type.
    /// </summary>
    internal static unsafe uint _FindOverrideTargets(sTelsalinInterfaces* sdyalog, void* type, void* asms, LOCALP* Fn)
    {
        int i;
        FunctionDefinition[] fDef;
        System.Type t;
        System.Reflection.MethodInfo mi;
        uint n;
        int defTypeMissing;
        System.Type at;
        TelsalinNamespace dn = null;
        at = null;
        fDef = null;
        mi = null;
        t = null;
        // This TelsalinNamespace is created only to parse Fn into FunctionDefinition entries; it
        // is not saved behind a handle.
        dn = new TelsalinNamespace(sdyalog, asms);
        n = 0;
        at = GetSavedType(null, type);
        fDef = dn.GetFunctionDefinitions(Fn);
        for (i = 0; i < fDef.Length; i++)
        {
            mi = at.GetMethod(fDef[i].Name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, System.Reflection.CallingConventions.Any, fDef[i].ArgTypes, null);
            if (null != mi)
            {
                t = mi.ReturnType;
                int typeMissing;
                if (null == t)
                {
                    typeMissing = 1;
                }
                else
                {
                    typeMissing = 0;
                }
                if (null == fDef[i].ReturnType)
                {
                    defTypeMissing = 1;
                }
                else
                {
                    defTypeMissing = 0;
                }
                // A definition is skipped when exactly one of the two return types is missing.
                if (typeMissing != defTypeMissing)
                {
                    continue;
                }
                // Only virtual methods count as override targets.
                if (System.Reflection.MethodAttributes.Virtual != (mi.Attributes & System.Reflection.MethodAttributes.Virtual))
                {
                    continue;
                }
                // Counting needs a non-null return type equal to the definition's, so a pair whose
                // return types are both missing passes the checks above but adds nothing.
                if (null != t && t.Equals(fDef[i].ReturnType))
                {
                    n = n + 1;
                }
            }
        }
        uint ReturnValue = n;
        return ReturnValue;
    }

    /// <summary>
    /// Public virtual, hide-by-signature. The next helpers differ only in flags: Family without
    /// Virtual, Family with Virtual, and Private with Virtual.
    /// </summary>
    internal static System.Reflection.Emit.MethodBuilder TypeBuilder_DefineVirtualMethod(System.Reflection.Emit.TypeBuilder _TypeBuilder, string name, System.Type Result, System.Type[] ArgTypes)
    {
        System.Reflection.Emit.MethodBuilder ReturnValue = _TypeBuilder.DefineMethod(name, System.Reflection.MethodAttributes.Public | System.Reflection.MethodAttributes.Virtual | System.Reflection.MethodAttributes.HideBySig, Result, ArgTypes);
        return ReturnValue;
    }

    internal static System.Reflection.Emit.MethodBuilder TypeBuilder_DefineMethod(System.Reflection.Emit.TypeBuilder _TypeBuilder, string name, System.Type Result, System.Type[] ArgTypes)
    {
        System.Reflection.Emit.MethodBuilder ReturnValue = _TypeBuilder.DefineMethod(name, System.Reflection.MethodAttributes.Family | System.Reflection.MethodAttributes.HideBySig, Result, ArgTypes);
        return ReturnValue;
    }

    internal static System.Reflection.Emit.MethodBuilder TypeBuilder_DefineFamilyMethod(System.Reflection.Emit.TypeBuilder _TypeBuilder, string name, System.Type Result, System.Type[] ArgTypes)
    {
        System.Reflection.Emit.MethodBuilder ReturnValue = _TypeBuilder.DefineMethod(name, System.Reflection.MethodAttributes.Family | System.Reflection.MethodAttributes.Virtual | System.Reflection.MethodAttributes.HideBySig, Result, ArgTypes);
        return ReturnValue;
    }

    internal static System.Reflection.Emit.MethodBuilder TypeBuilder_DefinePrivateMethod(System.Reflection.Emit.TypeBuilder _TypeBuilder, string name, System.Type Result, System.Type[] ArgTypes)
    {
        System.Reflection.Emit.MethodBuilder ReturnValue = _TypeBuilder.DefineMethod(name, System.Reflection.MethodAttributes.Private | System.Reflection.MethodAttributes.Virtual | System.Reflection.MethodAttributes.HideBySig, Result, ArgTypes);
        return ReturnValue;
    }

    /// <summary>
    /// Only Static is set, so the method's access bits are left at zero.
    /// </summary>
    internal static System.Reflection.Emit.MethodBuilder TypeBuilder_DefineStaticMethod(System.Reflection.Emit.TypeBuilder _TypeBuilder, string name, System.Type Result, System.Type[] ArgTypes)
    {
        System.Reflection.Emit.MethodBuilder ReturnValue = _TypeBuilder.DefineMethod(name, System.Reflection.MethodAttributes.Static, Result, ArgTypes);
        return ReturnValue;
    }

    /// <summary>
    /// A public instance constructor with the standard calling convention.
    /// </summary>
    internal static System.Reflection.Emit.ConstructorBuilder TypeBuilder_DefineConstructor(System.Reflection.Emit.TypeBuilder _TypeBuilder, System.Type[] ArgTypes)
    {
        System.Reflection.Emit.ConstructorBuilder ReturnValue = _TypeBuilder.DefineConstructor(System.Reflection.MethodAttributes.Public, System.Reflection.CallingConventions.Standard, ArgTypes);
        return ReturnValue;
    }

    /// <summary>
    /// The score depends only on t through IsDelegate; P and tcode are not used.
    /// </summary>
    internal static unsafe int ScoreFunction(Pocket* P, System.Type t, System.TypeCode tcode)
    {
        int ReturnValue = IsDelegate(t);
        return ReturnValue;
    }

    /// <summary>
    /// Boolean is tested before IsEnum, so it scores 200. Any enum scores 75. Int16, UInt16, Int32,
    /// UInt32, Single and Double score 50, and every other code, such as Byte, Int64 or Decimal,
    /// scores 0.
    /// </summary>
    internal static unsafe int ScoreNumber(Pocket* p, System.Type t, System.TypeCode tcode)
    {
        int ReturnValue;
        if (tcode == System.TypeCode.Boolean)
        {
            ReturnValue = 200;
        }
        else if (t.IsEnum)
        {
            ReturnValue = 75;
        }
        else
        {
            int a;
            switch (tcode)
            {
            case System.TypeCode.UInt16:
            case System.TypeCode.Int16:
            case System.TypeCode.UInt32:
            case System.TypeCode.Int32:
            case System.TypeCode.Single:
            case System.TypeCode.Double:
                a = 50;
                break;

            default:
                a = 0;
                break;

            }
            ReturnValue = a;
        }
        return ReturnValue;
    }

    internal static unsafe int ScoreCharacters(Pocket* p, System.Type t, System.TypeCode tcode)
    {
        int ReturnValue = 0;
        uint rank;
        // For an array t, only the tcode passed in decides the score, and the rank of p is not
        // looked at.
        if (t.IsArray)
        {
            if (tcode == System.TypeCode.Char)
            {
                ReturnValue = 200;
            }
            else
            {
                ReturnValue = 0;
            }
        }
        else
        {
            // For a non-array target, the rank comes from NDIM. A scalar scores 200 only for Char.
            // A rank-1 value scores 150 for String and 200 for Char. Any other case, including
            // every rank above 1, leaves 0.
            rank = (uint)p->Type.NDIM;
            switch (rank)
            {
            case 0:
                if (tcode == System.TypeCode.Char)
                {
                    ReturnValue = 200;
                }
                else
                {
                    ReturnValue = 0;
                }
                break;
            case 1:
                {
                    if (tcode == System.TypeCode.String)
                    {
                        ReturnValue = 150;
                    }
                    else if (tcode == System.TypeCode.Char)
                    {
                        ReturnValue = 200;
                    }

                    break;
                }

            default:
                {
                    break;
                }

            }
        }
        return ReturnValue;
    }

    /// <summary>
    /// Double scores 210 and Single 60, so for a real value a double parameter outranks a single
    /// one.
    /// </summary>
    internal static unsafe int ScoreReal(Pocket* p, System.Type t, System.TypeCode tcode)
    {
        int ReturnValue;
        if (tcode == System.TypeCode.Double)
        {
            ReturnValue = 210;
        }
        else if (tcode == System.TypeCode.Single)
        {
            ReturnValue = 60;
        }
        else
        {
            ReturnValue = 0;
        }
        return ReturnValue;
    }

    /// <summary>
    /// With NDIM 0, the single enclosed item at data[0] is scored against t itself. Otherwise only
    /// an array t is scored, using the item just past the NDIM shape words against t's element
    /// type. Any other case scores 0.
    /// </summary>
    internal static unsafe int ScoreNested(sTelsalinInterfaces* sdyalog, Pocket* p, System.Type t, System.TypeCode tcode)
    {
        int ReturnValue;
        System.Type et = null;
        ReturnValue = 0;
        if (p->Type.NDIM == 0)
        {
            ReturnValue = CallCanCoerce(sdyalog, (Pocket*)p->data[0], t, tcode);
        }
        else if (t.IsArray)
        {
            et = t.GetElementType();
            ReturnValue = ScoreElement(sdyalog, (Pocket*)p->data[p->Type.NDIM], et, System.Type.GetTypeCode(et));
        }
        return ReturnValue;
    }

    internal static unsafe int ScoreObjectReference(sTelsalinInterfaces* sdyalog, Pocket* p, System.Type t, System.TypeCode tcode)
    {
        object o = null;
        int ReturnValue;
        Telsalin.ByRef br = null;
        o = NSRtoObject(sdyalog, p);
        // A ByRef wrapper matches any by-ref or array target at 200 before any type checks run.
        if (t.IsByRef || TelsalinNet.Utils.Type_IsArray(t))
        {
            br = Telsalin.ByRef.Convert(o);
            if (null != br)
            {
                o = br.Value;
                ReturnValue = 200;
                return ReturnValue;
            }
        }
        if (null == o && System.TypeCode.Object == tcode)
        {
            ReturnValue = 200;
        }
        else if (t.IsInstanceOfType(o))
        {
            // An exact fit to a specific type scores 200, but a fit that needs only object scores
            // 4, so a specific overload beats one taking object.
            if (t.Equals(TelsalinNet.Utils.typeof_Object()))
            {
                ReturnValue = 4;
            }
            else
            {
                ReturnValue = 200;
            }
        }
        else if (0 != HasConversionOperator(sdyalog, p, t, tcode))
        {
            // A user conversion operator scores 2, ranked below a direct object match.
            ReturnValue = 2;
        }
        else if (!t.IsEnum && System.TypeCode.Int32 == tcode && o != null && o.GetType().IsEnum)
        {
            // An enum value offered to a non-enum Int32 parameter scores 75.
            ReturnValue = 75;
        }
        else
        {
            ReturnValue = 0;
        }
        return ReturnValue;
    }

    internal static unsafe int ScoreElement(sTelsalinInterfaces* sdyalog, Pocket* p, System.Type t, System.TypeCode tcode)
    {
        int ReturnValue = CallCanCoerce(sdyalog, p, t, tcode);
        return ReturnValue;
    }

    /// <summary>
    /// Scores p against a parameter list. If any parameter scores 0, the whole result is 0;
    /// otherwise the scores are summed. For example, parameter scores of 200 and 50 give 250. An
    /// empty list also gives 0.
    /// </summary>
    internal static unsafe int ScoreArguments(sTelsalinInterfaces* sdyalog, Pocket* p, System.Reflection.ParameterInfo[] @params)
    {
        int i;
        int ret;
        int ReturnValue;
        System.Type t = null;
        System.TypeCode tcode;
        int total = 0;
        // When PER is 15 or 7, a value with NDIM above 1 is rejected outright.
        if (15 == p->Type.PER || 7 == p->Type.PER)
        {
            if (p->Type.NDIM > 1)
            {
                ReturnValue = 0;
                return ReturnValue;
            }
        }
        for (i = 0; i < @params.Length; i++)
        {
            t = @params[i].ParameterType;
            tcode = System.Type.GetTypeCode(t);
            if (15 == p->Type.PER || 7 == p->Type.PER)
            {
                uint rank;
                rank = (uint)p->Type.NDIM;
                if (rank <= 1)
                {
                    if (p->Type.ATYP == 6)
                    {
                        // With ATYP 6 and rank 0 or 1, parameter i is matched against item rank+i,
                        // the i-th item after the shape words.
                        ret = CallCanCoerce(sdyalog, (Pocket*)p->data[(rank + i)], t, tcode);
                        if (0 == ret)
                        {
                            ReturnValue = 0;
                            return ReturnValue;
                        }
                    }
                    else
                    {
                        // Otherwise the whole value is scored against each parameter in turn.
                        ret = CallCanCoerce(sdyalog, p, t, tcode);
                        if (0 == ret)
                        {
                            ReturnValue = 0;
                            return ReturnValue;
                        }
                    }
                    total += ret;
                    continue;
                }
            }
            // For PER values other than 15 and 7, or a rank above 1, the whole value is scored
            // against every parameter.
            ret = CallCanCoerce(sdyalog, p, t, tcode);
            if (0 == ret)
            {
                ReturnValue = 0;
                return ReturnValue;
            }
            total += ret;
        }
        return total;
    }

    /// <summary>
    /// Builds one argument per parameter, using the same layout as ScoreArguments. With ATYP 6 and
    /// rank 0 or 1, item rank+i is converted with index -1. Otherwise the whole value is passed
    /// with index i, leaving PockToType to pick the part. PER is not checked here.
    /// </summary>
    internal static unsafe object[] ArgumentsFor(sTelsalinInterfaces* sdyalog, Pocket* p, System.Reflection.ParameterInfo[] @params)
    {
        int i;
        object[] o = null;
        o = new object[@params.Length];
        uint rank;
        for (i = 0; i < @params.Length; i++)
        {
            if (p->Type.ATYP == 6)
            {
                rank = (uint)p->Type.NDIM;
                if (rank <= 1)
                {
                    o[i] = PockToType(sdyalog, (Pocket*)p->data[(rank + i)], -1, @params[i].ParameterType);
                    continue;
                }
            }
            o[i] = PockToType(sdyalog, p, i, @params[i].ParameterType);
        }
        object[] ReturnValue = o;
        return ReturnValue;
    }

    /// <summary>
    /// Writes each call argument back into its ByRef wrapper at the same position and skips null
    /// slots. Args must be at least as long as byrefs.
    /// </summary>
    internal static void FillByRefs(Telsalin.ByRef[] byrefs, object[] Args)
    {
        int i;
        for (i = 0; i < byrefs.Length; i++)
        {
            if (byrefs[i] != null)
            {
                byrefs[i].Value = Args[i];
            }
        }
    }

    /// <summary>
    /// Each entry in d maps an event name to the delegate to detach. The event is looked up by
    /// exact name on the object's runtime type among public instance and static events, and the
    /// first member found is used.
    /// </summary>
    internal static void _RemoveAllEvents(object o, System.Collections.Hashtable d)
    {
        System.Collections.IDictionaryEnumerator ie = null;
        System.Reflection.EventInfo ei;
        System.Reflection.MemberInfo[] mi;
        System.Delegate de;
        string bn = null;
        de = null;
        mi = null;
        ei = null;
        ie = d.GetEnumerator();
        while (ie.MoveNext())
        {
            bn = ie.Key as string;
            de = ie.Value as System.Delegate;
            // FindMembers with Type.FilterName compares the member name to bn.
            mi = o.GetType().FindMembers(System.Reflection.MemberTypes.Event, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static, System.Type.FilterName, bn);
            ei = mi[0] as System.Reflection.EventInfo;
            ei.RemoveEventHandler(o, de);
        }
    }

    /// <summary>
    /// Invokes a saved MethodInfo on the saved target with the saved argument array. The result is
    /// stored as a new strong handle in *irslt, and 0 is returned. On an exception, the code from
    /// ReturnException is returned instead.
    /// </summary>
    internal static unsafe int CallEvent(sTelsalinInterfaces* sdyalog, void* handle, void* iargs, void* imethod, void** irslt)
    {
        System.Exception ex, ex1;
        int ReturnValue;
        object[] args;
        object o;
        System.Reflection.MethodInfo m = null;
        o = null;
        args = null;
        ex1 = null;
        ex = null;
        int err;
        string abortmsg = null;
        try
        {
            m = (System.Reflection.MethodInfo)GetSavedObject(imethod);
            o = GetSavedObject(handle);
            args = (object[])GetSavedObject(iargs);
            *irslt = SaveObject(m.Invoke(o, args));
            // The method and argument handles are released only after a successful call, while the
            // target handle stays allocated; on an exception all three stay allocated.
            DeleteSavedObject(imethod);
            DeleteSavedObject(iargs);
        }
        catch (System.Exception e)
        {
            ex = e;
            ex1 = GetInnerException(ex);
            if (TelsalinNet.Utils.IsThreadAbortException(ex1))
            {
                abortmsg = ex1.Message;
            }
            err = ReturnException(sdyalog, ex);
            ReturnValue = err;
            return ReturnValue;
        }
        ReturnValue = 0;
        return ReturnValue;
    }

    /// <summary>
    /// Reads item n of p as an int, or returns def when p is null, PER is not 15, or n is past the
    /// end. The item count comes from the shape: data[0] for rank 1, 1 for a scalar, and Bound(p)
    /// otherwise.
    /// </summary>
    internal static unsafe int nthint(Pocket* p, int n, int def)
    {
        int ReturnValue;
        if (null != p && 15 == p->Type.PER)
        {
            void* data;
            byte* s0;
            uint st;
            int size;
            if (1 == p->Type.NDIM)
            {
                size = p->data[0];
            }
            else
            {
                if (0 == p->Type.NDIM)
                {
                    size = 1;
                }
                else
                {
                    size = (int)Bound(p);
                }
            }
            // A single item serves every index, so any n reads item 0.
            if (1 == size)
            {
                n = 0;
            }
            if (n >= size)
            {
                ReturnValue = def;
                return ReturnValue;
            }
            // The data starts right after the NDIM shape words.
            data = (void*)(p->data + p->Type.NDIM);
            st = (uint)p->Type.ATYP;
            // ATYP 1 to 5 map to cases 0 to 4. An ATYP of 0 wraps to uint.MaxValue, matches no
            // case, and falls through to def.
            st--;
            switch (st)
            {
            case 0:
                {
                    s0 = (byte*)data;
                    s0 = s0 + (n >> 3);
                    // Bits are packed most significant first. Shift binds tighter than &, so the
                    // mask is 128 >> (n & 7). For n = 10, that reads byte 1 with mask 32.
                    if (0 != (*s0 & 128 >> (n & 7)))
                    {
                        ReturnValue = 1;
                    }
                    else
                    {
                        ReturnValue = 0;
                    }
                    return ReturnValue;
                }

            case 1:
                {
                    ReturnValue = *(sbyte*)((byte*)data + n);
                    return ReturnValue;
                }

            case 2:
                {
                    ReturnValue = *(short*)((byte*)data + (n * 2));
                    return ReturnValue;
                }

            case 3:
                {
                    ReturnValue = *(int*)((byte*)data + (n * 4));
                    return ReturnValue;
                }

            case 4:
                {
                    // Doubles are truncated toward zero by the int cast, so 2.9 gives 2 and -2.9
                    // gives -2.
                    ReturnValue = (int)*(double*)((byte*)data + (n * 8));
                    return ReturnValue;
                }

            }
        }
        ReturnValue = def;
        return ReturnValue;
    }

    /// <summary>
    /// Creates an empty array of element type et with the same rank, lengths and lower bounds as
    /// old. A dimension with bounds 3 to 5 gets length 3 and lower bound 3. No values are copied.
    /// </summary>
    internal static System.Array CreateArrayCopy(System.Array old, System.Type et)
    {
        int i, cn, rn;
        int[] c;
        int[] s = null;
        c = null;
        rn = old.Rank;
        s = new int[rn];
        c = new int[rn];
        for (cn = 0; cn < rn; cn++)
        {
            c[cn] = old.GetLowerBound(cn);
        }
        for (i = 0; i < rn; i++)
        {
            s[i] = old.GetUpperBound(i) + 1 - c[i];
        }
        System.Array ReturnValue = System.Array.CreateInstance(et, s, c);
        return ReturnValue;
    }

    internal static System.Array CopyArray(System.Array old, System.Type et)
    {
        int[] p;
        int cn, ln, i, cp, j;
        object o;
        int[] s;
        System.Array na = null;
        s = null;
        p = null;
        o = null;
        // na shares old's bounds, so the same index vector p addresses matching cells in both
        // arrays.
        na = CreateArrayCopy(old, et);
        ln = old.Length;
        cp = old.Rank;
        s = new int[cp];
        p = new int[cp];
        for (cn = 0; cn < cp; cn++)
        {
            // Each index runs from its lower bound up to, but not including, the upper bound plus
            // one, so a dimension with bounds 3 and 5 takes 3, 4 and 5.
            s[cn] = old.GetUpperBound(cn) + 1;
        }
        for (j = 0; j < cp; j++)
        {
            p[j] = old.GetLowerBound(j);
        }
        // The loop runs once per element. The odometer step is skipped after the last element, so
        // no carry moves past the first dimension.
        for (i = 0; i < ln; i++)
        {
            // p holds the indices themselves, within the bounds that CreateArrayCopy kept.
            o = old.GetValue(p);
            // Convert.ChangeType throws when an element can't be converted to et, which ends the
            // copy.
            o = System.Convert.ChangeType(o, et);
            na.SetValue(o, p);
            if (i < (ln - 1))
            {
                // Odometer step: bump the last index, then carry right to left; each carry resets
                // the digit to its lower bound and bumps the one before it, so p walks every
                // element in row-major order.
                p[cp - 1] = p[cp - 1] + 1;
                for (cn = cp - 1; cn >= 0; cn--)
                {
                    // For a zero-based 2 by 3 array, s is {2,3}, and p runs (0,0), (0,1), (0,2),
                    // then the carry gives (1,0).
                    if (p[cn] >= s[cn])
                    {
                        p[cn - 1] = p[cn - 1] + 1;
                        p[cn] = old.GetLowerBound(cn);
                    }
                }
            }
        }
        System.Array ReturnValue = na;
        return ReturnValue;
    }

    /// <summary>
    /// The lengths are the first NDIM words of p's data. The result is zero-based, with its element
    /// type taken from ElementTypeOf, and its cells are left unset.
    /// </summary>
    internal static unsafe System.Array CreateSimpleArray(Pocket* p, System.Type t)
    {
        int i;
        int[] rank = null;
        int rc = p->Type.NDIM;
        rank = new int[rc];
        for (i = 0; i < rc; i++)
        {
            rank[i] = p->data[i];
        }
        System.Array ReturnValue = System.Array.CreateInstance(ElementTypeOf(t, p), rank);
        return ReturnValue;
    }

    internal static unsafe void APLNCHARFillArrayChar(sTelsalinInterfaces* sdyalog, Pocket* p, System.Type t, System.Array array)
    {
        int[] aux = null;
        uint cn;
        int bound;
        int size;
        byte* data;
        int[] offset = null;
        // The data pointer starts past the shape words and moves only in the one-byte-per-item
        // branch below.
        data = (byte*)(p->data + p->Type.NDIM);
        // Bound(p) gives the item count to copy. Items go into array in row-major order.
        uint count = Bound(p);
        size = p->Type.NDIM;
        aux = new int[size];
        offset = new int[size];
        for (bound = 0; bound < size; bound++)
        {
            // offset holds each dimension's length, read from the shape words, and aux is the
            // zero-based index being filled.
            offset[bound] = p->data[bound];
            aux[bound] = 0;
        }
        for (cn = 0; cn < count; cn++)
        {
            // With ATYP 6, each item is a nested value converted to the array's element type.
            if (p->Type.ATYP == 6)
            {
                Pocket* ps = (Pocket*)p->data[(p->Type.NDIM + cn)];
                array.SetValue(PockToType(sdyalog, ps, -1, ElementTypeOf(t, p)), aux);
            }
            else if (p->Type.ATYP == 1)
            {
                ushort s;
                // With ATYP 1, each bit becomes char code 0 or 1 rather than a digit character.
                if (0 != nthint(p, (int)cn, 0))
                {
                    s = 1;
                }
                else
                {
                    s = 0;
                }
                array.SetValue((char)s, aux);
            }
            else
            {
                ushort s0;
                // For any other ATYP, each item is one byte mapped to a character by AV.ToUnicode.
                s0 = *data;
                data = data + 1;
                array.SetValue(TelsalinNet.AV.ToUnicode(s0), aux);
            }
            // This is the same odometer step as in CopyArray, but a carry resets the index to 0
            // instead of a lower bound, because array is assumed to be zero-based.
            if (cn < (count - 1))
            {
                aux[size - 1] = aux[size - 1] + 1;
                for (bound = size - 1; bound >= 0; bound--)
                {
                    if (aux[bound] >= offset[bound])
                    {
                        aux[bound - 1] = aux[bound - 1] + 1;
                        aux[bound] = 0;
                    }
                }
            }
        }
    }
}
