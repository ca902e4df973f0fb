using Zentevik.GALNENIA.SmIaInternalTI;
using Zentevik.GALNENIA.SmIa.Editor.Base;
using Tx4oleLib;

namespace Zentevik.GALNENIA.SmIa.Editor.Tx
{
	/// <summary>
	/// Delta class for TX package.<BR>
	/// Holds the state of the text control before a change was made.
	/// </summary>
	public sealed class TxDelta
	{	
		/// <summary>
		/// Key the user pressed before this change.<BR>
		/// If -1, the change was not made by a key press.
		/// </summary>
		public short KeyCode = -1;
		/// <summary>
		/// Caret position before the change was made.
		/// </summary>
		public int iCaretPos = 0;		
		/// <summary>
		/// Text length of the affected text before the change.
		/// </summary>
		public int iTextLen = 0;
		/// <summary>
		/// Text selection length before the change was made.<BR>
		/// This is used to detect whether the text was inserted or replaced.
		/// </summary>
		public int iSelLen = 0;
	} // class TxDelta
}
