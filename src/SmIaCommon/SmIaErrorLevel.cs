namespace Zentevik.GALNENIA.SmIa.Common
{
	/// <summary>
	/// Severity of a trace line, from the most to the least severe.
	/// </summary>
	public enum SmIaErrorLevel
	{
		Fatal,
		Critical,
		Error,
		Warning,
		Debug1,
		FATAL = Fatal,
		WARNING = Warning
	}
}
