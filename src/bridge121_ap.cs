using System.Runtime.InteropServices;

/* Interfaces definitions */


#pragma warning disable 1591	// Ignore lack of XML doc comment warnings

unsafe public struct sTelsalinInterfaces
{
    /// <summary>
    /// Structs default to sequential layout, so these pointers sit in declared order; reordering
    /// them changes what code reading this struct through a pointer sees.
    /// </summary>
    public ITelsalin*                     telsalin;
    public ITelsalinObjects*              objects;
    public ITelsalinMemoryManager*        memory;
    public ITelsalinTranslate*            trans;
    public ITelsalinSync*                 sync;
    public _RTL_CRITICAL_SECTION*       semap;
}

unsafe 				internal delegate int del__ToString(sTelsalinInterfaces* p0, void* p1, void* p2, LOCALP* p3);
unsafe 				internal delegate Pocket* del_delObjectToPock(sTelsalinInterfaces* p0, void* p1, int p2);
unsafe 				internal delegate void* del_delPockToType(sTelsalinInterfaces* p0, Pocket* p1, void* p2);

/// <summary>
/// The interpreter's native interfaces: each is a table of function pointers that the interpreter
/// fills. They hold only the functions that the bridge calls, each called through a
/// delegate* unmanaged[Cdecl] of the signature given beside it (Mono 6.8 cannot load a struct with
/// function-pointer fields, so the slots are void*).
/// </summary>
unsafe public struct ITelsalin
{
    /// <summary>&lt;char* text, void&gt;: shows a line of UTF-16 text in the session.</summary>
    public void* Show;
    /// <summary>&lt;int error, void* exception, void&gt;: keeps a saved exception as the interpreter's error.</summary>
    public void* SetException;
    /// <summary>
    /// &lt;char* fn, int inst, int cls, Pocket* args, LOCALP* result, int&gt;: calls the interpreter
    /// function fn (of the instance and class given) with args; its result in *result, and 0 or
    /// the interpreter's error number back.
    /// </summary>
    public void* Call;
}

unsafe public struct ITelsalinObjects
{
    /// <summary>&lt;char* assembly, char* type, void&gt;: tells the interpreter a type an assembly holds.</summary>
    public void* AddType;
}

unsafe public struct ITelsalinMemoryManager
{
    /// <summary>&lt;uint bytes, void*&gt;: zero-filled interpreter memory below 2 GiB.</summary>
    public void* Alloc;
    /// <summary>&lt;void*, void&gt;</summary>
    public void* Free;
}

unsafe public struct ITelsalinTranslate
{
}

unsafe public struct ITelsalinSync
{
    /// <summary>
    /// &lt;char* fn, int inst, int cls, Pocket* args, LOCALP* result, int&gt;: a member of an
    /// exported class calls the interpreter function fn of class cls; its result in *result, and 0
    /// or the interpreter's error number back.
    /// </summary>
    public void* Call;
    /// <summary>
    /// &lt;char* field, int inst, int cls, Pocket* value, LOCALP* result, int&gt;: reads (value
    /// null, the value in *result) or writes a field of an exported class that the interpreter keeps.
    /// </summary>
    public void* AccessField;
    /// <summary>&lt;byte* domain, byte* assembly, void&gt;: the domain of an exported assembly unloads.</summary>
    public void* UnloadDomain;
}

/// <summary>
/// The interpreter's array. Word 1 is the type word (bits 0-3 kind, 4-7 rank, 8-11 element type),
/// then one int per axis, then the elements. Every name below is a view the files use.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
unsafe public struct Pocket
{
    /// <summary>The kind of a pocket that holds a .NET object's saved handle in word 2.</summary>
    public const int NSR = 13;

    [FieldOffset(4)] public int t;
    [FieldOffset(4)] public int type;
    [FieldOffset(4)] public int ARSVDAR;
    [FieldOffset(4)] public PocketType Type;
    [FieldOffset(4)] public PocketType pt;
    [FieldOffset(4)] public short ps;
    [FieldOffset(8)] public fixed int data[1];
    [FieldOffset(8)] public fixed int Dims[1];
    [FieldOffset(8)] public fixed int pd[1];
    [FieldOffset(8)] public int Value;
    [FieldOffset(8)] public PocketChars pf;
    [FieldOffset(8)] public PocketPtr arg;
    [FieldOffset(8)] public PocketPtr con;
    [FieldOffset(12)] public PocketPtr tail;
}

/// <summary>
/// The type word of a pocket, read as an int or by its fields.
/// </summary>
public struct PocketType
{
    public int word;

    public int PER { get { return word & 15; } }
    public int NDIM { get { return (word >> 4) & 15; } }
    public int ATYP { get { return (word >> 8) & 15; } }
    public int type { get { return PER; } }
    public int rank { get { return NDIM; } }

    public static implicit operator int(PocketType t) { return t.word; }
}

/// <summary>
/// The first character of a symbol pocket's name.
/// </summary>
public struct PocketChars
{
    public ushort simple_char;
}

/// <summary>
/// A 32-bit pocket pointer inside interpreter data, read as a pointer or as an int.
/// </summary>
unsafe public struct PocketPtr
{
    public int value;

    public static implicit operator Pocket*(PocketPtr p) { return (Pocket*)p.value; }
    public static implicit operator int(PocketPtr p) { return p.value; }
}

/// <summary>
/// A slot that holds one pocket pointer; the interpreter hands it zero-filled.
/// </summary>
unsafe public struct LOCALP
{
    public Pocket* val;

    public static implicit operator Pocket*(LOCALP lp) { return lp.val; }
    public static implicit operator LOCALP(Pocket* p) { LOCALP lp; lp.val = p; return lp; }
}

/// <summary>
/// A request from the interpreter for a method or property call. Paired names share one slot.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
unsafe public struct tagNET_FROM_APL
{
    [FieldOffset(0)] public void* Args;
    [FieldOffset(0)] public void* args;
    [FieldOffset(8)] public void* Method;
    [FieldOffset(8)] public void* methods;
    [FieldOffset(16)] public int method_indx;
    [FieldOffset(16)] public int method_index;
    [FieldOffset(24)] public void* Thing;
    [FieldOffset(24)] public void* handle;
    [FieldOffset(32)] public void* ByRef;
    [FieldOffset(32)] public void* byref;
    [FieldOffset(40)] public void* hnd_ret;
    [FieldOffset(40)] public int RetEvent;
    [FieldOffset(48)] public void* RetValue;
    [FieldOffset(48)] public void* HValue;
    [FieldOffset(56)] public void* Result;
    [FieldOffset(56)] public void* function;
    [FieldOffset(64)] public void* baseclass;
    [FieldOffset(64)] public int is_static;
    [FieldOffset(72)] public void* obj;
    [FieldOffset(80)] public ThreadMap* tc;
    [FieldOffset(88)] public int fn_cmd;
}

/// <summary>
/// The block that an interpreter thread and a .NET thread share; the offsets 20, 52, 60 and 88
/// are also read raw. The interpreter makes the two semaphores and CreateNetThread the thread.
/// A request: the interpreter sets request (a RequestKind), target, members and args as the
/// slot of that kind takes them, releases hSecondRequest and waits on hAnswer. The thread runs
/// the slot and releases hAnswer; then handle holds the result's saved handle, or mTelsalinCode
/// 90 and mcookie the saved exception. AbortNetThread ends the thread.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
unsafe public struct ThreadMap
{
    public enum RequestKind { CallMethod = 1, GetProperty, SetProperty, GetField, SetField, Load }

    [FieldOffset(0)] public int pfn;
    [FieldOffset(4)] public int delegates;
    [FieldOffset(8)] public uint return_thread;
    [FieldOffset(12)] public int hSecondRequest;
    [FieldOffset(16)] public int hAnswer;
    [FieldOffset(20)] public void* thread;
    [FieldOffset(28)] public RequestKind request;
    [FieldOffset(32)] public void* target;
    [FieldOffset(40)] public void* members;
    [FieldOffset(48)] public LOCALP* args;
    [FieldOffset(52)] public void* handle;
    [FieldOffset(60)] public int mcookie;
    [FieldOffset(88)] public int mTelsalinCode;
}

#pragma warning restore 1591	// Set warning back to default
