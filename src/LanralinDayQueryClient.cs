using System.Linq;
using System.Data;
using System.Threading;

namespace Lanralin.Core
{
	/// <summary>
	/// Runs one day query against an ICoreServer either on a background thread through Execute or
	/// synchronously through the static helpers.
	/// </summary>
	public class LanralinDayQueryClient
	{
		private ICoreServer m_Serv;
		private ILanralinDayQueryClient m_Client;
		private LanralinDayQueryInfoResponse m_QueryInfo;
		private LanralinDayResponse m_Response;

		public LanralinDayQueryClient(ICoreServer serv, string query, ILanralinDayQueryClient client)
		{
			m_Serv = serv;
			this.Query = query;
			m_Client = client;
			// Error holds this placeholder until a query has run, so a non-null Error also means
			// no result is available yet.
			this.Error = "not ready";
		}

		public string Query
		{
			get; private set;
		}
		public DataTable DataTable
		{
			get; private set;
		}
		/// <summary>
		/// If the query was expecting a response, this property is set to the error description if an error was returned from the server.
		/// </summary>
		public string Error
		{
			get; private set;
		}

		public void Execute()
		{
			// Returns at once; the thread sets DataTable and Error when it finishes and then hands
			// them to the client's DataReceived.
			Thread t = new Thread(ExecuteQuery);
			t.Name = "LanralinDayQueryClient";
			t.Start();
		}

		private void ExecuteQuery()
		{
			string err;
			DataTable dt = m_Serv.LanralinDayQuery(Query, out err);
			// A non-empty error string wins over any table returned with it, and DataTable is
			// cleared.
			if (!string.IsNullOrEmpty(err))
			{
				Error = err;
				DataTable = null;
			}
			else
			{
				Error = null;
				DataTable = dt;
			}
			if (m_Client != null)
				m_Client.DataReceived(DataTable, Error);
		}


		public static DataTable ExecuteQuery(ICoreServer serv, string query, out string err)
		{
			// No client is passed because the query runs on the calling thread and the result is
			// read right after.
			LanralinDayQueryClient client = new LanralinDayQueryClient(serv, query, null);
			client.ExecuteQuery();
			err = client.Error;
			return client.DataTable;
		}
		public static object ExecuteScalar(ICoreServer serv, string query, out string err)
		{
			return serv.LanralinDayScalar(query, out err);
		}
	}
}
