/*
 * Wraps one text range of the TX document as a dictation area, and reads, replaces and selects its
 * text using offsets counted from the area's start. Each public edit or select converts those
 * offsets to absolute document positions and checks them against the range bounds before touching
 * the control's selection. GetText first looks for a char 0x01 marker and, if it finds one, asks
 * the document to split the area there, keeping the user's selection unchanged. Writes go through
 * SetTextFromTo, which holds txDocument.Locked raised for its duration and leaves the caret after
 * the new text. ReplaceSelection strips char 1 first, so inserted text cannot create a split
 * marker.
 */
using System;
using System.Configuration;
using Tx4oleLib;

using Zentevik.GALNENIA.SmIa.Common;
using Zentevik.GALNENIA.SmIa.Editor.Base;
using Zentevik.GALNENIA.SmIa.Editor.TextInterface;

namespace Zentevik.GALNENIA.SmIa.Editor.Tx
{
	/// <summary>
	/// Summary description for TxDictationArea.
	/// </summary>
	public sealed class TxDictationArea : TxArea, IDictationArea
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public TxDictationArea()
		{
		    TextDocumentLog.MethodTrace("TxDictationArea", "TxDictationArea", "");
		}

        #region IDictationArea Members

		private string RemoveBinaryCharacters(string text)
		{
			if (text!=null)
			{
				int index = -1;
				while ((index=text.IndexOf((char)1)) >= 0) 
				{
					text = text.Remove(index, 1);
				}
			}
			return text;
		}

		private string PrepareText(string text) 
		{
			using (new TxDocumentLog( "TxDictationArea","PrepareText",text))
            {
                // Only when the MarkAreas app setting is exactly "1" is the text wrapped in
                // brackets, so "abc" becomes "[abc]" and null becomes "[]". With the setting
                // missing or any other value, the text passes through unchanged, null included.
                string markAreas = ConfigurationSettings.AppSettings.Get("MarkAreas");
                if (markAreas != null && markAreas == "1")
                {
                    return (text == null) ? "[]" : ("[" + text + "]");
                }
                return text;
            }
		}

		private void SetForeColor() 
		{
			TextDocumentLog.MethodTrace("TxDictationArea","SetForeColor");
			// A negative foreColor means no colour is set, so the range keeps its current colour.
			if (foreColor<0) 
			{
				return;
			}
			textRange.ForeColor = foreColor;
		}

		/// <summary>
		/// Return the position of artificial splitting symbol.
		/// In case of -1 no splitting symbol found.
		/// Char 0x01 is used as a splitting symbol.
		/// </summary>
		internal int GetSplitPoint()
		{
			using (new TxDocumentLog("TxDictationArea","GetSplitPoint"))
            {
                // A missing range or missing text gives -1, the same result as finding no marker.
                if (textRange == null || textRange.GetText() == null)
                {
                    TxDocumentLog.Trace("TxDictationArea", "GetSplitPoint", (textRange == null ? "textRange==null" : "textRange.GetText()==null"), SmIaErrorLevel.Error);
                    return -1;
                }
                string text = textRange.GetText();

                for (int i = 0; i < text.Length; i++)
                {
                    int ch = (int)text[i];
                    if (ch == 0x01)
                    {
                        // The result is an absolute document position, not an area offset: with
                        // StartPosition 100 and the marker at index 3, it returns 103.
                        return StartPosition + i;
                    }
                }
                return -1;
            }
		}

        /// <summary>
        /// Get area text
        /// </summary>
        /// <param name="splitInfo">This parameter should never be NULL</param>
        /// <returns>Text of the area.</returns>
		public string GetText(out ISplitInfo splitInfo )
		{
			using (new TxDocumentLog("TxDictationArea","GetText"))
            {
                // splitInfo stays null when the area has no marker.
                splitInfo = null;
                int splitPoint = GetSplitPoint();
                if (splitPoint >= 0)
                {
                    // The caret is moved to the split point for SplitArea, so the user's selection
                    // is saved first and restored afterwards.
                    TxSelection selection = StoreSelection();
                    txDocument.TX.SelStart = splitPoint;
                    txDocument.TX.SelLength = 0;
                    splitInfo = txDocument.SplitArea(this, splitPoint, false);
                    RestoreSelection(selection);
                }

                // The text is read after any split, so it reflects the range as it stands then.
                return textRange.GetText();
            }
		}

		/// <summary>
		/// Set area text. The old area text will be deleted
		/// </summary>
		public void SetText(string text)
		{
			using (new TxDocumentLog("TxDictationArea","SetText",text))
			{
				// Emptiness is checked before the new text is written. Only an area that was empty
				// beforehand triggers FreeNestedArea afterwards.
				Boolean isEmpty = (textRange.GetText()==null || textRange.GetText()=="");
				SetForeColor();
				textRange.SetText(PrepareText(text));
	            if (isEmpty)
	            {
	                txDocument.FreeNestedArea(this);
	            }
			}
		}

		/// <summary>
		/// Replace the text between two positions of the area.
		/// </summary>
		/// <param name="text"></param>
		/// <param name="fromPos">From position relative to the area start. 0 - means that new text will be inserted before existing text</param>
		/// <param name="toPos"></param>
		public void SetTextFromTo(string text, int fromPos, int toPos)
		{
			using (new TxDocumentLog("TxDictationArea","SetTextFromTo",text,fromPos,toPos))
			{
				// The Locked counter stays raised for the whole edit. It is lowered again on each
				// early exit before the throw, and at the end.
				txDocument.Locked++;
	            if (text == null)
	            {
	                txDocument.Locked--;
	                TxDocumentLog.Trace("TxDictationArea", "SetTextFromTo", "text is null", SmIaErrorLevel.Critical);
	                throw new ArgumentNullException("TxDictationArea, SetTextFromTo: text is null");
	            }

				// The offsets are swapped if they arrive reversed, so callers may pass them in
				// either order.
				if (fromPos>toPos) 
				{
					int t =  toPos;
					toPos = fromPos;
					fromPos = t;
				}
				
				// The offsets become absolute positions. With the area at 50..60 and offsets 2..5,
				// this gives 52..55.
				fromPos = textRange.Start+fromPos;
				toPos = textRange.Start+toPos;
	            // A negative offset or one beyond Length fails here. For example, offset 11 in the
	            // 50..60 area gives 61, which is past End.
	            if (fromPos < textRange.Start || toPos > textRange.End ||
	                fromPos > textRange.End || toPos < textRange.Start)
	            {
	                txDocument.Locked--;
	                TxDocumentLog.Trace("TxDictationArea", "SetTextFromTo", "Selection out of area, from < start = " + (fromPos<textRange.Start) + ", to > end = " + (toPos>textRange.End) + ", from > end = " + (fromPos>textRange.End) + ", to < start" + (toPos<textRange.Start), SmIaErrorLevel.Critical);
	                throw new IndexOutOfRangeException("Selection out of area");
	            }

				// Replacing the whole area goes through SetText, and the caret is placed just
				// after the new text.
				if (fromPos==textRange.Start && toPos==textRange.End)
				{
					SetText(text);
	                SelectFromTo(text.Length, text.Length);
				}
				else if (fromPos==textRange.End)
				{
					// After the bounds check and swap, fromPos equal to End forces toPos to End
					// too. This is therefore a pure append, with the caret put at the new end of
					// the area.
					SetText(textRange.GetText()+text);
	                SelectFromTo(textRange.GetText().Length, textRange.GetText().Length);
				}
				else
				{
					// For any other span, a temporary range over the absolute span receives the
					// new text.
					TxRange tempRange = txDocument.RC.CreateRange(fromPos,toPos);
					int start = textRange.Start; // text put in at the area's start stays inside it
					tempRange.SetText(text);
					textRange.Start = start;
					// The temporary range is flagged with Delete once its text is written. Its End
					// is still read on the next line to place the caret.
					tempRange.Delete = true;
	                // The caret offset is the end of the inserted text relative to the area start.
	                // Replacing 52..55 with "xy" in an area starting at 50 leaves tempRange.End at
	                // 54, giving newFrom 4.
	                int newFrom = tempRange.End - textRange.Start;
	                SelectFromTo(newFrom, newFrom);
				}
				// The colour is applied again after every edit path, so inserted text takes the
				// area colour.
				SetForeColor();
				txDocument.Locked--;
			}
		}

        /// <summary>
        /// Replace currently selected text
        /// </summary>
        /// <param name="text"></param>
        public void ReplaceSelection(string text)
        {
			using (new TxDocumentLog("TxDictationArea","ReplaceSelection",text))
			{
				TxDocumentLog.Trace("TxDictationArea", "ReplaceSelection", "Selection within Range: SelStart-RangeStart: " + (txDocument.TX.SelStart-textRange.Start) + "\tSelStart+SelLength-RangeStart: "
	                                                                            + (txDocument.TX.SelStart+txDocument.TX.SelLength-textRange.Start), SmIaErrorLevel.Debug1 );
				// The control's selection is turned into area-relative offsets. If the selection
				// extends past either end of the area, SetTextFromTo throws
				// IndexOutOfRangeException.
				SetTextFromTo(RemoveBinaryCharacters(text),
								txDocument.TX.SelStart-textRange.Start,
								txDocument.TX.SelStart+txDocument.TX.SelLength-textRange.Start);
			}
        }

        /// <summary>
        /// Select from position to position.
        /// </summary>
        /// <param name="fromPos">From position</param>
        /// <param name="toPos">To position</param>
		public void SelectFromTo(int fromPos, int toPos)
		{
			using (new TxDocumentLog("TxDictationArea","SelectFromTo",fromPos,toPos))
			{
				if (fromPos>toPos) 
				{
					int t =  toPos;
					toPos = fromPos;
					fromPos = t;
				}
				
				// With the area at 50..60 and offsets 3..7, the control selects from 53 with
				// length 4. Equal offsets give a caret with length 0.
				int selStart  = textRange.Start+fromPos;
				int selEnd    = textRange.Start+toPos;
				// Both ends may equal End, which allows a caret just after the last character.
				if (selStart>textRange.End || selStart<textRange.Start || selEnd>textRange.End || selEnd<textRange.Start) 
				{
					TxDocumentLog.Trace("TxDictationArea","SelectFromTo", "Position out of area", SmIaErrorLevel.Critical);
					throw new IndexOutOfRangeException("Position out of area");
				}
				txDocument.TX.SelStart  = selStart;
				txDocument.TX.SelLength = selEnd-selStart;
			}
		}

        /// <summary>
        /// Start position of selected text 
        /// </summary>
	    public int SelectionStart
	    {
		    get
		    {
                int selStart = 0;
                int selEnd = 0;
                int selSelStart = txDocument.TX.SelStart;
                int selSelEnd = txDocument.TX.SelStart + txDocument.TX.SelLength;
                // The control's selection is clipped to the area by Intersection. A non-negative
                // result means the clipped start is used; otherwise the property returns -1.
                if (Zentevik.GALNENIA.SmIa.Common.Helper.Intersection(textRange.Start, textRange.End, selSelStart, selSelEnd, ref selStart, ref selEnd) >= 0)
                {
                    // The clipped start becomes an area offset: an overlap starting at 52 in an
                    // area starting at 50 returns 2.
                    int newIntStart = selStart-textRange.Start;
                    TextDocumentLog.MethodTrace("TxDictationArea", "SelectionStart", "returns " + newIntStart);
		            return newIntStart;
                }
                TextDocumentLog.MethodTrace("TxDictationArea", "SelectionStart", "returns -1");
                return -1;
		    }
	    }

        /// <summary>
        /// End position of selected text
        /// </summary>
        public int SelectionEnd
        {
            get
            {
                int selStart = 0;
                int selEnd = 0;
                int selSelStart = txDocument.TX.SelStart;
                int selSelEnd = txDocument.TX.SelStart + txDocument.TX.SelLength;
                if (Zentevik.GALNENIA.SmIa.Common.Helper.Intersection(textRange.Start, textRange.End, selSelStart, selSelEnd, ref selStart, ref selEnd) >= 0)
                {
                    // The clipped end becomes an area offset in the same way, so it is measured
                    // from textRange.Start rather than from the selection start.
                    int newIntEnd = selEnd-textRange.Start;
                    TextDocumentLog.MethodTrace("TxDictationArea", "SelectionEnd", "returns " + newIntEnd);
		            return newIntEnd;
                }
                TextDocumentLog.MethodTrace("TxDictationArea", "SelectionEnd", "returns -1");
                return -1;
            }
        }

        /// <summary>
        /// Return length of area
        /// </summary>
		public int Length
		{
			get
			{
                // The length is measured in document positions between the range ends. It can
                // differ from GetText().Length if the range holds anything besides plain
                // characters.
                return textRange.End-textRange.Start;
			}
		}

	    public override AreaType Type
	    {
	        get { return AreaType.Dictation; }
	    }


        #endregion
    }

}
