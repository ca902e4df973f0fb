namespace Zentevik.GALNENIA.SmIa.Common
{
	/// <summary>
	/// Writes the SmIa log through System.Diagnostics.Trace, so that the program's
	/// configuration file chooses where the log goes.
	/// </summary>
	public static class SmIaTrace
	{
		/// <summary>
		/// Writes one line with the level, the tag, the method and the text.
		/// </summary>
		public static void Write(string tag, string method, string text, SmIaErrorLevel level)
		{
			System.Diagnostics.Trace.WriteLine(string.Format("{0} [{1}] {2}: {3}", level, tag, method, text));
		}
	}
}
