/*
 * Lets the wide-string code call routines that take one-byte names. _InitBridge and _RunOperator
 * copy their UTF-16 name into a one-byte heap string through the outer Module1's StringToHGlobal,
 * call the overload that takes byte*, and free that copy once the call returns. The
 * StringToHGlobal and FreeHGlobal declared here are the UTF-16 pair over Marshal. The rest bind C
 * runtime wide-string routines and FormatMessageW for direct calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Wide
{
// What the wide-string repeats call and the bridge holds for one-byte strings.
internal partial class Module1
{
	// The wide-name forms hand on to the one-byte ones.
	internal static unsafe int _InitBridge(int sdyalog, char* name, void** idomain)
	{
		// new string(name) reads up to the first NUL, so name must be NUL-terminated. The one-byte
		// copy lives only until the call below returns, so the callee must not keep the pointer.
		byte* b = global::Module1.StringToHGlobal(new string(name));
		int r = _InitBridge(sdyalog, b, idomain);
		FreeHGlobal(b);
		return r;
	}

	internal static unsafe object _RunOperator(sTelsalinInterfaces* sdyalog, LOCALP* args, void* hl, void* hr, char* name, int fn)
	{
		// The copy is freed as soon as _RunOperator returns, so the object it gives back must not
		// refer to the name's memory.
		byte* b = global::Module1.StringToHGlobal(new string(name));
		object r = _RunOperator(sdyalog, args, hl, hr, b, fn);
		FreeHGlobal(b);
		return r;
	}

	internal static unsafe new char* StringToHGlobal(string s)
	{
		// StringToHGlobalUni gives a NUL-terminated UTF-16 copy on the unmanaged heap, or a zero
		// pointer for a null string. That copy must be released with FreeHGlobal below, not with
		// the C runtime's free.
		return (char*)Marshal.StringToHGlobalUni(s);
	}

	internal static unsafe void FreeHGlobal(char* gp)
	{
		Marshal.FreeHGlobal((IntPtr)gp);
	}

	[DllImport("msvcrt"), SuppressUnmanagedCodeSecurity]
	public extern static unsafe char* wmemmove(char* p0, char* p1, uint p2);
	[DllImport("msvcrt", EntryPoint = "wcschr"), SuppressUnmanagedCodeSecurity]
	public extern static unsafe char* crt_wcschr(char* p0, char p1);
	[DllImport("msvcrt", EntryPoint = "wcsrchr"), SuppressUnmanagedCodeSecurity]
	public extern static unsafe char* crt_wcsrchr(char* p0, char p1);
	[DllImport("msvcrt", EntryPoint = "_wcserror"), SuppressUnmanagedCodeSecurity]
	public extern static unsafe new char* werror(int p0);
	/// <summary>
	/// SetLastError keeps the Win32 error code, so Marshal.GetLastWin32Error can read it when
	/// FormatMessageW returns 0.
	/// </summary>
	[DllImport("kernel32", SetLastError = true), SuppressUnmanagedCodeSecurity]
	public extern static unsafe uint FormatMessageW(uint p0, void* p1, uint p2, uint p3, char* p4, uint p5, byte** p6);
	[DllImport("msvcrt"), SuppressUnmanagedCodeSecurity]
	public extern static unsafe uint wcslen(char* p0);
	[DllImport("msvcrt"), SuppressUnmanagedCodeSecurity]
	public extern static unsafe char* wcscpy(char* p0, char* p1);
	[DllImport("msvcrt"), SuppressUnmanagedCodeSecurity]
	public extern static unsafe char* wcscat(char* p0, char* p1);
	[DllImport("msvcrt"), SuppressUnmanagedCodeSecurity]
	public extern static unsafe char* wcsncat(char* p0, char* p1, uint p2);
	/// <summary>
	/// As in C, wcsncpy writes no terminating NUL when the source has p2 or more characters, so the
	/// caller must add one.
	/// </summary>
	[DllImport("msvcrt"), SuppressUnmanagedCodeSecurity]
	public extern static unsafe char* wcsncpy(char* p0, char* p1, uint p2);
	[DllImport("msvcrt"), SuppressUnmanagedCodeSecurity]
	public extern static unsafe int wcscmp(char* p0, char* p1);
	[DllImport("msvcrt"), SuppressUnmanagedCodeSecurity]
	public extern static unsafe int wcsncmp(char* p0, char* p1, uint p2);
	[DllImport("msvcrt", EntryPoint = "_wcsnicmp"), SuppressUnmanagedCodeSecurity]
	public extern static unsafe int wcsnicmp(char* p0, char* p1, uint p2);
	[DllImport("msvcrt"), SuppressUnmanagedCodeSecurity]
	public extern static unsafe uint wcsspn(char* p0, char* p1);
	[DllImport("msvcrt"), SuppressUnmanagedCodeSecurity]
	public extern static unsafe uint wcscspn(char* p0, char* p1);
	[DllImport("msvcrt"), SuppressUnmanagedCodeSecurity]
	public extern static unsafe char* wcspbrk(char* p0, char* p1);
	[DllImport("msvcrt"), SuppressUnmanagedCodeSecurity]
	public extern static unsafe char* wcsstr(char* p0, char* p1);
	/// <summary>
	/// A null p0 continues tokenising the previous string, with the position kept inside the C
	/// runtime, so token loops over two strings must not interleave.
	/// </summary>
	[DllImport("msvcrt"), SuppressUnmanagedCodeSecurity]
	public extern static unsafe char* wcstok(char* p0, char* p1);
	/// <summary>
	/// C long is 32 bits on Windows, so int and uint match wcstol, wcstoul and _ltow.
	/// </summary>
	[DllImport("msvcrt"), SuppressUnmanagedCodeSecurity]
	public extern static unsafe int wcstol(char* p0, char** p1, int p2);
	[DllImport("msvcrt"), SuppressUnmanagedCodeSecurity]
	public extern static unsafe uint wcstoul(char* p0, char** p1, int p2);
	[DllImport("msvcrt"), SuppressUnmanagedCodeSecurity]
	public extern static unsafe double wcstod(char* p0, char** p1);
	[DllImport("msvcrt"), SuppressUnmanagedCodeSecurity]
	public extern static unsafe char* _itow(int p0, char* p1, int p2);
	[DllImport("msvcrt"), SuppressUnmanagedCodeSecurity]
	public extern static unsafe char* _ltow(int p0, char* p1, int p2);
	/// <summary>
	/// The C runtime's wint_t is 16 bits on Windows, so a .NET char passes as it is to these
	/// classification and case routines.
	/// </summary>
	[DllImport("msvcrt"), SuppressUnmanagedCodeSecurity]
	public extern static int iswalpha(char p0);
	[DllImport("msvcrt"), SuppressUnmanagedCodeSecurity]
	public extern static int iswdigit(char p0);
	[DllImport("msvcrt"), SuppressUnmanagedCodeSecurity]
	public extern static int towlower(char p0);
	[DllImport("msvcrt"), SuppressUnmanagedCodeSecurity]
	public extern static int towupper(char p0);
}
}
