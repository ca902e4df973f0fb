using System;
using System.Runtime.InteropServices;
using System.Text;

using Zentevik.GALNENIA.SmIa.Common;
using Zentevik.GALNENIA.SmIa.Editor.Base;
using Tx4oleLib;

namespace Zentevik.GALNENIA.SmIa.Editor.Tx
{
	/// <summary>
	/// Implements the TextInterface IJumpPointArea for the Tx x-template solution.<BR>
	/// A Jump Point Area
	/// is a special area which can be filled by a user and a masked area that it is filled.
	/// When this area is not filled, it is masked with '[...]' where '...' 
	/// this is a default text, which can be changed with a modified attribut 'SmIaDisplayName'.
	/// </summary> 
	public sealed class TxJumpPointArea : TxArea, global::Zentevik.GALNENIA.SmIa.Editor.Base.IJumpPointAreaEx
	{
		#region TxJumpPointArea_internal_members

		/// <summary>
		/// These delimiters frame the mask and, after editing, the user's text. CheckTags puts them
		/// back when they are lost.
		/// </summary>
		private const char startTag = '[';
		private const char endTag   = ']';
		/// <summary>
		/// This is the mask as written into the document: the display name between the delimiters,
		/// plus its length. HasChanged and GoTo compare the current text against it.
		/// </summary>
		private SnapShotRange originalRange;


		private struct SnapShotRange
		{
			public int length;
			public string text; 
		};
		#endregion internal_members
		
		#region TxJumpPointArea constructor

		/// <summary>
		/// Constructor.<BR>
		/// You can't create an Area yourself, use TxFactory.NewArea().<BR>
		/// No parameter handling is needed.
		/// </summary>
		public TxJumpPointArea()
		{
			TextDocumentLog.MethodTrace("TxJumpPointArea", "TxJumpPointArea");
			this["SmIaDisplayName"] = "...";
			// The default mask is "[...]", with length 5. OnAttributeChanged rebuilds it when
			// SmIaDisplayName changes.
			originalRange.text = startTag + "..." + endTag;
			originalRange.length = originalRange.text.Length;
		}
//---------------------- TxJumpPointArea constructor ----------------------

		#endregion constructor
		
		#region ITextDocument_implementations

		#region Initilazing
        /// <summary>
		/// Is initialized mask different from last actualized one?<BR>
		/// (TRUE: initialization mode not over. FALSE: initialization mode over).
		/// </summary>
		public bool InitialStateChanged
		{
			get 
			{ 
				// This is the same value as Initialized. It becomes true once RemoveMask has run,
				// or when a loaded document showed text other than the display name.
				return Initialized;
			}
		}

		/// <summary>
		/// Called when an attribute value has changed.
		/// </summary>
		/// <param name="key">attribute name</param>
		/// <param name="val">attribute value</param>
		public override void OnAttributeChanged(string key, string val)
		{
			using(new TxDocumentLog("TxJumpPointArea", "OnAttributeChanged", key, val))
			{
				// With no document yet, or with the mask already gone, the user's text must not be
				// replaced by a new mask.
				if(txDocument == null || 
					Initialized)
				{
					return;
				}

				// Check to see if we're actually having an influence here
				if(String.Compare(key, "SmIaDisplayName", true) != 0)
				{
					return;
				}

				TxRange fieldRange = FieldRange;
				string fieldText = fieldRange.GetText();
				
				// FieldRange hands out a new range from the caretaker. Flagging it for deletion
				// stops the temporary copy from being kept and adjusted.
				fieldRange.Delete = true;

				// Is this update due to having opened the document?
				if(txDocument.Load &&
					val != fieldText)
				{
					Initialized = true;
					return;
				}

				// For example, val "Name" gives "[Name]" with length 6.
				originalRange.text = String.Format("{0}{1}{2}", startTag, val, endTag);
				originalRange.length = originalRange.text.Length;

				if(textRange.GetText() != originalRange.text)
				{
					textRange.SetText(originalRange.text);
				}
			}
		}

		/// <summary>
		/// See IArea.Initialize.
		/// <I>This overrides the method defined in the base class.</I>
		/// </summary>
		/// <param name="doc">Parent document.</param>
		/// <param name="id">Area ID.</param>
		/// <param name="info">Defaults from the serialized data.</param>
		public override void Initialize(global::Zentevik.GALNENIA.SmIa.Editor.Base.TextDocument doc, int id, object info)
		{
			using(new TxDocumentLog("TxJumpPointArea", "Initialize", doc, id, info))
			{
				if(doc == null)
				{
					TxDocumentLog.Trace("TxJumpPointArea", "Initialize", "TextDocument is null", SmIaErrorLevel.Error);
					throw new System.ArgumentNullException("TxJumpPointArea, Initialize: TextDocument is null");
				}

				base.Initialize(doc, id, info);

				// TxRange.GetText returns null for an empty range.
				string sText = textRange.GetText() != null ? textRange.GetText() : "";

				if(sText == "")
				{
					// An empty area gets the current mask, for example "[...]". Existing text,
					// such as text from a loaded document, is kept.
					textRange.SetText(originalRange.text);
				}
			}
		}
		#endregion

		#region Deletion

		/// <summary>
		/// This method is called by the TxDocument in two different situations: when the range
		/// has to be deleted or when the document has to be deleted. In the latter case,
		/// no actions have to be taken.
		/// </summary>
		/// <param name="bDeleteText">If text has to be deleted, range has to be adjusted else no action has to be taken</param>
		public override void Delete(bool bDeleteText)
		{
			using(new TxDocumentLog("TxJumpPointArea", "Delete", bDeleteText))
			{
				// The area is removed but the document text is kept. A still-masked JumpPoint
				// loses its whole presentation; otherwise only the mask text and the delimiters
				// go, and the user's text stays.
				if(!bDeleteText && textRange.GetText() != null)
				{
					CheckTags();

					string sText = FieldRange.GetText();
					
					// Deleting a masked JumpPoint should delete the presentation
					if(sText != null &&
						sText == this["SmIaDisplayName"])
					{
						// Let the range adjust itself	
						base.Delete(true);
						return;
					}

					// Remove the mask
					RemoveMask();
			    
					// Remove the delimiters
					TxRange tr = txDocument.RC.CreateRange(StartPosition, (StartPosition + 1));
					tr.SetText("");
					tr.Delete = true;
    
					tr = txDocument.RC.CreateRange((EndPosition - 1), EndPosition);
					tr.SetText("");
					tr.Delete = true;
				}

				// Let the range adjust itself
				base.Delete(bDeleteText);
			}
		}
		#endregion

		#region Interface
        /// <summary>
		/// Goto field.<BR>
		/// Selects the text between the delimiters of the JumpPoint if it is
		/// still masked, else moves the cursor before the end delimiter.
		/// </summary>
		public void GoTo()
		{
			using(new TxDocumentLog("TxJumpPointArea", "GoTo"))
			{
				CheckTags();
				
				// If the text differs from the mask, the user has typed, so the caret goes just
				// before ']'. If it is still masked, the mask text is selected: "[...]" at 10–15
				// selects from 11 with length 3.
				if(originalRange.text != textRange.GetText())
				{
					txDocument.TX.SelStart = textRange.End - 1;
					txDocument.TX.SelLength = 0;
				}
				else
				{
					txDocument.TX.SelStart = textRange.Start + 1;
					txDocument.TX.SelLength = textRange.End - 1 - (textRange.Start + 1);
				}
				
			}
		}
		
		/// <summary>
		/// Returns the user-visible part of this area,
		/// or an empty string if there is none.
		/// </summary>
		public string GetText()
		{
			using(new TxDocumentLog("TxJumpPointArea", "GetText"))
			{
				string sText = textRange.GetText();
				return(sText == null) ? "" : sText;
			}
		}

		/// <summary>
		/// This gives the field text without delimiters. Each non-autotext child area is replaced
		/// by as many 0x01 characters as it is long, so the mask can't be matched inside a child.
		/// Trim strips all leading and trailing brackets, not just one of each.
		/// </summary>
		private string GetFieldTextForRemoveMask()
		{

			string sFullText = textRange.GetText() != null ? textRange.GetText() : "";

			sFullText = sFullText.Trim(startTag, endTag);
				
			System.Collections.ArrayList children = txDocument.GetChildren(this, null, false);
			
			if(children == null || children.Count == 0)
			{
				return sFullText;
			}
			
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			int i = 0;

			foreach(TxArea child in children)
			{
				if(child is TxAutotextArea == false)
				{
					// This is the child's offset inside the trimmed text; the -1 skips the start
					// delimiter. For example, an area at 10 with a child at 14 gives 3.
					int pos = child.StartPosition - this.StartPosition - 1;
					sb.Append(sFullText.Substring(i, (pos - i)));
					int iLength = child.EndPosition - child.StartPosition;

					for(int j = 0; j < iLength; j++ )
					{
						sb.Append((char)0x01);
					}

					i = pos + iLength; 
				}
			}

			if(i < sFullText.Length)
			{
				sb.Append(sFullText.Substring(i));
			}
			
			return sb.ToString();
		}

		/// <summary>
		/// Removes the mask that surrounds a JumpPoint and
		/// stays in the position dependent on how users
		/// move the cursor.
		/// </summary>
		public void RemoveMask()
		{
			using(new TxDocumentLog("TxJumpPointArea", "RemoveMask"))
			{
				// Set first, so that from here on OnAttributeChanged leaves the text alone and
				// HasChanged reports false.
				Initialized = true;

				string sFullText = GetFieldTextForRemoveMask();
				
				string maskText = this.originalRange.text.Trim(startTag, endTag);

                // The user typed in front of the mask. For example, with "ab..." and mask "...",
                // the trailing three characters are removed.
                if (sFullText.EndsWith(maskText))
                {
                    TxRange tr = txDocument.RC.CreateRange(FieldRange.Start + sFullText.Length - maskText.Length, FieldRange.End);
                    tr.SetText("");
                    tr.Delete = true;
                }
                else if (sFullText.StartsWith(maskText))
                {
                    // The user typed after the mask, so the leading mask characters are removed.
                    TxRange tr = txDocument.RC.CreateRange(FieldRange.Start, FieldRange.Start + maskText.Length);
                    tr.SetText("");
                    tr.Delete = true;
                }
				else
				{
					// scan front maskText and end of mask text
					int i = maskText.Length - 1;
					// The user typed inside the mask, splitting it into a front and a back part.
					// For example, with field ".ab.." and mask "...", i = 1 matches "." and "..",
					// the length is 5 - 1 - 2 = 2, and "ab" is kept.
					for(; i > 0; i--)
					{
						string front = maskText.Substring(0, i);
						string back = maskText.Substring(i, (maskText.Length - i));
                        
						if(sFullText.StartsWith(front) && 
							sFullText.EndsWith(back))
						{
							// can the mask be found.
							int length = sFullText.Length - i;
							length -= (maskText.Length - i);

							// Front and back would overlap, for example in a field shorter than
							// the mask, so nothing is removed.
							if(length < 0)
							{
								break;
							}

							TxRange tr1 = txDocument.RC.CreateRange(FieldRange.Start, FieldRange.Start + i);
							TxRange tr2 = txDocument.RC.CreateRange(FieldRange.Start + i + length, FieldRange.End);

							// The later range is cleared first, so removing it can't move the
							// positions of the earlier one.
							tr2.SetText("");
							tr1.SetText("");

							tr2.Delete = true;
							tr1.Delete = true;
							break;
						}
					}

					// No split matched, so only the delimiters are repaired and the caret stays
					// where it is.
					if(i == 0)
					{
						CheckTags();
						return;
					}
				}
				CheckTags();
				
				// The caret goes after the user's text, just before ']'.
				txDocument.TX.SelStart = FieldRange.End;
				txDocument.TX.SelLength = 0;
			}
		}

		/// <summary>
		/// Repairs the delimiters of the JumpPoint by checking them.
		/// </summary>
		private void CheckTags()
		{
			// This makes the range start with '[' and end with ']'. A non-null text is never
			// empty, because GetText returns null for an empty range.
			string sText = textRange.GetText();
            
			if(sText != null)
			{
				if(sText[0] != startTag)
				{
					int iStart = sText.IndexOf(startTag);

					// A later '[' means text was typed in front of it; the range start moves to
					// that bracket, leaving the typed text outside the area. With no '[' at all,
					// one is inserted.
					if(iStart > 0) 
					{
						textRange.Start += iStart;
						sText = sText.Substring(iStart);
					}
					else 
					{
						// This keeps the user's selection across the rewrite.
						txDocument.StoreSelection();
						textRange.SetText(startTag + sText);
						txDocument.RestoreSelection();

						sText = startTag + sText;
					}
				}

				if(sText[(sText.Length - 1)] != endTag)
				{
					// The range is cut after the first ']', so any text after it falls outside the
					// area. If there is no ']', one is appended.
					int iEnd = sText.IndexOf(endTag);

					if(iEnd >= 0) 
					{
						textRange.End = textRange.Start + iEnd + 1;
					}
					else
					{
						sText = sText + endTag;
						
						txDocument.StoreSelection();
						textRange.SetText(sText);
						txDocument.RestoreSelection();
					}
				}
			}
			else 
			{
				// An empty range has lost both its text and its delimiters, so the area collection
				// deletes it.
				ToDelete = true;
			}
		}

		/// <summary>
		/// This flag specifies whether or not this jumppoint should be deleted by
		/// the area collection.
		/// </summary>
		internal bool ToDelete = false;

		#endregion Interface

		#region Validation

		/// <summary>
		/// Check whether the mask has changed or not.
		/// </summary>
		public bool HasChanged
		{
			get
			{
				if(Initialized)
				{
					return false;
				}

				CheckTags();

				// The comparison is against the current mask, so a display name change already
				// applied by OnAttributeChanged does not count as a change.
				return(originalRange.length != (textRange.End - textRange.Start) ||
					originalRange.text != textRange.GetText());
			}
		}
		#endregion Validation
		#endregion ITextDocument_implementations

		#region IArea_implementation
		/// <summary>
		/// Returns the type of this Area as AreaType.Jumppoint.<BR>
		/// <I>This overrides the method defined in the base class.</I>
		/// </summary>
		public override global::Zentevik.GALNENIA.SmIa.Editor.TextInterface.AreaType Type
		{ 
			get {return global::Zentevik.GALNENIA.SmIa.Editor.TextInterface.AreaType.Jumppoint;} 
		}
		#endregion //IArea_implementation

		#region internals

		/// <summary>
		/// Returns the field range without the delimiters.
		/// </summary>
		/// <returns>Field range</returns>
		internal TxRange FieldRange
		{
			get 
			{
				TxRange tr = textRange.Duplicate();
				
				// An empty range is returned unchanged; otherwise one character is stripped at
				// each end.
				if(tr.End > tr.Start)
				{
					tr.Start += 1;
					tr.End -= 1;
				}

				return tr;
			}
		}

		/// <summary>
		/// Returns the Masked flag.
		/// </summary>
		internal bool Masked
		{
			get {return !Initialized;}
		}

		/// <summary>
		/// Determines whether or not the jumppoint has been initialized
		/// </summary>
		internal bool Initialized
		{
			get 
			{
				return initialized;
			}
			set 
			{
				initialized = value;
			}
		}
		private bool initialized = false;

		#endregion internals
	} // class TxJumpPointArea
}
