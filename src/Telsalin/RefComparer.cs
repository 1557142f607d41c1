using System;
using System.Reflection;
using System.Collections;

namespace Telsalin
{
	/// <summary>
	/// This type is created at run time when we have objects
	/// declared as ByRef. It is being used to Re-Order the array
	/// supplied by the external caller using the sort operations
	/// defined on the objects referenced by the 'Ref' argument.
	/// 
	/// This is one of those cases of writeing such code at runtime
	/// appears as monumental overkill.
	/// </summary>
	class RefComparer :IComparer
	{
		/// <summary>
		/// Sorts indices into Refs. x and y are converted to int and used as positions in Refs.
		/// </summary>
		private Object [] Refs;
		private Object [] Pair;
		private MethodInfo LessThan;
		private MethodInfo GreaterThan;
		public RefComparer(Object[] refs, MethodInfo lt, MethodInfo gt)
		{
			Refs = refs;
			LessThan = lt;
			GreaterThan = gt;
			// The pair buffer is reused on every comparison, so one comparer must not be shared
			// between threads.
			Pair = new Object[2];
		}

		/// <summary>
		/// Returns 0 when neither operator reports true. The operators are invoked as static
		/// methods on the two referenced objects.
		/// </summary>
		public virtual int Compare(Object x, Object y)
		{
			int result = 0;
			Pair[0] = Refs[Convert.ToInt32(x)];
			Pair[1] = Refs[Convert.ToInt32(y)];
			/// Do the comparisons....
			if (Convert.ToInt32(LessThan.Invoke(null, Pair)) != 0)
			{
				result = -1;
			}
			else
			{
				if (Convert.ToInt32(GreaterThan.Invoke(null, Pair)) != 0)
				{
					result = 1;
				}
			}

			return result;
		}
	}
}
