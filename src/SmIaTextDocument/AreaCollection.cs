using System.Collections;
using Zentevik.GALNENIA.SmIa.Editor.TextInterface;

namespace Zentevik.GALNENIA.SmIa.Editor.Base
{
	/// <summary>
	/// The areas of a document in text order and by id. Its enumerator gives the areas
	/// that its filter options let through.
	/// </summary>
	public abstract class AreaCollection : IAreaCollection
	{
		/// <summary>
		/// Which areas an enumeration gives.
		/// </summary>
		public struct AreaFilterOptions
		{
			public AreaType AreaTypes;
			public bool RestrictToSelection;
			public bool Sorted;
			public Direction ExpandDirection;
			public bool ExcludeEnclosingAreas;
			public object FurtherOptions;

			public AreaFilterOptions(AreaFilterOptions other)
			{
				this = other;
			}

			public AreaFilterOptions(AreaType areaTypes, bool restrictToSelection, bool sorted, Direction expandDirection, bool excludeEnclosingAreas, object furtherOptions)
			{
				this.AreaTypes = areaTypes;
				this.RestrictToSelection = restrictToSelection;
				this.Sorted = sorted;
				this.ExpandDirection = expandDirection;
				this.ExcludeEnclosingAreas = excludeEnclosingAreas;
				this.FurtherOptions = furtherOptions;
			}
		}

		protected ArrayList areaList = new ArrayList();
		protected Hashtable areaTable = new Hashtable();

		private AreaFilterOptions filterOptions;

		protected AreaCollection()
		{
			this.ResetFilterOptions();
		}

		public AreaFilterOptions FilterOptions
		{
			get { return this.filterOptions; }
			set { this.filterOptions = value; }
		}

		/// <summary>
		/// All areas in text order, whatever the filter.
		/// </summary>
		public ArrayList RawAreaArrayList
		{
			get { return this.areaList; }
		}

		/// <summary>
		/// Lets every area through: all types, not restricted to the selection, both directions.
		/// </summary>
		public void ResetFilterOptions()
		{
			this.filterOptions = new AreaFilterOptions(AreaType.All, false, false, Direction.Both, false, null);
		}

		/// <summary>
		/// Inserts the area at that index of the text order; a negative index adds it where its position puts it.
		/// </summary>
		public void Insert(int index, Area area)
		{
			if (index < 0)
			{
				this.Add(area);
				return;
			}
			this.areaTable.Add(area.Id, area);
			this.areaList.Insert(index, area);
		}

		internal Area GetArea(int id)
		{
			return (Area)this.areaTable[id];
		}

		internal void Remove(int id)
		{
			Area area = this.GetArea(id);
			this.areaTable.Remove(id);
			this.areaList.Remove(area);
		}

		public abstract AreaCollection GetSlave(AreaFilterOptions options);
		public abstract IEnumerator GetEnumerator();
		public abstract void Add(Area area, bool asParent);
		public abstract void Add(Area area);
	}
}
