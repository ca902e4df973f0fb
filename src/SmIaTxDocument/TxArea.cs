using System;
using System.Windows.Forms;
using System.Diagnostics;
using Zentevik.GALNENIA.SmIa.Editor.TextInterface;
using Zentevik.GALNENIA.SmIa.Editor.Base;
using Zentevik.GALNENIA.SmIa.Common;

namespace Zentevik.GALNENIA.SmIa.Editor.Tx
{
	/// <summary>
	/// Holds an absolute selection start and length of the document's text control, so the
	/// selection can be put back after the text has been changed.
	/// </summary>
	public class TxSelection
	{
		public int iSelStart;
		public int iSelLength;
		public TxSelection(int Start, int Length)
		{
			iSelStart = Start;
			iSelLength = Length;
		}
	}


	public abstract class TxArea : Zentevik.GALNENIA.SmIa.Editor.Base.Area
	{
		/// <summary>
		/// Hide only stores text for a non-empty area, so a hidden area always has a value of at
		/// least 1 here.
		/// </summary>
		protected int	iBufLen;			// length of text in hide/ unhide buffer; -1 if visible
		protected object aHideBuffer;	// buffer for hiding
		TxCharacterFormatting charFormat;
		protected TxDocument txDocument;


		public override int StartPosition
		{
			get { return this.textRange.Start; }
			set { this.textRange.Start = value ; }
		}

		public override int EndPosition
		{
			get { return this.textRange.End; }
			set { this.textRange.End = value ; }
		}

		/// <summary>
		/// Returns the internal TxRange object.
		/// </summary>
		public TxRange Range 
		{
			get 
			{ 
				return this.textRange; 
			}
			set
			{
                // The old range is marked for deletion only when a different range replaces it.
                // Assigning the same range again keeps it alive.
                if (this.textRange != null && this.textRange != value)
				{
					this.textRange.Delete = true;
				}

				this.textRange = value;
			}
		}

		// keep a reference to the range to get the start/ end anytime
		protected TxRange textRange = null;

		protected int foreColor = -1;

		#region Initialization/ Destruction
		public TxArea() : base()
		{
			TextDocumentLog.MethodTrace("TxArea", "TxArea", "");

			this.iBufLen = -1;
			charFormat = new TxCharacterFormatting();
		}

		public override void OnAttributeChanged(string key, string val)
		{
		}

		/// <summary>
		/// method that has to be called after creation of an TxArea object.
		/// that way the object is prepared for all following operations.
		/// </summary>
		public override void Initialize(TextDocument doc, int id, object info)
		{
			using ( new TxDocumentLog("TxArea", "Initialize", doc, id, info) )
			{
				if ( doc == null )
				{
					TxDocumentLog.Trace("TxArea", "Initialize", "TextDocument is null", SmIaErrorLevel.Warning);
					throw new System.ArgumentNullException("TxArea, Initialize: TextDocument is null");
				}

				// store the parameters
				this.areaId = id;
				try
				{
					this.txDocument = (TxDocument)doc;
				}
				catch (Exception ex)
				{
					TxDocumentLog.Trace("TxArea", "TxArea", ex.ToString(), SmIaErrorLevel.Warning);
				}


				// If info is given, it must be a TxRange. Otherwise a fresh range is created
				// through txDocument.RC.
				if ( info == null )
					this.Range = txDocument.RC.CreateRange();
				else 
					this.Range = (TxRange) info;

				string val = System.Configuration.ConfigurationSettings.AppSettings.Get("ColourAreas");
				//--------------------
				// Colour areas and mark areas (with their ID) (for debugging purposes)
				if (val != null && val == "1" )
				{
					// For example, id 51 gives (1) * (10051) = 10051, id 50 gives 0, and ids below
					// 50 give negative values.
					this.foreColor = ((this.areaId - 50) * (10000 + this.areaId));
				}

				val = System.Configuration.ConfigurationSettings.AppSettings.Get("MarkAreas");
				if (val != null && val == "1")
				{
					// This replaces the area's text with its id, for example "[7]".
					this.textRange.SetText("[" + this.Id + "]");
				}

				// This runs last, so the area already owns its range when the document receives
				// it.
				if ( this.Type == AreaType.DictationArea )
				{
					this.txDocument.FreeNestedArea((TxDictationArea) this );
				}
			}
		}

		/// <summary>
		/// Deletes this area
		/// </summary>
		/// <param name="bDeleteText">Should the text in this area be deleted or kept?</param>
		public override void Delete(bool bDeleteText)
		{
			using ( new TxDocumentLog("TxArea", "Delete", "bDeleteText=", bDeleteText) )
			{
				if ( this.textRange != null )
				{
					if ( bDeleteText )
					{
						// The deletion is wrapped so that the document's selection is put back
						// once the text is gone.
						this.txDocument.StoreSelection();

						// set the text of the range to emtpy 
						// to delete the text
						this.textRange.SetText("");

						this.txDocument.RestoreSelection();
					}

					// delete the range to free the memory
					this.textRange.Delete = true;
					// From here on the area has no range. Select, the cursor methods and Show must
					// not be called on it.
					this.textRange = null;
				}
			}
		}
		#endregion

		#region Modification Methods
		/// <summary>
		/// sets the cursor/ selection to the min/ max position of the range
		/// </summary>
		public override void Select()
		{
			using ( new TxDocumentLog("TxArea", "Select") )
			{
				this.textRange.Select();
			}
		}

		/// <summary>
		/// sets the cursor to the beginning of the area
		/// </summary>
		public override void SetCursorToStart()
		{
			using ( new TxDocumentLog("TxArea", "SetCursorToStart") )
			{
				this.textRange.GotoStart();
			}
		}

		/// <summary>
		/// sets the cursor after the area (min+1/max+1 pos)
		/// </summary>
		public override void SetCursorToEnd()
		{
			using ( new TxDocumentLog("TxArea", "SetCursorToEnd") )
			{
				this.textRange.GotoEnd();
			}
		}

		/// <summary>
		/// returns true, if the area was hidden, false otherwise
		/// </summary>
		public bool IsHidden()
		{
			return this.iBufLen >= 0;
		}

		// set the TxDocument's formatting to that of the position
		private void StoreFormattingFrom(int iPos)
		{
			// The selection is collapsed to iPos before reading, so charFormat holds the
			// formatting of that single position.
			this.txDocument.TX.SelStart = iPos;
			this.txDocument.TX.SelLength = 0;
			this.txDocument.TX.FormatSelection = true;
			this.charFormat.SaveFormatting(this.txDocument.TX);
		}

		// restore the TxDocument's formatting
		private void RestoreFormattingTo(int iPos)
		{
			this.txDocument.TX.SelStart = iPos;
			this.txDocument.TX.SelLength = 0;
			this.txDocument.TX.FormatSelection = true;
			this.charFormat.RestoreFormatting(txDocument.TX);
		}

		/// <summary>
		/// hides or shows the text in the area
		/// </summary>
		/// <param name="showArea">True for show, false for hide</param>
		public override void Show(bool showArea)
		{
			using ( new TxDocumentLog("TxArea", "Show", showArea) )
			{
				// Locked stays raised for the whole method and is lowered only at the end. Both
				// branches must fall through to the decrement, so no early return may be added.
				this.txDocument.Locked++;

				if (showArea)
				{
					if (this.IsHidden())
					{
						this.txDocument.TX.LockWindowUpdate = true;
			
						// go to this range 
						this.Select();
						// The Select above must come first, because the buffer is loaded at the
						// area's position.
						this.txDocument.TX.LoadFromMemory(this.aHideBuffer, TxDocument.RTF_STORAGE_FORMAT, true);

						// Range must be extended by the number of characters for unhiding,
						// otherwise the text is not placed within the range.
						this.textRange.End = this.textRange.Start + this.iBufLen;
						this.textRange.Update = false; // disable adjusting the end of the range by SetText
						// Range Ends of Ranges behind this one must also be incremented:
						this.txDocument.RC.UpdateRanges(this.textRange.Start, this.iBufLen+1, 0, true);

						// This is reset before the positions are restored, so IsHidden already
						// reports the area as visible.
						this.iBufLen = -1;

						// delete the additional character added by LoadFromMemory:
						// It is a CR/LF which is 2 bytes long according to the 4oleexpo.pdf.
						TxRange dummyRange = this.txDocument.RC.CreateRange(this.textRange.End, this.textRange.End+1);
						string sReplaceText = dummyRange.GetText();
						if ((sReplaceText!=null) && (sReplaceText.EndsWith("\n")))
							dummyRange.SetText("");
						dummyRange.Delete = true;

						this.StoreFormattingFrom(this.textRange.Start);
						// The formatting found at the area's start is applied at its end position.
						this.RestoreFormattingTo(this.textRange.End);

						this.txDocument.TX.LockWindowUpdate = false;

						// This runs after the text is back in place, mirroring
						// StoreSubAreaPositions, which runs in the hide branch before the text is
						// removed.
						this.RestoreSubAreaPositions(this.txDocument, true);
						this.RestoreFollowingAreaPositions(this.txDocument);

						// set visibility
						this.Visible = true;
					}
				}
				else
				{
					// store range, hide range's text in buffer
					// make sure this range is not already hidden and is not empty
					if ( !this.IsHidden() && this.textRange.Length > 0 )
					{
						// set area visibility
						this.Visible = false;

						this.StoreSubAreaPositions(this.txDocument, true);

						this.txDocument.TX.LockWindowUpdate = true;

						// The formatting is read before the text is removed, then reapplied at
						// End, which equals Start after SetText(""). That way the collapsed
						// position keeps the area's formatting.
						this.StoreFormattingFrom(this.textRange.Start);

						// perform remove
						this.Select();

						// The area must be selected first, because the content is saved with the
						// area selected.
						this.aHideBuffer = this.txDocument.TX.SaveToMemory(TxDocument.RTF_STORAGE_FORMAT, true);

						// The length must be taken before SetText("") empties the range, because
						// Show(true) uses it to re-extend the range.
						this.iBufLen = this.textRange.Length;

						this.textRange.SetText("");

						this.RestoreFormattingTo(this.textRange.End);

						this.txDocument.TX.LockWindowUpdate = false;
					}
				}
				this.txDocument.Locked--;
			}
		}
		#endregion

		#region Helper methods
		/// <summary>
		/// selects text in area relative to start position of area
		/// </summary>
		/// <param name="fromPos">starting position of selection</param>
		/// <param name="toPos">ending position of selection</param>
		protected void SelectText(int fromPos, int toPos)
		{
			using ( new TxDocumentLog("TxArea", "SelectText", fromPos, toPos, " of ", this.textRange.Start, this.textRange.End) )
			{
				// calculate absolute positions
				int iFrom = this.textRange.Start + fromPos;
				// The offsets are relative to the area start. For example, Start 100 with offsets
				// 3 and 5 selects 103 to 105.
				int iTo = this.textRange.Start + toPos;

				// check these are really in our range
				if (iFrom > this.textRange.End || iFrom < this.textRange.Start || 
					iTo > this.textRange.End || iTo < this.textRange.Start   )
				{
					TxDocumentLog.Trace("TxArea", "SelectText", "Position out of area", SmIaErrorLevel.Warning);
					throw new System.IndexOutOfRangeException("Position out of area");
				}

				// select text and move the cursor there
				this.txDocument.TX.SelStart = iFrom;
				this.txDocument.TX.SelLength = iTo - iFrom;
			}
		}

		/// <summary>
		/// Sets the cursor in the Area to the end of the text, if necessary.
		/// </summary>
		/// <param name="text">The new text in the Area .</param>
		/// <param name="moveCursorToEnd">Should the selection be moved to the end?</param>
		protected void SetText(string text, bool moveCursorToEnd)
		{
			using ( new TxDocumentLog("TxArea", "SetText", text, moveCursorToEnd) )
			{
				this.textRange.SetText(text);

				if (moveCursorToEnd)
				{
					// This puts the caret at the relative offset equal to the text length, that
					// is, just after the area's last character.
					this.SelectText(this.textRange.GetText().Length, this.textRange.GetText().Length);
				}
			}
		}

		/// <summary>
		/// Replaces the text in the Area from the position fromPos to toPos.
		/// </summary>
		/// <param name="text">The new text in the area  .</param>
		/// <param name="fromPos">Position where to start replacing the old content with text (relative to the area start).</param>
		/// <param name="toPos">Position where to end replacing the old content with text (exclusive, relative to the area start).</param>
		protected void SetText(string text, int fromPos, int toPos)
		{
			using ( new TxDocumentLog("TxArea", "SetText", text, fromPos, toPos, " of ", this.textRange.Start, this.textRange.End) )
			{
				// calculate absolute positions 
				fromPos = this.textRange.Start + fromPos;
				toPos = this.textRange.Start + toPos;

				// check if something to do
				if (toPos < fromPos)
				{
					// inverted, should have happened in publics only
					return;
				}
				// check if inside range
				else if (fromPos < this.textRange.Start || toPos > this.textRange.End || 
					     fromPos > this.textRange.End || toPos < this.textRange.Start)
				{
					// this should not happen, is already checked in published methods
					TxDocumentLog.Trace("TxArea", "SetText", "Position out of area", SmIaErrorLevel.Warning);
					throw new System.IndexOutOfRangeException("Selection out of area");
				}

				// act according to situation

				// replace complete range
				if (fromPos == this.textRange.Start && toPos == this.textRange.End)
				{
					this.SetText(text, true);
				}
				// append
				else if (fromPos == this.textRange.End)
				{
					this.SetText(this.textRange.GetText() + text, true);
				}
				// replace somwhere in the middle
				else
				{
					// A temporary range covers only the replaced span, and it is deleted once the
					// caret has been placed.
					TxRange replaceRange = this.txDocument.RC.CreateRange(fromPos, toPos);
					replaceRange.SetText(text);

					// calculate new position of cursor
					int iNewCursorPos = replaceRange.End - this.textRange.Start;
					this.SelectText(iNewCursorPos, iNewCursorPos);

					replaceRange.Delete = true;
				}
			}
		}

		/// <summary>
		/// The positions are absolute in the text control, not relative to the area.
		/// </summary>
		protected TxSelection StoreSelection()
		{
			TextDocumentLog.MethodTrace("TxArea", "StoreSelection");

			return new TxSelection(this.txDocument.TX.SelStart, this.txDocument.TX.SelLength);
		}

		protected void RestoreSelection(TxSelection selection)
		{
			TextDocumentLog.MethodTrace("TxArea", "RestoreSelection");

			this.txDocument.TX.SelStart = selection.iSelStart;
			this.txDocument.TX.SelLength = selection.iSelLength;
		}

		#endregion
	}
}
