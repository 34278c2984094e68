// Stand-in for Enterprise Library's Exception Handling block: logs the exception and returns the
// configured policy's advice.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Text;
using System.Xml;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Microsoft.Practices.EnterpriseLibrary.ExceptionHandling
{
	public static class ExceptionPolicy
	{
		/// <summary>
		/// Writes the exception to the log and returns true when the caller should rethrow: the
		/// postHandlingAction of the policy's entry for the nearest exception type (None gives
		/// false, NotifyRethrow and ThrowNewException true). A policy or type that is not
		/// configured gives true.
		/// </summary>
		public static bool HandleException(Exception exceptionToHandle, string policyName)
		{
			if (exceptionToHandle == null)
				throw new ArgumentNullException("exceptionToHandle");

			StringBuilder message = new StringBuilder(exceptionToHandle.ToString());
			foreach (DictionaryEntry entry in exceptionToHandle.Data)
				message.AppendLine().Append(entry.Key).Append(" = ").Append(entry.Value);
			Logger.Write(message.ToString(), "Exceptions", 0, 100, TraceEventType.Error, policyName);

			ExceptionHandlingSettings settings = ConfigurationManager.GetSection(ExceptionHandlingSettings.SectionName) as ExceptionHandlingSettings;
			Dictionary<Type, string> actions;
			if (settings == null || policyName == null || !settings.Policies.TryGetValue(policyName, out actions))
				return true;
			for (Type type = exceptionToHandle.GetType(); type != null; type = type.BaseType)
			{
				string action;
				if (actions.TryGetValue(type, out action))
					return !string.Equals(action, "None", StringComparison.OrdinalIgnoreCase);
			}
			return true;
		}
	}

	/// <summary>
	/// Reads the exceptionHandling section:
	/// exceptionPolicies/add[@name]/exceptionTypes/add[@type, @postHandlingAction].
	/// </summary>
	public class ExceptionHandlingSettings : IConfigurationSectionHandler
	{
		public const string SectionName = "exceptionHandling";

		public readonly Dictionary<string, Dictionary<Type, string>> Policies = new Dictionary<string, Dictionary<Type, string>>();

		public object Create(object parent, object configContext, XmlNode section)
		{
			ExceptionHandlingSettings settings = new ExceptionHandlingSettings();
			foreach (XmlElement policy in section.SelectNodes("exceptionPolicies/add"))
			{
				Dictionary<Type, string> actions = new Dictionary<Type, string>();
				foreach (XmlElement exceptionType in policy.SelectNodes("exceptionTypes/add"))
				{
					Type type = Type.GetType(exceptionType.GetAttribute("type"), true);
					actions[type] = exceptionType.GetAttribute("postHandlingAction");
				}
				settings.Policies[policy.GetAttribute("name")] = actions;
			}
			return settings;
		}
	}
}
