/*
 * Runtime helpers for a native host. One group reads a BOM-marked text file into characters.
 * Another passes thread, request, enumerator and control objects across the native boundary as
 * handles from SaveObject, GetSavedObject and DeleteSavedObject, recording results in ThreadMap
 * records. A third wraps C-runtime wide-string routines and adds hand-written routines for
 * 32-bit-unit strings. The rest extends printf formats to 64-bit types, edits XML configuration
 * files and hands out callback thunks. A handle only means something to the saved-object calls
 * that issued it, so create and delete calls on the same map or handle must be paired.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Xml;
using System.IO;
using System.Text;
using System.Collections.Generic;


namespace Wide
{
internal partial class Module1
{
   /// <summary>
   /// Returns null when the open fails or when the first two bytes are not 0xEF 0xBB or 0xFF 0xFE.
   /// Otherwise it decodes bytes_to_read bytes after the BOM, and -1 means the rest of the file.
   /// </summary>
   internal static char [] __ReadUnicodeFile(string file, int bytes_to_read)
	{
		byte [] b1;
		Stream fs;
		int length;
		byte[] bom;
		char[] chars=null;
		fs=null;
		bom=null;
		b1=null;
		try {
			fs=File.Open(file, FileMode.Open, FileAccess.Read);
			if (fs!=null) {
				bom = new byte[2];
				length=(int)fs.Length;
				// A file shorter than two bytes leaves bom zeroed, so neither branch matches and
				// the result is null.
				if (length >= 2) fs.Read(bom, 0, 2);
				if (bom[0]==0xEF && bom[1]==0xBB) {
					// Consumes the third byte of the UTF-8 marker without checking its value.
					fs.Read(bom, 0, 1);
					// Leaves only the bytes after the three-byte marker; for example, a 10-byte
					// file gives 7.
					length = length - 3;
					if (bytes_to_read==-1) bytes_to_read=length;
					// read the rest of the bytes of file in b1 [] byte array
					b1 = new byte[bytes_to_read];
					// The count Read returns is not checked, so any bytes of b1 left unread stay
					// zero and decode as NUL characters.
					fs.Read(b1, 0, bytes_to_read);
					// convert the b1 byte into UTF char array
					UTF8Encoding utf8 = new UTF8Encoding();
					int charCount=utf8.GetCharCount(b1, 0, bytes_to_read);
					chars=new char[charCount];
					utf8.GetChars(b1, 0, bytes_to_read, chars, 0);
				} else if (bom[0]==0xff && bom[1]==0xFE) {
					// The UTF-16 little-endian marker is two bytes, so only two are subtracted.
					length = length - 2;
					if (bytes_to_read==-1) bytes_to_read=length;
					// read the rest of the bytes of file in b1 [] byte array
					b1 = new byte[bytes_to_read];
					fs.Read(b1, 0, bytes_to_read);
					// convert the b1 byte into UTF char array
					UnicodeEncoding unicode = new UnicodeEncoding();
					int charCount=unicode.GetCharCount(b1, 0, bytes_to_read);
					chars=new char[charCount];
					unicode.GetChars(b1, 0, bytes_to_read, chars, 0);
				}
				// Also runs for files with no recognised marker, which are closed with chars still
				// null.
				fs.Close();
			}
		} catch (Exception){
			// A read or decode that fails after the open still closes the file.
			if (fs!=null) fs.Close();
		}
		return chars;
	}
	internal static void dummy() {
	}


	internal static unsafe uint CurrentThreadId()
	{
		return GetCurrentThreadId();
	}

	/// <summary>
	/// A null result stores a null handle, so the native side can tell "no value" apart from a
	/// saved object.
	/// </summary>
	internal static unsafe void SetRequestResult(ThreadMap *map, System.Object result)
	{
		void *handle;
		if (result!=null)
		{
			handle=SaveObject(result);
		} else {
			handle=null;
		}
		map->handle=handle;
	}
	/// <summary>
	/// The exception's saved handle is narrowed to int and stored in mcookie, and code 90 flags it.
	/// A null exception resets both fields to 0.
	/// </summary>
	internal static unsafe void SetRequestException(ThreadMap * map, System.Exception e)
	{
		if (e != null)
		{
			map->mcookie=(int)SaveObject(e);
			map->mTelsalinCode=90;
		} else {
			map->mcookie=0;
			map->mTelsalinCode=0;
		}
	}

	/// <summary>
	/// The ThreadSync is saved in map-&gt;thread, which _AbortNetThread later removes; the return
	/// value is always 1.
	/// </summary>
	internal static unsafe int _CreateNetThread(sTelsalinInterfaces *sdyalog, void *vp)
	{
		ThreadMap* map=(ThreadMap*)vp;
		ThreadSync sync=null;
		sync=new ThreadSync(sdyalog, map);
		map->thread=SaveObject(sync);
		return 1;
	}
	/// <summary>
	/// Takes the ThreadSync out of the saved-object store and clears map-&gt;thread before Abort,
	/// so the map no longer refers to it. The result is what Abort returns.
	/// </summary>
	internal static unsafe int _AbortNetThread(void *vp)
	{
		ThreadMap* map=(ThreadMap*)vp;
		ThreadSync sync=null;
		sync=(ThreadSync)DeleteSavedObject(map->thread);
		map->thread=null;
		return(sync.Abort());
	}
	/// <summary>
	/// Advances one step. It returns 1 and writes Current to lp-&gt;val if there is an element, or
	/// returns 0 at the end and leaves lp unchanged.
	/// </summary>
	internal static unsafe int _EnumeratorGetNext(sTelsalinInterfaces *sdyalog, void *handle, LOCALP *lp)
	{
		IEnumerator thisenum = null;
		int ret;
		Object ov=null;
		thisenum = (IEnumerator)GetSavedObject(handle);
		ret=thisenum.MoveNext()?1:0;
		if (ret!=0) {
			ov=thisenum.Current;
			lp->val=ObjectToPock(sdyalog, ov);
		}
		return ret;
	}
	/// <summary>
	/// Collects the remaining elements into an array. If MoveNext or Current throws, the exception
	/// is displayed and the elements gathered so far are still returned. The return value is the
	/// element count.
	/// </summary>
	internal static unsafe int _EnumeratorGetAll(sTelsalinInterfaces *sdyalog, void *handle, LOCALP *lp)
	{
		System.Array arr;
		ArrayList AL=null;
		IEnumerator thisenum = null;
		Exception e;
		e = null;
		Object ov=null;
		arr=null;
		thisenum = (IEnumerator)GetSavedObject(handle);
		AL=new ArrayList(16);
		try {
			while (thisenum.MoveNext()) {
				ov=thisenum.Current;
				AL.Add(ov);
			};
		} catch (Exception e0) {
			e=e0;
			_DisplayException(sdyalog, e, 0);
		}
		arr=AL.ToArray();
		lp->val=ObjectToPock(sdyalog, arr);
		return arr.Length;
	}
	/// <summary>
	/// len counts two-byte chars, so shifting left by one turns it into bytes; 5 chars become 10
	/// bytes.
	/// </summary>
	internal static unsafe char *gmemcpy(char *s1, char *s2, uint len)
	{
		return (char *)memcpy(s1, s2, len<<1);
	}
	/// <summary>
	/// Returns the first child whose Name matches under a case-sensitive comparison. If none
	/// matches, it creates a new element, appends it to top and returns it.
	/// </summary>
	internal static XmlNode FindOrAddChild(XmlDocument Doc, XmlNode top, string name)
	{
		int XmlNodeListI;
		XmlNodeList xnl=null;
		XmlNode ret=null;
		xnl=top.ChildNodes;
		for (XmlNodeListI=0; XmlNodeListI<xnl.Count; XmlNodeListI++)
		{
			if (0==String.Compare(xnl.Item(XmlNodeListI).Name, name)) return(xnl.Item(XmlNodeListI));
		};
		ret=Doc.CreateElement(name);
		top.AppendChild(ret);
		return(ret);
	}
	internal static XmlAttribute FindAttribute(XmlNode node, string name)
	{
		return(node.Attributes[name]);
	}
	/// <summary>
	/// Copies at most len-1 characters and then a terminator, and returns the count copied. For
	/// example, "hello" with len 4 writes "hel\0" and returns 3.
	/// </summary>
	internal static unsafe int CopyToBuffer(string s, char *cp, int len)
	{
		char *tp;
		int ret;
		tp=StringToHGlobal(s);
		ret=(len-1<s.Length) ? len-1 : s.Length;
		len=ret;
		gmemcpy(cp, tp, (uint)len);
		cp[len]=(char)0;
		FreeHGlobal(tp);
		return (len);
	}
	internal static unsafe int GetNetConfigFile(char *cp, int len)
	{
		return CopyToBuffer(RuntimeEnvironment.SystemConfigurationFile, cp, len);
	}
	/// <summary>
	/// Returns 1 after every config file is processed, or 0 on the first exception. Files handled
	/// before the failure keep their changes.
	/// </summary>
	internal static int _AddAPLSupport(int is64bit)
	{
		int ix;
		FileInfo[] configFiles=null;
		try {
			configFiles=GetInstalledConfigFiles(is64bit);
			for (ix=0; ix<configFiles.Length; ++ix) AddSupportToConfigFile(configFiles[ix].FullName, 1);
			return (1);
		} catch(Exception) {
			return(0);
		};
	}
	internal static unsafe int AddAPLSupport(void *hInstall)
	{
		return(_AddAPLSupport(0));
	}
	internal static unsafe int AddAPLSupport64(void *hInstall)
	{
		return(_AddAPLSupport(1));
	}
	internal static unsafe char *wcschr(char *_Str, [MarshalAs(UnmanagedType.U2)] char _Ch)
	{
		return(crt_wcschr(_Str, _Ch));
	}
	internal static unsafe char *wcsrchr(char *_Str, [MarshalAs(UnmanagedType.U2)] char _Ch)
	{
		return(crt_wcsrchr(_Str, _Ch));
	}
	internal static unsafe uint FormatMessage(uint dwFlags, void* lpSource, uint dwMessageId, uint dwLanguageId, char* lpBuffer, uint nSize, byte** Arguments)
	{
		return(FormatMessageW(dwFlags, lpSource, dwMessageId, dwLanguageId, lpBuffer, nSize, Arguments));
	}
	/// <summary>
	/// Checks at most _N characters and returns a pointer to the first match. If there is no match,
	/// or _N is 0, it returns null.
	/// </summary>
	internal static unsafe char *wmemchr(char *_S, [MarshalAs(UnmanagedType.U2)] char _C, uint _N)
	{
		while (0 < _N--)
		{
			if (*(_S) == _C) return _S;
			_S += 1;
		}
		return (null);
	}
	internal static unsafe char *wmemset(char *_S, [MarshalAs(UnmanagedType.U2)] char _C, uint _N)
	{
		char*  _Su = _S;
		for (; 0 < _N; --_N, ++_Su)
			*_Su = _C;
		return (_S);
	}
	/// <summary>
	/// Fills from the last element backwards, writing c into each of count 32-bit slots.
	/// </summary>
	internal static unsafe void *amemset(uint* dest, uint c, uint count)
	{
		uint * _S = dest+(count);
		while (0 != count--) {
			_S--;
			*((int*)(_S)) = (int)(c);
		}
		return (void *)(dest);
	}
	internal static unsafe void *gmemset(void *dest, int c, uint count)
	{
		return(wmemset((char*)dest, (char)c, count));
	}
	/// <summary>
	/// Counts 32-bit units up to, but not including, the zero terminator.
	/// </summary>
	internal static unsafe uint astrlen(uint *cp)
	{
		uint ii=0;
		while(0 != *cp++) ii=ii+1;
		return ii;
	}
	internal static unsafe uint g32strlen(uint *cp)
	{
		uint ii=0;
		while(0 != *cp++) ii=ii+1;
		return ii;
	}
	internal static unsafe void *u32memset(uint* dest, uint c, uint count)
	{
		uint * _S = dest+(count);
		while (0 != count--) {
			_S--;
			*((int*)(_S)) = (int)(c);
		}
		return (void *)(dest);
	}
	internal static unsafe uint gstrlen(char *cp)
	{
		return(wcslen(cp));
	}
	internal static int gisalpha(int c)
	{
		return(iswalpha((char)c));
	}
	internal static int gisdigit(int c)
	{
		return(iswdigit((char)c));
	}
	internal static int gtolower(int c)
	{
		return(towlower((char)c));
	}
	internal static int gtoupper(int c)
	{
		return(towupper((char)c));
	}
	internal static unsafe void gstrtolower(char *cp)
	{
		while(0 != *cp) {*cp=(char)gtolower((int)(*cp)); ++cp;}
	}
	internal static unsafe void gstrtoupper(char *cp)
	{
		while(0 != *cp) {*cp=(char)gtoupper((int)(*cp)); ++cp;}
	}
	//============================================================================
	// GSTRICMP           Case insensitive Not locale specific
	//============================================================================
	internal static unsafe int gstricmp(char *s0, char *s1)
	{
		// Both sides are lowercased and advance together while equal and non-zero. If one string
		// ends first, its 0 compares lower: "ab" against "abc" gives -1, and "Ab" against "aB"
		// gives 0.
		int      f, l;
		for (f = gtolower(*s0), l = gtolower(*s1);
			   (0 != f) && (f == l);
			    f = gtolower(*++s0), l = gtolower(*++s1));
		return ((0 == f && 0 == l) ? 0 : ((f < l) ? -1 : 1));
	}
	//----------------------------------------------------------------------------
	internal static unsafe int gstrnicmp(char *s0, char *s1, uint count)
	{
		return(wcsnicmp(s0, s1, count));
	}
	internal static unsafe int gstrncmp(char *s1, char *s2, uint count)
	{
		return(wcsncmp(s1, s2, count));
	}
	internal static unsafe int gstrcmp(char *s1, char *s2)
	{
		return(wcscmp(s1, s2));
	}
	internal static unsafe char *gstrchr(char *s1, [MarshalAs(UnmanagedType.U2)] char ch)
	{
		return(wcschr(s1, ch));
	}
	internal static unsafe void *gmemchr(void *buf, int ch, uint count)
	{
		return(wmemchr((char*)buf, (char)ch, count));
	}
	internal static unsafe void *amemchr(uint *buf, uint ch, uint count)
	{
		while (0 < count--)
		{
			if (*(buf) == ch)
				return (buf);
			buf+=1;
		}
		return(null);
	}
	internal static unsafe char *gstrrchr(char *s1, [MarshalAs(UnmanagedType.U2)] char ch)
	{
		return(wcsrchr(s1, ch));
	}
	internal static unsafe uint gstrspn(char *s1, char *s2)
	{
		return(wcsspn(s1, s2));
	}
	internal static unsafe uint gstrcspn(char *s1, char *s2)
	{
		return(wcscspn(s1, s2));
	}
	internal static unsafe char *gstrpbrk(char *s1, char *s2)
	{
		return(wcspbrk(s1, s2));
	}
	internal static unsafe char *gstrstr(char *s1, char *s2)
	{
		return(wcsstr(s1, s2));
	}
	/// <summary>
	/// The token is stored through ptr as well as returned. wcstok keeps its own position between
	/// calls.
	/// </summary>
	internal static unsafe char *gstrtok(char *s1, char *s2, char * *ptr)
	{
		*ptr=wcstok(s1, s2);
		return(*ptr);
	}
	internal static unsafe char *gstrncat(char *s1, char *s2, uint count)
	{
		return(wcsncat(s1, s2, count));
	}
	/// <summary>
	/// Copies src including its terminator and returns the units written, terminator included; "ab"
	/// returns 3.
	/// </summary>
	internal static unsafe uint astrcpy(uint *dst, uint *src)
	{
		uint *tp;
		for(tp=dst; 0 != *src; *tp++ = *src++);
		*tp=0;
		tp=tp+1;
		return (uint)(tp-dst);
	}
	/// <summary>
	/// Copies up to len units and pads the rest of len with zeros. No terminator is added when src
	/// has len or more units, and the return value equals the original len.
	/// </summary>
	internal static unsafe uint astrncpy(uint *dst, uint *src, uint len)
	{
		uint *tp;
		for(tp=dst; 0 != *src && 0 != len; *tp++ = *src++, --len);
		while (0 < len--) *tp++ = 0;
		return (uint)(tp-dst);
	}
	/// <summary>
	/// Appends src at the end of dst. The result counts the terminator: "ab" plus "cd" returns 2 +
	/// 3 = 5.
	/// </summary>
	internal static unsafe uint astrcat(uint *dst, uint *src)
	{
		uint *tp;
		tp=dst+astrlen(dst);
		tp=tp+astrcpy(tp, src);
		return (uint)(tp-dst);
	}
	internal static unsafe char *gstrcat(char *s1, char *s2)
	{
		return(wcscat(s1, s2));
	}
	internal static unsafe char *gstrcpy(char *s1, char *s2)
	{
		return(wcscpy(s1, s2));
	}
	internal static unsafe char *gstrncpy(char *s1, char *s2, uint count)
	{
		return(wcsncpy(s1, s2, count));
	}
	/// <summary>
	/// Forces a terminator at position len-1, so at most len-1 characters survive and len must be
	/// at least 1.
	/// </summary>
	internal static unsafe char *gstrncpy0(char *dst, char *src, uint len)
	{
		gstrncpy(dst, src, len);
		dst[len-1]=(char)0;
		return(dst);
	}
	/// <summary>
	/// Counts every '%' (37); "%%" counts as two, which only makes the estimate larger.
	/// </summary>
	internal static unsafe uint CountFormatSpecs(char * fmt)
	{
		uint ctr=0;
		for (char*cp=fmt; *cp != 0; ctr += (uint)((*cp++ == 37) ? 1 : 0));
		return ctr;
	}
	/// <summary>
	/// 2 marks a conversion character that ends a specification, 1 marks a length modifier, and 0
	/// marks anything else, such as flags or width digits.
	/// </summary>
	internal static int FormatCharKind([MarshalAs(UnmanagedType.U2)] char gc)
	{
		switch (gc)
		{
            case '%': case 'A': case 'E': case 'F': case 'G': case 'X':
		    case 'a': case 'c': case 'd': case 'e': case 'f': case 'g':
		    case 'i': case 'n': case 'o': case 'p': case 's': case 'u': case 'x': return(2);
		    case 'L': case 'h': case 'j': case 'l': case 't': case 'z': return(1);
		    default: break;
		}
		return(0);
	}
	/// <summary>
	/// Copies from into out. After a '%', characters are copied until the first kind-1 or kind-2
	/// character. A single 'j' modifier (106) is rewritten as "I64", so "%jd" becomes "%I64d".
	/// Doubled modifiers such as "ll" and other single modifiers are left unchanged. out must be
	/// sized by ExtendedFormatSize.
	/// </summary>
	internal static unsafe void ExtendFormat(char *@out, char *from)
	{
		char *cp;
		for (--from, --@out;;) {
			*(ushort*)(++@out) = *(ushort*)(++from);
			if (*@out == 0) break;
			if (*from == 37) {
		 		for (cp = from;;) {
					*(ushort*)(++@out) = *(ushort*)(++cp);
					if (*@out == 0) break;
					switch (FormatCharKind(*cp)) {
						case 1:
							if (*cp != *(cp+1)) {
								if (*cp == 106) {
									*(ushort*)@out='I';
									*(ushort*)++@out='6';
									*(ushort*)++@out='4';
								}
							}
							break;
						case 2: break;
					    default: continue;
					}
					break;
				}
				// Resumes the outer copy after the character that ended the specification, so the
				// conversion character after a modifier is copied by the outer loop.
				from = cp;
			}
		}
	}
/*f**c*******************************************************************    */
/*                                                                             */
/* Buffer size needed for a printf format extended to 64-bit types             */
/*                                                                             */
/******************************************************************************/
	internal static unsafe uint ExtendedFormatSize(char * fmt)
	{
		// Takes the length plus the terminator, one spare char, and 3 per '%'. "%jd" gives 3+1+1+3
		// = 8, enough for the 6 chars of "%I64d" and its terminator.
		uint size, expcom;
		size = gstrlen(fmt) + 1;
		expcom = CountFormatSpecs(fmt) * 3;
		return size+1+expcom;
	}
	internal static unsafe int gatol(char *cp)
	{
		return(wcstol(cp, null, 10));
	}
	internal static unsafe int gatoi(char *cp)
	{
		return(wcstol(cp, null, 10));
	}
	internal static unsafe char *gitoa(int value, char *str, int radix)
	{
		return(_itow(value, str, radix));
	}
	internal static unsafe char *gltoa(int value, char *str, int radix)
	{
		return(_ltow(value, str, radix));
	}
	internal static unsafe double gstrtod(char *cp, char * *ep)
	{
		return(wcstod(cp, ep));
	}
	internal static unsafe uint gstrtoul(char *cp, char * *ep, int _Radix)
	{
		return(wcstoul(cp, ep, _Radix));
	}
	internal static unsafe int gstrtol(char *cp, char * *ep, int _Radix)
	{
		return(wcstol(cp, ep, _Radix));
	}
	/// <summary>
	/// The 32-bit wcstoul result is widened to ulong, so values above 32 bits cannot appear.
	/// </summary>
	internal static unsafe ulong gstrtoumax(char *cp, char * *ep, int _Radix)
	{
		return(gstrtoul(cp, ep, _Radix));
	}
	//============================================================================
	// GSTRDUP           Note: leaves the problem of releasing the memory to the
	//                         caller. The use of malloc() vs gmalloc() is
	//                         purely for convenience.
	//----------------------------------------------------------------------------
	internal static unsafe char *gstrdup(char *s)
	{
		char *t;
		// Allocates room for the length plus two characters at two bytes each; "abc" takes 10
		// bytes. When malloc returns null, nothing is copied and null is returned.
		t=(char*)malloc((gstrlen(s)+2)*2);
		if (null!=t) gstrcpy(t, s);
		return(t);
	}
	internal static unsafe char *gstrerror(int errnum)
	{
		return(werror(errnum));
	}
	/// <summary>
	/// A non-Control object gives 0, and a control's handle is narrowed to int.
	/// </summary>
	internal static int WinFormsGetControlHandle(object o)
	{
		Control ctl=null;
		ctl=o as Control;
		if (null!=ctl) return((int)ctl.Handle);
		return(0);
	}
	//==============================================================================
	internal static unsafe int GetDelegateThunks(sTelsalinInterfaces *sdyalog)
	{
		// Saves the callbacks object through SaveObject and returns only its thunks value, not the
		// saved handle.
		ToTelsalinDelegates callbacks;
		callbacks=new ToTelsalinDelegates(sdyalog);
		void *vp=SaveObject(callbacks);
		return callbacks.thunks;
	}

	/// <summary>
	/// Returns the GCHandle itself as a pointer. It keeps the callbacks object alive until the
	/// handle is freed, and GetThunksFromSavedDelegate reads it back.
	/// </summary>
	internal static unsafe void *GetDelegate(sTelsalinInterfaces *sdyalog)
	{
		ToTelsalinDelegates callbacks;
		callbacks=new ToTelsalinDelegates(sdyalog);
		GCHandle GCh = GCHandle.Alloc(callbacks);
		return((void*)(IntPtr)GCh);
	}
	/// <summary>
	/// Rebuilds the GCHandle from the pointer without freeing it, so the pointer stays usable for
	/// later calls.
	/// </summary>
	internal static unsafe int GetThunksFromSavedDelegate(void *i)
	{
		ToTelsalinDelegates callbacks;
		GCHandle GCh;
		IntPtr ip = new IntPtr(i);
		GCh = (GCHandle)ip;
		callbacks = GCh.Target as ToTelsalinDelegates;
		return callbacks.thunks;
	}
	internal static unsafe int _NetControlGetIUnknown(sTelsalinInterfaces *sdyalog, void *handle, IUnknown **ptr)
	{
		Object obj=null;
		obj=GetSavedObject(handle);
		IntPtr ip=Marshal.GetIUnknownForObject(obj);
		*ptr=(IUnknown*)(ip.ToPointer());
		// A null interface pointer gives a negative failure code; otherwise the result is 0.
		return (*ptr==null)?-2147467259:0;
	}
	/// <summary>
	/// Finds the type, chooses a constructor with FindMatch, coerces the arguments and invokes it.
	/// Both the object and a TelsalinControlContainer around it are saved, and the container handle
	/// is returned. A missing type gives null. If no constructor matches, o stays null and the
	/// container wraps null. For an object that is not a Control, "as Control" passes null.
	/// </summary>
	internal static unsafe void *_NetControlLoad(sTelsalinInterfaces *sdyalog, void *ass, char *name, LOCALP *args, void **pInner)
	{
		int 			choice=-1;
		Type			T;
		ConstructorInfo[]	constructors=null;
		void 			*objectHandle;
		void 			*containerHandle;
		Object 			o;
		Exception 		e;

		TelsalinControlContainer	container;
		Object[]		ctorArgs=null;
		o=null;
		e=null;

		containerHandle=null;
		objectHandle=null;
		T =_IsType(ass, name);

		*pInner=null;

		if (null!=T)
		{
			try {
				constructors=T.GetConstructors();
				choice=FindMatch(sdyalog, constructors, args, 1);
				if (choice>=0) {
					ctorArgs=CoerceParameters(sdyalog, constructors[choice], args);
					o=constructors[choice].Invoke(ctorArgs);
				}
				container=new TelsalinControlContainer(o as Control);
				objectHandle=SaveObject(o);
				containerHandle=SaveObject(container);
				*pInner=objectHandle;
			} catch (Exception e0) {
				e=e0;
				// Unwraps the exception through GetInnerException before handing it to
				// ReturnException.
				e=GetInnerException(e);
				ReturnException(sdyalog, e);
			}
		}
		return(containerHandle);
	}
}
}
