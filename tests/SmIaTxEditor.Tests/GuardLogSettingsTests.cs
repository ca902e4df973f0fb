/*
 * Tests of the visualisation guard, the trace log and the debug settings of a TxDocument, each
 * built through the Editor helper. The guard tests either pump the message loop with
 * Application.DoEvents until the guard's timer acts or a deadline passes, or call
 * VisualisationGuard.Check directly. A held key and a non-zero Locked counter each keep the guard
 * from acting. The log test collects Trace output through a listener, and the settings test runs
 * its editor in a second AppDomain whose configuration file turns on area marks and colours.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Tx4oleLib;
using Xunit;
using Zentevik.GALNENIA.SmIa.Editor.TextInterface;
using Zentevik.GALNENIA.SmIa.Editor.Tx;

namespace SmIaTxEditor.Tests
{
	public class GuardLogSettingsTests
	{
		/// <summary>
		/// Collects each WriteLine message in order and ignores Write, so the log test can index
		/// whole lines by position.
		/// </summary>
		private sealed class Lines : TraceListener
		{
			public readonly List<string> All = new List<string>();

			public override void Write(string message)
			{
			}

			public override void WriteLine(string message)
			{
				this.All.Add(message);
			}
		}

		// "ab Dear Sir" with the autotext "Dear Sir", edited: "ab DearX Sir"
		private static Editor EditedAutotext(out int id)
		{
			Editor editor = new Editor("ab ");
			TxAutotextArea autotext = editor.InsertAtCursor<TxAutotextArea>(AreaType.Autotext, 3);
			autotext.SetAutotextFromString("Dear Sir", false, false);
			id = autotext.Id;
			// Position 7 is 3 plus the length of "Dear", inside the autotext area, so the typed X
			// edits the area and sets HasChanged.
			editor.Control.SelStart = 7;
			editor.Control.Type("X");
			Assert.True(autotext.HasChanged);
			return editor;
		}

		[Fact]
		public void GuardTimerEndsAnEditedAutotextAndKeepsItsText()
		{
			int id;
			Editor editor = EditedAutotext(out id);
			Stopwatch clock = Stopwatch.StartNew();
			// Polls for up to 3000 ms, and DoEvents lets the guard's timer messages run; the loop
			// stops as soon as the area is gone.
			while (editor.Document.GetArea(id) != null && clock.ElapsedMilliseconds < 3000)
				Application.DoEvents();
			Assert.Null(editor.Document.GetArea(id));
			Assert.Equal("ab DearX Sir", editor.Text);
		}

		[Fact]
		public void GuardOfADisposedDocumentLeavesTheControlAlone()
		{
			Editor editor = new Editor();
			editor.InsertAtCursor<TxJumpPointArea>(AreaType.Jumppoint, 0);
			editor.Document.Dispose();
			// The document is disposed before the text changes, so after 1200 ms of pumped
			// messages the control must still show the text set here.
			editor.Control.Text = "hello";
			Stopwatch clock = Stopwatch.StartNew();
			while (clock.ElapsedMilliseconds < 1200)
				Application.DoEvents();
			Assert.Equal("hello", editor.Text);
		}

		[Fact]
		public void GuardOfADocumentWhoseControlWasRefusedLeavesTheMessageLoopAlone()
		{
			TxDocument doc = new TxDocument();
			// A plain object is refused as control, so Initialize returns false; the test then
			// only requires that 700 ms of message pumping raises nothing.
			Assert.False(doc.Initialize(new object(), null));
			Stopwatch clock = Stopwatch.StartNew();
			while (clock.ElapsedMilliseconds < 700)
				Application.DoEvents();
		}

		[Fact]
		public void GuardIsIdleWhileAKeyIsDownAndChecksAfterItGoesUp()
		{
			int id;
			Editor editor = EditedAutotext(out id);
			editor.Control.PressKey();
			// While the key is down, Check leaves the edited area in place.
			editor.Document.VisualisationGuard.Check();
			Assert.NotNull(editor.Document.GetArea(id));
			// a key that leaves the text as it was
			editor.Control.ReleaseKey();
			editor.Document.VisualisationGuard.Check();
			Assert.Null(editor.Document.GetArea(id));
		}

		[Fact]
		public void GuardIsIdleWhileTheDocumentIsLocked()
		{
			int id;
			TxDocument doc = EditedAutotext(out id).Document;
			// Locked is a counter: any value above zero keeps the guard idle, and the guard acts
			// again once it is back to zero.
			doc.Locked++;
			doc.VisualisationGuard.Check();
			Assert.NotNull(doc.GetArea(id));
			doc.Locked--;
			doc.VisualisationGuard.Check();
			Assert.Null(doc.GetArea(id));
			Assert.Equal("ab DearX Sir", doc.TX.Text);
		}

		[Fact]
		public void LogTracesEntryExitAndTextOfTheMethodsOfAnOperation()
		{
			Editor editor = new Editor();
			TxDictationArea area = editor.InsertAtCursor<TxDictationArea>(AreaType.Dictation, 0);
			Lines lines = new Lines();
			// Trace.Listeners is process-wide, so the listener is removed in finally even when
			// ReplaceSelection throws.
			Trace.Listeners.Add(lines);
			try
			{
				area.ReplaceSelection("x");
			}
			finally
			{
				Trace.Listeners.Remove(lines);
			}
			// The empty area sits at the cursor 0, so both selection offsets relative to the
			// area's start are 0; the nested SetText exit can fall anywhere between the first and
			// last lines.
			Assert.Equal("Debug1 [SmIaTextDocument] TxDictationArea::ReplaceSelection: enter x", lines.All[0]);
			Assert.Equal("Debug1 [SmIaTxDocument] TxDictationArea::ReplaceSelection: Selection within Range: "
				+ "SelStart-RangeStart: 0\tSelStart+SelLength-RangeStart: 0", lines.All[1]);
			Assert.Contains("Debug1 [SmIaTextDocument] TxDictationArea::SetText: exit", lines.All);
			Assert.Equal("Debug1 [SmIaTextDocument] TxDictationArea::ReplaceSelection: exit", lines.All[lines.All.Count - 1]);
			Assert.Equal("x", editor.Text);
		}

		// runs in a domain whose configuration file sets the debug settings
		private static void MarkAndColour()
		{
			Editor editor = new Editor();
			TxDictationArea area = editor.InsertAtCursor<TxDictationArea>(AreaType.Dictation, 0);
			string marked = editor.Text;
			area.SetText("x");
			// the colour is (id - 50) * (10000 + id): areas from id 51 on are coloured
			while (editor.Document.GetNextAreaId() < 50)
			{
			}
			// The loop above uses up ids until GetNextAreaId returns 50, so this area gets id 51
			// and its colour is (51 - 50) * (10000 + 51) = 10051; cursor 3 is the end of the
			// marked text "[x]".
			editor.InsertAtCursor<TxDictationArea>(AreaType.Dictation, 3).SetText("y");
			// The callback runs in the other domain, so its three results travel back as one
			// space-separated string in the domain's data.
			AppDomain.CurrentDomain.SetData("result", marked + " " + editor.Text + " " + ((TXTextControl)editor.Control).ForeColor);
		}

		[Fact]
		public void DebugSettingsMarkAreasWithIdAndTextAndColourDictationText()
		{
			string config = Path.GetTempFileName();
			File.WriteAllText(config, "<configuration><appSettings><add key=\"MarkAreas\" value=\"1\"/>"
				+ "<add key=\"ColourAreas\" value=\"1\"/></appSettings></configuration>");
			AppDomainSetup setup = new AppDomainSetup();
			// ApplicationBase is the test directory so the second domain can load these
			// assemblies, and the temporary file is its configuration file.
			setup.ApplicationBase = Path.GetDirectoryName(typeof(Editor).Assembly.Location);
			setup.ConfigurationFile = config;
			AppDomain domain = AppDomain.CreateDomain("DebugSettings", null, setup);
			try
			{
				domain.DoCallBack(MarkAndColour);
				string[] result = ((string)domain.GetData("result")).Split(' ');
				Assert.Equal("[1]", result[0]);
				Assert.Equal("[x][y]", result[1]);
				Assert.Equal("10051", result[2]);
			}
			finally
			{
				// The domain is unloaded before its configuration file is deleted, even when an
				// assertion fails.
				AppDomain.Unload(domain);
				File.Delete(config);
			}
		}
	}
}
