/*
 * Checks the report sections that SADataProvider builds from a company's balance table under each
 * period kind: cumulative, single-quarter and four-quarter figures, annualised ratios, the summary
 * read from comments, and the hierarchical layout from RepBuilder. Section chains
 * GetCompanyBalanceTable into GetReportSection, and DayFixture.Cell reads one field for one
 * quarter column.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using Lanralin.Core;
using Xunit;

namespace Lanralin.Core.Tests
{
	/// <summary>
	/// Shares the "day" collection with StartTests, so xUnit runs them one after the other rather
	/// than in parallel.
	/// </summary>
	[Collection("day")]
	public class ReportTests
	{
		/// <summary>
		/// The singleton provider is shared by every test here.
		/// </summary>
		private SADataProvider m_Provider = SADataProvider.Instance;

		private DataTable Section(ReportSection section, PeriodKind period, int companyId = 1)
		{
			return m_Provider.GetReportSection(m_Provider.GetCompanyBalanceTable(companyId), section, period);
		}

		/// <summary>
		/// A quarter figure subtracts the previous cumulative figure, 320 - 150 = 170, and a yearly
		/// figure adds the last full year and takes off last year's same cumulative figure, 320 +
		/// 600 - 250 = 670.
		/// </summary>
		[Theory]
		[InlineData(PeriodKind.Accumulated, "320", "90")]
		[InlineData(PeriodKind.CalcQuarter, "170", "50")]
		[InlineData(PeriodKind.CalcYearly, "670", "180")]
		public void StatementsGiveCumulativeQuarterOrFourQuarterFigures(PeriodKind period, string revenues, string operatingCashflow)
		{
			// 06/21: revenues 320 cumulative, 150 in 03/21, 600 in 12/20 and 250 in 06/20.
			Assert.Equal(revenues, DayFixture.Cell(Section(ReportSection.ProfitAndLoss, period), "revenues", "06/21"));
			Assert.Equal(operatingCashflow, DayFixture.Cell(Section(ReportSection.Cashflow, period), "cf_oper_act", "06/21"));
			// Balance and capital figures are not cumulative and stay as they are.
			Assert.Equal("2000", DayFixture.Cell(Section(ReportSection.Balance, period), "total_balance", "06/21"));
			Assert.Equal("3500", DayFixture.Cell(Section(ReportSection.Capital, period), "cna_market_val", "06/21"));
		}

		[Fact]
		public void PeriodFiguresNeedTheEarlierQuarters()
		{
			DataTable quarter = Section(ReportSection.ProfitAndLoss, PeriodKind.CalcQuarter);
			// A first quarter needs no earlier figure, so its quarter value equals its cumulative
			// one.
			Assert.Equal("100", DayFixture.Cell(quarter, "revenues", "03/20"));
			// Where the earlier quarter's figure is lacking, the quarter cell is an empty string.
			Assert.Equal("", DayFixture.Cell(quarter, "cost_of_sales", "12/21"));
			DataTable yearly = Section(ReportSection.ProfitAndLoss, PeriodKind.CalcYearly);
			Assert.Equal("600", DayFixture.Cell(yearly, "revenues", "12/20"));
			// A missing yearly figure is DBNull instead, so callers must handle both kinds of
			// missing value.
			Assert.Equal(DBNull.Value, DayFixture.Cell(yearly, "revenues", "09/20"));
		}

		[Fact]
		public void RatiosAreAnnualisedByPeriodKind()
		{
			// Net earnings to total balance, times the factor that makes the period a year.
			Assert.Equal(44.0 / 2000 * 2, Ratio(PeriodKind.Accumulated, "06/21"), 9);
			// Three quarters accumulated by 09/21 are scaled by 4/3 to a year.
			Assert.Equal(67.0 / 2050 * 4 / 3, Ratio(PeriodKind.Accumulated, "09/21"), 9);
			// One quarter is scaled by 4: (44 - 20) * 4 / 2000.
			Assert.Equal((44.0 - 20) / 2000 * 4, Ratio(PeriodKind.CalcQuarter, "06/21"), 9);
			// A four-quarter figure is already a year, so it takes no factor.
			Assert.Equal((44.0 + 80 - 32) / 2000, Ratio(PeriodKind.CalcYearly, "06/21"), 9);
		}

		private double Ratio(PeriodKind period, string column)
		{
			// Ratio cells hold text, parsed here with the invariant culture.
			return double.Parse((string)DayFixture.Cell(Section(ReportSection.Ratios, period), "r_net2tot_bal", column), CultureInfo.InvariantCulture);
		}

		[Fact]
		public void SummaryReadsTheComments()
		{
			DataTable summary = Section(ReportSection.Summary, PeriodKind.Accumulated);
			// The summary turns comment flags into Hebrew yes, no, partial and full answers per
			// quarter.
			Assert.Equal("כן", DayFixture.Cell(summary, "ifrs_regulation", "09/21"));
			Assert.Equal("לא", DayFixture.Cell(summary, "ifrs_regulation", "06/21"));
			Assert.Equal("חלקי", DayFixture.Cell(summary, "rep_data_scope", "12/21"));
			Assert.Equal("מלא", DayFixture.Cell(summary, "rep_data_scope", "09/21"));
		}

		[Fact]
		public void HierarchicalSectionFollowsTheHierarchyFile()
		{
			// Called directly, RepBuilder returns the rows in hierarchy order, with fieldSymbol,
			// depth and title columns.
			DataTable regular = m_Provider.RepBuilder.GetReportSection(ReportSection.Balance, m_Provider.GetCompanyBalanceTable(1));
			Assert.Equal(new[] { "total_balance", "curr_asset", "inventory", "customer" },
				regular.Rows.Cast<DataRow>().Take(4).Select(r => (string)r["fieldSymbol"]));
			// Depth 3 marks inventory and customer as children of curr_asset.
			Assert.Equal(new[] { 1, 2, 3, 3 }, regular.Rows.Cast<DataRow>().Take(4).Select(r => (int)r["depth"]));
			Assert.Equal("סה\"כ מאזן", regular.Rows[0]["title"]);
			Assert.Equal("רכוש שוטף", regular.Rows[1]["title"]);
			Assert.Equal("2000", regular.Rows[0]["06/21"]);
			// Company 2 gets its own titles and a hierarchy without an inventory row.
			DataTable realEstate = m_Provider.RepBuilder.GetReportSection(ReportSection.Balance, m_Provider.GetCompanyBalanceTable(2));
			Assert.Equal("סך הנכסים", realEstate.Rows[0]["title"]);
			Assert.DoesNotContain(realEstate.Rows.Cast<DataRow>(), r => (string)r["fieldSymbol"] == "inventory");
			// Company 4 has all six sections available.
			Assert.Equal(6, m_Provider.GetAvailableReportSections(4).Count);
			DataTable investments = m_Provider.RepBuilder.GetReportSection(ReportSection.Balance, m_Provider.GetCompanyBalanceTable(4));
			Assert.Equal(new[] { "total_balance", "curr_asset", "curr_liability" }, investments.Rows.Cast<DataRow>().Take(3).Select(r => (string)r["fieldSymbol"]));
			Assert.Equal("950", investments.Rows[0]["06/21"]);
			// Company 3 yields no rows, yet its table keeps all six columns.
			DataTable none = m_Provider.RepBuilder.GetReportSection(ReportSection.Balance, m_Provider.GetCompanyBalanceTable(3));
			Assert.Equal(0, none.Rows.Count);
			Assert.Equal(6, none.Columns.Count);
		}
	}
}
