using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.Threading;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using TALNENOR.DOT.TaskService.Task;


namespace TALNENOR.DOT.TaskService
{
	/// <summary>
	/// The TaskService: every TaskInterval seconds it runs the tasks listed in the config section
	/// TALNENOR/Tasks, on its DBConnectionKey database.
	/// </summary>
	public class BackgroundTaskService : ServiceBase
	{
		#region Declarations
		private Timer _Timer;
		private readonly object _Running = new object();
		#endregion
		#region Constructors
		public BackgroundTaskService() : base("TALNENOR.DOT.TaskService", "1.0")
		{
			ServiceName = ClassName;
		}

		public static void Main()
		{
			System.ServiceProcess.ServiceBase.Run(new BackgroundTaskService());
		}
		#endregion
		#region Service Methods
		protected override void OnStart(string[] args)
		{
			int Interval = 60;
			if (ConfigurationManager.AppSettings["TaskInterval"] != null) Interval = Convert.ToInt32(ConfigurationManager.AppSettings["TaskInterval"]);
			Debug.WriteLineIf(TheSwitch.TraceInfo, "Task server " + TaskServerID + " runs its tasks every " + Interval + " s", "BackgroundTaskService:OnStart()");
			_Timer = new Timer(Tick, null, Interval * 1000, Interval * 1000);
		}

		protected override void OnStop()
		{
			Debug.WriteLineIf(TheSwitch.TraceInfo, "Stopping", "BackgroundTaskService:OnStop()");
			_Timer.Dispose();
		}

		private void Tick(object state)
		{
			// A tick that comes while the last one still runs is skipped.
			if (!Monitor.TryEnter(_Running)) return;
			try
			{
				RunTasks((NameValueCollection)ConfigurationManager.GetSection("TALNENOR/Tasks"));
			}
			finally
			{
				Monitor.Exit(_Running);
			}
		}

		/// <summary>
		/// Runs each listed task once, in order. The key is the task's code (MAIL, PURG, SQL, ...),
		/// optionally followed by '.' and a name so that one code can be listed twice; the value is
		/// the task's settings. A task's failure is logged and the next task still runs.
		/// </summary>
		public void RunTasks(NameValueCollection pTasks)
		{
			if (pTasks == null) return;
			foreach (string key in pTasks.AllKeys)
			{
				try
				{
					Debug.WriteLineIf(TheSwitch.TraceVerbose, "Running " + key, "BackgroundTaskService:RunTasks()");
					IServiceTask task = (IServiceTask)Activator.CreateInstance(Type.GetType("TALNENOR.DOT.TaskService.Task." + key.Split('.')[0] + "Task", true));
					task.ExecuteTask(DBConnectionKey, pTasks[key]);
				}
				catch (Exception ex)
				{
					Debug.WriteLineIf(TheSwitch.TraceError, "Task " + key + " failed: " + ex.Message, "BackgroundTaskService:RunTasks()");
					Logger.Write("Task " + key + " failed on task server " + TaskServerID + Environment.NewLine + "Error was:" + Environment.NewLine + ex.ToString(), "BackgroundTask", 1, 1, TraceEventType.Error, "Background Task Error");
				}
			}
		}
		#endregion
	}
}
