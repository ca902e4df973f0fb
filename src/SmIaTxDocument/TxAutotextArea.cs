using System;
using System.Diagnostics;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using Zentevik.GALNENIA.SmIa.Common;
using Zentevik.GALNENIA.SmIa.Editor.Base;
using Zentevik.GALNENIA.SmIa.Editor.Base.Interfaces;
using Zentevik.GALNENIA.SmIa.Editor.TextInterface;

using Tx4oleLib;

namespace Zentevik.GALNENIA.SmIa.Editor.Tx
{
	#region internal class TxCharacterFormatting
	/// <summary>
	/// Saves and restores the character formatting and text back color
	/// </summary>
	internal class TxCharacterFormatting
	{
		short	BaseLine;
		short   FontBold;
		short   FontItalic;
		string	FontName;
		short   FontSize;
		short   FontStrikethru;
		short   FontUnderline;
		short   FontUnderlineStyle;
		uint    ForeColor;
		uint    TextBkColor;

		/// <summary>
		/// Captures the ten character attributes the control reports at this moment.
		/// RestoreFormatting writes the same ten back.
		/// </summary>
		public void SaveFormatting(TXTextControl tx)
		{
			using (new TxDocumentLog("TxCharacterFormatting", "SaveFormatting"))
			{
				BaseLine			= tx.BaseLine;
				FontBold			= tx.FontBold;
				FontItalic			= tx.FontItalic;
				FontName			= tx.FontName;
				FontSize			= tx.FontSize;
				FontStrikethru		= tx.FontStrikethru;
				FontUnderline		= tx.FontUnderline;
				FontUnderlineStyle	= tx.FontUnderlineStyle;
				ForeColor			= tx.ForeColor;
				TextBkColor			= tx.TextBkColor;
			}
		}

		/// <summary>
		/// Whether these assignments affect the selection or the whole text depends on the
		/// control's FormatSelection. RestoreEditorContext sets it to true around this call.
		/// </summary>
		public void RestoreFormatting(TXTextControl tx)
		{
			using (new TxDocumentLog("TxCharacterFormatting", "RestoreFormatting"))
			{
				tx.BaseLine				= BaseLine;
				tx.FontBold				= FontBold;
				tx.FontItalic			= FontItalic;
				tx.FontName				= FontName;
				tx.FontSize				= FontSize;
				tx.FontStrikethru		= FontStrikethru;
				tx.FontUnderline		= FontUnderline;
				tx.FontUnderlineStyle	= FontUnderlineStyle;
				tx.ForeColor			= ForeColor;
				tx.TextBkColor			= TextBkColor;
			}
		}
	}
	#endregion
	#region class TxAutotextArea
	/// <inheritdoc />
	/// <summary>
	/// Handles Protocol-, Scan- and ReportAutotext text.<para/>
	/// It is managing TxJumpPointArea instances inside a text, but itself does not
	/// accept to be jump point.
	/// </summary>
	public class TxAutotextArea : TxArea, IAutotextArea, IInternalAutotextArea
	{
		#region private members
		/// <summary>
		/// rangesList holds the text pieces outside the jump points: one before each jump point
		/// plus one after the last. It is empty when jumpPointList is empty.
		/// </summary>
		private ArrayList		jumpPointList		= null;
		private ArrayList		rangesList			= null;
		/// <summary>
		/// Stays null until one of the setters or Renew assigns it. While it is null, inserted
		/// blanks get no back color.
		/// </summary>
		private	object			originalBackColor	= null;
		/// <summary>
		/// While this is null, HasChanged reports false.
		/// </summary>
		private SnapShotRange	originalRange		= null;
		private	TxCharacterFormatting charFormatting	= null;
		
		#endregion

		#region public methods

		/// <summary>
		/// Constructor
		/// </summary>
		public TxAutotextArea()
		{
			TxDocumentLog.MethodTrace ("TxAutotextArea", "TxAutotextArea");
			
			jumpPointList	= new ArrayList();
			rangesList		= new ArrayList();
			charFormatting	= new TxCharacterFormatting();
		}

		/// <inheritdoc />
		/// <summary>
		/// Changes the content and the properties of the autotext.
		/// </summary>
		/// <param name="text">Plain text</param>
		/// <param name="leadingBlank">Blank before the text.</param>
		/// <param name="trailingBlank">Blank after the text.</param>
		public void SetAutotextFromString(string text, bool leadingBlank, bool trailingBlank)
		{
			using(new TxDocumentLog("TxAutotextArea", "SetAutotextFromString", text, leadingBlank, trailingBlank))
			{
				int selEnd;

				// Must be matched by Locked-- on every exit path. The load methods below undo it
				// in their catch blocks before rethrowing.
				txDocument.Locked++;
				// Clears the old text and jump points and locks window updates.
				// RestoreEditorContext below must run to release the lock.
				SaveEditorContext();

				// An empty string leaves the area empty and unhighlighted after SaveEditorContext
				// cleared it. A null text is not equal to "" and is passed on to SetText.
				if (text != "")
				{
					textRange.SetBackColor(txDocument.VisualisationGuard.AutotextHighlightColor);
					textRange.SetText(text);
				}

				// Save first snapshot
				originalRange = GetSnapShot();
				// if a document is selected the background changes
				originalBackColor = (int)txDocument.TX.BackColor | ( txDocument.VisualisationGuard.AutotextHighlightColor & 0x1000000 );

				// insert leading/trailing blanks
				if (leadingBlank)
					InsertLeadingBlank(textRange);
				// The snapshot above is taken before the blanks go in, so the blanks are never
				// part of the compared text.
				if (trailingBlank)
					selEnd = InsertTrailingBlank(textRange);
				else
					selEnd = textRange.End;
				
				// Place cursor at the end ot the window
				txDocument.TX.SelStart= selEnd;
				// A zero length leaves a plain caret after the trailing blank, or at the area end
				// when there is none.
				txDocument.TX.SelLength=0;

				RestoreEditorContext();

				// Balances the increment at the top of this method.
				txDocument.Locked--;
			}
		}

		/// <inheritdoc />
		/// <summary>
		/// Changes the content and the properties of the autotext.<para/>
		/// Normally used to load images of signatures from the database or for autotext to get formatted contents.
		/// </summary>
		/// <param name="documentData">RTF </param>
		/// <param name="metaData">Metadata for the hole docoument. May be null or binary empty, if the RFT contans the metadata.</param>
		/// <param name="leadingBlank">Blank before the text.</param>
		/// <param name="trailingBlank">Blank after the text.</param>
		public void SetAutotextFromMemory(byte[] documentData, byte[] metaData, bool leadingBlank, bool trailingBlank)
		{
			using(new TxDocumentLog("TxAutotextArea", "SetAutotextFromMemory", leadingBlank, trailingBlank))
			{
				int selEnd;

				if (documentData == null)
				{
					TxDocumentLog.Trace ("TxAutotextArea", "SetAutotextFromMemory", "documentData is null", SmIaErrorLevel.Error);
					throw new ArgumentNullException ("TxAutotextArea, SetAutotextFromMemory: documentData is null");
				}

				// Incremented only after the null check, so the ArgumentNullException needs no
				// undo.
				txDocument.Locked++;
				SaveEditorContext();
			
				// Replace text and attributes
				int charsLoaded = txDocument.TX.Text.Length;

				// The document length was read before loading so the number of inserted characters
				// can be computed afterwards.
				try
				{
					txDocument.TX.LoadFromMemory(documentData, 
						TxDocument.RTF_STORAGE_FORMAT, 
						true);
				}
				catch (Exception exception)
				{
					// RestoreEditorContext and the final Locked-- are skipped on this path, so the
					// window lock and the Locked increment are undone here.
					txDocument.TX.LockWindowUpdate = false;
					txDocument.Locked--;
					TxDocumentLog.Trace ("TxAutotextArea", "SetAutotextFromMemory", "cannot load document: " + exception, SmIaErrorLevel.Error);
					throw new IaTxException ("TxAutotextArea, SetAutotextFromMemory: cannot load document: " + exception);
				}

				// Example: 120 characters before the load and 150 after give 30, so the area is
				// set to end at Start + 30.
				charsLoaded = txDocument.TX.Text.Length - charsLoaded;	//There is a bug in TX5.1! In some cases it does not include the last char.
				textRange.End = textRange.Start + charsLoaded;
				textRange.Update = false;
				//Update ranges
				txDocument.RC.UpdateRanges (textRange.Start, textRange.End - textRange.Start, 0 , true);
				
				// Delete trailing newline
				CheckAndRemoveTrailingNewLine();

				// Load and create metadata
				if (metaData != null && metaData.Length > 0)
				{
					AreaData[] data = null;

					// The metadata bytes are decoded as UTF-8 text and parsed into area
					// descriptions. A null result leaves the area without jump points.
					string headerString = System.Text.Encoding.UTF8.GetString(metaData);
								
					txDocument.LoadAreaDataFromString(headerString, out data, true);

					if (data != null)
						SetupAutoTextMetaData (data);
				}


				// Save first snapshot
				originalRange = GetSnapShot();

				// up to now the backcolor is set to TX Autotext highlight color
				// now do the highlighting with options
				RefreshHighlighting();

				// if a document is selected the background changes
				originalBackColor = (int)txDocument.TX.BackColor | ( txDocument.VisualisationGuard.AutotextHighlightColor & 0x1000000 );


				// insert leading/trailing blanks
				if (leadingBlank)
					InsertLeadingBlank(textRange);
				
				// The returned blank end becomes the caret position only when no jump point takes
				// the caret below.
				if (trailingBlank)
					selEnd = InsertTrailingBlank(textRange);
				else
					selEnd = textRange.End;


				// With jump points present, the caret goes to the first one and selEnd is not
				// used.
				if (jumpPointList.Count > 0)
				{
					((TxJumpPointArea)jumpPointList[0]).GoTo();
				}
				else
				{
					// Place cursor at the end ot the window
					(txDocument.TX).SelStart = selEnd;
					(txDocument.TX).SelLength = 0;
				}


				// Runs only after all text, blanks and metadata are in place, so the restored
				// formatting and the released window lock apply to the finished area.
				RestoreEditorContext();

				txDocument.Locked--;
			}
		}

	
		/// <inheritdoc />
		/// <summary>
		/// Changes the content and the properties of the autotext.
		/// </summary>
		/// <param name="fileName">Filename of the RTF contents</param>
		/// <param name="metaData">MetaData for the hole docoument.</param>
		/// <param name="macroName">TX IDE macroname, executed by DocumentSaveTemplate</param>
		/// <param name="leadingBlank">Blank before the text.</param>
		/// <param name="trailingBlank">Blank after the text.</param>
		public void SetAutotext(string fileName, object metaData, string macroName, bool leadingBlank, bool trailingBlank)
		{
			using(new TxDocumentLog("TxAutotextArea", "SetAutotext", fileName, metaData, macroName, leadingBlank, trailingBlank))
			{
				int selEnd;

				if (fileName == null)
				{
					TxDocumentLog.Trace ("TxAutotextArea", "SetAutotext", "fileName is null", SmIaErrorLevel.Error);
					throw new ArgumentNullException ("TxAutotextArea, SetAutotext: fileName is null");
				}

				txDocument.Locked++;
				SaveEditorContext();

				
				// metaData must be null or a string, since any other type fails this cast. When it
				// is set, the content file is loaded in TX format, otherwise as RTF.
				bool loadMeta = (      (metaData != null)
									&& (((string)metaData).Length > 0)
								 );

				int charsLoaded = txDocument.TX.Text.Length;
				try
				{
					if (loadMeta)
						txDocument.TX.Load (fileName,
											0,
											TxDocument.TX_STORAGE_FORMAT,
											true);
					else
						txDocument.TX.Load (fileName,
											0,
											TxDocument.RTF_STORAGE_FORMAT,
											true);
				}
				catch (Exception exception)
				{
					// RestoreEditorContext and the final Locked-- are skipped on this path, so the
					// window lock and the Locked increment are undone here.
					txDocument.TX.LockWindowUpdate = false;
					txDocument.Locked--;
					TxDocumentLog.Trace ("TxAutotextArea", "SetAutotext", "cannot load document: " + fileName + ", " + exception, SmIaErrorLevel.Error);
					throw new IaTxException ("TxAutotextArea, SetAutotext: cannot load document: " + fileName + ", " + exception);
				}

				charsLoaded = txDocument.TX.Text.Length - charsLoaded;	//There is a bug in TX5.1! In some cases it does not include the last char.
				textRange.End = textRange.Start + charsLoaded;
				textRange.Update = false;

				//Update ranges
				txDocument.RC.UpdateRanges (textRange.Start, textRange.End - textRange.Start, 0, true);

				// Delete trailing newline
				CheckAndRemoveTrailingNewLine();

				// if a document is loaded, the leading blank only should be set, IF some text
				// was loaded
				if (leadingBlank)
					InsertLeadingBlank(textRange);

				
				// Only the first call sets the color here; later calls keep the earlier value. The
				// leading blank above is inserted before this, so it gets no back color while
				// originalBackColor is still null.
				if (originalBackColor == null)
					originalBackColor = textRange.BackColor;
				
				// From here on fileName names the file the area data is read from.
				if (loadMeta)		//When using an image as autotext, the loaded image is in the RTF file, not in the metadata file.
					fileName = (string)metaData;
				
				AreaData[] data			    = null;
				// A failed load is only logged as a warning, because a file without metadata is a
				// normal case.
				if (!txDocument.LoadAreaData (fileName, out data, true))
					TxDocumentLog.Trace ("TxDocument", "SetAutotext", "cannot load area data from file: " + fileName + " (maybe file has no metadata)", SmIaErrorLevel.Warning);

				if (data != null)
					SetupAutoTextMetaData (data);

				// Save first snapshot
				originalRange = GetSnapShot();

				// up to now the backcolor is set to TX Autotext highlight color
				// now do the highlighting with options
				RefreshHighlighting();

				// insert trailing blanks
				if (trailingBlank)
					selEnd = InsertTrailingBlank(textRange);
				else
					selEnd = textRange.End;
				
				// With jump points present, the caret goes to the first one and selEnd is not
				// used.
				if (jumpPointList.Count > 0)
				{
					((TxJumpPointArea)jumpPointList[0]).GoTo();
				}
				else
				{
					// Place cursor at the end of the window
					txDocument.TX.SelStart= selEnd;
					txDocument.TX.SelLength=0;
				}

				RestoreEditorContext();

				txDocument.Locked--;
			}
		}
		#endregion

		#region private and internal methods

		/// <summary>
		/// Creates jump point areas from area descriptions whose from/to are relative to the area
		/// start. Each jump point insertion can add characters, and charsLoaded shifts every later
		/// position by that growth. Example: if the first jump point adds 2 characters, a later
		/// "from" of 10 maps to StartPosition + 12. Load is set for the whole loop and reset at the
		/// end.
		/// </summary>
		private void SetupAutoTextMetaData(AreaData[] data)
		{
			txDocument.Load = true;

			// Sort lists to be sure area id count is equal to metafile (important for automatic regions)
            Array.Sort (data, new AreaDataCompareClass());

			// currentStartPos walks from the area start past each jump point, marking where the
			// next text piece begins.
			int				currentStartPos	= StartPosition;
			int				charsLoaded		= 0;
			ISplitInfo		split			= null;
			IDeletionInfo	deletion		= null;

			foreach (AreaData areaData in data)
			{
				if (areaData.type == AreaType.JumpPoint)
				{
					TxRange rangeJumppoint = txDocument.RC.CreateRange(StartPosition + areaData.from + charsLoaded,
						StartPosition + areaData.to + charsLoaded);
					// The length before insertion gives the growth this jump point adds.
					int len	= txDocument.TX.Text.Length;

					//TX Bug! Range end must be collapsed to range.Start before inserting any new items!
					int save = textRange.End;
					textRange.End = textRange.Start;
					TxJumpPointArea jumpPointArea = (TxJumpPointArea)txDocument.InsertAreaAt(areaData.type, rangeJumppoint, out split, out deletion);
					// Restores the end so the area again covers all of its text.
					textRange.End = save;

					// Every attribute value is stored on the jump point as a string.
					Hashtable myHashTable = new Hashtable();
					txDocument.AttribFromString(areaData.attributes, myHashTable);

					foreach(DictionaryEntry de in myHashTable)
						jumpPointArea[de.Key.ToString()] = (de.Value).ToString();

					charsLoaded += txDocument.TX.Text.Length - len;

					if (areaData.type == AreaType.JumpPoint)
					{
						jumpPointList.Add (jumpPointArea);
						
						// The piece runs from the previous jump point's end to this one's start.
						rangeJumppoint = txDocument.RC.CreateRange (currentStartPos, jumpPointArea.StartPosition);
						currentStartPos = jumpPointArea.EndPosition;
						this.rangesList.Add (rangeJumppoint);
					}

				} // end if (areaData.type == AreaType.JumpPoint)
			}

			// The last piece, from the last jump point to the area end, is added only when jump
			// points exist, so rangesList stays empty otherwise.
			if (jumpPointList.Count > 0)
			{
				TxRange rangeText = txDocument.RC.CreateRange (currentStartPos, textRange.End);
				this.rangesList.Add (rangeText);
			}

			txDocument.Load = false;
		}

		/// <summary>
		/// Formatting is saved before the content is cleared, so RestoreEditorContext can put back
		/// the attributes seen on entry.
		/// </summary>
		private void SaveEditorContext()
		{
			// Save formatting and background color
			charFormatting.SaveFormatting (txDocument.TX);

			// include special region in window update lock
			(txDocument.TX).LockWindowUpdate = true;

			// Autotext loses JPs!!!
			// Remove all jumppoints (BIUG 135389)

			// Set back color "unhighlighted"
			textRange.BackColor = 0xFFFFFF | txDocument.VisualisationGuard.AutotextHighlightColor & 0x1000000;

			// Delete existing contents
			textRange.SetText ("");

			// The text is already cleared above, so the jump points are removed without deleting
			// text.
			foreach (TxJumpPointArea jumpPoint in jumpPointList)
			{
				txDocument.DeleteArea (jumpPoint.Id, false);
			}
			jumpPointList.Clear ();
			ClearRangeList ();
			// Leaves the caret at the area start so new content is inserted there.
			SetCursorToStart ();
		}

		/// <summary>
		/// Ends the window update lock begun in SaveEditorContext.
		/// </summary>
		private void RestoreEditorContext()
		{
			// avoid change of backcolor fore color, font name and size
			// of the first char of the area when inserting text
			bool saveFormatSelection	= (txDocument.TX).FormatSelection;
			(txDocument.TX).FormatSelection	= true;
			
			// FormatSelection is forced to true for this call and then put back to its previous
			// value.
			charFormatting.RestoreFormatting (txDocument.TX);

			(txDocument.TX).FormatSelection	= saveFormatSelection;

			(txDocument.TX).LockWindowUpdate = false;
		}

		/// <summary>
		/// The range is collapsed at the area start, so the blank is inserted rather than replacing
		/// text. The blank is colored before the range is marked deleted, because the range is no
		/// longer tracked after that.
		/// </summary>
		private void InsertLeadingBlank(TxRange insertRange)
		{
			TxRange blankRange		= txDocument.RC.CreateRange(insertRange.Start, insertRange.Start); //"insert mode"!
			blankRange.SetText (" ");
			if (originalBackColor != null)
				blankRange.SetBackColor((int)originalBackColor);

			blankRange.Delete = true; // Leading blank not belongs to area!
		}

		/// <summary>
		/// Removes at most one trailing "\n"; other text at the end is left alone.
		/// </summary>
		private void CheckAndRemoveTrailingNewLine()
		{
			string s = textRange.GetText();
			if(s != null)
			{
				if(s.EndsWith("\n")) //TX adds one invisible newline char at the end of every document
				{
					int		len			= txDocument.TX.Text.Length;
					TxRange deleteRange	= txDocument.RC.CreateRange(textRange.End - 1, textRange.End);
					deleteRange.SetText("");
					deleteRange.Delete = true;
					// The area end is still shifted back by one through UpdateRanges when the text
					// length did not change.
					if(txDocument.TX.Text.Length - len == 0) // In case of readonly doc or area!
						txDocument.RC.UpdateRanges (textRange.End - 1, 1, 0, true);
				}
			}
		}

		/// <summary>
		/// Returns the end of the inserted blank, which callers use as the caret position.
		/// </summary>
		private int InsertTrailingBlank(TxRange insertRange)
		{
			int selEnd;
			//Use "overwrite mode" - the trailing blank does not belong to the area, but to the
			//text following this area (if anny)!
			TxRange blankRange		= txDocument.RC.CreateRange(insertRange.End, insertRange.End);
			blankRange.SetText (" ");
			if (originalBackColor != null)
				blankRange.SetBackColor((int)originalBackColor);

			selEnd = blankRange.End;
			blankRange.Delete = true;  // Trailing blank not belongs to area!

			return selEnd;
		}

		/// <summary>
		/// Rebuilds jump points and text pieces from the document's jump points that lie fully
		/// inside this area. A jump point is skipped only if it lies inside one collected earlier,
		/// so the result depends on the order GetAreas returns.
		/// </summary>
		internal void Renew ()
		{
			using (new TxDocumentLog ("TxAutotextArea", "Renew"))
			{
				// reset the jump anchor infos
				ArrayList jumpPoints = new ArrayList ();
                jumpPointList.Clear();
				ClearRangeList ();

                // Get jump anchors
                IAreaCollection childs = txDocument.GetAreas (AreaType.JumpPoint, true);
                if (childs != null)
                {

                    // Add new ones, if text to parents area
                    foreach (TxJumpPointArea jumpPoint in childs)
                    {
                        if (jumpPoint.StartPosition >= this.StartPosition && jumpPoint.EndPosition <= this.EndPosition)
                        {
                            bool alreadyGot = false;
                            foreach (TxJumpPointArea checkJumpPoint in jumpPoints)
                            {
                                if (jumpPoint.StartPosition >= checkJumpPoint.StartPosition && jumpPoint.EndPosition <= checkJumpPoint.EndPosition)
                                {
                                    alreadyGot = true;
                                    break;
                                }
                            }
                            if (!alreadyGot)
                            {
                                jumpPoints.Add(jumpPoint);
                            }
                        }
                    }

                    // build ranges
                    if (jumpPoints.Count > 0)
                    {
                        // Each piece spans from the previous jump point's end, or the area start,
                        // to the next jump point's start.
                        int lastEndPosition = this.StartPosition;
                        foreach (TxJumpPointArea jumpPoint in jumpPoints)
                        {
                            jumpPointList.Add(jumpPoint);
                            TxRange rangeJumppoint = txDocument.RC.CreateRange(lastEndPosition, jumpPoint.StartPosition);
                            rangesList.Add(rangeJumppoint);
                            lastEndPosition = jumpPoint.EndPosition;
                        }
                        TxRange rangeText = txDocument.RC.CreateRange(lastEndPosition, EndPosition);
                        rangesList.Add(rangeText);
                    }
                }

				// Keeps the control's back color and copies only the 0x1000000 bit of the
				// highlight color. Example: a back color of 0xFFFFFF and a highlight with that bit
				// set give 0x1FFFFFF. RefreshHighlighting then ignores this value.
				originalBackColor = (int)txDocument.TX.BackColor | ( txDocument.VisualisationGuard.AutotextHighlightColor & 0x1000000 );

				// avoid ranges to be deleted on snapshot clear
				originalRange = GetSnapShot();
				jumpPoints = null;
			}
		}

		/// <summary>
		/// Makes range list valid for dirty check!
		/// </summary>
		public void BuildRangesList ()
		{
			// Clear the ranges-list
			ClearRangeList();

			// With no jump points the list stays empty, and GetSnapShot and RefreshHighlighting
			// fall back to textRange.
			if (jumpPointList.Count == 0)
				return;     // Not relevant

			int lastEndPosition	            = StartPosition;

            // For every custom jump point add an range
			foreach(TxJumpPointArea jumpPoint in jumpPointList)
			{
				TxRange rangeTextBefore     = txDocument.RC.CreateRange(lastEndPosition, jumpPoint.StartPosition);
				lastEndPosition             = jumpPoint.EndPosition;
				rangesList.Add (rangeTextBefore);
			}
            // Add the last range - from the las jump to end of the text
			rangesList.Add (txDocument.RC.CreateRange (lastEndPosition, EndPosition));
		}

        /// <summary>
        /// Clears all ranges in the list and clears the list
        /// </summary>
		private void ClearRangeList()
		{
			// Ranges are marked deleted before the list is cleared, so they stop being tracked in
			// the collection.
			foreach(TxRange range in rangesList)
				range.Delete = true; // avoid that ranges can be found in the collection anymore
			rangesList.Clear();
		}
		
		
		/// <summary>
		/// With jump points, the snapshot joins only the text outside them, so typing inside a jump
		/// point does not count as a change. Without them, the whole area text and length are used.
		/// </summary>
		private SnapShotRange GetSnapShot()
		{
			using (new TxDocumentLog("TxAutotextArea", "GetSnapShot"))
			{
				SnapShotRange	snapShot		= new SnapShotRange(-1, "");

				if (rangesList.Count > 0)
				{
					snapShot.length = 0;
					// build result string by iteratig through ranges
					foreach(TxRange range in rangesList)
					{
						// Pieces whose text is null add nothing to the text or the length.
						if(range.GetText() != null)
						{
                            snapShot.text += range.GetText();           // build the result string
							snapShot.length += range.GetText().Length;  // remember the length
						}
					}
				}
				else
				{
					// no jumps defined: simple text
					snapShot.length = textRange.End - textRange.Start;
					if (textRange.GetText() != null)
						snapShot.text = textRange.GetText();
				}

				return snapShot;
			}
		}

		/// <inheritdoc />
		/// <summary>
		/// Refreshes all jumppoints and the highlight rectangle.
		/// </summary>
		public void RefreshHighlighting()
		{
			this.RefreshHighlighting (txDocument.VisualisationGuard.AutotextHighlightColor);
		}

		/// <summary>
		/// Refreshes all jumppoints and the highlight rectangle.
		/// </summary>
		/// <param name="color">Color, that should be set (OLE-format)</param>
		public void RefreshHighlighting(int color)
		{
			using (new TxDocumentLog ("TxAutotextArea", "RefreshHighlighting", color))
			{
				// A color with the 0x1000000 bit set leaves the highlighting unchanged.
				if ((color & 0x1000000) == 0) 
				{
					if(rangesList.Count > 0)
					{
						foreach(TxRange range in rangesList)
							range.SetBackColor (color);
					}
					else
						textRange.SetBackColor(color);
				}
			}
		}

		/// <summary>
		/// Rebuilds the text pieces for this area and for every nested autotext area it contains.
		/// </summary>
		private void RestoreAutoTextAreas()
		{
			// Restore ranges lost,
			// when this area was checked out
			BuildRangesList ();

			// Restore ranges of sub autotext areas
			ArrayList children = txDocument.GetChildren(this, null, true);
			if(children != null && children.Count > 0)
			{
				for(int i=0; i<children.Count; i++)
				{
					if (((IArea)children[i]).Type == AreaType.AutoText)
						((TxAutotextArea)children[i]).BuildRangesList ();
				}
			}
		}

		/// <inheritdoc />
		/// <summary>
		/// Sets the visibility of an area.
		/// </summary>
		public override void Show(bool showArea)
		{
			using (new TxDocumentLog("TxAutotextArea", "Show", showArea))
			{
				// Ranges are rebuilt only when a hidden area becomes visible. A hidden area asked
				// to hide again is left alone.
				if (showArea && IsHidden())
				{
					base.Show (showArea);
					// Restore ranges lost,
					// when this area was checked out
					RestoreAutoTextAreas ();
					if(jumpPointList.Count >0)
						((TxJumpPointArea)jumpPointList[0]).GoTo();
				}
				else if (!IsHidden())
				{
					base.Show (showArea);
				}
			}
		}

		/// <inheritdoc />
		/// <summary>
		/// If bDeleteText is true then the all contents of the area is deleted at the underlying TXTextControl.<para/>
		/// In every case the area will be gone. (= removed from area collection and event publisher, if containing listeners)
		/// </summary>
		public override void Delete(bool bDeleteText)
		{
			using(new TxDocumentLog("TxAutotextArea", "Delete", bDeleteText))
			{
				// The selection is captured before anything is deleted and restored as the last
				// step.
				TextSelection savedTextAttribute	= txDocument.GetTextSelection (true);

				// Jump points are removed before the text goes, while their ids still refer to
				// existing areas.
				if (bDeleteText)
				{
					// Delete jump point interface elements!!
					foreach(TxJumpPointArea jumpPoint in jumpPointList)
						txDocument.DeleteArea(jumpPoint.Id, bDeleteText);
				}

				// The highlight is undone before the text is cleared.
				if (originalBackColor != null)
					this.RefreshHighlighting ((int)originalBackColor);

				if(bDeleteText)
					textRange.SetText ("");

				// After this the area has no textRange, so members that read it must not be used
				// on this instance.
				if(textRange != null)
				{
					textRange.Delete = true; // avoid that this area can be found in the collection anymore
					textRange = null;
				}

				ClearRangeList();

				savedTextAttribute.Restore();
			}
		}

		/// <inheritdoc />
		/// <summary>
		/// Gets the special jump point, where the cursor is actually.<para/>
		/// If there is no jump point at the cursor, this methode returns null.
		/// </summary>
		/// <returns>The jump point (or null) where the cursor is located.</returns>
		internal IJumpPointArea GetCurrentJumpPoint (ref CursorPosition cursorPosition)
		{
			using(new TxDocumentLog ("TxAutotextArea", "GetCurrentJumpPoint", cursorPosition))
			{
				// Stays Undefined whenever null is returned.
				cursorPosition = CursorPosition.Undefined;

				if (jumpPointList.Count == 0)
					return null;

				int actualCursorPosition		= txDocument.TX.SelStart;

				// Check each jump point, if cursor is inside
				foreach(TxJumpPointArea jumpPoint in jumpPointList)
				{
					// The start is checked first, so an empty jump point, or a caret between two
					// adjacent jump points, reports JumpPointStart of the first match in list
					// order.
					if (jumpPoint.StartPosition == actualCursorPosition)
					{
						cursorPosition = CursorPosition.JumpPointStart;
						return jumpPoint;
					}
					if (jumpPoint.EndPosition == actualCursorPosition)
					{
						cursorPosition = CursorPosition.JumpPointEnd;
						return jumpPoint;
					}
					if (jumpPoint.StartPosition < actualCursorPosition && jumpPoint.EndPosition > actualCursorPosition)
					{
						cursorPosition = CursorPosition.JumpPointMiddle;
						return jumpPoint;
					}
				}
			}
			return null;
		}

		#endregion

		#region public interface methods

		/// <summary>
		/// Returns the type of this area.
		/// </summary>
		public override AreaType Type
		{
			get
			{
				return AreaType.AutoText;
			}
		}

		/// <inheritdoc />
		/// <summary>
		/// Indactes, if an autotext has changed before. ( or was not changed after last renewal of stored)<para/>
		/// </summary>
		public bool HasChanged
		{
			get
			{
				// Without a stored snapshot no change is reported.
				if(originalRange == null || originalRange.length < 0)
					return false;
				
				SnapShotRange newRange = GetSnapShot();
				return (  (originalRange.length != newRange.length)
						||(originalRange.text != newRange.text)
					   );
			}
		}


		#endregion

		#region class SnapShotRange

		internal sealed class SnapShotRange
		{
			public int length		= 0;
			public string text		= null;


			public SnapShotRange (int length, string text)
			{
				this.length		= length;
				this.text		= text;
			}

			public void Show ()
			{
				MessageBox.Show (
							"Len: " + this.length.ToString() + "\n"
							+ "Text: " + this.text
							, "Info");
			}
		}

		#endregion
	}
	#endregion
}
