/*
 * Runs Program.Main on the day fixture with a company filter, a section and a period, catches what
 * it writes to the console, and checks the company list, the section's lines, the plug-in line,
 * the permission message and the exit code. Bad section or period names must end with exit code 1
 * and a message listing the valid names.
 */
using System;
using System.IO;
using Lanralin.Example;
using Xunit;

namespace Lanralin.Core.Tests
{
	[Collection("day")]
	public class StartTests
	{
		[Fact]
		public void StartPrintsTheCompaniesASectionAndThePlugIn()
		{
			string text = Start(0, DayFixture.DaySql, "Delta", "ProfitAndLoss", "CalcQuarter");
			Assert.Contains("1 Delta Tech (Delta Technologies Ltd), branch תעשייה, kind Regular", text);
			Assert.Contains("הכנסות: 12/21=200 09/21=180 06/21=170 03/21=150", text);
			// The "Delta" filter leaves out the other companies.
			Assert.DoesNotContain("Migdal Build", text);
			Assert.Contains("plug-in sacalc: sacalc: Fields=58", text);
			Assert.Contains("DLTA: financial-data permission refused", text);

			text = Start(1, DayFixture.DaySql, "Delta", "Profit");
			// An unknown section stops the run before any period is read, so no period argument is
			// needed.
			Assert.Equal("Unknown section \"Profit\"; take one of: Balance, ProfitAndLoss, Cashflow, Capital, Summary, Ratios, Default" + Environment.NewLine, text);
			Assert.StartsWith("Unknown period \"Monthly\"; take one of: Accumulated, CalcQuarter, CalcYearly", Start(1, DayFixture.DaySql, "Delta", "Balance", "Monthly"));
		}

		/// <summary>
		/// Runs the start with its output caught, and checks its exit code.
		/// </summary>
		private static string Start(int exitCode, params string[] args)
		{
			StringWriter output = new StringWriter();
			// The console writer is process-wide, so it is put back in finally, even when Main
			// throws or the exit code check fails.
			TextWriter console = Console.Out;
			Console.SetOut(output);
			try
			{
				Assert.Equal(exitCode, Program.Main(args));
			}
			finally
			{
				Console.SetOut(console);
			}
			return output.ToString();
		}
	}
}
