/*
 * Keeps a hosted Windows Forms control sized to a container, and declares unsafe delegate types
 * whose parameters and returns are raw pointers to native structures, byte buffers and handles.
 * The container pins the inner control to its top-left corner once and then sizes it only from the
 * Resize event, so no sizing happens until the first such event. The delegate types carry no
 * behaviour of their own; each only fixes a call signature. Every parameter is a pointer or a
 * plain integer, and every return is a pointer, an integer, void or, in two cases, a one-byte
 * bool.
 */
using System;
using System.Windows;
using System.Resources;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Security.Policy;
using System.Security.Principal;
using System.Windows.Forms;

/// <summary>
/// Summary description for TelsalinControlContainer.
/// </summary>
public class TelsalinControlContainer : ContainerControl
{
    /// <summary>
    /// The wrapped control; it is never replaced after construction, so every resize writes to this
    /// same instance.
    /// </summary>
    Control Inner;

    /// <summary>
    /// Copies the container's Width and Height onto the inner control; with Left and Top left at 0
    /// it then covers the container, e.g. a 300 by 200 container gives a 300 by 200 inner control
    /// at (0,0).
    /// </summary>
    private void resize_inner(Object sender, EventArgs e)
    {
        Inner.Width = Width;
        Inner.Height = Height;
    }
    /// <summary>
    /// inner must be non-null: it is dereferenced here and again on every later Resize.
    /// </summary>
    public TelsalinControlContainer(Control inner)
    {
        Inner = inner;
        // Inner is assigned before subscribing because the handler reads it; the handler is not
        // invoked here, so the inner control keeps its own size until the container is first
        // resized.
        this.Resize += new EventHandler(resize_inner);
        Inner.Left = 0;
        Inner.Top = 0;
        // Adding it to Controls makes the container its parent, which is what makes the Left and
        // Top of 0 relative to the container's corner.
        Controls.Add(inner);
    }
}

/// <summary>
/// None of these delegate types carries an UnmanagedFunctionPointer attribute, so a function
/// pointer made from one uses the platform default convention, which is stdcall on 32-bit Windows;
/// the native side must use that same convention.
/// </summary>
unsafe delegate
int
del_AbortNetThread(void *p0);
unsafe delegate
int
del_Break(sTelsalinInterfaces* p0, Byte *p1);
unsafe delegate
int
del_BridgeStop(sTelsalinInterfaces* p0);
/// <summary>
/// Pocket** is a pointer to a pointer, so the callee receives the address of a Pocket pointer
/// rather than the pointer itself.
/// </summary>
unsafe delegate
int
del_CallBaseConstructor(sTelsalinInterfaces *sdyalog, void *handle, void *type, Pocket **args);
unsafe delegate
int
del_CallMethod(sTelsalinInterfaces* p0, void *p1, void *p2, LOCALP *p3, int p4);
unsafe delegate
void *
del_Cast(sTelsalinInterfaces* p0, int p1, void *p2, void *p3, LOCALP *p4);
unsafe delegate
int
del_CheckThreadAbort();
/// <summary>
/// Without this attribute the return would be marshaled as a four-byte Win32 BOOL; U1 reads a
/// single byte, where any nonzero value is true.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
unsafe delegate
bool
del_ClassImplementsMember(sTelsalinInterfaces* p0, void *p1, void *p2, Byte *p3, uint p4);
unsafe delegate
int
del_ClearAppDomain(sTelsalinInterfaces* p0);
unsafe delegate
int
del_Compact(sTelsalinInterfaces* p0);
unsafe delegate
void *
del_CreateTelsalinException(sTelsalinInterfaces* p0, int p1, Byte *p2, Byte *p3, Byte *p4);
unsafe delegate
void *
del_CreateException(sTelsalinInterfaces* p0, LOCALP *p1);
unsafe delegate
int
del_CreateNetThread(sTelsalinInterfaces* p0, void *p1);
unsafe delegate
int
del_Destroy(void *p0, int p1);
unsafe delegate
int
del_DisplayException(sTelsalinInterfaces* p0, void *p1, int p2);
unsafe delegate
void *
del_DupHandle(sTelsalinInterfaces* p0, void *p1);
unsafe delegate
void
del_EmitDestroy(sTelsalinInterfaces *sdyalog, void *hEmit);
unsafe delegate
int
del_EmitEvent(sTelsalinInterfaces* p0, void *p1, void *p2, LOCALP *p3);
unsafe delegate
int
del_EmitField(sTelsalinInterfaces* p0, void *p1, void *p2, LOCALP *p3, uint p4);
unsafe delegate
int
del_EmitFunction(sTelsalinInterfaces* p0, void *p1, void *p2, LOCALP *p3);
unsafe delegate
void *
del_EnumeratorCreate(sTelsalinInterfaces* p0, void *p1);
unsafe delegate
int
del_EnumeratorGetAll(sTelsalinInterfaces* p0, void *p1, LOCALP *p2);
unsafe delegate
int
del_EnumeratorGetNext(sTelsalinInterfaces* p0, void *p1, LOCALP *p2);
unsafe delegate
int
del_Equality(sTelsalinInterfaces* p0, void *p1, void *p2);
unsafe delegate
int
del_ExitApplication(sTelsalinInterfaces* p0, int p1);
unsafe delegate
int
del_FinalizeNamespace(sTelsalinInterfaces* p0, void *p1);
unsafe delegate
void *
del_FinalizeWorkspace(sTelsalinInterfaces* p0, void *p1, Byte *p2, Byte *p3, Byte *p4);
unsafe delegate
int
del_FindMethodMatch(sTelsalinInterfaces* p0, tagNET_FROM_APL *p1);
unsafe delegate
void *
del_FindNetDefaultProp(sTelsalinInterfaces* p0, void *p1, void *p2, uint *p3);
unsafe delegate
uint
del_FindOverrideTargets(sTelsalinInterfaces* p0, void *p1, void *p2, LOCALP *p3);
unsafe delegate
int
del_FindPropMatch(sTelsalinInterfaces* p0, tagNET_FROM_APL *p1);
unsafe delegate
void *
del_GetBaseImplementation(sTelsalinInterfaces* p0, void *p1, void *p2);
unsafe delegate
int
del_GetClassTree(sTelsalinInterfaces* p0, void *p1, void *p2, LOCALP *p3);
unsafe delegate
void *
del_GetConstructors(sTelsalinInterfaces* p0, void *p1, int *p2);
unsafe delegate
void *
del_GetControlHandle(sTelsalinInterfaces* p0, void *p1);
unsafe delegate
int
del_GetDataTableContents(sTelsalinInterfaces* p0, void *p1, LOCALP *p2, LOCALP *p3);
unsafe delegate
int
del_GetDefaultProperty(sTelsalinInterfaces* p0, void *p1, void *p2, LOCALP *p3);
unsafe delegate
int
del_GetDesc(sTelsalinInterfaces* p0, void *p1, void *p2, Byte *p3, int p4, int p5);
unsafe delegate
int
del_GetEventArgs(sTelsalinInterfaces* p0, void *p1, Byte *p2, LOCALP *p3, void **p4, void **p5);
unsafe delegate
int
del_GetField(sTelsalinInterfaces* p0, void *p1, void *p2, LOCALP *p3);
unsafe delegate
uint
del_GetMemberFlags(sTelsalinInterfaces* p0, void *p1, Byte *p2, uint p3);
unsafe delegate
Pocket *
del_GetMembers(sTelsalinInterfaces *sdyalog, void *handle, void *type, int classes, int NonPublic);
unsafe delegate
void *
del_GetMyType(sTelsalinInterfaces* p0, void *p1, void *p2, Byte *p3);
unsafe delegate
Pocket *
del_GetNthStackSection(sTelsalinInterfaces* p0, int p1);
unsafe delegate
int
del_GetProperty(sTelsalinInterfaces* p0, void *p1, void *p2, LOCALP *p3);
unsafe delegate
void *
del_GetTypeBuilder(sTelsalinInterfaces* p0, void *p1);
unsafe delegate
uint
del_GetTypeFlags(sTelsalinInterfaces* p0, void *p1);
unsafe delegate
void *
del_GetTypeOf(sTelsalinInterfaces* p0, void *p1, Byte *p2);
unsafe delegate
int
del_InSysError(sTelsalinInterfaces* p0, int p1, int p2);
unsafe delegate
int
del_InUse(void *p0);
unsafe delegate
int
del_InstallMetaDataForType(sTelsalinInterfaces* p0, Byte *p1);
unsafe delegate
int
del_IsInterfaceMethod(sTelsalinInterfaces* p0, void *p1, Byte *p2);
unsafe delegate
int
del_IsMember(sTelsalinInterfaces* p0, void *p1, void *p2, Byte *p3, int *p4, void **p5, int p6);
/// <summary>
/// Same one-byte bool return as del_ClassImplementsMember; without the attribute, four bytes would
/// be read where a one-byte native bool sets only one.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
unsafe delegate
bool
del_IsNamespace(sTelsalinInterfaces* p0, void *p1, Byte *p2);
unsafe delegate
int
del_IsType(sTelsalinInterfaces* p0, void *p1, Byte *p2, void **p3);
unsafe delegate
int
del_IsTypeOrNamespace(sTelsalinInterfaces* p0, Byte *p1);
unsafe delegate
int
del_ListAllMetaData(sTelsalinInterfaces* p0);
unsafe delegate
void *
del_Load(sTelsalinInterfaces* p0, void *p1, Byte *p2, void *p3, LOCALP *p4);
unsafe delegate
void *
del_LoadAssemblies(sTelsalinInterfaces* p0, void *p1, void *p2, Byte *p3);
unsafe delegate
int
del_LoadAssembly(sTelsalinInterfaces* p0, Byte *p1, int p2);
unsafe delegate
int
del_NameIsEvent(sTelsalinInterfaces* p0, void *p1, void *p2, Byte *p3);
/// <summary>
/// IUnknown** gives the callee an address through which an interface pointer can be read or
/// written.
/// </summary>
unsafe delegate
int
del_NetControlGetIUnknown(sTelsalinInterfaces* p0, void *p1, IUnknown **p2);
unsafe delegate
void *
del_NetControlLoad(sTelsalinInterfaces* p0, void *p1, Byte *p2, LOCALP *p3, void **p4);
/// <summary>
/// Eleven parameters, p0 to p10; argument position is the only thing matching them to the native
/// side, so inserting or reordering one shifts every later one.
/// </summary>
unsafe delegate
void *
del_NewNamespace(sTelsalinInterfaces* p0, void *p1, void *p2, LOCALP *p3, int p4, Byte *p5, Byte *p6, Byte *p7, Byte *p8, void *p9, int p10);
unsafe delegate
void *
del_NewWorkspace(sTelsalinInterfaces* p0, Byte *p1, Byte *p2, Byte *p3, int p4, int p5, int p6);
unsafe delegate
int
del_RaiseEvent(sTelsalinInterfaces* p0, void *p1, Byte *p2, LOCALP *p3);
unsafe delegate
Pocket *
del_ReadUnicodeFile(sTelsalinInterfaces* p0, Byte *p1, int p2);
unsafe delegate
int
del_RemoveAllEvents(sTelsalinInterfaces* p0, void *p1, void *p2);
unsafe delegate
int
del_RunOperator(sTelsalinInterfaces *sdyalog, LOCALP *args, void *hl, void *hr, LOCALP *res, int fn);
unsafe delegate
int
del_RunmOperator(sTelsalinInterfaces *sdyalog, LOCALP *args, void *hr, int fn);
unsafe delegate
int
del_SetDataTableContents(sTelsalinInterfaces* p0, void *p1, LOCALP *p2, LOCALP *p3);
unsafe delegate
int
del_SetDefaultProperty(sTelsalinInterfaces* p0, void *p1, void *p2, LOCALP *p3);
unsafe delegate
int
del_SetEventHandler(sTelsalinInterfaces* p0, void *p1, int p2, void *p3, int p4, int p5, Byte *p6, Byte *p7);
unsafe delegate
int
del_SetField(sTelsalinInterfaces* p0, void *p1, void *p2, LOCALP *p3);
unsafe delegate
int
del_SetProperty(sTelsalinInterfaces* p0, void *p1, void *p2, LOCALP *p3, int p4);
unsafe delegate
void
del_SetThunks(int idyalog);
/// <summary>
/// A C# char is a 16-bit UTF-16 code unit, so this pointer steps two bytes per element, unlike the
/// Byte* parameters elsewhere.
/// </summary>
unsafe delegate
int
del_SetUnicodeTable(char *p0);
/// <summary>
/// The delegate type carries no array length; only the int passed beside handles can bound how many
/// pointers it spans.
/// </summary>
unsafe delegate
int
del_SortRefArray(sTelsalinInterfaces *sdyalog, void **handles, int len, int up);
/// <summary>
/// void* marshals as a native pointer-sized value, so this argument's width follows the process
/// bitness while int parameters stay 32-bit.
/// </summary>
unsafe delegate
int
del__Sync(sTelsalinInterfaces* p0, void* p1);
