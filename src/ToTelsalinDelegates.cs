/*
 * Connects native callers to managed objects. Module1's helpers keep GCHandle values as 32-bit
 * integers inside native structs, set up the exit-function lists, and turn method tokens into
 * native entry points. ToTelsalinDelegates is a MarshalByRefObject whose methods take native
 * pointers and forward to Module1 routines; many first turn opaque handles back into saved objects
 * and types. APs and ByRef move values across the boundary: APs converts between pockets and
 * objects, and ByRef carries by-reference arguments back to their caller. SavedList records
 * object/handle pairs and can print counts, full listings or differences from a snapshot.
 */
using System.Runtime.InteropServices;
using System.Diagnostics;
using System;
using System.Reflection;
using Telsalin;
using TelsalinNet;
using System.Collections;

internal partial class Module1
{
    /// <summary>
    /// Reads the root's first 4 bytes as a GCHandle value and frees that handle. It then zeroes the
    /// slot, so a later read of this root finds 0 and no handle that has already been freed.
    /// </summary>
    [DebuggerStepThrough]
    internal unsafe static void DestroyStringRoot(StringRoot* a)
    {
        IntPtr handle = new IntPtr(*(int*)a);
        GCHandle gCHandle = (GCHandle)handle;
        gCHandle.Free();
        *(int*)a = 0;
    }

    /// <summary>
    /// Points the handle already stored in the root at t. No new handle is allocated, so the root
    /// must already hold a live handle. The same pointer is returned, so the call can be chained.
    /// </summary>
    [DebuggerStepThrough]
    internal unsafe static StringRoot* AssignStringRoot(StringRoot* a, string t)
    {
        IntPtr handle = new IntPtr(*(int*)a);
        GCHandle gCHandle = (GCHandle)handle;
        gCHandle.Target = t;
        return a;
    }

    /// <summary>
    /// Reads the handle from the root's first 4 bytes and casts its target to string. A target of
    /// any other type fails the cast.
    /// </summary>
    internal unsafe static string GetStringRootTarget(StringRoot* a)
    {
        IntPtr handle = new IntPtr(*(int*)a);
        GCHandle gCHandle = (GCHandle)handle;
        return (string)gCHandle.Target;
    }

    internal unsafe static void RegisterAppDomainExit()
    {
        _atexit_m_appdomain(&OnAppDomainExit);
    }

    /// <summary>
    /// Calls Initialize only when not yet initialized. It then checks again, so the result is false
    /// if Initialize did not succeed, and the caller must not go on.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    [DebuggerStepThrough]
    internal static bool EnsureInitialized()
    {
        if (!IsInitialized())
        {
            Initialize();
        }
        return IsInitialized();
    }

    /// <summary>
    /// Sets up the module exit list only when initialization succeeds, and returns 1 on success or
    /// 0 otherwise. The 128-byte block and the 32-entry size are set together; change them
    /// together.
    /// </summary>
    [DebuggerStepThrough]
    internal unsafe static int _initatexit_m()
    {
        bool flag = true;
        int num = 0;
        if (EnsureInitialized() == flag)
        {
            IntPtr intPtr = Marshal.AllocHGlobal(128);
            // The block's address is passed through _encode_pointer before it is stored. Begin and
            // end both start at that same encoded value.
            __onexitbegin_m = (delegate*<void>*)_encode_pointer(intPtr.ToPointer());
            __onexitend_m = __onexitbegin_m;
            __exit_list_size = 32u;
            num = 1;
        }
        return num;
    }

    /// <summary>
    /// Does the same setup as _initatexit_m for the app-domain list. It returns 1 even when
    /// EnsureInitialized fails and nothing is allocated.
    /// </summary>
    [DebuggerStepThrough]
    internal unsafe static int _initatexit_app_domain()
    {
        bool flag = true;
        if (EnsureInitialized() == flag)
        {
            IntPtr intPtr = Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (delegate*<void>*)_encode_pointer(intPtr.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32u;
        }
        return 1;
    }

    /// <summary>
    /// Zeroes the handle slot before AssignObjectRoot runs, so the root never starts out holding
    /// leftover memory as a handle value.
    /// </summary>
    [DebuggerStepThrough]
    internal unsafe static void ConstructObjectRoot(CrtImplementationDetails.ObjectRoot* a, object value)
    {
        *(int*)a = 0;
        AssignObjectRoot(a, value);
    }

    /// <summary>
    /// A slot of 0 gives null. Any other value is turned back into a GCHandle, and its target is
    /// cast to ValueType, so the target must be a boxed value or null. The slot is read as unsigned
    /// before it is widened to IntPtr.
    /// </summary>
    [DebuggerStepThrough]
    internal unsafe static ValueType GetObjectRootValue(CrtImplementationDetails.ObjectRoot* a)
    {
        uint handleValue = (uint)(*(int*)a);
        if (handleValue != 0)
        {
            IntPtr handle = new IntPtr(handleValue);
            return (ValueType)GCHandle.FromIntPtr(handle).Target;
        }
        return null;
    }

    /// <summary>
    /// Returns the handle of the module that defines CrtImplementationDetails.ThisModule;
    /// ResolveFunctionPointer uses it as the scope for resolving tokens.
    /// </summary>
    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// The pointer's bits are taken as a metadata method token in this module. The token is
    /// resolved to a RuntimeMethodHandle, and that handle's native entry point is returned.
    /// </summary>
    [DebuggerStepThrough]
    internal unsafe static delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
    {
        return (delegate*<void*>)GetThisModuleHandle().ResolveMethodHandle((int)methodToken).GetFunctionPointer().ToPointer();
    }
}
namespace Telsalin
{
    /// <summary>
    /// Converts between native pockets and managed objects using IntPtr arguments only, so callers
    /// need no unsafe pointer types.
    /// </summary>
    public class APs
    {
        /// <summary>
        /// Passes -1 as PockToType's third argument, the same value ByRef.SetValue uses. t is the
        /// target type the result is converted to.
        /// </summary>
        public unsafe static object ARRAYToObject(IntPtr sdyalog, IntPtr p, Type t)
        {
            object result = Module1.PockToType((sTelsalinInterfaces*)(void*)sdyalog, (Pocket*)(void*)p, -1, t) as object;
            return result;
        }

        /// <summary>
        /// Wraps the pocket pointer returned by ObjectToPock in an IntPtr. The pointer's memory is
        /// neither copied nor freed here.
        /// </summary>
        public unsafe static IntPtr ObjectToARRAY(IntPtr sdyalog, object obj)
        {
            IntPtr result = new IntPtr((void*)Module1.ObjectToPock((sTelsalinInterfaces*)(void*)sdyalog, obj));
            return result;
        }
    }
}
public partial class ToTelsalinDelegates : MarshalByRefObject
{
    /// <summary>
    /// Holds one Delegate slot for each entry point. Most slots are named after a method of this
    /// class, and some after a similarly named one, such as delObjectToPock and delPockToType.
    /// Nothing in this class fills the slots.
    /// </summary>
    public struct delegates_DotNetFns
    {
        public Delegate Load;
        public Delegate CallMethod;
        public Delegate NameIsEvent;
        public Delegate GetTypeFlags;
        public Delegate GetTypeBuilder;
        public Delegate IsMember;
        public Delegate IsInterfaceMethod;
        public Delegate Destroy;
        public Delegate GetDesc;
        public Delegate GetProperty;
        public Delegate SetProperty;
        public Delegate SetEventHandler;
        public Delegate GetField;
        public Delegate SetField;
        public Delegate IsType;
        public Delegate IsNamespace;
        public Delegate IsTypeOrNamespace;
        public Delegate NewWorkspace;
        public Delegate NewNamespace;
        public Delegate EmitFunction;
        public Delegate EmitField;
        public Delegate EmitEvent;
        public Delegate RaiseEvent;
        public Delegate GetEventArgs;
        public Delegate FinalizeNamespace;
        public Delegate FinalizeWorkspace;
        public Delegate CreateTelsalinException;
        public Delegate CreateException;
        public Delegate CallBaseConstructor;
        public Delegate BridgeStop;
        public Delegate LoadAssembly;
        public Delegate LoadAssemblies;
        public Delegate Cast;
        public Delegate Compact;
        public Delegate ListAllMetaData;
        public Delegate InstallMetaDataForType;
        public Delegate InUse;
        public Delegate DisplayException;
        public Delegate Equality;
        public Delegate GetTypeOf;
        public Delegate ReadUnicodeFile;
        public Delegate DupHandle;
        public Delegate _Sync;
        public Delegate _ToString;
        public Delegate InSysError;
        public Delegate Break;
        public Delegate GetConstructors;
        public Delegate SortRefArray;
        public Delegate EmitDestroy;
        public Delegate EnumeratorCreate;
        public Delegate EnumeratorGetNext;
        public Delegate EnumeratorGetAll;
        public Delegate RunOperator;
        public Delegate RunmOperator;
        public Delegate GetBaseImplementation;
        public Delegate ClearAppDomain;
        public Delegate GetNthStackSection;
        public Delegate delObjectToPock;
        public Delegate FindMethodMatch;
        public Delegate FindPropMatch;
        public Delegate delPockToType;
        public Delegate CreateNetThread;
        public Delegate AbortNetThread;
        public Delegate SetThunks;
        public Delegate ExitApplication;
        public Delegate RemoveAllEvents;
        public Delegate GetControlHandle;
        public Delegate GetMembers;
        public Delegate GetDefaultProperty;
        public Delegate SetDefaultProperty;
        public Delegate FindNetDefaultProp;
        public Delegate GetMyType;
        public Delegate GetClassTree;
        public Delegate GetMemberFlags;
        public Delegate FindOverrideTargets;
        public Delegate CheckThreadAbort;
        public Delegate SetUnicodeTable;
        public Delegate ClassImplementsMember;
        public Delegate NetControlLoad;
        public Delegate NetControlGetIUnknown;
        public Delegate SetDataTableContents;
        public Delegate GetDataTableContents;
    }

    /// <summary>
    /// The set of entry-point delegates for this instance.
    /// </summary>
    public delegates_DotNetFns Fns;

    /// <summary>
    /// An integer set by the ptrs constructor or left at 0; GetThunks returns it unchanged.
    /// </summary>
    public int thunks;

    /// <summary>
    /// Becomes 1 after LoadAssemblies first shows an exception, and nothing here clears it, so
    /// later load failures on this instance are not shown.
    /// </summary>
    public int failed;

    public unsafe sTelsalinInterfaces* _sdyalog;

    public int GetThunks()
    {
        int result = this.thunks;
        return result;
    }

    /// <summary>
    /// Registers this instance through Module1.SaveObject before returning thunks. The handle that
    /// SaveObject returns is discarded.
    /// </summary>
    public unsafe int GetThunksAndStick()
    {
        Module1.SaveObject(this);
        int thunks = this.GetThunks();
        return thunks;
    }

    /// <summary>
    /// Sets failed, _sdyalog and thunks to their empty values; the int overload differs only in
    /// taking thunks from ptrs.
    /// </summary>
    public unsafe ToTelsalinDelegates()
    {
        this.failed = 0;
        this._sdyalog = null;
        this.thunks = 0;
    }

    public unsafe ToTelsalinDelegates(int ptrs)
    {
        this.failed = 0;
        this._sdyalog = null;
        this.thunks = ptrs;
    }

    /// <summary>
    /// Calls SetThunks and assigns no field directly, so each field keeps its default unless
    /// SetThunks sets it.
    /// </summary>
    public unsafe ToTelsalinDelegates(sTelsalinInterfaces* sdyalog)
    {
        this.SetThunks(sdyalog);
    }

    public unsafe int CallBaseConstructor(sTelsalinInterfaces* sdyalog, void* handle, void* type, Pocket** args)
    {
        int result = Module1._CallBaseConstructor(sdyalog, handle, type, args);
        return result;
    }

    public unsafe void* GetConstructors(sTelsalinInterfaces* sdyalog, void* type, int* flags)
    {
        void* result = Module1._GetConstructors(type, flags);
        return result;
    }

    /// <summary>
    /// Like CallMethod, GetProperty, SetProperty, GetField and SetField, this forwards to the
    /// Module1 routine with null as the extra pointer argument.
    /// </summary>
    public unsafe void* Load(sTelsalinInterfaces* sdyalog, void* ass, byte* name, void* type, LOCALP* Args)
    {
        void* result = Module1._Load(sdyalog, ass, name, type, Args, null);
        return result;
    }

    public unsafe int CallMethod(sTelsalinInterfaces* sdyalog, void* handle, void* methods, LOCALP* args, int baseref)
    {
        int result = Module1._CallMethod(sdyalog, handle, methods, args, baseref, null);
        return result;
    }

    public unsafe int GetProperty(sTelsalinInterfaces* sdyalog, void* handle, void* method, LOCALP* args)
    {
        int result = Module1._GetProperty(sdyalog, handle, method, args, null);
        return result;
    }

    public unsafe int SetProperty(sTelsalinInterfaces* sdyalog, void* handle, void* method, LOCALP* args, int indexable)
    {
        int result = Module1._SetProperty(sdyalog, handle, method, args, null, indexable);
        return result;
    }

    public unsafe int GetField(sTelsalinInterfaces* sdyalog, void* handle, void* method, LOCALP* args)
    {
        int result = Module1._GetField(sdyalog, handle, method, args, null);
        return result;
    }

    public unsafe int SetField(sTelsalinInterfaces* sdyalog, void* handle, void* method, LOCALP* args)
    {
        int result = Module1._SetField(sdyalog, handle, method, args, null);
        return result;
    }

    /// <summary>
    /// Turns both handles back into saved objects. If the object handle gives null, the method
    /// returns 0 without calling _SetEventHandler. If the events handle does not give a Hashtable,
    /// null is passed in its place.
    /// </summary>
    public unsafe int SetEventHandler(sTelsalinInterfaces* sdyalog, void* handle, int idx, void* events, int inst, int cls, byte* name, byte* fn)
    {
        object obj = null;
        int result;
        Type type = null;
        Hashtable hashtable = null;
        obj = Module1.GetSavedObject(handle);
        hashtable = (Module1.GetSavedObject(events) as Hashtable);
        if (obj != null)
        {
            type = obj.GetType();
            result = Module1._SetEventHandler(sdyalog, type, obj, idx, hashtable, inst, cls, name, fn);
        }
        else
        {
            result = 0;
        }
        return result;
    }

    /// <summary>
    /// Resolves the type from the object and type handles and returns 0 when no type is found.
    /// Otherwise the result comes from _IsMember.
    /// </summary>
    public unsafe int IsMember(sTelsalinInterfaces* sdyalog, void* handle, void* type, byte* name, int* fnsyn, void** list, int flags)
    {
        object savedObject = Module1.GetSavedObject(handle);
        Type savedType = Module1.GetSavedType(savedObject, type);
        int result;
        if (savedType == null)
        {
            result = 0;
        }
        else
        {
            result = Module1._IsMember(savedType, savedObject, name, fnsyn, list, flags);
        }
        return result;
    }

    /// <summary>
    /// Builds a bit mask for a public method looked up by name: 1 when found, 2 when it has
    /// parameters, 4 when it returns something other than void. For example, int F(string) gives 7,
    /// void G() gives 1, and a missing name gives 0.
    /// </summary>
    public unsafe int IsInterfaceMethod(sTelsalinInterfaces* sdyalog, void* type, byte* name)
    {
        int result;
        MethodInfo methodInfo = null;
        Type returnType = null;
        Type savedType = (Type)Module1.GetSavedObject(type);
        // The name is read as a null-terminated byte string.
        string methodName = new string((sbyte*)name);
        // GetMethod(string) throws AmbiguousMatchException when the name is overloaded. The type
        // handle must give a Type, or the cast above throws.
        methodInfo = savedType.GetMethod(methodName);
        result = 0;
        if (methodInfo != null)
        {
            returnType = methodInfo.ReturnType;
            result |= 1;
            int parameterBit;
            if (methodInfo.GetParameters().Length != 0)
            {
                parameterBit = 2;
            }
            else
            {
                parameterBit = 0;
            }
            result |= parameterBit;
            int returnBit;
            if (returnType != null && !Utils.IsVoid(returnType))
            {
                returnBit = 4;
            }
            else
            {
                returnBit = 0;
            }
            result |= returnBit;
        }
        return result;
    }

    /// <summary>
    /// Returns 0 when the handle gives no object. The type is resolved and checked only when an
    /// object exists.
    /// </summary>
    public unsafe int NameIsEvent(sTelsalinInterfaces* sdyalog, void* handle, void* type, byte* name)
    {
        object savedObject = Module1.GetSavedObject(handle);
        int result;
        Type savedType = null;
        if (savedObject != null)
        {
            savedType = Module1.GetSavedType(savedObject, type);
            result = Module1._IsEvent(savedType, name);
        }
        else
        {
            result = 0;
        }
        return result;
    }

    /// <summary>
    /// Returns a flag set for the type that the handle saves: 1 for an interface, 2 for a sealed
    /// type. A sealed class gives 2, an interface gives 1, and a null handle target gives 0. The
    /// handle must give a Type, or the cast throws.
    /// </summary>
    public unsafe uint GetTypeFlags(sTelsalinInterfaces* sdyalog, void* handle)
    {
        uint result;
        Type type = null;
        type = (Type)Module1.GetSavedObject(handle);
        result = 0u;
        if (type != null)
        {
            if (type.IsInterface)
            {
                result |= 1u;
            }
            if (type.IsSealed)
            {
                result |= 2u;
            }
        }
        return result;
    }

    /// <summary>
    /// Saves the type builder that _GetTypeBuilder returns and gives back the new handle, so the
    /// caller owns an extra saved entry.
    /// </summary>
    public unsafe void* GetTypeBuilder(sTelsalinInterfaces* sdyalog, void* handle)
    {
        void* result = Module1.SaveObject(Module1._GetTypeBuilder(handle));
        return result;
    }

    public unsafe int Destroy(void* handle, int dispose)
    {
        int result = Module1._Destroy(handle, dispose);
        return result;
    }

    public unsafe int GetDesc(sTelsalinInterfaces* sdyalog, void* handle, void* type, byte* cp, int len, int full)
    {
        int result = Module1._GetDesc(handle, type, cp, len, full);
        return result;
    }

    /// <summary>
    /// Returns 1 when the named type is found and 0 when it is not. A handle is created and written
    /// only when the caller passes a non-null out-pointer, so passing null checks existence without
    /// adding a saved entry.
    /// </summary>
    public unsafe int IsType(sTelsalinInterfaces* sdyalog, void* ass, byte* cp, void** handle)
    {
        Type type = null;
        type = Module1._IsType(ass, cp);
        if (handle != null && null != type)
        {
            *handle = Module1.SaveObject(type);
        }
        int result;
        if (null != type)
        {
            result = 1;
        }
        else
        {
            result = 0;
        }
        return result;
    }

    public unsafe int _ToString(sTelsalinInterfaces* sdyalog, void* handle, void* type, LOCALP* lp)
    {
        int result = Module1.__ToString(sdyalog, handle, type, lp);
        return result;
    }

    public unsafe void* CreateTelsalinException(sTelsalinInterfaces* sdyalog, int error, byte* msg, byte* stack, byte* source)
    {
        void* result = Module1._CreateTelsalinException(error, msg, stack, source);
        return result;
    }

    public unsafe void* CreateException(sTelsalinInterfaces* sdyalog, LOCALP* lp)
    {
        void* result = Module1._CreateException(lp);
        return result;
    }

    public unsafe int BridgeStop(sTelsalinInterfaces* sdyalog)
    {
        Module1._BridgeStop();
        int result = 1;
        return result;
    }

    public unsafe int LoadAssembly(sTelsalinInterfaces* sdyalog, byte* file, int read)
    {
        int result = Module1._LoadAssembly(sdyalog, file, read);
        return result;
    }

    /// <summary>
    /// Catches every exception, returns null on failure, and shows only the first failure per
    /// instance, as failed records.
    /// </summary>
    public unsafe void* LoadAssemblies(sTelsalinInterfaces* sdyalog, void* domain, void* ass, byte* names)
    {
        void* result = null;
        Exception ex = null;
        result = null;
        try
        {
            result = Module1._LoadAssemblies(sdyalog, domain, ass, names);
        }
        catch (Exception ex2)
        {
            ex = ex2;
            // After the first failure, later exceptions are swallowed without being shown.
            if (this.failed == 0)
            {
                Module1._DisplayException(sdyalog, ex, 0);
                this.failed = 1;
            }
        }
        return result;
    }

    public unsafe void* Cast(sTelsalinInterfaces* sdyalog, int code, void* type, void* handle, LOCALP* args)
    {
        void* result = Module1._Cast(sdyalog, code, type, handle, args);
        return result;
    }

    /// <summary>
    /// If the handle does not give an Exception, null is passed on to _DisplayException. The method
    /// always returns 1.
    /// </summary>
    public unsafe int DisplayException(sTelsalinInterfaces* sdyalog, void* handle, int debug)
    {
        Module1._DisplayException(sdyalog, Module1.GetSavedObject(handle) as Exception, debug);
        int result = 1;
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool IsNamespace(sTelsalinInterfaces* sdyalog, void* ass, byte* name)
    {
        bool result = Module1._IsNamespace(sdyalog, ass, name);
        return result;
    }

    public unsafe int IsTypeOrNamespace(sTelsalinInterfaces* sdyalog, byte* list)
    {
        int result = Module1._IsTypeOrNamespace(new string((sbyte*)list));
        return result;
    }

    public unsafe int Compact(sTelsalinInterfaces* sdyalog)
    {
        int result = Module1._Compact();
        return result;
    }

    public unsafe int ListAllMetaData(sTelsalinInterfaces* sdyalog)
    {
        int result = Module1._ListAllMetaData(sdyalog);
        return result;
    }

    public unsafe int InstallMetaDataForType(sTelsalinInterfaces* sdyalog, byte* type)
    {
        int result = Module1._InstallMetaDataForType(sdyalog, new string((sbyte*)type));
        return result;
    }

    public unsafe int Equality(sTelsalinInterfaces* sdyalog, void* id1, void* id2)
    {
        int result = Module1._Equality(id1, id2);
        return result;
    }

    public unsafe Pocket* ReadUnicodeFile(sTelsalinInterfaces* sdyalog, byte* file, int bytes_to_read)
    {
        Pocket* result = Module1._ReadUnicodeFile(sdyalog, new string((sbyte*)file), bytes_to_read);
        return result;
    }

    public unsafe void* DupHandle(sTelsalinInterfaces* sdyalog, void* handle)
    {
        void* result = Module1.DupSavedObject(handle);
        return result;
    }

    public unsafe int InSysError(sTelsalinInterfaces* sdyalog, int code, int err)
    {
        Module1._InSysError();
        int result = 1;
        return result;
    }

    /// <summary>
    /// The string is read from str before Debugger.Break is called; the method always returns 1.
    /// </summary>
    public unsafe int Break(sTelsalinInterfaces* sdyalog, byte* str)
    {
        int result;
        string message = null;
        message = new string((sbyte*)str);
        Debugger.Break();
        result = 1;
        return result;
    }

    public unsafe int SortRefArray(sTelsalinInterfaces* sdyalog, void** handles, int len, int up)
    {
        int result = Module1._SortRefArray(sdyalog, handles, len, up);
        return result;
    }

    /// <summary>
    /// Returns IsAllocated's result as an int, so the caller tests for zero or non-zero.
    /// </summary>
    public unsafe int InUse(void* handle)
    {
        int result = (int)Module1.IsAllocated(handle);
        return result;
    }

    public unsafe void* NewWorkspace(sTelsalinInterfaces* sdyalog, byte* name, byte* wsid, byte* file, int flags, int ptrs, int isolation)
    {
        void* result = Module1._NewWorkspace(sdyalog, name, wsid, file, flags, ptrs, isolation);
        return result;
    }

    public unsafe int EmitFunction(sTelsalinInterfaces* sdyalog, void* ws, void* ns, LOCALP* Fn)
    {
        int result = Module1._EmitFunction(ws, ns, Fn);
        return result;
    }

    public unsafe int EmitField(sTelsalinInterfaces* sdyalog, void* ws, void* ns, LOCALP* fld, uint flags)
    {
        int result = Module1._EmitField(ws, ns, fld, flags);
        return result;
    }

    public unsafe int EmitEvent(sTelsalinInterfaces* sdyalog, void* ws, void* ns, LOCALP* @event)
    {
        int result = Module1._EmitEvent(ws, ns, @event);
        return result;
    }

    public unsafe int RaiseEvent(sTelsalinInterfaces* sdyalog, void* handle, byte* name, LOCALP* args)
    {
        int result = Module1._RaiseEvent(sdyalog, handle, name, args);
        return result;
    }

    public unsafe int GetEventArgs(sTelsalinInterfaces* sdyalog, void* handle, byte* name, LOCALP* args, void** iargs, void** imethod)
    {
        int result = Module1._GetEventArgs(sdyalog, handle, name, args, iargs, imethod);
        return result;
    }

    public unsafe void* NewNamespace(sTelsalinInterfaces* sdyalog, void* hWS, void* hNS, LOCALP* Class, int id, byte* name, byte* @base, byte* ints, byte* file, void* asms, int dbg)
    {
        void* result = Module1._NewNamespace(hWS, hNS, Class, id, name, @base, ints, file, asms, dbg);
        return result;
    }

    public unsafe void* FinalizeWorkspace(sTelsalinInterfaces* sdyalog, void* hEmit, byte* name, byte* resource, byte* wsid)
    {
        void* result = Module1._FinalizeWorkspace(hEmit, name, resource, wsid);
        return result;
    }

    public unsafe int FinalizeNamespace(sTelsalinInterfaces* sdyalog, void* hEmit)
    {
        int result = Module1._FinalizeNamespace(hEmit);
        return result;
    }

    /// <summary>
    /// Deletes the saved entry for the emit handle; the handle must not be used after this.
    /// </summary>
    public unsafe void EmitDestroy(sTelsalinInterfaces* sdyalog, void* hEmit)
    {
        Module1.DeleteSavedObject(hEmit);
    }

    public unsafe void* EnumeratorCreate(sTelsalinInterfaces* sdyalog, void* handle)
    {
        void* result = Module1._EnumeratorCreate(handle);
        return result;
    }

    public unsafe int EnumeratorGetNext(sTelsalinInterfaces* sdyalog, void* handle, LOCALP* lp)
    {
        int result = Module1._EnumeratorGetNext(sdyalog, handle, lp);
        return result;
    }

    public unsafe int EnumeratorGetAll(sTelsalinInterfaces* sdyalog, void* handle, LOCALP* lp)
    {
        int result = Module1._EnumeratorGetAll(sdyalog, handle, lp);
        return result;
    }

    public unsafe int _Sync(sTelsalinInterfaces* sdyalog, void* s)
    {
        int result = 0;
        return result;
    }

    public unsafe void* GetBaseImplementation(sTelsalinInterfaces* sdyalog, void* handle, void* type)
    {
        void* result = Module1._GetBaseImplementation(sdyalog, handle, type);
        return result;
    }

    public unsafe int ClearAppDomain(sTelsalinInterfaces* sdyalog)
    {
        Module1._EmitClearAppDomain();
        int result = 1;
        return result;
    }

    public unsafe Pocket* GetNthStackSection(sTelsalinInterfaces* sdyalog, int n)
    {
        Pocket* result = Module1._GetNthStackSection(sdyalog, n);
        return result;
    }

    /// <summary>
    /// Converts the saved object to a pocket before deleting its handle, so the lookup still finds
    /// the object. When destroy is non-zero, the handle is freed and the caller keeps only the
    /// pocket.
    /// </summary>
    public unsafe Pocket* delObjectToPock(sTelsalinInterfaces* sdyalog, void* handle, int destroy)
    {
        Pocket* pocket = Module1.ObjectToPock(sdyalog, Module1.GetSavedObject(handle));
        if (destroy != 0)
        {
            Module1.DeleteSavedObject(handle);
        }
        return pocket;
    }

    public unsafe int FindMethodMatch(sTelsalinInterfaces* sdyalog, tagNET_FROM_APL* from_apl)
    {
        int result = Module1._FindMethodMatch(sdyalog, from_apl);
        return result;
    }

    public unsafe int FindPropMatch(sTelsalinInterfaces* sdyalog, tagNET_FROM_APL* from_apl)
    {
        int result = Module1._FindPropMatch(sdyalog, from_apl);
        return result;
    }

    public unsafe int CreateNetThread(sTelsalinInterfaces* sdyalog, void* map)
    {
        int result = Module1._CreateNetThread(sdyalog, map);
        return result;
    }

    public unsafe int AbortNetThread(void* map)
    {
        int result = Module1._AbortNetThread(map);
        return result;
    }

    /// <summary>
    /// Environment.Exit ends the process and does not return, so the return of 0 is not reached.
    /// </summary>
    public unsafe int ExitApplication(sTelsalinInterfaces* sdyalog, int n)
    {
        Environment.Exit(n);
        int result = 0;
        return result;
    }

    public unsafe int RemoveAllEvents(sTelsalinInterfaces* sdyalog, void* handle, void* events)
    {
        Hashtable ht = null;
        object savedObject = Module1.GetSavedObject(handle);
        ht = (Module1.GetSavedObject(events) as Hashtable);
        Module1._RemoveAllEvents(savedObject, ht);
        int result = 1;
        return result;
    }

    public unsafe void* GetControlHandle(sTelsalinInterfaces* sdyalog, void* handle)
    {
        void* result = (void*)Module1.WinFormsGetControlHandle(Module1.GetSavedObject(handle));
        return result;
    }

    /// <summary>
    /// Returns null when no type can be resolved. Otherwise the search flags are built from
    /// NonPublic, from whether an object was given, and from the high bit of classes.
    /// </summary>
    public unsafe Pocket* GetMembers(sTelsalinInterfaces* sdyalog, void* handle, void* type, int classes, int NonPublic)
    {
        Pocket* result;
        BindingFlags bindingFlags;
        object savedObject = Module1.GetSavedObject(handle);
        Type savedType = Module1.GetSavedType(savedObject, type);
        if (savedType == null)
        {
            result = null;
        }
        else
        {
            // Static, public and inherited static members are always included.
            bindingFlags = (BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            if (NonPublic != 0)
            {
                bindingFlags |= BindingFlags.NonPublic;
            }
            // int.MinValue is the sign bit 0x80000000. For example, classes = 0x80000001 adds
            // instance members even when there is no object, and 0x00000001 adds them only when an
            // object was given.
            if (savedObject != null || (classes & int.MinValue) != 0)
            {
                bindingFlags |= BindingFlags.Instance;
            }
            result = Module1._GetMembers(sdyalog, savedType, classes, bindingFlags);
        }
        return result;
    }

    /// <summary>
    /// Returns 0 whatever _GetDefaultProperty does. SetDefaultProperty, by contrast, returns its
    /// routine's result.
    /// </summary>
    public unsafe int GetDefaultProperty(sTelsalinInterfaces* sdyalog, void* handle, void* type, LOCALP* lp)
    {
        object savedObject = Module1.GetSavedObject(handle);
        Type savedType = Module1.GetSavedType(savedObject, type);
        Module1._GetDefaultProperty(sdyalog, savedObject, savedType, lp);
        int result = 0;
        return result;
    }

    public unsafe int SetDefaultProperty(sTelsalinInterfaces* sdyalog, void* handle, void* type, LOCALP* lp)
    {
        object savedObject = Module1.GetSavedObject(handle);
        Type savedType = Module1.GetSavedType(savedObject, type);
        return Module1._SetDefaultProperty(sdyalog, savedObject, savedType, lp);
    }

    public unsafe void* FindNetDefaultProp(sTelsalinInterfaces* sdyalog, void* handle, void* type, uint* fnsyn)
    {
        object savedObject = Module1.GetSavedObject(handle);
        Type savedType = Module1.GetSavedType(savedObject, type);
        return Module1._FindNetDefaultProp(sdyalog, savedType, fnsyn);
    }

    public unsafe void* GetMyType(sTelsalinInterfaces* sdyalog, void* ptype, void* ass, byte* name)
    {
        void* result = Module1._GetMyType(sdyalog, ptype, ass, name);
        return result;
    }

    public unsafe int GetClassTree(sTelsalinInterfaces* sdyalog, void* handle, void* type, LOCALP* rslt)
    {
        int result = Module1._GetClassTree(sdyalog, handle, type, rslt);
        return result;
    }

    public unsafe uint GetMemberFlags(sTelsalinInterfaces* sdyalog, void* handle, byte* name, uint len)
    {
        uint result = Module1._GetMemberFlags(handle, name, len);
        return result;
    }

    public unsafe uint FindOverrideTargets(sTelsalinInterfaces* sdyalog, void* type, void* asms, LOCALP* Fn)
    {
        uint result = Module1._FindOverrideTargets(sdyalog, type, asms, Fn);
        return result;
    }

    public int CheckThreadAbort()
    {
        int result = 0;
        return result;
    }

    /// <summary>
    /// Copies exactly 256 characters, indexes 0 to 255, so u must point to at least 256 readable
    /// chars. The copy is then given to AV.SetUnicodeTable.
    /// </summary>
    public unsafe int SetUnicodeTable(char* u)
    {
        char[] table = null;
        table = new char[256];
        for (int i = 0; i < 256; i++)
        {
            table[i] = (char)u[i];
        }
        AV.SetUnicodeTable(table);
        int result = 0;
        return result;
    }

    /// <summary>
    /// Maps _ClassImplementsMember's unsigned result to a bool: non-zero gives true, 0 gives false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool ClassImplementsMember(sTelsalinInterfaces* sdyalog, void* cType, void* iType, byte* name, uint n_len)
    {
        int num;
        if (0u != Module1._ClassImplementsMember(cType, iType, name, n_len))
        {
            num = 1;
        }
        else
        {
            num = 0;
        }
        bool result = num != 0;
        return result;
    }

    public unsafe void* NetControlLoad(sTelsalinInterfaces* sdyalog, void* ass, byte* name, LOCALP* args, void** Inner)
    {
        void* result = Module1._NetControlLoad(sdyalog, ass, name, args, Inner);
        return result;
    }

    public unsafe int NetControlGetIUnknown(sTelsalinInterfaces* sdyalog, void* handle, IUnknown** ptr)
    {
        int result = Module1._NetControlGetIUnknown(sdyalog, handle, ptr);
        return result;
    }

    public unsafe int GetDataTableContents(sTelsalinInterfaces* sdyalog, void* handle, LOCALP* data, LOCALP* flags)
    {
        int result = Module1._GetDataTableContents(sdyalog, handle, data, flags);
        return result;
    }

    public unsafe int SetDataTableContents(sTelsalinInterfaces* sdyalog, void* handle, LOCALP* data, LOCALP* flags)
    {
        int result = Module1._SetDataTableContents(sdyalog, handle, data, flags);
        return result;
    }
}
namespace Telsalin
{
    /// <summary>
    /// Wraps an argument passed by reference. The setter keeps the value's original runtime type
    /// and copies array contents back into the caller's array.
    /// </summary>
    public class ByRef
    {
        private object _original;

        private object _value;

        private uint _flags;

        private Type _type;

        /// <summary>
        /// A by-reference argument that starts as value; the new value a callee gives it is
        /// converted to value's type, and an array is updated in place.
        /// </summary>
        public ByRef(object value)
        {
            this._original = value;
            this._value = value;
            // A null value gives typeof(object), a reference type, so later values are stored as
            // they are without conversion.
            this._type = value != null ? value.GetType() : typeof(object);
            // Bit 4 marks an array argument, so the setter copies elements back into this same
            // array instance.
            this._flags = value is Array ? 4u : 0u;
        }

        public object Value
        {
            get
            {
                object value = this._value;
                return value;
            }
            set
            {
                int i;
                Type originalType = null;
                Type valueType = null;
                Array originalArray;
                Array newArray = originalArray = null;
                // Runs only for array arguments. The new elements are written into the original
                // array, so anyone holding that array sees the change.
                if ((this._flags & 4u) != 0u)
                {
                    if (this._original != null)
                    {
                        originalType = this._original.GetType();
                    }
                    else
                    {
                        originalType = null;
                    }
                    if (value != null)
                    {
                        valueType = value.GetType();
                    }
                    else
                    {
                        valueType = null;
                    }
                    // Storing null, or having no original array, is refused with ByRefException.
                    if (originalType == null || valueType == null)
                    {
                        throw new ByRefException();
                    }
                    originalArray = this._original as Array;
                    newArray = value as Array;
                    try
                    {
                        i = 0;
                        // Copies element by element from index 0, and only as many elements as the
                        // new array has. For example, an original {1,2,3} given {9,8} becomes
                        // {9,8,3}. A non-array value, a longer new array or an element type
                        // mismatch throws inside the try and is rethrown as ByRefException.
                        while (i < newArray.Length)
                        {
                            originalArray.SetValue(newArray.GetValue(i), i);
                            i++;
                        }
                    }
                    catch (Exception)
                    {
                        throw new ByRefException();
                    }
                }
                // Value types are converted to the recorded type; for example, 5L stored into an
                // int argument is kept as the int 5. A null or an unconvertible value makes
                // ChangeType throw, and that is rethrown as ByRefException.
                if (this._type.IsValueType)
                {
                    try
                    {
                        this._value = System.Convert.ChangeType(value, this._type);
                    }
                    catch (Exception)
                    {
                        throw new ByRefException();
                    }
                }
                else
                {
                    // Reference types, including array types, are stored as given. After an array
                    // copy, _value therefore holds the new array while _original holds the updated
                    // caller array.
                    this._value = value;
                }
            }
        }

        /// <summary>
        /// Returns null when obj is not a ByRef, so callers can test and unwrap in one step.
        /// </summary>
        public static ByRef Convert(object obj)
        {
            ByRef byRef = obj as ByRef;
            return byRef;
        }

        /// <summary>
        /// lp is read as a pointer to a Pocket pointer. The pocket is converted to the recorded
        /// type and stored through Value, so the array and conversion rules above apply.
        /// </summary>
        public unsafe void SetValue(sTelsalinInterfaces* sdyalog, LOCALP* lp)
        {
            this.Value = Module1.PockToType(sdyalog, *(Pocket**)lp, -1, this._type);
        }

        /// <summary>
        /// Always returns an array of strings. An array input gives one entry per element, and any
        /// other input gives a single entry. Any exception is rethrown as ByRefException.
        /// </summary>
        public static string[] ToStringVector(object obj)
        {
            string[] array = null;
            int i;
            Array source = null;
            array = null;
            string[] result;
            try
            {
                if (Utils.ObjectIsArray(obj))
                {
                    source = obj as Array;
                    array = new string[source.Length];
                    i = 0;
                    while (i < source.Length)
                    {
                        // Elements that are not strings become null. For example, {"a", 1} gives
                        // {"a", null}. GetValue(i) takes a single index, so a multi-dimensional
                        // array throws and is rethrown as ByRefException.
                        array[i] = source.GetValue(i) as string;
                        i++;
                    }
                }
                else
                {
                    array = new string[1];
                    // A value that is not a string also gives a one-element array holding null.
                    array[0] = (obj as string);
                }
            }
            catch (Exception)
            {
                throw new ByRefException();
            }
            result = array;
            return result;
        }
    }
}
/// <summary>
/// A static record of object/handle pairs kept in Saved, with routines to count, list and compare
/// entries against a snapshot.
/// </summary>
public class SavedList
{
    /// <summary>
    /// An entry pairs an object with its handle. Entry does not override Equals, so ArrayList
    /// compares entries by reference.
    /// </summary>
    private class Entry
    {
        private object obj;

        private unsafe void* handle;

        public unsafe Entry(object _obj, void* _handle)
        {
            this.handle = _handle;
            this.obj = _obj;
        }

        /// <summary>
        /// sobj and type call methods on obj, so an entry added with a null object makes them
        /// throw.
        /// </summary>
        public string sobj()
        {
            string result = this.obj.ToString();
            return result;
        }

        public string type()
        {
            return this.obj.GetType().FullName;
        }

        /// <summary>
        /// Two entries match only when both the handle pointer and the object reference are the
        /// same. The same object under two handles gives two separate entries.
        /// </summary>
        public unsafe static int Match(object o1, object o2)
        {
            Entry first = (Entry)o1;
            Entry second = (Entry)o2;
            int result;
            if (first.handle == second.handle && object.ReferenceEquals(first.obj, second.obj))
            {
                result = 1;
            }
            else
            {
                result = 0;
            }
            return result;
        }
    }

    public static object[] snp;

    public static string s1;

    public static string s2;

    /// <summary>
    /// Scans a copy of Saved and returns the stored Entry instance itself, which remove needs
    /// because Remove compares by reference. Returns null when nothing matches.
    /// </summary>
    private unsafe static Entry find(object obj, void* handle)
    {
        int i;
        Entry entry;
        object[] array = null;
        entry = null;
        array = Saved.ToArray();
        i = 0;
        while (i < array.Length)
        {
            entry = (Entry)((IList)array)[i];
            if (Entry.Match(entry, new Entry(obj, handle)) != 0)
            {
                return entry;
            }
            i++;
        }
        return null;
    }

    /// <summary>
    /// Holds entries in the order add was called. Duplicates are allowed; each add appends a new
    /// entry.
    /// </summary>
    public static ArrayList Saved = new ArrayList();

    public static int count()
    {
        int count = Saved.Count;
        return count;
    }

    public unsafe static void add(object obj, void* handle)
    {
        Saved.Add(new Entry(obj, handle));
    }

    /// <summary>
    /// When no entry matches, null is passed to Remove and nothing is removed. When duplicates
    /// exist, only the first matching entry is removed.
    /// </summary>
    public unsafe static void remove(object obj, void* handle)
    {
        Saved.Remove(find(obj, handle));
    }

    public static void snap()
    {
        // Takes a copy, so later calls to add and remove do not change the snapshot that cmp
        // compares against.
        snp = Saved.ToArray();
    }

    /// <summary>
    /// Writes how many objects are saved, and how many of each type.
    /// </summary>
    public static void sum()
    {
        SortedList types = new SortedList();
        foreach (Entry entry in Saved)
        {
            string name = entry.type();
            // Counts entries per full type name. SortedList keeps the names in order, so, for
            // example, two strings and one array of int print as 1 System.Int32[] then 2
            // System.String.
            types[name] = (types.Contains(name) ? (int)types[name] : 0) + 1;
        }
        Console.WriteLine("SavedList: {0} objects", Saved.Count);
        foreach (DictionaryEntry type in types)
        {
            Console.WriteLine("  {0} {1}", type.Value, type.Key);
        }
    }

    /// <summary>
    /// Writes every saved object, in the order they were saved.
    /// </summary>
    public static void dump()
    {
        Console.WriteLine("SavedList: {0} objects", Saved.Count);
        foreach (Entry entry in Saved)
        {
            Console.WriteLine("  {0}: {1}", entry.type(), entry.sobj());
        }
    }

    /// <summary>
    /// Writes the objects saved since the last snap with +, and those freed since with -.
    /// </summary>
    public static void cmp()
    {
        object[] now = Saved.ToArray();
        // With no snapshot taken yet, every current entry is printed with +.
        object[] then = snp != null ? snp : new object[0];
        foreach (Entry entry in now)
        {
            // Entries are matched with Entry.Match, not by reference, so a new Entry with the same
            // handle and object counts as present in both.
            if (Array.Find(then, o => Entry.Match(o, entry) != 0) == null)
                Console.WriteLine("+ {0}: {1}", entry.type(), entry.sobj());
        }
        foreach (Entry entry in then)
        {
            if (Array.Find(now, o => Entry.Match(o, entry) != 0) == null)
                Console.WriteLine("- {0}: {1}", entry.type(), entry.sobj());
        }
    }
}
/// <summary>
/// Builds the message from a null-terminated byte string.
/// </summary>
internal class TelsalinErrorException : Exception
{
    public unsafe TelsalinErrorException(byte* msg)
        : base(new string((sbyte*)msg))
    {
    }
}
