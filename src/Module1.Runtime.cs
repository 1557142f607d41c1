	/*
	 * Connects an interpreter host to .NET objects and supplies a native-style runtime beneath it.
	 * Managed objects cross the boundary as handles from SaveObject, which are written into fixed
	 * byte offsets of ThreadMap blocks or LOCALP slots and read back with GetSavedObject or
	 * DeleteSavedObject. Byte and 32-bit string helpers either loop over memory directly or wrap C
	 * runtime calls, and ConvertFormat rewrites printf-style format strings. The module lifecycle
	 * code shares LoadedDomainCount, InitializedFlag, ExitFlag and the native startup state.
	 * InitializeModule increments the count, and Cleanup or DomainUnload decrement it, with the
	 * last holder running Uninitialize.
	 */
	using System;
	using System.Reflection;
	using System.Runtime.InteropServices;

	internal unsafe partial class Module1
	{
		/// <summary>
		/// All three character widths go through APLCHARToObject with unchanged arguments, so any
		/// width-specific handling has to happen there.
		/// </summary>
		internal unsafe static object APLWCHAR8ToObject(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
		{
			return APLCHARToObject(sdyalog, p, el, t);
		}

		internal unsafe static object APLWCHAR16ToObject(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
		{
			return APLCHARToObject(sdyalog, p, el, t);
		}

		internal unsafe static object APLWCHAR32ToObject(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
		{
			return APLCHARToObject(sdyalog, p, el, t);
		}

		/// <summary>
		/// Returns null when the file cannot be opened or starts with neither EF BB nor FF FE. A
		/// bytes_to_read of -1 means the rest of the file after the mark.
		/// </summary>
		internal static char[] __ReadUnicodeFile(string file, int bytes_to_read)
		{
			char[] s = null;
			System.IO.Stream stream = null;
			byte[] bom = null;
			int n;
			byte[] bytes = null;
			int size = 0;
			System.Text.UTF8Encoding utfEncoding = null;
			System.Text.UnicodeEncoding unicoding = null;
			
			try
			{
				stream = System.IO.File.Open(file, System.IO.FileMode.Open, System.IO.FileAccess.Read);
				if (stream != null)
				{
					bom = new byte[2];
					n = (int)stream.Length;
					// For files shorter than two bytes the mark stays zero-filled, so neither
					// branch matches and null is returned.
					if (n >= 2)
					{
						stream.Read(bom, 0, 2);
					}
					
					// Only the first two bytes of the UTF-8 mark are tested, and the third is
					// consumed without being checked.
					if (bom[0] == 0xef && bom[1] == 0xbb)
					{
						/* utf-8 */
						stream.Read(bom, 0, 1);
						// Three mark bytes are subtracted, so a 10-byte file leaves 7 bytes to
						// decode when bytes_to_read is -1.
						n -= 3;
						if (bytes_to_read == -1)
							bytes_to_read = n;
						bytes = new byte[bytes_to_read];
						stream.Read(bytes, 0, bytes_to_read);
						utfEncoding = new System.Text.UTF8Encoding();
						size = utfEncoding.GetCharCount(bytes, 0, bytes_to_read);
						s = new char[size];
						utfEncoding.GetChars(bytes, 0, bytes_to_read, s, 0);
					}
					
					else if (bom[0] == 0xff && bom[1] == 0xfe)
					{
						// UnicodeEncoding with no arguments decodes little-endian UTF-16, which
						// matches the FF FE mark. A 10-byte file gives 8 bytes, or 4 chars.
						n -= 2;
						if (bytes_to_read == -1)
							bytes_to_read = n;
						bytes = new byte[bytes_to_read];
						stream.Read(bytes, 0, bytes_to_read);
						unicoding = new System.Text.UnicodeEncoding();
						size = unicoding.GetCharCount(bytes, 0, bytes_to_read);
						s = new char[size];
						unicoding.GetChars(bytes, 0, bytes_to_read, s, 0);
					}
					
					stream.Close();
				}
			}
			catch (System.Exception)
			{
				// A read or decode that fails after the open still closes the file.
				if (stream != null)
					stream.Close();
			}
			return s;
		}

		internal static void dummy()
		{
			/* empty */
		}

		internal static uint CurrentThreadId()
		{
			return GetCurrentThreadId();
		}

		/// <summary>
		/// Stores the saved handle of result at byte offset 52 of map, or 0 for null, so the reader
		/// of the map can tell that there is no result.
		/// </summary>
		internal unsafe static void SetRequestResult(ThreadMap* map, object result)
		{
			void* handle;
			
			if (result != null)
			{
				handle = SaveObject(result);
				
			}
			else
			{
				handle = null;
			}
			
			*((int*)((byte*)map + 52)) = (int)handle;
		}

		/// <summary>
		/// Offset 60 receives the saved exception handle and offset 88 the value 90. A null
		/// exception zeroes both.
		/// </summary>
		internal unsafe static void SetRequestException(ThreadMap* map, System.Exception e)
		{
			if (e != null)
			{
				*((int*)((byte*)map + 60)) = (int)SaveObject(e);
				*((int*)((byte*)map + 88)) = 90;
			}
			else
			{
				*((int*)((byte*)map + 60)) = 0;
				*((int*)((byte*)map + 88)) = 0;
				
			}
		}

		/// <summary>
		/// The ThreadSync built for map is kept alive through SaveObject, and its handle is written
		/// at offset 20, where _AbortNetThread later reads it. The method always returns 1.
		/// </summary>
		internal unsafe static int _CreateNetThread(sTelsalinInterfaces* sdyalog, void* vp)
		{
			ThreadMap* map;
			ThreadSync sync = null;
			
			map = (ThreadMap*)vp;
			
			sync = new ThreadSync(sdyalog, map);
			*((int*)((byte*)map + 20)) = (int)SaveObject(sync);
			return 1;
		}

		internal unsafe static int _AbortNetThread(void* vp)
		{
			ThreadMap* map;
			ThreadSync sync = null;
			
			map = (ThreadMap*)vp;
			
			// The saved object is removed and the slot cleared before Abort is called, so a second
			// abort on the same map reads a zero handle and returns 0.
			sync = (ThreadSync)DeleteSavedObject((void*)*((int*)((byte*)map + 20)));
			*((int*)((byte*)map + 20)) = 0;
			return sync != null ? sync.Abort() : 0;
		}

		/// <summary>
		/// Returns 1 and writes the converted current item into *lp while the saved enumerator
		/// advances. At the end it returns 0 and leaves *lp as it was.
		/// </summary>
		internal unsafe static int _EnumeratorGetNext(sTelsalinInterfaces* sdyalog, void* handle, LOCALP* lp)
		{
			int value;
			System.Collections.IEnumerator e = null;
			int hasNext;
			object next = null;
			
			e = (System.Collections.IEnumerator)GetSavedObject(handle);
			hasNext = e.MoveNext() ? 1 : 0;
			if (hasNext != 0)
			{
				next = e.Current;
				*((int*)lp) = (int)ObjectToPock(sdyalog, next);
				
			}
			
			value = hasNext;
			return value;
		}

		/// <summary>
		/// Drains the remaining items into one array. If MoveNext or Current throws, the exception
		/// is displayed, and the items gathered before it are still returned. For example, a throw
		/// after three items gives a 3-element array and a return value of 3.
		/// </summary>
		internal unsafe static int _EnumeratorGetAll(sTelsalinInterfaces* sdyalog, void* handle, LOCALP* lp)
		{
			int value;
			System.Collections.IEnumerator e = null;
			System.Collections.ArrayList list = null;
			System.Exception ex;
			object o = null;
			System.Array objects = null;
			
			ex = null;
			
			e = (System.Collections.IEnumerator)GetSavedObject(handle);
			list = new System.Collections.ArrayList(16);
			try
			{
				while (e.MoveNext())
				{
					o = e.Current;
					list.Add(o);
				}
			}
			catch (System.Exception e0)
			{
				ex = e0;
				_DisplayException(sdyalog, ex,0);
			}
			
			objects = list.ToArray();
			
			*((int*)lp) = (int)ObjectToPock(sdyalog, objects);
			
			value = objects.Length;
			return value;
		}

		internal unsafe static byte* gmemcpy(byte* s1, byte* s2, uint len)
		{
			byte* value;
			unsafe
			{
				value = (byte*)memcpy(s1, s2, len);
			}
			
			return value;
		}

		/// <summary>
		/// Finds the first child whose Name compares equal by string.Compare, which is
		/// case-sensitive. When none matches, a new element is created and appended as the last
		/// child, so repeated calls with the same name return the same node.
		/// </summary>
		internal static System.Xml.XmlNode FindOrCreateChild(System.Xml.XmlDocument Doc, System.Xml.XmlNode top, string name)
		{
			System.Xml.XmlNode value;
			
			int index;
			
			System.Xml.XmlNodeList list = null;
			System.Xml.XmlNode node = null;
			
			list = top.ChildNodes;
			for (index = 0;
			(index<list.Count);
			 index=index + 1)
			{
				if (0 == string.Compare(list.Item(index).Name, name))
				{
					value = list.Item(index);
					return value;
				}
				
				
			}
			
			node = Doc.CreateElement(name);
			top.AppendChild(node);
			value = node;
			return value;
			
		}

		/// <summary>
		/// The attribute collection indexer yields null when no attribute has that name.
		/// </summary>
		internal static System.Xml.XmlAttribute GetAttribute(System.Xml.XmlNode node, string name)
		{
			return node.Attributes[name];
		}

		/// <summary>
		/// Copies at most len-1 bytes from the unmanaged copy of s and then writes a terminating
		/// zero, so the buffer needs len bytes. For example, len 8 and a 10-character string copy 7
		/// bytes plus the zero and return 7.
		/// </summary>
		internal unsafe static int CopyStringToBuffer(string s, byte* cp, int len)
		{
			int value;
			int l;
			int n;
			byte* buf;
			
			l = len;
			
			buf = StringToHGlobal(s);
			if (l - 1 < s.Length)
			{
				n = l - 1;
				
			}
			else
			{
				n = s.Length;
				
			}
			
			gmemcpy(cp, buf, (uint)n);
			cp[n] = 0;
			// The unmanaged copy from StringToHGlobal is released here, after its bytes have been
			// copied into cp.
			FreeHGlobal(buf);
			value = n;
			return value;
		}

		/// <summary>
		/// Writes the runtime's machine configuration file path into cp, truncated as
		/// CopyStringToBuffer does.
		/// </summary>
		internal unsafe static int GetNetConfigFile(byte* cp, int len)
		{
			return CopyStringToBuffer(RuntimeEnvironment.SystemConfigurationFile, cp, len);
		}

		/// <summary>
		/// Each installed config file for the requested bitness is passed to AddSupportToConfigFile
		/// in order. The first exception stops the loop and returns 0, and files updated before it
		/// keep their changes.
		/// </summary>
		internal static int _AddAPLSupport(int is64bit)
		{
			int value;
			System.IO.FileInfo[] finfo = null;
			
			int cnt;
			
			try
			{
				finfo = GetInstalledConfigFiles(is64bit);
				for (cnt = 0;
				(cnt<finfo.Length);
				 cnt=cnt + 1)
				{
					AddSupportToConfigFile(finfo[cnt].FullName,1);
				}
				
				
				value = 1;
			}
			catch (System.Exception)
			{
				value = 0;
			}
			return value;
			
		}

		/// <summary>
		/// hInstall is ignored. This entry point and AddAPLSupport64 differ only in the is64bit
		/// flag they pass.
		/// </summary>
		internal unsafe static int AddAPLSupport(void* hInstall)
		{
			return _AddAPLSupport(0);
		}

		internal unsafe static int AddAPLSupport64(void* hInstall)
		{
			return _AddAPLSupport(1);
		}

		internal unsafe static byte* strchr(byte* _Str, int _Ch)
		{
			return crt_strchr(_Str, _Ch);
		}

		internal unsafe static byte* strpbrk(byte* _Str, byte* _Control)
		{
			return crt_strpbrk(_Str, _Control);
		}

		internal unsafe static byte* strrchr(byte* _Str, int _Ch)
		{
			return crt_strrchr(_Str, _Ch);
		}

		internal unsafe static byte* strstr(byte* _Str, byte* _SubStr)
		{
			return crt_strstr(_Str, _SubStr);
		}

		internal unsafe static uint FormatMessage(uint dwFlags, void* lpSource, uint dwMessageId, uint dwLanguageId, byte* lpBuffer, uint nSize, byte** Arguments)
		{
			return FormatMessageA(dwFlags, lpSource, dwMessageId, dwLanguageId, lpBuffer, nSize, Arguments);
		}

		/// <summary>
		/// Fills count bytes from the end back to dest, so a count of 0 writes nothing. Returns
		/// dest as memset does.
		/// </summary>
		internal unsafe static void* amemset(byte* dest, byte c, uint count)
		{
			void* value;
			byte* p;
			uint t;
			
			p = (byte*)((byte*)dest+((int)count));
			
			while (true)
			{
				t = count;
				count -= 1u;
				if (t == 0u)
					break;
				
				p = (byte*)((byte*)p-1);
				*p = c;
				
				
			}
			
			value = (void*)dest;
			return value;
		}

		internal unsafe static void* gmemset(void* dest, int c, uint count)
		{
			void* value;
			unsafe
			{
				value = memset(dest, c, count);
			}
			
			return value;
		}

		/// <summary>
		/// Counts bytes before the first zero byte, so an empty string gives 0.
		/// </summary>
		internal unsafe static uint astrlen(byte* cp)
		{
			uint value;
			uint n;
			byte _c = default(byte);
			
			n = 0;
			
			while (true)
			{
				_c = *cp;
				cp = (byte*)((byte*)cp+1);
				if (_c == 0)
					break;
				
				n += 1;
				
				
			}
			
			value = n;
			return value;
		}

		/// <summary>
		/// Counts 4-byte elements before the first all-zero element, so the result is in elements
		/// and not bytes.
		/// </summary>
		internal unsafe static uint g32strlen(uint* cp)
		{
			uint value;
			uint n;
			int _c = default(int);
			
			n = 0;
			
			while (true)
			{
				_c = *((int*)cp);
				cp = (uint*)((byte*)cp+4);
				if (_c == 0)
					break;
				
				n += 1;
				
				
			}
			
			value = n;
			return value;
		}

		/// <summary>
		/// Fills count 32-bit elements, that is count*4 bytes, walking backwards from the end the
		/// way amemset does.
		/// </summary>
		internal unsafe static void* u32memset(uint* dest, uint c, uint count)
		{
			void* value;
			uint* p;
			uint t;
			
			p = (uint*)((byte*)dest+((int)(count * 4u)));
			
			while (true)
			{
				t = count;
				count -= 1u;
				if (t == 0u)
					break;
				
				p = (uint*)((byte*)p-4);
				*((int*)p) = (int)c;
				
				
			}
			
			value = (void*)dest;
			return value;
		}

		internal unsafe static uint gstrlen(byte* cp)
		{
			uint value;
			unsafe
			{
				value = strlen(cp);
			}
			
			return value;
		}

		internal static int gisalpha(int c)
		{
			int value;
			unsafe
			{
				value = isalpha(c);
			}
			
			return value;
		}

		internal static int gisdigit(int c)
		{
			int value;
			unsafe
			{
				value = isdigit(c);
			}
			
			return value;
		}

		internal static int gtolower(int c)
		{
			int value;
			unsafe
			{
				value = tolower(c);
			}
			
			return value;
		}

		internal static int gtoupper(int c)
		{
			int value;
			unsafe
			{
				value = toupper(c);
			}
			
			return value;
		}

		internal unsafe static void gstrtolower(byte* cp)
		{
			while (0 != *cp)
			{
				*cp = (byte)gtolower(*cp);
				cp = (byte*)((byte*)cp+1);
				
			}
		}

		internal unsafe static void gstrtoupper(byte* cp)
		{
			while (0 != *cp)
			{
				*cp = (byte)gtoupper(*cp);
				cp = (byte*)((byte*)cp+1);
				
			}
		}

		/// <summary>
		/// Bytes are lower-cased only when they differ, and the loop ends at the first zero in
		/// either string. A result of 0 requires both strings to end together. "abc" against "ABD"
		/// ends at c and d and gives -1, and "ab" against "abc" compares 0 with 'c' and gives -1.
		/// </summary>
		internal unsafe static int gstricmp(byte* s0, byte* s1)
		{
			int value;
			byte c0 = default(byte);
			byte c1 = default(byte);
			
			byte* p0;
			byte* p1;
			
			p0 = s0;
			
			p1 = s1;
			
			while (true)
			{
				c0 = *p0;
				p0 = (byte*)((byte*)p0+1);
				c1 = *p1;
				p1 = (byte*)((byte*)p1+1);
				if (0 == c0 || 0 == c1)
					break;
				
				if (c0 != c1)
				{
					c0 = (byte)gtolower(c0);
					c1 = (byte)gtolower(c1);
					if (c0 != c1)
						break;
				}
				
				
			}
			
			if (0 == c0 && 0 == c1)
			{
				value = 0;
				
			}
			
			else value = (c0<c1?-1:1);
			
			return value;
			
		}

		internal unsafe static int gstrnicmp(byte* s0, byte* s1, uint count)
		{
			int value;
			unsafe
			{
				value = strnicmp(s0, s1, count);
			}
			
			return value;
		}

		internal unsafe static int gstrncmp(byte* s1, byte* s2, uint count)
		{
			int value;
			unsafe
			{
				value = strncmp(s1, s2, count);
			}
			
			return value;
		}

		internal unsafe static int gstrcmp(byte* s1, byte* s2)
		{
			int value;
			unsafe
			{
				value = strcmp(s1, s2);
			}
			
			return value;
		}

		internal unsafe static byte* gstrchr(byte* s1, byte ch)
		{
			byte* value;
			unsafe
			{
				value = strchr(s1, ch);
			}
			
			return value;
		}

		internal unsafe static void* gmemchr(void* buf, int ch, uint count)
		{
			void* value;
			unsafe
			{
				value = memchr(buf, ch, count);
			}
			
			return value;
		}

		/// <summary>
		/// Scans at most count bytes. It returns a pointer to the first byte equal to ch, or null
		/// when the count runs out first, which includes a count of 0.
		/// </summary>
		internal unsafe static void* amemchr(byte* buf, byte ch, uint count)
		{
			void* value;
			byte* s = default(byte*);
			
			s = buf;
			
			while (0 != count && *s != ch)
			{
				s = (byte*)((byte*)s+1);
				count -= 1;
				
			}
			
			value = (0 != count?(void*)s:null);
			return value;
		}

		internal unsafe static byte* gstrrchr(byte* s1, byte ch)
		{
			byte* value;
			unsafe
			{
				value = strrchr(s1, ch);
			}
			
			return value;
		}

		internal unsafe static uint gstrspn(byte* s1, byte* s2)
		{
			uint value;
			unsafe
			{
				value = strspn(s1, s2);
			}
			
			return value;
		}

		internal unsafe static uint gstrcspn(byte* s1, byte* s2)
		{
			uint value;
			unsafe
			{
				value = strcspn(s1, s2);
			}
			
			return value;
		}

		internal unsafe static byte* gstrpbrk(byte* s1, byte* s2)
		{
			byte* value;
			unsafe
			{
				value = strpbrk(s1, s2);
			}
			
			return value;
		}

		internal unsafe static byte* gstrstr(byte* s1, byte* s2)
		{
			byte* value;
			unsafe
			{
				value = strstr(s1, s2);
			}
			
			return value;
		}

		/// <summary>
		/// The token pointer from strtok is also stored in *ptr, so the caller receives it both
		/// ways.
		/// </summary>
		internal unsafe static byte* gstrtok(byte* s1, byte* s2, byte** ptr)
		{
			byte* value;
			unsafe
			{
				*ptr = strtok(s1, s2);
				value = *ptr;
			}
			
			return value;
		}

		internal unsafe static byte* gstrncat(byte* s1, byte* s2, uint count)
		{
			byte* value;
			unsafe
			{
				value = strncat(s1, s2, count);
			}
			
			return value;
		}

		/// <summary>
		/// Returns the number of bytes written including the terminator. "abc" gives 4, which lets
		/// astrcat step past the copy.
		/// </summary>
		internal unsafe static uint astrcpy(byte* dst, byte* src)
		{
			uint value;
			byte* p = default(byte*);
			
			p = dst;
			
			
			while (0 != *src)
			{
				*p = *src;
				p = (byte*)((byte*)p+1);
				src = (byte*)((byte*)src+1);
				
			}
			
			*p = (byte)0;
			p = (byte*)((byte*)p+1);
			value = (uint)(int)((byte*)p-dst);
			return value;
		}

		/// <summary>
		/// Copies up to len bytes and zero-pads the rest of the len bytes, so the return value
		/// always equals len. A source of len or more bytes leaves no terminator, and "ab" with len
		/// 5 writes a, b and three zeros and returns 5.
		/// </summary>
		internal unsafe static uint astrncpy(byte* dst, byte* src, uint len)
		{
			uint value;
			byte* p = default(byte*);
			
			p = dst;
			
			
			while (0 != *src && 0 != len)
			{
				*p = *src;
				p = (byte*)((byte*)p+1);
				src = (byte*)((byte*)src+1);
				len -= 1;
				
			}
			
			while (true)
			{
				uint t;
				
				t = len;
				len -= 1u;
				if (t == 0u)
					break;
				
				*p = (byte)0;
				p = (byte*)((byte*)p+1);
				
				
			}
			
			value = (uint)(int)((byte*)p-dst);
			return value;
		}

		/// <summary>
		/// Appends src at the current terminator of dst and returns the new length plus one. dst
		/// "ab" with src "cd" returns 2 + 3 = 5.
		/// </summary>
		internal unsafe static uint astrcat(byte* dst, byte* src)
		{
			uint value;
			byte* p = default(byte*);
			
			p = (byte*)((byte*)dst+((int)astrlen(dst)));
			
			p = (byte*)((byte*)p+((int)astrcpy(p, src)));
			
			value = (uint)(int)((byte*)p-dst);
			return value;
		}

		internal unsafe static byte* gstrcat(byte* s1, byte* s2)
		{
			byte* value;
			unsafe
			{
				value = strcat(s1, s2);
			}
			
			return value;
		}

		internal unsafe static byte* gstrcpy(byte* s1, byte* s2)
		{
			byte* value;
			unsafe
			{
				value = strcpy(s1, s2);
			}
			
			return value;
		}

		internal unsafe static byte* gstrncpy(byte* s1, byte* s2, uint count)
		{
			byte* value;
			unsafe
			{
				value = strncpy(s1, s2, count);
			}
			
			return value;
		}

		/// <summary>
		/// After the strncpy, byte len-1 is forced to zero, so the result is terminated within len
		/// bytes even when src is longer.
		/// </summary>
		internal unsafe static byte* gstrncpy0(byte* dst, byte* src, uint len)
		{
			byte* value;
			gstrncpy(dst, src, len);
			*((byte*)dst+((int)len - 1u)) = (byte)0;
			value = dst;
			return value;
		}

		/// <summary>
		/// Starting one byte before fmt with a pre-increment lets the loop examine the first byte
		/// too. Every '%' byte is counted, so "%%d" counts 2.
		/// </summary>
		internal unsafe static uint CountFormatSpecs(byte* fmt)
		{
			uint value;
			byte* p = default(byte*);
			
			uint n = 0u;
			
			p = fmt;
			p = (byte*)((byte*)p-1);
			while (0 != *(p+=1))
			{
				int isPercent;
				
				if (37 == *p)
				{
					isPercent = 1;
					
				}
				
				else isPercent = 0;
				
				n += (uint)isPercent;
				
				
			}
			
			
			value = n;
			return value;
			
		}

		/// <summary>
		/// Returns 2 for conversion characters and '%', 1 for length modifiers, and 0 for flags,
		/// digits, '.' and anything else. ConvertFormat uses the 0 class to keep copying inside a
		/// specification.
		/// </summary>
		internal static int FormatCharClass(byte c)
		{
			int value;
			switch ((char)c)
			{
				case '%':
				case 'A':
				case 'E':
				case 'F':
				case 'G':
				case 'X':
				case 'a':
				case 'c':
				case 'd':
				case 'e':
				case 'f':
				case 'g':
				case 'i':
				case 'n':
				case 'o':
				case 'p':
				case 's':
				case 'u':
				case 'x':
					value = 2;
					break;
				
				case 'L':
				case 'h':
				case 'j':
				case 'l':
				case 't':
				case 'z':
					value = 1;
					break;
				
				default:
					value = 0;
					break;
			}
			
			return value;
		}

		internal unsafe static void ConvertFormat(byte* @out, byte* from)
		{
			byte* node = default(byte*);
			byte* p = default(byte*);
			
			p = from;
			p = (byte*)((byte*)p-1);
			@out = (byte*)((byte*)@out-1);
			
			while (true)
			{
				p = (byte*)((byte*)p+1);
				@out = (byte*)((byte*)@out+1);
				*@out = *p;
				if (0 == *@out)
					break;
				
				if (37 != *p)
					continue;
				
				node = p;
				while (true)
				{
					int kind;
					
					node = (byte*)((byte*)node+1);
					@out = (byte*)((byte*)@out+1);
					*@out = *node;
					if (0 == *@out)
						break;
					
					kind = FormatCharClass(*node);
					if (2 == kind)
						break;
					
					if (1 != kind)
						continue;
					
					// A doubled modifier such as "ll" or "hh" ends the scan at its first letter,
					// and the outer loop then copies the rest of the specification as plain bytes.
					if (*node == *((byte*)node+1))
						break;
					
					// The 'j' already written is overwritten by 'I', followed by '6' and '4',
					// growing the specification by two bytes.
					if (106 == *node)
					{
						*((byte*)@out) = (byte)(int)'I';
						@out = (byte*)((byte*)@out+1);
						*((byte*)@out) = (byte)(int)'6';
						@out = (byte*)((byte*)@out+1);
						*((byte*)@out) = (byte)(int)'4';
						break;
					}
					
					// Modifiers h, t, z and L end the scan and stay as written. Only 'l' goes on
					// to the lookahead below.
					if (108 != *node)
						break;
					
					byte* i = node;
					bool found = false;
					while (true)
					{
						i = (byte*)((byte*)i+1);
						if (0 == *i)
							break;
						
						if (2 != FormatCharClass(*i))
							continue;
						
						// For %lc and %ls the output steps back onto the 'l', so the next byte
						// copied by the outer loop replaces it. %ld keeps its 'l'.
						if (99 == *i || 115 == *i)
							@out = (byte*)((byte*)@out-1);
						
						found = true;
						break;
					}
					
					if (found)
						break;
				}
				
				// Resuming from node stops a '%' that closed a "%%" pair from being read as the
				// start of a new specification.
				p = node;
			}
			
		}

		/// <summary>
		/// Allows the string, its terminator, one extra byte and 3 bytes per '%'. For "%jd" that is
		/// 4 + 1 + 3 = 8, while the converted "%I64d" needs 6.
		/// </summary>
		internal unsafe static uint ConvertedFormatSize(byte* fmt)
		{
			uint value;
			uint n = 0u;
			uint fmt_size = 0u;
			
			fmt_size = gstrlen(fmt) + 1u;
			n = CountFormatSpecs(fmt) * 3u;
			
			value = fmt_size + 1u + n;
			return value;
		}

		internal unsafe static int gatol(byte* cp)
		{
			int value;
			unsafe
			{
				value = atol(cp);
			}
			
			return value;
		}

		internal unsafe static int gatoi(byte* cp)
		{
			int value;
			unsafe
			{
				value = atoi(cp);
			}
			
			return value;
		}

		internal unsafe static byte* gitoa(int value, byte* str, int radix)
		{
			byte* result;
			unsafe
			{
				result = itoa(value, str, radix);
			}
			
			return result;
		}

		internal unsafe static byte* gltoa(int value, byte* str, int radix)
		{
			byte* result;
			unsafe
			{
				result = ltoa(value, str, radix);
			}
			
			return result;
		}

		internal unsafe static double gstrtod(byte* cp, byte** ep)
		{
			double value;
			unsafe
			{
				value = strtod(cp, ep);
			}
			
			return value;
		}

		internal unsafe static uint gstrtoul(byte* cp, byte** ep, int @base)
		{
			uint value;
			unsafe
			{
				value = strtoul(cp, ep, @base);
			}
			
			return value;
		}

		internal unsafe static int gstrtol(byte* cp, byte** ep, int @base)
		{
			int value;
			unsafe
			{
				value = strtol(cp, ep, @base);
			}
			
			return value;
		}

		/// <summary>
		/// The result comes from the 32-bit strtoul and is only widened to ulong.
		/// </summary>
		internal unsafe static ulong gstrtoumax(byte* cp, byte** ep, int @base)
		{
			return gstrtoul(cp, ep, @base);
		}

		/// <summary>
		/// Allocates strlen+1 bytes with malloc and copies into them, returning null if malloc
		/// returned null.
		/// </summary>
		internal unsafe static byte* gstrdup(byte* s)
		{
			byte* value;
			byte* s0 = default(byte*);
			
			s0 = (byte*)malloc((gstrlen(s) + 1u));
			if (null != s0)
				gstrcpy(s0, s);
			
			value = s0;
			return value;
		}

		internal unsafe static byte* gstrerror(int errnum)
		{
			return werror(errnum);
		}

		/// <summary>
		/// Returns 0 for any object that is not a WinForms Control. Reading Control.Handle creates
		/// the window handle if it does not exist yet.
		/// </summary>
		internal unsafe static int WinFormsGetControlHandle(object o)
		{
			int value;
			System.Windows.Forms.Control c = null;
			
			c = o as System.Windows.Forms.Control;
			if (null != c)
			{
				value = (int)c.Handle;
				
			}
			else
			{
				value = 0;
				
			}
			
			return value;
		}

		/// <summary>
		/// The new container is registered with SaveObject and only its thunks value is returned,
		/// because the saved handle is not kept.
		/// </summary>
		internal unsafe static int GetDelegateThunks(sTelsalinInterfaces* sdyalog)
		{
			ToTelsalinDelegates delegates = null;
			
			delegates = new ToTelsalinDelegates(sdyalog);
			SaveObject(delegates);
			
			return delegates.thunks;
		}

		/// <summary>
		/// A normal GCHandle keeps the container reachable until that handle is freed. The handle
		/// is passed out as a raw pointer for GetThunksFromSavedDelegate to read back.
		/// </summary>
		internal unsafe static void* GetDelegate(sTelsalinInterfaces* sdyalog)
		{
			void* value;
			ToTelsalinDelegates delegates = null;
			
			IntPtr i;
			GCHandle h;
			
			delegates = new ToTelsalinDelegates(sdyalog);
			
			h = GCHandle.Alloc(delegates);
			i = (IntPtr)h;
			
			value = (void*)i;
			return value;
		}

		/// <summary>
		/// Turns the pointer from GetDelegate back into its GCHandle and reads thunks without
		/// freeing the handle.
		/// </summary>
		internal unsafe static int GetThunksFromSavedDelegate(void* i)
		{
			ToTelsalinDelegates delegates = null;
			GCHandle h;
			
			IntPtr ptr = new IntPtr(i);
			
			h = (GCHandle)ptr;
			delegates = h.Target as ToTelsalinDelegates;
			
			return delegates.thunks;
		}

		/// <summary>
		/// Returns 0 with the interface pointer on success, otherwise 0x80004005, the COM E_FAIL
		/// code. Marshal.GetIUnknownForObject adds a reference to the pointer it returns.
		/// </summary>
		internal unsafe static int _NetControlGetIUnknown(sTelsalinInterfaces* sdyalog, void* handle, IUnknown** ptr)
		{
			int value;
			object o = null;
			IntPtr pUnk;
			
			o = GetSavedObject(handle);
			pUnk = Marshal.GetIUnknownForObject(o);
			
			*ptr = (IUnknown*)pUnk.ToPointer();
			
			if (*ptr != null)
				value = 0;
			
			else value = unchecked((int)0x80004005);
			
			return value;
		}

		internal unsafe static void* _NetControlLoad(sTelsalinInterfaces* sdyalog, void* ass, byte* name, LOCALP* args, void** pInner)
		{
			void* value;
			ConstructorInfo[] constructors = null;
			object ctrl = null;
			System.Exception e = null;
			int constructor;
			Type type = null;
			void* outer;
			
			void* inner;
			TelsalinControlContainer cont = null;
			object[] fargs = null;
			
			cont = null;
			
			e = null;
			
			ctrl = null;
			
			inner = null;
			outer = null;
			
			// Returns null with *pInner null when the type is unknown or construction throws. The
			// exception is kept as the interpreter's error.
			type = _IsType(ass, name);
			*pInner = null;
			
			if (type != null)
			{
				try
				{
					constructor = -1;
					constructors = type.GetConstructors();
					constructor = FindMatch(sdyalog, constructors, args, 1);
					
					// When no constructor matches, ctrl stays null and the container below is
					// built around null. A constructed object that is not a Control also reaches
					// the container as null through the as cast.
					if (constructor >= 0)
					{
						fargs = CoerceParameters(sdyalog, constructors[constructor], args);
						
						ctrl = constructors[constructor].Invoke(fargs);
						
						
					}
					
					cont = new TelsalinControlContainer(ctrl as System.Windows.Forms.Control);
					
					// inner is the saved control and outer the saved container. Only outer is
					// returned, and inner is handed back through *pInner.
					inner = SaveObject(ctrl);
					outer = SaveObject(cont);
					*pInner = (void*)inner;
				}
				
				
				catch (System.Exception e0)
				{
					e = e0;
					e = GetInnerException(e);
					ReturnException(sdyalog, e);
					
				}
				
			}
			
			value = outer;
			return value;
			
		}

		/// <summary>
		/// 0xffffffff in __native_dllmain_reason marks that no DllMain call is in progress.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool IsInDllMain()
		{
			return __native_dllmain_reason != 0xffffffffu;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool IsInProcessAttach()
		{
			// 1 and 0 are the Windows DLL_PROCESS_ATTACH and DLL_PROCESS_DETACH reasons.
			return 1u == __native_dllmain_reason;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool IsInProcessDetach()
		{
			return 0u == __native_dllmain_reason;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool IsInVcclrit()
		{
			return __native_vcclrit_reason != 0xffffffffu;
		}

		/// <summary>
		/// True outside DllMain, within vcclrit, or inside DllMain for a reason other than process
		/// attach or detach.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool IsSafeForManagedCode()
		{
			bool value;
			unsafe
			{
				value = ((__native_dllmain_reason == 0xffffffffu || __native_vcclrit_reason != 0xffffffffu) || (1u != __native_dllmain_reason && 0u != __native_dllmain_reason));
			}
			
			return value;
		}

		internal unsafe static int DoNothing(void* cookie)
		{
			int value;
			GC.KeepAlive(System.Int32.MaxValue);
			value = 0;
			return value;
		}

		/// <summary>
		/// True when per-process state exists but is not initialized, or when native state exists,
		/// is not initialized and native startup has not begun.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool NeedsInitialization()
		{
			return (HasPerProcess() && !InitializedPerProcess) || (HasNative() && !InitializedNative && __enative_startup_state.__uninitialized == __native_startup_state);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool IsInitialized()
		{
			return Initialized;
		}

		/// <summary>
		/// These reset helpers each clear one lifecycle flag or progress state without touching the
		/// others.
		/// </summary>
		internal static void ResetInitializedFlag()
		{
			InitializedFlag = 0;
		}

		internal static void ResetExitFlag()
		{
			ExitFlag = 0;
		}

		internal static void ResetStartupFlag()
		{
			StartupFlag = false;
		}

		internal static void ResetProgressState1()
		{
			ProgressState1 = CrtImplementationDetails.Progress.State.NotStarted;
		}

		internal static void ResetProgressState2()
		{
			ProgressState2 = CrtImplementationDetails.Progress.State.NotStarted;
		}

		internal static void ResetProgressState3()
		{
			ProgressState3 = CrtImplementationDetails.Progress.State.NotStarted;
		}

		internal static void ResetProgressState4()
		{
			ProgressState4 = CrtImplementationDetails.Progress.State.NotStarted;
		}

		/// <summary>
		/// If this step throws inside InitializeModule, the catch reports the text of the most
		/// recent SetMessage on the same block through GetMessage.
		/// </summary>
		internal unsafe static void InitializeDefaultAppDomain(CrtImplementationDetails.LanguageSupport* a)
		{
			SetMessage((MessageRoot*)a, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
			InitializeNative();
		}

		[System.Diagnostics.DebuggerStepThrough()]
		internal unsafe static void RegisterUnloadEvents(CrtImplementationDetails.LanguageSupport* a)
		{
			SetMessage((MessageRoot*)a, "The C++ module failed to load during registration for the unload events.\n");
			RegisterModuleUninitializer(new EventHandler(DomainUnload));
		}

		internal static void InvokeAppExitCallback()
		{
			_app_exit_callback();
		}

		/// <summary>
		/// Runs the exit callback, and it runs _cexit and resets the native startup state only when
		/// native startup was done by this module. Both initialized flags end false.
		/// </summary>
		internal unsafe static int UninitializeCallback(void* cookie)
		{
			_exit_callback();
			InitializedPerProcess = false;
			if (NativeStartedHere)
			{
				_cexit();
				__native_startup_state = __enative_startup_state.__uninitialized;
				NativeStartedHere = false;
			}
			
			InitializedNative = false;
			return 0;
		}

		/// <summary>
		/// Both the ExitFlag exchange and InitializedFlag must pass, so an unload of a module that
		/// never initialized does nothing.
		/// </summary>
		[System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
		[System.Runtime.ConstrainedExecution.PrePrepareMethod()]
		internal static void DomainUnload(object source, System.EventArgs arguments)
		{
			// The exchange on ExitFlag lets only the first unload event run exit callbacks. The last
			// holder of LoadedDomainCount also runs Uninitialize.
			if (0 != InitializedFlag && 0 == System.Threading.Interlocked.Exchange(ref ExitFlag, 1))
			{
				bool last = 0 == System.Threading.Interlocked.Decrement(ref LoadedDomainCount);
				
				_app_exit_callback();
				if (last)
					Uninitialize();
				
			}
			
		}

		/// <summary>
		/// Drops this domain's count, runs the app exit callback, and uninitializes if it was the
		/// last. A failure here is thrown together with the original load exception.
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough()]
		[System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
		internal unsafe static void Cleanup(CrtImplementationDetails.LanguageSupport* a, System.Exception innerException)
		{
			
			try
			{
				bool last = 0 == System.Threading.Interlocked.Decrement(ref LoadedDomainCount);
				InvokeAppExitCallback();
				if (last)
					Uninitialize();
				
			}
			catch (System.Exception e0)
			{
				ThrowNestedModuleLoadException(innerException, e0);
				
			}
			
		}

		[System.Diagnostics.DebuggerStepThrough()]
		[System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
		internal unsafe static void InitializeModule(CrtImplementationDetails.LanguageSupport* a)
		{
			
			// revertFlag records whether LoadedDomainCount was incremented, so Cleanup only undoes
			// a count that exists.
			bool revertFlag = false;
			System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				SetMessage((MessageRoot*)a, "The C++ module failed to load.\n");
				System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
				// Doing the increment inside a finally block keeps a thread abort from landing
				// between the increment and setting revertFlag.
				try
				{}
				finally
				{
					System.Threading.Interlocked.Increment(ref LoadedDomainCount);
					revertFlag = true;
				}
				InitializeLanguageSupport(a);
			}
			
			catch (System.Exception e0)
			{
				// The count is undone only if it was taken, so a failure before the increment does
				// not unbalance LoadedDomainCount.
				if (revertFlag)
					Cleanup(a, e0);
				
				ThrowModuleLoadException(GetMessage((MessageRoot*)a), e0);
				
			}
			
		}

		internal unsafe static CrtImplementationDetails.LanguageSupport* ConstructLanguageSupport(CrtImplementationDetails.LanguageSupport* a)
		{
			CrtImplementationDetails.LanguageSupport* value;
			AllocateHandle((MessageRoot*)a);
			value = a;
			return value;
		}

		internal unsafe static void DestructLanguageSupport(CrtImplementationDetails.LanguageSupport* a)
		{
			FreeMessage((MessageRoot*)a);
		}

		/// <summary>
		/// Allocates a GCHandle with no target and stores it in the first pointer-sized slot of a.
		/// The block is returned so construction can be chained.
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough()]
		internal unsafe static MessageRoot* AllocateHandle(MessageRoot* a)
		{
			MessageRoot* value;
			System.IntPtr ptr = default(System.IntPtr);
			GCHandle h;
			
			h = GCHandle.Alloc(null);
			ptr = (IntPtr)h;
			
			*((void**)a) = ptr.ToPointer();
			value = a;
			return value;
		}

	}

