using System.Data;
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Data;
using TALNENOR.DOT.Common;

namespace TALNENOR.DOT.Model
{
	/// <summary>
	/// Interface of the handling of Server.
	/// </summary>
	public interface IServer
	{
		/// <summary>
		/// Gets all servers.
		/// </summary>
		DataSet GetAllServers();
		/// <summary>
		/// Gets all servers by type.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <param name="filter">The filter.</param>
		/// <param name="showAll">if set to <c>true</c> [show all].</param>
		DataSet GetAllServers(string type, string filter, bool showAll);
		/// <summary>
		/// Gets the Server by ID.
		/// </summary>
		/// <param name="serverid">The serverid.</param>
		ServerData GetServerByID(int serverid);
		/// <summary>
		/// Adds the new Server.
		/// </summary>
		/// <param name="pServerData">The server.</param>
		void AddNewServer(ServerData pServerData);
		/// <summary>
		/// Updates the Server.
		/// </summary>
		/// <param name="pServerData">The server.</param>
		void UpdateServer(ServerData pServerData);
		/// <summary>
		/// Deletes the Server.
		/// </summary>
		/// <param name="serverid">The server ID.</param>
		void DeleteServer(int serverid);
	}
}
