using System;

namespace Zentevik.GALNENIA.SmIa.Common
{
	/// <summary>
	/// Base exception of the SmIa packages, with an optional error number.
	/// </summary>
	public class IaException : Exception
	{
		private readonly int number;

		public IaException()
		{}

		public IaException(int i)
		{
			this.number = i;
		}

		public IaException(string s)
			: base(s)
		{}

		public IaException(int i, string s)
			: base(s)
		{
			this.number = i;
		}

		/// <summary>
		/// The error number given to the constructor, 0 when none was.
		/// </summary>
		public int Number
		{
			get { return this.number; }
		}
	}
}
