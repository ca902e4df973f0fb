// Stand-in for the TX Text Control ActiveX interop (Tx4oleLib), a third-party control that can't be had here.
// It declares only the members that the SmIa TX editor calls; TxTextBox implements them on a TextBox.
namespace Tx4oleLib
{
	public delegate void KeyDownEventHandler(ref short keyCode, short shift);
	public delegate void KeyUpEventHandler(ref short keyCode, short shift);
	public delegate void ChangeEventHandler();

	/// <summary>
	/// The TX Text Control as the editor sees it: text, selection, character formatting, storage and events.
	/// </summary>
	public interface TXTextControl
	{
		string Text { get; set; }
		int SelStart { get; set; }
		int SelLength { get; set; }
		string SelText { set; }

		uint ForeColor { get; set; }
		uint TextBkColor { get; set; }
		uint BackColor { get; }
		short BaseLine { get; set; }
		short FontBold { get; set; }
		short FontItalic { get; set; }
		string FontName { get; set; }
		short FontSize { get; set; }
		short FontStrikethru { get; set; }
		short FontUnderline { get; set; }
		short FontUnderlineStyle { get; set; }
		bool FormatSelection { get; set; }
		bool LockWindowUpdate { set; }
		bool HideSelection { set; }
		int hWnd { get; }

		void Load(string fileName, int offset, int format, bool selection);
		int Save(string fileName, int offset, int format, bool selection);
		void LoadFromMemory(object data, int format, bool selection);
		object SaveToMemory(int format, bool selection);
		int Find(string text, int start, int flags);
		int ObjectInsertAsChar(int objectType, string fileName, int textPosition, int scaleX, int scaleY, int distanceX, int distanceY, int flags);

		event KeyDownEventHandler KeyDown;
		event KeyUpEventHandler KeyUp;
		event ChangeEventHandler Change;
	}
}
