using System;

namespace Zentevik.GALNENIA.SmIa.Editor.TextInterface
{
	/// <summary>
	/// The kinds of areas a text document keeps, one bit each, so that a filter can combine them.
	/// </summary>
	[Flags]
	public enum AreaType
	{
		Dictation = 0x01,
		Autotext = 0x02,
		Jumppoint = 0x04,
		Bitmap = 0x08,
		Hybrid = 0x10,
		All = Dictation | Autotext | Jumppoint | Bitmap | Hybrid,
		SmIaAll = All,

		// other names of the same kinds
		DictationArea = Dictation,
		Read = Dictation,
		AutoText = Autotext,
		JumpPoint = Jumppoint,
		Jump = Jumppoint
	}

	/// <summary>
	/// Where the cursor stands relative to an area or a jump point.
	/// </summary>
	public enum CursorPosition
	{
		Undefined,
		Outside,
		Start,
		Middle,
		End,
		JumpPointStart,
		JumpPointMiddle,
		JumpPointEnd
	}

	/// <summary>
	/// A direction in the text.
	/// </summary>
	public enum Direction
	{
		Left,
		Right,
		Both
	}

	/// <summary>
	/// A piece of the text around the cursor and the area it lies in.
	/// </summary>
	public struct SSurroundingData
	{
		/// <summary>Id of the innermost area the text lies in, -1 outside any area.</summary>
		public int AreaId;
		/// <summary>The text.</summary>
		public string Text;
	}
}
