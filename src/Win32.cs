/// <summary>
/// Win32 and C runtime structures that the imports in Module1.cs name. The bridge only passes
/// pointers to them on, so their contents stay opaque.
/// </summary>
public struct HKEY__
{
}

public struct HINSTANCE__
{
}

public struct IUnknown
{
}

public struct _iobuf
{
}

public struct _SECURITY_ATTRIBUTES
{
}

public struct _RTL_CRITICAL_SECTION
{
}

public struct _EXCEPTION_POINTERS
{
}
