// Stand-in for the Windows service manager (System.ServiceProcess.ServiceController) and for IIS
// application pools over WMI (System.Management), which Mono lacks: its ServiceController.Status and
// System.Management throw NotImplementedException. The types carry the names the TaskService's
// ServiceCheckTask and AppPoolStatusTask use, in their namespace, so those files find them before
// their usings. They answer from this machine, whatever server is named: a service or a pool counts
// as running when a process of that name runs here.
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace TALNENOR.DOT.TaskService.Task
{
	public enum ServiceControllerStatus
	{
		Stopped = 1,
		Running = 4
	}

	/// <summary>
	/// A service of this machine, by the name of its process.
	/// </summary>
	public class ServiceController : IDisposable
	{
		private readonly string _name;

		public ServiceController(string name, string machineName)
		{
			_name = name;
		}

		public string ServiceName { get { return _name; } }

		public string DisplayName { get { return _name; } }

		public ServiceControllerStatus Status
		{
			get { return Process.GetProcessesByName(_name).Length > 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped; }
		}

		public void Dispose()
		{
		}
	}

	public enum ImpersonationLevel
	{
		Impersonate = 3
	}

	public enum AuthenticationLevel
	{
		PacketPrivacy = 6
	}

	public class ConnectionOptions
	{
		public string Username;
		public string Password;
		public ImpersonationLevel Impersonation;
		public AuthenticationLevel Authentication;
	}

	public class ManagementScope
	{
		public readonly string Path;
		public readonly ConnectionOptions Options;

		public ManagementScope(string path, ConnectionOptions options)
		{
			Path = path;
			Options = options;
		}
	}

	/// <summary>
	/// An application pool by its WMI path, "ApplicationPool.Name='pool'".
	/// </summary>
	public class ManagementObject : IDisposable
	{
		private readonly string _path;

		public ManagementObject(string path)
		{
			_path = path;
		}

		public ManagementScope Scope { get; set; }

		/// <summary>
		/// GetState: 1 (Started) when a process of the pool's name runs here, else 3 (Stopped).
		/// </summary>
		public object InvokeMethod(string methodName, object[] args)
		{
			Match pool = Regex.Match(_path, @"^ApplicationPool\.Name='(.*)'$");
			if (methodName != "GetState" || !pool.Success)
				throw new NotSupportedException(methodName + " on " + _path);
			return Process.GetProcessesByName(pool.Groups[1].Value).Length > 0 ? 1u : 3u;
		}

		public void Dispose()
		{
		}
	}
}
