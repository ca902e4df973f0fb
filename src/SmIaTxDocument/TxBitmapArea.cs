using System;
using System.Diagnostics;
using System.IO;

using Zentevik.GALNENIA.SmIa.Common;
using Zentevik.GALNENIA.SmIa.Editor.Base;
using Zentevik.GALNENIA.SmIa.Editor.TextInterface;

using Tx4oleLib;

namespace Zentevik.GALNENIA.SmIa.Editor.Tx
{
	#region class TxBitmapArea
	/// <inheritdoc />
	/// <summary>
	/// Handles base class for bitmap handling.
	/// </summary>
	public sealed class TxBitmapArea : TxArea, IBitmapArea
	{
		#region public methods

		/// <summary>
		/// Constructor
		/// </summary>
		public TxBitmapArea()
		{
			TxDocumentLog.MethodTrace ("TxBitmapArea", "TxBitmapArea");
		}

		/// <summary>
		/// Changes the content of the bitmap
		/// </summary>
		/// <param name="bitmapFile"></param>
		public void SetBitmap(string bitmapFile)
		{
			// The log scope spans the whole call, including both throw paths.
			using(new TxDocumentLog("TxBitmapArea", "SetBitmap", bitmapFile))
			{
				// Checked before anything is changed, so a null or missing path throws with the
				// area's existing content untouched.
				if ( bitmapFile == null || !File.Exists(bitmapFile))
				{
					TxDocumentLog.Trace ("TxBitmapArea", "SetBitmap", "file not found: " + (bitmapFile == null ? "(null)" : bitmapFile), SmIaErrorLevel.Error);
					throw new FileNotFoundException ("TxBitmapArea, SetBitmap: file not found: " + (bitmapFile == null ? "(null)" : bitmapFile));
				}

				// clear text
				textRange.SetText ("");

				// goto insertion point
				(txDocument.TX).SelStart= textRange.Start;
		
				// A zero return is taken as failure; the text has already been cleared by then, so
				// on this exception the area is left empty.
				if ((txDocument.TX).ObjectInsertAsChar(0, bitmapFile, -1, 100, 100, 0, 1, 0) == 0)
				{
					TxDocumentLog.Trace ("TxBitmapArea", "SetBitmap", "Bitmap insertion failed!", SmIaErrorLevel.Error);
					throw new IaTxException ("TxBitmapArea, SetBitmap: Bitmap insertion failed!");
				}

				// tx bug removal #44179
				textRange.End += 1;
				textRange.Update = false;		//Update range only, don't collapse it, so we can update the highlight later (Bug 132916).

				// Update ranges
				txDocument.RC.UpdateRanges (textRange.Start, textRange.End - textRange.Start, 0, true);
			}
		}

		/// <inheritdoc />
		/// <summary>
		/// Returns the type of this area.
		/// </summary>
		public override AreaType Type
		{
			get
			{
				// Fixed value; this area always reports itself as a bitmap.
				return AreaType.Bitmap;
			}
		}
		#endregion
	}
	#endregion
}
