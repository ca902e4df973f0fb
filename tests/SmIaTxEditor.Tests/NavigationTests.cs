/*
 * Tests of how a TxDocument selects, finds, deletes and filters areas, where the cursor stands
 * relative to them, how selections are stored and searched, and which surrounding words it
 * reports. Most tests use the layout below, where the hybrid area 4 spans 4 to 13 and holds areas
 * 2 and 3, so a lookup at a position must choose the innermost area. All positions are character
 * offsets into the control's text.
 */
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using Tx4oleLib;
using Xunit;
using Zentevik.GALNENIA.SmIa.Editor.Base;
using Zentevik.GALNENIA.SmIa.Editor.TextInterface;
using Zentevik.GALNENIA.SmIa.Editor.Tx;

namespace SmIaTxEditor.Tests
{
	public class NavigationTests
	{
		// "one two three four": 1 dictation "one", 2 dictation "two", 3 autotext "three", 4 hybrid
		// "two three" holding 2 and 3, 5 an empty dictation area before "four"; text order 1 2 4 3 5
		private static Editor Layout()
		{
			// Offsets: "one" is 0-3, "two" 4-7, "three" 8-13, "four" 14-18; the hybrid area is
			// inserted after the areas it holds, and area 5 is empty at 14.
			Editor e = new Editor("one two three four");
			e.Insert<TxDictationArea>(AreaType.Dictation, 0, 3);
			e.Insert<TxDictationArea>(AreaType.Dictation, 4, 7);
			e.Insert<TxAutotextArea>(AreaType.Autotext, 8, 13);
			e.Insert<TxHybridArea>(AreaType.Hybrid, 4, 13);
			e.Insert<TxDictationArea>(AreaType.Dictation, 14, 14);
			return e;
		}

		private static string Ids(IEnumerable areas)
		{
			// The collections are non-generic, so each item is cast to IArea before its id is
			// read.
			return string.Join(" ", areas.Cast<IArea>().Select(a => a.Id));
		}

		private static string Pieces(SSurroundingData[] data)
		{
			return string.Join("|", data.Select(p => p.AreaId + ":" + p.Text));
		}

		[Fact]
		public void AreasAreSelectedFoundAndDeleted()
		{
			Editor e = Layout();
			TxDocument d = e.Document;
			TxArea two = (TxArea)d.GetArea(2);
			two.Select();
			// Select covers the area's range, 4 to 7, so the length is 3.
			Assert.Equal(4, e.Control.SelStart);
			Assert.Equal(3, e.Control.SelLength);
			two.SetCursorToEnd();
			Assert.Equal(7, e.Control.SelStart);
			two.SetCursorToStart();
			Assert.Equal(4, e.Control.SelStart);
			// The text from area 2's end at 7 to area 3's start at 8.
			Assert.Equal(" ", d.GetTextBetweenAreas(2, 3));
			// With the ids in reverse text order, the text runs from area 1's end at 3 to area 3's
			// start at 8.
			Assert.Equal(" two ", d.GetTextBetweenAreas(3, 1));
			// An id of -1 runs to the end of the text, from 13 to 18.
			Assert.Equal(" four", d.GetTextBetweenAreas(3, -1));
			// No area has id 9, so the lookup throws.
			Assert.Throws<IaTxException>(() => d.GetRelativeCursorPos(9));
			d.DeleteArea(2, false);
			Assert.Null(d.GetArea(2));
			// Deleting area 2 with false left its text, while true also removes the text "one";
			// the three characters removed shift the hybrid area from 4-13 to 1-10.
			d.DeleteArea(1, true);
			Assert.Equal(" two three four", e.Text);
			TxArea hybrid = (TxArea)d.GetArea(4);
			Assert.Equal(1, hybrid.StartPosition);
			Assert.Equal(10, hybrid.EndPosition);
		}

		// the innermost area at the cursor and where the cursor is in it and in the hybrid area 4
		[Theory]
		[InlineData(4, 2, CursorPosition.Start, CursorPosition.Start)]
		[InlineData(5, 2, CursorPosition.Middle, CursorPosition.Middle)]
		[InlineData(8, 3, CursorPosition.Start, CursorPosition.Middle)]
		[InlineData(13, 3, CursorPosition.End, CursorPosition.End)]
		[InlineData(14, 5, CursorPosition.End, CursorPosition.Outside)]
		[InlineData(16, -1, CursorPosition.Outside, CursorPosition.Outside)]
		public void CurrentAreaIsTheInnermostAtTheCursor(int cursor, int id, CursorPosition where, CursorPosition inHybrid)
		{
			Editor e = Layout();
			e.Control.SelStart = cursor;
			CursorPosition position = CursorPosition.Undefined;
			// The cursor's place in the returned area comes back through the ref argument; at 16,
			// inside "four", no area holds the cursor and the result is null.
			IArea area = e.Document.GetCurrentArea(ref position);
			Assert.Equal(id, area == null ? -1 : area.Id);
			Assert.Equal(where, position);
			Assert.Equal(inHybrid, e.Document.GetRelativeCursorPos(4));
		}

		[Theory]
		[InlineData(AreaType.Dictation | AreaType.Autotext, false, Direction.Both, 0, 0, "1 2 3 5")]
		[InlineData(AreaType.All, true, Direction.Both, 2, 3, "1 2 4")]
		[InlineData(AreaType.All, true, Direction.Both, 10, 0, "4 3")]
		[InlineData(AreaType.All, false, Direction.Left, 10, 0, "1 2 4 3 5")]
		// Left: the areas reaching past the cursor, Right: those starting before it
		[InlineData(AreaType.All, true, Direction.Left, 10, 0, "4 3 5")]
		[InlineData(AreaType.All, true, Direction.Right, 10, 0, "1 2 4 3")]
		[InlineData(AreaType.All, true, Direction.Right, 14, 0, "1 2 4 3 5")]
		public void SlaveCollectionsFilterTheAreas(AreaType types, bool restrict, Direction direction, int start, int length, string ids)
		{
			Editor e = Layout();
			e.Control.SelStart = start;
			e.Control.SelLength = length;
			TxAreaCollection all = (TxAreaCollection)e.Document.GetAreas(AreaType.All, true);
			// Without restriction only the types filter, so the hybrid area 4 is missing from "1 2
			// 3 5"; restricted with Both, cursor 10 lies in 4 and 3. Left keeps areas ending after
			// 10 (4, 3, and 5 at 14), and Right keeps areas starting at or before the cursor,
			// which takes in 5 once the cursor is at 14.
			Assert.Equal(ids, Ids(all.GetSlave(new AreaCollection.AreaFilterOptions(types, restrict, true, direction, false, null))));
		}

		[Fact]
		public void SlaveCollectionsRefuseTheOptionsTheyDoNotImplement()
		{
			Editor e = Layout();
			TxAreaCollection all = (TxAreaCollection)e.Document.GetAreas(AreaType.All, true);
			// Ids runs inside the lambda, so the exception counts whether GetSlave or the
			// enumeration raises it.
			Assert.Throws<System.NotImplementedException>(() => Ids(all.GetSlave(new AreaCollection.AreaFilterOptions(AreaType.All, true, true, Direction.Both, true, null))));
			Assert.Throws<System.NotImplementedException>(() => Ids(all.GetSlave(new AreaCollection.AreaFilterOptions(AreaType.All, false, true, Direction.Both, false, "more"))));
		}

		[Fact]
		public void SelectionIsStoredRestoredClearedAndSet()
		{
			Editor e = new Editor("one two three");
			TxDocument d = e.Document;
			e.Control.SelStart = 4;
			e.Control.SelLength = 3;
			d.StoreSelection();
			// The selection 4 to 7 is saved in the document and in a separate TextSelection that
			// later calls to the document don't reset.
			TextSelection kept = d.GetTextSelection(true);
			// Clearing to the right collapses the selection to its end, 7, and returns true
			// because there was a selection.
			Assert.True(d.ClearSelection(Direction.Right));
			Assert.Equal(7, e.Control.SelStart);
			Assert.False(d.IsSelection());
			Assert.True(d.HasSelectionChanged());
			d.RestoreSelection();
			Assert.False(d.HasSelectionChanged());
			// With Both nothing is cleared and false is returned; the restored selection 4 to 7
			// stays.
			Assert.False(d.ClearSelection(Direction.Both));
			Assert.True(d.IsSelection());
			Assert.True(d.ClearSelection(Direction.Left));
			Assert.Equal(4, e.Control.SelStart);
			Assert.Equal(0, e.Control.SelLength);
			Assert.True(kept.HasSelectionChanged());
			// The kept snapshot still holds 4 to 7, which differs from the collapsed cursor at 4.
			kept.Restore();
			int start, end;
			// The actual position comes back as start and end, not start and length.
			d.GetActualCursorPosition(out start, out end);
			Assert.Equal(4, start);
			Assert.Equal(7, end);
			// a range after the selection
			d.SetActualCursorPosition(8, 13);
			// The end 13 becomes a selection length of 5.
			Assert.Equal(8, e.Control.SelStart);
			Assert.Equal(5, e.Control.SelLength);
		}

		[Fact]
		public void FindTextSelectsTheNextOrPreviousMatch()
		{
			Editor e = new Editor("one two one two");
			TxDocument d = e.Document;
			e.Control.SelStart = 15;
			// "one" stands at 0 and 8; searching left from 15 selects the one at 8, and the next
			// search left starts from there and finds 0.
			Assert.True(d.FindText("one", Direction.Left));
			Assert.Equal(8, e.Control.SelStart);
			Assert.True(d.FindText("one", Direction.Left));
			Assert.Equal(0, e.Control.SelStart);
			Assert.True(d.FindText("two", Direction.Right));
			Assert.Equal(4, e.Control.SelStart);
			Assert.Equal(3, e.Control.SelLength);
			// A failed search returns false and leaves the previous selection at 4 with length 3.
			Assert.False(d.FindText("three", Direction.Right));
			Assert.Equal(4, e.Control.SelStart);
			Assert.Equal(3, e.Control.SelLength);
			// Empty search text and the direction Both are both refused.
			Assert.Throws<IaTxException>(() => d.FindText("", Direction.Right));
			Assert.Throws<IaTxException>(() => d.FindText("one", Direction.Both));
		}

		[Fact]
		public void AreaSurroundingsAreTheWordsAroundTheArea()
		{
			Editor e = Layout();
			string text = null;
			int pos = -1;
			e.Document.GetAreaSurroundings(2, 1, 1, ref text, ref pos);
			// One word on each side of area 2, with the area's own text left out; 4 is the place
			// where the area stood.
			Assert.Equal("one  three", text);
			Assert.Equal(4, pos);
			// no word before the first area: the text is only the words after it
			text = "";
			e.Document.GetAreaSurroundings(1, 1, 1, ref text, ref pos);
			Assert.Equal(" two", text);
			Assert.Equal(0, pos);
		}

		[Fact]
		public void CursorSurroundingsSkipAMaskedJumpPoint()
		{
			Editor e = new Editor("one  two");
			e.Insert<TxJumpPointArea>(AreaType.Jump, 4, 4);
			// A masked jump point shows "[...]" in the control, so the text grows from 8 to 13
			// characters.
			Assert.Equal("one [...] two", e.Text);
			e.Control.SelStart = 6;
			string text = null;
			int pos = -1;
			e.Document.GetCursorSurroundings(1, 1, ref text, ref pos);
			Assert.Equal("one  two", text);
			// Cursor 6 lies inside the mask; the reported text leaves the mask out, and 4 is the
			// cursor's place in that text.
			Assert.Equal(4, pos);
		}

		[Fact]
		public void CursorSurroundingsAreEmptyOnlyWhileAKeyIsDown()
		{
			Editor e = new Editor("one two");
			e.Control.SelStart = 4;
			string text = "x";
			int pos = 9;
			e.Control.PressKey();
			e.Document.GetCursorSurroundings(1, 1, ref text, ref pos);
			Assert.Equal("", text);
			// While a key is down the call overwrites the prefilled "x" and 9 with empty text and
			// 0.
			Assert.Equal(0, pos);
			// a key that leaves the text as it was
			e.Control.ReleaseKey();
			e.Document.GetCursorSurroundings(1, 1, ref text, ref pos);
			Assert.Equal("one two", text);
			Assert.Equal(4, pos);
		}

		[Fact]
		public void SurroundingsGiveTheInnermostAreaOfEachPiece()
		{
			Editor e = Layout();
			SSurroundingData[] left, right;
			e.Document.GetSurroundings(8, 13, 1, 1, out left, out right);
			// The words left of area 3's range 8-13 are "two", tagged with its innermost area 2,
			// and the space at 7, held only by hybrid area 4; " four" lies in no area, so its id
			// is -1.
			Assert.Equal("2:two|4: ", Pieces(left));
			Assert.Equal("-1: four", Pieces(right));
		}
	}
}
