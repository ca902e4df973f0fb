using System;
using Zentevik.GALNENIA.SmIa.Common;

namespace Zentevik.GALNENIA.SmIa.Editor.Tx
{
	/// <summary>
	/// Factory implementation for the text control type of the X-template.<BR>
	/// The methods in this class can be used to create text control specific
	/// implementations of the text interface object:<BR>
	/// objects which are used from outside this package (as parameter or return
	/// type) are declared in the package SmIaTextInterface as an interface, this
	/// class implements the interface and returns an object implementing the
	/// interface where the interface object is requested. Objects which are used
	/// only in this package are only declared here, there is no 'abstract base'
	/// interface class)
	/// </summary>
	[Serializable]
	public sealed class TxFactory : global::Zentevik.GALNENIA.SmIa.Editor.Base.Factory
	{
		#region public_methods

		/// <summary>
		/// Creates an area of the given type.<BR>
		/// The corresponding text area class object is instantiated
		/// and initialized and returned as a base class object.
		/// The object to return is determined by the
		/// given AreaType.
		/// <P>
		/// Listed are the area types and the returned object.
		/// <OL>
		///	<LI> Dictation                         TxDictationArea
		///	<LI> Autotext                          TxAutotextArea
		///	<LI> Jumppoint						   TxJumpPointArea
		///	<LI> Bitmap                            TxBitmapArea
		/// <LI> Hybrid                            TxHybridArea
		/// </OL>
		/// </P>
		/// <I>This overrides the method defined in the base class.</I>
		/// </summary>
		/// <param name="id">Identifier of the Area.</param>
		/// <param name="type">Type of the Area to create (determines the class to use).</param>
		/// <param name="doc">Document this Area belongs to.</param>
		/// <param name="info">Defaults from the serialized data.</param>
		public override Zentevik.GALNENIA.SmIa.Editor.Base.Area NewArea(int id, Zentevik.GALNENIA.SmIa.Editor.TextInterface.AreaType type, 
			Zentevik.GALNENIA.SmIa.Editor.Base.TextDocument doc, System.Object info)
		{
			// The log scope covers the whole method, so it is disposed on return and also when one
			// of the exceptions below is thrown.
			using(new TxDocumentLog("TxFactory", "NewArea", id, type, doc, info))
			{
				// A null document is rejected before any area is created, so no area object is
				// built for a missing document.
				if(doc == null)
				{
					TxDocumentLog.Trace("TxFactory", "NewArea", "TextDocument is null", SmIaErrorLevel.Error);
					throw new System.ArgumentNullException("TxFactory, NewArea: TextDocument is null");
				}

				// Stays null only on the default branch, which throws, so Initialize below always
				// gets an instance.
				Zentevik.GALNENIA.SmIa.Editor.Base.Area area = null;

				switch(type)
				{
					case Zentevik.GALNENIA.SmIa.Editor.TextInterface.AreaType.Dictation:
						area = new TxDictationArea();
						break;

					case Zentevik.GALNENIA.SmIa.Editor.TextInterface.AreaType.Autotext:
						area = new TxAutotextArea();
						break;

					case Zentevik.GALNENIA.SmIa.Editor.TextInterface.AreaType.Jumppoint :
						area = new TxJumpPointArea();
						break;

					case Zentevik.GALNENIA.SmIa.Editor.TextInterface.AreaType.Bitmap:
						area = new TxBitmapArea();
						break;

					case Zentevik.GALNENIA.SmIa.Editor.TextInterface.AreaType.Hybrid:
						area = new TxHybridArea();
						break;

					// Any AreaType value without a case here is traced as an error and rejected
					// with NotSupportedException.
					default:
						TxDocumentLog.Trace("TxFactory", "NewArea", "AreaType " + type + " not supported by " + this.GetType().ToString(), SmIaErrorLevel.Error);
						throw new System.NotSupportedException("AreaType " + type + " not supported by " + this.GetType().ToString());
				}

				// Areas are constructed empty and get their document, id and serialized defaults
				// only here, so callers always receive an initialized instance.
				area.Initialize(doc, id, info);
				return area;
			}
		}
		
		/// <summary>
		/// Returns a new instance of the text control AreaCollection.<BR>
		/// <I>This overrides the method defined in the base class.</I>
		/// </summary>
		/// <param name="doc">Document the AreaCollection belongs to.</param>
		/// <returns>New text control AreaCollection.</returns>
		public override global::Zentevik.GALNENIA.SmIa.Editor.Base.AreaCollection NewAreaCollection(global::Zentevik.GALNENIA.SmIa.Editor.Base.TextDocument  doc)
		{
			using(new TxDocumentLog("TxFactory", "NewAreaCollection", doc))
			{
				if(doc == null)
				{
					TxDocumentLog.Trace("TxFactory", "NewAreaCollection", "TextDocument is null", SmIaErrorLevel.Error);
					throw new System.ArgumentNullException("TxFactory, NewAreaCollection: TextDocument is null");
				}

				TxAreaCollection mgr = new TxAreaCollection();
				// Initialize takes a TxDocument, so doc must be one; any other TextDocument
				// subclass fails this cast with InvalidCastException.
				mgr.Initialize((TxDocument)doc);
				return mgr;
			}
		}
		
		/// <summary>
		/// Returns a new instance of an implementation of VisualisationGuard.<BR>
		/// <I>This overrides the method defined in the base class.</I>
		/// </summary>
		/// <param name="doc">Document the VisualisationGuard belongs to.</param>
		/// <returns>New VisualisationGuard.</returns>
		public override global::Zentevik.GALNENIA.SmIa.Editor.Base.VisualisationGuard NewVisualisationGuard(global::Zentevik.GALNENIA.SmIa.Editor.Base.TextDocument  doc)
		{
			using(new TxDocumentLog("TxFactory", "NewVisualisationGuard", doc))
			{
				if(doc == null)
				{
					TxDocumentLog.Trace("TxFactory", "NewVisualisationGuard", "TextDocument is null", SmIaErrorLevel.Error);
					throw new System.ArgumentNullException("TxFactory, NewVisualisationGuard: TextDocument is null");
				}

				TxVisualisationGuard guard = new TxVisualisationGuard();
				// Unlike the area collection, the guard takes the base TextDocument, so no cast is
				// needed here.
				guard.Initialize(doc);
				return guard;
			}
		}

		#endregion // public_methods

	} // class TxFactory
}
