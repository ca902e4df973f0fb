// Stand-in for the TX Text Control ActiveX (Tx4oleLib), built on a Windows Forms TextBox.
// It keeps plain text only: formatting properties are remembered but not shown, and documents
// are stored as a minimal RTF document ({\rtf1\ansi ...}) whatever the format number.
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Tx4oleLib
{
	/// <summary>
	/// A multiline TextBox that implements <see cref="TXTextControl"/>.
	/// </summary>
	public class TxTextBox : TextBox, TXTextControl
	{
		private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

		private KeyDownEventHandler keyDown;
		private KeyUpEventHandler keyUp;
		private int lastObjectNumber;

		/// <summary>
		/// Creates a multiline text box, so that "\n" ends a paragraph.
		/// </summary>
		public TxTextBox()
		{
			this.Multiline = true;
		}

		#region Selection

		/// <summary>
		/// The caret position; setting it also empties the selection.
		/// </summary>
		public int SelStart
		{
			get { return this.SelectionStart; }
			set
			{
				this.SelectionStart = value;
				this.SelectionLength = 0;
			}
		}

		/// <summary>
		/// The length of the selection, counted from <see cref="SelStart"/>.
		/// </summary>
		public int SelLength
		{
			get { return this.SelectionLength; }
			set { this.SelectionLength = value; }
		}

		/// <summary>
		/// Replaces the selection; the caret ends up after the inserted text.
		/// </summary>
		public string SelText
		{
			set { this.SelectedText = value; }
		}

		#endregion

		#region Formatting

		/// <summary>Text colour (kept only).</summary>
		uint TXTextControl.ForeColor { get; set; }

		/// <summary>Text background colour (kept only).</summary>
		public uint TextBkColor { get; set; }

		/// <summary>The control's background colour as an OLE colour.</summary>
		uint TXTextControl.BackColor
		{
			get { return (uint)ColorTranslator.ToOle(base.BackColor); }
		}

		/// <summary>Baseline offset (kept only).</summary>
		public short BaseLine { get; set; }

		/// <summary>Bold (kept only).</summary>
		public short FontBold { get; set; }

		/// <summary>Italic (kept only).</summary>
		public short FontItalic { get; set; }

		/// <summary>Font name (kept only).</summary>
		public string FontName { get; set; }

		/// <summary>Font size (kept only).</summary>
		public short FontSize { get; set; }

		/// <summary>Strikethrough (kept only).</summary>
		public short FontStrikethru { get; set; }

		/// <summary>Underline (kept only).</summary>
		public short FontUnderline { get; set; }

		/// <summary>Underline style (kept only).</summary>
		public short FontUnderlineStyle { get; set; }

		/// <summary>Whether formatting applies to the selection (kept only).</summary>
		public bool FormatSelection { get; set; }

		#endregion

		#region Window

		/// <summary>
		/// A TextBox has no drawing to hold back; the value is ignored.
		/// </summary>
		public bool LockWindowUpdate
		{
			set { }
		}

		/// <summary>The window handle as a number.</summary>
		public int hWnd
		{
			get { return this.Handle.ToInt32(); }
		}

		#endregion

		#region Storage

		/// <summary>
		/// Loads a document file (see <see cref="LoadFromMemory"/>); the offset is ignored.
		/// </summary>
		public void Load(string fileName, int offset, int format, bool selection)
		{
			// Offset and format are ignored and only plain text comes back, unlike the real
			// control, which reads the file in the format the number names, with its formatting.
			this.LoadText(ReadRtf(Latin1.GetString(File.ReadAllBytes(fileName))), selection);
		}

		/// <summary>
		/// Writes the text (or the selected text) to a file as RTF; the offset is ignored.
		/// Returns 1 on success, 0 when the file can't be written.
		/// </summary>
		public int Save(string fileName, int offset, int format, bool selection)
		{
			try
			{
				File.WriteAllBytes(fileName, (byte[])this.SaveToMemory(format, selection));
				return 1;
			}
			catch (IOException)
			{
				return 0;
			}
			catch (UnauthorizedAccessException)
			{
				return 0;
			}
			catch (ArgumentException)
			{
				return 0;
			}
		}

		/// <summary>
		/// Loads RTF bytes: replaces the whole text, or with <paramref name="selection"/>
		/// replaces the selection by the text followed by one "\n".
		/// </summary>
		public void LoadFromMemory(object data, int format, bool selection)
		{
			this.LoadText(ReadRtf(Latin1.GetString((byte[])data)), selection);
		}

		/// <summary>
		/// Returns the text (or the selected text) as RTF bytes.
		/// </summary>
		public object SaveToMemory(int format, bool selection)
		{
			// The format number is ignored and the result is always RTF, unlike the real control,
			// which writes the format asked for.
			return Latin1.GetBytes(WriteRtf(selection ? this.SelectedText : this.Text));
		}

		private void LoadText(string text, bool selection)
		{
			if (selection)
				this.SelText = text + "\n";
			else
				this.Text = text;
		}

		private static string WriteRtf(string text)
		{
			StringBuilder rtf = new StringBuilder(@"{\rtf1\ansi ");
			foreach (char c in text)
			{
				if (c == '\n')
					rtf.Append(@"\par ");
				else if (c == '\\' || c == '{' || c == '}')
					rtf.Append('\\').Append(c);
				else if (c > 127)
					rtf.Append(@"\u").Append((short)c).Append('?');
				else
					rtf.Append(c);
			}
			return rtf.Append('}').ToString();
		}

		/// <summary>
		/// Reads the text of the RTF group that starts at the first '{', up to its closing brace.
		/// </summary>
		private static string ReadRtf(string rtf)
		{
			StringBuilder text = new StringBuilder();
			int depth = 0;
			int i = rtf.IndexOf('{');
			while (i >= 0 && i < rtf.Length)
			{
				char c = rtf[i++];
				if (c == '{')
				{
					depth++;
				}
				else if (c == '}')
				{
					if (--depth == 0)
						break;
				}
				else if (c == '\\' && i < rtf.Length)
				{
					char next = rtf[i];
					if (next == '\\' || next == '{' || next == '}')
					{
						text.Append(next);
						i++;
					}
					else if (char.IsLetter(next))
					{
						int wordStart = i;
						while (i < rtf.Length && char.IsLetter(rtf[i]))
							i++;
						string word = rtf.Substring(wordStart, i - wordStart);
						int paramStart = i;
						if (i < rtf.Length && rtf[i] == '-')
							i++;
						while (i < rtf.Length && char.IsDigit(rtf[i]))
							i++;
						string param = rtf.Substring(paramStart, i - paramStart);
						if (i < rtf.Length && rtf[i] == ' ')
							i++;

						if (word == "par")
						{
							text.Append('\n');
						}
						else if (word == "u" && param.Length > 0)
						{
							text.Append((char)short.Parse(param));
							// skip the replacement character
							if (i < rtf.Length && rtf[i] != '\\' && rtf[i] != '{' && rtf[i] != '}')
								i++;
						}
					}
					else
					{
						// other control symbol: ignored
						i++;
					}
				}
				else if (c != '\r' && c != '\n')
				{
					text.Append(c);
				}
			}
			return text.ToString();
		}

		#endregion

		#region Find and objects

		/// <summary>
		/// Finds <paramref name="text"/> from <paramref name="start"/>, forwards, or backwards
		/// (flag bit 1) for the last match ending at or before start. Selects the match and
		/// returns its position, or -1. A start of -1 is the caret.
		/// </summary>
		public int Find(string text, int start, int flags)
		{
			if (start < 0)
				start = this.SelStart;
			int pos = (flags & 1) != 0
				? this.Text.Substring(0, start).LastIndexOf(text, StringComparison.Ordinal)
				: this.Text.IndexOf(text, start, StringComparison.Ordinal);
			if (pos >= 0)
			{
				this.SelStart = pos;
				this.SelLength = text.Length;
			}
			return pos;
		}

		/// <summary>
		/// Inserts one object character (U+FFFC) at the caret when the file holds a picture.
		/// Returns the new object's number, or 0.
		/// </summary>
		public int ObjectInsertAsChar(int objectType, string fileName, int textPosition, int scaleX, int scaleY, int distanceX, int distanceY, int flags)
		{
			try
			{
				Image.FromFile(fileName).Dispose();
			}
			catch (Exception)
			{
				return 0;
			}
			this.SelText = "\uFFFC";
			return ++this.lastObjectNumber;
		}

		#endregion

		#region Events

		/// <summary>Raised after a key went down.</summary>
		event KeyDownEventHandler TXTextControl.KeyDown
		{
			add { this.keyDown += value; }
			remove { this.keyDown -= value; }
		}

		/// <summary>Raised after a key went up.</summary>
		event KeyUpEventHandler TXTextControl.KeyUp
		{
			add { this.keyUp += value; }
			remove { this.keyUp -= value; }
		}

		/// <summary>Raised whenever the text changes.</summary>
		public event ChangeEventHandler Change;

		/// <inheritdoc />
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			short keyCode = (short)e.KeyValue;
			this.keyDown?.Invoke(ref keyCode, ShiftState(e));
		}

		/// <inheritdoc />
		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			short keyCode = (short)e.KeyValue;
			this.keyUp?.Invoke(ref keyCode, ShiftState(e));
		}

		/// <inheritdoc />
		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			this.Change?.Invoke();
		}

		private static short ShiftState(KeyEventArgs e)
		{
			return (short)((e.Shift ? 1 : 0) | (e.Control ? 2 : 0) | (e.Alt ? 4 : 0));
		}

		#endregion
	}
}
