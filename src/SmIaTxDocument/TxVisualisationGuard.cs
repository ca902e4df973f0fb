/*
 * Runs the TX document's autotext and field check when the guard is enabled, but skips it while
 * the range caretaker reports a key held down.
 */
namespace Zentevik.GALNENIA.SmIa.Editor.Tx
{
  using System;
  using System.Security;	
  using System.Windows.Forms;
	
  using GALNENIA.SmIa.Editor.Base;

	public class TxVisualisationGuard : VisualisationGuard
	{
	  public TxVisualisationGuard()
		{

      TextDocumentLog.MethodTrace("TxVisualisationGuard", "TxVisualisationGuard");

	    this.AutotextHighlightColor = 50000;
	  }

		public override void Check( )
		{
      using (new TxDocumentLog("TxVisualisationGuard", "Check"))
      {
      
      try
      {
        if (!base.Enabled)
        {
          return;
        }

        // IsKeyDown stays true from a key down until its matching key up or ForceKeyUp, so no
        // check runs during that keystroke.
        if (!((TxDocument)this.Document).RC.IsKeyDown)
        {
   	       ((TxDocument)this.Document).CheckAutotextsAndFields();
        }
      }
      catch (Exception ex)
      {
        // Errors are logged as fatal, then rethrown unchanged.
        TxDocumentLog.Trace("TxVisualisationGuard", "Check", ex.ToString(), Zentevik.GALNENIA.SmIa.Common.SmIaErrorLevel.Fatal);
        throw;
      }
      }
		}

    public void SetVisGuard( bool running )
		{
			this.running = running;
		}
  }
}
