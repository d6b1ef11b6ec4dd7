using System;
using System.Data;
using Lanralin;
using Lanralin.Aix.DataProvider;
using Lanralin.Core;
using Lanralin.Core.Calculator;

namespace Lanralin.Example
{
	/// <summary>
	/// The host's part: starts the library on a day database, prints a report section of each company
	/// found, then loads the SACalcProvider plug-in.
	/// Usage: day.sql [pattern] [section] [period]
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			string pattern = args.Length > 1 ? args[1] : ".*";
			string sectionName = args.Length > 2 ? args[2] : "Balance";
			string periodName = args.Length > 3 ? args[3] : "Accumulated";
			ReportSection section = SaConvert.StringReportSection(sectionName);
			if (section == ReportSection.Undefined)
				return Refuse("section", sectionName, Array.FindAll(Enum.GetNames(typeof(ReportSection)), name => name != "Undefined"));
			if (!Enum.IsDefined(typeof(PeriodKind), periodName))
				return Refuse("period", periodName, Enum.GetNames(typeof(PeriodKind)));
			PeriodKind period = (PeriodKind)Enum.Parse(typeof(PeriodKind), periodName);

			SqliteCoreServer server = new SqliteCoreServer(args[0]);
			SADataProvider.Instance.Initialize(server);

			foreach (Company company in CompaniesManager.Instance.Search(pattern, CompanySearchOptions.Default))
			{
				Console.WriteLine("{0} {1} ({2}), branch {3}, kind {4}", company.CompanyId, company.Name, company.FullName, company.Branch, company.RepKind);
				DataTable balance = SADataProvider.Instance.GetCompanyBalanceTable(company.CompanyId);
				if (balance == null || balance.Rows.Count == 0)
					continue;
				DataTable report = SADataProvider.Instance.GetReportSection(balance, section, period);
				foreach (DataRow row in report.Rows)
				{
					Console.Write("  {0}:", row["title"]);
					foreach (DataColumn col in report.Columns)
					{
						// The section's five fixed columns come first; a column per period follows.
						if (col.Ordinal < 5)
							continue;
						double value = Lanralin.Misc.Misc.ConvertToDouble(row[col]);
						Console.Write(" {0}={1}", col.ColumnName, double.IsNaN(value) ? row[col] : SAFormatters.FormatValue(value));
					}
					Console.WriteLine();
				}
			}

			SACalcProvider calc = new SACalcProvider(new ParamManager2());
			calc.Initialize(server);
			Console.WriteLine("plug-in {0}: {1}", calc.GetAttribute(), calc.CachedMemoryString());
			string err;
			foreach (DataRow item in server.LanralinDayQuery("SELECT Symbol FROM Items", out err).Rows)
			{
				string symbol = item["Symbol"].ToString();
				Console.WriteLine("  {0}: financial-data permission {1}", symbol, calc.IsSuitableForItem("", "balance", new Item(symbol)) ? "granted" : "refused");
			}
			return 0;
		}

		/// <summary>
		/// Prints the one line that refuses an unknown name, and gives the exit code.
		/// </summary>
		private static int Refuse(string what, string given, string[] taken)
		{
			Console.WriteLine("Unknown {0} \"{1}\"; take one of: {2}", what, given, string.Join(", ", taken));
			return 1;
		}
	}
}
