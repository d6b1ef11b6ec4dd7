/*
 * Callback contract through which a listener receives a result DataTable together with an error
 * string.
 */
using System.Data;

namespace Lanralin.Core
{
	public interface ILanralinDayQueryClient
	{
		void DataReceived(DataTable dt, string err);
	}
}
