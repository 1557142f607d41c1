/*
 * Turns elements of a Pocket into boxed .NET values, or into .NET arrays of the requested Type t.
 * Each method name pairs a stored element kind with a target type, and the code reads SINT data as
 * 1-byte, INTG as 2-byte, LONG as 4-byte and DOUB as 8-byte elements. When t is an array type, the
 * methods build the result with CreateSimpleArray, then either block-copy the data with
 * Marshal.Copy or pass it to a matching Fill helper. Otherwise they read the single element at
 * index el from a data area just past a header, which is 8 bytes plus 4 bytes per unit of a
 * dimension field in the Type word. The ToObject variants send a negative el to PockToObject for
 * the whole pocket. The typed variants clamp a negative el to 0. The Enum variants wrap the
 * matching Int32 conversion with Enum.ToObject.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal partial class Module1
{
    internal static unsafe object APLINTGToChar(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        return a;
    }

    internal static unsafe object APLINTGToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        return a;
    }

    internal static unsafe object APLLONGToChar(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        return a;
    }

    internal static unsafe object APLLONGToByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        return a;
    }

    internal static unsafe object APLLONGToInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        return a;
    }

    internal static unsafe object APLLONGToUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        return a;
    }

    internal static unsafe object APLLONGToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        return a;
    }

    internal static unsafe object APLDOUBToChar(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        return a;
    }

    internal static unsafe object APLDOUBToByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        return a;
    }

    internal static unsafe object APLDOUBToBoolean(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        return a;
    }

    internal static unsafe object APLDOUBToInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        return a;
    }

    internal static unsafe object APLDOUBToUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        return a;
    }

    internal static unsafe object APLDOUBToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        return a;
    }

    internal static unsafe object APLDOUBToUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        return a;
    }

    internal static unsafe object APLDOUBToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        return a;
    }

    internal static unsafe object APLDOUBToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        return a;
    }

    internal static unsafe object APLPNTRToChar(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        return a;
    }

    internal static unsafe object APLPNTRToByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        return a;
    }

    internal static unsafe object APLPNTRToBoolean(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        return a;
    }

    internal static unsafe object APLPNTRToInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        return a;
    }

    internal static unsafe object APLPNTRToUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        return a;
    }

    internal static unsafe object APLPNTRToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        return a;
    }

    internal static unsafe object APLPNTRToUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        return a;
    }

    internal static unsafe object APLPNTRToSingle(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        return a;
    }

    internal static unsafe object APLPNTRToDouble(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        return a;
    }

    internal static unsafe object APLPNTRToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        return a;
    }

    /// <summary>
    /// Converts BOOL data for an object-typed target. An array t gets a Boolean-filled array from
    /// APLBOOLFillArrayBoolean. A non-negative el gets one element boxed as a byte 0 or 1. A
    /// negative el converts the whole pocket through PockToObject. Callers that unbox the scalar
    /// result must expect byte, not bool.
    /// </summary>
    internal static unsafe object APLBOOLToObject(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        Array arr = null;
        a = null;
        if (t.IsArray)
        {
            arr = CreateSimpleArray(p, t);
            a = arr;
            APLBOOLFillArrayBoolean(sdyalog, p, t, arr);
        }
        else if (el >= 0)
        {
            // Pockets whose ATYP is PO_BOOL are read through nthint rather than by direct
            // indexing. Any non-zero result becomes byte 1, so a stored 1 and a stored 7 both give
            // 1.
            if (p->Type.ATYP == PO_BOOL)
            {
                a = (0 != nthint(p, el, 0) ? ((byte)1) : ((byte)0));
            }
            else
            {
                // Any other element type is read here as one raw byte at offset el. El counts
                // bytes past the header, which is 8 bytes plus 4 bytes per NDIM, so el = 3 reads
                // the fourth byte of the data area.
                byte* iParms = (byte*)p + 8 + 4 * p->Type.NDIM;
                a = iParms[el];
            }

        }
        else
        {
            // A negative el means the caller wants the whole pocket, so the conversion is handed
            // to the generic PockToObject.
            a = PockToObject(sdyalog, p);
        }

        return a;
    }

    /// <summary>
    /// Same three-way split as APLBOOLToObject: array, single element, or whole pocket. Here the
    /// scalar result is boxed as a short, and array targets are filled by APLSINTFillArrayInt16.
    /// </summary>
    internal static unsafe object APLSINTToObject(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        Array arr = null;
        a = null;
        if (t.IsArray)
        {
            arr = CreateSimpleArray(p, t);
            a = arr;
            APLSINTFillArrayInt16(sdyalog, p, t, arr);
        }
        else if (el >= 0)
        {
            if (p->Type.ATYP == PO_BOOL)
            {
                a = (0 != nthint(p, el, 0) ? ((short)1) : ((short)0));
            }
            else
            {
                // The element is read as a signed byte and widened to short, so the sign is kept:
                // a stored 0xFB gives -5, not 251. The header size comes from bits 4 to 7 of Type,
                // times 4 bytes, plus 8.
                sbyte* iParms = (sbyte*)((byte*)p + 8 + 4 * (((p->Type >> 4) & 15)));
                a = (short)(iParms[el]);
            }

        }
        else
        {
            a = PockToObject(sdyalog, p);
        }

        return a;
    }

    /// <summary>
    /// Reads INTG data as 2-byte shorts and boxes the result as short. PO_BOOL pockets become short
    /// 0 or 1, and a negative el converts the whole pocket.
    /// </summary>
    internal static unsafe object APLINTGToObject(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        Array arr = null;
        a = null;
        if (t.IsArray)
        {
            arr = CreateSimpleArray(p, t);
            a = arr;
            APLINTGFillArrayInt16(sdyalog, p, t, arr);
        }
        else if (el >= 0)
        {
            if (p->Type.ATYP == PO_BOOL)
            {
                a = (0 != nthint(p, el, 0) ? ((short)1) : ((short)0));
            }
            else
            {
                short* iParms = (short*)((byte*)p + 8 + 4 * (((p->Type >> 4) & 15)));
                // Indexing a short pointer moves 2 bytes per step, so el = 3 reads bytes 6 and 7
                // of the data area.
                a = iParms[el];
            }

        }
        else
        {
            a = PockToObject(sdyalog, p);
        }

        return a;
    }

    /// <summary>
    /// Reads LONG data as 4-byte ints, and array targets are filled by APLLONGFillArrayInt32.
    /// </summary>
    internal static unsafe object APLLONGToObject(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        Array arr = null;
        a = null;
        if (t.IsArray)
        {
            arr = CreateSimpleArray(p, t);
            a = arr;
            APLLONGFillArrayInt32(sdyalog, p, t, arr);
        }
        else if (el >= 0)
        {
            if (p->Type.ATYP == PO_BOOL)
            {
                // The ternary yields int literals, so PO_BOOL pockets give a boxed int 0 or 1
                // here, unlike the byte or short results of the narrower variants.
                a = (0 != nthint(p, el, 0) ? 1 : 0);
            }
            else
            {
                int* iParms = (int*)((byte*)p + 8 + 4 * (((p->Type >> 4) & 15)));
                a = iParms[el];
            }

        }
        else
        {
            a = PockToObject(sdyalog, p);
        }

        return a;
    }

    /// <summary>
    /// Reads DOUB data as 8-byte doubles, stepping 8 bytes per element. PO_BOOL pockets give a
    /// boxed 1.0 or 0.0.
    /// </summary>
    internal static unsafe object APLDOUBToObject(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        Array arr = null;
        a = null;
        if (t.IsArray)
        {
            arr = CreateSimpleArray(p, t);
            a = arr;
            APLDOUBFillArrayDouble(sdyalog, p, t, arr);
        }
        else if (el >= 0)
        {
            if (p->Type.ATYP == PO_BOOL)
            {
                a = (0 != nthint(p, el, 0) ? ((double)1) : ((double)0));
            }
            else
            {
                double* iParms = (double*)((byte*)p + 8 + 4 * (((p->Type >> 4) & 15)));
                a = iParms[el];
            }

        }
        else
        {
            a = PockToObject(sdyalog, p);
        }

        return a;
    }

    /// <summary>
    /// Produces a bool, or a bool array built by APLSINTPockToBoolArray when t is an array type.
    /// Unlike the ToObject variants, there is no whole-pocket path for a negative el.
    /// </summary>
    internal static unsafe object APLSINTToBoolean(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        a = null;
        if (t.IsArray)
        {
            a = APLSINTPockToBoolArray(sdyalog, p);
        }
        else
        {
            // A negative el is clamped to 0, so el = -1 returns the truth of the first element.
            el = (el > 0 ? el : 0);
            if (p->Type.ATYP == PO_BOOL)
            {
                a = ((0 != nthint(p, el, 0) ? ((byte)1) : ((byte)0)) != (byte)0);
            }
            else
            {
                sbyte* iParms = (sbyte*)((byte*)p + 8 + 4 * (((p->Type >> 4) & 15)));
                // Any non-zero signed byte counts as true. For example, stored values -3 and 1 are
                // true and 0 is false.
                a = (((0 != iParms[el]) ? ((byte)1) : ((byte)0)) != (byte)0);
            }

        }

        return a;
    }

    /// <summary>
    /// Returns a byte or a byte array. Only rank-1 arrays take the raw block copy; arrays of any
    /// other rank are filled element by element through APLSINTFillArrayByte.
    /// </summary>
    internal static unsafe object APLSINTToByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        Array arr;
        object a = null;
        byte[] dest = null;
        a = null;
        if (t.IsArray)
        {
            arr = CreateSimpleArray(p, t);
            a = arr;
            if (arr.Rank == 1)
            {
                // The block copy relies on the created array being byte[], so that arr.Length bytes
                // match arr.Length elements one-to-one.
                dest = arr as byte[];
                // The data pointer uses the same header size as the scalar reads: 8 bytes plus 4
                // per NDIM.
                IntPtr data = new IntPtr((byte*)p + 8 + 4 * p->Type.NDIM);
                Marshal.Copy(data, dest, 0, arr.Length);
            }
            else
            {
                APLSINTFillArrayByte(sdyalog, p, t, arr);
            }

        }
        else
        {
            el = (el > 0 ? el : 0);
            if (el >= 0)
            {
                // The byte is read unsigned. A stored 0xFF therefore yields 255 here, while
                // APLSINTToInt16 reads the same byte as -1.
                byte* iParms = (byte*)p + 8 + 4 * p->Type.NDIM;
                a = iParms[el];
            }
            else
            {
                a = PockToObject(sdyalog, p);
            }

        }

        return a;
    }

    /// <summary>
    /// Returns a short, or a short array filled by APLSINTFillArrayInt16. A rank-1 array gets no
    /// block copy, because the 1-byte source and 2-byte target sizes differ.
    /// </summary>
    internal static unsafe object APLSINTToInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        Array t4;
        object a = null;
        t4 = null;
        a = null;
        if (t.IsArray)
        {
            t4 = CreateSimpleArray(p, t);
            a = t4;
            if (t4.Rank == 1)
            {
            }

            // The fill helper runs for every array rank, including rank 1.
            APLSINTFillArrayInt16(sdyalog, p, t, t4);
        }
        else
        {
            el = (el > 0 ? el : 0);
            if (el >= 0)
            {
                sbyte* iParms = (sbyte*)((byte*)p + 8 + 4 * (((p->Type >> 4) & 15)));
                // The signed byte is sign-extended, so 0xF6 becomes the short -10.
                a = (short)(iParms[el]);
            }
            else
            {
                a = PockToObject(sdyalog, p);
            }

        }

        return a;
    }

    /// <summary>
    /// Returns a ushort, or a ushort array filled by APLSINTFillArrayUInt16.
    /// </summary>
    internal static unsafe object APLSINTToUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        Array t6;
        object a = null;
        t6 = null;
        a = null;
        if (t.IsArray)
        {
            t6 = CreateSimpleArray(p, t);
            a = t6;
            if (t6.Rank == 1)
            {
            }

            APLSINTFillArrayUInt16(sdyalog, p, t, t6);
        }
        else
        {
            el = (el > 0 ? el : 0);
            if (el >= 0)
            {
                byte* iParms = (byte*)p + 8 + 4 * p->Type.NDIM;
                // The element is read as an unsigned byte before widening, so 0xFF gives 255.
                // Results stay in the range 0 to 255.
                a = (ushort)(iParms[el]);
            }
            else
            {
                a = PockToObject(sdyalog, p);
            }

        }

        return a;
    }

    /// <summary>
    /// Returns an int, or an int array filled by APLSINTFillArrayInt32.
    /// </summary>
    internal static unsafe object APLSINTToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        Array t8;
        object a = null;
        t8 = null;
        a = null;
        if (t.IsArray)
        {
            t8 = CreateSimpleArray(p, t);
            a = t8;
            if (t8.Rank == 1)
            {
            }

            APLSINTFillArrayInt32(sdyalog, p, t, t8);
        }
        else
        {
            el = (el > 0 ? el : 0);
            if (el >= 0)
            {
                sbyte* iParms = (sbyte*)((byte*)p + 8 + 4 * (((p->Type >> 4) & 15)));
                // Sign-extends the stored byte: 0x80 gives -128 and 0x7F gives 127.
                a = (int)(iParms[el]);
            }
            else
            {
                a = PockToObject(sdyalog, p);
            }

        }

        return a;
    }

    /// <summary>
    /// Returns a uint, or a uint array filled by APLSINTFillArrayUInt32.
    /// </summary>
    internal static unsafe object APLSINTToUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        Array t10;
        object a = null;
        t10 = null;
        a = null;
        if (t.IsArray)
        {
            t10 = CreateSimpleArray(p, t);
            a = t10;
            if (t10.Rank == 1)
            {
            }

            APLSINTFillArrayUInt32(sdyalog, p, t, t10);
        }
        else
        {
            el = (el > 0 ? el : 0);
            if (el >= 0)
            {
                byte* iParms = (byte*)p + 8 + 4 * p->Type.NDIM;
                // The byte is read unsigned, so no negative value can reach the uint cast, and
                // 0xFF gives 255u.
                a = (uint)(iParms[el]);
            }
            else
            {
                a = PockToObject(sdyalog, p);
            }

        }

        return a;
    }

    /// <summary>
    /// Returns a double, or a double array filled by APLSINTFillArrayDouble. Every signed byte
    /// value, from -128 to 127, converts to double exactly.
    /// </summary>
    internal static unsafe object APLSINTToDouble(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        Array t12;
        object a = null;
        t12 = null;
        a = null;
        if (t.IsArray)
        {
            t12 = CreateSimpleArray(p, t);
            a = t12;
            if (t12.Rank == 1)
            {
            }

            APLSINTFillArrayDouble(sdyalog, p, t, t12);
        }
        else
        {
            el = (el > 0 ? el : 0);
            if (el >= 0)
            {
                sbyte* iParms = (sbyte*)((byte*)p + 8 + 4 * (((p->Type >> 4) & 15)));
                a = (double)(iParms[el]);
            }
            else
            {
                a = PockToObject(sdyalog, p);
            }

        }

        return a;
    }

    /// <summary>
    /// Returns a float, or a float array filled by APLSINTFillArraySingle. The signed byte is
    /// sign-extended before the cast, so 0xFE gives -2f.
    /// </summary>
    internal static unsafe object APLSINTToSingle(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        Array t14;
        object a = null;
        t14 = null;
        a = null;
        if (t.IsArray)
        {
            t14 = CreateSimpleArray(p, t);
            a = t14;
            if (t14.Rank == 1)
            {
            }

            APLSINTFillArraySingle(sdyalog, p, t, t14);
        }
        else
        {
            el = (el > 0 ? el : 0);
            if (el >= 0)
            {
                sbyte* iParms = (sbyte*)((byte*)p + 8 + 4 * (((p->Type >> 4) & 15)));
                a = (float)(iParms[el]);
            }
            else
            {
                a = PockToObject(sdyalog, p);
            }

        }

        return a;
    }

    /// <summary>
    /// Returns a bool, or a bool array from APLINTGPockToBoolArray. PO_BOOL pockets are read
    /// through nthint, and other pockets are read as 2-byte shorts.
    /// </summary>
    internal static unsafe object APLINTGToBoolean(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        a = null;
        if (t.IsArray)
        {
            a = APLINTGPockToBoolArray(sdyalog, p);
        }
        else
        {
            // Clamping makes any negative el read element 0.
            el = (el > 0 ? el : 0);
            if (p->Type.ATYP == PO_BOOL)
            {
                a = ((0 != nthint(p, el, 0) ? ((byte)1) : ((byte)0)) != (byte)0);
            }
            else
            {
                short* iParms = (short*)((byte*)p + 8 + 4 * (((p->Type >> 4) & 15)));
                // A short counts as true whenever it is non-zero, so -1 and 256 are both true.
                a = (((0 != iParms[el]) ? ((byte)1) : ((byte)0)) != (byte)0);
            }

        }

        return a;
    }

    /// <summary>
    /// Returns a byte, or a byte array filled by APLINTGFillArrayByte. Every array rank takes the
    /// fill helper, because each 2-byte element must be narrowed.
    /// </summary>
    internal static unsafe object APLINTGToByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        Array t16;
        object a = null;
        t16 = null;
        a = null;
        if (t.IsArray)
        {
            t16 = CreateSimpleArray(p, t);
            a = t16;
            if (t16.Rank == 1)
            {
            }

            APLINTGFillArrayByte(sdyalog, p, t, t16);
        }
        else
        {
            el = (el > 0 ? el : 0);
            if (el >= 0)
            {
                short* iParms = (short*)((byte*)p + 8 + 4 * (((p->Type >> 4) & 15)));
                // The cast keeps only the low 8 bits in the default unchecked context. For
                // example, 300 becomes 44, and -1 becomes 255.
                a = (byte)(iParms[el]);
            }
            else
            {
                a = PockToObject(sdyalog, p);
            }

        }

        return a;
    }

    /// <summary>
    /// Returns a short or a short array. Rank-1 arrays are copied directly, because source and
    /// target elements are both 2 bytes; any other rank goes through APLINTGFillArrayInt16.
    /// </summary>
    internal static unsafe object APLINTGToInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        Array arr;
        object a = null;
        short[] dest = null;
        a = null;
        if (t.IsArray)
        {
            arr = CreateSimpleArray(p, t);
            a = arr;
            if (arr.Rank == 1)
            {
                dest = arr as short[];
                // The copy starts at the data area, 8 bytes past the pocket plus 4 bytes per NDIM.
                IntPtr data = new IntPtr((byte*)p + 8 + 4 * p->Type.NDIM);
                // Marshal.Copy counts elements, not bytes, so arr.Length shorts are copied: 2
                // bytes each.
                Marshal.Copy(data, dest, 0, arr.Length);
            }
            else
            {
                APLINTGFillArrayInt16(sdyalog, p, t, arr);
            }

        }
        else
        {
            el = (el > 0 ? el : 0);
            if (el >= 0)
            {
                short* iParms = (short*)((byte*)p + 8 + 4 * (((p->Type >> 4) & 15)));
                a = iParms[el];
            }
            else
            {
                a = PockToObject(sdyalog, p);
            }

        }

        return a;
    }

    /// <summary>
    /// Returns a ushort or a ushort array, using a raw copy for rank 1 and APLINTGFillArrayUInt16
    /// for any other rank. The bit patterns are taken unchanged, so a stored -1 arrives as 65535.
    /// </summary>
    internal static unsafe object APLINTGToUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        Array arr;
        object a = null;
        short[] dest = null;
        a = null;
        if (t.IsArray)
        {
            arr = CreateSimpleArray(p, t);
            a = arr;
            if (arr.Rank == 1)
            {
                dest = arr as short[];
                IntPtr data = new IntPtr((byte*)p + 8 + 4 * p->Type.NDIM);
                Marshal.Copy(data, dest, 0, arr.Length);
            }
            else
            {
                APLINTGFillArrayUInt16(sdyalog, p, t, arr);
            }

        }
        else
        {
            el = (el > 0 ? el : 0);
            if (el >= 0)
            {
                // The element is read through a ushort pointer, so no sign is kept: a stored -2
                // becomes 65534.
                ushort* iParms = (ushort*)((byte*)p + 8 + 4 * (((p->Type >> 4) & 15)));
                a = iParms[el];
            }
            else
            {
                a = PockToObject(sdyalog, p);
            }

        }

        return a;
    }

    /// <summary>
    /// Returns an int, or an int array filled by APLINTGFillArrayInt32. The sign is kept when
    /// widening, so a stored -2 gives -2.
    /// </summary>
    internal static unsafe object APLINTGToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        Array t24;
        object a = null;
        t24 = null;
        a = null;
        if (t.IsArray)
        {
            t24 = CreateSimpleArray(p, t);
            a = t24;
            if (t24.Rank == 1)
            {
            }

            APLINTGFillArrayInt32(sdyalog, p, t, t24);
        }
        else
        {
            el = (el > 0 ? el : 0);
            if (el >= 0)
            {
                short* iParms = (short*)((byte*)p + 8 + 4 * (((p->Type >> 4) & 15)));
                a = (int)(iParms[el]);
            }
            else
            {
                a = PockToObject(sdyalog, p);
            }

        }

        return a;
    }

    /// <summary>
    /// Returns a uint, or a uint array filled by APLINTGFillArrayUInt32.
    /// </summary>
    internal static unsafe object APLINTGToUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        Array t26;
        object a = null;
        t26 = null;
        a = null;
        if (t.IsArray)
        {
            t26 = CreateSimpleArray(p, t);
            a = t26;
            if (t26.Rank == 1)
            {
            }

            APLINTGFillArrayUInt32(sdyalog, p, t, t26);
        }
        else
        {
            el = (el > 0 ? el : 0);
            if (el >= 0)
            {
                ushort* iParms = (ushort*)((byte*)p + 8 + 4 * (((p->Type >> 4) & 15)));
                // The value is read unsigned and then widened, so results lie in the range 0 to
                // 65535. A stored -1 gives 65535u, not 4294967295.
                a = (uint)(iParms[el]);
            }
            else
            {
                a = PockToObject(sdyalog, p);
            }

        }

        return a;
    }

    /// <summary>
    /// Returns a double, or a double array filled by APLINTGFillArrayDouble. Every 16-bit value
    /// converts to double exactly.
    /// </summary>
    internal static unsafe object APLINTGToDouble(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        Array t28;
        object a = null;
        t28 = null;
        a = null;
        if (t.IsArray)
        {
            t28 = CreateSimpleArray(p, t);
            a = t28;
            if (t28.Rank == 1)
            {
            }

            APLINTGFillArrayDouble(sdyalog, p, t, t28);
        }
        else
        {
            el = (el > 0 ? el : 0);
            if (el >= 0)
            {
                short* iParms = (short*)((byte*)p + 8 + 4 * (((p->Type >> 4) & 15)));
                a = (double)(iParms[el]);
            }
            else
            {
                a = PockToObject(sdyalog, p);
            }

        }

        return a;
    }

    /// <summary>
    /// Returns a float, or a float array filled by APLINTGFillArraySingle. Every 16-bit value fits
    /// a float exactly.
    /// </summary>
    internal static unsafe object APLINTGToSingle(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        Array t30;
        object a = null;
        t30 = null;
        a = null;
        if (t.IsArray)
        {
            t30 = CreateSimpleArray(p, t);
            a = t30;
            if (t30.Rank == 1)
            {
            }

            APLINTGFillArraySingle(sdyalog, p, t, t30);
        }
        else
        {
            el = (el > 0 ? el : 0);
            if (el >= 0)
            {
                short* iParms = (short*)((byte*)p + 8 + 4 * (((p->Type >> 4) & 15)));
                a = (float)(iParms[el]);
            }
            else
            {
                a = PockToObject(sdyalog, p);
            }

        }

        return a;
    }

    /// <summary>
    /// Returns a bool, or a bool array from APLLONGPockToBoolArray. Non-PO_BOOL data is read as
    /// 4-byte ints.
    /// </summary>
    internal static unsafe object APLLONGToBoolean(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        a = null;
        if (t.IsArray)
        {
            a = APLLONGPockToBoolArray(sdyalog, p);
        }
        else
        {
            el = (el > 0 ? el : 0);
            if (p->Type.ATYP == PO_BOOL)
            {
                a = ((0 != nthint(p, el, 0) ? ((byte)1) : ((byte)0)) != (byte)0);
            }
            else
            {
                int* iParms = (int*)((byte*)p + 8 + 4 * (((p->Type >> 4) & 15)));
                // Any non-zero int counts as true, for example int.MinValue.
                a = ((0 != iParms[el] ? ((byte)1) : ((byte)0)) != (byte)0);
            }

        }

        return a;
    }

    /// <summary>
    /// Returns an int or an int array. Rank-1 arrays take a 4-byte-per-element raw copy, and any
    /// other rank is filled by APLLONGFillArrayInt32.
    /// </summary>
    internal static unsafe object APLLONGToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        Array arr;
        object a = null;
        int[] dest = null;
        a = null;
        if (t.IsArray)
        {
            arr = CreateSimpleArray(p, t);
            a = arr;
            if (arr.Rank == 1)
            {
                dest = arr as int[];
                IntPtr data = new IntPtr((byte*)p + 8 + 4 * p->Type.NDIM);
                // Copies arr.Length ints (4 bytes each) straight from the pocket data area.
                Marshal.Copy(data, dest, 0, arr.Length);
            }
            else
            {
                APLLONGFillArrayInt32(sdyalog, p, t, arr);
            }

        }
        else
        {
            el = (el > 0 ? el : 0);
            if (el >= 0)
            {
                // With a negative el clamped to 0, the element at byte offset 4 × el past the
                // header is returned unchanged.
                int* iParms = (int*)((byte*)p + 8 + 4 * (((p->Type >> 4) & 15)));
                a = iParms[el];
            }
            else
            {
                a = PockToObject(sdyalog, p);
            }

        }

        return a;
    }

    /// <summary>
    /// Returns a uint or a uint array. Rank-1 arrays are copied bit for bit, and any other rank
    /// goes through APLLONGFillArrayUInt32.
    /// </summary>
    internal static unsafe object APLLONGToUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        Array arr;
        object a = null;
        int[] dest = null;
        a = null;
        if (t.IsArray)
        {
            arr = CreateSimpleArray(p, t);
            a = arr;
            if (arr.Rank == 1)
            {
                dest = arr as int[];
                IntPtr data = new IntPtr((byte*)p + 8 + 4 * p->Type.NDIM);
                Marshal.Copy(data, dest, 0, arr.Length);
            }
            else
            {
                APLLONGFillArrayUInt32(sdyalog, p, t, arr);
            }

        }
        else
        {
            el = (el > 0 ? el : 0);
            if (el >= 0)
            {
                uint* iParms = (uint*)((byte*)p + 8 + 4 * (((p->Type >> 4) & 15)));
                // The element is read through a uint pointer, so a stored -1 becomes 4294967295.
                a = iParms[el];
            }
            else
            {
                a = PockToObject(sdyalog, p);
            }

        }

        return a;
    }

    /// <summary>
    /// Returns a double, or a double array filled by APLLONGFillArrayDouble. A double represents
    /// every 32-bit int exactly, so no value is rounded.
    /// </summary>
    internal static unsafe object APLLONGToDouble(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        Array t38;
        object a = null;
        t38 = null;
        a = null;
        if (t.IsArray)
        {
            t38 = CreateSimpleArray(p, t);
            a = t38;
            if (t38.Rank == 1)
            {
            }

            APLLONGFillArrayDouble(sdyalog, p, t, t38);
        }
        else
        {
            el = (el > 0 ? el : 0);
            if (el >= 0)
            {
                int* iParms = (int*)((byte*)p + 8 + 4 * (((p->Type >> 4) & 15)));
                a = (double)(iParms[el]);
            }
            else
            {
                a = PockToObject(sdyalog, p);
            }

        }

        return a;
    }

    /// <summary>
    /// Returns a float, or a float array filled by APLLONGFillArraySingle.
    /// </summary>
    internal static unsafe object APLLONGToSingle(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        Array t40;
        object a = null;
        t40 = null;
        a = null;
        if (t.IsArray)
        {
            t40 = CreateSimpleArray(p, t);
            a = t40;
            if (t40.Rank == 1)
            {
            }

            APLLONGFillArraySingle(sdyalog, p, t, t40);
        }
        else
        {
            el = (el > 0 ? el : 0);
            if (el >= 0)
            {
                int* iParms = (int*)((byte*)p + 8 + 4 * (((p->Type >> 4) & 15)));
                // A float holds integers exactly only up to 2^24. For example, 16777217 becomes
                // 16777216f.
                a = (float)(iParms[el]);
            }
            else
            {
                a = PockToObject(sdyalog, p);
            }

        }

        return a;
    }

    /// <summary>
    /// Returns a double or a double array. Rank-1 arrays take an 8-byte-per-element raw copy, and
    /// any other rank is filled by APLDOUBFillArrayDouble.
    /// </summary>
    internal static unsafe object APLDOUBToDouble(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        Array arr;
        object a = null;
        double[] dest = null;
        a = null;
        if (t.IsArray)
        {
            arr = CreateSimpleArray(p, t);
            a = arr;
            if (arr.Rank == 1)
            {
                dest = arr as double[];
                IntPtr data = new IntPtr((byte*)p + 8 + 4 * p->Type.NDIM);
                // The copy reads arr.Length doubles from the data area, so the pocket must hold at
                // least that many elements.
                Marshal.Copy(data, dest, 0, arr.Length);
            }
            else
            {
                APLDOUBFillArrayDouble(sdyalog, p, t, arr);
            }

        }
        else
        {
            el = (el > 0 ? el : 0);
            if (el >= 0)
            {
                // The element pointer advances 8 bytes per index, so el = 2 starts 16 bytes into
                // the data area.
                double* iParms = (double*)((byte*)p + 8 + 4 * (((p->Type >> 4) & 15)));
                a = iParms[el];
            }
            else
            {
                a = PockToObject(sdyalog, p);
            }

        }

        return a;
    }

    /// <summary>
    /// Returns a float, or a float array filled by APLDOUBFillArraySingle.
    /// </summary>
    internal static unsafe object APLDOUBToSingle(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        Array t45;
        object a = null;
        t45 = null;
        a = null;
        if (t.IsArray)
        {
            t45 = CreateSimpleArray(p, t);
            a = t45;
            if (t45.Rank == 1)
            {
            }

            APLDOUBFillArraySingle(sdyalog, p, t, t45);
        }
        else
        {
            el = (el > 0 ? el : 0);
            if (el >= 0)
            {
                double* iParms = (double*)((byte*)p + 8 + 4 * (((p->Type >> 4) & 15)));
                // Narrowing rounds to the nearest float, and magnitudes beyond float range become
                // infinity. For example, 0.1 becomes 0.100000001f and 1e300 becomes +∞.
                a = (float)(iParms[el]);
            }
            else
            {
                a = PockToObject(sdyalog, p);
            }

        }

        return a;
    }

    /// <summary>
    /// Gets an int-like value from APLBOOLToInt32 and wraps it as a member of enum type t. The type
    /// t must be an enum type, because Enum.ToObject rejects any other type with ArgumentException.
    /// </summary>
    internal static unsafe object APLBOOLToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        a = APLBOOLToInt32(sdyalog, p, el, t);
        // Enum.ToObject throws on a null value, so a null result is passed through unchanged.
        // Enum.ToObject does not check for a named member, so 5 gives the enum value 5 even if no
        // member has that value.
        if (a != null)
            a = Enum.ToObject(t, a);
        return a;
    }

    /// <summary>
    /// With an enum t, APLSINTToInt32 takes its scalar path and boxes a sign-extended int, which is
    /// then wrapped in enum type t. A stored 0xFF therefore gives the enum value -1.
    /// </summary>
    internal static unsafe object APLSINTToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        a = APLSINTToInt32(sdyalog, p, el, t);
        if (a != null)
            a = Enum.ToObject(t, a);
        return a;
    }

    /// <summary>
    /// Reuses APLINTGToInt32 for the scalar read, then wraps the boxed int as enum type t. A null
    /// result is returned as null.
    /// </summary>
    internal static unsafe object APLINTGToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        a = APLINTGToInt32(sdyalog, p, el, t);
        if (a != null)
            a = Enum.ToObject(t, a);
        return a;
    }

    /// <summary>
    /// Reuses APLLONGToInt32, so the 4-byte value reaches Enum.ToObject unchanged, and a negative
    /// el still reads element 0.
    /// </summary>
    internal static unsafe object APLLONGToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = null;
        a = APLLONGToInt32(sdyalog, p, el, t);
        if (a != null)
            a = Enum.ToObject(t, a);
        return a;
    }

    /// <summary>
    /// NCHAR pockets are handled by APLCHARToObject, which receives the same sdyalog, pocket, el
    /// and t.
    /// </summary>
    internal static unsafe object APLNCHARToObject(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        object a = APLCHARToObject(sdyalog, p, el, t);
        return a;
    }
}
