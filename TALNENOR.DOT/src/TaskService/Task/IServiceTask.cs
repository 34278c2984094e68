/*
 * Contract for background tasks run bare, with a connection key, or with key and settings.
 */
using System.Threading.Tasks;

namespace TALNENOR.DOT.TaskService.Task
{
	public interface IServiceTask
	{
        void ExecuteTask();
        void ExecuteTask(string pDBConnectionKey);
		void ExecuteTask(string pDBConnectionKey, string pSettings);
	}
}
