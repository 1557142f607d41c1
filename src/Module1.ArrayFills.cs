using System;

	// Pocket support functions
	//

partial class Module1
{
	// Fill a preallocated array with the elements of a Pocket, converted to the array's element type.
	internal static unsafe void APLWCHAR8FillArrayChar
		   (
			sTelsalinInterfaces *sdyalog,	// ref to interface struct
			Pocket *p,			// ref to Pocket
			System.Type t,		// null type if no type requested
			Array array)		// preallocated native array of proper size
	{
		int []idx = null;
		int cx;
		uint i;
		int j, rr;
		uint r;
		byte *data_ptr;	// points to copy of data in p->Values[]
		int []nar_dims = null;  // copy of nar->Dims[PO_RANK]

		// The data starts after an 8-byte header and one int per axis. For example, a rank-2
		// pocket's data begins at byte 8 + 2*4 = 16.
		data_ptr = (byte *)p + 8 + PO_RANK(p) * sizeof(int);

	char cW;
		r = Bound(p);
		rr = PO_RANK(p); nar_dims = new int[rr]; idx = new int[rr];
		for (j=0; j<rr; j++) { nar_dims[j] = PO_DIMS(p,j); idx[j] = 0; }
		
		// Elements are written in row-major order, with the last axis varying fastest. This
		// matches the order the data is stored in. If r is 0, nothing is written and the array is
		// left as allocated.
		for (i=0; i < r; i++) {
			// The type is tested for every element, so one pocket always takes the same branch
			// throughout. A token pocket holds element pointers in the int slots that follow the
			// dims, at slot rank+i. data_ptr is not advanced in this branch.
			if (PO_TYPE(p)==PO_TOK) {		// pocket is really token
				Pocket *tp = PO_N(p, PO_RANK(p)+(int)i);
				// Each nested item is converted on its own. The value returned must be storable in
				// the array's element type, or SetValue throws.
				array.SetValue(PockToType(sdyalog, tp, -1, ElementTypeOf(t, p)), idx);	// parameter: token and rank
			} else if (PO_TYPE(p)==PO_BOOL) {  // pocket is boolean
				// Booleans are read through nthint by element number rather than through data_ptr,
				// so data_ptr stays put. Any nonzero value becomes 1.
				cW = ((0!=nthint(p, (int)i, 0))?(char)1:(char)0);
				array.SetValue(cW, idx);
			} else {				// assume pocket is char
				// Each byte widens to a char in the range 0 to 255, one byte per element.
				cW = (char)*data_ptr++;
				array.SetValue(cW, idx);
			} if (i < r-1) {
				// Odometer step: bump the last axis, then carry leftward. With dims 2x3, [0,2]
				// becomes [0,3], then carries to [1,0].
				idx[rr-1]++;
				for (cx=rr-1; cx >= 0; cx--)
				if (idx[cx] >= nar_dims[cx]) {
					idx[cx-1]++;
					idx[cx] = 0;
				}
			}
		}
	}

/// <summary>
/// Same walk as the 8-bit version, but each data element is 2 bytes and maps directly to one char.
/// </summary>
internal static unsafe void APLWCHAR16FillArrayChar
		   (
			sTelsalinInterfaces *sdyalog,	// ref to interface struct
			Pocket *p,			// ref to Pocket
			System.Type t,		// null type if no type requested
			Array array)		// preallocated native array of proper size
	{
		int []idx = null;
		int cx;
		uint i;
		int j, rr;
		uint r;
		ushort *data_ptr;	// points to copy of data in p->Values[]
		int []nar_dims = null;  // copy of nar->Dims[PO_RANK]

		data_ptr = (ushort *)((byte *)p + 8 + PO_RANK(p) * sizeof(int));

	char cW;
		r = Bound(p);
		rr = PO_RANK(p); nar_dims = new int[rr]; idx = new int[rr];
		for (j=0; j<rr; j++) { nar_dims[j] = PO_DIMS(p,j); idx[j] = 0; }
		
		for (i=0; i < r; i++) {
			if (PO_TYPE(p)==PO_TOK) {		// pocket is really token
				Pocket *tp = PO_N(p, PO_RANK(p)+(int)i);
				array.SetValue(PockToType(sdyalog, tp, -1, ElementTypeOf(t, p)), idx);	// parameter: token and rank
			} else if (PO_TYPE(p)==PO_BOOL) {  // pocket is boolean
				cW = ((0!=nthint(p, (int)i, 0))?(char)1:(char)0);
				array.SetValue(cW, idx);
			} else {				// assume pocket is short
				// A 16-bit unit maps to char unchanged, so surrogate halves pass through one per
				// element.
				cW = (char)*data_ptr++;
				array.SetValue(cW, idx);
			} if (i < r-1) {
				idx[rr-1]++;
				for (cx=rr-1; cx >= 0; cx--)
				if (idx[cx] >= nar_dims[cx]) {
					idx[cx-1]++;
					idx[cx] = 0;
				}
			}
		}
	}

/// <summary>
/// Same walk, with 4-byte data elements narrowed to char.
/// </summary>
internal static unsafe void APLWCHAR32FillArrayChar
		   (
			sTelsalinInterfaces *sdyalog,	// ref to interface struct
			Pocket *p,			// ref to Pocket
			System.Type t,		// null type if no type requested
			Array array)		// preallocated native array of proper size
	{
		int []idx = null;
		int cx;
		uint i;
		int j, rr;
		uint r;
		uint *data_ptr;	// points to copy of data in p->Values[]
		int []nar_dims = null;  // copy of nar->Dims[PO_RANK]

		data_ptr = (uint *)((byte *)p + 8 + PO_RANK(p) * sizeof(int));

	char cW;
		r = Bound(p);
		rr = PO_RANK(p); nar_dims = new int[rr]; idx = new int[rr];
		for (j=0; j<rr; j++) { nar_dims[j] = PO_DIMS(p,j); idx[j] = 0; }
		
		for (i=0; i < r; i++) {
			if (PO_TYPE(p)==PO_TOK) {		// pocket is really token
				Pocket *tp = PO_N(p, PO_RANK(p)+(int)i);
				array.SetValue(PockToType(sdyalog, tp, -1, ElementTypeOf(t, p)), idx);	// parameter: token and rank
			} else if (PO_TYPE(p)==PO_BOOL) {  // pocket is boolean
				cW = ((0!=nthint(p, (int)i, 0))?(char)1:(char)0);
				array.SetValue(cW, idx);
			} else {				// assume pocket is int
				// Only the low 16 bits are kept. For example, 0x1F600 becomes 0xF600.
				cW = (char)(ushort)*data_ptr++;
				array.SetValue(cW, idx);
			} if (i < r-1) {
				idx[rr-1]++;
				for (cx=rr-1; cx >= 0; cx--)
				if (idx[cx] >= nar_dims[cx]) {
					idx[cx-1]++;
					idx[cx] = 0;
				}
			}
		}
	}


/// <summary>
/// Reads 1-byte signed data into a byte array.
/// </summary>
internal static unsafe void APLSINTFillArrayByte
		   (
			sTelsalinInterfaces *sdyalog,	// ref to interface struct
			Pocket *p,			// ref to Pocket
			System.Type t,		// null type if no type requested
			Array array)		// preallocated native array of proper size
	{
		int []idx = null;
		int cx;
		uint i;
		int j, rr;
		uint r;
		sbyte *data_ptr;	// points to copy of data in p->Values[]
		int []nar_dims = null;  // copy of nar->Dims[PO_RANK]

		data_ptr = (sbyte *)((byte *)p + 8 + PO_RANK(p) * sizeof(int));

	byte cB;
		r = Bound(p);
		rr = PO_RANK(p); nar_dims = new int[rr]; idx = new int[rr];
		for (j=0; j<rr; j++) { nar_dims[j] = PO_DIMS(p,j); idx[j] = 0; }
		
		for (i=0; i < r; i++) {
			if (PO_TYPE(p)==PO_TOK) {		// pocket is really token
				Pocket *tp = PO_N(p, PO_RANK(p)+(int)i);
				array.SetValue(PockToType(sdyalog, tp, -1, ElementTypeOf(t, p)), idx);	// parameter: token and rank
			} else if (PO_TYPE(p)==PO_BOOL) {  // pocket is boolean
				cB = ((0!=nthint(p, (int)i, 0))?(byte)1:(byte)0);
				array.SetValue(cB, idx);
			} else {				// assume pocket is 1-byte integer
				// The signed byte is reinterpreted, so -1 becomes 255 and -128 becomes 128.
				cB = ((byte)*data_ptr++);
				array.SetValue(cB, idx);
			} if (i < r-1) {
				idx[rr-1]++;
				for (cx=rr-1; cx >= 0; cx--)
				if (idx[cx] >= nar_dims[cx]) {
					idx[cx-1]++;
					idx[cx] = 0;
				}
			}
		}
	}

/// <summary>
/// Reads 1-byte signed data into a short array.
/// </summary>
internal static unsafe void APLSINTFillArrayInt16
		   (
			sTelsalinInterfaces *sdyalog,	// ref to interface struct
			Pocket *p,			// ref to Pocket
			System.Type t,		// null type if no type requested
			Array array)		// preallocated native array of proper size
	{
		int []idx = null;
		int cx;
		uint i;
		int j, rr;
		uint r;
		sbyte *data_ptr;	// points to copy of data in p->Values[]
		int []nar_dims = null;  // copy of nar->Dims[PO_RANK]

		data_ptr = (sbyte *)((byte *)p + 8 + PO_RANK(p) * sizeof(int));

	short cS;
		r = Bound(p);
		rr = PO_RANK(p); nar_dims = new int[rr]; idx = new int[rr];
		for (j=0; j<rr; j++) { nar_dims[j] = PO_DIMS(p,j); idx[j] = 0; }
		
		for (i=0; i < r; i++) {
			if (PO_TYPE(p)==PO_TOK) {		// pocket is really token
				Pocket *tp = PO_N(p, PO_RANK(p)+(int)i);
				array.SetValue(PockToType(sdyalog, tp, -1, ElementTypeOf(t, p)), idx);	// parameter: token and rank
			} else if (PO_TYPE(p)==PO_BOOL) {  // pocket is boolean
				cS = ((0!=nthint(p, (int)i, 0))?(short)1:(short)0);
				array.SetValue(cS, idx);
			} else {				// assume pocket is 1-byte integer
				// Sign-extends, so -1 stays -1.
				cS = ((short)*data_ptr++);
				array.SetValue(cS, idx);
			} if (i < r-1) {
				idx[rr-1]++;
				for (cx=rr-1; cx >= 0; cx--)
				if (idx[cx] >= nar_dims[cx]) {
					idx[cx-1]++;
					idx[cx] = 0;
				}
			}
		}
	}

/// <summary>
/// Reads 1-byte data into a ushort array. Note that data_ptr is byte here, not sbyte.
/// </summary>
internal static unsafe void APLSINTFillArrayUInt16
		   (
			sTelsalinInterfaces *sdyalog,	// ref to interface struct
			Pocket *p,			// ref to Pocket
			System.Type t,		// null type if no type requested
			Array array)		// preallocated native array of proper size
	{
		int []idx = null;
		int cx;
		uint i;
		int j, rr;
		uint r;
		byte *data_ptr;	// points to copy of data in p->Values[]
		int []nar_dims = null;  // copy of nar->Dims[PO_RANK]

		data_ptr = (byte *)p + 8 + PO_RANK(p) * sizeof(int);

	ushort cU;
		r = Bound(p);
		rr = PO_RANK(p); nar_dims = new int[rr]; idx = new int[rr];
		for (j=0; j<rr; j++) { nar_dims[j] = PO_DIMS(p,j); idx[j] = 0; }
		
		for (i=0; i < r; i++) {
			if (PO_TYPE(p)==PO_TOK) {		// pocket is really token
				Pocket *tp = PO_N(p, PO_RANK(p)+(int)i);
				array.SetValue(PockToType(sdyalog, tp, -1, ElementTypeOf(t, p)), idx);	// parameter: token and rank
			} else if (PO_TYPE(p)==PO_BOOL) {  // pocket is boolean
				cU = ((0!=nthint(p, (int)i, 0))?(ushort)1:(ushort)0);
				array.SetValue(cU, idx);
			} else {				// assume pocket is 1-byte integer
				// Because the byte is read unsigned, results range from 0 to 255. For example, a
				// stored -1 gives 255, not 65535.
				cU = ((ushort)*data_ptr++);
				array.SetValue(cU, idx);
			} if (i < r-1) {
				idx[rr-1]++;
				for (cx=rr-1; cx >= 0; cx--)
				if (idx[cx] >= nar_dims[cx]) {
					idx[cx-1]++;
					idx[cx] = 0;
				}
			}
		}
	}

/// <summary>
/// Reads 1-byte signed data into an int array.
/// </summary>
internal static unsafe void APLSINTFillArrayInt32
		   (
			sTelsalinInterfaces *sdyalog,	// ref to interface struct
			Pocket *p,			// ref to Pocket
			System.Type t,		// null type if no type requested
			Array array)		// preallocated native array of proper size
	{
		int []idx = null;
		int cx;
		uint i;
		int j, rr;
		uint r;
		sbyte *data_ptr;	// points to copy of data in p->Values[]
		int []nar_dims = null;  // copy of nar->Dims[PO_RANK]

		data_ptr = (sbyte *)((byte *)p + 8 + PO_RANK(p) * sizeof(int));

	int cI;
		r = Bound(p);
		rr = PO_RANK(p); nar_dims = new int[rr]; idx = new int[rr];
		for (j=0; j<rr; j++) { nar_dims[j] = PO_DIMS(p,j); idx[j] = 0; }
		
		for (i=0; i < r; i++) {
			if (PO_TYPE(p)==PO_TOK) {		// pocket is really token
				Pocket *tp = PO_N(p, PO_RANK(p)+(int)i);
				array.SetValue(PockToType(sdyalog, tp, -1, ElementTypeOf(t, p)), idx);	// parameter: token and rank
			} else if (PO_TYPE(p)==PO_BOOL) {  // pocket is boolean
				cI = ((0!=nthint(p, (int)i, 0))?1:0);
				array.SetValue(cI, idx);
			} else {				// assume pocket is 1-byte integer
				// Sign-extends, so -5 stays -5.
				cI = ((int)*data_ptr++);
				array.SetValue(cI, idx);
			} if (i < r-1) {
				idx[rr-1]++;
				for (cx=rr-1; cx >= 0; cx--)
				if (idx[cx] >= nar_dims[cx]) {
					idx[cx-1]++;
					idx[cx] = 0;
				}
			}
		}
	}

/// <summary>
/// Reads 1-byte data as unsigned into a uint array.
/// </summary>
internal static unsafe void APLSINTFillArrayUInt32
		   (
			sTelsalinInterfaces *sdyalog,	// ref to interface struct
			Pocket *p,			// ref to Pocket
			System.Type t,		// null type if no type requested
			Array array)		// preallocated native array of proper size
	{
		int []idx = null;
		int cx;
		uint i;
		int j, rr;
		uint r;
		byte *data_ptr;	// points to copy of data in p->Values[]
		int []nar_dims = null;  // copy of nar->Dims[PO_RANK]

		data_ptr = (byte *)p + 8 + PO_RANK(p) * sizeof(int);

	uint cU;
		r = Bound(p);
		rr = PO_RANK(p); nar_dims = new int[rr]; idx = new int[rr];
		for (j=0; j<rr; j++) { nar_dims[j] = PO_DIMS(p,j); idx[j] = 0; }
		
		for (i=0; i < r; i++) {
			if (PO_TYPE(p)==PO_TOK) {		// pocket is really token
				Pocket *tp = PO_N(p, PO_RANK(p)+(int)i);
				array.SetValue(PockToType(sdyalog, tp, -1, ElementTypeOf(t, p)), idx);	// parameter: token and rank
			} else if (PO_TYPE(p)==PO_BOOL) {  // pocket is boolean
				cU = ((0!=nthint(p, (int)i, 0))?1U:0U);
				array.SetValue(cU, idx);
			} else {				// assume pocket is 1-byte integer
				// Results range from 0 to 255. A stored -1 gives 255.
				cU = ((uint)*data_ptr++);
				array.SetValue(cU, idx);
			} if (i < r-1) {
				idx[rr-1]++;
				for (cx=rr-1; cx >= 0; cx--)
				if (idx[cx] >= nar_dims[cx]) {
					idx[cx-1]++;
					idx[cx] = 0;
				}
			}
		}
	}

/// <summary>
/// Reads 1-byte signed data into a double array.
/// </summary>
internal static unsafe void APLSINTFillArrayDouble
		   (
			sTelsalinInterfaces *sdyalog,	// ref to interface struct
			Pocket *p,			// ref to Pocket
			System.Type t,		// null type if no type requested
			Array array)		// preallocated native array of proper size
	{
		int []idx = null;
		int cx;
		uint i;
		int j, rr;
		uint r;
		sbyte *data_ptr;	// points to copy of data in p->Values[]
		int []nar_dims = null;  // copy of nar->Dims[PO_RANK]

		data_ptr = (sbyte *)((byte *)p + 8 + PO_RANK(p) * sizeof(int));

	double cD;
		r = Bound(p);
		rr = PO_RANK(p); nar_dims = new int[rr]; idx = new int[rr];
		for (j=0; j<rr; j++) { nar_dims[j] = PO_DIMS(p,j); idx[j] = 0; }
		
		for (i=0; i < r; i++) {
			if (PO_TYPE(p)==PO_TOK) {		// pocket is really token
				Pocket *tp = PO_N(p, PO_RANK(p)+(int)i);
				array.SetValue(PockToType(sdyalog, tp, -1, ElementTypeOf(t, p)), idx);	// parameter: token and rank
			} else if (PO_TYPE(p)==PO_BOOL) {  // pocket is boolean
				cD = ((0!=nthint(p, (int)i, 0))?1.0:0.0);
				array.SetValue(cD, idx);
			} else {				// assume pocket is 1-byte integer
				// Sign-extends, and the result is exact, so -128 becomes -128.0.
				cD = ((double)*data_ptr++);
				array.SetValue(cD, idx);
			} if (i < r-1) {
				idx[rr-1]++;
				for (cx=rr-1; cx >= 0; cx--)
				if (idx[cx] >= nar_dims[cx]) {
					idx[cx-1]++;
					idx[cx] = 0;
				}
			}
		}
	}

/// <summary>
/// Reads 1-byte signed data into a float array. Every value from -128 to 127 is exact in float.
/// </summary>
internal static unsafe void APLSINTFillArraySingle
		   (
			sTelsalinInterfaces *sdyalog,	// ref to interface struct
			Pocket *p,			// ref to Pocket
			System.Type t,		// null type if no type requested
			Array array)		// preallocated native array of proper size
	{
		int []idx = null;
		int cx;
		uint i;
		int j, rr;
		uint r;
		sbyte *data_ptr;	// points to copy of data in p->Values[]
		int []nar_dims = null;  // copy of nar->Dims[PO_RANK]

		data_ptr = (sbyte *)((byte *)p + 8 + PO_RANK(p) * sizeof(int));

	float cF;
		r = Bound(p);
		rr = PO_RANK(p); nar_dims = new int[rr]; idx = new int[rr];
		for (j=0; j<rr; j++) { nar_dims[j] = PO_DIMS(p,j); idx[j] = 0; }
		
		for (i=0; i < r; i++) {
			if (PO_TYPE(p)==PO_TOK) {		// pocket is really token
				Pocket *tp = PO_N(p, PO_RANK(p)+(int)i);
				array.SetValue(PockToType(sdyalog, tp, -1, ElementTypeOf(t, p)), idx);	// parameter: token and rank
			} else if (PO_TYPE(p)==PO_BOOL) {  // pocket is boolean
				cF = ((0!=nthint(p, (int)i, 0))?1.0F:0.0F);
				array.SetValue(cF, idx);
			} else {				// assume pocket is 1-byte integer
				cF = ((float)*data_ptr++);
				array.SetValue(cF, idx);
			} if (i < r-1) {
				idx[rr-1]++;
				for (cx=rr-1; cx >= 0; cx--)
				if (idx[cx] >= nar_dims[cx]) {
					idx[cx-1]++;
					idx[cx] = 0;
				}
			}
		}
	}
/// <summary>
/// Reads 2-byte signed data into a byte array.
/// </summary>
internal static unsafe void APLINTGFillArrayByte
		   (
			sTelsalinInterfaces *sdyalog,	// ref to interface struct
			Pocket *p,			// ref to Pocket
			System.Type t,		// null type if no type requested
			Array array)		// preallocated native array of proper size
	{
		int []idx = null;
		int cx;
		uint i;
		int j, rr;
		uint r;
		short *data_ptr;	// points to copy of data in p->Values[]
		int []nar_dims = null;  // copy of nar->Dims[PO_RANK]

		data_ptr = (short *)((byte *)p + 8 + PO_RANK(p) * sizeof(int));

	byte cB;
		r = Bound(p);
		rr = PO_RANK(p); nar_dims = new int[rr]; idx = new int[rr];
		for (j=0; j<rr; j++) { nar_dims[j] = PO_DIMS(p,j); idx[j] = 0; }
		
		for (i=0; i < r; i++) {
			if (PO_TYPE(p)==PO_TOK) {		// pocket is really token
				Pocket *tp = PO_N(p, PO_RANK(p)+(int)i);
				array.SetValue(PockToType(sdyalog, tp, -1, ElementTypeOf(t, p)), idx);	// parameter: token and rank
			} else if (PO_TYPE(p)==PO_BOOL) {  // pocket is boolean
				cB = ((0!=nthint(p, (int)i, 0))?(byte)1:(byte)0);
				array.SetValue(cB, idx);
			} else {				// assume pocket is 2-byte integer
				// Only the low 8 bits are kept. For example, 300 becomes 44 and -1 becomes 255.
				cB = ((byte)*data_ptr++);
				array.SetValue(cB, idx);
			} if (i < r-1) {
				idx[rr-1]++;
				for (cx=rr-1; cx >= 0; cx--)
				if (idx[cx] >= nar_dims[cx]) {
					idx[cx-1]++;
					idx[cx] = 0;
				}
			}
		}
	}

/// <summary>
/// Reads 2-byte signed data into a short array with no change in value.
/// </summary>
internal static unsafe void APLINTGFillArrayInt16
		   (
			sTelsalinInterfaces *sdyalog,	// ref to interface struct
			Pocket *p,			// ref to Pocket
			System.Type t,		// null type if no type requested
			Array array)		// preallocated native array of proper size
	{
		int []idx = null;
		int cx;
		uint i;
		int j, rr;
		uint r;
		short *data_ptr;	// points to copy of data in p->Values[]
		int []nar_dims = null;  // copy of nar->Dims[PO_RANK]

		data_ptr = (short *)((byte *)p + 8 + PO_RANK(p) * sizeof(int));

	short cS;
		r = Bound(p);
		rr = PO_RANK(p); nar_dims = new int[rr]; idx = new int[rr];
		for (j=0; j<rr; j++) { nar_dims[j] = PO_DIMS(p,j); idx[j] = 0; }
		
		for (i=0; i < r; i++) {
			if (PO_TYPE(p)==PO_TOK) {		// pocket is really token
				Pocket *tp = PO_N(p, PO_RANK(p)+(int)i);
				array.SetValue(PockToType(sdyalog, tp, -1, ElementTypeOf(t, p)), idx);	// parameter: token and rank
			} else if (PO_TYPE(p)==PO_BOOL) {  // pocket is boolean
				cS = ((0!=nthint(p, (int)i, 0))?(short)1:(short)0);
				array.SetValue(cS, idx);
			} else {				// assume pocket is 2-byte integer
				cS = ((short)*data_ptr++);
				array.SetValue(cS, idx);
			} if (i < r-1) {
				idx[rr-1]++;
				for (cx=rr-1; cx >= 0; cx--)
				if (idx[cx] >= nar_dims[cx]) {
					idx[cx-1]++;
					idx[cx] = 0;
				}
			}
		}
	}

/// <summary>
/// Reads 2-byte data as unsigned into a ushort array.
/// </summary>
internal static unsafe void APLINTGFillArrayUInt16
		   (
			sTelsalinInterfaces *sdyalog,	// ref to interface struct
			Pocket *p,			// ref to Pocket
			System.Type t,		// null type if no type requested
			Array array)		// preallocated native array of proper size
	{
		int []idx = null;
		int cx;
		uint i;
		int j, rr;
		uint r;
		ushort *data_ptr;	// points to copy of data in p->Values[]
		int []nar_dims = null;  // copy of nar->Dims[PO_RANK]

		data_ptr = (ushort *)((byte *)p + 8 + PO_RANK(p) * sizeof(int));

	ushort cU;
		r = Bound(p);
		rr = PO_RANK(p); nar_dims = new int[rr]; idx = new int[rr];
		for (j=0; j<rr; j++) { nar_dims[j] = PO_DIMS(p,j); idx[j] = 0; }
		
		for (i=0; i < r; i++) {
			if (PO_TYPE(p)==PO_TOK) {		// pocket is really token
				Pocket *tp = PO_N(p, PO_RANK(p)+(int)i);
				array.SetValue(PockToType(sdyalog, tp, -1, ElementTypeOf(t, p)), idx);	// parameter: token and rank
			} else if (PO_TYPE(p)==PO_BOOL) {  // pocket is boolean
				cU = ((0!=nthint(p, (int)i, 0))?(ushort)1:(ushort)0);
				array.SetValue(cU, idx);
			} else {				// assume pocket is 2-byte integer
				// The bits are kept as they are, so -1 becomes 65535.
				cU = ((ushort)*data_ptr++);
				array.SetValue(cU, idx);
			} if (i < r-1) {
				idx[rr-1]++;
				for (cx=rr-1; cx >= 0; cx--)
				if (idx[cx] >= nar_dims[cx]) {
					idx[cx-1]++;
					idx[cx] = 0;
				}
			}
		}
	}

/// <summary>
/// Reads 2-byte signed data into an int array.
/// </summary>
internal static unsafe void APLINTGFillArrayInt32
		   (
			sTelsalinInterfaces *sdyalog,	// ref to interface struct
			Pocket *p,			// ref to Pocket
			System.Type t,		// null type if no type requested
			Array array)		// preallocated native array of proper size
	{
		int []idx = null;
		int cx;
		uint i;
		int j, rr;
		uint r;
		short *data_ptr;	// points to copy of data in p->Values[]
		int []nar_dims = null;  // copy of nar->Dims[PO_RANK]

		data_ptr = (short *)((byte *)p + 8 + PO_RANK(p) * sizeof(int));

	int cI;
		r = Bound(p);
		rr = PO_RANK(p); nar_dims = new int[rr]; idx = new int[rr];
		for (j=0; j<rr; j++) { nar_dims[j] = PO_DIMS(p,j); idx[j] = 0; }
		
		for (i=0; i < r; i++) {
			if (PO_TYPE(p)==PO_TOK) {		// pocket is really token
				Pocket *tp = PO_N(p, PO_RANK(p)+(int)i);
				array.SetValue(PockToType(sdyalog, tp, -1, ElementTypeOf(t, p)), idx);	// parameter: token and rank
			} else if (PO_TYPE(p)==PO_BOOL) {  // pocket is boolean
				cI = ((0!=nthint(p, (int)i, 0))?1:0);
				array.SetValue(cI, idx);
			} else {				// assume pocket is 2-byte integer
				// Sign-extends, so -1 stays -1 and 32767 stays 32767.
				cI = ((int)*data_ptr++);
				array.SetValue(cI, idx);
			} if (i < r-1) {
				idx[rr-1]++;
				for (cx=rr-1; cx >= 0; cx--)
				if (idx[cx] >= nar_dims[cx]) {
					idx[cx-1]++;
					idx[cx] = 0;
				}
			}
		}
	}

/// <summary>
/// Reads 2-byte data through a ushort pointer into a uint array.
/// </summary>
internal static unsafe void APLINTGFillArrayUInt32
		   (
			sTelsalinInterfaces *sdyalog,	// ref to interface struct
			Pocket *p,			// ref to Pocket
			System.Type t,		// null type if no type requested
			Array array)		// preallocated native array of proper size
	{
		int []idx = null;
		int cx;
		uint i;
		int j, rr;
		uint r;
		ushort *data_ptr;	// points to copy of data in p->Values[]
		int []nar_dims = null;  // copy of nar->Dims[PO_RANK]

		data_ptr = (ushort *)((byte *)p + 8 + PO_RANK(p) * sizeof(int));

	uint cU;
		r = Bound(p);
		rr = PO_RANK(p); nar_dims = new int[rr]; idx = new int[rr];
		for (j=0; j<rr; j++) { nar_dims[j] = PO_DIMS(p,j); idx[j] = 0; }
		
		for (i=0; i < r; i++) {
			if (PO_TYPE(p)==PO_TOK) {		// pocket is really token
				Pocket *tp = PO_N(p, PO_RANK(p)+(int)i);
				array.SetValue(PockToType(sdyalog, tp, -1, ElementTypeOf(t, p)), idx);	// parameter: token and rank
			} else if (PO_TYPE(p)==PO_BOOL) {  // pocket is boolean
				cU = ((0!=nthint(p, (int)i, 0))?1U:0U);
				array.SetValue(cU, idx);
			} else {				// assume pocket is 2-byte integer
				// Because the value is read unsigned, results range from 0 to 65535. For example,
				// a stored -1 gives 65535.
				cU = ((uint)*data_ptr++);
				array.SetValue(cU, idx);
			} if (i < r-1) {
				idx[rr-1]++;
				for (cx=rr-1; cx >= 0; cx--)
				if (idx[cx] >= nar_dims[cx]) {
					idx[cx-1]++;
					idx[cx] = 0;
				}
			}
		}
	}

/// <summary>
/// Reads 2-byte signed data into a double array. The values are exact after sign extension.
/// </summary>
internal static unsafe void APLINTGFillArrayDouble
		   (
			sTelsalinInterfaces *sdyalog,	// ref to interface struct
			Pocket *p,			// ref to Pocket
			System.Type t,		// null type if no type requested
			Array array)		// preallocated native array of proper size
	{
		int []idx = null;
		int cx;
		uint i;
		int j, rr;
		uint r;
		short *data_ptr;	// points to copy of data in p->Values[]
		int []nar_dims = null;  // copy of nar->Dims[PO_RANK]

		data_ptr = (short *)((byte *)p + 8 + PO_RANK(p) * sizeof(int));

	double cD;
		r = Bound(p);
		rr = PO_RANK(p); nar_dims = new int[rr]; idx = new int[rr];
		for (j=0; j<rr; j++) { nar_dims[j] = PO_DIMS(p,j); idx[j] = 0; }
		
		for (i=0; i < r; i++) {
			if (PO_TYPE(p)==PO_TOK) {		// pocket is really token
				Pocket *tp = PO_N(p, PO_RANK(p)+(int)i);
				array.SetValue(PockToType(sdyalog, tp, -1, ElementTypeOf(t, p)), idx);	// parameter: token and rank
			} else if (PO_TYPE(p)==PO_BOOL) {  // pocket is boolean
				cD = ((0!=nthint(p, (int)i, 0))?1.0:0.0);
				array.SetValue(cD, idx);
			} else {				// assume pocket is 2-byte integer
				cD = ((double)*data_ptr++);
				array.SetValue(cD, idx);
			} if (i < r-1) {
				idx[rr-1]++;
				for (cx=rr-1; cx >= 0; cx--)
				if (idx[cx] >= nar_dims[cx]) {
					idx[cx-1]++;
					idx[cx] = 0;
				}
			}
		}
	}

// Pocket header: the word at offset 4 holds the rank (bits 4..7) and the type (bits 8..11);
// the dimensions follow at offset 8, one int each, then the data.
	private const int PO_BOOL = 1;
	/// <summary>
	/// Type codes compared against the type field returned by PO_TYPE. Anything other than these
	/// two takes the plain-data branch of each fill routine.
	/// </summary>
	private const int PO_TOK = 6;

	/// <summary>
	/// The 4-bit mask limits rank to the range 0 to 15. A rank of 0 gives empty idx and dims
	/// arrays.
	/// </summary>
	private static unsafe int PO_RANK(Pocket *p) { return p->Type.NDIM; }

	/// <summary>
	/// The 4-bit mask gives type codes from 0 to 15.
	/// </summary>
	private static unsafe int PO_TYPE(Pocket *p) { return p->Type.ATYP; }

	/// <summary>
	/// Axis j's length is stored at int slot j after the header. For example, axis 1 is at byte 12.
	/// </summary>
	private static unsafe int PO_DIMS(Pocket *p, int j) { return *(int *)((byte *)p + 8 + j * sizeof(int)); }

	/// <summary>
	/// Reads a 32-bit int slot counted from the dims and treats it as a Pocket address. Slot n uses
	/// the same offset formula as PO_DIMS.
	/// </summary>
	private static unsafe Pocket *PO_N(Pocket *p, int n) { return (Pocket *)*(int *)((byte *)p + 8 + n * sizeof(int)); }
}
