using System.Windows.Forms;
using Zentevik.GALNENIA.SmIa.Editor.TextInterface;

namespace Zentevik.GALNENIA.SmIa.Editor.Base
{
	/// <summary>
	/// Creates the editor specific parts of a text document.
	/// </summary>
	public abstract class Factory
	{
		public abstract Area NewArea(int id, AreaType type, TextDocument doc, object info);
		public abstract AreaCollection NewAreaCollection(TextDocument doc);
		public abstract VisualisationGuard NewVisualisationGuard(TextDocument doc);
	}

	/// <summary>
	/// A selection of the editor that can be stored, restored and compared.
	/// </summary>
	public abstract class TextSelection
	{
		public abstract void Store();
		public abstract void Restore();
		public abstract bool HasSelectionChanged();
	}

	/// <summary>
	/// Watches the document's autotexts and jump points: once started by Start, when the document is
	/// attached, a timer on the program's message loop calls Check() while the guard is enabled.
	/// </summary>
	public abstract class VisualisationGuard
	{
		private const int CheckInterval = 500;

		/// <summary>True while the document is locked: the guard is not enabled then.</summary>
		protected bool running;

		private TextDocument document;
		private Timer timer;

		/// <summary>Background colour of autotexts (OLE colour); with bit 0x1000000 set they are not highlighted.</summary>
		public int AutotextHighlightColor;

		public bool Enabled
		{
			get { return !this.running; }
		}

		public TextDocument Document
		{
			get { return this.document; }
		}

		/// <summary>
		/// Keeps the document; the guard waits for Start.
		/// </summary>
		public void Initialize(TextDocument doc)
		{
			this.document = doc;
			this.timer = new Timer();
			this.timer.Interval = CheckInterval;
			this.timer.Tick += delegate
			{
				if (this.Enabled)
					this.Check();
			};
		}

		/// <summary>
		/// Starts the guard, once the document is attached.
		/// </summary>
		public void Start()
		{
			this.timer.Start();
		}

		/// <summary>
		/// Stops the guard for good.
		/// </summary>
		public void Stop()
		{
			this.timer.Dispose();
		}

		public abstract void Check();
	}

	/// <summary>
	/// A jump point with the members the editor needs beyond the text interface.
	/// </summary>
	public interface IJumpPointAreaEx : IJumpPointArea
	{
	}

	/// <summary>
	/// One area as the metadata of a document describes it.
	/// </summary>
	public class AreaData
	{
		public int id;
		public AreaType type;
		public int from;
		public int to;
		public string attributes;

		public AreaData(int id, AreaType type, int from, int to, string attributes)
		{
			this.id = id;
			this.type = type;
			this.from = from;
			this.to = to;
			this.attributes = attributes;
		}
	}

	/// <summary>
	/// Orders AreaData by id.
	/// </summary>
	public class AreaDataCompareClass : System.Collections.IComparer
	{
		public int Compare(object x, object y)
		{
			return ((AreaData)x).id.CompareTo(((AreaData)y).id);
		}
	}
}

namespace Zentevik.GALNENIA.SmIa.Editor.Base.Interfaces
{
	/// <summary>
	/// Marks the autotext areas of an editor.
	/// </summary>
	public interface IInternalAutotextArea
	{
	}
}
