using System;
using Zentevik.GALNENIA.SmIa.Common;

namespace Zentevik.GALNENIA.SmIa.Editor.Base
{
	/// <summary>
	/// Traces the entry and the exit of a method through SmIaTrace: create it with
	/// <c>using</c> at the start of the method.
	/// </summary>
	public abstract class TextDocumentLog : IDisposable
	{
		private const string Tag = "SmIaTextDocument";
		private readonly string classMethod;

		/// <summary>
		/// Writes the entry of className::method with its parameters.
		/// </summary>
		protected TextDocumentLog(string className, string method, params object[] paramList)
		{
			this.classMethod = className + "::" + method;
			SmIaTrace.Write(Tag, this.classMethod, "enter " + Join(paramList), SmIaErrorLevel.Debug1);
		}

		/// <summary>
		/// Writes the exit of the method.
		/// </summary>
		public void Dispose()
		{
			SmIaTrace.Write(Tag, this.classMethod, "exit", SmIaErrorLevel.Debug1);
		}

		/// <summary>
		/// Writes one line for className::method.
		/// </summary>
		public static void MethodTrace(string className, string method, params object[] text)
		{
			SmIaTrace.Write(Tag, className + "::" + method, Join(text), SmIaErrorLevel.Debug1);
		}

		private static string Join(object[] values)
		{
			if (values == null)
				return "";
			return string.Join(", ", Array.ConvertAll(values, v => v == null ? "null" : v.ToString()));
		}
	}
}
