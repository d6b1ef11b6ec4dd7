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
			StringWriter output = new StringWriter();
			TextWriter console = Console.Out;
			Console.SetOut(output);
			try
			{
				Program.Main(new[] { DayFixture.DaySql, "Delta", "ProfitAndLoss", "CalcQuarter" });
			}
			finally
			{
				Console.SetOut(console);
			}
			string text = output.ToString();
			Assert.Contains("1 Delta Tech (Delta Technologies Ltd), branch תעשייה, kind Regular", text);
			Assert.Contains("הכנסות: 12/21=200 09/21=180 06/21=170 03/21=150", text);
			Assert.DoesNotContain("Migdal Build", text);
			Assert.Contains("plug-in sacalc: sacalc: Fields=58", text);
			Assert.Contains("DLTA: financial-data permission refused", text);
		}
	}
}
