/*
 * Tests of autotext areas filled from a string, from memory or from a file, the jump points they
 * bring, hiding and showing areas, jump point masks and the guard, and bitmap areas.
 * MemoryAutotext saves a one-jump-point document to memory and loads it into "AB" at 1, which
 * gives the shared starting point. Places flattens area spans followed by the caret and the
 * selection length, so a single array checks layout and selection together.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Xunit;
using Zentevik.GALNENIA.SmIa.Editor.TextInterface;
using Zentevik.GALNENIA.SmIa.Editor.Tx;

namespace SmIaTxEditor.Tests
{
	public class AutotextJumpPointTests
	{
		// "A" + autotext "Dear [...], thanks" (1..19, its jump point 6..11) + "B", from another document's memory
		private static TxAutotextArea MemoryAutotext(Editor editor)
		{
			// The empty jump point at 5 shows "[...]", which makes "Dear [...], thanks" (18
			// characters). Inserted at 1, it spans 1-19, with its jump point at 6-11.
			Editor source = new Editor("Dear , thanks");
			source.InsertAtCursor<TxJumpPointArea>(AreaType.Jumppoint, 5);
			byte[] data, meta;
			source.Document.SaveToMemory(out data, out meta);
			TxAutotextArea autotext = editor.Insert<TxAutotextArea>(AreaType.Autotext, 1, 1);
			autotext.SetAutotextFromMemory(data, meta, false, false);
			return autotext;
		}

		private static TxJumpPointArea JumpPoint(Editor editor)
		{
			foreach (TxJumpPointArea jumpPoint in editor.Document.GetAreas(AreaType.Jumppoint, true))
				return jumpPoint;
			return null;
		}

		private static int[] Places(Editor editor, params TxArea[] areas)
		{
			// The layout is start and end for each area, then SelStart and SelLength. For example,
			// {1,19,6,11,7,3} is the autotext, the jump point, and a selection of "..." at 7.
			int[] places = new int[areas.Length * 2 + 2];
			for (int i = 0; i < areas.Length; i++)
			{
				places[2 * i] = areas[i].StartPosition;
				places[2 * i + 1] = areas[i].EndPosition;
			}
			places[areas.Length * 2] = editor.Control.SelStart;
			places[areas.Length * 2 + 1] = editor.Control.SelLength;
			return places;
		}

		[Fact]
		public void AutotextFromString_PutsTheTextBetweenBlanksOutsideIt()
		{
			Editor editor = new Editor("ab");
			// With both blank flags, "xyz" goes between two added blanks that lie outside the
			// area: the area spans 2-5 and the caret ends at 6.
			TxAutotextArea autotext = editor.Insert<TxAutotextArea>(AreaType.Autotext, 1, 1);
			autotext.SetAutotextFromString("xyz", true, true);
			Assert.Equal("a xyz b", editor.Text);
			Assert.Equal(new[] { 2, 5, 6, 0 }, Places(editor, autotext));
		}

		[Fact]
		public void AutotextFromMemory_MakesItsJumpPoints_AndOnlyEditsOutsideThemChangeIt()
		{
			Editor editor = new Editor("AB");
			TxAutotextArea autotext = MemoryAutotext(editor);
			TxJumpPointArea jumpPoint = JumpPoint(editor);
			Assert.Equal("ADear [...], thanksB", editor.Text);
			Assert.Equal(new[] { 1, 19, 6, 11, 7, 3 }, Places(editor, autotext, jumpPoint));
			// Highlighting sets the control's background colour and leaves the spans and the
			// selection as they were.
			editor.Document.VisualisationGuard.AutotextHighlightColor = 0xFF;
			autotext.RefreshHighlighting();
			Assert.Equal(0xFFu, editor.Control.TextBkColor);
			Assert.Equal(new[] { 1, 19, 6, 11, 7, 3 }, Places(editor, autotext, jumpPoint));
			// Typing over the selected "..." edits only the jump point, so the autotext is
			// unchanged. Typing at 2, inside "Dear", changes it.
			editor.Control.Type("Jo");
			Assert.False(autotext.HasChanged);
			editor.Control.SelStart = 2;
			editor.Control.Type("x");
			Assert.True(autotext.HasChanged);
			// a document the control can't read leaves the document unlocked
			Assert.Throws<IaTxException>(() => autotext.SetAutotextFromMemory(System.Text.Encoding.ASCII.GetBytes(@"{\rtf1\ansi \u99999?}"), null, false, false));
			Assert.Equal(0, editor.Document.Locked);
		}

		[Theory]
		[InlineData(true, true)]
		[InlineData(false, true)]
		[InlineData(false, false)]
		public void AutotextFromFile_MakesTheJumpPointsOfItsMetaData(bool metaFile, bool trailingBlank)
		{
			// The display name "Name" makes the mask "[Name]". With the leading blank, the
			// autotext spans 2-21 (19 characters), the jump point 7-13, and "Name" is selected at
			// 8 with length 4. Every row expects these positions.
			Editor source = new Editor("Dear , thanks");
			source.InsertAtCursor<TxJumpPointArea>(AreaType.Jumppoint, 5)["SmIaDisplayName"] = "Name";
			string file = Path.GetTempFileName(), meta = metaFile ? Path.GetTempFileName() : null;
			source.Document.Save(file, meta);
			Editor editor = new Editor("AB");
			TxAutotextArea autotext = editor.Insert<TxAutotextArea>(AreaType.Autotext, 1, 1);
			autotext.SetAutotext(file, meta, null, true, trailingBlank);
			File.Delete(file);
			if (meta != null)
				File.Delete(meta);
			Assert.Equal("A Dear [Name], thanks" + (trailingBlank ? " B" : "B"), editor.Text);
			Assert.Equal(new[] { 2, 21, 7, 13, 8, 4 }, Places(editor, autotext, JumpPoint(editor)));
			Assert.True(JumpPoint(editor).Masked);
		}

		[Theory]
		[InlineData(true, "AB")]
		[InlineData(false, "ADear [...], thanksB")]
		public void AutotextDeleted_TakesItsJumpPointsOnlyWithItsText(bool withText, string text)
		{
			Editor editor = new Editor("AB");
			TxAutotextArea autotext = MemoryAutotext(editor);
			// Deleting with its text also removes the jump point inside it. Deleting without its
			// text keeps the text and the jump point.
			editor.Document.DeleteArea(autotext.Id, withText);
			Assert.Equal(text, editor.Text);
			Assert.Null(editor.Document.GetArea(autotext.Id));
			Assert.Equal(withText, JumpPoint(editor) == null);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void HiddenAutotext_ShownAgain_PutsBackItsJumpPointAndTheAreasAfter(bool guardRan)
		{
			Editor editor = new Editor("AB");
			TxAutotextArea autotext = MemoryAutotext(editor);
			TxJumpPointArea jumpPoint = JumpPoint(editor);
			editor.Control.SelStart = 0;
			// An empty area at the autotext's end and a one-character area after it. Hiding the
			// autotext moves "after" from 19-20 to 1-2.
			TxDictationArea empty = editor.Insert<TxDictationArea>(AreaType.Dictation, 19, 19);
			TxDictationArea after = editor.Insert<TxDictationArea>(AreaType.Dictation, 19, 20);
			autotext.Show(false);
			Assert.Equal("AB", editor.Text);
			Assert.Equal(new[] { 1, 2 }, new[] { after.StartPosition, after.EndPosition });
			editor.Control.SelStart = 0;
			editor.Control.Type("x");
			if (guardRan)
				editor.Document.VisualisationGuard.Check();
			// The "x" typed at 0 shifts everything by one. Showing the autotext again puts it at
			// 2-20 and the jump point at 7-12, and puts the two areas back at 20-20 and 20-21,
			// whether or not the guard ran.
			autotext.Show(true);
			Assert.Equal("xADear [...], thanksB", editor.Text);
			Assert.Equal(new[] { 2, 20, 7, 12, 20, 20, 20, 21, 8, 3 }, Places(editor, autotext, jumpPoint, empty, after));
			Assert.False(autotext.HasChanged);
		}

		[Fact]
		public void HiddenAreaAtTheStartOfAnother_ShownAgain_IsInsideItAgain()
		{
			Editor editor = new Editor("one two");
			TxHybridArea outer = editor.Insert<TxHybridArea>(AreaType.Hybrid, 0, 7);
			TxDictationArea inner = editor.Insert<TxDictationArea>(AreaType.Dictation, 0, 3);
			// Hiding and showing an area that starts where its outer area starts puts it back at
			// 0-3, inside 0-7.
			inner.Show(false);
			inner.Show(true);
			Assert.Equal("one two", editor.Text);
			Assert.Equal(new[] { 0, 3, 0, 7, 3, 0 }, Places(editor, inner, outer));
		}

		[Fact]
		public void NewJumpPoint_ShowsItsMask_NamedByItsDisplayName_AndGoToSelectsIt()
		{
			// A new jump point shows "[...]". Once it has a display name, GoTo renames the mask to
			// "[Name]" (span 1-7) and selects "Name".
			Editor editor = new Editor("ab");
			TxJumpPointArea jumpPoint = editor.InsertAtCursor<TxJumpPointArea>(AreaType.Jumppoint, 1);
			Assert.Equal("a[...]b", editor.Text);
			jumpPoint["SmIaDisplayName"] = "Name";
			editor.Control.SelStart = 0;
			jumpPoint.GoTo();
			Assert.Equal("a[Name]b", editor.Text);
			Assert.Equal(new[] { 1, 7, 2, 4 }, Places(editor, jumpPoint));
		}

		[Theory]
		[InlineData(5, 0)] // typed after the mask text
		[InlineData(2, 0)] // before it
		[InlineData(3, 0)] // into it
		[InlineData(2, 3)] // over it
		public void TypedJumpPoint_KeepsTheTypedTextOnly(int selStart, int selLength)
		{
			// The jump point spans 1-6 over "[...]". The rows type at 5 (before "]"), at 2 (before
			// "..."), at 3 (inside it) or over it. After the check, only "X" stays between the
			// brackets, and the jump point is no longer masked.
			Editor editor = new Editor("ab");
			TxJumpPointArea jumpPoint = editor.InsertAtCursor<TxJumpPointArea>(AreaType.Jumppoint, 1);
			editor.Control.Select(selStart, selLength);
			editor.Control.Type("X");
			Assert.True(jumpPoint.HasChanged);
			editor.Document.CheckAutotextsAndFields();
			Assert.Equal("a[X]b", editor.Text);
			Assert.Equal(new[] { 1, 4, 3, 0 }, Places(editor, jumpPoint));
			Assert.False(jumpPoint.Masked);
		}

		[Fact]
		public void JumpPointOverTextAroundItsTags_IsCutBackToThem()
		{
			// The span 1-6 covers "y[Z]t" and is cut back to the brackets (2-5). Since "Z" isn't a
			// mask, the jump point counts as changed.
			Editor editor = new Editor("xy[Z]tu");
			TxJumpPointArea jumpPoint = editor.Insert<TxJumpPointArea>(AreaType.Jumppoint, 1, 6);
			Assert.True(jumpPoint.HasChanged);
			Assert.Equal(new[] { 2, 5 }, new[] { jumpPoint.StartPosition, jumpPoint.EndPosition });
		}

		[Theory]
		[InlineData("", "ab")]
		[InlineData("Jo", "aJob")]
		[InlineData("Jo...", "aJo...b")]
		public void JumpPointDeletedKeepingText_KeepsWhatTheUserTyped(string typed, string text)
		{
			// Typing at 2 goes right after "[". Deleting the jump point without its text drops the
			// brackets and the mask and keeps only what was typed, even typed "..."; typing
			// nothing leaves "ab".
			Editor editor = new Editor("ab");
			TxJumpPointArea jumpPoint = editor.InsertAtCursor<TxJumpPointArea>(AreaType.Jumppoint, 1);
			editor.Control.SelStart = 2;
			editor.Control.Type(typed);
			editor.Document.DeleteArea(jumpPoint.Id, false);
			Assert.Equal(text, editor.Text);
			Assert.Null(editor.Document.GetArea(jumpPoint.Id));
		}

		[Theory]
		[InlineData(false)] // Backspace held down after it
		[InlineData(true)] // it was selected and deleted
		public void EmptiedJumpPoint_IsDeletedByTheGuard(bool selected)
		{
			Editor editor = new Editor("ab");
			TxJumpPointArea jumpPoint = editor.InsertAtCursor<TxJumpPointArea>(AreaType.Jumppoint, 1);
			// Either the whole jump point is selected or the caret sits just after it at 6. The
			// key is held down while all five characters "[...]" are deleted.
			editor.Control.Select(selected ? 1 : 6, selected ? 5 : 0);
			editor.Control.PressKey();
			editor.Control.Select(1, 5);
			editor.Control.SelText = "";
			editor.Control.ReleaseKey();
			editor.Document.VisualisationGuard.Check();
			Assert.Null(editor.Document.GetArea(jumpPoint.Id));
		}

		[Fact]
		public void Bitmap_IsOneCharacter_AndAMissingFileOrNoPictureIsRefused()
		{
			// The bitmap at 1 adds one U+FFFC character: the bitmap spans 1-2, the following
			// dictation area moves to 2-3, and the caret ends at 2.
			Editor editor = new Editor("ab");
			TxDictationArea after = editor.Insert<TxDictationArea>(AreaType.Dictation, 1, 2);
			TxBitmapArea bitmap = editor.Insert<TxBitmapArea>(AreaType.Bitmap, 1, 1);
			string file = Path.GetTempFileName();
			using (Bitmap picture = new Bitmap(2, 2))
				picture.Save(file, ImageFormat.Png);
			bitmap.SetBitmap(file);
			Assert.Equal("a\uFFFCb", editor.Text);
			Assert.Equal(new[] { 1, 2, 2, 3, 2, 0 }, Places(editor, bitmap, after));
			File.Delete(file);
			// A missing file throws FileNotFoundException and a file that isn't a picture throws
			// IaTxException. Neither adds a character.
			Assert.Throws<FileNotFoundException>(() => bitmap.SetBitmap(file));
			Assert.Equal("a\uFFFCb", editor.Text);
			File.WriteAllText(file, "no picture");
			Assert.Throws<IaTxException>(() => bitmap.SetBitmap(file));
			File.Delete(file);
		}
	}
}
