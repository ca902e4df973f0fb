using System;
using System.IO;
using System.Linq;
using Xunit;
using Zentevik.GALNENIA.SmIa.Editor.TextInterface;
using Zentevik.GALNENIA.SmIa.Editor.Tx;
using Zentevik.GALNENIA.SmIaInternalTI;

namespace SmIaTxEditor.Tests
{
	public class AreaTests
	{
		/// <summary>
		/// Looks the area up by id and formats its span as "start-end", so one string checks both
		/// ends; an id with no area throws when its positions are read.
		/// </summary>
		private static string Span(Editor editor, int id)
		{
			TxArea area = (TxArea)editor.Document.GetArea(id);
			return area.StartPosition + "-" + area.EndPosition;
		}

		private static int Dictation(Editor editor, int from, int to)
		{
			return editor.Insert<TxArea>(AreaType.Dictation, from, to).Id;
		}

		// The areas of the split (positions), then where it split.
		private static string Describe(Editor editor, ISplitInfo split)
		{
			// Anything that isn't an SmIaSplitInfo, null included, prints "none"; otherwise the
			// pieces' spans, then the split positions, e.g. "0-2 3-5 at 2".
			SmIaSplitInfo info = split as SmIaSplitInfo;
			return info == null ? "none" : string.Join(" ", info.AreaIds.Select(id => Span(editor, id))) + " at " + string.Join(",", info.Positions);
		}

		// Per area: id, deleted from-to (relative to its start), text.
		private static string[] Deleted(IDeletionInfo deletion)
		{
			// One entry per touched area, e.g. "<id> 6-10 big " for an area that lost its
			// characters 6 to 10 (counted from its start), which were "big ".
			return ((SmIaDeletionInfo)deletion).AreaDeletionInfos.Select(i => i.AreaId + " " + i.DeletedFrom + "-" + i.DeletedTo + " " + i.RawText).ToArray();
		}

		[Theory]
		[InlineData(null)]
		[InlineData("")]
		public void InitializeAttachesAndDisposeDetaches(string metaData)
		{
			// Null and empty meta data both start without areas.
			Editor editor = new Editor("Hello world", metaData);
			Assert.Empty(editor.Document.GetAreas(AreaType.All, true));
			int world = Dictation(editor, 6, 11);
			editor.Control.SelStart = 0;
			editor.Control.Type("Oh ");
			// Before Dispose, typing "Oh " at 0 moves "world" from 6-11 to 9-14. After it, typing
			// "ah " no longer moves the area, so the span stays 9-14 while the text moves three
			// more.
			editor.Document.Dispose();
			editor.Control.Type("ah ");
			Assert.Equal("Oh ah Hello world", editor.Text);
			Assert.Equal("9-14", Span(editor, world));
		}

		[Fact]
		public void InitializeWithMetaDataRebuildsTheAreas()
		{
			// The text and the areas go to two separate files, and a fresh control and TxDocument
			// read them back. The areas keep their ids, types and positions.
			string file = Path.GetTempFileName(), metaFile = Path.GetTempFileName();
			Editor source = new Editor("Dear [Name] hi");
			int autotextId = source.Insert<TxArea>(AreaType.Autotext, 0, 14).Id;
			TxJumpPointArea jump = source.Insert<TxJumpPointArea>(AreaType.Jumppoint, 5, 11);
			jump["SmIaDisplayName"] = "Name";
			source.Document.Save(file, metaFile);
			TypingTextBox control = new TypingTextBox();
			control.Load(file, 0, 3, false);
			TxDocument document = new TxDocument();
			Assert.True(document.Initialize(control, metaFile));
			File.Delete(file);
			File.Delete(metaFile);
			TxAutotextArea autotext = (TxAutotextArea)document.GetArea(autotextId);
			jump = (TxJumpPointArea)document.GetArea(jump.Id);
			Assert.Equal(new[] { 0, 14, 5, 11 }, new[] { autotext.StartPosition, autotext.EndPosition, jump.StartPosition, jump.EndPosition });
			// its mask is "[Name]": with the default "[...]" it would count as changed
			Assert.True(jump.Masked && !jump.HasChanged);
			Assert.False(autotext.HasChanged);
			// Position 2 lies inside the autotext (0-14) and outside the jump point (5-11), so
			// this edit counts as a change to the autotext.
			control.SelStart = 2;
			control.Type("x");
			Assert.True(autotext.HasChanged);
		}

		[Theory]
		[InlineData(AreaType.Dictation, typeof(TxDictationArea))]
		[InlineData(AreaType.Autotext, typeof(TxAutotextArea))]
		[InlineData(AreaType.Jumppoint, typeof(TxJumpPointArea))]
		[InlineData(AreaType.Bitmap, typeof(TxBitmapArea))]
		[InlineData(AreaType.Hybrid, typeof(TxHybridArea))]
		public void InsertAreaAtMakesTheAreaOfItsType(AreaType type, Type areaClass)
		{
			// Each supported AreaType yields its own area class with the requested span.
			Editor editor = new Editor("Hello world");
			TxArea area = editor.Insert<TxArea>(type, 6, 11);
			Assert.IsType(areaClass, area);
			Assert.Equal("6-11", Span(editor, area.Id));
		}

		[Theory]
		[InlineData((AreaType)0x40)]
		[InlineData(AreaType.All)]
		public void InsertAreaAtRefusesAnUnsupportedType(AreaType type)
		{
			// Type 0x40 and All are both refused, and no area is left behind.
			Editor editor = new Editor("Hello");
			Assert.Throws<NotSupportedException>(() => editor.Insert<TxArea>(type, 0, 5));
			Assert.Empty(editor.Document.GetAreas(AreaType.All, true));
		}

		[Fact]
		public void CollectionKeepsAreasInTextOrder()
		{
			// The areas are inserted out of order on purpose. At the same start the 0-5 areas come
			// before the 0-11 area, equal spans keep their insertion order, and the area made from
			// the selection goes first.
			Editor editor = new Editor("Hello world");
			int world = editor.Insert<TxArea>(AreaType.Hybrid, 6, 11).Id;
			int all = editor.Insert<TxArea>(AreaType.Hybrid, 0, 11).Id;
			int hello = editor.Insert<TxArea>(AreaType.Hybrid, 0, 5).Id;
			int same = editor.Insert<TxArea>(AreaType.Hybrid, 0, 5).Id;
			editor.Control.SelLength = 5;
			// added as the parent: before the areas on the same text
			int parent = editor.Document.InternalCreateAreaFromSelection(out _, out _).Id;
			Assert.Equal(new[] { parent, hello, same, all, world }, editor.Document.GetAreas(AreaType.All, true).Cast<IArea>().Select(a => a.Id));
		}

		[Fact]
		public void NestedDictationAreasAreFreed()
		{
			// A dictation area inserted over another is cut so that the two don't overlap. The new
			// 0-11 area becomes 5-11 next to 0-5, and inserting 5-6 then pushes it to 6-11.
			Editor editor = new Editor("Hello world");
			int hello = Dictation(editor, 0, 5);
			int rest = Dictation(editor, 0, 11);
			Assert.Equal("0-5 5-11", Span(editor, hello) + " " + Span(editor, rest));
			int space = Dictation(editor, 5, 6);
			Assert.Equal("5-6 6-11", Span(editor, space) + " " + Span(editor, rest));
		}

		[Fact]
		public void DictationAreaEditsItsText()
		{
			Editor editor = new Editor("Hi  there");
			// An empty area at 3 takes "big world" (length 9), and "!" is appended at 9 to make
			// length 10.
			TxDictationArea area = editor.InsertAtCursor<TxDictationArea>(AreaType.Dictation, 3);
			area.SetText("big world");
			area.SetTextFromTo("!", 9, 9);
			// The arguments are given in reverse order, yet the selection runs from 4 to 9, which
			// covers "world".
			area.SelectFromTo(9, 4);
			Assert.Equal(new[] { 4, 9, 10 }, new[] { area.SelectionStart, area.SelectionEnd, area.Length });
			area.ReplaceSelection("planet\u0001");
			Assert.Equal("Hi big planet! there", editor.Text);
			Assert.Equal("3-14 10", Span(editor, area.Id) + " " + area.SelectionStart);
			// Replacing 0 to 11, the whole area, gives the span 3-8 and leaves the caret at 8,
			// after the new text.
			area.SetTextFromTo("Hello", 0, 11);
			Assert.Equal("Hi Hello there", editor.Text);
			Assert.Equal("3-8 8", Span(editor, area.Id) + " " + editor.Control.SelStart);
		}

		[Fact]
		public void DictationAreaGrowingBeforeTheCursorShiftsIt()
		{
			// "Hi" (0-2) grows to "Hello", 3 more characters, so the caret at 5 moves to 8.
			Editor editor = new Editor("Hi there");
			TxDictationArea area = editor.Insert<TxDictationArea>(AreaType.Dictation, 0, 2);
			editor.Control.SelStart = 5;
			area.SetText("Hello");
			Assert.Equal("Hello there", editor.Text);
			Assert.Equal(8, editor.Control.SelStart);
		}

		[Theory]
		[InlineData(0, 0, "Big world")]
		[InlineData(0, 3, "Big ld")]
		public void SetTextFromToAtTheAreaStartKeepsTheTextInside(int from, int to, string expected)
		{
			// From 0 the new text goes inside the area. 0-0 inserts, giving "Big world"; 0-3
			// replaces "wor", giving "Big ld".
			Editor editor = new Editor("Hello world");
			TxDictationArea area = editor.Insert<TxDictationArea>(AreaType.Dictation, 6, 11);
			area.SetTextFromTo("Big ", from, to);
			Assert.Equal(expected, area.GetText(out _));
		}

		[Fact]
		public void DictationAreaRefusesNullTextAndPositionsOutside()
		{
			// Null text, an end of 6 past the 5-character area, and a start of -1 are each
			// refused.
			Editor editor = new Editor("Hello world");
			TxDictationArea area = editor.Insert<TxDictationArea>(AreaType.Dictation, 6, 11);
			Assert.Throws<ArgumentNullException>(() => area.SetTextFromTo(null, 0, 1));
			Assert.Throws<IndexOutOfRangeException>(() => area.SetTextFromTo("x", 0, 6));
			Assert.Throws<IndexOutOfRangeException>(() => area.SelectFromTo(-1, 2));
			Assert.Equal("Hello world", editor.Text);
			// the refusals leave the document unlocked
			Assert.Equal(0, editor.Document.Locked);
		}

		[Theory]
		[InlineData("ab\u0001cd", "ab", "0-2 3-5 at 2")]
		[InlineData("\u0001abcd", "abcd", "none")]
		[InlineData("abcd\u0001", "abcd", "none")]
		public void GetTextSplitsAtTheMark(string text, string expected, string split)
		{
			// The area covers the five characters before " x". A mark in the middle returns the
			// text before it and splits the area around the mark; a mark at either end returns the
			// other four characters and makes no split.
			Editor editor = new Editor(text + " x");
			TxDictationArea area = editor.Insert<TxDictationArea>(AreaType.Dictation, 0, 5);
			ISplitInfo info;
			Assert.Equal(expected, area.GetText(out info));
			Assert.Equal(split, Describe(editor, info));
		}

		[Fact]
		public void SplitAreaSplitsAtTheCursorOrAtARange()
		{
			// With nothing selected, the split happens at the caret (10) and there is no deletion
			// info. The range 6-6 then splits the 0-10 piece again, at 6.
			Editor editor = new Editor("Hello big world");
			Dictation(editor, 0, 15);
			IDeletionInfo deletion;
			editor.Control.SelStart = 10;
			Assert.Equal("0-10 10-15 at 10", Describe(editor, editor.Document.SplitArea(null, out deletion)));
			Assert.Null(deletion);
			Assert.Equal("0-6 6-10 at 6", Describe(editor, editor.Document.SplitArea(editor.Document.RC.CreateRange(6, 6), out deletion)));
		}

		[Fact]
		public void SplitAreaDeletesTheSelectionFirst()
		{
			// The selection "big " (6-10) is deleted before the split, so the area is split at 6
			// of the shortened text.
			Editor editor = new Editor("Hello big world");
			int id = Dictation(editor, 0, 15);
			editor.Control.SelStart = 6;
			editor.Control.SelLength = 4;
			IDeletionInfo deletion;
			ISplitInfo split = editor.Document.SplitArea(editor.Document.RC.CreateRange(6, 10), out deletion);
			Assert.Equal("Hello world", editor.Text);
			Assert.Equal("0-6 6-11 at 6", Describe(editor, split));
			Assert.Equal(new[] { id + " 6-10 big " }, Deleted(deletion));
		}

		[Fact]
		public void DeletionInfoHasEveryAreaTheSelectionTouches()
		{
			// Selecting 2 to 12 cuts the ends of the outer areas ("aa" and "cc") and the whole
			// middle area, which is then removed.
			Editor editor = new Editor("aaaa bbbb cccc");
			int[] ids = { Dictation(editor, 0, 4), Dictation(editor, 5, 9), Dictation(editor, 10, 14) };
			editor.Control.SelStart = 2;
			editor.Control.SelLength = 10;
			IDeletionInfo deletion;
			editor.Document.SplitArea(null, out deletion);
			Assert.Equal("aacc", editor.Text);
			Assert.Null(editor.Document.GetArea(ids[1]));
			Assert.Equal(new[] { ids[0] + " 2-4 aa", ids[1] + " 0-4 bbbb", ids[2] + " 0-2 cc" }, Deleted(deletion));
		}

		[Theory]
		[InlineData(5, true, "0-5 5-15 at 5")]
		[InlineData(5, false, "0-5 6-15 at 5")]
		[InlineData(15, false, "none 0-14")]
		public void SplitAreaByIdIncludesTheSplitPositionOrNot(int pos, bool include, string expected)
		{
			// Including the split position starts the second piece at 5. Excluding it leaves the
			// blank at 5 out, so the second piece starts at 6. At 15, the area's end, there is no
			// split, and the area ends at 14.
			Editor editor = new Editor("Hello big world");
			int id = Dictation(editor, 0, 15);
			string split = Describe(editor, editor.Document.SplitArea(id, pos, include));
			Assert.Equal(expected, split == "none" ? split + " " + Span(editor, id) : split);
		}

		[Theory]
		[InlineData(2, 7, "0-2 2-4 at 2", "5-7 7-9 at 2")]
		[InlineData(1, 3, "0-1 1-3 3-4 at 1,3", "none")]
		public void CreateAreaFromSelectionSplitsTheDictationAreasAroundIt(int from, int to, string left, string right)
		{
			// Areas 0-4 and 5-9. Selecting 2-7 splits each area at the selection's edge, and
			// positions are counted from each area's start (the right area at 2, so 7). Selecting
			// 1-3 inside the first area cuts it into three and leaves the right area alone.
			Editor editor = new Editor("aaaa bbbb");
			Dictation(editor, 0, 4);
			Dictation(editor, 5, 9);
			editor.Control.SelStart = from;
			editor.Control.SelLength = to - from;
			IArea hybrid = editor.Document.InternalCreateAreaFromSelection(out ISplitInfo leftSplit, out ISplitInfo rightSplit);
			Assert.Equal(new[] { from + "-" + to, left, right }, new[] { Span(editor, hybrid.Id), Describe(editor, leftSplit), Describe(editor, rightSplit) });
		}

		[Fact]
		public void AlignAreasMovesTheAreasAfterAChange()
		{
			// Four characters were inserted at 5. "hello" ends at 5 and stays put, while "world"
			// moves from 6-11 to 10-15.
			Editor editor = new Editor("Hello world");
			int hello = Dictation(editor, 0, 5);
			int world = Dictation(editor, 6, 11);
			editor.Control.SelStart = 5;
			editor.Control.SelText = " big";
			editor.Document.AlignAreas(5, 4, 0);
			Assert.Equal("0-5 10-15", Span(editor, hello) + " " + Span(editor, world));
		}

		[Fact]
		public void SplitAndAlignRefuseBadPositions()
		{
			// The range 2-4 splits nothing and throws. A negative start, a start of 12 past the
			// 11-character text, and a negative third argument are out of range. The area keeps
			// 0-11.
			Editor editor = new Editor("Hello world");
			int id = Dictation(editor, 0, 11);
			Assert.Throws<IaTxException>(() => editor.Document.SplitArea(editor.Document.RC.CreateRange(2, 4), out _));
			Assert.Throws<ArgumentOutOfRangeException>(() => editor.Document.AlignAreas(-1, 1, 0));
			Assert.Throws<ArgumentOutOfRangeException>(() => editor.Document.AlignAreas(12, 1, 0));
			Assert.Throws<ArgumentOutOfRangeException>(() => editor.Document.AlignAreas(2, 1, -1));
			Assert.Equal("0-11", Span(editor, id));
		}
	}
}
