using System;

namespace Telsalin
{
	/// <summary>
	/// Raised when arguments passed by reference cannot be handled.
	/// </summary>
	public class ByRefException : Exception
	{
		/// <summary>
		///   Initializes a new instance of the <see cref="T:ByRefException" /> class
		///   with a specified error message.
		/// </summary>
		/// <param name = "msg">The message that describes the error.</param>
		public ByRefException(String msg):base(msg)
		{}

		public ByRefException():base("A by-reference argument could not be set.")
		{}
	}
}
