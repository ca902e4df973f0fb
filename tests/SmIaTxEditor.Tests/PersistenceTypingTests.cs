/*
 * Tests of saving a document with its area metadata to files, strings and byte arrays and loading
 * it back, and of how typing and key events move area ranges and the Locked counter. Saved builds
 * a reference document, and AssertSavedCameBack checks its text, area positions and masked jump
 * point name after each round trip. The typing tests go through TypingTextBox, so each change
 * falls between a key down and a key up. The last tests call the range arithmetic of TxRange and
 * TxRangeCaretaker directly on a 20-character text.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Zentevik.GALNENIA.SmIa.Editor.Base;
using Zentevik.GALNENIA.SmIa.Editor.TextInterface;
using Zentevik.GALNENIA.SmIa.Editor.Tx;

namespace SmIaTxEditor.Tests
{
	public class PersistenceTypingTests
	{
		// "Hello world[a;b=c]": a dictation area on "Hello", a jump point named with the separators of the metadata
		private static Editor Saved()
		{
			Editor e = new Editor("Hello world");
			e.Insert<TxDictationArea>(AreaType.Dictation, 0, 5);
			// The name holds ';' and '=', which the metadata string escapes; the masked jump point
			// shows "[a;b=c]", growing the text to 18 characters with the area at 11-18.
			e.InsertAtCursor<TxJumpPointArea>(AreaType.Jumppoint, 11)["SmIaDisplayName"] = "a;b=c";
			return e;
		}

		// id:type:start-end of each area in text order
		private static string Areas(Editor e)
		{
			// The type is printed as its number, giving 1 for the dictation area and 4 for the
			// jump point in the assertions.
			return string.Join(" ", e.Document.GetAreas(AreaType.All, true).Cast<TxArea>().Select(a => a.Id + ":" + (int)a.Type + ":" + a.StartPosition + "-" + a.EndPosition));
		}

		private static void AssertSavedCameBack(Editor e)
		{
			Assert.Equal("Hello world[a;b=c]", e.Text);
			Assert.Equal("1:1:0-5 2:4:11-18", Areas(e));
			TxJumpPointArea jump = (TxJumpPointArea)e.Document.GetArea(2);
			Assert.Equal("a;b=c", jump["SmIaDisplayName"]);
			Assert.True(jump.Masked);
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void SavedFileLoadsIntoControlAndInitializeRebuildsAreas(bool metaFile)
		{
			string file = Path.GetTempFileName();
			string meta = metaFile ? Path.GetTempFileName() : null;
			Saved().Document.Save(file, meta);
			TypingTextBox loaded = new TypingTextBox();
			// With a meta file the text is saved in the TX format and the areas go to a second
			// file; without one the RTF file carries both, so the text's own file is passed to
			// Initialize as metadata.
			loaded.Load(file, 0, metaFile ? TxDocument.TX_STORAGE_FORMAT : TxDocument.RTF_STORAGE_FORMAT, false);
			AssertSavedCameBack(new Editor(loaded.Text, meta ?? file));
			// Saving into a directory that doesn't exist throws IaTxException.
			Assert.Throws<IaTxException>(() => Saved().Document.Save(Path.Combine(file + ".missing", "x.rtf"), meta));
			File.Delete(file);
			if (metaFile)
				File.Delete(meta);
		}

		[Fact]
		public void LoadFromMemoryReplacesTextAndAreasWithTheSavedOnes()
		{
			Editor saved = Saved();
			// A non-ASCII recovery id checks that it survives the byte round trip.
			saved.Document.RecoveryId = "Ωμέγα";
			byte[] documentData, metaData;
			saved.Document.SaveToMemory(out documentData, out metaData);
			Editor e = new Editor("old text");
			e.Insert<TxDictationArea>(AreaType.Dictation, 4, 8);
			// The old text and its area at 4-8 are replaced, and the document's Guid and
			// RecoveryId come from the saved data.
			e.Document.LoadFromMemory(ref documentData, ref metaData);
			AssertSavedCameBack(e);
			Assert.Equal(saved.Document.Guid, e.Document.Guid);
			Assert.Equal("Ωμέγα", e.Document.RecoveryId);
			Assert.Equal(0, e.Document.Locked);
			// a document the control can't read leaves the document unlocked
			byte[] unreadable = System.Text.Encoding.ASCII.GetBytes(@"{\rtf1\ansi \u99999?}");
			// ThrowsAny accepts whatever exception type the control raises for data it can't read.
			Assert.ThrowsAny<Exception>(() => e.Document.LoadFromMemory(ref unreadable, ref metaData));
			Assert.Equal(0, e.Document.Locked);
		}

		[Fact]
		public void LoadFromMemoryRefusesNullOrEmptyDocumentData()
		{
			Editor e = Saved();
			byte[] none = null, empty = new byte[0], meta = null;
			Assert.Throws<ArgumentException>(() => e.Document.LoadFromMemory(ref none, ref meta));
			Assert.Throws<ArgumentException>(() => e.Document.LoadFromMemory(ref empty, ref meta));
			// Refused data leaves the existing areas as they were.
			Assert.Equal("1:1:0-5 2:4:11-18", Areas(e));
		}

		[Theory]
		[InlineData(false, true)]
		[InlineData(false, false)]
		[InlineData(true, true)]
		[InlineData(true, false)]
		public void AreaDataKeepsTheDocumentsGuidsOnlyWhenAsked(bool fromFile, bool keep)
		{
			Editor source = Saved();
			source.Document.RecoveryId = "saved";
			string meta, file = Path.GetTempFileName();
			// The file and the string hold the same metadata, so both load paths read the same
			// input.
			source.Document.SaveMetaDataToString(out meta);
			File.WriteAllText(file, meta);
			TxDocument target = new Editor().Document;
			target.RecoveryId = "own";
			string guid = target.Guid;
			AreaData[] data;
			// With keep true the target keeps its own Guid and RecoveryId; with false it takes
			// over the saved ones.
			Assert.True(fromFile ? target.LoadAreaData(file, out data, keep) : target.LoadAreaDataFromString(meta, out data, keep));
			Assert.Equal(keep ? guid : source.Document.Guid, target.Guid);
			Assert.Equal(keep ? "own" : "saved", target.RecoveryId);
			// The dictation area has no attributes, and the name is escaped with ';' as %3B and
			// '=' as %3D.
			Assert.Equal("1:1:0-5: 2:4:11-18:SmIaDisplayName=a%3Bb%3Dc", string.Join(" ", data.Select(d => d.id + ":" + (int)d.type + ":" + d.from + "-" + d.to + ":" + d.attributes)));
			File.Delete(file);
		}

		[Fact]
		public void TextWithoutMetaDataBlockGivesNoAreaData()
		{
			TxDocument doc = new Editor().Document;
			string guid = doc.Guid, file = Path.GetTempFileName();
			File.WriteAllText(file, @"{\rtf1\ansi text}");
			AreaData[] data;
			// Plain RTF has no metadata block, so every loader returns false and the document's
			// Guid stays unchanged.
			Assert.False(doc.LoadAreaDataFromString(@"{\rtf1\ansi text}", out data, false));
			Assert.Null(data);
			Assert.False(doc.LoadMetaDataFromString(@"{\rtf1\ansi text}", out data));
			Assert.False(doc.LoadAreaData(file, out data, false));
			Assert.Equal(guid, doc.Guid);
			File.Delete(file);
		}

		[Fact]
		public void AttribFromStringUnescapesPairsAndRefusesAPairWithoutValue()
		{
			TxDocument doc = new Editor().Document;
			Hashtable attributes = new Hashtable();
			// A trailing "x=" gives an empty value, while a pair with no '=' makes the whole
			// string refused.
			Assert.True(doc.AttribFromString("SmIaDisplayName=a%3Bb%3Dc;x=", attributes));
			Assert.Equal("a;b=c", attributes["SmIaDisplayName"]);
			Assert.Equal("", attributes["x"]);
			Assert.False(doc.AttribFromString("SmIaDisplayName", new Hashtable()));
		}

		[Fact]
		public void GetTextWritesEachParagraphAsTheParagraphFormatString()
		{
			Editor e = new Editor("a\nb\nc");
			Assert.Equal("a\nb", e.Document.GetText(0, 3));
			e.Document.SetParagraphFormatString("\r\n");
			// The five control characters "a\nb\nc" come back with each break written as "\r\n",
			// seven characters in all.
			Assert.Equal("a\r\nb\r\nc", e.Document.GetText(0, 5));
		}

		[Fact]
		public void TypedTextShiftsAreasAfterItAndExtendsAnAreaAtItsStart()
		{
			Editor e = new Editor("one two");
			TxDictationArea area = e.Insert<TxDictationArea>(AreaType.Dictation, 4, 7);
			e.Control.SelStart = 0;
			// X at 0 comes before the area and shifts 4-7 to 5-8; Y at the area's new start 5
			// widens it to 5-9 instead of shifting it.
			e.Control.Type("X");
			Assert.Equal("5-8", area.StartPosition + "-" + area.EndPosition);
			e.Control.SelStart = 5;
			e.Control.Type("Y");
			Assert.Equal("Xone Ytwo", e.Text);
			Assert.Equal("5-9", area.StartPosition + "-" + area.EndPosition);
		}

		[Fact]
		public void DocumentIsLockedWhileAKeyIsDownAndKeyUpCallbackRunsOnceAfterIt()
		{
			Editor e = new Editor("one two");
			TxDictationArea area = e.Insert<TxDictationArea>(AreaType.Dictation, 4, 7);
			int lockedAtChange = -1, calls = 0, startAtCallback = -1;
			e.Control.TextChanged += (s, a) => lockedAtChange = e.Document.Locked;
			e.Document.RC.KeyUpCallback = () => { calls++; startAtCallback = area.StartPosition; };
			e.Control.SelStart = 0;
			e.Control.Type("X");
			e.Control.Type("Y");
			// Locked read during the text change is 1, so the document is locked while the key is
			// down.
			Assert.Equal(1, lockedAtChange);
			Assert.Equal(1, calls);
			// The callback ran after the first key up only: it saw the start moved by X from 4 to
			// 5, not the 6 after Y.
			Assert.Equal(5, startAtCallback);
			Assert.Equal(0, e.Document.Locked);
			Assert.False(e.Document.RC.IsKeyDown);
		}

		[Fact]
		public void KeyUpWithoutTextChangeEndsTheKeyDown()
		{
			Editor e = new Editor("one two");
			e.Control.PressKey();
			e.Control.ReleaseKey();
			// A key down and up with no text change still clears the key-down state and the lock.
			Assert.False(e.Document.RC.IsKeyDown);
			Assert.Equal(0, e.Document.Locked);
		}

		[Fact]
		public void KeyUpLostToAFocusChangeIsFinishedByTxWindow()
		{
			Editor e = new Editor("one two");
			TxDictationArea area = e.Insert<TxDictationArea>(AreaType.Dictation, 4, 7);
			using (Form form = new Form())
			{
				TextBox other = new TextBox();
				form.Controls.Add(e.Control);
				form.Controls.Add(other);
				form.Show();
				e.Control.Focus();
				e.Control.SelStart = 0;
				e.Control.PressKey();
				e.Control.SelText = "X";
				other.Focus();
				DateTime end = DateTime.Now.AddSeconds(5);
				// Focus moves to the other control before any key up, so the loop pumps messages
				// for up to 5 s until the area has shifted without OnKeyUp being called.
				while (area.StartPosition == 4 && DateTime.Now < end)
					Application.DoEvents();
				Assert.Equal("5-8", area.StartPosition + "-" + area.EndPosition);
				Assert.False(e.Document.RC.IsKeyDown);
				Assert.Equal(0, e.Document.Locked);
			}
		}

		[Theory]
		// a selection replaced: covering the range, before it, inside it, from inside past its end, over its start
		[InlineData(4, -7, 8, false, "4-4 deleted")]
		[InlineData(0, -2, 3, false, "3-8")]
		[InlineData(6, -1, 2, false, "5-9")]
		[InlineData(8, -4, 5, false, "5-8")]
		[InlineData(3, -3, 4, false, "3-7")]
		// an insertion: before, inside, at the start outside or inside the area, at the end
		[InlineData(2, 3, 0, false, "8-13")]
		[InlineData(7, 3, 0, false, "5-13")]
		[InlineData(5, 3, 0, false, "5-13")]
		[InlineData(5, 3, 0, true, "8-13")]
		[InlineData(10, 3, 0, false, "5-10")]
		// a deletion: before, inside, from inside past the end, over the start, covering the range
		[InlineData(1, -3, 0, false, "2-7")]
		[InlineData(6, -2, 0, false, "5-8")]
		[InlineData(8, -5, 0, false, "5-8")]
		[InlineData(3, -4, 0, false, "3-6")]
		[InlineData(3, -8, 0, false, "3-3")]
		public void AdjustRangeFollowsTheChange(int pos, int amount, int selLen, bool inArea, string expected)
		{
			// Each case works on the range 5-10. A replacement of an 8-character selection at 4 by
			// one character (net -7) covers it and marks it deleted at 4-4, while a plain deletion
			// of 8 characters at 3 leaves an empty range 3-3. An insertion of 3 characters at the
			// start 5 widens the range to 5-13 with inArea false but shifts it to 8-13 with true.
			TxRange range = new Editor(new string('x', 20)).Document.RC.CreateRange(5, 10);
			range.AdjustRange(pos, amount, selLen, inArea);
			Assert.Equal(expected, range.Start + "-" + range.End + (range.Delete ? " deleted" : ""));
		}

		[Fact]
		public void UpdateRangesDropsMarkedAndSwallowedRangesAndKeepsTheOthers()
		{
			TxRangeCaretaker rc = new Editor(new string('x', 20)).Document.RC;
			TxRange marked = rc.CreateRange(2, 3), kept = rc.CreateRange(4, 6), swallowed = rc.CreateRange(8, 10), after = rc.CreateRange(12, 15);
			marked.Delete = true;
			// Four characters at 7 are removed: range 8-10 lies inside them and gets Delete, and
			// 12-15 shifts to 8-11.
			rc.UpdateRanges(7, -4, 4, false);
			Assert.True(swallowed.Delete);
			// dropped ranges no longer follow changes, even when unmarked
			marked.Delete = swallowed.Delete = false;
			rc.UpdateRanges(0, 2, 0, false);
			// Inserting 2 at 0 moves 4-6 to 6-8 and 8-11 to 10-13, while the dropped ranges stay
			// at 2-3 and 7-7.
			Assert.Equal("2-3 6-8 7-7 10-13", string.Join(" ", new[] { marked, kept, swallowed, after }.Select(r => r.Start + "-" + r.End)));
		}
	}
}
