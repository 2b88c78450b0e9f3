using System;
using System.Text;

using Gradient.TEO.Utilities.Common;

namespace Gradient.TEO.Utilities
{
	/// <summary>
	/// common helper methods
	/// </summary>
	public static class Utility
	{
		/// <summary>
		/// Returns the type and message of the exception and of each inner one
		/// </summary>
		/// <param name="ex">exception to describe</param>
		/// <param name="includeStackTrace">whether to add the stack traces</param>
		public static string GetFullExceptionDetails(Exception ex, bool includeStackTrace)
		{
			var result = new StringBuilder();
			for (var current = ex; current != null; current = current.InnerException)
			{
				result.AppendLine("{0}: {1}".FormatWith(current.GetType().FullName, current.Message));
				if (includeStackTrace && current.StackTrace != null)
					result.AppendLine(current.StackTrace);
			}
			return result.ToString();
		}
	}
}
