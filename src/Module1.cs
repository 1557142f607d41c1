/*
 * Declares static state fields whose addresses stay fixed, a large set of native entry points from
 * msvcrt, kernel32, user32 and advapi32, and a few helpers that connect managed objects to raw
 * pointers. Managed objects cross into pointer-based code as void* handles produced by SaveObject
 * and read back with GetSavedObject; _GetConstructors, GetSavedType and ReportException all work
 * through these handles. StringToHGlobal and FreeHGlobal form an allocate and release pair for
 * unmanaged ANSI strings. _IsFunction walks a linked chain of Pocket records through their arg
 * pointers, and amemcpy is a typed wrapper over the imported memcpy.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Messaging;
using System.Security;
using System.Windows.Forms;
using System.Data.SqlTypes;
using TelsalinNet;
using Microsoft.VisualC;

internal partial class Module1 {
	/// <summary>
	/// Each static field in this block carries FixedAddressValueType, which keeps the field at one
	/// address for its whole lifetime, so a pointer taken to it stays valid even when the garbage
	/// collector moves other objects.
	/// </summary>
	[FixedAddressValueType]
	internal static int ExitFlag;
	[FixedAddressValueType]
	internal static CrtImplementationDetails.Progress.State ProgressState4;
	[FixedAddressValueType]
	internal static bool StartupFlag;
	[FixedAddressValueType]
	internal static CrtImplementationDetails.Progress.State ProgressState2;
	[FixedAddressValueType]
	internal static int InitializedFlag;
	[FixedAddressValueType]
	internal static CrtImplementationDetails.Progress.State ProgressState1;
	[FixedAddressValueType]
	internal static CrtImplementationDetails.Progress.State ProgressState3;
	/// <summary>
	/// A plain unsigned count stored at a fixed address, so pointer-based code can read and update
	/// it in place.
	/// </summary>
	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;
	[FixedAddressValueType]
	internal static CrtImplementationDetails.hv wk;
	/// <summary>
	/// Typed as a pointer to unmanaged function pointers that take no arguments and return nothing,
	/// so each value addresses a slot holding such a function pointer; the field on the next pair
	/// of lines has the same type.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitbegin_app_domain;
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitend_app_domain;
	/// <summary>
	/// Every import in this block uses SetLastError = true, so Marshal.GetLastWin32Error can read
	/// the native error code after the call. SuppressUnmanagedCodeSecurity skips the security stack
	/// walk on each call, and the cdecl or stdcall convention matches the calling convention of the
	/// library being imported.
	/// </summary>
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public extern static unsafe void* memcpy(void* p0, void* p1, uint p2);
	[DllImport("kernel32", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public extern static unsafe void* GetProcessHeap();
	[DllImport("kernel32", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public extern static unsafe int HeapFree(void* p0, uint p1, void* p2);
	/// <summary>
	/// HeapAlloc takes the heap handle from GetProcessHeap, then flags, then a byte count. A block
	/// from it must be released with HeapFree on the same heap, not with the CRT allocator or
	/// FreeHGlobal.
	/// </summary>
	[DllImport("kernel32", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public extern static unsafe void* HeapAlloc(void* p0, uint p1, uint p2);
	[DllImport("kernel32", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public extern static unsafe int DeleteFileA(byte* p0);
	/// <summary>
	/// _searchenv returns nothing; it writes the full path of the file it finds into the buffer
	/// passed as the third argument, so that buffer must be large enough for a full path.
	/// </summary>
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe extern static void _searchenv(byte* p0, byte* p1, byte* p2);
	[DllImport("kernel32", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public extern static unsafe int CloseHandle(void* p0);
	[DllImport("kernel32", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public extern static unsafe HINSTANCE__* LoadLibraryA(byte* p0);
	[DllImport("kernel32", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public extern static unsafe int CopyFileA(byte* p0, byte* p1, int p2);
	[DllImport("kernel32", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public extern static uint GetLastError();
	[DllImport("kernel32", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public extern static unsafe int FreeLibrary(HINSTANCE__* p0);
	/// <summary>
	/// CreateFileA returns a handle that must be released with CloseHandle. On failure the error
	/// code is available through GetLastError or Marshal.GetLastWin32Error.
	/// </summary>
	[DllImport("kernel32", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public extern static unsafe void* CreateFileA(byte* p0, uint p1, uint p2, _SECURITY_ATTRIBUTES* p3, uint p4, uint p5, void* p6);
	[DllImport("kernel32", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public extern static uint GetCurrentThreadId();
	[DllImport("user32", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public extern static int PostThreadMessageA(uint p0, uint p1, uint p2, int p3);
	[DllImport("kernel32", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public extern static unsafe int ReleaseSemaphore(void* p0, int p1, int* p2);
	[DllImport("kernel32", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public extern static unsafe uint WaitForSingleObject(void* p0, uint p1);
	[DllImport("advapi32", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public extern static unsafe int RegCloseKey(HKEY__* p0);
	/// <summary>
	/// RegOpenKeyExA writes the opened key through its last argument and returns an error code
	/// rather than a handle; a key it opens must be closed with RegCloseKey.
	/// </summary>
	[DllImport("advapi32", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public extern static unsafe int RegOpenKeyExA(HKEY__* p0, byte* p1, uint p2, uint p3, HKEY__** p4);
	[DllImport("advapi32", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public extern static unsafe int RegQueryValueExA(HKEY__* p0, byte* p1, uint* p2, uint* p3, byte* p4, uint* p5);
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe extern static byte* strcat(byte* p0, byte* p1);
	/// <summary>
	/// EntryPoint binds the CRT function strpbrk under the local name crt_strpbrk. The imports
	/// named crt_strrchr, crt_strchr and crt_strstr further down use the same renaming for their
	/// own functions.
	/// </summary>
	[DllImport("msvcrt", EntryPoint = "strpbrk", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe extern static byte* crt_strpbrk(byte* p0, byte* p1);
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe extern static uint strtoul(byte* p0, byte** p1, int p2);
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe extern static int atol(byte* p0);
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe extern static uint strcspn(byte* p0, byte* p1);
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe extern static int vfprintf(_iobuf* p0, byte* p1, byte* p2);
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe extern static byte* ltoa(int p0, byte* p1, int p2);
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe extern static uint strspn(byte* p0, byte* p1);
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public extern static int toupper(int p0);
	[DllImport("msvcrt", EntryPoint = "strrchr", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe extern static byte* crt_strrchr(byte* p0, int p1);
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe extern static int strnicmp(byte* p0, byte* p1, uint p2);
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public extern static int isdigit(int p0);
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe extern static int strcmp(byte* p0, byte* p1);
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public extern static int isalpha(int p0);
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe extern static void* memset(void* p0, int p1, uint p2);
	/// <summary>
	/// strtok keeps its position in CRT state between calls: a call with a null first argument
	/// continues scanning the previous string, so interleaved tokenizing of two strings disturbs
	/// both.
	/// </summary>
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe extern static byte* strtok(byte* p0, byte* p1);
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe extern static byte* strncpy(byte* p0, byte* p1, uint p2);
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public extern static int tolower(int p0);
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe extern static int strtol(byte* p0, byte** p1, int p2);
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe extern static int atoi(byte* p0);
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe extern static void* memchr(void* p0, int p1, uint p2);
	/// <summary>
	/// When FormatMessageA is asked to allocate the output buffer, it writes the buffer's address
	/// through the byte** argument instead of filling a caller buffer.
	/// </summary>
	[DllImport("kernel32", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe extern static uint FormatMessageA(uint p0, void* p1, uint p2, uint p3, byte* p4, uint p5, byte** p6);
	[DllImport("msvcrt", EntryPoint = "strchr", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe extern static byte* crt_strchr(byte* p0, int p1);
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe extern static byte* strcpy(byte* p0, byte* p1);
	[DllImport("msvcrt", EntryPoint = "strstr", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe extern static byte* crt_strstr(byte* p0, byte* p1);
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe extern static byte* itoa(int p0, byte* p1, int p2);
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe extern static uint strlen(byte* p0);
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe extern static void* malloc(uint p0);
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe extern static int strncmp(byte* p0, byte* p1, uint p2);
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe extern static int vsprintf(byte* p0, byte* p1, byte* p2);
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe extern static byte* strncat(byte* p0, byte* p1, uint p2);
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe extern static double strtod(byte* p0, byte** p1);
	/// <summary>
	/// Unlike memcpy, memmove is defined for overlapping source and destination ranges. This import
	/// has no SetLastError and no MethodImpl attribute.
	/// </summary>
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
	public unsafe extern static void* memmove(void* p0, void* p1, uint p2);
	/// <summary>
	/// Binds the CRT function strerror under the local name werror; the returned text belongs to
	/// the CRT and must not be freed by the caller.
	/// </summary>
	[DllImport("msvcrt", EntryPoint = "strerror", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
	public unsafe extern static byte* werror(int p0);
	/// <summary>
	/// Declared extern with only MethodImpl and SuppressUnmanagedCodeSecurity, with no DllImport
	/// naming a library; __security_init_cookie below is declared the same way.
	/// </summary>
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe extern static void* _getFiberPtrId();
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public extern static void _amsg_exit(int p0);
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public extern static void __security_init_cookie();
	[DllImport("kernel32", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public extern static void Sleep(uint p0);
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public extern static void ThrowModuleLoadException(string p0, Exception p1);
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public extern static void ThrowModuleLoadException(string p0);
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public extern static void aaq();
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public extern static void ThrowNestedModuleLoadException(Exception p0, Exception p1);
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public extern static void RegisterModuleUninitializer(EventHandler p0);
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public extern static void _cexit();
	/// <summary>
	/// A value passed through _encode_pointer must go through _decode_pointer before it is used as
	/// an address. _encoded_null gives the encoded form of a null pointer, for comparison with
	/// other encoded values.
	/// </summary>
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe extern static void* _encode_pointer(void* p0);
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe extern static void* _decode_pointer(void* p0);
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe extern static void* _encoded_null();
	[DllImport("msvcrt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe extern static int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	/// <summary>
	/// memcpy returns its destination, so the result is s1 cast to byte*. Copying between
	/// overlapping ranges is undefined for memcpy; memmove handles that case.
	/// </summary>
	internal unsafe static byte* amemcpy(byte* s1, byte* s2, uint len) {
		return (byte*)memcpy(s1, s2, len);
	} // End of amemcpy()

	/// <summary>
	/// Removes at most one layer of wrapping: the inner exception replaces e only when it is
	/// non-null and Utils.IsTargetInvocationException accepts e. For example, a reflection wrapper
	/// around an IOException yields the IOException, while a doubly wrapped exception yields the
	/// middle layer. A null e throws NullReferenceException when InnerException is read.
	/// </summary>
	internal static Exception GetInnerException(Exception e) {
		if (e.InnerException != null && Utils.IsTargetInvocationException(e)) e = e.InnerException;
		return e;
	}

	/// <summary>
	/// Unwraps first so that a thread abort raised inside a reflection call is still recognized. In
	/// that case the tc member of the record goes to SyncAbortThread and obj and fn_cmd are left
	/// unchanged. Any other exception is stored as a handle from SaveObject in obj, with fn_cmd set
	/// to 90. from_apl must point to a valid record, because it is dereferenced on both paths.
	/// </summary>
	internal unsafe static void ReportException(Exception e, tagNET_FROM_APL* from_apl) {
	Exception ex;
	ex = GetInnerException(e);
		if (Utils.IsThreadAbortException(ex)) {
			SyncAbortThread((*from_apl).tc);
		} else {
			(*from_apl).obj = SaveObject(ex);
			(*from_apl).fn_cmd = 90;
		}
	} // End of ReportException()

	/// <summary>
	/// The returned memory is allocated by Marshal.StringToHGlobalAnsi, which converts the string
	/// to the system ANSI code page and adds a terminating zero; the caller owns it and must
	/// release it with FreeHGlobal below. A null string gives a null pointer.
	/// </summary>
	unsafe internal static byte* StringToHGlobal(string s) {
		IntPtr i = Marshal.StringToHGlobalAnsi(s);
		return (byte*)i.ToPointer();
	} // End of StringToHGlobal()

	/// <summary>
	/// Only pointers from StringToHGlobal, or others allocated through Marshal.AllocHGlobal, may be
	/// passed here; a null pointer makes Marshal.FreeHGlobal do nothing.
	/// </summary>
	unsafe internal static void FreeHGlobal(byte* gp) {
		IntPtr i = new IntPtr(gp);
		Marshal.FreeHGlobal(i);
	} // End of FreeHGlobal()

	/// <summary>
	/// Values below 512 are treated as non-addresses, so the loop stops without dereferencing them.
	/// While the current pocket's PER is 9, the walk moves to its arg. For example, a chain A(PER
	/// 9) to B(PER 9) to C(PER 3) ends at C, and C is returned.
	/// </summary>
	unsafe internal static Pocket* _IsFunction(Pocket* p) {
		while((uint)p >= 512 && p->Type.PER == 9) {
			p = p->arg;
		}
		// The result is the pocket that ends the chain if its low nibble is 3 or its low 16 bits
		// equal 20805, and null otherwise. A chain ending in any other kind of pocket, or in a
		// value below 512, gives null, never the wrapper it started from.
		return ((uint)p >= 512 && (p->Type.PER == 3 || (short)p->type == 20805)) ?  p : null;
	} // End of _IsFunction()


	/// <summary>
	/// *flags is set to 1 before the lookup and keeps that value whether or not the type resolves.
	/// The cast throws InvalidCastException if the handle holds something other than a Type. When
	/// it does hold a Type, Type.GetConstructors returns only public instance constructors, and the
	/// array is saved even when it is empty. The result is null only when the handle resolves to
	/// null.
	/// </summary>
	unsafe internal static void* _GetConstructors(void* type, int* flags) {
	Type ft = null;
	void* result;
	ConstructorInfo[] ci = null;
		ft = (Type)GetSavedObject(type);
		result = null;
		*flags = 1;
		if (ft != null) {
			ci = ft.GetConstructors();
			result = SaveObject(ci);
		}
		return result;
	} // End of _GetConstructors()
	/// <summary>
	/// A non-null type handle wins: o is consulted only when type is null, and both being null
	/// gives null. A handle that holds something other than a Type makes the cast throw
	/// InvalidCastException.
	/// </summary>
	unsafe internal static Type GetSavedType(Object o, void* type) {
	Type t = null;
		if (type != null)
			t = (Type)GetSavedObject(type);
		else if (o != null)
			t = o.GetType();
		return t;
	} // End of GetSavedType()
} // End of Module1
