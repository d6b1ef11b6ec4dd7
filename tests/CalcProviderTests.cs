/*
 * Checks the SACalcProvider plug-in through the host's GetData call, made by the fixture's Ask
 * with finkind and findate params, against the rows of stubs/day.sql. Every test shares one
 * calculator and one server, so a test that changes the database or the caches puts them back
 * before it ends.
 */
using Lanralin;
using Lanralin.Core.Calculator;
using Xunit;

namespace Lanralin.Core.Tests
{
	[Collection("day")]
	public class CalcProviderTests
	{
		private DayFixture m_Fixture;

		public CalcProviderTests(DayFixture fixture)
		{
			m_Fixture = fixture;
		}

		[Fact]
		public void DefaultGroupGivesTheCompanyDescriptors()
		{
			Assert.Contains("Fields=58", m_Fixture.Calc.CachedMemoryString());
			// A second load meets every database field again and keeps the first definition.
			m_Fixture.Calc.Initialize(m_Fixture.Server);
			Assert.Contains("Fields=58", m_Fixture.Calc.CachedMemoryString());
			// The default group takes no params, so its parameterless form is served.
			Assert.Equal("Shaked Invest", m_Fixture.Ask("SHKD", "_fincname"));
			Assert.Equal("Delta Tech", m_Fixture.Ask("DLTA", "fincname"));
			Assert.Equal("Delta Technologies Ltd", m_Fixture.Ask("DLTA", "fincfullname"));
			Assert.Equal(1, m_Fixture.Ask("DLTA", "finccompnum"));
			Assert.Equal("RealEstate", m_Fixture.Ask("MGDL", "finckind"));
		}

		/// <summary>
		/// The four spellings of the quarter ending 30/06/2021 (06/21, q2-21, 21q2 and the full
		/// date) all give its 320. Text that is no date, such as June, gives NotAvailable. The
		/// numbers 20, 0 and -1 pick other values.
		/// </summary>
		[Theory]
		[InlineData("20", 600.0)]
		[InlineData("0", 700.0)]
		[InlineData("-1", 500.0)]
		[InlineData("06/21", 320.0)]
		[InlineData("q2-21", 320.0)]
		[InlineData("21q2", 320.0)]
		[InlineData("30/06/2021", 320.0)]
		[InlineData("June", CoreResult.NotAvailable)]
		public void FindateChoosesTheQuarter(string findate, object revenues)
		{
			Assert.Equal(revenues, m_Fixture.Ask("DLTA", "finrevenues", "a", findate));
		}

		/// <summary>
		/// For the same quarter, q gives 170 and y gives 670. An empty finkind is answered as y,
		/// and an unknown kind gives NotAvailable.
		/// </summary>
		[Theory]
		[InlineData("q", 170.0)]
		[InlineData("y", 670.0)]
		[InlineData("", 670.0)]
		[InlineData("z", CoreResult.NotAvailable)]
		public void FinkindChoosesThePeriod(string finkind, object revenues)
		{
			Assert.Equal(revenues, m_Fixture.Ask("DLTA", "finrevenues", finkind, "06/21"));
		}

		[Fact]
		public void RatiosAndSummaryAreServedAsNumbersAndText()
		{
			// Both numbers are rounded to 9 decimal places before they are compared, so a
			// difference past the ninth place still passes.
			Assert.Equal(0.044, (double)m_Fixture.Ask("DLTA", "finr_net2tot_bal", "a", "06/21"), 9);
			Assert.Equal("כן", m_Fixture.Ask("DLTA", "finifrs_regulation", "a", "09/21"));
		}

		[Fact]
		public void FullReportsGiveNoValueForAPartlyEnteredQuarter()
		{
			// Quarter 167 (31/12/2021) is partly entered. The a kind serves its 700, while fa
			// gives NoValue for it. With findate 0, fa gives 500 where a gives 700.
			Assert.Equal(700.0, m_Fixture.Ask("DLTA", "finrevenues", "a", "31/12/2021"));
			Assert.Equal(CoreResult.NoValue, m_Fixture.Ask("DLTA", "finrevenues", "fa", "31/12/2021"));
			Assert.Equal(500.0, m_Fixture.Ask("DLTA", "finrevenues", "fa", "0"));
		}

		[Fact]
		public void FieldsThatDoNotApplyAreRefused()
		{
			Assert.Equal(CoreResult.Irrelevant, m_Fixture.Ask("MGDL", "fininventory", "a", "06/21"));
			Assert.Equal(CoreResult.NotAvailable, m_Fixture.Ask("GHST", "finrevenues", "a", "06/21"));
			Assert.Equal(CoreResult.NotAvailable, m_Fixture.Ask("NONE", "finrevenues", "a", "06/21"));
			Assert.Equal(CoreResult.NotAvailable, m_Fixture.Ask("DLTA", "finnosuchfield", "a", "06/21"));
			Assert.Equal("!error!UND!Bad Underscore field", m_Fixture.Ask("DLTA", "_fintotal_balance", "q", "03/20"));
		}

		[Fact]
		public void NewDayClearsBothCaches()
		{
			SACalcProvider calc = m_Fixture.Calc;
			string err;
			Assert.Equal(320.0, m_Fixture.Ask("DLTA", "finrevenues", "a", "06/21"));
			// A message other than newAocdayDbNotify leaves the stored values in place.
			calc.OnNotification("another message");
			Assert.DoesNotContain("Values=0", calc.CachedMemoryString());
			// The UPDATE runs through the day query, and its table result is ignored. The later
			// 330 then proves that the value was read again rather than served from the cache.
			m_Fixture.Server.LanralinDayQuery("UPDATE vClient_abaln SET Revenues = 330 WHERE ID = 1 AND Qtr = 165", out err);
			try
			{
				calc.OnNotification(CoreResult.newAocdayDbNotify.ToString());
				Assert.EndsWith("Values=0 SADataItems=0 ReportKindDic=0", calc.CachedMemoryString());
				Assert.Equal(CoreResult.NotInCache, calc.GetData("", new Item("DLTA"), "fincname", new Lanralin.Aix.DataProvider.ParamsValues()));
				Assert.Equal("Delta Tech", m_Fixture.Ask("DLTA", "fincname"));
				Assert.Equal(330.0, m_Fixture.Ask("DLTA", "finrevenues", "a", "06/21"));
			}
			finally
			{
				// Restores 320 and notifies again, so the other tests sharing this server and
				// calculator see the script's data.
				m_Fixture.Server.LanralinDayQuery("UPDATE vClient_abaln SET Revenues = 320 WHERE ID = 1 AND Qtr = 165", out err);
				calc.OnNotification(CoreResult.newAocdayDbNotify.ToString());
			}
		}

		[Fact]
		public void PlugInNamesItselfAndNeedsTheFinancialDataPermission()
		{
			Assert.Equal("sacalc", m_Fixture.Calc.GetAttribute());
			// SqliteCoreServer's IsThubAllowPermission always returns false, so every item is
			// refused.
			Assert.False(m_Fixture.Calc.IsSuitableForItem("", "balance", new Item("DLTA")));
		}
	}
}
