namespace Gradient.TEO.Utilities.Common
{
	/// <summary>
	/// extension methods for strings
	/// </summary>
	public static class StringExtensions
	{
		/// <summary>
		/// Tells whether the string is null or empty
		/// </summary>
		public static bool IsNullOrEmpty(this string value)
		{
			return string.IsNullOrEmpty(value);
		}

		/// <summary>
		/// Formats the string with the given arguments, as string.Format does
		/// </summary>
		public static string FormatWith(this string format, params object[] args)
		{
			return string.Format(format, args);
		}
	}
}
