using System;
using Zentevik.GALNENIA.SmIaInternalTI;
using Zentevik.GALNENIA.SmIa.Common;
using Zentevik.GALNENIA.SmIa.Editor.Base;
using TX = Tx4oleLib.TXTextControl;

namespace Zentevik.GALNENIA.SmIa.Editor.Tx
{
	/// <summary>
	/// This class represents a range in the TX Text Control
    /// where this specific range can be defined as a  start and end character
    /// position in the TX text control.
	/// <I>A better name would be 'marked text range', but due to backwards
	///   compatibility this name is kept.</I>
	/// </summary>
	public sealed class TxRange
	{



		#region internal_members
		/// <summary>
        /// Start position of this marked range
        /// in the TX text control.
		/// </summary>
		private int				m_Start;

		/// <summary>
        /// End position of this marked range
		/// in the TX text control.
		/// </summary>
		private int				m_End;

		/// <summary>
		/// Delete flag: when this is set to true, the range
		/// should be removed during the document update.
		/// </summary>
		private bool			m_bDelete;

		/// <summary>
		/// Update flag: when this is set to true, the range
		/// should be updated during the document update.
		/// </summary>
		private bool			m_bUpdate;
        
		/// <summary>
		/// Whether or not the range should be drawed in a different backcolor.
		/// </summary>
		private bool			m_bDrawBackColor;

		/// <summary>
		/// Whether or not the range should be drawed in a different forecolor.
		/// </summary>
		private bool			m_bDrawForeColor;
        
		/// <summary>
		/// Forecolor of the range.
		/// </summary>
		private int				iForeColor;

		/// <summary>
		/// Backcolor of the range.
		/// </summary>
		private int				iBackColor;

		/// <summary>
		/// TX selection start.
		/// </summary>
		private int				iSelStart;

		/// <summary>
		/// TX selection length.
		/// </summary>
		private int				iSelLen;

		#endregion // internal_members

		#region internal_properties

		/// <summary>
		/// Returns the start position of this marked range of text.
		/// </summary>
		public int Start
		{
			get 
			{ 
				return m_Start; 
			}
			// Valid positions run from 0 to Text.Length inclusive. Start is not checked against
			// End.
			set 
			{ 
				// Check whether the start is valid
				if(value < 0 || 
					value > txDocument.Text.Length)
				{
					TxDocumentLog.Trace("TxRange", "Start", "value is out of bounds: " + value, SmIaErrorLevel.Error);
					throw new System.ArgumentOutOfRangeException("TxRange, Start: value is out of bounds");
				}

				m_Start = value; 
			}
		}

		/// <summary>
		/// Returns the end position of this marked range of text.
		/// </summary>
		public int End
		{
			get 
			{ 
				return m_End;
			}
			// This uses the same bounds as Start: 0 to Text.Length inclusive, with no check
			// against Start.
			set 
			{
				// Check whether the end is valid
				if(value < 0 || 
					value > txDocument.Text.Length)
				{
					TxDocumentLog.Trace("TxRange", "End", "value is out of bounds: " + value + ", " + txDocument.Text.Length, SmIaErrorLevel.Error);
					throw new System.ArgumentOutOfRangeException("TxRange, End: value is out of bounds");
				}

				m_End = value;
			} 
		}

		/// <summary>
		/// Returns the length of this marked range of text.
		/// </summary>
		public int Length
		{
			get 
			{ 
				return (m_End - m_Start); 
			}
		}

		/// <summary>
		/// Return the forecolor of the given range.
		/// </summary>
		public int ForeColor
		{
			get 
			{ 
				return iForeColor; 
			}
			set 
			{ 
				iForeColor = value; 
			}
		}

		/// <summary>
		/// Return the backcolor of the given range.
		/// </summary>
		public int BackColor
		{
			get 
			{ 
				return iBackColor; 
			}
			set 
			{ 
				iBackColor = value; 
			}
		 }

		/// <summary>
        /// Returns the deletion flag of this range: if this is
        /// set to true, this TxRange should be deleted from the
        /// TxRangeCaretaker object.
		/// </summary>
		public bool Delete
		{
			get { return m_bDelete; }
			set { m_bDelete = value; }
		}

				/// <summary>
		/// Returns a flag to indicate whether the range has to be updated or not.
		/// </summary>
		public bool Update
		{
			get { return m_bUpdate; }
			set { m_bUpdate = value; }
		}

		#endregion // internal_properties
		
		#region constructor

		/// <summary>
        /// This is the constructor for the TxRange class: it
        /// initially marks the range with the current cursor
        /// position, and the TxRange instance is created by
        /// calling the CreateRange method of a TxRangeCaretaker
        /// object.<BR>
		/// </summary>
		/// <param name="tx">Pointer to the TXTextControl object on which the range is based.</param>
		/// <param name="rc">Pointer to the TxRangeCaretaker object which has to store this range.</param>
		public TxRange(TX tx, TxRangeCaretaker rc)
		{
			using(new TxDocumentLog("TxRange", "TxRange", tx, rc))
			{
				if(tx == null)
				{
					TxDocumentLog.Trace("TxRange", "TxRange", "TXTextControl is null", SmIaErrorLevel.Error);
					throw new System.ArgumentNullException("TxRange, TxRange: TXTextControl is null");
				}

				if(rc == null)
				{
					TxDocumentLog.Trace("TxRange", "TxRange", "TxRangeCaretaker is null", SmIaErrorLevel.Error);
					throw new System.ArgumentNullException("TxRange, TxRange: TxRangeCaretaker is null");
				}

				// A fore color of -1 means none, and SetText then leaves the fore color of the
				// text untouched.
				iBackColor = 0xFFFFFF;
				iForeColor = -1;

				m_bUpdate = true;
				m_bDelete = false;
				m_bDrawBackColor = false;
				m_bDrawForeColor = false;

				// These are assigned before Start and End, because those setters check against the
				// control's text.
				txDocument = tx;
				txRangeCare = rc;

				// A new range is empty and sits at the caret.
				Start = End = txDocument.SelStart;
			}
		}

		#endregion // constructor
		
		#region interface_methods

		/// <summary>
        /// Makes the start of the range visible with
        /// a faint cursor (must not interfere with the
        /// current marked range).
		/// </summary>
		public void GotoStart()
		{
			TextDocumentLog.MethodTrace("TxRange", "GotoStart");
			
			txDocument.SelStart = this.Start;
			txDocument.SelLength = 0;
		}

		/// <summary>
        /// Makes the end of the range visible with
        /// a faint cursor (must not interfere with the
        /// current marked range).
		/// </summary>
		public void GotoEnd()
		{
			TextDocumentLog.MethodTrace("TxRange", "GotoEnd");

			txDocument.SelStart = this.End;
			txDocument.SelLength = 0;
		}

		/// <summary>
        /// Creates a new TxRange object which
        /// is an exact duplicate of this one.
		/// </summary>
		/// <returns>The new TxRange object.</returns>
		public TxRange Duplicate()
		{
			TextDocumentLog.MethodTrace("TxRange", "Duplicate");
			// The copy comes from the caretaker, so it is registered there too. Callers flag it
			// for deletion when they are done.
			return txRangeCare.CreateRange(Start, End);
		}

		/// <summary>
		/// Sets the foreground - fontcolor - of this range.
		/// </summary>
		/// <param name="iColor">Color to use (0-&lt;FFFFFF) or -1.</param>
		public void SetForeColor(int iColor)
		{
			using(new TxDocumentLog("TxRange", "SetForeColor", iColor))
			{
				// With this flag set, rewriting the same text takes the full-replace path in
				// SetText, which then clears the flag.
				m_bDrawForeColor = true;
				this.ForeColor = iColor;

				// This one will be drawed at the next update...
				this.SetText(this.GetText());
			}
		}

		/// <summary>
		/// Sets the background - shadingcolor - of this range.
		/// </summary>
		/// <param name="iColor">Color to use (0-&lt;FFFFFF) or -1.</param>
		public void SetBackColor(int iColor)
		{
			using(new TxDocumentLog("TxRange", "SetBackColor", iColor))
			{
				// SetText applies the back color after setting the text. A value with bit
				// 0x1000000 set is not applied, and the flag stays set.
				m_bDrawBackColor = true;
				this.BackColor = iColor;

				// This one will be drawed at the next update...
				this.SetText(this.GetText());
			}
		}
		
		/// <summary>
		/// Set the text of this range.
		/// </summary>
		/// <param name="sText">Text to set.</param>
		public void SetText(string sText)
		{
			using(new TxDocumentLog("TxRange", "SetText", sText))
			{
				// Null is ignored, while an empty string empties the range.
				if(sText == null) 
				{
					return;
				}

				// Get the old settings
				bool bOldFormatting = txDocument.FormatSelection;
				// The caret counts as inside the range both at Start and at End.
				bool bCursorInRange = txDocument.SelStart >= Start && txDocument.SelStart <= End;

				// Store the TX selection
				StoreSelection();

				if(iForeColor != -1)
				{
					txDocument.SelStart = Start;
					txDocument.SelLength = End - Start;
					txDocument.FormatSelection = true;
					txDocument.ForeColor = (uint)iForeColor;
				}

				// Set the new text
				int iDeltaText = sText.Length - (End - Start);
				string sOldPart = txDocument.Text.Substring(Start, End - Start);

				// When the new text extends the old one, only the suffix is inserted at End and
				// the old characters stay in place. For example, "[ab" to "[abc" inserts only "c".
				if(!m_bDrawForeColor && sText.StartsWith(sOldPart))
				{
					string sNewPart = sText.Substring(sOldPart.Length);

					if(sNewPart.Length > 0)
					{
						try
						{
							txDocument.SelStart = End;
							txDocument.SelLength = 0;

							txDocument.SelText = sNewPart;
						}
						catch(Exception ex1)
						{
							TxDocumentLog.Trace("SmIaTxRange", "SetText (substring)", ex1.ToString(), SmIaErrorLevel.Error);
							// On failure the range keeps its old text and length, and nothing is
							// shifted.
							sText = sOldPart;
							iDeltaText = 0;
						}
					}
				}
				else
				{
					try
					{
						txDocument.SelStart = Start;
						txDocument.SelLength = End - Start;

						txDocument.SelText = sText;
					}
					catch(Exception ex2)
					{
						TxDocumentLog.Trace("SmIaTxRange", "SetText (fullstring)", ex2.ToString(), SmIaErrorLevel.Error);
						sText = sOldPart;
						iDeltaText = 0;
					}

					m_bDrawForeColor = false;
				}

				// For example, Start 10 with "[Name]" gives End 16.
				End = Start + sText.Length;
                
				if(m_bDrawBackColor && (iBackColor & 0x1000000) == 0)
				{
					m_bDrawBackColor = false;

					txDocument.SelStart = Start;
					txDocument.SelLength = End - Start;
					txDocument.FormatSelection = true;
					txDocument.TextBkColor = (uint)iBackColor;
				}

				// Do not update this range again
				m_bUpdate = false;

				// Restore the old settings
				txDocument.FormatSelection = bOldFormatting;

				// A caret that was inside the range moves to its new End. Otherwise, a selection
				// after the old End shifts by the delta.
				RestoreSelection(End, iDeltaText, bCursorInRange);

				// Adjust all the other ranges
				txRangeCare.UpdateRanges(Start, iDeltaText, 0, true);
			}
		}
        
		/// <summary>
		/// Returns the user-visible part of this range
		/// or null if the range is empty.
		/// </summary>
		public string GetText()
		{
			using(new TxDocumentLog("TxRange", "GetText"))
			{
				return(Start == End) ? null : txDocument.Text.Substring(Start, End - Start);
			}
		}

		/// <summary>
		/// Selects the text of this range
		/// (must not interfere with the marked text).
		/// </summary>
		public void Select()
		{
			TextDocumentLog.MethodTrace("TxRange", "Select");
			
			txDocument.SelStart = this.Start;
			txDocument.SelLength = this.End - this.Start;
		}

		#endregion // interface_methods

		#region internal_methods
		
		/// <summary>
		/// Used internally (in the caretaker) to adjust this range.
		/// </summary>
		public void AdjustRange(int iPos, int iAmount, int iSelLen, bool bInArea)
		{
            // Adjust only the relevant ranges
			if(iSelLen > 0 && iAmount >= -iSelLen)
			{
				// Range is overlapping
				if(iPos <= this.Start && iPos + iSelLen >= this.End)
				{
					// The replaced selection covers the whole range, so the range collapses to
					// iPos and is flagged for deletion.
					m_bDelete = true;
					this.Start = this.End = iPos;
				}
				else if(iPos + iSelLen < this.Start)
				{
					// Change is before this range, shift it
					this.Start += iAmount;
					this.End += iAmount;
				}
				else if(iPos >= this.Start && iPos + iSelLen < this.End)
				{
					// Deleting inside this range, shrink range
					this.End += iAmount;
				}
				else if(iPos >= this.Start && iPos <= this.End && iPos + iSelLen >= this.End)
				{
					// Deleting after this range
					this.End = iPos;
				}
				else if(iPos <= this.Start && iPos + iSelLen >= this.Start)
				{
					// Deleting before this range, shrink start
					this.Start = iPos;
					this.End += iAmount;
				}
			}
			else
			{
				// Change is before the end of this range
				if(iPos < this.End)
				{
					// This handles a change with no selection before End. Insertion exactly at End
					// never changes the range, so text typed there stays outside.
					if(iAmount > 0)
					{
						// Mess with the end of the range
						if(iPos >= this.Start)
						{
							// Change is not before this range's start
							this.End += iAmount;

							if(iPos == this.Start)
							{
								// Insertion exactly at Start joins the range, unless bInArea is
								// set; in that case the whole range shifts past the inserted text.
								if(bInArea) 
								{
									this.Start += iAmount;
								}
							}
						}
						else
						{
							// Change is before this range's start
							this.Start += iAmount;
							this.End += iAmount;
						}
					}
					else if(iAmount < 0)
					{
						// Mess with the end of the range
						if(iPos + iAmount * -1 <= this.Start)
						{
							// Deleting before this range
							this.Start += iAmount;
							this.End += iAmount;
						}
						else if(iPos > this.Start)
						{
							// Deleting inside of range
							if(iPos + iAmount * -1 <= this.End)
							{
								// Shorten
								this.End += iAmount;
							}
							else
							{
								// A deletion that starts inside the range and runs past End cuts
								// the range at iPos.
								this.End = iPos;
							}
						}
						else
						{
							// Deleting contains start of this range
							if(iPos + iAmount * -1 < this.End)
							{
								// The deleted span from iPos to iPos - iAmount covers Start but
								// not End. For example, range 10–15 with 4 deleted at 8 gives
								// 8–11. If the span also reaches End, the range collapses to iPos
								// without being flagged for deletion.
								this.Start = iPos;
								this.End += iAmount;
							}
							else
							{
								// Range should be deleted.
								this.Start = this.End = iPos;
							}
						}
					}
				}
			}
		}

		#endregion // internal_members
		
		#region private_members
		
		/// <summary>
        /// Control on which the range
        /// is based.
		/// </summary>
		private Tx4oleLib.TXTextControl	txDocument = null;

		/// <summary>
        /// Caretaker which should store this range.
		/// </summary>
		private TxRangeCaretaker		txRangeCare = null;
		
		#endregion // private_members

		#region private_methods

		/// <summary>
		/// This method stores the current positions
		/// of the TX text selection.
		/// </summary>
		private void StoreSelection()
		{
			iSelStart = txDocument.SelStart;
			iSelLen = txDocument.SelLength;
		}
		
		/// <summary>
		/// This method restores the current positions
		/// of the TX text selection.
		/// </summary>
		private void RestoreSelection()
		{
			txDocument.SelStart = iSelStart;
			txDocument.SelLength = iSelLen;
		}

		/// <summary>
		/// This method restores the current positions
		/// of the TX text selection and adjusts them
		/// if needed.
		/// </summary>
		/// <param name="iPos">End of the changed text, after the change.</param>
		/// <param name="iAmount">Changed amount.</param>
		/// <param name="bCaretInText">Is the caret in the changed range?</param>
		private void RestoreSelection(int iPos, int iAmount, bool bCaretInText)
		{
			// The caret was inside the changed range, so it is put at the new End and any
			// selection is dropped.
			if(bCaretInText)
			{
				// Move the caret outside of the range
				iSelStart = iPos;
				iSelLen = 0;
			}
			else
			{
				// Change is before the cursor
				if(iPos - iAmount < iSelStart)
				{
					// iPos - iAmount is the old End. For example, an old End of 15, a delta of +1
					// and a selection at 20 give 21.
					iSelStart += iAmount;
				}
			}

			RestoreSelection();
		}

		#endregion // private_methods
	}
}
