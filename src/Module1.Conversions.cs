/*
 * Reads values out of Pocket memory blocks and turns them into .NET strings, characters, objects
 * or filled arrays. The methods that read memory directly share one layout: bits 4 to 7 of ARSVDAR
 * give the rank, that many Int32 dimensions start at byte 8, the data follows them, and bits 8 to
 * 11 mark nested pointers (6), packed bits read through nthint (1) or plain values. The FillArray
 * methods write each element, in storage order, into a System.Array the caller already built. The
 * To methods choose from the target Type and the index el whether to build an array, return one
 * element or convert the whole block, often by handing off to each other or to PockToType,
 * PockToObject and PockToString.
 */
using System;
using Telsalin;
using TelsalinNet;

partial class Module1{
	/// <summary>
	/// Walks every element of p and stores it into array, which must already have p's rank and axis
	/// lengths, because the subscripts come from p's own dimensions and Array.SetValue throws on an
	/// out-of-range index. Plain elements are read as 16-bit integers and stored as float, which
	/// holds every Int16 value exactly; nested items become whatever PockToType returns for t's
	/// element type.
	/// </summary>
	internal unsafe static void APLINTGFillArraySingle(sTelsalinInterfaces * sdyalog, Pocket * p, Type t, Array array) {
		// subs is the running subscript with one counter per axis, advanced like an odometer after
		// each element so it always names the cell for the current index.
		int[] subs= null;
		uint index;
		int rank, rank2, j;
		Int16 * val;
		uint [] dims = null;
		// Data begins after the 8 header bytes plus one 4-byte word per dimension; for a rank-2
		// pocket that is byte 8 + 2×4 = 16.
		val = (Int16 *) ((IntPtr) p + 8 + (((p -> ARSVDAR) >> 4) & 15) * sizeof (Int32));
	int bit;
		// n is the total element count from Bound; when it is 0 the main loop body never runs and
		// array is left untouched.
		uint n= Bound(p);
		// Four bits of rank allow at most 15 axes, which is also how many dimension words the
		// reads below can skip.
		rank= (((p -> ARSVDAR) >> 4) & 15);
		subs= new int[rank];
		dims= new uint[rank];
		for (rank2 = 0;(rank2) < (rank);(rank2)++) {
			// These are the same Int32 words that val skipped over, so dims[i] is the length of
			// axis i and the last axis varies fastest.
			dims[rank2]= (uint) ((* (Int32 *) ((IntPtr)p + 8 + (rank2 * sizeof (Int32)))));
			subs[rank2]=0;
		}
		// index is cast to int and n widened to long before the compare.
		for (index = 0;(unchecked((int)(index))) < (unchecked((long)(n)));(index)++) {
			float val2;
			// When bits 8 to 11 of ARSVDAR equal 6, each data slot holds a pointer to a nested
			// pocket. That item is converted on its own, using ElementTypeOf(t,p) as the target type, rather
			// than being read as a number.
			if (((((p -> ARSVDAR) >> 8) & 15) == 6)) {
				Pocket * item;
				// A nested slot is a 32-bit value at byte 8 + 4×(p->Type.NDIM + index), past the
				// header and the dimension words, and is cast straight to a Pocket pointer; this
				// offset uses p->Type.NDIM, not the rank taken from ARSVDAR above.
				item= (Pocket *) (* (int *) ((IntPtr)p + (8 + (p -> Type.NDIM + (int)index) * sizeof (Int32))));
				array.SetValue(PockToType(sdyalog, item, -1, ElementTypeOf(t,p)),subs);
			}
			else if (((((p -> ARSVDAR) >> 8) & 15) == 1)) {
				// Packed bits are fetched by position through nthint and val is not moved, since
				// the data pointer only advances in the plain branch. Any nonzero result counts as
				// 1.
				if ((0!=nthint ( p , ((int)(index)) , 0 )) ){
					bit=1;
				} else {
					bit=0;
				}
				array.SetValue((float) bit, subs);
			}
			else {
				// The Int16 is widened to float on assignment, then val steps forward by 2 bytes
				// to the next element.
				val2= * val;
				val= (Int16 *) ((IntPtr) val + sizeof (Int16));
				array.SetValue((float) val2, subs);
			}
			// The advance is skipped after the last element, so the carry can never run past axis
			// 0 into subs[-1]. For n = 0 the n - 1 would wrap as a uint, but the loop is not
			// entered then.
			if ((unchecked((long)(index))) < (unchecked((long)(n - 1)))) {
				// Example with dims {2,3}: from {0,2} the last counter becomes 3, which is not
				// below 3, so it resets to 0 and subs[0] becomes 1, giving {1,0}; cells are
				// therefore filled in row-major order.
				subs[rank - 1] += 1;
				for (j = rank - 1; j >= 0; j--) {
					if (subs[j] >= dims[j]) {
						subs[j - 1] += 1;
						subs[j] = 0;
					}
					else
						break;
				}
			}
		}
	}



	/// <summary>
	/// Same walk as APLINTGFillArraySingle, but plain elements are 32-bit signed integers stored
	/// unchanged as boxed int, and packed bits are stored as int 0 or 1.
	/// </summary>
	internal unsafe static void APLLONGFillArrayInt32(sTelsalinInterfaces * sdyalog, Pocket * p, Type t, Array array) {
		int[] subs= null;
		uint index;
		int rank, rank2, j;
		Int32 * val;
		uint [] dims = null;
		val = (Int32 *) ((IntPtr) p + 8 + (((p -> ARSVDAR) >> 4) & 15) * sizeof (Int32));
	int bit;
		uint n= Bound(p);
		rank= (((p -> ARSVDAR) >> 4) & 15);
		subs= new int[rank];
		dims= new uint[rank];
		for (rank2 = 0;(rank2) < (rank);(rank2)++) {
			dims[rank2]= (uint) ((* (Int32 *) ((IntPtr)p + 8 + (rank2 * sizeof (Int32)))));
			subs[rank2]=0;
		}
		for (index = 0;(unchecked((int)(index))) < (unchecked((long)(n)));(index)++) {
			int val2;
			if (((((p -> ARSVDAR) >> 8) & 15) == 6)) {
				Pocket * item;
				item= (Pocket *) (* (int *) ((IntPtr)p + (8 + (p -> Type.NDIM + (int)index) * sizeof (Int32))));
				array.SetValue(PockToType(sdyalog, item, -1, ElementTypeOf(t,p)),subs);
			}
			else if (((((p -> ARSVDAR) >> 8) & 15) == 1)) {
				if ((0!=nthint ( p , ((int)(index)) , 0 )) ){
					bit=1;
				} else {
					bit=0;
				}
				// bit is an int here, so a packed-bit element is boxed as Int32, the same type as
				// the plain branch stores.
				array.SetValue(bit, subs);
			}
			else {
				val2= * val;
				val= (Int32 *) ((IntPtr) val + sizeof (Int32));
				array.SetValue(val2, subs);
			}
			if ((unchecked((long)(index))) < (unchecked((long)(n - 1)))) {
				subs[rank - 1] += 1;
				for (j = rank - 1; j >= 0; j--) {
					if (subs[j] >= dims[j]) {
						subs[j - 1] += 1;
						subs[j] = 0;
					}
					else
						break;
				}
			}
		}
	}



	/// <summary>
	/// Plain elements are read as UInt32, so the same 4 bytes that hold -1 as a signed value come
	/// out as 4294967295. Packed bits are stored as uint 0 or 1.
	/// </summary>
	internal unsafe static void APLLONGFillArrayUInt32(sTelsalinInterfaces * sdyalog, Pocket * p, Type t, Array array) {
		int[] subs= null;
		uint index;
		int rank, rank2, j;
		UInt32 * val;
		uint [] dims = null;
		val = (UInt32 *) ((IntPtr) p + 8 + (((p -> ARSVDAR) >> 4) & 15) * sizeof (Int32));
	uint bit;
		uint n= Bound(p);
		rank= (((p -> ARSVDAR) >> 4) & 15);
		subs= new int[rank];
		dims= new uint[rank];
		for (rank2 = 0;(rank2) < (rank);(rank2)++) {
			dims[rank2]= (uint) ((* (Int32 *) ((IntPtr)p + 8 + (rank2 * sizeof (Int32)))));
			subs[rank2]=0;
		}
		for (index = 0;(unchecked((int)(index))) < (unchecked((long)(n)));(index)++) {
			uint val2;
			if (((((p -> ARSVDAR) >> 8) & 15) == 6)) {
				Pocket * item;
				item= (Pocket *) (* (int *) ((IntPtr)p + (8 + (p -> Type.NDIM + (int)index) * sizeof (Int32))));
				array.SetValue(PockToType(sdyalog, item, -1, ElementTypeOf(t,p)),subs);
			}
			else if (((((p -> ARSVDAR) >> 8) & 15) == 1)) {
				if ((0!=nthint ( p , ((int)(index)) , 0 )) ){
					bit=1;
				} else {
					bit=0;
				}
				array.SetValue(bit, subs);
			}
			else {
				// val steps by 4 bytes, the size of UInt32, before the value is boxed as a uint.
				val2= * val;
				val= (UInt32 *) ((IntPtr) val + sizeof (UInt32));
				array.SetValue(val2, subs);
			}
			if ((unchecked((long)(index))) < (unchecked((long)(n - 1)))) {
				subs[rank - 1] += 1;
				for (j = rank - 1; j >= 0; j--) {
					if (subs[j] >= dims[j]) {
						subs[j - 1] += 1;
						subs[j] = 0;
					}
					else
						break;
				}
			}
		}
	}



	/// <summary>
	/// Plain elements are read as 32-bit signed integers and widened to double, which is exact for
	/// every Int32. Packed bits are stored as 0.0 or 1.0.
	/// </summary>
	internal unsafe static void APLLONGFillArrayDouble(sTelsalinInterfaces * sdyalog, Pocket * p, Type t, Array array) {
		int[] subs= null;
		uint index;
		int rank, rank2, j;
		Int32 * val;
		uint [] dims = null;
		val = (Int32 *) ((IntPtr) p + 8 + (((p -> ARSVDAR) >> 4) & 15) * sizeof (Int32));
	int bit;
		uint n= Bound(p);
		rank= (((p -> ARSVDAR) >> 4) & 15);
		subs= new int[rank];
		dims= new uint[rank];
		for (rank2 = 0;(rank2) < (rank);(rank2)++) {
			dims[rank2]= (uint) ((* (Int32 *) ((IntPtr)p + 8 + (rank2 * sizeof (Int32)))));
			subs[rank2]=0;
		}
		for (index = 0;(unchecked((int)(index))) < (unchecked((long)(n)));(index)++) {
			double val2;
			if (((((p -> ARSVDAR) >> 8) & 15) == 6)) {
				Pocket * item;
				item= (Pocket *) (* (int *) ((IntPtr)p + (8 + (p -> Type.NDIM + (int)index) * sizeof (Int32))));
				array.SetValue(PockToType(sdyalog, item, -1, ElementTypeOf(t,p)),subs);
			}
			else if (((((p -> ARSVDAR) >> 8) & 15) == 1)) {
				if ((0!=nthint ( p , ((int)(index)) , 0 )) ){
					bit=1;
				} else {
					bit=0;
				}
				array.SetValue((double) bit, subs);
			}
			else {
				// The implicit Int32-to-double conversion keeps the exact value; only the pointer
				// step uses the 4-byte source size.
				val2=* val;
				val= (Int32 *) ((IntPtr) val + sizeof (Int32));
				array.SetValue(val2, subs);
			}
			if ((unchecked((long)(index))) < (unchecked((long)(n - 1)))) {
				subs[rank - 1] += 1;
				for (j = rank - 1; j >= 0; j--) {
					if (subs[j] >= dims[j]) {
						subs[j - 1] += 1;
						subs[j] = 0;
					}
					else
						break;
				}
			}
		}
	}



	/// <summary>
	/// Plain elements are 32-bit signed integers converted to float. Because float has a 24-bit
	/// significand, magnitudes above 16777216 can round, for example 16777217 is stored as
	/// 16777216.
	/// </summary>
	internal unsafe static void APLLONGFillArraySingle(sTelsalinInterfaces * sdyalog, Pocket * p, Type t, Array array) {
		int[] subs= null;
		uint index;
		int rank, rank2, j;
		Int32 * val;
		uint [] dims = null;
		val = (Int32 *) ((IntPtr) p + 8 + (((p -> ARSVDAR) >> 4) & 15) * sizeof (Int32));
	int bit;
		uint n= Bound(p);
		rank= (((p -> ARSVDAR) >> 4) & 15);
		subs= new int[rank];
		dims= new uint[rank];
		for (rank2 = 0;(rank2) < (rank);(rank2)++) {
			dims[rank2]= (uint) ((* (Int32 *) ((IntPtr)p + 8 + (rank2 * sizeof (Int32)))));
			subs[rank2]=0;
		}
		for (index = 0;(unchecked((int)(index))) < (unchecked((long)(n)));(index)++) {
			float val2;
			if (((((p -> ARSVDAR) >> 8) & 15) == 6)) {
				Pocket * item;
				item= (Pocket *) (* (int *) ((IntPtr)p + (8 + (p -> Type.NDIM + (int)index) * sizeof (Int32))));
				array.SetValue(PockToType(sdyalog, item, -1, ElementTypeOf(t,p)),subs);
			}
			else if (((((p -> ARSVDAR) >> 8) & 15) == 1)) {
				if ((0!=nthint ( p , ((int)(index)) , 0 )) ){
					bit=1;
				} else {
					bit=0;
				}
				array.SetValue((float) bit, subs);
			}
			else {
				// The float conversion happens here, and the pointer then moves by the 4-byte
				// Int32 size, not the float size.
				val2=(float) (* val);
				val= (Int32 *) ((IntPtr) val + sizeof (Int32));
				array.SetValue((float) val2, subs);
			}
			if ((unchecked((long)(index))) < (unchecked((long)(n - 1)))) {
				subs[rank - 1] += 1;
				for (j = rank - 1; j >= 0; j--) {
					if (subs[j] >= dims[j]) {
						subs[j - 1] += 1;
						subs[j] = 0;
					}
					else
						break;
				}
			}
		}
	}



	/// <summary>
	/// Plain elements are 8-byte doubles narrowed to float, which rounds to the nearest float: 0.1
	/// is stored as about 0.100000001490116, and magnitudes beyond float's range become infinity.
	/// </summary>
	internal unsafe static void APLDOUBFillArraySingle(sTelsalinInterfaces * sdyalog, Pocket * p, Type t, Array array) {
		int[] subs= null;
		uint index;
		int rank, rank2, j;
		double * val;
		uint [] dims = null;
		val = (double *) ((IntPtr) p + 8 + (((p -> ARSVDAR) >> 4) & 15) * sizeof (Int32));
	int bit;
		uint n= Bound(p);
		rank= (((p -> ARSVDAR) >> 4) & 15);
		subs= new int[rank];
		dims= new uint[rank];
		for (rank2 = 0;(rank2) < (rank);(rank2)++) {
			dims[rank2]= (uint) ((* (Int32 *) ((IntPtr)p + 8 + (rank2 * sizeof (Int32)))));
			subs[rank2]=0;
		}
		for (index = 0;(unchecked((int)(index))) < (unchecked((long)(n)));(index)++) {
			float val2;
			if (((((p -> ARSVDAR) >> 8) & 15) == 6)) {
				Pocket * item;
				item= (Pocket *) (* (int *) ((IntPtr)p + (8 + (p -> Type.NDIM + (int)index) * sizeof (Int32))));
				array.SetValue(PockToType(sdyalog, item, -1, ElementTypeOf(t,p)),subs);
			}
			else if (((((p -> ARSVDAR) >> 8) & 15) == 1)) {
				if ((0!=nthint ( p , ((int)(index)) , 0 )) ){
					bit=1;
				} else {
					bit=0;
				}
				array.SetValue((float) bit, subs);
			}
			else {
				// The cast to float rounds once here. val then advances by 8 bytes because the
				// source slots are doubles.
				val2=(float) (* val);
				val= (double *) ((IntPtr) val + sizeof (double));
				array.SetValue((float) val2, subs);
			}
			if ((unchecked((long)(index))) < (unchecked((long)(n - 1)))) {
				subs[rank - 1] += 1;
				for (j = rank - 1; j >= 0; j--) {
					if (subs[j] >= dims[j]) {
						subs[j - 1] += 1;
						subs[j] = 0;
					}
					else
						break;
				}
			}
		}
	}



	/// <summary>
	/// Plain elements are 8-byte doubles copied unchanged; packed bits are stored as 0.0 or 1.0.
	/// </summary>
	internal unsafe static void APLDOUBFillArrayDouble(sTelsalinInterfaces * sdyalog, Pocket * p, Type t, Array array) {
		int[] subs= null;
		uint index;
		int rank, rank2, j;
		double * val;
		uint [] dims = null;
		val = (double *) ((IntPtr) p + 8 + (((p -> ARSVDAR) >> 4) & 15) * sizeof (Int32));
	int bit;
		uint n= Bound(p);
		rank= (((p -> ARSVDAR) >> 4) & 15);
		subs= new int[rank];
		dims= new uint[rank];
		for (rank2 = 0;(rank2) < (rank);(rank2)++) {
			dims[rank2]= (uint) ((* (Int32 *) ((IntPtr)p + 8 + (rank2 * sizeof (Int32)))));
			subs[rank2]=0;
		}
		for (index = 0;(unchecked((int)(index))) < (unchecked((long)(n)));(index)++) {
			double val2;
			if (((((p -> ARSVDAR) >> 8) & 15) == 6)) {
				Pocket * item;
				item= (Pocket *) (* (int *) ((IntPtr)p + (8 + (p -> Type.NDIM + (int)index) * sizeof (Int32))));
				array.SetValue(PockToType(sdyalog, item, -1, ElementTypeOf(t,p)),subs);
			}
			else if (((((p -> ARSVDAR) >> 8) & 15) == 1)) {
				if ((0!=nthint ( p , ((int)(index)) , 0 )) ){
					bit=1;
				} else {
					bit=0;
				}
				array.SetValue((double) bit, subs);
			}
			else {
				// Each double is read and stored as is, and the pointer moves 8 bytes per element.
				val2= * val;
				val= (double *) ((IntPtr) val + sizeof (double));
				array.SetValue(val2, subs);
			}
			if ((unchecked((long)(index))) < (unchecked((long)(n - 1)))) {
				subs[rank - 1] += 1;
				for (j = rank - 1; j >= 0; j--) {
					if (subs[j] >= dims[j]) {
						subs[j - 1] += 1;
						subs[j] = 0;
					}
					else
						break;
				}
			}
		}
	}



	/// <summary>
	/// Used by APLPNTRToObject for array targets. When bits 8 to 11 are 6 each slot goes through
	/// PockToType; otherwise the data is read as 32-bit integers exactly as APLLONGFillArrayInt32
	/// does.
	/// </summary>
	internal unsafe static void APLPNTRFillArrayint(sTelsalinInterfaces * sdyalog, Pocket * p, Type t, Array array) {
		int[] subs= null;
		uint index;
		int rank, rank2, j;
		Int32 * val;
		uint [] dims = null;
		val = (Int32 *) ((IntPtr) p + 8 + (((p -> ARSVDAR) >> 4) & 15) * sizeof (Int32));
	int bit;
		uint n= Bound(p);
		rank= (((p -> ARSVDAR) >> 4) & 15);
		subs= new int[rank];
		dims= new uint[rank];
		for (rank2 = 0;(rank2) < (rank);(rank2)++) {
			dims[rank2]= (uint) ((* (Int32 *) ((IntPtr)p + 8 + (rank2 * sizeof (Int32)))));
			subs[rank2]=0;
		}
		for (index = 0;(unchecked((int)(index))) < (unchecked((long)(n)));(index)++) {
			int val2;
			if (((((p -> ARSVDAR) >> 8) & 15) == 6)) {
				Pocket * item;
				item= (Pocket *) (* (int *) ((IntPtr)p + (8 + (p -> Type.NDIM + (int)index) * sizeof (Int32))));
				array.SetValue(PockToType(sdyalog, item, -1, ElementTypeOf(t,p)),subs);
			}
			else if (((((p -> ARSVDAR) >> 8) & 15) == 1)) {
				if ((0!=nthint ( p , ((int)(index)) , 0 )) ){
					bit=1;
				} else {
					bit=0;
				}
				array.SetValue(bit, subs);
			}
			else {
				val2= * val;
				val= (Int32 *) ((IntPtr) val + sizeof (Int32));
				array.SetValue(val2, subs);
			}
			if ((unchecked((long)(index))) < (unchecked((long)(n - 1)))) {
				subs[rank - 1] += 1;
				for (j = rank - 1; j >= 0; j--) {
					if (subs[j] >= dims[j]) {
						subs[j - 1] += 1;
						subs[j] = 0;
					}
					else
						break;
				}
			}
		}
	}



	/// <summary>
	/// Fills a Boolean array: plain data is one byte per element, packed bits go through nthint,
	/// and both paths store a bool rather than a number.
	/// </summary>
	internal unsafe static void APLBOOLFillArrayBoolean(sTelsalinInterfaces * sdyalog, Pocket * p, Type t, Array array) {
		int[] subs= null;
		uint index;
		int rank, rank2, j;
		Byte * val;
		uint [] dims = null;
		// With a byte pointer the data still starts after the 4-byte dimension words, but each
		// step moves only 1 byte.
		val = (Byte *) ((IntPtr) p + 8 + (((p -> ARSVDAR) >> 4) & 15) * sizeof (Int32));
		byte nonzero;
		byte bit;
		uint n= Bound(p);
		rank= (((p -> ARSVDAR) >> 4) & 15);
		subs= new int[rank];
		dims= new uint[rank];
		for (rank2 = 0;(rank2) < (rank);(rank2)++) {
			dims[rank2]= (uint) ((* (Int32 *) ((IntPtr)p + 8 + (rank2 * sizeof (Int32)))));
			subs[rank2]=0;
		}
		for (index = 0;(unchecked((int)(index))) < (unchecked((long)(n)));(index)++) {
			byte val2;
			if (((((p -> ARSVDAR) >> 8) & 15) == 6)) {
				Pocket * item;
				item= (Pocket *) (* (int *) ((IntPtr)p + (8 + (p -> Type.NDIM + (int)index) * sizeof (Int32))));
				array.SetValue(PockToType(sdyalog, item, -1, ElementTypeOf(t,p)),subs);
			}
			else if (((((p -> ARSVDAR) >> 8) & 15) == 1)) {
				if ((0!=nthint ( p , ((int)(index)) , 0 )) ){
					bit=1;
				} else {
					bit=0;
				}
				// bit != 0 turns the 0 or 1 into false or true before boxing, so the array
				// receives Boolean values.
				array.SetValue(bit!=0, subs);
			}
			else {
				val2= * val;
				val= (Byte *) ((IntPtr) val + sizeof (Byte));
				// Any nonzero byte counts as true, so a stored 2 gives true just as 1 does.
				if ((val2 != 0)) {
					nonzero=1;
				} else {
					nonzero=0;
				}
				array.SetValue(nonzero!=0, subs);
			}
			if ((unchecked((long)(index))) < (unchecked((long)(n - 1)))) {
				subs[rank - 1] += 1;
				for (j = rank - 1; j >= 0; j--) {
					if (subs[j] >= dims[j]) {
						subs[j - 1] += 1;
						subs[j] = 0;
					}
					else
						break;
				}
			}
		}
	}
	/// <summary>
	/// Picks one of three routes: an array target is created and filled in full, a non-negative el
	/// converts only that nested item, and otherwise the whole pocket goes to PockToObject.
	/// </summary>
	internal unsafe static object APLPNTRToObject (sTelsalinInterfaces * sdyalog,Pocket * p, int el, Type t) {
		Object o= null;
		System.Array a= null;
		if ((t.IsArray) )
		{
			// CreateSimpleArray shapes the array from p and t, and APLPNTRFillArrayint then fills
			// it cell by cell through the odometer subscripts.
			a = CreateSimpleArray(p, t);
			o = a;
			APLPNTRFillArrayint(sdyalog, p, t, a);
		}
		else if ((el >= 0) )
		{
			// Reads the el-th slot at the same offset the fill loops use for nested items, and
			// passes 0 as the el for the inner conversion rather than the -1 the fill loops pass.
			o=
			PockToType(sdyalog, (Pocket *) (* (int *) ((IntPtr)p + (8 + (p -> Type.NDIM + el) * sizeof (Int32))))
			, 0
			, t);
		}
		else
		{
			// Here t is not used at all; the result type is whatever PockToObject decides for the
			// whole pocket.
			o = PockToObject(sdyalog, p);
		}
		return o;
	}

	/// <summary>
	/// el is never read. The whole pocket is turned into one string by PockToString, whatever its
	/// rank or width.
	/// </summary>
	internal unsafe static Object APLCHARToString (sTelsalinInterfaces * sdyalog,Pocket * p, int el, Type t) {
		String v= null;
		String [] a= null;
		Object result= null;

		v = PockToString(p);

		result = v;
		// An array target gets a one-element string array holding that single string, so a
		// string[] target receives {v} and not one string per row.
		if ((t.IsArray) )
		{
			a = new string [1];
			a[0] = v;
			result = a;
		}

		return result;
	}

	/// <summary>
	/// Hands off unchanged to APLCHARToString; this method does not look at the character width
	/// itself.
	/// </summary>
	internal unsafe static Object APLNCHARToString (sTelsalinInterfaces * sdyalog,Pocket * p, int el, Type t) {
		return APLCHARToString(sdyalog, p, el, t);
	}


	internal unsafe static object APLWCHAR8ToString (sTelsalinInterfaces * sdyalog,Pocket * p, int el, Type t) {
		return APLCHARToString(sdyalog, p, el, t);
	}

	internal unsafe static object APLWCHAR16ToString (sTelsalinInterfaces * sdyalog,Pocket * p, int el, Type t) {
		return APLCHARToString(sdyalog, p, el, t);
	}

	internal unsafe static Object APLWCHAR32ToString (sTelsalinInterfaces * sdyalog,Pocket * p, int el, Type t) {
		return APLCHARToString(sdyalog, p, el, t);
	}
	/// <summary>
	/// The result is whatever APLPNTRToObject builds, so it need not be a string: an array target
	/// yields a filled array.
	/// </summary>
	internal unsafe static Object APLPNTRToString (sTelsalinInterfaces * sdyalog,Pocket * p, int el, Type t) {
		return APLPNTRToObject(sdyalog, p, el, t);
	}

	/// <summary>
	/// Byte-sized characters are translated through TelsalinNet.AV.ToUnicode before becoming Char.
	/// Only a rank-1 pocket becomes a char[]; other ranks go to APLNCHARToObject.
	/// </summary>
	internal unsafe static object APLNCHARToChar (sTelsalinInterfaces * sdyalog,Pocket * p, int el, Type t) {
		Char[] a= null;
		int index;
		int len;
		Byte * val;
		Char v;
		Object result= null;

		if ((t.IsArray) )
		{
			// Rank is tested as 1 exactly, so a scalar or a matrix headed for a char[] target
			// takes the APLNCHARToObject route instead.
			if ((((((p -> ARSVDAR) >> 4) & 15)) == 1) )
			{
				len = (int) Bound(p);
				a = new char [len];
				val = (Byte *) ((IntPtr) p + 8 + (((p -> ARSVDAR) >> 4) & 15) * sizeof (Int32));
				for (index = 0;(index) < (len);(index)++) {
					// Each byte is passed through AV.ToUnicode as an int, and the result is cast
					// to Char before storing.
					a[index] = ((Char)TelsalinNet.AV.ToUnicode((int) (* val)));
					val = (Byte *) ((IntPtr) val + sizeof (Byte));
				}
				result = a;
			}
			else
			{
				// The same el and t are passed on unchanged, so the array conversion for higher
				// ranks is decided entirely there.
				result = APLNCHARToObject(sdyalog, p, el, t);
			}
		}
		else if ((el >= 0) )
		{
			val = (Byte *) ((IntPtr) p + 8 + (((p -> ARSVDAR) >> 4) & 15) * sizeof (Int32));
			// el is a zero-based byte offset into the data, so el = 2 reads the third character.
			v = ((Char)TelsalinNet.AV.ToUnicode((int) (* ((Byte *) ((IntPtr) val + el * sizeof (Byte))))));

			result = v;
		}
		else
		{
			// With a negative el the first character is returned, matching the el = 0 case.
			val = (Byte *) ((IntPtr) p + 8 + (((p -> ARSVDAR) >> 4) & 15) * sizeof (Int32));
			v = ((Char)TelsalinNet.AV.ToUnicode((int) (* val)));

			result = v;
		}

		return result;
	}




	/// <summary>
	/// Unlike APLNCHARToChar, each byte is cast straight to Char with no AV translation, so byte
	/// 0xE9 becomes U+00E9.
	/// </summary>
	internal unsafe static object APLWCHAR8ToChar (sTelsalinInterfaces * sdyalog,Pocket * p, int el, Type t) {
		Char[] a= null;
		int index;
		int len;
		Byte * val;
		Char v;
		Object result= null;

		if ((t.IsArray) )
		{
			if ((((((p -> ARSVDAR) >> 4) & 15)) == 1) )
			{
				len = (int) Bound(p);
				a = new char [len];
				val = (Byte *) ((IntPtr) p + 8 + (((p -> ARSVDAR) >> 4) & 15) * sizeof (Int32));
				for (index = 0;(index) < (len);(index)++) {
					// Indexing val[index] reads the byte at that position directly, which is
					// equivalent to stepping the pointer one byte per element.
					a[index] = ((Char) val[index]);
				}
				result = a;
			}
			else
			{
				// Arrays of rank other than 1 are handed to APLNCHARToObject, the same fallback
				// the byte-sized NCHAR reader uses.
				result = APLNCHARToObject(sdyalog, p, el, t);
			}
		}
		else
		{

			// A negative el is treated as 0, so el = -1 returns the first character rather than
			// reading before the data.
			if (el < 0)
			{
				el = 0;
			}


			val = (Byte *) ((IntPtr) p + 8 + (((p -> ARSVDAR) >> 4) & 15) * sizeof (Int32));
			v = ((Char) val[el]);

			result = v;
		}

		return result;
	}


	/// <summary>
	/// Each 16-bit unit becomes one Char unchanged; surrogate halves are copied as separate Chars
	/// without being checked or combined.
	/// </summary>
	internal unsafe static object APLWCHAR16ToChar (sTelsalinInterfaces * sdyalog,Pocket * p, int el, Type t) {
		Char[] a= null;
		int index;
		int len;
		UInt16 * val;
		Char v;
		Object result= null;

		if ((t.IsArray) )
		{
			if ((((((p -> ARSVDAR) >> 4) & 15)) == 1) )
			{
				len = (int) Bound(p);
				a = new char [len];
				val = (UInt16 *) ((IntPtr) p + 8 + (((p -> ARSVDAR) >> 4) & 15) * sizeof (Int32));
				for (index = 0;(index) < (len);(index)++) {
					// val[index] steps by 2 bytes per element because val is a UInt16 pointer.
					a[index] = ((Char) val[index]);
				}
				result = a;
			}
			else
			{
				result = APLNCHARToObject(sdyalog, p, el, t);
			}
		}
		else
		{

			if (el < 0)
			{
				el = 0;
			}


			val = (UInt16 *) ((IntPtr) p + 8 + (((p -> ARSVDAR) >> 4) & 15) * sizeof (Int32));
			v = ((Char) val[el]);

			result = v;
		}

		return result;
	}


	/// <summary>
	/// Each 32-bit unit is narrowed to a single Char by a cast, so no surrogate pairs are produced
	/// and the char[] length always equals Bound(p).
	/// </summary>
	internal unsafe static object APLWCHAR32ToChar (sTelsalinInterfaces * sdyalog,Pocket * p, int el, Type t) {
		Char[] a= null;
		int index;
		int len;
		UInt32 * val;
		Char v;
		Object result= null;

		if ((t.IsArray) )
		{
			if ((((((p -> ARSVDAR) >> 4) & 15)) == 1) )
			{
				len = (int) Bound(p);
				a = new char [len];
				val = (UInt32 *) ((IntPtr) p + 8 + (((p -> ARSVDAR) >> 4) & 15) * sizeof (Int32));
				for (index = 0;(index) < (len);(index)++) {
					// val[index] steps 4 bytes per element; the cast to Char keeps only what fits
					// in 16 bits, outside a checked context.
					a[index] = ((Char) val[index]);
				}
				result = a;
			}
			else
			{
				result = APLNCHARToObject(sdyalog, p, el, t);
			}
		}
		else
		{

			if (el < 0)
			{
				el = 0;
			}


			val = (UInt32 *) ((IntPtr) p + 8 + (((p -> ARSVDAR) >> 4) & 15) * sizeof (Int32));
			v = ((Char) val[el]);

			result = v;
		}

		return result;
	}

	/// <summary>
	/// Returns 0 for every input; p, el and t are not read.
	/// </summary>
	internal unsafe static int error (Pocket * p, int el, Type t) {
		return 0;
	}

	/// <summary>
	/// Never returns normally: it throws OverflowException whatever the arguments are.
	/// </summary>
	internal unsafe static int overflow (Pocket * p, int el, Type t) {
		throw new System.OverflowException();
	}
	/// <summary>
	/// Returns null whatever p, el and t hold, and reads nothing from the pocket; every To method
	/// from here to the end of the class has this same body.
	/// </summary>
	internal unsafe static object APLNCHARToByte (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLNCHARToBoolean (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLNCHARToInt16 (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLNCHARToUInt16 (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLNCHARToInt32 (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLNCHARToUInt32 (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLNCHARToSingle (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLNCHARToDouble (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLNCHARToEnum (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	/// <summary>
	/// The WCHAR8 conversions to numbers, Boolean and Enum likewise give the caller null rather
	/// than a converted value.
	/// </summary>
	internal unsafe static object APLWCHAR8ToByte (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLWCHAR8ToBoolean (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLWCHAR8ToInt16 (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLWCHAR8ToUInt16 (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLWCHAR8ToInt32 (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLWCHAR8ToUInt32 (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLWCHAR8ToSingle (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLWCHAR8ToDouble (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLWCHAR8ToEnum (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	/// <summary>
	/// The WCHAR16 group returns a null Object for each target type, so callers must be ready for
	/// null.
	/// </summary>
	internal unsafe static object APLWCHAR16ToByte (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLWCHAR16ToBoolean (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLWCHAR16ToInt16 (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLWCHAR16ToUInt16 (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLWCHAR16ToInt32 (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLWCHAR16ToUInt32 (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLWCHAR16ToSingle (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLWCHAR16ToDouble (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLWCHAR16ToEnum (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	/// <summary>
	/// The WCHAR32 conversions end the same way, with no element read and null returned.
	/// </summary>
	internal unsafe static object APLWCHAR32ToByte (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLWCHAR32ToBoolean (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLWCHAR32ToInt16 (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLWCHAR32ToUInt16 (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLWCHAR32ToInt32 (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLWCHAR32ToUInt32 (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLWCHAR32ToSingle (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLWCHAR32ToDouble (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLWCHAR32ToEnum (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	/// <summary>
	/// Boolean sources headed for Char, Byte or String also get null back.
	/// </summary>
	internal unsafe static object APLBOOLToChar (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLBOOLToByte (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLBOOLToString (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	internal unsafe static object APLSINTToChar (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}

	/// <summary>
	/// As with APLSINTToChar just above, null is returned and the pocket is not examined.
	/// </summary>
	internal unsafe static object APLSINTToString (sTelsalinInterfaces * sdyalog, Pocket * p, int el, Type t) {
		Object ret= null;
		return ret;
	}
}
