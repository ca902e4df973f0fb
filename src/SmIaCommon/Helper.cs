using System;

namespace Zentevik.GALNENIA.SmIa.Common
{
	/// <summary>
	/// Small calculations shared by the SmIa packages.
	/// </summary>
	public static class Helper
	{
		/// <summary>
		/// Returns the length of the overlap of [s1, e1] and [s2, e2], negative when they don't meet.
		/// </summary>
		public static int Intersection(int s1, int e1, int s2, int e2)
		{
			int start = 0, end = 0;
			return Intersection(s1, e1, s2, e2, ref start, ref end);
		}

		/// <summary>
		/// Returns the length of the overlap of [s1, e1] and [s2, e2], negative when they don't meet,
		/// and gives the overlap's bounds in start and end.
		/// </summary>
		public static int Intersection(int s1, int e1, int s2, int e2, ref int start, ref int end)
		{
			start = Math.Max(s1, s2);
			end = Math.Min(e1, e2);
			return end - start;
		}
	}
}
