using System;
using System.Collections;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO;


/// <summary>
/// Holds the interpreter interface pointer and reports assembly names for the bridge.
/// </summary>
partial class MetadataReader
{
    public unsafe sTelsalinInterfaces* sdyalog;

    /// <summary>
    /// GetName(false) skips the codebase, so the short name is used; the full display name is the
    /// fallback when the short name is null.
    /// </summary>
    public string GetAssemblyName(Assembly Ass)
    {
        AssemblyName nm = Ass.GetName(false);
        string result = nm.Name;
        if(result == null)
        {
            result = nm.ToString();
        }
        return result;
    }

    /// <summary>
    /// Only suppresses finalization of this object; nothing is released here.
    /// </summary>
    public void finalize()
    {
        GC.SuppressFinalize(this);
    }
}

public class TelsalinInitFieldException : Exception
{
    /// <summary>
    ///   Initializes a new instance of the <see cref="T:TelsalinInitFieldException" /> class
    ///   with a specified error message.
    /// </summary>
    /// <param name = "msg">The message that describes the error.</param>
    public TelsalinInitFieldException(string msg, Exception e)
        : base(msg, e) { }
}

public class TelsalinLoadException : Exception
{
    /// <summary>
    ///   Initializes a new instance of the <see cref="T:TelsalinLoadException" /> class
    ///   with a specified error message.
    /// </summary>
    /// <param name = "msg">The message that describes the error.</param>
    public unsafe TelsalinLoadException(byte* msg)
        : base(new String((sbyte*)msg)) { }
}

public class TelsalinCreateInstanceException : Exception
{
    /// <summary>
    ///   Initializes a new instance of the <see cref="T:TelsalinCreateInstanceException" /> class
    ///   with a specified error message.
    /// </summary>
    /// <param name = "msg">The message that describes the error.</param>
    public unsafe TelsalinCreateInstanceException(byte* msg)
        : base(new String((sbyte*)msg)) { }
}

/// <summary>
///   Provides the ability to define a binary data attributer
///   for assemblies builder by TelsalinNet.  The binary data
///   is stored to support Synchronization constructs and
///   it is published for use by TheLibrary or any
///   other tool.
///
///   The raw bytes stored are an APL workspace.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly,AllowMultiple=true)]
public class BinaryAttribute : System.Attribute
{
    /// <summary>
    ///   Public storage area for the binary data.
    /// </summary>
    public byte[] _ws;

    /// <summary>
    ///   Constructor that takes the bytes that represet the workspace
    ///   that is to be integrated into the assembly.
    /// </summary>
    /// <param name = "ws">Byte array that represents the workspace.</param>
    public BinaryAttribute(byte[] ws)
    {
        // The array is stored as given, not copied, so later changes by the caller show through
        // the attribute.
        _ws = ws;
    }
}

/// <summary>
///   Provides for declaring an initial value for fields.  This can only
///   be used to initialize an array with rank greater than 1.
/// 
///   The raw bytes stored are an APL workspace.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly,AllowMultiple=true)]
public class InitialFieldValue : System.Attribute
{
    /// <summary>
    ///   Public storage area for the binary data.
    /// </summary>
    public byte[] _bytes;

    /// <summary>
    ///   Constructor that takes the bytes that represet the workspace
    ///   that is to be integrated into the assembly.
    /// </summary>
    /// <param name = "bytes">Byte array that represents the workspace.</param>
    public InitialFieldValue(Byte[] bytes)
    {
        // Stored by reference, like the workspace bytes of the binary attribute.
        _bytes = bytes;
    }
}

/// <summary>
/// Records a source file name on the assembly, class or interface that the bridge emits.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly |
                AttributeTargets.Class |
                AttributeTargets.Interface)
]
public class TelsalinSourceFileAttribute : System.Attribute
{
    public string file;

    public TelsalinSourceFileAttribute(String _file)
    {
        file = _file;
    }
}

/// <summary>
/// Carries the debug setting into the emitted metadata.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly |
                AttributeTargets.Class |
                AttributeTargets.Interface)
]
public class TelsalinDebugAttribute : System.Attribute
{
    public int debug;

    public TelsalinDebugAttribute(int _debug)
    {
        debug = _debug;
    }
}

/// <summary>
/// Carries the isolation setting into the emitted metadata.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly |
                AttributeTargets.Class |
                AttributeTargets.Interface)
]
public class TelsalinIsolationAttribute : System.Attribute
{
    public int isolation;

    public TelsalinIsolationAttribute(int _isolation)
    {
        isolation = _isolation;
    }
}

public partial class ToTelsalin
{
    protected unsafe sTelsalinInterfaces* sdyalog;
    protected unsafe sTelsalinInterfaces* my_sdyalog;
    private int idx_class;
    private int debug;
    private ToTelsalinDelegates delegates;
    private string _AssemblyName;
    private int _isolation;
    IntPtr _ptrs;

    /// <summary>
    ///   Implement AppDomain Unload handler.  The interpreter creates
    ///   a new application domain for each workspace that uses .NET.
    /// 
    ///   This routine is only called when that workspace is being
    ///   cleared with )CLEAR, )LOAD(under Windows) and )RESET.
    ///   When the interpreter exits and Application Domains are
    ///   being unloaded, this routine is not called.
    /// </summary>
    /// <param name="sender">IGNORED</param>
    /// <param name="e">IGNORED</param>
    unsafe public void unload_domain(Object sender, EventArgs e)
    {
        // Both names are copied into unmanaged memory for the native call, and both copies are
        // freed after it returns.
        byte* assemblyName = Module1.StringToHGlobal(_AssemblyName);
        byte* friendlyName = Module1.StringToHGlobal(AppDomain.CurrentDomain.FriendlyName);
        Module1.SyncUnloadDomain(sdyalog, delegates.GetThunks(), friendlyName, assemblyName);
        Module1.FreeHGlobal(assemblyName);
        Module1.FreeHGlobal(friendlyName);
    }

    /// <summary>
    ///   Implement ProcessExit Unload handler.  The interpreter creates
    ///   a new application domain for each workspace that uses .NET.
    /// 
    ///   When the interpreter exits and Application Domains are
    ///   being unloaded, this routine is called.
    /// </summary>
    /// <param name="sender">IGNORED</param>
    /// <param name="e">IGNORED</param>
    public void unload_process(Object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Removes every file in the folder whose name matches the pattern. Each path is copied into
    /// unmanaged memory for the delete call and then freed, whatever the delete returns.
    /// </summary>
    static public unsafe void DeleteOld(String path)
    {
        String[] oldfiles = Directory.GetFiles(path, "*_ad_*telsalin120*");
        for(int i = 0;i < oldfiles.Length;i++)
        {
            byte* ptr = Module1.StringToHGlobal(oldfiles[i]);
            Module1.DeleteFile(ptr);
            Module1.FreeHGlobal(ptr);
        }
    }

    /// <summary>
    /// Wraps raw pointers that the interpreter hands over. ptrs is narrowed to int to build the
    /// delegate set, so the value must fit in 32 bits.
    /// </summary>
    unsafe public ToTelsalin(IntPtr sd, IntPtr ptrs, int _idx_class, int dbg)
    {
        idx_class = _idx_class;
        _ptrs = ptrs;
        debug = dbg;
        sdyalog = (sTelsalinInterfaces*)sd;
        delegates = new ToTelsalinDelegates((int)ptrs);
    }

    /// <summary>
    /// The init and cctor entry points run only when setup returns nonzero, and init always runs
    /// before cctor.
    /// </summary>
    public ToTelsalin(Assembly ass, string name, int dbg, Type t, string cctor, string init)
    {
        if (_ToTelsalin(ass, name, dbg, t) != 0)
        {
            if (init != null) Call(init, null, idx_class, null, null);
            if (cctor != null) Call(cctor, null, idx_class, null, null);
        }
    }

    public ToTelsalin(Assembly ass, string name, int dbg, Type t)
    {
        _ToTelsalin(ass, name, dbg, t);
    }

    /// <summary>
    /// A target of zero means the call goes to this object's own class index.
    /// </summary>
    unsafe public Object Call(string Name, string PropName, int target, object args, Type RsltType)
    {
        int my_idx_class = (target == 0) ? idx_class : target;
        return Module1.SyncCall(sdyalog, my_idx_class, idx_class, delegates.GetThunks(), Name, PropName, args, RsltType);
    }

    /// <summary>
    /// Reads a field through the interpreter. A null value passed to the shared accessor marks the
    /// request as a read.
    /// </summary>
    unsafe public Object GetTriggeredField(int idx, string FieldName, Type FieldType)
    {
        return Module1.SyncAccessField(sdyalog, idx, idx_class, delegates.GetThunks(), FieldName, null, FieldType);
    }

    /// <summary>
    /// The same accessor as the read, but the value passed in is written to the field.
    /// </summary>
    unsafe public void SetTriggeredField(int idx, string FieldName, Object Value, Type FieldType)
    {
        Module1.SyncAccessField(sdyalog, idx, idx_class, delegates.GetThunks(), FieldName, Value, FieldType);
    }

    public void InstanceDestroy(int idx)
    {
    }

    public void finalize()
    {
        GC.SuppressFinalize(this);
    }
}

/// <summary>
/// Describes one method to emit: its name, return type, argument types and names, and attributes.
/// </summary>
class FunctionDefinition
{
    public string Name;
    public Type ReturnType;
    public Type[] ArgTypes;
    public String[] ArgNames;
    public MethodAttributes atts;

    /// <summary>
    ///   Append current FunctionDefinition instance to the
    ///   end of the passed array.
    /// </summary>
    /// <param name = "all"></param>
    /// <returns></returns>
    public FunctionDefinition[] Append(FunctionDefinition[] all)
    {
        /// Append this FunctionDefinition instance to the array and return a new array.
        int idx = 0;
        // Builds a new array one element longer and copies into it, so the array passed in is
        // never changed. For example, all.Length 3 gives a 4-element result with this object at
        // index 3.
        FunctionDefinition[] local = new FunctionDefinition[all.Length + 1];
        for(idx = 0;idx < all.Length;idx++)
        {
            local[idx] = all[idx];
        }

        local[idx] = this;
        return local;
    }
}

internal partial class TelsalinNamespace
{
    public TypeBuilder _TypeBuilder;
    public Hashtable _PropDictionary;
    public String _Name;
    public FieldBuilder _ToTelsalinBuilder;
    public FieldBuilder _idxBuilder;
    public MethodBuilder _get_idx;
    public MethodBuilder _InitializeInstanceFields;
    public MethodBuilder _InitializeSharedFields;
    public AssemblyBuilder _AssemblyBuilder;
    public int _ptrs;
    public int _idxTemplate;
    public int _debug;
    public int _dynamic;
    public Assembly[] _assemblies;
    public Hashtable _NamespaceDictionary;
    public unsafe sTelsalinInterfaces* sdyalog;
    public ArrayList _EventTypes;
    public ArrayList _InitializedInstanceFields;
    public ArrayList _InitializedSharedFields;
    public int _HasConstructor;
    public int _HasClassConstructor;
    public int _HasDefaultMember;
    public uint _nsr_flags;
    public MethodBuilder PInvoke_TelsalinConstructor;
    public MethodBuilder PInvoke_InstanceCreate;
    public MethodBuilder PInvoke_Call;

    /// <summary>
    /// Only the interface bit (0x00010000) of the namespace flags is tested.
    /// </summary>
    public uint IsInterface()
    {
        return ((_nsr_flags & AttrInterface) != 0) ? 1u : 0u;
    }

    const uint AttrInterface = 0x00010000;

    unsafe public TelsalinNamespace(sTelsalinInterfaces* _telsalin, void* asms)
    {
        _NamespaceDictionary = new Hashtable();
        sdyalog = _telsalin;
        _assemblies = (Assembly[])Module1.GetAssemblyArray(asms, null, 1);
    }

    unsafe public Type GetActiveType(Hashtable _NamespaceDictionary, Pocket* p, uint flags, Type tDefault, byte* desc)
    {
        return GetActiveType(_NamespaceDictionary, p, flags, tDefault, desc, 1);
    }

    /// <summary>
    /// Methods emitted for an interface must be abstract. For a class this adds nothing beyond
    /// PrivateScope, which is zero.
    /// </summary>
    public MethodAttributes InterfaceAttributes()
    {
        MethodAttributes result = MethodAttributes.PrivateScope;

        /// If we are building an interface we must make the new methods
        /// Abstract....
        if(IsInterface() != 0)
        {
            result = result | MethodAttributes.Abstract;
        }

        return result;
    }

    public MethodBuilder TypeBuilder_DefineVirtualMethod(TypeBuilder _TypeBuilder, string name, Type Result, Type[] ArgTypes)
    {
        // FamANDAssem | Family together make up FamORAssem, so the method can be reached from
        // derived types or from the same assembly.
        return _TypeBuilder.DefineMethod(name, InterfaceAttributes() | MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Virtual | MethodAttributes.HideBySig, Result, ArgTypes);
    }

    public MethodBuilder TypeBuilder_DefineMethod(TypeBuilder _TypeBuilder, string name, Type Result, Type[] ArgTypes)
    {
        return _TypeBuilder.DefineMethod(name, InterfaceAttributes() | MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig, Result, ArgTypes);
    }

    public MethodBuilder TypeBuilder_DefineFamilyMethod(TypeBuilder _TypeBuilder, string name, Type Result, Type[] ArgTypes)
    {
        return _TypeBuilder.DefineMethod(name, InterfaceAttributes() | MethodAttributes.Family | MethodAttributes.Virtual | MethodAttributes.HideBySig, Result, ArgTypes);
    }

    public MethodBuilder TypeBuilder_DefinePrivateMethod(TypeBuilder _TypeBuilder, string name, Type Result, Type[] ArgTypes)
    {
        return _TypeBuilder.DefineMethod(name, InterfaceAttributes() | MethodAttributes.Private | MethodAttributes.Virtual | MethodAttributes.HideBySig, Result, ArgTypes);
    }

    public MethodBuilder TypeBuilder_DefineStaticMethod(TypeBuilder _TypeBuilder, string name, Type Result, Type[] ArgTypes)
    {
        // Static methods never get the abstract flag, even on an interface.
        return _TypeBuilder.DefineMethod(name, MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Static, Result, ArgTypes);
    }

    public ConstructorBuilder TypeBuilder_DefineConstructor(TypeBuilder _TypeBuilder, Type[] ArgTypes)
    {
        return _TypeBuilder.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, ArgTypes);
    }

    public void AddSynchronization()
    {
    }

    /// <summary>
    /// Calls the base class's parameterless constructor, public or not. Returns 1 when the call was
    /// emitted and 0 when the base type has no such constructor, in which case nothing is emitted.
    /// </summary>
    public int EmitBaseConstructor(TypeBuilder tb, ILGenerator IL)
    {
        Type TypeBase;
        ConstructorInfo BaseConstructorInfo;

        TypeBase = tb.BaseType;
        Type[] Args = new Type[0];
        ParameterModifier[] PMods = new ParameterModifier[0];

        BaseConstructorInfo = TypeBase.GetConstructor(BindingFlags.Instance |
            BindingFlags.Public | BindingFlags.NonPublic, null, Args, PMods);
        if(BaseConstructorInfo != null)
        {
            /// Load this on the stack and then call the constructor.
            IL.Emit(OpCodes.Ldarg_0);
            IL.Emit(OpCodes.Call, BaseConstructorInfo);
        }
        return BaseConstructorInfo != null ? 1 : 0;
    }

    /// <summary>
    /// Emits the instance field initializer body: one block of IL per registered field, in
    /// registration order, followed by the return.
    /// </summary>
    public void DefineInstanceFieldInitializers()
    {
        IEnumerator elem_enum;
        ILGenerator IL = null;
        FieldBuilder field = null;
        IL = _InitializeInstanceFields.GetILGenerator();
        elem_enum = _InitializedInstanceFields.GetEnumerator();
        while (elem_enum.MoveNext() == true)
        {
            field = elem_enum.Current as FieldBuilder;
            EmitInstanceFieldInitializerIL(IL, field);
        }

        IL.Emit(OpCodes.Ret);
    }

    /// <summary>
    /// The same process for static fields, using the shared initializer method.
    /// </summary>
    public void DefineSharedFieldInitializers()
    {
        IEnumerator elem_enum;
        ILGenerator IL = null;
        FieldBuilder field = null;
        IL = _InitializeSharedFields.GetILGenerator();
        elem_enum = _InitializedSharedFields.GetEnumerator();
        while (elem_enum.MoveNext())
        {
            field = elem_enum.Current as FieldBuilder;
            EmitSharedFieldInitializerIL(IL, field);
        }

        IL.Emit(OpCodes.Ret);
    }

    public void OverrideInterfaceMethod(MethodInfo fnBuilder, string name, uint flags)
    {
        //Emit an override for a method that was originally
        //an interface method.
        string ClassName = null;
        string FunctionName = null;
        Type declaringType = null;
        MethodInfo Method = null;
        // The name must contain a dot. If it does not, the index is -1 and Substring throws.
        int i = name.LastIndexOf('.');
        ClassName = name.Substring(0, i);

        //FunctionName is what we overide....
        FunctionName = GetPropertyAccessorName(name, flags, false);

        //Find the Type info of the Namespace to which we are sending this emit operation...
        declaringType = Module1._IsType(_assemblies, ClassName);
        // When the declaring type cannot be found, no override is emitted and no error is raised.
        if(declaringType != null)
        {
            //Find the method info
            Method = declaringType.GetMethod(FunctionName);

            _TypeBuilder.DefineMethodOverride(fnBuilder, Method);
        }
    }

    unsafe public void AddMethodAttributes(MethodBuilder builder, LOCALP* Fn)
    {
        Pocket* cell;
        CustomAttributeBuilder attrb;
        cell = GetAtts(Fn);
        // Walks the attribute list. Entries with a zero con field belong to the method itself;
        // entries with a nonzero con name a parameter.
        while (cell != null)
        {
            if (0 == cell->con)
            {
                attrb = Module1.GetAttribute(sdyalog, _assemblies, cell);
                if (attrb != null)
                {
                    builder.SetCustomAttribute(attrb);
                }
            }

            cell = cell->tail;
        }
    }

    unsafe public void AddParameterAttributes(ParameterBuilder builder, LOCALP* Fn)
    {
        Pocket* cell;
        String ArgName = null;
        CustomAttributeBuilder attrb;
        cell = GetAtts(Fn);
        while (cell != null)
        {
            // Only attributes whose con names this parameter are applied; the name comparison is
            // ordinal and case-sensitive.
            if (0 != cell->con)
            {
                ArgName = Module1.PockToString(cell->con);
                if (String.Equals(ArgName, builder.Name))
                {
                    attrb = Module1.GetAttribute(sdyalog, _assemblies, cell);
                    if (attrb != null)
                    {
                        builder.SetCustomAttribute(attrb);
                    }
                }
            }

            cell = cell->tail;
        }
    }

    unsafe public void AddConstructorAttributes(ConstructorBuilder builder, LOCALP* Fn)
    {
        Pocket* cell;
        CustomAttributeBuilder attrb = null;
        cell = GetAtts(Fn);
        while (cell != null)
        {
            if (0 == cell->con)
            {
                attrb = Module1.GetAttribute(sdyalog, _assemblies, cell);
                if (attrb != null)
                {
                    builder.SetCustomAttribute(attrb);
                }
            }

            cell = cell->tail;
        }
    }

    /// <summary>
    /// When the base type has a matching method, emits a $BASE-prefixed wrapper so that the
    /// overridden base body can still be called. Only virtual methods get a wrapper.
    /// </summary>
    public void EmitBaseDefinitionCall(MethodBuilder fnBuilder, Type[] ArgTypes)
    {
        MethodInfo BaseInfo = null;
        ILGenerator IL = null;
        MethodBuilder bfnBuilder = null;
        BindingFlags flgs = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        String Name = null;
        // We can only call it if it is Virtual....
        if((fnBuilder.Attributes & MethodAttributes.Virtual) != 0)
        {
            BaseInfo = _TypeBuilder.BaseType.GetMethod(fnBuilder.Name, flgs, null, ArgTypes, null);
            if(BaseInfo != null)
            {
                // We then have to make a new Method definition $BASE{Name}.....
                Name = "$BASE" + fnBuilder.Name;
                bfnBuilder = _TypeBuilder.DefineMethod(Name, fnBuilder.Attributes, fnBuilder.ReturnType, ArgTypes);
                IL = bfnBuilder.GetILGenerator();
                // The bound is inclusive because argument 0 is this: n arguments need n+1 loads.
                for (int i = 0; i <= ArgTypes.Length; ++i)
                {
                    IL.Emit(OpCodes.Ldarg, (short)i);
                }

                // A non-virtual call is used so that the base body runs rather than the override.
                IL.Emit(OpCodes.Call, BaseInfo);
                IL.Emit(OpCodes.Ret);
            }
        }
    }

    /// <summary>
    /// Combines bits 4-7 (as the high part) and bits 8-15 of the 32-bit entry for this line into a
    /// 12-bit value. Values below 112 are remapped before 112 is subtracted.
    /// </summary>
    unsafe public uint get_lab(Pocket* p, uint line)
    {
        uint result =
          (uint)((*(int*)((byte*)p + 8 + (int)line * 4) >> 4 & 15) << 8);
        result = result | (*(uint*)((byte*)p + 8 + (int)line * 4) >> 8 & 255);
        if(result < 112)
        {
            result = 0x106F - result;
        }

        result = result - 112;
        return result;
    }

    unsafe public String FunctionName(Pocket* fn)
    {
        Pocket* sym;
        Pocket* labels;
        // Reads the 32-bit pocket pointers at byte offsets 12 and 8 of the function pocket.
        labels = (Pocket*)*(int*)((byte*)fn + 12);
        sym = (Pocket*)*(int*)((byte*)fn + 8);
        /// funname
        sym = (Pocket*)*(int*)((byte*)sym + 8 + (int)(get_lab(labels, 0) * 4));
        return Module1.SymToString(sym);
    }

}

partial class TelsalinWorkspace
{
    public AssemblyBuilder _AssemblyBuilder;
    public ModuleBuilder _ModuleBuilder;
    public AssemblyName _AssemblyName;
    public Hashtable _NamespaceDictionary;
    public String _File;
    unsafe public byte* _src_file;

    public int _ptrs;
    public int _save;
    public int _flags;
    unsafe public sTelsalinInterfaces* sdyalog;

    /// <summary>
    /// Reads the whole workspace file into memory and embeds it in the assembly as an attribute. A
    /// single Read call is trusted to fill the whole buffer.
    /// </summary>
    unsafe public void CreateResource(byte* wsid)
    {
        Stream StreamOfBytes;
        Byte[] Bytes = null;
        StreamOfBytes = File.Open(new String((sbyte*)wsid), FileMode.Open, FileAccess.Read);
        int Size;
        Size = (int)StreamOfBytes.Length;
        Bytes = new Byte[Size];
        StreamOfBytes.Read(Bytes, 0, Size);
        AddWorkspaceAttribute(_AssemblyBuilder, Bytes);
        StreamOfBytes.Close();
    }
}

/// <summary>
///  This covers the problem that only one set of Invoke Delegates can
///  run on a given assembly.
/// </summary>
public class TelsalinDelegateAssembly
{
    static AssemblyBuilder _assembly;

    public static AssemblyBuilder GetAssembly()
    {
        return _assembly;
    }
}

class TelsalinNoConversionException : Exception
{
    public TelsalinNoConversionException(String msg)
        : base(msg) { }
}

public partial class ThreadSync
{
    public unsafe sTelsalinInterfaces* _sdyalog;
    public unsafe ThreadMap* _map;
    public Thread _thread;
    public ToTelsalinDelegates _delegates;

    public unsafe void StartSync()
    {
        Exception e = null;
        _delegates = new ToTelsalinDelegates(_sdyalog);
        IntPtr delegates;
        // The handle keeps the delegates alive while native code holds them; it is released later
        // through DeleteSavedObject.
        delegates = (IntPtr)GCHandle.Alloc(_delegates);
        _map->pfn = (int)delegates;
        _map->delegates = _delegates.thunks;
        // Records this thread's id so that Abort can post a message to it.
        _map->return_thread = Module1.CurrentThreadId();
        try
        {
            Module1.RunSync(_sdyalog, _map, null, null);
        }
        catch (Exception exc)
        {
            e = exc;
            // A thread abort is the expected way a sync loop ends, so it is swallowed; any other
            // exception is rethrown.
            if (TelsalinNet.Utils.IsThreadAbortException(e))
            {
            }
            else
            {
                throw e;
            }
        }
    }

    /// <summary>
    /// Returns 1 when the thread ends within 2 s, or within 2 s more after a wake-up message is
    /// posted to it; otherwise returns 0.
    /// </summary>
    public unsafe int Abort()
    {
        int success = 1;
        _thread.Abort();
        // Releases the semaphore in case the thread is blocked waiting on it, so that it can see
        // the abort.
        Module1.ReleaseSemaphore((void*)_map->hSecondRequest, 1, null);
        if (false == _thread.Join(2000))
        {
            Module1.PostThreadMessageA(_map->return_thread, 0, 0, 0);
            if (false == _thread.Join(2000))
            {
                success = 0;
            }
        }
        // The thunks and their saved handle are freed only once the thread has ended, since a
        // thread still inside native code may call through them; a thread aborted before
        // StartSync ran made none.
        if (success != 0 && _delegates != null)
        {
            _delegates.Free();
            Module1.DeleteSavedObject((void*)_map->pfn);
        }

        return success;
    }
}
