using System;
using System.Collections;
using System.Windows.Forms;
using System.Diagnostics;
using Zentevik.GALNENIA.SmIa.Editor.TextInterface;
using Zentevik.GALNENIA.SmIa.Editor.Base;
using Zentevik.GALNENIA.SmIa.Common;

namespace Zentevik.GALNENIA.SmIa.Editor.Tx
{
	// overwrite IEnumerator properties/ methods as area collection is special
	/// <summary>
	/// Be sure to Dispose this IEnumerator when you are done with it!
	/// </summary>
	internal sealed class TxAreaEnumerator : IEnumerator
	{
		/// <summary>
		/// This enumerates the shared area list in list order. Add keeps that list sorted by start
		/// position.
		/// </summary>
		public TxAreaEnumerator(TxDocument doc, ArrayList areas, AreaCollection.AreaFilterOptions options)
		{
			using ( new TxDocumentLog("TxAreaEnumerator", "TxAreaEnumerator") )
			{
				if ( doc == null )
				{
					TxDocumentLog.Trace("TxAreaEnumerator", "TxAreaEnumerator", "TxDocument is null", SmIaErrorLevel.Warning);
					throw new System.ArgumentNullException("TxAreaEnumerator: TxDocument is null");
				}

				if ( areas == null )
				{
					TxDocumentLog.Trace("TxAreaEnumerator", "TxAreaEnumerator", "areas array is null", SmIaErrorLevel.Warning);
					throw new System.ArgumentNullException("TxAreaEnumerator: areas array is null");
				}

				// ExcludeEnclosingAreas is rejected only together with RestrictToSelection.
				// Without it, the option is accepted and never read.
				if ( options.ExcludeEnclosingAreas && options.RestrictToSelection )
				{
					TxDocumentLog.Trace("TxAreaEnumerator", "TxAreaEnumerator", "filterOptions.ExcludeEnclosingAreas not implemented", SmIaErrorLevel.Warning);
					throw new System.NotImplementedException("ExcludeEnclosingAreas not implemented");
				}

				if ( options.FurtherOptions != null )
				{
					TxDocumentLog.Trace("TxAreaEnumerator", "TxAreaEnumerator", "filterOptions.FurtherOptions not implemented", SmIaErrorLevel.Warning);
					throw new System.NotImplementedException("filterOptions.FurtherOptions not implemented");
				}

				// store the values for later use
				this.areaList = areas;
				this.filterOptions = options;
				this.txDocument = doc;
			}
		}

		#region Private
		private TxArea GetFirst()
		{
			this.currentIndex = -1;

			if ( this.areaList.Count == 0 ) return null;

			// go through all the areas 
			if ( !this.filterOptions.RestrictToSelection )
			{
				for (int i=0 ; i < this.areaList.Count ; i++)
				{
					TxArea area = (TxArea) this.areaList[i];
		
					// check type
					if ( (area.Type & this.filterOptions.AreaTypes) == area.Type )
					{
						this.currentIndex = i;
						this.currentArea = area;					

						return this.currentArea;
					}
				}

				return null;
			}
			else if ( this.filterOptions.RestrictToSelection )
			{
				bool found = false;
				for (int i=0; i < this.areaList.Count; i++)
				{
					TxArea area = (TxArea) this.areaList[i];

					// check type
					if ( (area.Type & this.filterOptions.AreaTypes) == area.Type )
					{
						found = false;

						bool isEmpty = ( area.StartPosition == area.EndPosition );

						// -- expand to the Left
						if ( this.filterOptions.ExpandDirection == Direction.Left )
						{
							if ( isEmpty )
								found = (area.EndPosition >= this.txDocument.TX.SelStart);
							else
								found = (area.EndPosition > this.txDocument.TX.SelStart);
						}
						// -- expand to the Right
						else if ( this.filterOptions.ExpandDirection == Direction.Right )
						{
							if ( isEmpty )
								found = (area.StartPosition <= this.txDocument.TX.SelStart);
							else
								found = (area.StartPosition < this.txDocument.TX.SelStart);
						}
						// -- get the areas that overlap the selection
						else
						{
							if ( this.txDocument.IsSelection() && !isEmpty )
							{
								found = (Helper.Intersection(area.StartPosition, area.EndPosition, this.txDocument.TX.SelStart, this.txDocument.TX.SelStart + this.txDocument.TX.SelLength) > 0);
							}
							else if ( isEmpty  )
							{
								found = (this.txDocument.TX.SelStart >= area.StartPosition && this.txDocument.TX.SelStart <= area.EndPosition);
							}
							else
							{
								// A non-empty area with no selection matches only if the caret is
								// strictly inside it. For example, an area from 10 to 20 matches
								// caret 15 but not caret 10 or caret 20.
								found = (this.txDocument.TX.SelStart > area.StartPosition && this.txDocument.TX.SelStart < area.EndPosition);
							}
						}

						if (found)
						{
							this.currentIndex = i;
							this.currentArea = area;					

							return this.currentArea;
						}
					}
				}
			}

			return null;
		}

		private TxArea GetNext()
		{
			// check if we actually are at the last area before doing anything
			if (this.currentIndex == this.areaList.Count - 1)
			{
				this.Reset();
				return null;
			}

			TxArea area = null;

			// The selection is read on every call, so changing it during enumeration changes which
			// areas match.
			int start = this.txDocument.TX.SelStart;
			int end = start + this.txDocument.TX.SelLength;

			this.currentArea = null;
				
			// we need to find another one further in the list
			while ( this.currentArea == null )
			{
				this.currentIndex++;

				// error check
				if (this.currentIndex >= this.areaList.Count)
				{
					this.Reset();
					return null;
				}

				// maybe the next one is the right one
				TxArea temp = (TxArea) this.areaList[this.currentIndex];

				// check type
				if ( (temp.Type & this.filterOptions.AreaTypes) == temp.Type )
				{
					bool isEmpty = ( temp.StartPosition == temp.EndPosition );

					if ( this.filterOptions.RestrictToSelection && this.filterOptions.ExpandDirection == Direction.Left )
					{
						area = (isEmpty ? temp.EndPosition >= start : temp.EndPosition > start) ? temp : null;

						if ( area != null )
							this.currentArea = area;
					}
					else if ( this.filterOptions.RestrictToSelection && this.filterOptions.ExpandDirection == Direction.Right )
					{
						area = (isEmpty ? temp.StartPosition <= start : temp.StartPosition < start) ? temp : null;

						if ( area != null )
							this.currentArea = area;
					}
					else if ( this.filterOptions.RestrictToSelection )
					{
						// The list is sorted by start, so no later area can overlap once one
						// starts past the selection end. Breaking leaves currentArea null, which
						// resets the enumerator below.
						if ( temp.StartPosition > end )
						{
							break;
						}

						if ( ( this.txDocument.IsSelection() && !isEmpty ) ? Helper.Intersection(temp.StartPosition, temp.EndPosition, start, end) > 0
							: isEmpty ? ( start >= temp.StartPosition && start <= temp.EndPosition ) : ( start > temp.StartPosition && start < temp.EndPosition ) )
						{
							this.currentArea = temp;
						}
					}
					else
					{
						this.currentArea = temp;
					}
				}
			}

			// ERROR CHECK
			// finished all areas without finding what we want. now continue from the beginning.
			if (this.currentArea == null)
				this.Reset();
				
			return this.currentArea;
		}

		// called to reset the enumerator.
		public void Reset ()
		{
			this.currentIndex = -1;
			this.currentArea = null;
		}

		public object Current 
		{
			get 
			{
				return currentArea;
			}
		}

		/// <summary>
		/// A null currentArea means the enumeration has not started or has run out. Either way, the
		/// next call begins with GetFirst.
		/// </summary>
		public bool MoveNext()
		{
			if (this.currentArea == null)
			{
				// this is the first one
				GetFirst();
			}
			else
			{
				GetNext();
			}

			return ( this.currentArea != null );
		}
		#endregion

		// local variables
		private ArrayList areaList;
		private AreaCollection.AreaFilterOptions filterOptions;

		private TxArea currentArea = null;
		private TxDocument txDocument = null;
		private int currentIndex = -1;
	}


	/// <summary>
	/// This collection keeps areas in a hashtable keyed by id and in a list ordered by position.
	/// </summary>
	public sealed class TxAreaCollection : AreaCollection
	{
		private TxDocument txDocument;

		public TxAreaCollection() : base()
		{
			TextDocumentLog.MethodTrace("TxAreaCollection", "TxAreaCollection");
		}

		#region Area Collection Interface

		public void Initialize(TxDocument doc)
		{
			using ( new TxDocumentLog("TxAreaCollection", "Initialize") )
			{
				if ( doc == null )
				{
					TxDocumentLog.Trace("TxAreaCollection", "Initialize", "TxDocument is null", SmIaErrorLevel.Warning);
					throw new System.ArgumentNullException("TxAreaCollection, Initialize: TxDocument is null");
				}

				// just store the textdocument
				this.txDocument = doc;
			}
		}

		/// <summary>
		/// returns a subset of the areas of the collection. 
		/// However, there is no reference to the original collection stored in the slave. The newly
		/// created slave is a completly new object that stores the areas selected.
		/// </summary>
		/// <param name="options">Specify the options for the subset in this object.</param>
		/// <returns>Be sure to Dispose this AreaCollection when you are done with it!</returns>
		public override AreaCollection GetSlave(AreaFilterOptions options)
		{
			using ( new TxDocumentLog("TxAreaCollection", "GetSlave", "types:", options.AreaTypes, "selection:", options.RestrictToSelection, "sorted:", options.Sorted, "expand:", options.ExpandDirection, "exclEnclosing:", options.ExcludeEnclosingAreas) )
			{
				// create the slave
				TxAreaCollection slave = new TxAreaCollection();
				slave.Initialize(this.txDocument);
				// The slave shares the same list and table instances, so an Add on either
				// collection is seen by both. Only the filter options differ.
				slave.areaList = this.areaList;
				slave.areaTable = this.areaTable;
				slave.FilterOptions = options;

				return slave;
			}
		}

		/// <summary>
		/// Returns an IEnumerator for the AreaCollection
		/// </summary>
		public override IEnumerator GetEnumerator()
		{
			TextDocumentLog.MethodTrace("TxAreaCollection", "GetEnumerator");

			return new TxAreaEnumerator(this.txDocument, this.areaList, this.FilterOptions);
		}

		#endregion


		#region Additional methods for TxAreaCollection
		/// <summary>
		/// Adds a new area to the collection.
		/// </summary>
		/// <param name="area">Area object to add to the collection.</param>
		/// <param name="asParent">Insert before all areas with same start?</param>
		public override void Add(Area area, bool asParent)
		{
			using ( new TxDocumentLog("TxAreaCollection", "Add", area == null ? -1 : area.Id) ) 
			{
				if ( area == null )
				{
					TxDocumentLog.Trace("TxAreaCollection", "Add", "Area is null", SmIaErrorLevel.Warning);
					throw new System.ArgumentNullException("TxAreaCollection, Add: Area is null");
				}

				// always adding to hashtable
				this.areaTable.Add(area.Id, area);

				int AddStart = area.StartPosition;
				int AddEnd = area.EndPosition;
				// we need to insert it at the proper position
				for (int i = 0; i < this.areaList.Count; i++)
				{
					TxArea TestArea = (TxArea)this.areaList[i];
					// do we have a candidate?
					if (TestArea.StartPosition == AddStart)
					{
						// is our new area smaller than our candidate?
						// or is it the same, but the new area is the parent?
						if ( (TestArea.EndPosition > AddEnd)  ||
							 (asParent && (TestArea.EndPosition == AddEnd)) )
						{
							this.areaList.Insert(i, area);
							return;
						}
					}
					// are we in between some areas?
					if (TestArea.StartPosition > AddStart)
					{
						this.areaList.Insert(i, area);
						return;
					}
				}
		
				// if we reach this point, we need to add the area at the end
				this.areaList.Add(area);
			}
		}

		/// <summary>
		/// Adds a new area to the collection.
		/// </summary>
		/// <param name="area">Area object to add to the collection.</param>
		public override void Add(Area area)
		{
			// By default, a new area goes after existing areas with the same extent.
			this.Add(area, false);
		}


		#endregion Additional Methods
	}
}
