using System.Collections;

namespace Zentevik.GALNENIA.SmIa.Editor.TextInterface
{
	/// <summary>
	/// An area on the text of a document.
	/// </summary>
	public interface IArea
	{
		int Id { get; }
		AreaType Type { get; }
	}

	/// <summary>
	/// The areas of a document, enumerable.
	/// </summary>
	public interface IAreaCollection : IEnumerable
	{
	}

	/// <summary>
	/// What a split of an area did.
	/// </summary>
	public interface ISplitInfo
	{
	}

	/// <summary>
	/// What a deletion of text did to the areas.
	/// </summary>
	public interface IDeletionInfo
	{
	}

	/// <summary>
	/// An area holding recognised text.
	/// </summary>
	public interface IDictationArea : IArea
	{
		string GetText(out ISplitInfo splitInfo);
		void SetText(string text);
		void SetTextFromTo(string text, int fromPos, int toPos);
		void ReplaceSelection(string text);
		void SelectFromTo(int fromPos, int toPos);
		int SelectionStart { get; }
		int SelectionEnd { get; }
		int Length { get; }
	}

	/// <summary>
	/// An area holding an autotext, which may hold jump points.
	/// </summary>
	public interface IAutotextArea : IArea
	{
		void SetAutotextFromString(string text, bool leadingBlank, bool trailingBlank);
		void SetAutotextFromMemory(byte[] documentData, byte[] metaData, bool leadingBlank, bool trailingBlank);
		void SetAutotext(string fileName, object metaData, string macroName, bool leadingBlank, bool trailingBlank);
		void RefreshHighlighting();
		bool HasChanged { get; }
	}

	/// <summary>
	/// An area holding a picture.
	/// </summary>
	public interface IBitmapArea : IArea
	{
		void SetBitmap(string bitmapFile);
	}

	/// <summary>
	/// A jump point, a masked field the user fills.
	/// </summary>
	public interface IJumpPointArea : IArea
	{
		void GoTo();
		string GetText();
		void RemoveMask();
	}
}
