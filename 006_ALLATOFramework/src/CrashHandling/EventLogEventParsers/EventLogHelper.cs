/*
 * Turns Windows event log entries into crash records for one application. One type reads .NET
 * Runtime event 1026 by walking its message text line by line, and the other reads Application
 * Error event 1000 from its replacement strings. Each TryParse returns null when the source, event
 * id, application name or (for event 1000) version does not match, and also when any step throws,
 * so a caller can offer an entry to both and keep a non-null result. ToReport writes a type header
 * and then each field on its own line.
 */
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace ALLATO.Framework.CrashHandling.EventLogEventParsers
{
	#region .NET Application Error @ Event 1026

	public class ApplicationDotNetCrashEvent : EventLogEventBase
	{
		public readonly string mAppName;
		public readonly string mDescription;
		public readonly string mException;
		public readonly string mStack;

		private ApplicationDotNetCrashEvent(System.DateTime argEventTime, string argAppName,
		                                    string description
		                                  , string exception
		                                  , string stack)
			: base(argEventTime)
		{
			mAppName = argAppName;
			mDescription = description;
			mException = exception;
			mStack = stack;
		}

		/// <summary>
		/// The message is read as fixed lines in order: application, version, description,
		/// exception, a header, then stack lines. If a line is missing, ReadLine returns null, the
		/// next Split throws, and the catch turns that into null.
		/// </summary>
		public static ApplicationDotNetCrashEvent TryParse(EventLogEntry argE, string argAppName, string appVersion)
		{
			try
			{
				if (argE.Source != ".NET Runtime")
				{
					return null;
				}

				if (InstanceID2EventId(argE.InstanceId) != 1026L)
				{
					return null;
				}

				using (var message = new StringReader(argE.Message))
				{
					// Takes the text after the first colon, so "Application: MyApp.exe" yields
					// "MyApp.exe", which is compared with argAppName ignoring case. A line without
					// a colon throws on index 1 and ends in null.
					if (!message.ReadLine().Split(new[] { ':' }, System.StringSplitOptions.None)[1].Trim().Equals(argAppName, System.StringComparison.InvariantCultureIgnoreCase))
					{
						return null;
					}

					// Don't need version, we already found a Crash with the correct version
					message.ReadLine();

					string description = message.ReadLine().Split(new[] { ':' }, System.StringSplitOptions.None)[1].Trim();
					string exception = message.ReadLine().Split(new[] { ':' }, System.StringSplitOptions.None)[1].Trim();

					// Skip the stack header line
					message.ReadLine();

					var stack = new System.Text.StringBuilder();
					string line;
					// Each remaining line is trimmed and kept with a newline. If nothing follows
					// the header, the stack is an empty string.
					while ((line = message.ReadLine()) != null)
					{
						stack.AppendLine(line.Trim());
					}

					return new ApplicationDotNetCrashEvent(argE.TimeGenerated, argAppName, description, exception,
					                                       stack.ToString());
				}
			}
			catch
			{
				// Parse failed.
				return null;
			}
		}

		public override string ToReport()
		{
			return "DotNetCrashEvent: " + System.Environment.NewLine +
			       mAppName + System.Environment.NewLine +
			       mDescription + System.Environment.NewLine +
			       mException + System.Environment.NewLine +
			       mStack + System.Environment.NewLine;
		}
	}



	#endregion .NET Application Error @ Event 1026

	#region Application Error @ Event 1000

	public class ApplicationErrorEvent : EventLogEventBase
	{
		public readonly string m_appName;
		public readonly string Description;
		public readonly string ModuleName;
		public readonly string ModuleVersion;
		public readonly string ExceptionCode;

		private ApplicationErrorEvent(
			System.DateTime argEventTime,
			string argAppName,
			string description,
			string moduleName,
			string moduleVersion,
			string exceptionCode
		)
			: base(argEventTime)
		{
			m_appName = argAppName;
			Description = description;
			ModuleName = moduleName;
			ModuleVersion = moduleVersion;
			ExceptionCode = exceptionCode;
		}

		public static ApplicationErrorEvent TryParse(EventLogEntry argE, string argAppName, string argAppVersion)
		{
			try
			{
				if (argE.Source != "Application Error")
				{
					return null;
				}

				if (InstanceID2EventId(argE.InstanceId) != 1000L)
				{
					// It's not the event we're looking for
					return null;
				}

				// ReplacementStrings is an array of 9 strings consisting of: Application Name; Application Version; Application Timestamp; Module Name; Module Version; Module Timestamp; Exception Code; Exception Offset; and ID.

				string appName = argE.ReplacementStrings[0];
				// Indexing past the end of ReplacementStrings throws and is caught, so an entry
				// with fewer strings than expected is rejected.
				string appVersion = argE.ReplacementStrings[1];
				string moduleName = argE.ReplacementStrings[3];
				string moduleVersion = argE.ReplacementStrings[4];
				string exceptionCode = argE.ReplacementStrings[6];

				if (!appName.Equals(argAppName, System.StringComparison.InvariantCultureIgnoreCase))
				{
					// Not this app's crash
					return null;
				}

				// Unlike the name, the version must match exactly, including case. A null
				// argAppVersion throws here and also yields null.
				if (!argAppVersion.Equals(appVersion))
				{
					// Different version of the app
					return null;
				}

				// The full event message is stored as the description.
				return new ApplicationErrorEvent(argE.TimeGenerated, argAppName, argE.Message, moduleName, moduleVersion, exceptionCode);
			}
			catch
			{
				// Parse failed.
				return null;
			}
		}

		public override string ToReport()
		{
			return "ApplicationErrorEvent: " + System.Environment.NewLine +
			       m_appName + System.Environment.NewLine +
			       Description + System.Environment.NewLine +
			       ModuleName + System.Environment.NewLine +
			       ModuleVersion + System.Environment.NewLine +
			       ExceptionCode + System.Environment.NewLine;
		}
	}

	#endregion Application Error @ Event 1000
}
