/*
 * Loads a company list, branch codes and a quarter index table through a core server, then serves
 * per-company balance lookups from a cache that fills on first request. Initialize moves InitStat
 * from None through Initializing to Initialized. Company lookups return null, -1, MinValue, an
 * empty list or Undefined until that run completes. Each company's balance table is read in
 * descending Qtr, so row 0 is treated as the latest report. Refresh drops cached tables, resets
 * the state and reruns Initialize, and listeners are then told that loading finished and that data
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lanralin;

namespace Lanralin.Core
{
    public class SADataProvider
    {
        /// <summary>
        /// Progress of Initialize; Refresh sets it back to None so the next Initialize call runs
        /// again.
        /// </summary>
        public enum InitilizeStat
        {
            None,
            Initializing,
            Initialized
        }

        public InitilizeStat InitStat { get; private set; }
        /// <summary>
        /// IsValidCompanyId, GetCompanyId and GetBranch return their not-found value while this is
        /// false, including while a Refresh is reloading.
        /// </summary>
        public bool Initialized => InitStat == InitilizeStat.Initialized;

        /// <summary>
        /// Only the first call after construction or Refresh does any work; a later call, even one
        /// made while loading is still in progress, returns at once, so returning is no sign that
        /// data is loaded. A failed query does not stop the run, which still ends at Initialized;
        /// an exception that escapes leaves the state at Initializing, and later calls then return
        /// at once until Refresh.
        /// </summary>
        public void Initialize(ICoreServer serv)
        {
            lock (this)
            {
                // The check and the move to Initializing share one lock so two threads cannot both
                // pass; the loading itself runs outside the lock.
                if (InitStat != InitilizeStat.None)
                    return;

                InitStat = InitilizeStat.Initializing;
            }

            m_Serv = serv;
            RepBuilder.Initialize();
            // A null result leaves the companies table null, and IsValidCompanyId then rejects
            // every ID.
            m_CompaniesListTable = LoadTable("SELECT ID, Name, FullName, Anaf, IDbursa as Issuer, Kind FROM Client_Acompany ORDER BY Name");
            if (m_CompaniesListTable != null)
            {
                // Setting the key throws if ID values repeat.
                m_CompaniesListTable.PrimaryKey = new DataColumn[] { m_CompaniesListTable.Columns["ID"] };
            }

            DataTable branchTab = LoadTable("SELECT * FROM Client_Acompcat");

            if (null != branchTab)
            {
                // Setting this key throws if Code values repeat, so the Add below never meets a
                // duplicate code.
                branchTab.PrimaryKey = new DataColumn[] { branchTab.Columns["Code"] };
                // Replaced only when the branch query returns a table; otherwise the previous
                // dictionary, or null on a first run, is kept.
                m_Branches = new BranchDictionary();

                foreach (DataRow row in branchTab.Rows)
                {
                    int code = Convert.ToInt32(row["Code"]);
                    // Each branch is named from this table's Anaf column and keyed by Code, the
                    // value GetBranch reads from a company's Anaf column.
                    string name = Convert.ToString(row["Anaf"]);
                    m_Branches.Add(code, new Branch(code, name));
                }
            }

            CacheQuarterLinkAssets();

            lock (this)
            {
                // Set before listeners are notified so their callbacks already see Initialized as
                // true.
                InitStat = InitilizeStat.Initialized;
            }

            OnFinishInitialize();
        }

        /// <summary>
        /// Protected, so instances come from Instance or from a subclass.
        /// </summary>
        protected SADataProvider()
        {
        }

        /// <summary>
        /// Null and an already registered listener are ignored, so each listener is notified once
        /// per event.
        /// </summary>
        public void AddListener(ISADataProviderListener listener)
        {
            if (listener == null || m_Listeners.Contains(listener))
            {
                return;
            }

            m_Listeners.Add(listener);
        }

        public void RemoveListener(ISADataProviderListener listener)
        {
            if (listener == null || !m_Listeners.Contains(listener))
            {
                return;
            }

            m_Listeners.Remove(listener);
        }

        private void OnDBChanged()
        {
            for (int i = 0; i < m_Listeners.Count; i++)
            {
                m_Listeners[i].SAProviderDataChanged();
            }
        }

        /// <summary>
        /// Clears cached data and reloads it synchronously on the calling thread. Clearing the
        /// balance cache under its lock keeps it from changing while GetCompanyBalanceTable holds
        /// that lock. Resetting InitStat to None lets the Initialize call below pass its
        /// early-return check.
        /// </summary>
        internal void Refresh()
        {
            Lanralin.Logger.WriteVerbose("Refreshing Super-Analyst Data provider");

            // With this null, a failed companies query during the reload leaves no stale list
            // behind.
            m_CompaniesListTable = null;
            lock (m_CompanyBalancesTables)
            {
                m_CompanyBalancesTables.Clear();
            }

            lock (this)
            {
                InitStat = InitilizeStat.None;
            }

            Initialize(m_Serv);
        }

        /// <summary>
        /// Two passes: every listener first gets SAProviderFinishInitialize, then every listener
        /// gets SAProviderDataChanged.
        /// </summary>
        private void OnFinishInitialize()
        {
            for (int i = 0; i < m_Listeners.Count; i++)
            {
                m_Listeners[i].SAProviderFinishInitialize();
            }

            OnDBChanged();
        }

        /// <summary>
        /// Rebuilds the map from quarter date to rates, CPI and quarter number, and sets
        /// SysLastQuarter. The map is replaced before the query, so a failed query leaves an empty
        /// map rather than the previous one.
        /// </summary>
        private void CacheQuarterLinkAssets()
        {
            m_QuarterLinkAssets = new Dictionary<DateTime, QuarterLinkAssets>();
            DataTable dataTable = this.LoadTable("SELECT * FROM client_aqtrindx");
            if (dataTable == null)
            {
                return;
            }

            // One variable is reused for every row; a row is added only when all four numbers and
            // the date parse, so values left from a skipped row never reach the map.
            QuarterLinkAssets qlass = default(QuarterLinkAssets);
            try
            {
                foreach (DataRow row in dataTable.Rows)
                {
                    // A row with any unparsable field is skipped rather than failing the whole
                    // load.
                    if (!double.TryParse(row["CAD_rate"].ToString(), out qlass.CADRate))
                    {
                        continue;
                    }

                    if (!double.TryParse(row["Cpi"].ToString(), out qlass.Cpi))
                    {
                        continue;
                    }

                    if (!double.TryParse(row["Dollar_rate"].ToString(), out qlass.DollarRate))
                    {
                        continue;
                    }

                    if (!int.TryParse(row["Qtr"].ToString(), out qlass.Quarter))
                    {
                        continue;
                    }

                    if (!Lanralin.DateTimeParser.TryParseExact(row["Qtr_date"].ToString(), out DateTime qtrDate))
                    {
                        continue;
                    }

                    // A repeated Qtr_date makes Add throw; the catch below logs it, and the
                    // remaining rows and the SysLastQuarter update are skipped.
                    System.Diagnostics.Trace.Assert(!this.QuarterLinkAssets.ContainsKey(qtrDate));
                    this.QuarterLinkAssets.Add(qtrDate, qlass);                    
                }

                // The highest Qtr becomes the system's last quarter, whatever order the server
                // returns the rows in. An empty table leaves it as it was.
                if (int.TryParse(dataTable.Compute("MAX(Qtr)", "").ToString(), out int sysLastQ))
                {
                    this.SysLastQuarter = sysLastQ;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged, not rethrown, so Initialize goes on and still reaches
                // Initialized.
                Lanralin.Logger.WriteException(ex, "SADataProvider: fail to get CacheQuarterLinkAssets");
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException when the date has no entry, including every date after a
        /// failed quarter index load.
        /// </summary>
        public QuarterLinkAssets GetQuarterLinkAssets(DateTime qtrDate)
        {
            return this.QuarterLinkAssets[qtrDate];
        }

        /// <summary>
        /// Returns the cached table, loading it on first request; a failed load is not cached, so
        /// the next call queries again. The check and load run under the cache lock, so concurrent
        /// first requests for one company issue one query, while requests for other companies wait.
        /// </summary>
        public DataTable GetCompanyBalanceTable(int companyId)
        {
            if (!IsValidCompanyId(companyId))
            {
                return null;
            }

            lock (m_CompanyBalancesTables)
            {
                DataTable dataTable;
                if (!m_CompanyBalancesTables.TryGetValue(companyId, out dataTable))
                {
                    dataTable = UpdateCompanyTable(companyId);
                }
                return dataTable;                
            }
        }

        /// <summary>
        /// Must be called with m_CompanyBalancesTables locked, since it writes that dictionary.
        /// </summary>
        private DataTable UpdateCompanyTable(int companyId)
        {
            Lanralin.Logger.WriteVerbose("SADataProvider.GetCompanyBalanceTable() - start");
            // Descending Qtr puts the latest quarter in row 0, which GetLastQtrNumber,
            // GetLastQtrDate, GetReportKind, GetReportCurrency, GetCpiDate and GetBalDate rely on.
            DataTable dataTable = this.LoadTable(string.Format("SELECT * FROM vClient_abaln WHERE ID = {0} ORDER BY Qtr DESC", companyId));
            if (dataTable == null)
            {
                Lanralin.Logger.WriteError("SADataProvider.GetCompanyBalanceTable() - returned null for {0}", companyId);
                return null;
            }

            m_CompanyBalancesTables[companyId] = dataTable;
            Lanralin.Logger.WriteVerbose("SADataProvider.GetCompanyBalanceTable() - end");
            return dataTable;
        }

        /// <summary>
        /// MinValue, an unknown company or an empty table give false, as do select errors, which
        /// are swallowed. Only the first row with the matching date is checked.
        /// </summary>
        public bool IsPartBalanceReport(int companyId, DateTime balanceDate)
        {
            if (balanceDate == DateTime.MinValue)
            {
                return false;
            }

            DataTable companyBalanceTable = GetCompanyBalanceTable(companyId);
            if (companyBalanceTable == null || companyBalanceTable.Rows.Count == 0)
            {
                return false;
            }

            try
            {
                // The date is compared as day/month/year text; with a '/' date separator, 31 March
                // 2020 gives the filter Date_balance = '31/03/2020'.
                string selectStatement = string.Format("Date_balance = '{0}'", balanceDate.ToString("dd/MM/yyyy"));
                DataRow[] rows = companyBalanceTable.Select(selectStatement);
                if (rows.Length > 0)
                {
                    // The same Comments marker that GetLastQtrNumber and GetLastQtrDate skip when
                    // fullRepsOnly is true.
                    return rows[0]["Comments"].ToString() == "מוזן חלקית";
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Returns the Date_balance of the first row whose qtr equals the given number, or MinValue
        /// for a negative number, an unknown company, no match or an unparsable date.
        /// </summary>
        public DateTime GetCompanyQtrDate(int companyId, int qtr)
        {
            if (qtr < 0)
                return DateTime.MinValue;

            DataTable companyBalanceTable = GetCompanyBalanceTable(companyId);
            if (companyBalanceTable == null || companyBalanceTable.Rows.Count == 0)
            {
                return DateTime.MinValue;
            }

            try
            {
                string selectStatement = "qtr = " + qtr;
                DataRow[] rows = companyBalanceTable.Select(selectStatement);
                if (rows.Length > 0 && Lanralin.DateTimeParser.TryParseExact(rows[0]["Date_balance"].ToString(), out DateTime dt))
                {
                    return dt;
                }
            }
            catch
            {
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Rows come in descending Qtr, so the first row that passes the filter and parses gives
        /// the latest quarter. With fullRepsOnly, marker rows are skipped: rows Qtr 163 (marker)
        /// and 162 give 162, or 163 without the flag. Returns -1 when no row qualifies.
        /// </summary>
        public int GetLastQtrNumber(int companyId, bool fullRepsOnly)
        {
            DataTable companyBalanceTable = GetCompanyBalanceTable(companyId);
            if (companyBalanceTable == null || companyBalanceTable.Rows.Count == 0)
            {
                return -1;
            }

            for (int i = 0; i < companyBalanceTable.Rows.Count; i++)
            {
                try
                {
                    DataRow row = companyBalanceTable.Rows[i];
                    if (fullRepsOnly)
                    {
                        if (row["Comments"].ToString() == "מוזן חלקית")
                            continue;
                    }

                    // A row whose Qtr does not parse is passed over and the search continues down
                    // the list.
                    if (int.TryParse(companyBalanceTable.Rows[i]["Qtr"].ToString(), out int qtr))
                    {
                        return qtr;
                    }
                }
                catch
                {
                }
            }

            return -1;            
        }

        /// <summary>
        /// Same walk as GetLastQtrNumber, returning the first parsable Date_balance instead of Qtr,
        /// or MinValue.
        /// </summary>
        public DateTime GetLastQtrDate(int companyId, bool fullRepsOnly)
        {
            DataTable companyBalanceTable = GetCompanyBalanceTable(companyId);
            if (companyBalanceTable == null || companyBalanceTable.Rows.Count == 0)
            {
                return DateTime.MinValue;
            }

            for (int i = 0; i < companyBalanceTable.Rows.Count; i++)
            {
                try
                {
                    DataRow row = companyBalanceTable.Rows[i];
                    if (fullRepsOnly)
                    {
                        if (row["Comments"].ToString() == "מוזן חלקית")
                            continue;
                    }

                    if (Lanralin.DateTimeParser.TryParseExact(row["Date_balance"].ToString(), out DateTime dt2))
                    {
                        return dt2;
                    }
                }
                catch
                {
                }
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// The query's error message is discarded; callers treat a null table as failure.
        /// </summary>
        private DataTable LoadTable(string selectStatement)
        {
            string errorMessage;
            return LanralinDayQueryClient.ExecuteQuery(m_Serv, selectStatement, out errorMessage);
        }
        
        /// <summary>
        /// An unknown company gives an empty list, but a known company with no balance rows gives
        /// null, so callers must handle both.
        /// </summary>
        public List<ReportSection> GetAvailableReportSections(int companyId)
        {
            if (!IsValidCompanyId(companyId))
            {
                // Return a new list.
                return new List<ReportSection>();
            }

            DataTable companyABalanceTable = GetCompanyBalanceTable(companyId);
            if (companyABalanceTable == null || companyABalanceTable.Rows.Count == 0)
            {
                return null;
            }

            return RepBuilder.GetAvailableReportSections(companyABalanceTable);
        }

        /// <summary>
        /// Reads Comp_kind from row 0; a value that is not exactly one character makes char.Parse
        /// throw, which is logged and gives Undefined, as does a character SaConvert.ToReportKind
        /// does not map.
        /// </summary>
        public ReportKind GetReportKind(int companyId)
        {
            if (!IsValidCompanyId(companyId))
            {
                // Return default value (undefined).
                return ReportKind.Undefined;
            }

            DataTable companyBalanceTable = GetCompanyBalanceTable(companyId);
            if (companyBalanceTable == null || companyBalanceTable.Rows.Count == 0)
            {
                return ReportKind.Undefined;
            }

            ReportKind reportKind;
            try
            {
                reportKind = SaConvert.ToReportKind(char.Parse(companyBalanceTable.Rows[0]["Comp_kind"].ToString()));
            }
            catch
            {
                reportKind = ReportKind.Undefined;
                Lanralin.Logger.WriteError("SADataProvider: fail to parse ReportKind value");
            }

            return reportKind;
        }

        /// <summary>
        /// Ratios and Summary are filled from a separate per-quarter table and the mapping returned
        /// with it. For Ratios, the CalcQuarter or CalcYearly conversion is applied to that
        /// per-quarter table before filling; Summary gets it unconverted, with periodKind passed
        /// along. Other sections have the conversion applied to the section table itself, and any
        /// other periodKind leaves the data as built.
        /// </summary>
        public DataTable GetReportSection(DataTable currentCompanyABalTable, ReportSection repSection, PeriodKind periodKind)
        {
            DataTable repSectionTab;

            if (currentCompanyABalTable == null)
            {
                return null;
            }

            repSectionTab = RepBuilder.GetReportSectionTable(repSection, currentCompanyABalTable);

            if (repSection == ReportSection.Ratios || repSection == ReportSection.Summary)
            {
                Dictionary<string, int> quartersMapping = null;
                DataTable quartersBalTable = RepBuilder.GetQuartesCompBalTable(currentCompanyABalTable, out quartersMapping);
                
                if (repSection == ReportSection.Ratios)
                {
                    if (periodKind == PeriodKind.CalcQuarter)
                    {
                        quartersBalTable = RepBuilder.CalcQuarterdata(quartersBalTable);
                    }
                    else if (periodKind == PeriodKind.CalcYearly)
                    {
                        quartersBalTable = RepBuilder.Calc4Quartersdata(quartersBalTable);
                    }

                    repSectionTab = RepBuilder.FillRatiosValues(repSectionTab, quartersBalTable, quartersMapping, periodKind);
                }
                else
                {
                    repSectionTab = RepBuilder.FillSummaryValues(repSectionTab, quartersBalTable, quartersMapping, periodKind);
                }

                return repSectionTab;
            }

            if (periodKind == PeriodKind.CalcQuarter)
            {
                repSectionTab = RepBuilder.CalcQuarterdata(repSectionTab);
            }
            else if (periodKind == PeriodKind.CalcYearly)
            {
                repSectionTab = RepBuilder.Calc4Quartersdata(repSectionTab);
            }

            return repSectionTab;
        }

        /// <summary>
        /// A null table gives NIS. Row 0 is read inside the try, so an empty table or a name
        /// Enum.Parse does not recognize also falls back to NIS, with an error logged.
        /// </summary>
        internal Currency GetReportCurrency(int companyId)
        {
            DataTable companyBalanceTable = GetCompanyBalanceTable(companyId);
            if (companyBalanceTable == null)
                return Currency.NIS;
            
            Currency currency;
            try
            {
                currency = (Currency)Enum.Parse(typeof(Currency), companyBalanceTable.Rows[0]["Currency"].ToString());
            }
            catch
            {
                currency = Currency.NIS;
                Lanralin.Logger.WriteError("SADataProvider: fail to parse ReportCurrency value");
            }

            return currency;
        }

        /// <summary>
        /// Date_CPI of row 0, the latest quarter; MinValue when the table is missing or empty, or
        /// when the value does not parse, the last case being logged.
        /// </summary>
        internal DateTime GetCpiDate(int companyId)
        {
            DataTable companyBalanceTable = GetCompanyBalanceTable(companyId);
            if (companyBalanceTable == null || companyBalanceTable.Rows.Count == 0)
                return DateTime.MinValue;

            if (!Lanralin.DateTimeParser.TryParseExact(companyBalanceTable.Rows[0]["Date_CPI"].ToString(), out DateTime date))
            {
                date = DateTime.MinValue;
                Lanralin.Logger.WriteError("SADataProvider: fail to parse CpiDate value");
            }

            return date;
        }

        /// <summary>
        /// Same as GetCpiDate, reading Date_balance.
        /// </summary>
        internal DateTime GetBalDate(int companyId)
        {
            DataTable companyBalanceTable = GetCompanyBalanceTable(companyId);
            if (companyBalanceTable == null || companyBalanceTable.Rows.Count == 0)
                return DateTime.MinValue;

            if (!Lanralin.DateTimeParser.TryParseExact(companyBalanceTable.Rows[0]["Date_balance"].ToString(), out DateTime date))
            {
                date = DateTime.MinValue;
                Lanralin.Logger.WriteError("SADataProvider: fail to parse BalDate value");
            }

            return date;
        }
        
        /// <summary>
        /// Returns null for an unknown ID or before initialization; IsValidCompanyId uses the same
        /// ID filter, so the throw below is reached only if the company list changes in between.
        /// </summary>
        public string GetCompanyName(int companyId)
        {
            if (!IsValidCompanyId(companyId))
            {
                return null;
            }

            DataRow[] rows = CompaniesTable.Select(string.Format("ID = {0}", companyId));
            if (rows.Length < 1)
            {
                throw new AceException(string.Format("You have specified a bad company ID: {0}", companyId));
            }

            return rows[0]["Name"].ToString();
        }

        /// <summary>
        /// Same lookup as GetCompanyName, returning FullName.
        /// </summary>
        public string GetCompanyFullName(int companyId)
        {
            if (!IsValidCompanyId(companyId))
            {
                return null;
            }

            DataRow[] rows = CompaniesTable.Select(string.Format("ID = {0}", companyId));
            if (rows.Length < 1)
            {
                throw new AceException(string.Format("You have specified a bad company ID: {0}", companyId));
            }

            return rows[0]["FullName"].ToString();
        }

        /// <summary>
        /// Matches on Issuer, the IDbursa column renamed in the companies query. Returns the ID of
        /// the first match, or -1 before initialization, on no match, an unparsable ID or any
        /// exception.
        /// </summary>
        public int GetCompanyId(int issuerId)
        {
            if (!Initialized || CompaniesTable == null)
            {
                return -1;
            }

            try
            {
                DataRow[] rows = this.CompaniesTable.Select(string.Format("Issuer = {0}", issuerId));
                if (rows.Length < 1)
                {
                    return -1;
                }

                if (!int.TryParse(rows[0]["ID"].ToString(), out int result))
                {
                    return -1;
                }

                return result;
            }
            catch
            {
                return -1;
            }            
        }

        /// <summary>
        /// Reads the company's Anaf value and looks it up in Branches. Returns null before
        /// initialization or for an unknown company; an Anaf code with no branch makes the indexer
        /// throw KeyNotFoundException.
        /// </summary>
        public Branch GetBranch(int companyId)
        {
            if (!Initialized || CompaniesTable == null)
            {
                return null;
            }

            DataRow[] rows = this.CompaniesTable.Select(string.Format("ID = {0}", companyId));
            if (rows == null || rows.Length < 1)
            {
                return null;
            }

            int num = Convert.ToInt32(rows[0]["Anaf"]);
            return this.Branches[num];
        }

        /// <summary>
        /// False until Initialize finishes, while a Refresh is reloading, and for an ID with no row
        /// in the companies table; most public company lookups call this first.
        /// </summary>
        public bool IsValidCompanyId(int companyId)
        {
            if (!Initialized || CompaniesTable == null)
            {
                return false;
            }

            DataRow[] rows = CompaniesTable.Select(string.Format("ID = {0}", companyId));
            if (rows.Length < 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the scalar result and discards the error message, in the same way LoadTable
        /// wraps ExecuteQuery.
        /// </summary>
        private object ExecuteScalar(string query)
        {
            string errorMessage;
            return LanralinDayQueryClient.ExecuteScalar(m_Serv, query, out errorMessage);
        }

        /// <summary>
        /// Lazy creation under a lock, so concurrent first access creates one instance.
        /// </summary>
        public static SADataProvider Instance
        {
            get
            {
                lock (m_SyncLock)
                {
                    if (m_Instance == null)
                    {
                        m_Instance = new SADataProvider();
                    }
                }

                return m_Instance;
            }
        }

        /// <summary>
        /// Created on first access, without locking; Initialize calls its Initialize on every run,
        /// including each Refresh.
        /// </summary>
        public ReportBuilder RepBuilder
        {
            get
            {
                if (m_RepBuilder == null)
                {
                    m_RepBuilder = new ReportBuilder();
                }

                return m_RepBuilder;
            }
        }

        public DataTable CompaniesTable
        {
            get
            {
                return this.m_CompaniesListTable;
            }
        }

        /// <summary>
        /// Null until a branch query succeeds; keyed by Code.
        /// </summary>
        public BranchDictionary Branches
        {
            get
            {
                return this.m_Branches;
            }
        }

        /// <summary>
        /// Set by CacheQuarterLinkAssets to the highest Qtr in the quarter index; 0 until then, and
        /// the public setter lets callers override it.
        /// </summary>
        public int SysLastQuarter
        {
            get
            {
                return this.m_SysLastQuarter;
            }
            set
            {
                this.m_SysLastQuarter = value;
            }
        }

        /// <summary>
        /// Keyed by Qtr_date; replaced on every Initialize run.
        /// </summary>
        private Dictionary<DateTime, QuarterLinkAssets> QuarterLinkAssets
        {
            get
            {
                return this.m_QuarterLinkAssets;
            }
        }

        private static SADataProvider m_Instance = null;

        /// <summary>
        /// Guards only creation of the single instance; InitStat uses lock(this), and balance
        /// tables are guarded by locking their dictionary.
        /// </summary>
        private static object m_SyncLock = new object();
        private ReportBuilder m_RepBuilder;

        private ICoreServer m_Serv;
        private DataTable m_CompaniesListTable;

        private BranchDictionary m_Branches;

        /// <summary>
        /// Balance tables by company ID, filled by UpdateCompanyTable and cleared by Refresh, both
        /// under a lock on this dictionary.
        /// </summary>
        private Dictionary<int, DataTable> m_CompanyBalancesTables = new Dictionary<int, DataTable>();

        /// <summary>
        /// Iterated by index in registration order by both notification methods.
        /// </summary>
        private List<ISADataProviderListener> m_Listeners = new List<ISADataProviderListener>();

        private Dictionary<DateTime, QuarterLinkAssets> m_QuarterLinkAssets;

        private int m_SysLastQuarter;
    }
}
