using System.Windows.Forms;
using Tx4oleLib;
using Xunit;
using Zentevik.GALNENIA.SmIa.Editor.TextInterface;
using Zentevik.GALNENIA.SmIa.Editor.Tx;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmIaTxEditor.Tests
{
	/// <summary>
	/// The stand-in control as a user types into it: a key goes down, the keystroke replaces the
	/// selection, the key goes up.
	/// </summary>
	internal sealed class TypingTextBox : TxTextBox
	{
		/// <summary>
		/// The key is down while the text changes, so code that waits for key-up treats this as
		/// typing.
		/// </summary>
		public void Type(string text)
		{
			this.PressKey();
			this.SelText = text;
			this.ReleaseKey();
		}

		public void PressKey()
		{
			this.OnKeyDown(new KeyEventArgs(Keys.A));
		}

		public void ReleaseKey()
		{
			this.OnKeyUp(new KeyEventArgs(Keys.A));
		}
	}

	/// <summary>
	/// A document attached to the stand-in control, as a program joins them.
	/// </summary>
	internal sealed class Editor
	{
		public readonly TypingTextBox Control = new TypingTextBox();
		public readonly TxDocument Document = new TxDocument();

		/// <summary>
		/// Initialize returns false when it can't attach, and every test needs the document
		/// attached. The text is set first, so the document starts out with it.
		/// </summary>
		public Editor(string text = "", object metaData = null)
		{
			this.Control.Text = text;
			Assert.True(this.Document.Initialize(this.Control, metaData));
		}

		public T Insert<T>(AreaType type, int from, int to) where T : TxArea
		{
			ISplitInfo split;
			IDeletionInfo deletion;
			// The split and deletion results are dropped. The cast fails if the area made is not a
			// T.
			return (T)this.Document.InsertAreaAt(type, this.Document.RC.CreateRange(from, to), out split, out deletion);
		}

		public T InsertAtCursor<T>(AreaType type, int cursor) where T : TxArea
		{
			ISplitInfo split;
			IDeletionInfo deletion;
			// A null range inserts at the cursor, so the cursor is placed first.
			this.Control.SelStart = cursor;
			return (T)this.Document.InsertAreaAt(type, null, out split, out deletion);
		}

		public string Text
		{
			get { return this.Control.Text; }
		}
	}
}
