using System;

using Zentevik.GALNENIA.SmIaInternalTI;
using Zentevik.GALNENIA.SmIa.Editor.Base;
using Zentevik.GALNENIA.SmIa.Common;

namespace Zentevik.GALNENIA.SmIa.Editor.Tx
{
	/// <summary>
	/// Implements the TextInterface IHybridArea for the Tx x-template solution.<BR>
	/// </summary>
	public class TxHybridArea : TxArea, IHybridArea
	{
		/// <summary>
		/// <I>This overrides the method defined in the base class.</I>
		/// </summary>
		public override global::Zentevik.GALNENIA.SmIa.Editor.TextInterface.AreaType Type
		{
			// Always Hybrid, matching the AreaType.Hybrid case in TxFactory.NewArea that creates
			// this class.
			get {return global::Zentevik.GALNENIA.SmIa.Editor.TextInterface.AreaType.Hybrid;}
		}
	}
}
