using Zentevik.GALNENIA.SmIa.Editor.Base;
using Zentevik.GALNENIA.SmIa.Common;

namespace Zentevik.GALNENIA.SmIa.Editor.Tx
{
	/// <summary>
	/// This is the text document specific implementation
	/// of the DocumentLog, which calls the system logfile
	/// object SmIaTrace to log the calls.<BR>
	/// </summary>
	internal sealed class TxDocumentLog : TextDocumentLog
	{
		#region public_methods

		/// <summary>
		/// This method is used to trace the method calls
		/// in the TX namespace of the text interface - it
		/// tags the calls with the SmIaTxDocument tag
		/// and a class::method tag, to be used in the
		/// log files.
		/// </summary>
		public static void Trace(string className, string method, string text, SmIaErrorLevel level = SmIaErrorLevel.Debug1)
		{
			// Every call is logged under the fixed SmIaTxDocument tag, with className and method
			// joined as class::method, for example TxRange::SetText, so log lines can be filtered
			// by the method that wrote them.
			Zentevik.GALNENIA.SmIa.Common.SmIaTrace.Write("SmIaTxDocument", className + "::" + method, text, level);
		}

		#endregion // public_methods

		#region constructor

		/// <summary>
		/// This is the constructor for the class.
		/// </summary>
		public TxDocumentLog(string className, string method, params object[] paramList)
			: base(className, method, paramList) 
		{}

		#endregion // constructor
	}
}
