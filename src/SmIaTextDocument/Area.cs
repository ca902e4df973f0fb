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

		// positions of the areas inside a hidden area, relative to its start, by id
		private Hashtable subAreaPositions = new Hashtable();
		// ids of the empty areas that stood right after it when it was hidden
		private ArrayList followingAreas = new ArrayList();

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
		/// Keeps the positions of the areas inside this one (all of them or its children only) relative to
		/// its start, and which empty areas stand right after it, before its text is hidden.
		/// </summary>
		protected void StoreSubAreaPositions(TextDocument doc, bool recursive)
		{
			this.subAreaPositions.Clear();
			foreach (Area child in doc.GetChildren(this, null, recursive))
			{
				this.subAreaPositions[child.Id] = new int[] { child.StartPosition - this.StartPosition, child.EndPosition - this.StartPosition };
			}
			this.followingAreas.Clear();
			foreach (Area area in doc.GetAreas(AreaType.All, true))
			{
				if (area != this && area.StartPosition == this.EndPosition && area.EndPosition == this.EndPosition && !this.subAreaPositions.ContainsKey(area.Id))
					this.followingAreas.Add(area.Id);
			}
		}

		/// <summary>
		/// Puts the areas kept by StoreSubAreaPositions back at their places relative to the start.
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
			}
		}

		/// <summary>
		/// Puts the empty areas that stood right after this one, when it was hidden, after it again.
		/// </summary>
		protected void RestoreFollowingAreaPositions(TextDocument doc)
		{
			foreach (int id in this.followingAreas)
			{
				Area area = (Area)doc.GetArea(id);
				if (area == null)
					continue;
				area.StartPosition = area.EndPosition = this.EndPosition;
			}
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
