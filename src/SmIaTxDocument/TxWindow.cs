namespace Zentevik.GALNENIA.SmIa.Editor.Tx
{
  using System;
  using System.Windows.Forms;

  using GalneniaSmIaCommon = Zentevik.GALNENIA.SmIa.Common;
  
  /// <summary>
  /// Class to get the window messages of the unmanaged tx textcontrol control.
  /// </summary>
  public class TxWindow : NativeWindow
  {
    #region Constants

    private const int WM_KILLFOCUS = 0x8;

    #endregion

    private TxDocument m_oTxDocument;

    public TxWindow(TxDocument a_oTxDocument, IntPtr a_oHandle)
    {
      m_oTxDocument = a_oTxDocument;
      // Hooks the existing control window, so its messages pass through WndProc from now on.
      base.AssignHandle(a_oHandle);
    }

    protected override void WndProc(ref Message m)
    {
      // The key up notification of the control may get lost, so the pending
      // key handling is finished here when the control loses the focus.
      if (m.Msg == WM_KILLFOCUS)
      {
        TxDocumentLog.Trace("TxWindow", "WndProc", m.ToString());
        if (m_oTxDocument.RC.IsKeyDown)
        {
          m_oTxDocument.RC.ForceKeyUp();
        }
      }

      // Always passed on, even after a forced key up, so the control still handles its own focus
      // loss.
      base.WndProc(ref m);
    }
  }
}
