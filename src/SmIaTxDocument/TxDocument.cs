/*
 * Wraps a text-control OCX as a TextDocument so the editor framework can read and change its text,
 * selection and tracked areas. Initialize takes the control (unwrapping an AxHost), attaches a
 * window wrapper and a range caretaker, starts the visualisation guard, and can rebuild areas from
 * metadata. Areas hold TxRange objects created through RC; RemoveSelection, the split methods and
 * AlignAreas keep those ranges in step with edits through RC.UpdateRanges or new ranges. The
 * Locked counter is shared by bulk operations and switches the visualisation guard on and off, so
 * each increment needs a matching decrement. Selection, cursor and word-surrounding queries read
 * SelStart, SelLength and Text straight from the control, and Dispose relies on the caretaker and
 * window that Initialize creates.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Diagnostics;
using Tx4oleLib;
using System.Runtime.InteropServices;


using Zentevik.GALNENIA.SmIa.Common;

using Zentevik.GALNENIA.SmIa.Editor.Base;
using Zentevik.GALNENIA.SmIa.Editor.TextInterface;
using Zentevik.GALNENIA.SmIaInternalTI;

namespace Zentevik.GALNENIA.SmIa.Editor.Tx
{
	/// <summary>
	/// This class implements and acts as an editor using the Tx Text Control OCX.
	/// </summary>
	public sealed class TxDocument : TextDocument
	{
		#region internal constant field definitions
		// constants used with the OCX functions
		internal const int RTF_STORAGE_FORMAT = 0x0005;
		/// <summary>
		/// Both format codes go to the control's save and load calls; TX_STORAGE_FORMAT is also the
		/// key of the paragraph separator entry in formatStringTable.
		/// </summary>
		internal const int TX_STORAGE_FORMAT = 0x0003;

		#endregion

		#region private/internal field definitions

		/// <summary>
		/// One shared snapshot: StoreSelection, RestoreSelection and HasSelectionChanged all work
		/// on this object, so a Store overwrites whatever an earlier Store saved.
		/// </summary>
		private InternalTxSelection storedSelection = null;

		/// <summary>
		/// Stays null until Initialize succeeds; every selection property and text query reads from
		/// this control.
		/// </summary>
		private TXTextControl txDocument  = null;
		private TxRangeCaretaker txRangeCare  = null;
		private TxWindow txWindow = null;
		/// <summary>
		/// Nesting depth of bulk operations; read and written only through Locked.
		/// </summary>
		private int m_iLocked = 0;
		/// <summary>
		/// True only while the private Initialize rebuilds areas from metadata.
		/// </summary>
		private bool m_bLoad = false;
		#endregion


		/// <summary>
		/// The control set by Initialize; null before that.
		/// </summary>
		public TXTextControl TX
		{
			get
			{
				return this.txDocument;
			}
		}
		/// <summary>
		/// The caretaker that creates and shifts all area ranges; created in Initialize.
		/// </summary>
		public TxRangeCaretaker RC
		{
			get
			{
				return this.txRangeCare;
			}
		}

		/// <summary>
		/// Derived from the control, so it reflects any caret movement made directly on the OCX.
		/// </summary>
		protected override int SelectionStart
		{
			get
			{
				return this.TX.SelStart;
			}
			set
			{
				// The end is captured before SelStart moves because SelectionEnd is computed from
				// SelStart; e.g. selection 10..15 and start set to 12 keeps end 15 (length 3),
				// while start set to 20 gives end max(15,20)=20 and length 0.
				int selectionEnd = Math.Max( this.SelectionEnd, value );
				this.TX.SelStart = value;
				this.SelectionEnd = selectionEnd;
			}
		}
		protected override int SelectionEnd
		{
			get
			{
				// End is exclusive: SelStart 10 with SelLength 5 gives 15.
				return this.TX.SelStart + this.TX.SelLength;
			}
			set
			{
				// An end past the start only changes the length; an end at or before the start
				// moves the start there and selects back to the old start, e.g. start 10 and end
				// set to 6 gives SelStart 6, SelLength 4.
				if ( value > this.TX.SelStart )
				{
					this.TX.SelLength = value - this.TX.SelStart;
					return;
				}
				int selStart = this.TX.SelStart;
				this.TX.SelStart = value;
				this.TX.SelLength = selStart - this.TX.SelStart;
			}
		}

		#region construction / destruction
		/// <summary>
		/// The control, window and caretaker are only attached later by Initialize.
		/// </summary>
		public TxDocument()
		{
			TextDocumentLog.MethodTrace("SmIaTxDocument", "TxDocument");
			txRangeCare = null;
			this.txDocument = null;
			this.storedSelection = (InternalTxSelection)this.GetTextSelection( false );
		}
		#endregion construction / destruction

		/// <summary>
		/// A snapshot of the current selection; with store true it also remembers it so Restore can
		/// return to it, which FindText uses when a search fails.
		/// </summary>
		public override TextSelection GetTextSelection( bool store )
		{
			InternalTxSelection inSel = new InternalTxSelection( this );		// Create Selection Object with actual selection and range
			if ( store ) inSel.Store( );							// Store "old" selection
			return inSel;
		}


		/// <summary>
		/// Raising the count from 0 turns the visualisation guard on, and any value of 0 or less
		/// turns it off and is clamped to 0; e.g. 0→1 starts the guard, 1→2 and 2→1 change only the
		/// count, 1→0 stops it.
		/// </summary>
		public int Locked
		{
			get
			{
				return this.m_iLocked;
			}
			set
			{
				if ( value <= 0 )
				{
					value = 0;
					TxDocumentLog.Trace("TxDocument", "Locked", "IsVisGuardRunning = false");
					((TxVisualisationGuard)this.VisualisationGuard).SetVisGuard( false );
				}
				else if ( m_iLocked == 0 && value != 0 )
				{
					TxDocumentLog.Trace("TxDocument", "Locked", "IsVisGuardRunning = true");
					((TxVisualisationGuard)this.VisualisationGuard).SetVisGuard( true );
				}
				m_iLocked = value;
			}
		}
		public bool Load
		{
			get
			{
				return this.m_bLoad;
			}
			set
			{
				this.m_bLoad = value;
			}
		}

		/// <summary>
		/// Stops the guard and detaches caretaker events before releasing the window handle; a
		/// failed release is logged as a warning and not rethrown.
		/// </summary>
		public override void Dispose( )
		{
			using ( new TxDocumentLog( "TxDocument", "Dispose" ) )
			{
				this.VisualisationGuard.Stop();
				txRangeCare.DetachEvents();
				try
				{
					this.txWindow.ReleaseHandle();
				}
				catch ( System.Exception )
				{
					TxDocumentLog.Trace("TxDocument", "Dispose", "Destroying Tx window handle failed", SmIaErrorLevel.WARNING);
				}
			}
		}

		/// <summary>
		/// Returns false when obj, or the OCX inside an AxHost, is not a TXTextControl; otherwise
		/// wires up the window wrapper from the control's hWnd, the caretaker and the guard before
		/// any metadata is read, since rebuilding areas needs RC.
		/// </summary>
		public override bool Initialize(object obj, object metaData)
		{
			using ( new TxDocumentLog("TxDocument", "Initialize", obj, metaData) )
			{
				try
				{
					if (obj is AxHost)
					{
						obj = ((AxHost)obj).GetOcx();
					}

					txDocument = ( TXTextControl )obj;
				}
				catch( System.Exception exc )
				{
					TxDocumentLog.Trace("TxDocument", "Initialize", exc.ToString(), SmIaErrorLevel.FATAL);
					return false;
				}
				this.txWindow = new TxWindow( this, new IntPtr( txDocument.hWnd ) );
				this.txDocument.HideSelection = false;
				this.txRangeCare = new TxRangeCaretaker(this.txDocument, this);
				this.VisualisationGuard.Start();

				// Resets the paragraph separator on each Initialize, replacing any value set
				// earlier through SetParagraphFormatString.
				formatStringTable[ TxDocument.TX_STORAGE_FORMAT ] = "\n";
				// load the meta data (if any), if metaData == null, the documentSupports
				// no additional areas like hotspots and is therefore always considered
				// "loaded" correctly,
				// if metaData == "" (empty), an empty area list is assumed...
				//
				if ( metaData == null ) return true;
				// metaData must be null or a string; null and the empty string both mean the
				// document has no areas to load and count as success.
				if ( ( string ) metaData == "" ) return true;

				AreaData[] areaData = null ;

				// A failed metadata load makes Initialize return false although the control is
				// already attached and the guard running.
				if (!this.LoadMetaData((string)metaData, out areaData))
					return false;
				if (areaData != null)
					this.Initialize( areaData );

				return true;
			}
		}

		/// <summary>
		/// Rebuilds areas from parsed metadata: each entry gets an area of its id and type with a
		/// fresh range from RC, its attribute string is parsed and copied in as string key/value
		/// pairs, and it is appended to the collection; Load stays true for the whole pass.
		/// </summary>
		private bool Initialize ( AreaData[] data )
		{
			Load = true;
			TxArea newArea;
			Hashtable attribs;
			foreach ( AreaData ad in data )
			{
				newArea = (TxArea) this.GetFactory().NewArea( ad.id, ad.type, this, RC.CreateRange( ad.from, ad.to ) );
				attribs = new Hashtable();
				TextDocument.AttributesFromString( ad.attributes, attribs );
				foreach ( DictionaryEntry de in attribs )
				{
					newArea[de.Key.ToString()] = de.Value.ToString();
				}
				this.areaCollection.Insert( -1, newArea );
			}
			// Autotexts are renewed only after every area exists, so a renewal can see all the
			// areas it may depend on.
			IAreaCollection autotexts = this.GetAreas( AreaType.Autotext, false );
			if ( autotexts != null)
			{
				foreach (IArea tempArea in autotexts)
				{
					((TxAutotextArea)tempArea).Renew();
				}
			}
			Load = false;
			return true;
		}
		/// <summary>
		/// Resolves overlap between the given area and every other Read area starting at the same
		/// position; e.g. with area 10..20, a Read area 10..14 makes the area start at 14, while a
		/// Read area 10..25 is moved to start at 20.
		/// </summary>
		public void	FreeNestedArea ( TxDictationArea area )
		{
			if ( area == null ) 
			{
				TxDocumentLog.Trace("TxDocument", "FreeNestedArea", "area is null", SmIaErrorLevel.FATAL);
				throw new ArgumentNullException ( "TxDocument, FreeNestedArea: area is null" );
			}
			using (  new TxDocumentLog( "TxDocument", "FreeNestedArea" , area.Id ) )
			{
				ArrayList areaArrayList = areaCollection.RawAreaArrayList;
				foreach (TxArea TempArea in areaArrayList)
				{
					if ((TempArea != area) && (TempArea.Type == AreaType.Read) && (TempArea.StartPosition == area.StartPosition))
					{
						if (TempArea.EndPosition < area.EndPosition) 
							area.StartPosition = TempArea.EndPosition; 
						else
							TempArea.StartPosition = area.EndPosition;
					}
				}
			}
		}
		/// <summary>
		/// Skipped while Locked is above 0, so it never runs inside another bulk operation or
		/// inside itself, since it raises Locked too.
		/// </summary>
		public void CheckAutotextsAndFields()
		{
			if (this.Locked > 0)
				return;
			
			using (new TxDocumentLog( "TxDocument", "CheckAutotextsAndFields" ) )
			{
				try
				{
					Locked ++;

					AreaCollection.AreaFilterOptions savedAreaFilterOptions, txFilterOptions;
					// The current filter is copied so that it can be put back after the scan over
					// all SmIa areas.
					savedAreaFilterOptions = new AreaCollection.AreaFilterOptions(areaCollection.FilterOptions);

					txFilterOptions = new AreaCollection.AreaFilterOptions( AreaType.SmIaAll, false, false, Direction.Both, true, null);
					areaCollection.FilterOptions = txFilterOptions;
					// IDs are collected first and deleted after the loop, because deleting while
					// enumerating the collection would change it under the foreach.
					ArrayList toDelete = new ArrayList();

					// iterate over all areas and search for not visible areas...
					foreach (IArea iTempArea in areaCollection)
					{
						// Only visible areas are checked: changed autotexts are deleted, changed
						// jump points with a live range lose their mask, and jump points marked
						// ToDelete or whose range is flagged for deletion are deleted.
						if (((TxArea)iTempArea).IsVisible())
						{
							// Autotext Areas
							if (iTempArea.Type == AreaType.Autotext && ((TxAutotextArea)iTempArea).HasChanged)
							{
								toDelete.Add(iTempArea.Id);
							}
							else if (iTempArea.Type == AreaType.Jump && ((TxJumpPointArea)iTempArea).Range != null && !((TxJumpPointArea)iTempArea).Range.Delete && ((TxJumpPointArea)iTempArea).HasChanged && !((TxJumpPointArea)iTempArea).ToDelete)
							{
								((TxJumpPointArea)iTempArea).RemoveMask();
							}
							if ((iTempArea.Type == AreaType.Jump) && (((TxJumpPointArea)iTempArea).ToDelete || (((TxJumpPointArea)iTempArea).Range != null && ((TxJumpPointArea)iTempArea).Range.Delete)))
								toDelete.Add(iTempArea.Id);
						}
					}
					// delete all areas marked so far
					foreach (int AreaID in toDelete)
					{
						this.DeleteArea( AreaID, false );
					}
					areaCollection.FilterOptions = savedAreaFilterOptions;
				}
				finally
				{
					// Runs even when the scan throws, so the lock count and the guard state stay
					// balanced.
					Locked --;
				}
			}
		}
		/// <summary>
		/// With bSaveGuids the document's Guid and RecoveryId are saved before parsing and written
		/// back afterwards, so loading area data leaves the document's identity unchanged; without
		/// it, whatever the base loader sets stays.
		/// </summary>
		public bool LoadAreaDataFromString( string dataString, out AreaData[] areaData, bool bSaveGuids ) 
		{
			using ( new TxDocumentLog("TxDocument", "LoadAreaDataFromString", bSaveGuids))
			{
				//special method to suppress document guid
				//necessary for test framework
				string tempGuid, tempRecoveryId;
				bool bRet;
				tempGuid = tempRecoveryId = "";
				if (bSaveGuids)
				{
					tempGuid = this.Guid;
					tempRecoveryId = this.RecoveryId;
				}

				bRet = base.LoadMetaDataFromString(dataString, out areaData);

				if (bSaveGuids)
				{
					this.Guid = tempGuid; 
					this.RecoveryId = tempRecoveryId;
				}
				return bRet;
			}
		}
		/// <summary>
		/// File variant of LoadAreaDataFromString with the same Guid and RecoveryId handling; a
		/// null filename throws before anything is read.
		/// </summary>
		public bool LoadAreaData( string filename, out AreaData[] areaData, bool bSaveGuids )
		{
			using ( new TxDocumentLog("TxDocument", "LoadAreaData", filename, bSaveGuids ))
			{
				//special method to suppress document guid
				//necessary for test framework
				string tempGuid, tempRecoveryId;
				bool bRet;
				if (filename == null) 
				{
					TxDocumentLog.Trace("TxDocument", "LoadAreaData", "filename is null", SmIaErrorLevel.FATAL);
					throw new ArgumentNullException( "TxDocument, LoadAreaData: filename is null" );
				}
				tempGuid = tempRecoveryId = "";
				if (bSaveGuids)
				{
					tempGuid = this.Guid;
					tempRecoveryId = this.RecoveryId;
				}

				bRet = base.LoadMetaData(filename, out areaData);

				if (bSaveGuids) 
				{
					this.Guid = tempGuid; 
					this.RecoveryId = tempRecoveryId;
				}
				return bRet;
			}
		}
		public bool AttribFromString ( string attributes, IDictionary dictionary )
		{
			TextDocumentLog.MethodTrace("TxDocument", "AttribFromString");
			return TextDocument.AttributesFromString ( attributes, dictionary );
		}
		/// <summary>
		/// Replaces the separator that Initialize sets to "\n", so a call made before Initialize is
		/// overwritten by it.
		/// </summary>
		public override void SetParagraphFormatString( string paragraph )
		{
			this.formatStringTable[ TxDocument.TX_STORAGE_FORMAT ] = paragraph;
		}
		
		public override void StoreSelection()
		{
			TextDocumentLog.MethodTrace("SmIaTxDocument", "StoreSelection");
			this.storedSelection.Store( );
		}
		/// <summary>
		/// Always reports success, whatever the snapshot's Restore does.
		/// </summary>
		public override bool RestoreSelection()
		{
			TextDocumentLog.MethodTrace("SmIaTxDocument", "RestoreSelection");
			this.storedSelection.Restore( );
			return true;
		}
		public override bool HasSelectionChanged()
		{
			TextDocumentLog.MethodTrace("SmIaTxDocument", "HasSelectionChanged");
			return this.storedSelection.HasSelectionChanged();
		}
		/// <summary>
		/// Collapses the selection to its right end or left start; e.g. SelStart 5 and SelLength 3
		/// give caret 8 for Right and 5 for Left, and any other direction returns false without
		/// touching the selection.
		/// </summary>
		public override bool	ClearSelection ( Direction dir )
		{
			using ( new TxDocumentLog("TxDocument", "ClearSelection", dir ))
			{
				int newPos = 0;
				if ( dir == Direction.Right )
				{
					newPos = this.txDocument.SelStart + this.txDocument.SelLength;
				}
				else if ( dir == Direction.Left ) 
				{
					newPos = this.txDocument.SelStart;
				}
				else
				{
					return false;
				}
				// The length is cleared before the start moves so the caret ends up as an empty
				// selection at newPos.
				this.txDocument.SelLength = 0;
				this.txDocument.SelStart = newPos;
				return true;
			}
		}
		public override bool IsSelection( )
		{
			TextDocumentLog.MethodTrace("SmIaTxDocument", "IsSelection");
			return ( this.txDocument.SelLength > 0 );
		}

		/// <summary>
		/// Searches from the current selection and restores the selection snapshot when nothing is
		/// found; null or empty text and any direction other than Left or Right throw.
		/// </summary>
		public override bool FindText( string text, Direction direction )
		{
			using ( new TxDocumentLog("TxDocument", "FindText", text, direction ))
			{
				if (text == null || text == "")
				{
					TxDocumentLog.Trace("TxDocument", "FindText", "no text provided", SmIaErrorLevel.FATAL);
					throw new IaTxException("Cannot find text: no text provided");
				}
				TextSelection selection = this.GetTextSelection( true );

				if ( direction == Direction.Right )
				{
					int pos;
					// Without a selection the search starts at the beginning of the word before
					// the caret; e.g. in "abc def" with the caret at 6 it starts at 4, so the word
					// under the caret is searched too.
					if ( !this.IsSelection() )
						pos = this.TxWordBackward( false, -1 );
					else
						pos = this.txDocument.SelStart + this.txDocument.SelLength;
					this.txDocument.SelLength = 0;
					// Find returns -1 when the text is absent; the two directions pass different
					// flag values to the control.
					if ( this.txDocument.Find( text, pos, 16 ) == -1 )
					{
						selection.Restore();
						return false;
					}
					else
					{
						return true;
					}
				}
				else if ( direction == Direction.Left )
				{
					int pos;
					// Without a selection a leftward search starts at the end of the word after
					// the caret, so that word is included.
					if ( !this.IsSelection() )
						pos = this.TxWordForward( false, -1 );
					else
						pos = this.txDocument.SelStart;
					this.txDocument.SelLength = 0;
					if ( this.txDocument.Find( text, pos, 17 ) == -1 )
					{
						selection.Restore();
						return false;
					}
					else
					{
						return true;
					}
				}
				else
				{				
					TxDocumentLog.Trace("TxDocument", "FindText", "invalid direction", SmIaErrorLevel.FATAL);
					throw new IaTxException("SmIaTxDocument, FindText: invalid direction");
				}
			}
		}
		
		#region document factory
		/// <summary>
		/// Created lazily and reused for every later call.
		/// </summary>
		public override Factory GetFactory ( )
		{
			TextDocumentLog.MethodTrace("SmIaTxDocument", "GetFactory");
			if ( this.factory == null )
			{
				this.factory = new TxFactory( );
			}
			return this.factory;
		}
		private TxFactory factory = null;
		#endregion

		/// <summary>
		/// Returns the text between two areas, -1 standing for the document start as from and the
		/// document end as to; an unknown id gives null.
		/// </summary>
		public override string GetTextBetweenAreas ( int fromId, int toId )
		{
			using ( new TxDocumentLog("TxDocument", "GetTextBetweenAreas", fromId, toId ))
			{
				int fromPos, fromEnd, toPos, toEnd;
				int start, length;
				if ( fromId == -1 )
				{
					fromPos = fromEnd = 0;
				}
				else
				{
					TxArea fromArea = (TxArea)this.GetArea( fromId );
					if ( fromArea == null ) return null;
					fromPos = fromArea.StartPosition;
					fromEnd = fromArea.EndPosition;
				}
				if ( toId == -1 )
				{
					toPos = toEnd = this.txDocument.Text.Length;
				}
				else
				{
					TxArea toArea = (TxArea)this.GetArea( toId );
					if ( toArea == null ) return null;
					toPos = toArea.StartPosition;
					toEnd = toArea.EndPosition;
				}
				// Order is found by comparing ends; e.g. from 0..5 and to 12..20 give start 5 and
				// length 7, and the swapped pair gives the same 5..12 slice.
				if (fromEnd < toEnd)
				{
					start = fromEnd;
					length = toPos - fromEnd;
				}
				else
				{
					start = toEnd;
					length = fromPos - toEnd;
				}
				return this.txDocument.Text.Substring ( start, length );
			}
		}
		/// <summary>
		/// Compares only the caret position SelStart with the area, ignoring any selection length;
		/// an unknown id throws.
		/// </summary>
		public override CursorPosition	GetRelativeCursorPos ( int areaId )
		{
			using ( new TxDocumentLog("TxDocument", "GetRelativeCursorPos", areaId ))
			{
				TxArea area = (TxArea)this.GetArea( areaId );
				if (area == null) 
				{
					TxDocumentLog.Trace("TxDocument", "GetRelativeCursorPos", "area not found", SmIaErrorLevel.FATAL);
					throw new IaTxException( "SmIaTxDocument, GetRelativeCursorPos: area not found" );
				}
				// Start is tested before End, so for an empty area whose start equals its end the
				// result is Start.
				if ( this.txDocument.SelStart == area.StartPosition )
				{
					TextDocumentLog.MethodTrace("TxDocument", "GetRelativeCursorPos Exit", "Start");
					return CursorPosition.Start;
				}
				if ( this.txDocument.SelStart == area.EndPosition )
				{
					TextDocumentLog.MethodTrace("TxDocument", "GetRelativeCursorPos Exit", "End");
					return CursorPosition.End;
				}
				if ( this.txDocument.SelStart > area.StartPosition && this.txDocument.SelStart < area.EndPosition )
				{
					TextDocumentLog.MethodTrace("TxDocument", "GetRelativeCursorPos Exit", "Middle");
					return CursorPosition.Middle;
				}
				// cursor is not in the Area at all...
				TextDocumentLog.MethodTrace("TxDocument", "GetRelativeCursorPos Exit", "Outside");
				return CursorPosition.Outside;
			}
		}
		/// <summary>
		/// cursorPosition is reset first so a caret outside every area reports Outside.
		/// </summary>
		public override IArea GetCurrentArea ( ref CursorPosition cursorPosition )
		{
			TextDocumentLog.MethodTrace("SmIaTxDocument", "GetCurrentArea");
			cursorPosition = CursorPosition.Outside;
			return this.GetAreaAt( this.txDocument.SelStart, ref cursorPosition );
		}
		/// <summary>
		/// Builds text from the words before the area start and after the area end, leaving out the
		/// area's own text; cursorPositionInText is the length of the before part, i.e. where the
		/// area would sit in the joined text.
		/// </summary>
		public override void GetAreaSurroundings ( int id, int maxWordsBefore, int maxWordsAfter, ref string text, ref int cursorPositionInText )
		{
			using ( new TxDocumentLog("TxDocument", "GetAreaSurroundings", id, maxWordsBefore, maxWordsAfter ))
			{
				TxArea area = (TxArea)this.GetArea( id );
				if (area == null) 
				{
					TxDocumentLog.Trace("TxDocument", "GetAreaSurroundings", "area not found", SmIaErrorLevel.FATAL);
					throw new IaTxException( "SmIaTxDocument, GetAreaSurroundings: area not found" );
				}
				if ( maxWordsBefore < 0 ) 
				{
					TxDocumentLog.Trace("TxDocument", "GetAreaSurroundings", "maxWordsBefore < 0", SmIaErrorLevel.FATAL);
					throw new IaTxException( "SmIaTxDocument, GetAreaSurroundings: maxWordsBefore < 0" );
				}
				if ( maxWordsAfter < 0 ) 
				{
					TxDocumentLog.Trace("TxDocument", "GetAreaSurroundings", "maxWordsAfter < 0", SmIaErrorLevel.FATAL);
					throw new IaTxException( "SmIaTxDocument, GetAreaSurroundings: maxWordsAfter < 0" );
				}

				string wordsBefore = this.GetWords(1, maxWordsBefore, area.StartPosition );
				// When no words precede the area, text keeps the value passed in and the after
				// words are appended to it.
				if ( wordsBefore != null ) 
					text = wordsBefore ;
				string wordsAfter = this.GetWords(0, maxWordsAfter, area.EndPosition);
				if ( wordsAfter != null ) 
					text += wordsAfter;
				cursorPositionInText = ( wordsBefore != null ) ? wordsBefore.Length : 0;
				TextDocumentLog.MethodTrace("SmIaTxDocument", "TxDocument", "GetAreaSurroundings", string.Format("{0},{1}", text, cursorPositionInText));
			}
		}
		/// <summary>
		/// Reports the areas covering up to maxWordsBefore words ending at leftPos and up to
		/// maxWordsAfter words starting at rightPos; e.g. leftPos 20 with before words of length 8
		/// covers 12..20, and a part with no words keeps its output null.
		/// </summary>
		public override void GetSurroundings ( int leftPos, int rightPos, int maxWordsBefore, int maxWordsAfter, out SSurroundingData[] leftData, out SSurroundingData[] rightData )
		{
			using ( new TxDocumentLog("TxDocument", "GetSurroundings", maxWordsBefore, maxWordsAfter ))
			{
				leftData = null;
				rightData = null;
			
				int pos = leftPos;

				// The filter options are reset before building the structures.
				areaCollection.ResetFilterOptions();
				if ( pos > 0 && maxWordsBefore > 0 )
				{
					string wordsBefore = this.GetWords(1, maxWordsBefore, pos );
					if ( wordsBefore != null )
						leftData = this.BuildSurroundingAreaStruct ( pos-wordsBefore.Length, pos );
				}
				pos = rightPos;
				if ( maxWordsAfter > 0 )
				{
					string wordsAfter = this.GetWords(0, maxWordsAfter, pos );
					if ( wordsAfter != null )
						rightData = this.BuildSurroundingAreaStruct ( pos, pos+wordsAfter.Length );
				}
			}
		}
		/// <summary>
		/// Like GetAreaSurroundings but around the caret or selection, moving each edge out of an
		/// unchanged jump point so its placeholder text is not reported; negative counts throw, and
		/// while a key is down the result is empty text at 0.
		/// </summary>
		public override void GetCursorSurroundings ( int maxWordsBefore, int maxWordsAfter, ref string text, ref int cursorPositionInText )
		{
			using ( new TxDocumentLog("TxDocument", "GetCursorSurroundings", maxWordsBefore, maxWordsAfter ))
			{
				if ( maxWordsBefore < 0 ) 
				{
					TxDocumentLog.Trace("TxDocument", "GetCursorSurroundings", "maxWordsBefore < 0", SmIaErrorLevel.FATAL);
					throw new IaTxException( "SmIaTxDocument, GetAreaSurroundings: maxWordsBefore < 0" );
				}
				if ( maxWordsAfter < 0 ) 
				{
					TxDocumentLog.Trace("TxDocument", "GetCursorSurroundings", "maxWordsAfter < 0", SmIaErrorLevel.FATAL);
					throw new IaTxException( "SmIaTxDocument, GetAreaSurroundings: maxWordsAfter < 0" );
				}
				if ( this.RC.IsKeyDown ) 
				{
					text = "";
					cursorPositionInText = 0;
					return;
				}
				// first, get the edges (front / back) of the text boundaries
				// there are cases when we need to shift the cursor
				CursorPosition cpos = CursorPosition.Outside;
				int cursorPos = this.txDocument.SelStart;
				int cursor = cursorPos;
				TxArea area = this.GetAreaAt( cursorPos, ref cpos ) as TxArea;
				if ( area != null )
				{
					TxJumpPointArea j = area as TxJumpPointArea;
					if ( j == null )
						j = this.GetParent( area, AreaType.Jump ) as TxJumpPointArea;
					// An unchanged jump point that is masked, or that holds the caret one place
					// after its start, makes the before words start at its start; e.g. jump point
					// 30..40 and caret 31 read backward from 30.
					if ( j != null && !j.HasChanged )
					{
						if ( j.Masked || cursorPos == (j.StartPosition+1) )
						{
							cursorPos = j.StartPosition;
						}
					}
				}
				string wordsBefore = this.GetWords(1, maxWordsBefore, cursorPos );
				if ( wordsBefore != null )
					text = wordsBefore;

				cursorPos = cursor;				
				// With a selection the after words start at its end, so the selected text is left
				// out.
				if ( txDocument.SelLength > 0 ) cursorPos = this.txDocument.SelStart + txDocument.SelLength;
				area = this.GetAreaAt( cursorPos, ref cpos ) as TxArea;
				if ( area != null )
				{
					TxJumpPointArea j = area as TxJumpPointArea;
					if ( j == null )
						j = this.GetParent( area, AreaType.Jump ) as TxJumpPointArea;
					if ( j != null && !j.HasChanged )
					{
						// The same rule for the end edge: masked or one place before the end moves
						// the after-word scan to the jump point's end.
						if ( j.Masked || cursorPos == (j.EndPosition-1) )
						{
							cursorPos = j.EndPosition;
						}
					}
				}
				string wordsAfter = this.GetWords(0, maxWordsAfter, cursorPos );
				if ( wordsAfter != null )
					text += wordsAfter;
				cursorPositionInText = ( wordsBefore != null ) ? wordsBefore.Length : 0;
				TextDocumentLog.MethodTrace("SmIaTxDocument", "TxDocument", "GetCursorSurroundings", string.Format("{0},{1}", text, cursorPositionInText));
			}
		}

		/// <summary>
		/// Produces RTF bytes and UTF-8 metadata; either output stays null when the control returns
		/// no bytes or the metadata string is empty.
		/// </summary>
		public override void SaveToMemory(out byte[] documentData, out byte[] metaData)
		{
			using (new TxDocumentLog("SmIaTxDocument", "SaveToMemory"))
			{
				documentData = null;
				metaData = null;

				object data = TX.SaveToMemory(TxDocument.RTF_STORAGE_FORMAT, false);
				if (((byte[])data).Length > 0)
				{
					documentData = new byte[((byte[] )data).Length];
					// The control's result is copied byte by byte into a new array.
					for (int i=0; i < ((byte[])data).Length; i++)
					{
						documentData[i] = ((byte[])data)[i];
					}
				}

				string meta = null;
				base.SaveMetaDataToString(out meta);
				if (meta != null  &&  meta.Length > 0)
				{
					metaData = System.Text.Encoding.UTF8.GetBytes(meta);
				}
			}
		}
	
		public override void RemoveAdditionalMetaData()
		{
			// remove unused ranges from rangeCaretaker
			this.RC.CleanUp();
		}
	        
		/// <summary>
		/// Clears all areas and the text, loads RTF bytes and, when metadata is present, decodes it
		/// as UTF-8 (the encoding SaveToMemory writes) and rebuilds areas; empty or null document
		/// data throws before anything changes.
		/// </summary>
		public override void LoadFromMemory(ref byte[] documentData, ref byte[] metaData)
		{
			using (new TxDocumentLog("SmIaTxDocument", "LoadFromMemory"))
			{
				if (documentData == null || documentData.Length == 0)
				{
					throw new ArgumentException("documentData must not be null or empty");
				}

				// Held for the whole load so the guard stays on while the text and areas are
				// rebuilt.
				this.Locked++;
				this.CleanUp(AreaType.All);
				this.TX.Text = "";
				try
				{
					this.TX.LoadFromMemory(documentData, TxDocument.RTF_STORAGE_FORMAT, false);
				}
				catch
				{
					// On a failed load the lock is released before rethrowing; the areas and text
					// cleared above stay cleared.
					this.Locked--;
					throw;
				}
			
				if (metaData != null && metaData.Length > 0)
				{
					AreaData[] areaData = null;
					// Initialization of all other user defined areas!!
					string metaString = System.Text.Encoding.UTF8.GetString(metaData);
					base.LoadMetaDataFromString(metaString, out areaData);
					if (areaData != null)
						this.Initialize( areaData );
				}

				this.Locked--;
			}
		}

		/// <summary>
		/// A non-empty string metaData selects the TX format and is handed to SaveMetaData, while
		/// null, empty or non-string metaData selects RTF with the metadata saved under fileName;
		/// BeforeSave runs before the null check on fileName.
		/// </summary>
		public override void Save ( string fileName, object metaData )
		{
			using (new TxDocumentLog("TxDocument", "Save", fileName, metaData ))
			{
				this.BeforeSave();
				if (fileName == null) 
				{
					TxDocumentLog.Trace("TxDocument", "Save", "fileName is null", SmIaErrorLevel.FATAL);
					throw new ArgumentNullException( "SmIaTxDocument, Save: fileName is null" );
				}
				bool hasMetaData = false;
				try 
				{
					// A failed cast for non-string metaData is swallowed and simply means no
					// metadata.
					if ( ((string)metaData).Length > 0 )
						hasMetaData = true;
				}
				catch
				{
					//do nothing...
				}
				if ( hasMetaData )
				{
					try 
					{
						// A zero return counts as failure; that exception and any other from the
						// control end up as an IaTxException carrying the exception text.
						if (this.txDocument.Save( fileName, 0, TxDocument.TX_STORAGE_FORMAT, false ) == 0)
						{
							TxDocumentLog.Trace("TxDocument", "Save", "data could not be saved (tx-format)", SmIaErrorLevel.FATAL);
							throw new IaTxException( "TxDocument, Save: data could not be saved (tx-format)" );
						}
					} catch (System.Exception exc) 
					{
						TxDocumentLog.Trace("TxDocument", "Save", "data could not be saved (tx-format):" + exc.ToString(), SmIaErrorLevel.FATAL);
						throw new IaTxException( "TxDocument, Save: data could not be saved (tx-format):" + exc.ToString() );
					}
					this.SaveMetaData( (string)metaData );
				}	
				else
				{
					try 
					{
						if (this.txDocument.Save( fileName, 0, TxDocument.RTF_STORAGE_FORMAT, false ) == 0)
						{
							TxDocumentLog.Trace("TxDocument", "Save", "data could not be saved (rtf-format)", SmIaErrorLevel.FATAL);
							throw new IaTxException( "TxDocument, Save: data could not be saved (rtf-format)" );
						}
					} catch (System.Exception exc) 
					{
						TxDocumentLog.Trace("TxDocument", "Save", "data could not be saved (rtf-format):" + exc.ToString(), SmIaErrorLevel.FATAL);
						throw new IaTxException( "TxDocument, Save: data could not be saved (rtf-format):" + exc.ToString() );
					}
					this.SaveMetaData( fileName );
				}
			}
		}
		/// <summary>
		/// Splits the Read area at a range (a TxRange, or the caret when pos is null); an existing
		/// selection is deleted first, and only a split strictly inside a Read area is done,
		/// otherwise null is returned.
		/// </summary>
		public override ISplitInfo SplitArea ( object pos, out IDeletionInfo deletionInfo )
		{
			using (new TxDocumentLog("TxDocument", "SplitArea", pos))
			{
				deletionInfo = null;
				if ( this.IsSelection ( ) )
				{
					// PROBLEM: txDocument.SelLength does not work reliable, because it is changed
					// by other TX functions...
					int selStart = this.txDocument.SelStart;
					int selLength = this.txDocument.SelLength;
					if (pos != null) 
					{
						((TxRange)pos).Update = false;
						if ( ((TxRange)pos).Start == selStart && ((TxRange)pos).End == selStart + selLength )
							((TxRange)pos).End = ((TxRange)pos).Start;
						else
							((TxRange)pos).AdjustRange( selStart, selLength*-1, selLength, false );
					}
					this.RemoveSelection( out deletionInfo );
				}
				CursorPosition cPos = CursorPosition.Outside;
				TxArea area = null;
				TxRange range = null;
				if (pos != null) 
				{
					range = (TxRange)pos;
					area  = (TxArea)this.GetAreaAt( range.Start, ref cPos );
				}
				else
					area  = (TxArea)this.GetCurrentArea( ref cPos );
				if ( area == null || cPos != CursorPosition.Middle || area.Type != AreaType.Read )
					return null;
				else
				{
					if (range != null)
					{
						// Splitting needs a single position, so a range that still has length
						// throws.
						if (range.Start != range.End) 
						{
							TxDocumentLog.Trace("TxDocument", "SplitArea", "cannot split at Range with length>0", SmIaErrorLevel.FATAL);
							throw new IaTxException("SplitArea: cannot split at Range with length>0");
						}
						return this.SplitArea( area, range.Start, true );
					}
					else
						return this.SplitArea( area, this.txDocument.SelStart, true );
				}
			}
		}
		/// <summary>
		/// Validates the cursor position against the text length and that selLength is not
		/// negative, then shifts all ranges by textDelta; selLength is only validated, and
		/// UpdateRanges receives 0 for it.
		/// </summary>
		public override void AlignAreas  ( int cursorPosition, int textDelta, int selLength )
		{
			using (new TxDocumentLog("TxDocument", "AlignAreas", cursorPosition, textDelta, selLength))
			{		
				if (cursorPosition<0 || cursorPosition > this.TX.Text.Length)
				{
					TxDocumentLog.Trace("TxDocument", "AlignAreas", "Parameter cursorPosition is outside of the document boundaries!", SmIaErrorLevel.FATAL);
					throw new ArgumentOutOfRangeException("AlignAreas: Parameter cursorPosition is outside of the document boundaries!");
				}
				if (selLength<0)
				{
					TxDocumentLog.Trace("TxDocument", "AlignAreas", "Parameter selLength can`t be less than zero!", SmIaErrorLevel.FATAL);
					throw new ArgumentOutOfRangeException("AlignAreas: Parameter selLength can`t be less than zero!");
				}
				
				this.RC.UpdateRanges (cursorPosition, textDelta, 0, false);
			}
		}
		/// <summary>
		/// Creates a hybrid area over the selection and splits any Read area whose inside is cut by
		/// a selection edge, so areas do not overlap the new one.
		/// </summary>
		public override IHybridArea InternalCreateAreaFromSelection (out ISplitInfo leftSplitInfo, out ISplitInfo rightSplitInfo )
		{
			using ( new TxDocumentLog("TxDocument", "CreateAreaFromSelection"))
			{
				leftSplitInfo = null;
				rightSplitInfo = null;

				CursorPosition position = CursorPosition.Outside;
				int start = this.SelectionStart;
				int end   = this.SelectionEnd;
				// An edge touching an area only at its start or end leaves that area unsplit, so
				// only Middle positions are kept.
				TxArea leftArea  = (TxArea)this.GetAreaAt( start, ref position );

				if ( leftArea != null && position != CursorPosition.Middle )
					leftArea = null;
				TxArea rightArea = (TxArea)this.GetAreaAt( end  , ref position );

				if ( rightArea != null && position != CursorPosition.Middle )
					rightArea = null;

				TxRange range = RC.CreateRange( this.txDocument.SelStart, this.txDocument.SelStart + this.txDocument.SelLength );
				TxHybridArea newArea = (TxHybridArea) this.GetFactory().NewArea ( this.GetNextAreaId(), AreaType.Hybrid, this, range );
				this.areaCollection.Add ( newArea, true );
				// Different areas at the two edges are each cut in two; one area spanning both
				// edges is cut in three around the selection.
				if ( leftArea != rightArea )
				{
					if ( leftArea != null && leftArea.Type == AreaType.Read )
					{
						leftSplitInfo = this.SimpleAreaSplit( leftArea, start );
					}
					if ( rightArea != null && rightArea.Type == AreaType.Read )
					{
						rightSplitInfo = this.SimpleAreaSplit( rightArea, end );
					}
				}
				else
				{
					if ( leftArea != null && leftArea.Type == AreaType.Read )
					{
						leftSplitInfo = this.SimpleAreaSplit( leftArea, start, end );
					}
				}

				return newArea;
			}
		}
		
		/// <summary>
		/// Start is set before end because the start setter keeps the old end; e.g. from 0..0,
		/// start 5 then end 2 gives the selection 2..5.
		/// </summary>
		public override void SetActualCursorPosition(int startPos, int endPos)
		{
			this.SelectionStart = startPos;
			this.SelectionEnd = endPos;
		}
		public override void GetActualCursorPosition(out int startPos, out int endPos)
		{
			startPos = this.SelectionStart;
			endPos = this.SelectionEnd;
		}


		/// <summary>
		/// pos is an offset from the area's start, not a document position.
		/// </summary>
		public override ISplitInfo SplitArea (int areaId, int pos, bool includeSplitPosition)
		{
			using (new TxDocumentLog("TxDocument", "SplitArea", areaId, pos, includeSplitPosition))
			{
				TxArea area = (TxArea)this.GetArea( areaId );
				return this.SplitArea( area, area.StartPosition + pos, includeSplitPosition );
			}
		}
		/// <summary>
		/// Cuts an area in two at pos without going through InsertAreaAt; e.g. area 10..30 split at
		/// 18 becomes 10..18 plus a new area 18..30 of the same type, with offset 8 in the split
		/// info.
		/// </summary>
		internal ISplitInfo SimpleAreaSplit ( TxArea area, int pos )
		{
			using (new TxDocumentLog("TxDocument", "SimpleAreaSplit", pos))
			{
				// The range is created before EndPosition changes, so it still spans to the old
				// end.
				TxRange range = RC.CreateRange ( pos, area.EndPosition );
				area.EndPosition = pos;
				Area newArea    = this.GetFactory().NewArea ( this.GetNextAreaId(), area.Type, this, range );
				areaCollection.Add ( newArea );
				int[] leftAreas  = new int[] { area.Id    , newArea.Id };
				int[] leftPos    = new int[] { area.EndPosition - area.StartPosition };
				return new SmIaSplitInfo( area.Id, leftAreas, leftPos );
			}
		}
		/// <summary>
		/// Cuts an area in three around startPos..endPos; e.g. area 10..30 with 14..22 gives
		/// 10..14, 14..22 and 22..30, with offsets 4 and 12.
		/// </summary>
		internal ISplitInfo SimpleAreaSplit ( TxArea area, int startPos, int endPos )
		{
			using (new TxDocumentLog("TxDocument", "SimpleAreaSplit", startPos, endPos))
			{
				int areaOldEnd = area.EndPosition;
				area.EndPosition = startPos;
				TxRange range = RC.CreateRange ( startPos, endPos );
				Area newArea    = this.GetFactory().NewArea ( this.GetNextAreaId(), area.Type, this, range );
				areaCollection.Add ( newArea );
				range = RC.CreateRange ( endPos, areaOldEnd );
				Area endArea    = this.GetFactory().NewArea ( this.GetNextAreaId(), area.Type, this, range );
				areaCollection.Add ( endArea );
				int[] leftAreas  = new int[] { area.Id    , newArea.Id, endArea.Id };
				int[] leftPos    = new int[] { startPos - area.StartPosition, endPos - area.StartPosition };
				return new SmIaSplitInfo( area.Id, leftAreas, leftPos );
			}
		}
		/// <summary>
		/// Truncates the area at pos and inserts the remainder as a new area; with
		/// includeSplitPosition false the character at pos belongs to neither, e.g. 10..20 at 15
		/// gives 10..15 and 16..20.
		/// </summary>
		internal ISplitInfo SplitArea ( TxArea area, int pos, bool includeSplitPosition )
		{
			IDeletionInfo idi;
			ISplitInfo sri;
			using (new TxDocumentLog("TxDocument", "SplitArea", area, pos, includeSplitPosition))
			{
				if (area == null) 
				{
					TxDocumentLog.Trace("TxDocument", "SplitArea", "area is null", SmIaErrorLevel.FATAL);
					throw new ArgumentNullException( "TxDocument, SplitArea: area is null" );
				}
				if (pos < 0 || pos > this.TX.Text.Length) 
				{
					TxDocumentLog.Trace("TxDocument", "SplitArea", "pos is out of bounds", SmIaErrorLevel.FATAL);
					throw new ArgumentOutOfRangeException( "TxDocument, SplitArea: pos is out of bounds" );
				}
				TextDocumentLog.MethodTrace("TxDocument", "internal SplitArea", string.Format("SplitArea {0},{1}", area.Id, pos) );

				// Excluding the split position at an edge just shrinks the area by one character
				// and returns null, with no new area.
				if ( !includeSplitPosition )
				{
					if ( pos == area.EndPosition )
					{
						area.EndPosition = area.EndPosition - 1;
						return null;
					}
					else if ( pos == area.StartPosition )
					{
						area.StartPosition = area.StartPosition + 1;
						return null;
					}
				}
				
				int areaOldEnd = area.EndPosition;
				area.EndPosition = pos;
				TxArea newArea;
				if ( includeSplitPosition )
					newArea = (TxArea)this.InsertAreaAt( area.Type, RC.CreateRange( pos , areaOldEnd ), out sri, out idi );
				else if ( areaOldEnd > pos + 1 )
					newArea = (TxArea)this.InsertAreaAt( area.Type, RC.CreateRange( pos + 1 , areaOldEnd ), out sri, out idi );
				else
					return null;
				// The inserted remainder lies inside the old area, so InsertAreaAt reporting
				// another split is treated as an error.
				if ( sri != null )
				{
					TxDocumentLog.Trace("TxDocument", "SplitArea", "Unexpected split while splitting", SmIaErrorLevel.FATAL);
					throw new IaException ("Unexpected split while splitting");
				}	
				int[] newAreas = { area.Id, newArea.Id };
				int[] rightPos = { area.EndPosition - area.StartPosition };
				return new SmIaSplitInfo ( area.Id, newAreas, rightPos );
			}
		}
		
		/// <summary>
		/// fromPos must lie in 0..Length and toPos is clamped to Length; e.g. with Length 50, (40,
		/// 99) returns characters 40..50, while toPos below fromPos throws.
		/// </summary>
		protected override string GetRawText(int fromPos, int toPos)
		{
			using (new TxDocumentLog("TxDocument", "GetRawText", fromPos, toPos))
			{
				if (fromPos < 0 || fromPos > this.txDocument.Text.Length) 
				{
					TxDocumentLog.Trace("GetRawText", "fromPos", "value is out of bounds: "+fromPos.ToString(), SmIaErrorLevel.FATAL);
					throw new ArgumentOutOfRangeException( "GetRawText, fromPos: value is out of bounds" );
				}
				if (toPos < 0) 
				{
					TxDocumentLog.Trace("GetRawText", "toPos", "value is out of bounds: "+toPos.ToString(), SmIaErrorLevel.FATAL);
					throw new ArgumentOutOfRangeException( "GetRawText, toPos: value is out of bounds" );
				}
				if (toPos > this.txDocument.Text.Length) 
				{
					toPos = this.txDocument.Text.Length;
				}
				if (toPos < fromPos) 
				{
					TxDocumentLog.Trace("GetRawText", "toPos < fromPos", "toPos must be larger than fromPos", SmIaErrorLevel.FATAL);
					throw new ArgumentException ( "GetRawText, toPos must be larger than fromPos!" );
				}
				return this.txDocument.Text.Substring ( fromPos, toPos - fromPos );
			}
		}
		/// <summary>
		/// Deletes the selected text after recording, for each overlapping area, which part
		/// relative to its start was removed and that raw text; areas lying wholly inside the
		/// selection are deleted afterwards.
		/// </summary>
		private void RemoveSelection( out IDeletionInfo deletionInfo )
		{
			using( new TxDocumentLog("TxDocument", "RemoveSelection") ) 
			{
				Locked ++;
				deletionInfo = null;
				System.Collections.ArrayList TempAreaDeletionInfoArrayList = new System.Collections.ArrayList();
				System.Collections.ArrayList ToDeleteArrayList = new System.Collections.ArrayList();
				int SelStart = txDocument.SelStart;
				int SelEnd = txDocument.SelStart + txDocument.SelLength;

				//Find areas which will be deleted
				TxAreaCollection selection = (TxAreaCollection)this.GetSelection(AreaType.All);
				foreach (TxArea TempArea in selection)
				{
					// Strict bounds: an area ending exactly at the selection start or starting at
					// its end is not touched.
					if (TempArea.EndPosition > SelStart && TempArea.StartPosition < SelEnd)
					{
						SmIaAreaDeletionInfo TempAreaDeletionInfo = new SmIaAreaDeletionInfo();
						TempAreaDeletionInfo.AreaId = TempArea.Id;
						TempAreaDeletionInfo.DeletedFrom = 0;
					
						if (TempArea.StartPosition <= SelStart)
						{
							// e.g. selection 10..20 and area 5..15 record DeletedFrom 5, DeletedTo
							// 10 and the text 10..15.
							TempAreaDeletionInfo.DeletedFrom = SelStart - TempArea.StartPosition;
							if (TempArea.EndPosition >= SelEnd)
							{
								TempAreaDeletionInfo.DeletedTo = SelEnd - TempArea.StartPosition;
								TempAreaDeletionInfo.RawText   = GetRawText(SelStart, SelEnd);
								TempAreaDeletionInfoArrayList.Add (TempAreaDeletionInfo);
								// An area covering the whole selection ends the scan.
								break;
							} 
							else 
							{
								TempAreaDeletionInfo.DeletedTo = TempArea.EndPosition - TempArea.StartPosition;
								TempAreaDeletionInfo.RawText   = GetRawText(SelStart, TempArea.EndPosition);
								TempAreaDeletionInfoArrayList.Add (TempAreaDeletionInfo);
							}
						} 
						else 
						{
							if (TempArea.EndPosition >= SelEnd) 
							{
								TempAreaDeletionInfo.DeletedTo = SelEnd - TempArea.StartPosition;
								TempAreaDeletionInfo.RawText   = GetRawText(TempArea.StartPosition, SelEnd);
								TempAreaDeletionInfoArrayList.Add (TempAreaDeletionInfo);
							} 
							else 
							{
								// e.g. area 12..18 inside selection 10..20 records 0..6 and is
								// queued for deletion.
								TempAreaDeletionInfo.DeletedFrom = 0;
								TempAreaDeletionInfo.DeletedTo = TempArea.EndPosition - TempArea.StartPosition;
								TempAreaDeletionInfo.RawText   = GetRawText(TempArea.StartPosition, TempArea.EndPosition);
								TempAreaDeletionInfoArrayList.Add (TempAreaDeletionInfo);
								ToDeleteArrayList.Add(TempArea.Id);
							}
						}
					}
				}
				// Raw text was captured above because it is gone once SelText is cleared.
				txDocument.SelText = "";

				// Shifts ranges by the removed length; e.g. selection 10..20 calls
				// UpdateRanges(10, -10, 10, true).
				this.RC.UpdateRanges (SelStart, SelStart-SelEnd, SelEnd-SelStart, true);

				for (int i=0; i<ToDeleteArrayList.Count; i++) 
				{
					this.DeleteArea( (int)ToDeleteArrayList[i] , false );
				}
				SmIaAreaDeletionInfo[] SmIaAreaDeletionInfoArray = 
					(SmIaAreaDeletionInfo[])TempAreaDeletionInfoArrayList.ToArray( typeof( SmIaAreaDeletionInfo ) );
				deletionInfo = new SmIaDeletionInfo( SmIaAreaDeletionInfoArray );
				Locked --;
			}
		}
		/// <summary>
		/// Finds the innermost live area containing pos, boundaries included, and says whether pos
		/// is its start, end or inside; a pos outside 0..Length throws.
		/// </summary>
		protected override IArea GetAreaAt(int pos, ref CursorPosition cursorPosition)
		{
			using( new TxDocumentLog( "TxDocument", "GetAreaAt", pos ))
			{
				if (pos < 0 || pos > this.TX.Text.Length)
				{
					TxDocumentLog.Trace("TxDocument", "GetAreaAt", "pos is out of bounds", SmIaErrorLevel.FATAL);
					throw new ArgumentOutOfRangeException( "TxDocument, GetAreaAt: pos is out of bounds" );
				}
				cursorPosition = CursorPosition.Outside;
				ArrayList candidates = new ArrayList();
				foreach (TxArea candidate in areaCollection.RawAreaArrayList) 
				{
					// Areas which are freed and point to the same position as an other valid
					// area have to be ignored...
					if ( candidate.Range != null && !candidate.Range.Delete && (candidate.StartPosition <= pos && candidate.EndPosition >= pos)) {
						candidates.Add (candidate);
					}
				}
				if (candidates.Count > 0)
				{
					TxArea foundArea = null;
					
					int firstRangePos = -1; 
					int secondRangePos = this.TX.Text.Length + 1;
					foreach (TxArea tempArea in candidates) 
					{
						// A candidate replaces the best so far only when nested inside it; e.g.
						// areas 0..50 and 10..20 at pos 15 give 10..20 and Middle, while for
						// adjacent areas sharing pos the result depends on their order in the raw
						// list.
						if ((tempArea.StartPosition >= firstRangePos) && (tempArea.EndPosition <= secondRangePos))
						{
							firstRangePos = tempArea.StartPosition;
							secondRangePos = tempArea.EndPosition;
							foundArea = tempArea;
						}
					}
					candidates = null;
					if (foundArea == null) 
					{
						TxDocumentLog.Trace("TxDocument", "GetAreaAt", "foundArea is null", SmIaErrorLevel.FATAL);
						throw new ArgumentNullException ( "TxDocument, GetAreaAt: foundArea is null" );
					}
					// End is tested before Start, so an empty area at pos reports End.
					if (foundArea.EndPosition == pos) 
					{
						cursorPosition = CursorPosition.End;
						return foundArea;
					}
					if (foundArea.StartPosition == pos) 
					{
						cursorPosition = CursorPosition.Start;
						return foundArea;
					}
					if ((foundArea.StartPosition < pos) 
						&& (foundArea.EndPosition > pos)) 
					{
						cursorPosition = CursorPosition.Middle;
						return foundArea;
					}
					TxDocumentLog.Trace("TxDocument", "GetAreaAt", "invalid program branch executed!", SmIaErrorLevel.FATAL);
					throw new IaTxException( "TxDocument, GetAreaAt: invalid program branch executed!" );
				}
				candidates = null;
				return null;
			}
		}
		/// <summary>
		/// Walks iCnt words forward (iDirection 0) or backward (any other value) from
		/// startPosition, or from the caret when it is negative, and returns the text passed over,
		/// or null when none; iCnt 0 gives null.
		/// </summary>
		private string GetWords ( int iDirection, int iCnt, int startPosition )
		{
			int EndPosition;
			int toPos = this.txDocument.SelStart;
			int fromPos = this.txDocument.SelStart;
			if ( startPosition >= 0 )
			{
				toPos = startPosition;
				fromPos = startPosition;
			}

			for (int i=0; i < iCnt; i++)
			{
				if (iDirection == 0) 
				{ 
					fromPos = this.TxWordForward(false, fromPos);
				}
				else
				{
					fromPos = this.TxWordBackward(false, fromPos);
				}
			}
			// e.g. in "abc def ghi" one word forward from 3 reaches 7 and returns " def", and one
			// word backward from 8 reaches 4 and returns "def ".
			EndPosition = fromPos;
			if (toPos < EndPosition) 
			{
				if (toPos < 0 ||  EndPosition-toPos <= 0 )
				{
					return null;
				}
				return this.txDocument.Text.Substring ( toPos, EndPosition-toPos );			
			}
			else
			{
				if (EndPosition<0 || toPos-EndPosition <= 0) 
				{
					return null;
				}
				return this.txDocument.Text.Substring ( EndPosition, toPos-EndPosition );
			}
		}
		/// <summary>
		/// Only space, form feed, tab, vertical tab and newline separate words; iPos must be a
		/// valid index into Text.
		/// </summary>
		private bool IsWordDelimiter( int iPos )
		{
			if ( this.txDocument.Text[ iPos ] ==  ' '  || 
					this.txDocument.Text[ iPos ] ==  '\f' || 
					this.txDocument.Text[ iPos ] ==  '\t' || 
					this.txDocument.Text[ iPos ] ==  '\v' ||
					this.txDocument.Text[ iPos ] ==  '\n'
				)
				return true;
			else
				return false;
		}
		/// <summary>
		/// Returns the position just past the next word, skipping leading delimiters; at or past
		/// the end the position is returned unchanged, and updateUI also moves the caret there.
		/// </summary>
		private int TxWordForward ( bool updateUI, int startPosition )
		{
			{
				int iLen = this.txDocument.Text.Length;
				int iPos = startPosition >= 0 ? startPosition : this.txDocument.SelStart;

				if ( iPos < iLen )
				{
					// skip word delimiters
					int iStart = iPos;
					if ( IsWordDelimiter( iPos ) )
					{
						for ( ; iPos < iLen && IsWordDelimiter( iPos ) ; ++iPos ) ;
					}
					// When only delimiters remain, the original position is returned so callers
					// see no progress instead of a skip over trailing whitespace.
					if ( iPos == iLen ) return iStart;
					while ( iPos < iLen && ! IsWordDelimiter( iPos ) ) ++iPos ;
					if ( updateUI ) this.txDocument.SelStart = iPos;
				}

				return iPos;

			}
		}
		private int TxWordBackward ( bool updateUI, int startPosition )
		{
			// Scanning starts at the character before the position, so a caret right after a word
			// finds that word's start.
			int iPos = startPosition >= 0 ? startPosition - 1 : this.txDocument.SelStart - 1;

			if ( iPos >= 0 )
			{
				// skip word delimiters
				if ( IsWordDelimiter( iPos ) )
				{
					// The skip stops at index 0 even when that character is a delimiter.
					for ( ; iPos > 0 && IsWordDelimiter( iPos ) ; --iPos ) ;
				}
				// skip characters
				for ( ; iPos > 0 && ! IsWordDelimiter( iPos ) ; --iPos ) ;
				// Steps forward off the delimiter onto the first character of the word; at index 0
				// that character is the word start.
				if ( iPos > 0 ) 
					++iPos;
				if ( updateUI ) 
						this.txDocument.SelStart = iPos;
			}
			// startPosition 0 returns 0 directly, but a negative startPosition with the caret at 0
			// returns -1, which GetWords treats as no text.
			if ( startPosition == 0 ) return 0;
			return iPos;
		}
	}
}
