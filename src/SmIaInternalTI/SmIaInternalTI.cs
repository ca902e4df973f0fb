using Zentevik.GALNENIA.SmIa.Editor.TextInterface;

namespace Zentevik.GALNENIA.SmIaInternalTI
{
	/// <summary>
	/// An area made from a selection, which may span other areas.
	/// </summary>
	public interface IHybridArea : IArea
	{
	}

	/// <summary>
	/// What a split of an area did: the split area, the areas it became and the split positions.
	/// </summary>
	public class SmIaSplitInfo : ISplitInfo
	{
		private readonly int areaId;
		private readonly int[] areaIds;
		private readonly int[] positions;

		public SmIaSplitInfo(int areaId, int[] areaIds, int[] positions)
		{
			this.areaId = areaId;
			this.areaIds = areaIds;
			this.positions = positions;
		}

		/// <summary>Id of the area that was split.</summary>
		public int AreaId
		{
			get { return this.areaId; }
		}

		/// <summary>Ids of the areas it became, in text order.</summary>
		public int[] AreaIds
		{
			get { return this.areaIds; }
		}

		/// <summary>The split positions, relative to the start of the split area.</summary>
		public int[] Positions
		{
			get { return this.positions; }
		}
	}

	/// <summary>
	/// What a deletion of text did: one entry per area it touched.
	/// </summary>
	public class SmIaDeletionInfo : IDeletionInfo
	{
		private readonly SmIaAreaDeletionInfo[] areaDeletionInfos;

		public SmIaDeletionInfo(SmIaAreaDeletionInfo[] areaDeletionInfos)
		{
			this.areaDeletionInfos = areaDeletionInfos;
		}

		public SmIaAreaDeletionInfo[] AreaDeletionInfos
		{
			get { return this.areaDeletionInfos; }
		}
	}

	/// <summary>
	/// The text deleted from one area, positions relative to its start.
	/// </summary>
	public class SmIaAreaDeletionInfo
	{
		public int AreaId;
		public int DeletedFrom;
		public int DeletedTo;
		public string RawText;
	}
}
