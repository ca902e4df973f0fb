using System;
using System.Collections;
using System.IO;
using System.Text;
using Zentevik.GALNENIA.SmIa.Editor.TextInterface;
using Zentevik.GALNENIA.SmIaInternalTI;

namespace Zentevik.GALNENIA.SmIa.Editor.Base
{
	/// <summary>
	/// A text document with areas on its text. The editor specific class gives the text, the
	/// selection and the factory of its parts; this class keeps the areas, their relations and
	/// their metadata.
	/// </summary>
	public abstract class TextDocument : IDisposable
	{
		// first line of the metadata block; the block runs to the end of the text that holds it
		private const string MetaDataMarker = "[SmIaMetaData]";
		// index of the plain text storage format in formatStringTable
		private const int TextStorageFormat = 3;

		protected AreaCollection areaCollection;
		/// <summary>The paragraph string of each storage format, by its number.</summary>
		protected string[] formatStringTable = new string[6];

		private readonly VisualisationGuard visualisationGuard;
		private int lastAreaId = 0;

		protected TextDocument()
		{
			Factory factory = this.GetFactory();
			this.areaCollection = factory.NewAreaCollection(this);
			this.visualisationGuard = factory.NewVisualisationGuard(this);
			this.Guid = System.Guid.NewGuid().ToString();
			this.RecoveryId = "";
		}

		public VisualisationGuard VisualisationGuard
		{
			get { return this.visualisationGuard; }
		}

		public string Guid { get; set; }
		public string RecoveryId { get; set; }

		#region areas
		/// <summary>
		/// The area with that id, null when there is none.
		/// </summary>
		public IArea GetArea(int id)
		{
			return this.areaCollection.GetArea(id);
		}

		/// <summary>
		/// An id that no area has.
		/// </summary>
		public int GetNextAreaId()
		{
			do
			{
				this.lastAreaId++;
			} while (this.GetArea(this.lastAreaId) != null);
			return this.lastAreaId;
		}

		/// <summary>
		/// Creates an area of that type at pos (a range of the editor, null for the cursor), after
		/// deleting the selection and splitting a dictation area around that place.
		/// </summary>
		public IArea InsertAreaAt(AreaType type, object pos, out ISplitInfo splitInfo, out IDeletionInfo deletionInfo)
		{
			splitInfo = this.SplitArea(pos, out deletionInfo);
			Area area = this.GetFactory().NewArea(this.GetNextAreaId(), type, this, pos);
			this.areaCollection.Add(area);
			return area;
		}

		/// <summary>
		/// Deletes the area, with or without its text; it leaves the collection.
		/// </summary>
		public void DeleteArea(int id, bool deleteText)
		{
			Area area = this.areaCollection.GetArea(id);
			if (area == null)
				return;
			area.Delete(deleteText);
			this.areaCollection.Remove(id);
		}

		/// <summary>
		/// Deletes the areas of those types, keeping their text; once no area is left the
		/// additional metadata of the editor goes too.
		/// </summary>
		public void CleanUp(AreaType types)
		{
			ArrayList ids = new ArrayList();
			foreach (Area area in this.areaCollection.RawAreaArrayList)
			{
				if ((area.Type & types) == area.Type)
					ids.Add(area.Id);
			}
			foreach (int id in ids)
			{
				this.DeleteArea(id, false);
			}
			if (this.areaCollection.RawAreaArrayList.Count == 0)
				this.RemoveAdditionalMetaData();
		}

		/// <summary>
		/// The areas of those types in text order.
		/// </summary>
		public IAreaCollection GetAreas(AreaType types, bool sorted)
		{
			return this.areaCollection.GetSlave(new AreaCollection.AreaFilterOptions(types, false, sorted, Direction.Both, false, null));
		}

		/// <summary>
		/// The areas of those types that the selection touches.
		/// </summary>
		public IAreaCollection GetSelection(AreaType types)
		{
			return this.areaCollection.GetSlave(new AreaCollection.AreaFilterOptions(types, true, true, Direction.Both, false, null));
		}

		/// <summary>
		/// The areas inside the area in text order, its children or all of them, added to children
		/// (a new list when it is null).
		/// </summary>
		public ArrayList GetChildren(IArea area, ArrayList children, bool recursive)
		{
			if (children == null)
				children = new ArrayList();
			ArrayList inside = new ArrayList();
			foreach (Area candidate in this.areaCollection.RawAreaArrayList)
			{
				if (this.IsInside(candidate, (Area)area))
					inside.Add(candidate);
			}
			foreach (Area candidate in inside)
			{
				if (recursive || this.Innermost(inside, candidate) == null)
					children.Add(candidate);
			}
			return children;
		}

		/// <summary>
		/// The innermost other area of that type that holds the area, null when there is none.
		/// </summary>
		public IArea GetParent(IArea area, AreaType type)
		{
			ArrayList candidates = new ArrayList();
			foreach (Area candidate in this.areaCollection.RawAreaArrayList)
			{
				if ((candidate.Type & type) == candidate.Type)
					candidates.Add(candidate);
			}
			return this.Innermost(candidates, (Area)area);
		}

		/// <summary>
		/// One piece per run of the text between fromPos and toPos that lies in one innermost area
		/// (its id) or in none (-1), with that run's text.
		/// </summary>
		public SSurroundingData[] BuildSurroundingAreaStruct(int fromPos, int toPos)
		{
			ArrayList pieces = new ArrayList();
			int runStart = fromPos;
			int runId = -1;
			for (int pos = fromPos; pos < toPos; pos++)
			{
				ArrayList holders = new ArrayList();
				foreach (Area area in this.areaCollection.RawAreaArrayList)
				{
					if (area.StartPosition <= pos && pos < area.EndPosition)
						holders.Add(area);
				}
				Area innermost = this.Innermost(holders, null);
				int id = innermost == null ? -1 : innermost.Id;
				if (pos > fromPos && id != runId)
				{
					pieces.Add(this.NewSurroundingData(runId, runStart, pos));
					runStart = pos;
				}
				runId = id;
			}
			if (toPos > fromPos)
				pieces.Add(this.NewSurroundingData(runId, runStart, toPos));
			return (SSurroundingData[])pieces.ToArray(typeof(SSurroundingData));
		}

		private SSurroundingData NewSurroundingData(int areaId, int fromPos, int toPos)
		{
			SSurroundingData data = new SSurroundingData();
			data.AreaId = areaId;
			data.Text = this.GetRawText(fromPos, toPos);
			return data;
		}

		// Is the area inside the parent? An empty area at an edge of a longer one stands beside it;
		// of two areas on the same text, the one later in text order is inside.
		private bool IsInside(Area area, Area parent)
		{
			if (area == parent || area.StartPosition < parent.StartPosition || area.EndPosition > parent.EndPosition)
				return false;
			if (area.StartPosition == area.EndPosition && parent.StartPosition != parent.EndPosition
				&& (area.StartPosition == parent.StartPosition || area.EndPosition == parent.EndPosition))
				return false;
			if (area.StartPosition == parent.StartPosition && area.EndPosition == parent.EndPosition)
				return this.areaCollection.RawAreaArrayList.IndexOf(area) > this.areaCollection.RawAreaArrayList.IndexOf(parent);
			return true;
		}

		// The innermost of the areas (which hold one place), or with an area given, the innermost
		// of those that hold it.
		private Area Innermost(ArrayList areas, Area held)
		{
			Area innermost = null;
			foreach (Area area in areas)
			{
				if ((held == null || this.IsInside(held, area)) && (innermost == null || this.IsInside(area, innermost)))
					innermost = area;
			}
			return innermost;
		}
		#endregion

		#region metadata
		/// <summary>
		/// Settles edited autotexts and jump points before the metadata is written.
		/// </summary>
		public void BeforeSave()
		{
			this.visualisationGuard.Check();
		}

		/// <summary>
		/// The metadata block: the marker line, the Guid, the RecoveryId, then one line per area in
		/// text order: id, type, from, to and attributes, separated by tabs.
		/// </summary>
		public void SaveMetaDataToString(out string metaData)
		{
			StringBuilder text = new StringBuilder();
			text.Append(MetaDataMarker).Append('\n');
			text.Append(this.Guid).Append('\n');
			text.Append(this.RecoveryId).Append('\n');
			foreach (Area area in this.areaCollection.RawAreaArrayList)
			{
				text.AppendFormat("{0}\t{1}\t{2}\t{3}\t{4}\n", area.Id, (int)area.Type, area.StartPosition, area.EndPosition, area.AttributesToString());
			}
			metaData = text.ToString();
		}

		/// <summary>
		/// Writes the metadata block into the file after what it holds, in place of a block that is there.
		/// </summary>
		public void SaveMetaData(string fileName)
		{
			string text = File.Exists(fileName) ? File.ReadAllText(fileName) : "";
			int start = text.LastIndexOf(MetaDataMarker, StringComparison.Ordinal);
			if (start >= 0)
				text = text.Substring(0, start);
			string metaData;
			this.SaveMetaDataToString(out metaData);
			File.WriteAllText(fileName, text + metaData);
		}

		/// <summary>
		/// Reads the metadata block of the file; false when it has none.
		/// </summary>
		public bool LoadMetaData(string fileName, out AreaData[] areaData)
		{
			areaData = null;
			if (!File.Exists(fileName))
				return false;
			return this.LoadMetaDataFromString(File.ReadAllText(fileName), out areaData);
		}

		/// <summary>
		/// Reads the metadata block wherever it stands in the text, setting Guid and RecoveryId from
		/// it; false when there is none.
		/// </summary>
		public bool LoadMetaDataFromString(string metaData, out AreaData[] areaData)
		{
			areaData = null;
			int start = metaData == null ? -1 : metaData.LastIndexOf(MetaDataMarker, StringComparison.Ordinal);
			if (start < 0)
				return false;
			string[] lines = metaData.Substring(start).Split('\n');
			if (lines.Length < 3)
				return false;
			this.Guid = lines[1];
			this.RecoveryId = lines[2];
			ArrayList data = new ArrayList();
			for (int i = 3; i < lines.Length; i++)
			{
				string[] fields = lines[i].Split('\t');
				if (fields.Length == 5)
					data.Add(new AreaData(int.Parse(fields[0]), (AreaType)int.Parse(fields[1]), int.Parse(fields[2]), int.Parse(fields[3]), fields[4]));
			}
			areaData = (AreaData[])data.ToArray(typeof(AreaData));
			return true;
		}

		/// <summary>
		/// Fills the dictionary from key=value pairs separated by ';'; false when a pair has no '='.
		/// </summary>
		public static bool AttributesFromString(string attributes, IDictionary dictionary)
		{
			if (string.IsNullOrEmpty(attributes))
				return true;
			foreach (string pair in attributes.Split(';'))
			{
				int equals = pair.IndexOf('=');
				if (equals < 0)
					return false;
				dictionary[Uri.UnescapeDataString(pair.Substring(0, equals))] = Uri.UnescapeDataString(pair.Substring(equals + 1));
			}
			return true;
		}
		#endregion

		/// <summary>
		/// The text between the positions, each paragraph end written as the paragraph string of
		/// the plain text storage format.
		/// </summary>
		public string GetText(int fromPos, int toPos)
		{
			string paragraph = this.formatStringTable[TextStorageFormat];
			string text = this.GetRawText(fromPos, toPos);
			return paragraph == null ? text : text.Replace("\n", paragraph);
		}

		#region editor specific
		protected abstract int SelectionStart { get; set; }
		protected abstract int SelectionEnd { get; set; }
		protected abstract string GetRawText(int fromPos, int toPos);
		protected abstract IArea GetAreaAt(int pos, ref CursorPosition cursorPosition);

		public abstract TextSelection GetTextSelection(bool store);
		public abstract void Dispose();
		public abstract bool Initialize(object obj, object metaData);
		public abstract void SetParagraphFormatString(string paragraph);
		public abstract void StoreSelection();
		public abstract bool RestoreSelection();
		public abstract bool HasSelectionChanged();
		public abstract bool ClearSelection(Direction dir);
		public abstract bool IsSelection();
		public abstract bool FindText(string text, Direction direction);
		public abstract Factory GetFactory();
		public abstract string GetTextBetweenAreas(int fromId, int toId);
		public abstract CursorPosition GetRelativeCursorPos(int areaId);
		public abstract IArea GetCurrentArea(ref CursorPosition cursorPosition);
		public abstract void GetAreaSurroundings(int id, int maxWordsBefore, int maxWordsAfter, ref string text, ref int cursorPositionInText);
		public abstract void GetSurroundings(int leftPos, int rightPos, int maxWordsBefore, int maxWordsAfter, out SSurroundingData[] leftData, out SSurroundingData[] rightData);
		public abstract void GetCursorSurroundings(int maxWordsBefore, int maxWordsAfter, ref string text, ref int cursorPositionInText);
		public abstract void SaveToMemory(out byte[] documentData, out byte[] metaData);
		public abstract void RemoveAdditionalMetaData();
		public abstract void LoadFromMemory(ref byte[] documentData, ref byte[] metaData);
		public abstract void Save(string fileName, object metaData);
		public abstract ISplitInfo SplitArea(object pos, out IDeletionInfo deletionInfo);
		public abstract void AlignAreas(int cursorPosition, int textDelta, int selLength);
		public abstract IHybridArea InternalCreateAreaFromSelection(out ISplitInfo leftSplitInfo, out ISplitInfo rightSplitInfo);
		public abstract void SetActualCursorPosition(int startPos, int endPos);
		public abstract void GetActualCursorPosition(out int startPos, out int endPos);
		public abstract ISplitInfo SplitArea(int areaId, int pos, bool includeSplitPosition);
		#endregion
	}
}
