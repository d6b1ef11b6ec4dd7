/*
 * Serves financial-report fields whose symbols carry the prefix "fin", grouped by report section,
 * for items whose company has statement data. InitFields defines one field per report-builder
 * field in each section and records its data type and the mapping from database name to symbol. A
 * request first tries the field cache. It then takes the section from the group and the period
 * kind and date from the finkind and findate parameters, fetches the report through the shared
 * SAItemDataManager and writes a value for every row of the matching date column as outputs. The
 * report is dropped from the manager after one fill, and a new-day notification clears all loaded
 * data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lanralin;
using Lanralin.Core;
using Lanralin.Aix.DataProvider;

namespace Lanralin.Core.Calculator
{
	/// <summary>
	/// Registers under the name "sacalc" and takes the finkind and findate parameters for every
	/// group except "default".
	/// </summary>
	public class SACalcProvider : BaseCalcProvider
	{
		#region members
		/// <summary>
		/// Shared empty list handed out by GetParams for the "default" group.
		/// </summary>
		private	ParamsList				EmptyParamsList = new ParamsList();
		/// <summary>
		/// Data type of each defined field, keyed by its prefixed lower-case symbol;
		/// FillFieldsValues skips rows whose field has no entry here and picks double or date
		/// conversion from it.
		/// </summary>
		private Dictionary<String, Type>	m_FldToType     = new Dictionary<String, Type>();
		/// <summary>
		/// Maps a lower-case database field name to its lower-case unprefixed symbol, so report
		/// rows named by database field find their defined field.
		/// </summary>
		private Dictionary<String, String>	DBFieldToSymbol = new Dictionary<String, String>();
		/// <summary>
		/// Added in front of every symbol to form the field name, so the symbol "sales" becomes the
		/// field "finsales".
		/// </summary>
		private String						m_FldPrefix     = "fin";
		#endregion

		#region construction
		public SACalcProvider(ParamManager2 paramManager)
			: base("sacalc", paramManager)
		{
			m_FldValHoldDur = m_NPFldValHoldDur = -1;
			defineGroupsParams();
		}
		#endregion construction

		/// <summary>
		/// Suitable for any item when the core server exists and grants its AceFinPerm permission;
		/// the user, group and item are not checked.
		/// </summary>
		public override bool IsSuitableForItem(String userId, String fieldsGroup, Item item)
		{
			if (CoreServ != null && CoreServ.IsThubAllowPermission(CoreServ.AceFinPerm))
				return true;
			return false;
		}
		/// <summary>
		/// Appends "sacalc" to the base attribute list, separated by a comma, or returns just
		/// "sacalc" when the base gives null.
		/// </summary>
		public override String GetAttribute()
		{
			String attr = base.GetAttribute();
			if (attr == null)
				attr = "";
			else
				attr += ",";
			return attr + "sacalc";
		}

		/// <summary>
		/// Runs the base initialization first, then hands CoreServ to the shared manager, which
		/// also starts its cache cleanup thread; the base result is returned unchanged.
		/// </summary>
		public override bool Initialize(ICoreServer server)
		{
			bool initialized = base.Initialize(server);
			SAItemDataManager.Instance.Initialize(CoreServ);
			return initialized;
		}
		protected override void OnCalculate(
			String			userId,
			String			fieldsGroup,
			Item			item,
			String			Symbol,
			Context			context,
			ParamsValues	pvalues)
		{
		}

		/// <summary>
		/// Adds the manager's item and report cache counts to the base memory description.
		/// </summary>
		public override String CachedMemoryString()
		{
			String ret = base.CachedMemoryString();
			ret = ret + String.Format(" SADataItems={0} ReportKindDic={1}",
				SAItemDataManager.Instance.SADataItemsCount, SAItemDataManager.Instance.ReportKindDictionaryCount);
			return ret;
		}

		#region calculation

		/// <summary>
		/// Turns one field request into a value: the cache answers first, and otherwise the
		/// section, period kind and report are resolved before CalculateAndSetData fills the
		/// outputs. A report whose table is not loaded yet gives NotInCache, because the manager
		/// loads it on a timer thread, while a symbol marked bad gives NotAvailable.
		/// </summary>
		protected override Object CalculateAndGetData(
			String			userId,
			Item            item,
			Field			f,
			Context			context,
			ParamsValues	pvalues,
			bool			parmless,
			String			fieldsGroup)
		{
			Object val = CoreResult.NotAvailable;
			if (GetCachedFieldValue(item, f, context, pvalues, ref val))
				return val;
			
			if (f == null || f.Symbol != (rx)(rx_i)@"^fin")
				return CoreResult.NotAvailable;
				
			rx.Post.FastToLower();

			// The fields group names the report section, so the group "balance" selects
			// ReportSection.Balance and an unknown group ends the request.
			String group = fieldsGroup.FastToLower();
			ReportSection rsection;
			if (!TryParseReportSection(group, out rsection) || rsection == ReportSection.Undefined)
				return CoreResult.NotAvailable;
				
			Object objKind;
			// A missing or null finkind is read as the empty string, which TryParsefinkind takes
			// as the yearly kind.
			if (!pvalues.TryGetValue("finkind", out objKind) || objKind == null)
				objKind = "";
			
			PeriodKind kind;
			bool full = false;
			if (!TryParsefinkind(objKind.ToString(), out kind, out full))
				return CoreResult.NotAvailable;
			
			// Returns null while the item's balance table is still loading, and a report with no
			// ReportTable until that report's own load ends.
			SAItemReport saireport = SAItemDataManager.Instance.GetSAItemReport(userId, item, rsection, kind);
			if (saireport == null || saireport.ReportTable == null)
			{
				if (SAItemDataManager.Instance.IsBadItem(item))
					return CoreResult.NotAvailable;
				return CoreResult.NotInCache;
			}
            
			return CalculateAndSetData(userId, item, f, context, pvalues, parmless, fieldsGroup, saireport, full);
		}
		/// <summary>
		/// Resolves findate to a report column date, writes the outputs for the whole group, then
		/// reads the requested field back from the cache; a field that the fill did not make
		/// readable gives CalcError. The report is then removed from the manager, so the next
		/// request for the same key starts a fresh load.
		/// </summary>
		private Object CalculateAndSetData(
			String			userId,
			Item			item,
			Field			f,
			Context			context,
			ParamsValues	pvalues,
			bool			parmless,
			String			fieldsGroup,
			SAItemReport	saireport,
			bool			fullReport)
		{	
			// Parameterless requests are allowed only for the "default" group, which takes no
			// parameters.
			if (parmless && fieldsGroup != "default")
				return "!error!UND!Bad Underscore field";

			Object val = CoreResult.NotAvailable;
			
			Object findate0;
			// A missing findate becomes the empty string, which TryGetReqColumnName treats as "0",
			// the company's latest quarter.
			if (!pvalues.TryGetValue("findate", out findate0) || findate0 == null)
				findate0 = "";
			DateTime	balanceDate;
			bool		qtrNumber;
			if (!this.TryGetReqColumnName(findate0.ToString(), saireport, fullReport, out balanceDate, out qtrNumber))
				return CoreResult.NotAvailable;
			// A date taken from a quarter number turns off the full-report flag, so
			// FillFieldsValues then always reads the column values.
			if (qtrNumber)
				fullReport = false;
			
			// The default group writes only the company descriptors; other groups write every row
			// of the report for the chosen date.
			if (fieldsGroup == "default")
				FillDefaultFieldsValues(userId, item, f, context, pvalues, saireport);
			else
				this.FillFieldsValues(saireport, balanceDate, fullReport, item, context, pvalues);
				
			if (!GetCachedFieldValue(item, f, context, pvalues, ref val))
				return CoreResult.CalcError;
				
			SAItemDataManager.Instance.RemoveReportKind(saireport);
			
			return val;
		}
		/// <summary>
		/// Writes the company's report kind, name, full name and number as fixed output fields; the
		/// requested field and the report date play no part.
		/// </summary>
		private void FillDefaultFieldsValues(
			String			userId,
			Item			item,
			Field			f,
			Context			context,
			ParamsValues	pvalues,
			SAItemReport	saireport)
		{
			SetOutput(context, item, pvalues, "finckind", saireport.Company.RepKind.ToString());
			SetOutput(context, item, pvalues, "fincname", saireport.Company.Name);
			SetOutput(context, item, pvalues, "fincfullname", saireport.Company.FullName);
			SetOutput(context, item, pvalues, "finccompnum", saireport.Company.CompanyId);
		}
		/// <summary>
		/// Writes one output per report row whose field is defined, taking the value from the
		/// column named by the date in MM/yy form, so 31 Mar 2015 reads column "03/15". Rows of
		/// fields that do not apply to the company get Irrelevant, and missing, unreadable or
		/// out-of-range values get NoValue. Any failure inside a row skips only that row.
		/// </summary>
		private void FillFieldsValues(
			SAItemReport	saireport,
			DateTime		balanceDate,
			bool			fullReport,
			Item			item,
			Context			context,
			ParamsValues	pvalues)
		{
			DataTable			report	= saireport.ReportTable;
			String				fullQtrDayStr = balanceDate.ToString("MM/yy");
			bool				bCheckExistingData = true;
			// For a full report over a date that is only a part balance, no column is read, so
			// every relevant field gets NoValue.
			if (fullReport && SADataProvider.Instance.IsPartBalanceReport(saireport.Company.CompanyId, balanceDate))
				bCheckExistingData = false;
			
			String symbolColumnName = "fieldSymbol";
			foreach(DataRow row in report.Rows)
			{
				try
				{
					String lSymbol = row[symbolColumnName].ToString().FastToLower();
					String symbol;
					// Rows named by a database field are mapped to their symbol; a name with no
					// mapping is taken as the symbol itself.
					if (!DBFieldToSymbol.TryGetValue(lSymbol, out symbol) || String.IsNullOrEmpty(symbol))
						symbol = lSymbol;
                
					String fld = m_FldPrefix + symbol;
					if (!IsFldExist(fld))
						continue;
					Type fldType;
					if (!m_FldToType.TryGetValue(fld, out fldType))
						continue;
					
					Object val = null;
					DPField dpfld = null;
					try
					{
						// The FieldProperties cell may be absent or of another type; either way
						// dpfld stays null and the field counts as relevant.
						dpfld = row["FieldProperties"] as DPField;
					}
					catch {}
						
					if (!IsFieldRelevantToCompany(saireport.Company, dpfld))
						val = CoreResult.Irrelevant;
					else
					{
						if (bCheckExistingData)
						{
							// A date with no matching column throws here and is caught, so the
							// value becomes NoValue.
							try{ val = row[fullQtrDayStr]; } catch { val = null; }
						}
						if (val == null)
							val = CoreResult.NoValue;
						else
						if (fldType == typeof(double))
						{
							// DbValToDouble gives NaN for anything it cannot read, and NaN or
							// infinity is stored as NoValue.
							double dval = DbValToDouble(val);
							val = dval;
							if (double.IsNaN(dval) || double.IsInfinity(dval))
								val = CoreResult.NoValue;
						}
						else
						if (fldType == typeof(DateTime))
						{
							// MinValue, the failure result of DbValToDateTime, and MaxValue both
							// become NoValue.
							DateTime dtval = DbValToDateTime(val);
							val = dtval;
							if (dtval == DateTime.MinValue || dtval == DateTime.MaxValue)
								val = CoreResult.NoValue;
						}
					}
					// Fields of types other than double and DateTime arrive here with the raw cell
					// value.
					SetOutput(context, item, pvalues, fld, val);
				}
				catch {}
			}
		}
		/// <summary>
		/// A field applies to every company when it has no properties or no CompKind; otherwise
		/// CompKind must match the company's report kind.
		/// </summary>
		private bool IsFieldRelevantToCompany(Company company, DPField dpfld)
		{
			if (dpfld == null)
				return true;
			return string.IsNullOrEmpty(dpfld.CompKind) ||
				dpfld.CompKind == (rx)(rx_i)company.RepKind.ToString();
		}
		/// <summary>
		/// Returns a Double cell as is and parses anything else from its text with Double.TryParse,
		/// which follows the current culture; null, empty text or a failed parse give NaN, and so
		/// does a DBNull cell, whose text is empty.
		/// </summary>
		private Double DbValToDouble(Object o)
		{
			if (o == null)
				return Double.NaN;
			if (o is Double)
				return (Double)o;
			String os = o.ToString();
			Double dval;
			if (String.IsNullOrEmpty(os) || !Double.TryParse(os, out dval))
				return Double.NaN;
            return dval;
		}
		/// <summary>
		/// Returns a DateTime cell as is and parses other text with DateTimeParser.TryParseExact;
		/// null, empty text or a failed parse give DateTime.MinValue.
		/// </summary>
		private DateTime DbValToDateTime(Object o)
		{
			if (o == null)
				return DateTime.MinValue;
			if (o is DateTime)
				return (DateTime)o;
			String os = o.ToString();
			DateTime dt;
			if (String.IsNullOrEmpty(os) || !DateTimeParser.TryParseExact(os, out dt))
				return DateTime.MinValue;
			return dt;
			
		}
		/// <summary>
		/// Turns findate into the date of the report column to read. A positive integer is a year
		/// and gives its 31 December, so "15" and "2015" both give 31 Dec 2015. Zero or a negative
		/// integer counts quarters back from the company's last quarter and sets qtrNumber. Month,
		/// quarter and exact date forms are tried after that, and anything else fails.
		/// </summary>
		private bool TryGetReqColumnName(
			String			findate0,
			SAItemReport	saireport,
			bool			full,
			out DateTime	balanceDate,
			out bool		qtrNumber)
		{
			Company company = saireport.Company;
			qtrNumber = false;
			balanceDate = DateTime.MinValue;
			
			String findate = findate0.FastToLower();
			if (findate == "")
				findate = "0";
			Int32 D0;
			if (findate == (rx)@"^-?\d+$")
			{
				D0 = Int32.Parse(rx.D0);

				if (D0 > 0)
				{
					balanceDate = GetDateTime(12, D0);
					return true;
				}
				// A negative result ends the request without a date.
				Int32 qtr = SADataProvider.Instance.GetLastQtrNumber(company.CompanyId, full);
				if (qtr < 0)
					return false;
				qtrNumber = true;
				// The offset is added to the last quarter's number, so an offset of -2 with last
				// quarter 40 asks for quarter 38; a quarter with no date gives MinValue and fails.
				qtr += D0;
				balanceDate = SADataProvider.Instance.GetCompanyQtrDate(company.CompanyId, qtr);
				if (balanceDate == DateTime.MinValue)
					return false;
				return true;
			}
			// Month and year such as "06/15", "06-2015" or "06.15" give the month's last day; a
			// month outside 1 to 12 gives no date.
			if (findate == (rx)@"^(\d\d)[-\./](\d\d(\d\d)?)$")
			{
				Int32 M = Int32.Parse(rx.D1);
				if (M < 1 || M > 12)
					return false;
				Int32 y = Int32.Parse(rx.D2);
				balanceDate = GetDateTime(M, y);
				return true;
			}
			// Quarter and year in either order, such as "q2-15", "q22015" or "2015q2"; the quarter
			// times 3 is the closing month, so quarter 2 of 15 gives 30 Jun 2015.
			if (findate == (rx)(rx_i)@"^(q)([1-4])[-\./]?(\d\d(\d\d)?)$" ||
                findate == (rx)(rx_i)@"^(\d\d(\d\d)?)[-\./]?(q)([1-4])$")
			{
				String Ms;
				String ys;
				if (rx.D1 == "q")
				{
					Ms = rx.D2;
					ys = rx.D3;
				}
				else
				{
					Ms = rx.D4;
					ys = rx.D1;
				}
				Int32 M = Int32.Parse(Ms);
				M *= 3;
				Int32 y = Int32.Parse(ys);
				balanceDate = GetDateTime(M, y);
				return true;
			}
			DateTime dt;
			// Any other text must be an exact date for DateTimeParser and is used as given, with
			// no rounding to the month's end.
			if (DateTimeParser.TryParseExact(findate, out dt))
			{
				balanceDate = dt;
				return true;
			}
			return false;
		}
		/// <summary>
		/// Builds the last day of month M in year y and widens two-digit years: below 50 adds 2000
		/// and 50 to 99 adds 1900, so (2, 24) gives 29 Feb 2024 and (12, 98) gives 31 Dec 1998. A
		/// year of 100 or more is used as is.
		/// </summary>
		private DateTime GetDateTime(Int32 M, Int32 y)
		{
			if (y < 50)
				y += 2000;
			else
			if (y < 100)
				y += 1900;
			Int32 days = DateTime.DaysInMonth(y, M);
			DateTime balanceDate = new DateTime(y, M, days);
			return balanceDate;
		}
		#endregion calculation

		#region configuration

		/// <summary>
		/// Defines one field per report-builder field in every section except Undefined,
		/// initializing the builder first if needed; the lower-case section name becomes the
		/// field's group, so a balance field joins the group "balance".
		/// </summary>
		protected override void InitFields()
		{
			if (!SADataProvider.Instance.RepBuilder.Initialized)
				SADataProvider.Instance.RepBuilder.Initialize();
			
			ReportSectionDPFieldDictionary    rsfDictionary  = SADataProvider.Instance.RepBuilder.ReportFields.ReportSectionFields;
			foreach(ReportSection rsection in rsfDictionary.Keys)
			{
				if (rsection == ReportSection.Undefined)
					continue;
				DPFieldList dpfldList = rsfDictionary[rsection];
				String section = rsection.ToString().FastToLower();
				for (Int32 i = 0; i < dpfldList.Count; i++)
					DefineDPField(dpfldList[i], section);
			}
		}
		private void DefineSectionDPField(ReportSectionDictionary sections, ReportSection rs, Dictionary<String, DPField> dbfields)
		{
			if (rs == ReportSection.Undefined)
				return;
			String section = rs.ToString().FastToLower();
			ListOfFields fields = sections[rs];
			for (Int32 i = 0; i < fields.Count; i++)
			{
				DPField dpfld;
				if (dbfields.TryGetValue(fields[i].FieldName, out dpfld))
					DefineDPField(dpfld, section);
			}
		}
		/// <summary>
		/// The default group has no parameters, and every other group shares those defined for
		/// "main", finkind and findate.
		/// </summary>
		protected override ParamsList GetParams(string fieldsGroup)
		{
			if (fieldsGroup == "default")
				return EmptyParamsList;
			return base.GetParams("main");
		}
		/// <summary>
		/// Called from the constructor, so both parameters exist before any group asks for them.
		/// </summary>
		private void defineGroupsParams()
		{
			DefineParam("finkind"    , "main");
			DefineParam("findate"    , "main");
		}

		protected override bool IgnoreParamForGroup(String p, String fieldsGroup)
		{
			// looking for specific fields? - just return them
			if (fieldsGroup == "default")
				return true;
			return base.IgnoreParamForGroup(p, fieldsGroup);
		}
		/// <summary>
		/// True when the base class already holds the name as a field of some group.
		/// </summary>
		private bool IsFldExist(String symbol)
		{
			return FieldToGroup.ContainsKey(symbol);
		}
		/// <summary>
		/// Defines one prefixed field from a report-builder field. The formatter comes from
		/// SAFormatters by the field's ValFmt, and its data type, or Double when it gives none,
		/// decides how FillFieldsValues converts values. In the caption each ^ becomes a space; the
		/// header falls back to the caption, and its ^ marks become |.
		/// </summary>
		private void DefineDPField(DPField dpfld, String section)
		{
			Formatter fmt = SAFormatters.Dictionary[dpfld.ValFmt];

			Type ftype = fmt.GetDataType();
			if (ftype == null)
				ftype = typeof(Double);

			String symbolDB = dpfld.DBField.FastToLower();
			String symbol   = dpfld.Symbol.FastToLower();
			// The first section to list a database field keeps its symbol; a repeat is ignored
			// below as a duplicate.
			DBFieldToSymbol.TryAdd(symbolDB, symbol);
			symbol = m_FldPrefix + symbol;
			// A symbol already defined, from this or another section, is logged and skipped, so
			// the first section keeps it.
			if (IsFldExist(symbol))
			{
				Logger.WriteVerbose("SACalcPrpvider: {0} at ({1}) already exist - ignored", dpfld.Symbol, section);
				return;
			}

			m_FldToType.Add(symbol, ftype);
			String cap = dpfld.Caption;
			cap = cap.Replace("^", " ");
			String header = dpfld.Header;
			if (String.IsNullOrEmpty(header))
				header = dpfld.Caption;
			header = header.Replace("^", "|");
			DefineField(symbol, cap, ftype, fmt, false, section, header);
		}
		/// <summary>
		/// Maps a section name, compared in lower case, to ReportSection; the seven known names
		/// succeed, and anything else, including null or empty input, gives Undefined and false.
		/// </summary>
		private bool TryParseReportSection(String s, out ReportSection rsection)
		{
			rsection = ReportSection.Undefined;
			if (String.IsNullOrEmpty(s))
				return false;
			s = s.FastToLower();
			switch (s)
			{
				case "balance"        : rsection = ReportSection.Balance;        break;
				case "profitandloss"  : rsection = ReportSection.ProfitAndLoss;  break;
				case "cashflow"       : rsection = ReportSection.Cashflow;       break;
				case "capital"        : rsection = ReportSection.Capital;        break;
				case "ratios"         : rsection = ReportSection.Ratios;         break;
				case "default"        : rsection = ReportSection.Default;        break;
				case "summary"        : rsection = ReportSection.Summary;        break;
				default               : rsection = ReportSection.Undefined;      break;
			}
			return rsection != ReportSection.Undefined;
		}
		/// <summary>
		/// A leading f sets full and the rest is read as the kind, so "fq" asks for a full
		/// quarterly report. Empty, y, 4q and year give CalcYearly, a and acc give Accumulated, q
		/// and qtr give CalcQuarter, and any other text fails.
		/// </summary>
		private bool TryParsefinkind(String s0, out PeriodKind fink, out bool full)
		{
			String s = s0.FastToLower();
			full = false;
			if (s == (rx)(rx_i)@"^f")
			{
				full = true;
				s = rx.Post;
			}
			fink = PeriodKind.Accumulated;
			if (s == "" || s == "y" || s == "4q" || s == "year")
			{
				fink = PeriodKind.CalcYearly;
				return true;
			}
			if (s == "a" || s == "acc")
				return true;
			if (s == "q" || s == "qtr")
			{
				fink = PeriodKind.CalcQuarter;
				return true;
			}
			
			return false;
		}
		#endregion configuration
		
		public override void OnNotification(string msg)
		{
			// A new database day clears the field cache, reloads the day data and clears the loaded
			// reports, so stale figures are not served.
			if (msg == CoreResult.newAocdayDbNotify.ToString())
			{
				ClearCache();
				SADataProvider.Instance.Refresh();
				SAItemDataManager.Instance.Cleanup();
			}
			// The base handler runs for every message, after any cleanup.
			base.OnNotification(msg);
		}
	} // end class SACalcProvider
} // end namespace Lanralin.Core.Calculator
