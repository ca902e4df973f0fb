using System;
using System.Windows.Forms;
using Tx4oleLib;
using Zentevik.GALNENIA.SmIa.Editor.TextInterface;
using Zentevik.GALNENIA.SmIa.Editor.Tx;

namespace SmIaTxExample
{
	/// <summary>
	/// The host's part: a form with the TX control, a document attached to it, a dictation area and a
	/// jump point. Type into the window; when it closes, the text and the areas are printed.
	/// </summary>
	internal static class Program
	{
		[STAThread]
		private static void Main()
		{
			Form form = new Form();
			form.Text = "SmIa TX editor example";
			TxTextBox control = new TxTextBox();
			control.Dock = DockStyle.Fill;
			form.Controls.Add(control);

			TxDocument document = new TxDocument();
			document.Initialize(control, null);

			ISplitInfo split;
			IDeletionInfo deletion;
			TxDictationArea dictation = (TxDictationArea)document.InsertAreaAt(AreaType.Dictation, null, out split, out deletion);
			dictation.SetText("Findings: ");
			document.InsertAreaAt(AreaType.Jumppoint, null, out split, out deletion);

			form.FormClosed += delegate
			{
				Console.WriteLine(control.Text);
				foreach (TxArea area in document.GetAreas(AreaType.All, true))
				{
					Console.WriteLine("area {0}: {1} {2}-{3}", area.Id, area.GetType().Name, area.StartPosition, area.EndPosition);
				}
				document.Dispose();
			};
			Application.Run(form);
		}
	}
}
