namespace Zentevik.GALNENIA.SmIa.Editor.Tx
{
  using System;
  using System.ComponentModel;
  using System.Collections;
  using System.Diagnostics;

  using Tx4oleLib;
  using GalneniaSmIaCommon = Zentevik.GALNENIA.SmIa.Common;



  public delegate void CallbackFunc();

  /// <summary>
  /// Caretaker for TX Text Control.
  /// </summary>
  public sealed class TxRangeCaretaker
  {
    #region Member

    /// <summary>
    /// m_lstRanges holds every range made by CreateRange; UpdateRanges shifts them after each key
    /// the caretaker tracks.
    /// </summary>
    private ArrayList m_lstRanges;
    private TXTextControl txDocument;
    private TxDocument TxTextDocument;
    private bool m_bKeyDown;
    private bool m_bChange;
    private CallbackFunc keyUpCallback;

    private TxDelta m_oDocState;
    private ArrayList m_toDelete;

    #endregion

    /// <summary>
    /// Creates the caretaker of the control's ranges and attaches it to the control's key and change events.
    /// </summary>
    /// <param name="txDoc">The TX text control.</param>
    /// <param name="txTextDocument">The document of the control.</param>
    public TxRangeCaretaker(TXTextControl txDoc, TxDocument txTextDocument)
    {
      this.txDocument = txDoc;
      this.TxTextDocument = txTextDocument;
      this.m_lstRanges = new ArrayList();
      this.m_toDelete = new ArrayList();
      this.m_oDocState = new TxDelta();

      // The control keeps these handlers, and so this caretaker, until DetachEvents removes them.
      this.txDocument.KeyDown += txDoc_KeyDownEvent;
      this.txDocument.KeyUp += txDoc_KeyUpEvent;
      this.txDocument.Change += txDoc_Change;
    }

    /// <summary>
    /// Detaches the caretaker from the control's events.
    /// </summary>
    public void DetachEvents()
    {
      this.txDocument.KeyDown -= txDoc_KeyDownEvent;
      this.txDocument.KeyUp -= txDoc_KeyUpEvent;
      this.txDocument.Change -= txDoc_Change;
    }

    /// <summary>
    /// Gets or sets key up callback.
    /// </summary>
    /// <value>Callback.</value>
    public CallbackFunc KeyUpCallback
    {
      get{ return keyUpCallback; }
      set{ keyUpCallback = value; }
    }

    /// <summary>
    /// Is key down.
    /// </summary>
    /// <value>True, if key is down. Else false.</value>
    public bool IsKeyDown
    {
      get { return m_bKeyDown; }
    }

    /// <summary>
    /// Cleanes up.
    /// </summary>
    public void CleanUp()
    {
      using (new TxDocumentLog("TxRangeCaretaker", "CleanUp"))
      {

       if (m_lstRanges != null)
        {
          // Ranges still held by callers are no longer shifted once the list is cleared.
          m_lstRanges.Clear();
        }

       if (m_toDelete != null)
       {
            m_toDelete.Clear();
       }
      }
    }

    /// <summary>
    /// Update all ranges after caret position changes.
    /// </summary>
    /// <param name="iPos">Position of caret.</param>
    /// <param name="iAmount">Amount of change.</param>
    /// <param name="iSelLen">Length of selected range.</param>
    public void UpdateRanges(int iPos, int iAmount, int iSelLen, bool bInArea)
    {

      using (new TxDocumentLog("TxRangeCaretaker",
          "UpdateRanges", iPos, iAmount, iSelLen, bInArea))
      {

        TxRange oRange = null;

        for(int i = 0; i < this.m_lstRanges.Count; i++)
        {
          // A range with Update false is left where it is this once and is then set to be adjusted
          // from the next call on.
          oRange = (TxRange)m_lstRanges[i];

          // Just adjust if marked for change. Range is an old range.
          if (oRange.Update  && !oRange.Delete)
          {
            oRange.AdjustRange(iPos, iAmount, iSelLen, bInArea);
          }
          else
          {
            oRange.Update = true;
          }

          // Mark range for delection, if necessary.
          if (oRange.Delete)
          {
              // This is checked after AdjustRange, so a range flagged there is removed in this
              // same call. Indices go in ascending order.
              m_toDelete.Add(i);  
          }
        }

        // Remove the range.
        if (m_toDelete.Count > 0)
        {
            int index = 0;

            foreach (int pos in m_toDelete)
            {
              // Each removal shifts the later items left by one, so marked indices 1 and 3 remove
              // at 1, then at 2.
              m_lstRanges.RemoveAt(pos - index);
              index++;
            }
            
            m_toDelete.Clear();
        }
      }
    }

    /// <summary>
    /// Creates a new range.
    /// </summary>
    /// <returns>Created text range.</returns>
    public TxRange CreateRange()
    {
      using (new TxDocumentLog("TxRangeCaretaker", "CreateRange"))
      {

       	TxRange oRange = new TxRange(txDocument, this);

	      this.m_lstRanges.Add(oRange);

	      return oRange;
     }
    }

    /// <summary>
    /// Creates a new range.
    /// </summary>
    /// <param name="iStart">Start of range (starting at 0).</param>
    /// <param name="iEnd">End of range.</param>
    /// <returns>Created text range.</returns>
    public TxRange CreateRange(int iStart, int iEnd)
    {
      using (new TxDocumentLog("TxRangeCaretaker", "CreateRange", iStart, iEnd))
      {

       	TxRange oRange = this.CreateRange();

	      oRange.Start = iStart;
	      oRange.End = iEnd;

	      return oRange;
     }
    }

    /// <summary>
    /// Should be called, if the key down event not handled by KeyDown event.
    /// </summary>
    public void ForceKeyUp()
    {
      // This passes the tracked code itself, so the key-code check in the handler always passes
      // and the tracked key is finished as if released.
      txDoc_KeyUpEvent(ref m_oDocState.KeyCode , 0);
    }

    #region Eventhandlers

    /// <summary>
    /// Eventhandler for the change event.
    /// </summary>
    private void txDoc_Change()
    {
      // A change that keeps the length, such as one selected character typed over, still triggers
      // an update with amount 0.
      m_bChange = true;
    }

    /// <summary>
    /// Eventhandler for key down event.
    /// </summary>
    /// <param name="keyCode">Pressed Key.</param>
    /// <param name="Flags">Status of special keys.</param>
    private void txDoc_KeyDownEvent(ref short keyCode, short Flags)
    {
      using (new TxDocumentLog("TxRangeCaretaker", "txDoc_KeyDownEvent", keyCode, Flags))
      {

     	  // Lock document to avoid recalculation of ranges by internal functions.
	      if (m_oDocState.KeyCode == -1)
	      {
	        // KeyCode -1 means no key is tracked. Only a key down while none is tracked locks and
	        // records the state, so later key downs keep the first snapshot.
	        TxTextDocument.Locked++;

	        m_oDocState.KeyCode = keyCode;

	        this.m_bKeyDown = true;
	        this.m_bChange = false;
	        // Caret, selection and length before the key; key up compares against them.
	        this.m_oDocState.iCaretPos = txDocument.SelStart;
	        this.m_oDocState.iSelLen = txDocument.SelLength;
	        this.m_oDocState.iTextLen = txDocument.Text.Length;
	      }
     }
    }

    /// <summary>
    /// Eventhandler for key up event.
    /// </summary>
    /// <param name="keyCode">Pressed Key.</param>
    /// <param name="Flags">Status of special keys.</param>
    private void txDoc_KeyUpEvent(ref short keyCode, short Flags)
    {
      using (new TxDocumentLog("TxRangeCaretaker", "txDoc_KeyUpEvent", keyCode, Flags))
      {

	        // A key up of another key returns before the try, so the lock and the tracked code
	        // stay until the tracked key comes up.
	        if (m_oDocState.KeyCode != keyCode)
          {
            return;
          }

      try
      {
      if (txDocument.Text.Length  != m_oDocState.iTextLen || m_bChange)
	      {
	        // Example: typing "Oh " at 0 in an 11-character text gives 14 - 11 = 3, and caret 0 <=
	        // 3, so ranges move from 0 by 3 with the old selection length.
	        int iAmount = txDocument.Text.Length - m_oDocState.iTextLen;

	        if (m_oDocState.iCaretPos <= txDocument.SelStart)
          {
	          this.UpdateRanges(m_oDocState.iCaretPos, iAmount, m_oDocState.iSelLen, false);
          }
	        else
          {
            // The caret moved left, e.g. Backspace from 5 to 4 with amount -1: the change starts
            // at the new caret and no selection counts.
            this.UpdateRanges(txDocument.SelStart, iAmount, 0, false);
          }
	      }
        m_bKeyDown = false;

      if (keyUpCallback != null)
      {
        // The callback runs at most once; it is cleared after the next tracked key up.
        keyUpCallback();
        keyUpCallback = null;
      }
      }
      catch (Exception ex)
      {
        // Errors are logged and swallowed; finally still resets the key and unlocks, so each
        // tracked key up undoes its key down's lock.
        TxDocumentLog.Trace("TxRangeCaretaker", "txDoc_KeyUpEvent", ex.ToString(), GalneniaSmIaCommon.SmIaErrorLevel.Error);
      }

      finally
      {
        // Unlock document.
        m_oDocState.KeyCode = -1;

	      TxTextDocument.Locked--;
      }
    }
      }

    #endregion
  }
}
