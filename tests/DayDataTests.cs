/*
 * Checks what SADataProvider and CompaniesManager read from stubs/day.sql after the fixture's
 * Initialize. This covers the companies and branches, the quarter link assets, each company's
 * balance rows and last quarter, its report kind and sections, and the regular-expression company
 * search. The expected numbers are rows of that script, so a change to the script changes them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lanralin.Core;
using Xunit;

namespace Lanralin.Core.Tests
{
	[Collection("day")]
	public class DayDataTests
	{
		private DayFixture m_Fixture;
		private SADataProvider m_Provider = SADataProvider.Instance;

		public DayDataTests(DayFixture fixture)
		{
			m_Fixture = fixture;
		}

		[Fact]
		public void InitializeLoadsTheDayTablesAndTellsItsListeners()
		{
			Assert.True(m_Provider.Initialized);
			Assert.Equal(4, m_Provider.CompaniesTable.Rows.Count);
			Assert.Equal(2, m_Provider.Branches.Count);
			// The fixture counted 0 before Initialize, yet the same manager now finds all 4
			// companies, so it was filled after the load.
			Assert.Equal(0, m_Fixture.CompaniesBeforeLoad);
			Assert.Equal(4, CompaniesManager.Instance.Search(".*", CompanySearchOptions.Default).Count);
			QuarterLinkAssets assets = m_Provider.GetQuarterLinkAssets(new DateTime(2021, 6, 30));
			// In this data, quarter 165 ends on 30/06/2021, 166 on 30/09/2021 and 167 on
			// 31/12/2021; 167 is also the system's last quarter.
			Assert.Equal(165, assets.Quarter);
			Assert.Equal(102.5, assets.Cpi);
			Assert.Equal(3.5, assets.DollarRate);
			Assert.Equal(2.65, assets.CADRate);
			Assert.Equal(167, m_Provider.SysLastQuarter);
			// A date with no quarter row throws instead of giving a default.
			Assert.Throws<KeyNotFoundException>(() => m_Provider.GetQuarterLinkAssets(new DateTime(2019, 12, 31)));
		}

		[Fact]
		public void CompaniesAreFoundByIdAndIssuer()
		{
			Assert.True(m_Provider.IsValidCompanyId(1));
			Assert.False(m_Provider.IsValidCompanyId(99));
			Assert.Equal("Delta Tech", m_Provider.GetCompanyName(1));
			Assert.Null(m_Provider.GetCompanyName(99));
			Assert.Equal("Migdal Buildings Ltd", m_Provider.GetCompanyFullName(2));
			// Maps the number 610 to company 2. A number that matches no company gives -1, not an
			// exception.
			Assert.Equal(2, m_Provider.GetCompanyId(610));
			Assert.Equal(-1, m_Provider.GetCompanyId(999));
			Assert.Equal("נדל\"ן", m_Provider.GetBranch(2).Name);
			Assert.Null(m_Provider.GetBranch(99));
		}

		[Fact]
		public void CompanyCopiesKeepTheirKind()
		{
			Company fromRow = CompaniesManager.Instance.GetCompanyById(2);
			Assert.Equal(ReportKind.RealEstate, fromRow.RepKind);
			Company copy = fromRow.Copy();
			Assert.Equal(ReportKind.RealEstate, copy.RepKind);
			Assert.Equal(fromRow, copy);
			Assert.Equal(fromRow.Branch, copy.Branch);
			Company byId = new Company(1);
			Assert.Equal("Delta Technologies Ltd", byId.FullName);
			Assert.Equal(1, byId.Branch.Code);
			Assert.NotEqual(byId, copy);
			Assert.Null(CompaniesManager.Instance.GetCompanyById(99));
		}

		[Fact]
		public void SearchMatchesNameOrFullNameByRegularExpression()
		{
			CompaniesManager companies = CompaniesManager.Instance;
			// Default ignores case and searches both name and full name. So ^delta finds Delta
			// Tech only by default, and Buildings matches only through the full name. Build$
			// matches only through the name, since the full name ends in Ltd. None searches
			// nothing.
			Assert.Equal(new[] { "Delta Tech" }, companies.Search("^delta", CompanySearchOptions.Default).Select(c => c.Name));
			Assert.Empty(companies.Search("^delta", CompanySearchOptions.SearchName | CompanySearchOptions.CaseSensitive));
			Assert.Equal(new[] { "Migdal Build" }, companies.Search("Buildings", CompanySearchOptions.Default).Select(c => c.Name));
			Assert.Empty(companies.Search("Delta", CompanySearchOptions.None));
			Assert.Empty(companies.Search("Buildings", CompanySearchOptions.SearchName));
			Assert.Empty(companies.Search("Build$", CompanySearchOptions.SearchFullName));
			Assert.Equal(new[] { "Migdal Build" }, companies.Search("Build$", CompanySearchOptions.Default).Select(c => c.Name));
		}

		[Fact]
		public void LastQuarterSkipsPartlyEnteredReportsForFullReportsOnly()
		{
			DataTable balance = m_Provider.GetCompanyBalanceTable(1);
			// The balance table is kept per company, so a second call returns the same instance;
			// company 1 has 8 rows.
			Assert.Same(balance, m_Provider.GetCompanyBalanceTable(1));
			Assert.Equal(8, balance.Rows.Count);
			Assert.Null(m_Provider.GetCompanyBalanceTable(99));
			// Company 1's last quarter, 167, is partly entered. Asking for full reports only skips
			// it to 166 (30/09/2021). Company 3 gives -1, and a quarter absent from the rows gives
			// DateTime.MinValue.
			Assert.Equal(167, m_Provider.GetLastQtrNumber(1, false));
			Assert.Equal(166, m_Provider.GetLastQtrNumber(1, true));
			Assert.Equal(-1, m_Provider.GetLastQtrNumber(3, false));
			Assert.Equal(new DateTime(2021, 12, 31), m_Provider.GetLastQtrDate(1, false));
			Assert.Equal(new DateTime(2021, 9, 30), m_Provider.GetLastQtrDate(1, true));
			Assert.Equal(new DateTime(2021, 6, 30), m_Provider.GetCompanyQtrDate(1, 165));
			Assert.Equal(DateTime.MinValue, m_Provider.GetCompanyQtrDate(1, 150));
			Assert.True(m_Provider.IsPartBalanceReport(1, new DateTime(2021, 12, 31)));
			Assert.False(m_Provider.IsPartBalanceReport(1, new DateTime(2021, 9, 30)));
		}

		[Fact]
		public void KindAndSectionsComeFromTheBalanceRows()
		{
			Assert.Equal(ReportKind.RealEstate, m_Provider.GetReportKind(2));
			Assert.Equal(ReportKind.Undefined, m_Provider.GetReportKind(3));
			Assert.Equal(6, m_Provider.GetAvailableReportSections(1).Count);
			// A known company without sections gives null, while the unknown id 99 gives an empty
			// list.
			Assert.Null(m_Provider.GetAvailableReportSections(3));
			Assert.Empty(m_Provider.RepBuilder.GetAvailableReportSections(m_Provider.GetCompanyBalanceTable(3)));
			Assert.Empty(m_Provider.GetAvailableReportSections(99));
		}
	}
}
