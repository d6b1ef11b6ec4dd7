/*
 * Runs SQL through LanralinDayQueryClient against a SqliteCoreServer built from the day fixture.
 * The test class is the client itself: Execute delivers its result on another thread through
 * DataReceived, which stores the table and error and sets an event the test waits on. The static
 * helpers return their results on the calling thread instead.
 */
using System.Data;
using System.Threading;
using Lanralin;
using Lanralin.Core;
using Xunit;

namespace Lanralin.Core.Tests
{
	public class QueryClientTests : ILanralinDayQueryClient
	{
		private SqliteCoreServer m_Server = new SqliteCoreServer(DayFixture.DaySql);
		/// <summary>
		/// Set by DataReceived, so a test must reset it before starting another Execute.
		/// </summary>
		private ManualResetEventSlim m_Received = new ManualResetEventSlim();
		private DataTable m_Table;
		private string m_Error;

		void ILanralinDayQueryClient.DataReceived(DataTable dt, string err)
		{
			m_Table = dt;
			m_Error = err;
			m_Received.Set();
		}

		[Fact]
		public void ExecuteHandsTheResultToItsClient()
		{
			new LanralinDayQueryClient(m_Server, "SELECT Name FROM Client_Acompany ORDER BY ID", this).Execute();
			Assert.True(m_Received.Wait(10000));
			Assert.Null(m_Error);
			Assert.Equal("Delta Tech", m_Table.Rows[0]["Name"]);

			// Without this reset the next Wait would return at once with the previous result still
			// stored.
			m_Received.Reset();
			new LanralinDayQueryClient(m_Server, "SELECT Name FROM NoSuchTable", this).Execute();
			Assert.True(m_Received.Wait(10000));
			// A failing query hands back a null table and puts the database message, naming the
			// table, in the error.
			Assert.Null(m_Table);
			Assert.Contains("NoSuchTable", m_Error);
		}

		[Fact]
		public void StaticQueriesRunOnTheCallingThread()
		{
			string err;
			Assert.Equal(5, LanralinDayQueryClient.ExecuteQuery(m_Server, "SELECT * FROM Items", out err).Rows.Count);
			Assert.Null(err);
			Assert.Null(LanralinDayQueryClient.ExecuteQuery(m_Server, "SELECT * FROM NoSuchTable", out err));
			Assert.Contains("NoSuchTable", err);
			// The count comes back as a long, so the expected value must be 4L.
			Assert.Equal(4L, LanralinDayQueryClient.ExecuteScalar(m_Server, "SELECT COUNT(*) FROM Client_Acompany", out err));
		}
	}
}
