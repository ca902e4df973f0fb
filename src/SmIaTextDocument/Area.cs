using System;
using System.Collections;
using System.Text;
using Zentevik.GALNENIA.SmIa.Editor.TextInterface;

namespace Zentevik.GALNENIA.SmIa.Editor.Base
{
	/// <summary>
	/// An area on the text of a document: its id, its attributes and its visibility.
	/// The editor specific class keeps its positions.
	/// </summary>
	public abstract class Area : IArea
	{
		protected int areaId;

		private readonly Hashtable attributes = new Hashtable();
		private bool visible = true;

		// positions of the areas inside a hidden area relative to its start, and whether they were visible, by id
		private Hashtable subAreaPositions = new Hashtable();
		// edges of the other areas that stood at its start (0) or its end (1) when it was hidden, -1 neither, by id
		private Hashtable edgePositions = new Hashtable();

		public int Id
		{
			get { return this.areaId; }
		}

		public abstract AreaType Type { get; }
		public abstract int StartPosition { get; set; }
		public abstract int EndPosition { get; set; }

		/// <summary>
		/// The attribute of that name, null when it has none; setting it calls OnAttributeChanged.
		/// </summary>
		public string this[string key]
		{
			get { return (string)this.attributes[key]; }
			set
			{
				this.attributes[key] = value;
				this.OnAttributeChanged(key, value);
			}
		}

		public bool Visible
		{
			get { return this.visible; }
			set { this.visible = value; }
		}

		public bool IsVisible()
		{
			return this.visible;
		}

		public abstract void OnAttributeChanged(string key, string val);
		public abstract void Initialize(TextDocument doc, int id, object info);
		public abstract void Delete(bool bDeleteText);
		public abstract void Select();
		public abstract void SetCursorToStart();
		public abstract void SetCursorToEnd();
		public abstract void Show(bool showArea);

		/// <summary>
		/// Before its text is hidden: keeps the positions of the areas inside this one (all of them or
		/// its children only) relative to its start, and hides them with it; keeps which edges of the
		/// other areas stand at its start or its end.
		/// </summary>
		protected void StoreSubAreaPositions(TextDocument doc, bool recursive)
		{
			this.subAreaPositions.Clear();
			foreach (Area child in doc.GetChildren(this, null, recursive))
			{
				this.subAreaPositions[child.Id] = new int[] { child.StartPosition - this.StartPosition, child.EndPosition - this.StartPosition, child.Visible ? 1 : 0 };
				child.Visible = false;
			}
			this.edgePositions.Clear();
			foreach (Area area in doc.GetAreas(AreaType.All, true))
			{
				int[] edges = new int[] { this.Edge(area.StartPosition), this.Edge(area.EndPosition) };
				if (area != this && !this.subAreaPositions.ContainsKey(area.Id) && (edges[0] >= 0 || edges[1] >= 0))
					this.edgePositions[area.Id] = edges;
			}
		}

		/// <summary>
		/// Once its text is shown again: puts the areas kept by StoreSubAreaPositions back at their
		/// places relative to its start, visible again when they were.
		/// </summary>
		protected void RestoreSubAreaPositions(TextDocument doc, bool recursive)
		{
			foreach (DictionaryEntry entry in this.subAreaPositions)
			{
				Area child = (Area)doc.GetArea((int)entry.Key);
				if (child == null)
					continue;
				int[] position = (int[])entry.Value;
				child.StartPosition = this.StartPosition + position[0];
				child.EndPosition = this.StartPosition + position[1];
				child.Visible = child.Visible || position[2] == 1;
			}
		}

		/// <summary>
		/// Once its text is shown again: puts the edges of the areas before, around and after it that
		/// stood at its start or its end there again.
		/// </summary>
		protected void RestoreFollowingAreaPositions(TextDocument doc)
		{
			foreach (DictionaryEntry entry in this.edgePositions)
			{
				Area area = (Area)doc.GetArea((int)entry.Key);
				if (area == null)
					continue;
				int[] edges = (int[])entry.Value;
				if (edges[0] >= 0)
					area.StartPosition = edges[0] == 0 ? this.StartPosition : this.EndPosition;
				if (edges[1] >= 0)
					area.EndPosition = edges[1] == 0 ? this.StartPosition : this.EndPosition;
			}
		}

		private int Edge(int position)
		{
			if (position == this.StartPosition)
				return 0;
			return position == this.EndPosition ? 1 : -1;
		}

		/// <summary>
		/// The attributes as key=value pairs, as TextDocument.AttributesFromString reads them.
		/// </summary>
		internal string AttributesToString()
		{
			StringBuilder text = new StringBuilder();
			foreach (DictionaryEntry entry in this.attributes)
			{
				if (text.Length > 0)
					text.Append(';');
				text.Append(Uri.EscapeDataString((string)entry.Key)).Append('=').Append(Uri.EscapeDataString(Convert.ToString(entry.Value)));
			}
			return text.ToString();
		}
	}
}
