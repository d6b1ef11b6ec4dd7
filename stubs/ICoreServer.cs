// Stand-in for the host server's core interface (ICoreServer), the server as the plug-in sees it.
using System.Data;
using Lanralin.Aix.DataProvider;

namespace Lanralin
{
	public interface ICoreServer
	{
		/// <summary>
		/// Runs a query on the day database; null and the error's text on failure.
		/// </summary>
		DataTable LanralinDayQuery(string query, out string err);
		/// <summary>
		/// The first cell of a query on the day database.
		/// </summary>
		object LanralinDayScalar(string query, out string err);
		/// <summary>
		/// The value of an item's field, or CoreResult.NotFound.
		/// </summary>
		object GetData(string userId, string symbol, string field, Context context);
		bool IsThubAllowPermission(int permission);
		/// <summary>
		/// The permission that the financial data needs.
		/// </summary>
		int AceFinPerm { get; }
	}
}
