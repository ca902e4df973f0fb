using Zentevik.GALNENIA.SmIaInternalTI;
using Zentevik.GALNENIA.SmIa.Editor.Base;
using TX = Tx4oleLib.TXTextControl;

namespace Zentevik.GALNENIA.SmIa.Editor.Tx
{
	/// <summary>
	/// This class implements the abstract Selection interface
	/// from the text control package for TX.<BR>
	/// <I>The TextSelection class is implemented in the
	///     base package (SmIaTextDocument) to provide a base
	///     implementation for the selection mechanism, this
	///     class is a Tx specific class, implementing the
	///     TextSelection class.</I>
	/// </summary>
	public sealed class InternalTxSelection : TextSelection 
	{
        #region internal members
		
		/// <summary>
		/// Saves the TXtextControl selection start.
		/// </summary>
		private int start;

		/// <summary>
		/// Saves the TXtextControl selection length.
		/// </summary>
		private int len;
		
		// The document the selection belongs to.
		private TxDocument m_doc;
		
		#endregion // internal_members
		
		#region constructors

		/// <summary>
		/// Default constructor, initializes to false values.
		/// </summary>
		public InternalTxSelection() : base()
		{
			// Both fields start at -1 to mean nothing has been stored yet. Store, Restore and
			// HasSelectionChanged all read m_doc.TX, so an instance built here needs a document
			// before any of them is called.
			this.start = this.len = -1;
            m_doc = null;
		}

		/// <summary>
		/// Constructor with the document the selection belongs to.
		/// </summary>
		/// <param name="doc">The document the selection belongs to.</param>
		public InternalTxSelection(TxDocument doc)
		{
            // start and len keep the field default of 0 here, not -1, until Store is called.
            m_doc = doc;
		}
		
		#endregion // constructors
		
		#region public_methods
		
		/// <summary>
		/// This method saves the current document
		/// and selection information for later
		/// restoring or change detecting.
		/// </summary>
		public override void Store()
		{
			using(new TxDocumentLog("InternalTxSelection", "Store"))
			{
				start = m_doc.TX.SelStart;
				len = m_doc.TX.SelLength;
			}
		}
		
		/// <summary>
		/// This method restores the stored document or
		/// selection information to the document or control.
		/// </summary>
		public override void Restore()
		{
			using(new TxDocumentLog("InternalTxSelection", "Restore"))
			{
				// The start is set before the length, so the stored length is applied from the
				// restored start.
				m_doc.TX.SelStart = start;
				m_doc.TX.SelLength = len;
			}
		}
		
		/// <summary>
		/// This method compares the current document
		/// or selection information for detecting
		/// changes in the document.
		/// </summary>
		/// <returns>True if changes were detected, else false.</returns>
		public override bool HasSelectionChanged()
		{
			using(new TxDocumentLog("InternalTxSelection", "HasSelectionChanged"))
			{
				// Either a moved caret or a changed selection length counts as a change. The text
				// itself is not compared.
				return(m_doc.TX.SelStart != start || m_doc.TX.SelLength != len);
			}
		}

		#endregion // public_methods
	} // class InternalTxSelection
}
