// Stand-in for the host's core server: an ICoreServer on an in-memory SQLite day database built from a
// SQL script (such as stubs/day.sql). It grants no permission: the financial-data licence stays in force.
using System;
using System.Data;
using System.IO;
using Lanralin.Aix.DataProvider;
using Microsoft.Data.Sqlite;

namespace Lanralin
{
	public class SqliteCoreServer : ICoreServer
	{
		private SqliteConnection m_Connection;
		/// <summary>
		/// Queries come from timer threads at once; one connection serves them in turn.
		/// </summary>
		private object m_Lock = new object();

		public SqliteCoreServer(string scriptPath)
		{
			m_Connection = new SqliteConnection("Data Source=:memory:");
			m_Connection.Open();
			using (SqliteCommand cmd = m_Connection.CreateCommand())
			{
				cmd.CommandText = File.ReadAllText(scriptPath);
				cmd.ExecuteNonQuery();
			}
		}

		public DataTable LanralinDayQuery(string query, out string err)
		{
			return Run(query, cmd =>
			{
				using (SqliteDataReader reader = cmd.ExecuteReader())
				{
					DataTable dt = new DataTable();
					dt.Load(reader);
					return dt;
				}
			}, out err);
		}

		public object LanralinDayScalar(string query, out string err)
		{
			return Run(query, cmd => cmd.ExecuteScalar(), out err);
		}

		/// <summary>
		/// Runs a query in turn with the others: what read gives, or null and the error's text.
		/// </summary>
		private T Run<T>(string query, Func<SqliteCommand, T> read, out string err) where T : class
		{
			lock (m_Lock)
			{
				try
				{
					using (SqliteCommand cmd = m_Connection.CreateCommand())
					{
						cmd.CommandText = query;
						T result = read(cmd);
						err = "";
						return result;
					}
				}
				catch (Exception ex)
				{
					err = ex.Message;
					return null;
				}
			}
		}

		public object GetData(string userId, string symbol, string field, Context context)
		{
			lock (m_Lock)
			{
				using (SqliteCommand cmd = m_Connection.CreateCommand())
				{
					cmd.CommandText = "SELECT * FROM Items WHERE Symbol = $symbol";
					cmd.Parameters.AddWithValue("$symbol", symbol);
					using (SqliteDataReader reader = cmd.ExecuteReader())
					{
						if (!reader.Read())
							return CoreResult.NotFound;
						return reader[field];
					}
				}
			}
		}

		public bool IsThubAllowPermission(int permission)
		{
			return false;
		}

		public int AceFinPerm
		{
			get { return 41; }
		}
	}
}
