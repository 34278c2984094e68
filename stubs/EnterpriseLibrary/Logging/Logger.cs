// Stand-in for Enterprise Library's Logging block: each entry is one line to
// System.Diagnostics.Trace, so the listeners in the application's config receive it.
using System;
using System.Diagnostics;
using System.Globalization;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
	public static class Logger
	{
		public static void Write(object message, string category)
		{
			Write(message, category, -1, 0, TraceEventType.Information, string.Empty);
		}

		public static void Write(object message, string category, int priority, int eventId, TraceEventType severity)
		{
			Write(message, category, priority, eventId, severity, string.Empty);
		}

		public static void Write(object message, string category, int priority, int eventId, TraceEventType severity, string title)
		{
			Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss} {1} [{2}] {3}: {4}",
				DateTime.Now, severity, category, title, message));
		}
	}
}
