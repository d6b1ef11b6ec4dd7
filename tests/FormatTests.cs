/*
 * Checks how SAFormatters turns values into display text and how SaConvert converts between report
 * sections, report kinds, quarter numbers and dates, in both directions.
 */
using System;
using System.Collections.Generic;
using Lanralin;
using Lanralin.Core;
using Xunit;

namespace Lanralin.Core.Tests
{
	public class FormatTests
	{
		[Fact]
		public void ValuesAreFormattedByTheirType()
		{
			// Doubles keep their fraction and integers get none, both with thousands grouping.
			Assert.Equal("1,234.5", SAFormatters.FormatValue(1234.5));
			Assert.Equal("-1,234", SAFormatters.FormatValue(-1234));
			// Dates come out as two-digit day, month and year.
			Assert.Equal("31-03-21", SAFormatters.FormatValue(new DateTime(2021, 3, 31)));
			Assert.Equal("abc", SAFormatters.FormatValue("abc"));
			// Null formats to an empty string rather than throwing.
			Assert.Equal("", SAFormatters.FormatValue(null));
			Dictionary<FormatType, Formatter> formatters = SAFormatters.Dictionary;
			// The percent formatter takes a fraction, so 0.125 becomes 12.5, and it writes the
			// sign even for positive values.
			Assert.Equal("+12.5%", formatters[FormatType.FMT_PERC2DIGITS].ToString(0.125, typeof(double), 80));
			// Dictionary must hand out a separate dictionary on each read, since removing from
			// this one leaves the next read intact.
			formatters.Remove(FormatType.FMT_VAL);
			Assert.True(SAFormatters.Dictionary.ContainsKey(FormatType.FMT_VAL));
		}

		[Fact]
		public void SectionsAndKindsConvertBothWays()
		{
			foreach (ReportSection section in new[] { ReportSection.Balance, ReportSection.ProfitAndLoss, ReportSection.Cashflow, ReportSection.Capital, ReportSection.Ratios, ReportSection.Summary })
			{
				// Each section must round-trip both through its Hebrew name and through its enum
				// name.
				Assert.Equal(section, SaConvert.ToReportSection(SaConvert.ToHebrewString(section)));
				Assert.Equal(section, SaConvert.StringReportSection(section.ToString()));
			}
			Assert.Equal(ReportSection.ProfitAndLoss, SaConvert.ToReportSection("רוה\"ס"));
			// ToReportSection accepts only the Hebrew names, so an English name gives Undefined.
			Assert.Equal(ReportSection.Undefined, SaConvert.ToReportSection("balance"));
			Assert.Equal("לא מוגדר", SaConvert.ToHebrewString(ReportSection.Default));
			// An empty string means Default, while an unknown name means Undefined.
			Assert.Equal(ReportSection.Default, SaConvert.StringReportSection(""));
			Assert.Equal(ReportSection.Undefined, SaConvert.StringReportSection("balance"));
			// ToReportKind yields one kind per character; the unknown 'x' becomes Undefined and
			// does not end the list.
			Assert.Equal(new[] { ReportKind.Bank, ReportKind.Mutual, ReportKind.RealEstate, ReportKind.Undefined }, SaConvert.ToReportKind("ב*נx"));
		}

		[Fact]
		public void QuartersCountFromTheFirstQuarterOf1980()
		{
			// Quarters are numbered from 0: (2021 - 1980) * 4 + (2 - 1) = 165 for the quarter
			// ending June 2021.
			Assert.Equal(165, SaConvert.ToQuarter(new DateTime(2021, 6, 30)));
			Assert.Equal(new DateTime(2021, 6, 30), SaConvert.ToDate(165));
			// Two quarters on, 167 maps back to that year's last quarter end.
			Assert.Equal(new DateTime(2021, 12, 31), SaConvert.ToDate(167));
			Assert.Equal(0, SaConvert.ToQuarter(DateTime.MinValue));
			// Only quarter-end dates convert; a day earlier throws.
			Assert.Throws<Exception>(() => SaConvert.ToQuarter(new DateTime(2021, 6, 29)));
		}
	}
}
