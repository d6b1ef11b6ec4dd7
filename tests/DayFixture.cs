using System;
using System.Data;
using System.IO;
using System.Threading;
using Lanralin;
using Lanralin.Aix.DataProvider;
using Lanralin.Core;
using Lanralin.Core.Calculator;
using Xunit;

namespace Lanralin.Core.Tests
{
	/// <summary>
	/// The providers are singletons: one server on stubs/day.sql serves every test of this collection,
	/// and the collection runs on its own.
	/// </summary>
	[CollectionDefinition("day")]
	public class DayCollection : ICollectionFixture<DayFixture>
	{
	}

	public class DayFixture
	{
		public static readonly string DaySql = Path.Combine(AppContext.BaseDirectory, "day.sql");

		public DayFixture()
		{
			// The companies' list exists before the provider loads, as in a host, so it fills
			// through its listener.
			CompaniesBeforeLoad = CompaniesManager.Instance.Search(".*", CompanySearchOptions.Default).Count;
			Server = new SqliteCoreServer(DaySql);
			SADataProvider.Instance.Initialize(Server);
			Calc = new SACalcProvider(new ParamManager2());
			Calc.Initialize(Server);
		}

		public int CompaniesBeforeLoad { get; private set; }
		public SqliteCoreServer Server { get; private set; }
		public SACalcProvider Calc { get; private set; }

		/// <summary>
		/// The host's call; the plug-in loads in the background, so it is asked again while the
		/// answer is NotInCache.
		/// </summary>
		public object Ask(string symbol, string field, string finkind = null, string findate = null)
		{
			ParamsValues pvalues = new ParamsValues();
			if (finkind != null)
				pvalues["finkind"] = finkind;
			if (findate != null)
				pvalues["findate"] = findate;
			object value = null;
			for (int i = 0; i < 200; i++)
			{
				value = Calc.GetData("", new Item(symbol), field, pvalues);
				if (!CoreResult.NotInCache.Equals(value))
					break;
				Thread.Sleep(10);
			}
			return value;
		}

		/// <summary>
		/// The cell of a report section's row and period column.
		/// </summary>
		public static object Cell(DataTable section, string fieldSymbol, string period)
		{
			foreach (DataRow row in section.Rows)
				if ((string)row["fieldSymbol"] == fieldSymbol)
					return row[period];
			throw new ArgumentException(fieldSymbol);
		}
	}
}
