using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Reflection;
using Telsalin;

internal partial class Module1
{
	/// <summary>
	/// The saved enumerator of an enumerable object (an enumerator stays itself); null for
	/// anything else.
	/// </summary>
	internal unsafe static void* _EnumeratorCreate(void* handle)
	{
		object o = GetSavedObject(handle);
		IEnumerator e = o is IEnumerator ? (IEnumerator)o : o is IEnumerable ? ((IEnumerable)o).GetEnumerator() : null;
		return SaveObject(e);
	}

	/// <summary>
	/// The .NET operator method for an interpreter function, by its character: dyadic or monadic.
	/// </summary>
	internal static string OperatorName(int fn, bool dyadic)
	{
		switch ((char)fn)
		{
			case '+': return dyadic ? "op_Addition" : "op_UnaryPlus";
			case '-': return dyadic ? "op_Subtraction" : "op_UnaryNegation";
			case '×': return dyadic ? "op_Multiply" : null;
			case '÷': return dyadic ? "op_Division" : null;
			case '|': return dyadic ? "op_Modulus" : null;
			case '=': return dyadic ? "op_Equality" : null;
			case '≠': return dyadic ? "op_Inequality" : null;
			case '<': return dyadic ? "op_LessThan" : null;
			case '>': return dyadic ? "op_GreaterThan" : null;
			case '≤': return dyadic ? "op_LessThanOrEqual" : null;
			case '≥': return dyadic ? "op_GreaterThanOrEqual" : null;
			case '∧': return dyadic ? "op_BitwiseAnd" : null;
			case '∨': return dyadic ? "op_BitwiseOr" : null;
			case '~': return dyadic ? null : "op_LogicalNot";
		}
		return null;
	}

	/// <summary>
	/// Runs the operator method named (or, with no name, the one for fn) that the operands' types
	/// define: the objects of hl and hr, a missing one taken from the value in *args. Null when
	/// neither type has such an operator for the two.
	/// </summary>
	internal unsafe static object _RunOperator(sTelsalinInterfaces* sdyalog, LOCALP* args, void* hl, void* hr, byte* name, int fn)
	{
		string op = name != null ? new string((sbyte*)name) : OperatorName(fn, true);
		object l = hl != null ? GetSavedObject(hl) : PockToObject(sdyalog, args->val);
		object r = hr != null ? GetSavedObject(hr) : PockToObject(sdyalog, args->val);
		MethodInfo m = FindOperator(op, l, r);
		if (m == null)
			return null;
		ParameterInfo[] ps = m.GetParameters();
		return m.Invoke(null, new object[] { FitTo(l, ps[0].ParameterType), FitTo(r, ps[1].ParameterType) });
	}

	/// <summary>
	/// The operator of that name on the type of either operand whose parameters take them both.
	/// </summary>
	internal static MethodInfo FindOperator(string op, params object[] operands)
	{
		foreach (object o in operands)
		{
			if (o == null || op == null) continue;
			foreach (MethodInfo m in o.GetType().GetMethods(BindingFlags.Public | BindingFlags.Static))
			{
				ParameterInfo[] ps = m.GetParameters();
				if (m.Name != op || ps.Length != operands.Length) continue;
				bool fits = true;
				for (int i = 0; i < ps.Length; i++)
					fits &= operands[i] != null && (ps[i].ParameterType.IsInstanceOfType(operands[i]) || operands[i].GetType().IsPrimitive && ps[i].ParameterType.IsPrimitive);
				if (fits) return m;
			}
		}
		return null;
	}

	/// <summary>
	/// Sorts the handles by their objects' own op_LessThan and op_GreaterThan, up or down. 0 when
	/// the objects' type has no such operators.
	/// </summary>
	internal unsafe static int _SortRefArray(sTelsalinInterfaces* sdyalog, void** handles, int len, int up)
	{
		object[] refs = new object[len];
		void*[] old = new void*[len];
		int[] order = new int[len];
		for (int i = 0; i < len; i++)
		{
			old[i] = handles[i];
			refs[i] = GetSavedObject(handles[i]);
			order[i] = i;
		}
		if (len == 0) return 1;
		MethodInfo lt = FindOperator("op_LessThan", refs[0], refs[0]), gt = FindOperator("op_GreaterThan", refs[0], refs[0]);
		if (lt == null || gt == null) return 0;
		try
		{
			Array.Sort(order, new RefComparer(refs, lt, gt));
		}
		catch (Exception e)
		{
			_DisplayException(sdyalog, e.InnerException ?? e, 0);
			return 0;
		}
		for (int i = 0; i < len; i++)
			handles[i] = old[order[up != 0 ? i : len - 1 - i]];
		return 1;
	}

	/// <summary>
	/// The rows of a DataTable as a matrix in *data, DBNull as the null reference; with 1 in
	/// *flags the column names come first, as a row of their own. The number of rows.
	/// </summary>
	internal unsafe static int _GetDataTableContents(sTelsalinInterfaces* sdyalog, void* handle, LOCALP* data, LOCALP* flags)
	{
		DataTable t = (DataTable)GetSavedObject(handle);
		int names = flags != null && flags->val != null ? nthint(flags->val, 0, 0) : 0;
		object[,] m = new object[t.Rows.Count + names, t.Columns.Count];
		for (int c = 0; c < t.Columns.Count; c++)
		{
			if (names != 0) m[0, c] = t.Columns[c].ColumnName;
			for (int r = 0; r < t.Rows.Count; r++)
				m[r + names, c] = t.Rows[r].IsNull(c) ? null : t.Rows[r][c];
		}
		*(Pocket**)data = ObjectToPock(sdyalog, m);
		return t.Rows.Count;
	}

	/// <summary>
	/// Adds the rows of the matrix in *data to a DataTable, each value made to fit its column and
	/// the null reference as DBNull; with 1 in *flags the rows there are removed first. The number
	/// of rows added.
	/// </summary>
	internal unsafe static int _SetDataTableContents(sTelsalinInterfaces* sdyalog, void* handle, LOCALP* data, LOCALP* flags)
	{
		DataTable t = (DataTable)GetSavedObject(handle);
		if (flags != null && flags->val != null && nthint(flags->val, 0, 0) != 0) t.Rows.Clear();
		Array m = (Array)PockToObject(sdyalog, data->val);
		int rows = m.Rank == 2 ? m.GetLength(0) : 0, r = 0;
		try
		{
			for (; r < rows; r++)
			{
				object[] values = new object[t.Columns.Count];
				for (int c = 0; c < values.Length; c++)
				{
					object v = m.GetValue(r, c);
					values[c] = v == null ? DBNull.Value : FitTo(v, t.Columns[c].DataType);
				}
				t.Rows.Add(values);
			}
		}
		catch (Exception e)
		{
			_DisplayException(sdyalog, e, 0);
		}
		return r;
	}

	/// <summary>
	/// Section n of the .NET stack of this thread, innermost first: the frames from one entry of
	/// the interpreter into the bridge (a slot's wrapper) to the next, as text. Null when there
	/// is no such section.
	/// </summary>
	internal unsafe static Pocket* _GetNthStackSection(sTelsalinInterfaces* sdyalog, int n)
	{
		ArrayList section = new ArrayList();
		foreach (StackFrame f in new StackTrace(1).GetFrames())
		{
			MethodBase m = f.GetMethod();
			if (m == null) continue;
			if (n == 0) section.Add(m.DeclaringType + "." + m.Name);
			if (m.DeclaringType == typeof(ToTelsalinDelegates) && n-- == 0) break;
		}
		return n > 0 || section.Count == 0 ? null : ObjectToPock(sdyalog, section.ToArray(typeof(string)));
	}
}

public partial class ToTelsalinDelegates
{
	/// <summary>
	/// The dyadic interpreter function fn applied through the operands' .NET operator: enum flags
	/// combined by ∨, comparisons and the rest; the result in *res. 1, or 0 when there is none.
	/// </summary>
	public unsafe int RunOperator(sTelsalinInterfaces* sdyalog, LOCALP* args, void* hl, void* hr, LOCALP* res, int fn)
	{
		if ((char)fn == '∨' && Module1.AddEnum(sdyalog, args, hl, hr, res) != 0) return 1;
		byte* name = Module1.StringToHGlobal(Module1.OperatorName(fn, true) ?? "");
		int result = "=≠<>≤≥".IndexOf((char)fn) >= 0 ? Module1.RunBoolOperator(sdyalog, args, hl, hr, res, name, fn) : Module1.RunBinaryOperator(sdyalog, args, hl, hr, res, name, fn);
		Module1.FreeHGlobal(name);
		return result;
	}

	/// <summary>
	/// The monadic interpreter function fn applied through the operand's .NET operator; the
	/// result in *args. 1, or 0 when there is none.
	/// </summary>
	public unsafe int RunmOperator(sTelsalinInterfaces* sdyalog, LOCALP* args, void* hr, int fn)
	{
		object r = Module1.GetSavedObject(hr);
		MethodInfo m = Module1.FindOperator(Module1.OperatorName(fn, false), r);
		if (m == null) return 0;
		*(Pocket**)args = Module1.ObjectToPock(sdyalog, m.Invoke(null, new object[] { r }));
		return 1;
	}
}
