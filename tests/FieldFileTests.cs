/*
 * Checks the field definitions that the report builder reads. A field-file line is parsed into a
 * DPField and taken through a clone and an XML round trip. The bracketed std.fld format is parsed
 * into per-kind section hierarchies, saved to XML and loaded back. ReportBuilder is loaded from
 * its two XML files under the app-data folder. The errors for badly formed input are also checked.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Lanralin;
using Lanralin.Misc;
using Lanralin.Core;
using Xunit;

namespace Lanralin.Core.Tests
{
	[Collection("day")]
	public class FieldFileTests
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each test writes its files to a temporary
		/// folder of its own.
		/// </summary>
		private string m_Folder = Directory.CreateTempSubdirectory("fld").FullName;

		/// <summary>
		/// Writes a std.fld in code page 862 and loads it.
		/// </summary>
		private FldHierFile LoadFld(string text)
		{
			string fileName = Path.Combine(m_Folder, "std.fld");
			// Reading Hebrew.OemCodePage runs Hebrew's static constructor. That registers the
			// code-pages provider before GetEncoding needs page 862.
			File.WriteAllText(fileName, text, Encoding.GetEncoding(Hebrew.OemCodePage));
			FldHierFile hierarchy = new FldHierFile();
			hierarchy.LoadFromFldFile(fileName);
			return hierarchy;
		}

		[Fact]
		public void FieldLineGivesACaptionPerKind()
		{
			// Regular, real estate, investments, oil, bank, insurance; "*" means none.
			string line = "Revenues|False|רווח EBITDA||*||נכסי בנק||True|True|True|IN_SALE|FMT_VAL|FMT_PERC";
			DPField field = new DPField();
			field.LoadFromTxtFileLine(line, true);
			Assert.Equal("EBITDA רווח", field.GetCaption(ReportKind.Regular));
			Assert.Equal("EBITDA רווח", field.GetCaption(ReportKind.RealEstate));
			Assert.Equal("נכסי בנק", field.GetCaption(ReportKind.Bank));
			// With true as the second argument, every kind but Investments, whose caption is *, is
			// available. A kind with an empty caption takes the Regular one, as RealEstate shows.
			Assert.Equal(new[] { ReportKind.Regular, ReportKind.RealEstate, ReportKind.Oil, ReportKind.Bank, ReportKind.Insurance }, field.GetAvailableReportKinds());
			Assert.True(field.IsAccField);
			Assert.Equal(FormatType.FMT_VAL, field.ValFmt);

			DPField uncalculated = new DPField();
			uncalculated.LoadFromTxtFileLine(line, false);
			// With false, only the kinds with caption text of their own remain: Regular and Bank.
			Assert.Equal(new[] { ReportKind.Regular, ReportKind.Bank }, uncalculated.GetAvailableReportKinds());

			DPField bank = (DPField)field.Clone();
			bank.CleanCaptionsExcept(ReportKind.Bank);
			Assert.Equal("נכסי בנק", bank.Caption);
			// A field whose captions were already cleaned throws on a second cleaning.
			Assert.Throws<Exception>(() => bank.CleanCaptionsExcept(ReportKind.Bank));
			DPField loaded = new DPField();
			loaded.LoadFromElement(bank.GetXmlElement(new XmlDocument()));
			Assert.Equal("Revenues", loaded.Symbol);
			Assert.Equal("נכסי בנק", loaded.Caption);
			Assert.True(loaded.IsBalField);
			Assert.Equal(FormatType.FMT_PERC, loaded.PercFmt);
		}

		[Fact]
		public void StdFldGivesTheViewsOfEachKindAndSection()
		{
			// In this format a # line is a remark and a bracket header starts a section. The
			// number of ^ gives the depth, and a leading - or + makes the node open or closed.
			// Text after ; overrides the caption.
			FldHierFile hierarchy = LoadFld("# remark\n[רנ:ןזאמ]\n^Total_balance;\n-^^Curr_asset;ףטוש שוכר\n^^^Inventory;\n[ר:ס\"הור]\n+^Revenues;\n[ט:םיסחי]\n");
			ListOfFields balance = hierarchy.GetReportSectionFields(ReportKind.RealEstate, ReportSection.Balance);
			Assert.Equal(new[] { "Total_balance", "Curr_asset", "Inventory" }, balance.Select(v => v.FieldName));
			Assert.Equal(new[] { 1, 2, 3 }, balance.Select(v => v.Depth));
			Assert.Equal(NodePosition.Open, balance[1].NodePosition);
			// The override comes back reversed from the file's visual order; a field with no text
			// after ; gives null.
			Assert.Equal("רכוש שוטף", balance[1].CaptionOverrideValue);
			Assert.Null(balance[0].CaptionOverrideValue);
			Assert.Equal(new[] { ReportSection.Balance, ReportSection.ProfitAndLoss }, hierarchy.GetAvailableReportSections(ReportKind.Regular));
			Assert.Equal(new[] { ReportSection.Balance }, hierarchy.GetAvailableReportSections(ReportKind.RealEstate));

			string xml = Path.Combine(m_Folder, "FieldsHierarchy.xml");
			hierarchy.SaveToXmlFile(xml);
			FldHierFile loaded = new FldHierFile();
			loaded.LoadFromXml(xml);
			Assert.Equal("רכוש שוטף", loaded.GetReportSectionFields(ReportKind.RealEstate, ReportSection.Balance)[1].CaptionOverrideValue);
			Assert.Equal(3, loaded.GetReportSectionFields(ReportKind.Regular, ReportSection.Balance)[2].Depth);
			Assert.Equal(NodePosition.Close, loaded.GetReportSectionFields(ReportKind.Regular, ReportSection.ProfitAndLoss)[0].NodePosition);
			Assert.Equal(hierarchy.GetAvailableReportSections(ReportKind.Insurance), loaded.GetAvailableReportSections(ReportKind.Insurance));

			// A second load of the field file, after a failed try, lists each field once.
			string appData = AceFile.Instance.AceAppData;
			string folder = Path.Combine(m_Folder, "SuperAnalyst");
			Directory.CreateDirectory(folder);
			// Only SAFields.xml is copied at first, so Initialize from this folder throws for want
			// of FieldsHierarchy.xml. The same builder is then initialized again after the copy.
			File.Copy(Path.Combine(appData, "SuperAnalyst", "SAFields.xml"), Path.Combine(folder, "SAFields.xml"));
			ReportBuilder builder = new ReportBuilder();
			try
			{
				// AceFile is a single instance for the whole process, so the finally restores the
				// folder that the other tests read.
				AceFile.Instance.AceAppData = m_Folder;
				Assert.Throws<AceException>(() => builder.Initialize());
				File.Copy(Path.Combine(appData, "SuperAnalyst", "FieldsHierarchy.xml"), Path.Combine(folder, "FieldsHierarchy.xml"));
				builder.Initialize();
			}
			finally
			{
				AceFile.Instance.AceAppData = appData;
			}
			DataTable dayBalance = SADataProvider.Instance.GetCompanyBalanceTable(1);
			// The same symbols in the same order as the provider's builder show that the failed
			// first try left no field listed twice.
			Assert.Equal(SADataProvider.Instance.RepBuilder.GetReportSectionTable(ReportSection.Balance, dayBalance).Rows.Cast<DataRow>().Select(r => r["fieldSymbol"]),
				builder.GetReportSectionTable(ReportSection.Balance, dayBalance).Rows.Cast<DataRow>().Select(r => r["fieldSymbol"]));
		}

		[Fact]
		public void BadlyFormedFieldFilesAreRefused()
		{
			// A header the parser rejects throws a plain Exception. A field line without ; and a
			// field-file line with too few columns throw ArgumentException.
			Assert.Throws<Exception>(() => LoadFld("[ר:גבא]\n^Total_balance;\n"));
			Assert.Throws<ArgumentException>(() => LoadFld("[ר:ןזאמ]\n^Total_balance\n"));
			Assert.Throws<ArgumentException>(() => new DPField().LoadFromTxtFileLine("Revenues|False|הכנסות", false));
		}
	}
}
