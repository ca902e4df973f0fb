using Xunit;
using Zentevik.GALNENIA.SmIa.Editor.TextInterface;
using Zentevik.GALNENIA.SmIa.Editor.Tx;

namespace SmIaTxEditor.Tests
{
	public class DocumentTests
	{
		[Fact]
		public void DictationAreaTakesText()
		{
			Editor editor = new Editor("Hello world");
			TxDictationArea area = editor.InsertAtCursor<TxDictationArea>(AreaType.Dictation, 6);
			area.SetText("big ");
			Assert.Equal("Hello big world", editor.Text);
			Assert.Equal(6, area.StartPosition);
			Assert.Equal(10, area.EndPosition);
		}
	}
}
