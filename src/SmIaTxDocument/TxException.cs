using System;
using System.Runtime.InteropServices;

using TX = Tx4oleLib.TXTextControl;
using Zentevik.GALNENIA.SmIa.Common;

namespace Zentevik.GALNENIA.SmIa.Editor.Tx
{
	/// <summary>
	/// Exception subclass for text document exceptions,
	/// these are raised when TxDocument or TxArea
	/// methods are called with invalid parameters,
	/// in invalid situations or when an exception
	/// is retrieved from the TX Text Control.<BR>
	/// Not COM visible by default.
	/// </summary>
	[ComVisible(false)]
	public sealed class IaTxException : IaException
	{
		#region constructors
		
		/// <summary>
		/// Default constructor.<BR>
		/// Calls the Base default constructor.
		/// </summary>
		public IaTxException()
			: base()
		{}

		/// <summary>
		/// Constructor with number.<BR>
		/// Calls the Base constructor with number.
		/// </summary>
		/// <param name="i">The exception number.</param>
		public IaTxException(int i) 
			: base(i)
		{}

		/// <summary>
		/// Constructor with text.<BR>
		/// Calls the Base constructor with text.
		/// </summary>
		/// <param name="s">The exception text.</param>
		public IaTxException(string s) 
			: base(s)
		{}

		/// <summary>
		/// Constructor with number and text.<BR>
		/// Calls the Base constructor with number and text.
		/// </summary>
		/// <param name="i">The exception number.</param>
		/// <param name="s">The exception text.</param>
		public IaTxException(int i, string s) 
			: base(i,s)
		{}
		
		#endregion // constructor
	} // class IaTxException
}
