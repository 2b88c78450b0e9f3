using System;
using System.Diagnostics;

namespace Gradient.TEO.Offline.TestPlayer.Core
{
	/// <summary>
	/// manager of the offline test player's packages
	/// </summary>
	public static class QuizOfflinePackageManager
	{
		/// <summary>
		/// event source of the entries written to the Application event log
		/// </summary>
		public const string EventLogSource = "OfflineTestPlayer";

		/// <summary>
		/// Writes the message to the Application event log; a failure to write is swallowed
		/// </summary>
		/// <param name="type">type of the entry</param>
		/// <param name="message">message of the entry</param>
		public static void WriteToEventLog(EventLogEntryType type, string message)
		{
			try
			{
				EventLog.WriteEntry(EventLogSource, message, type);
			}
			catch (Exception)
			{

			}
		}
	}
}
