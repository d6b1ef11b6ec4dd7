/*
 * Turns a company's balance table, with one row per reporting date and one column per field, into
 * display tables. Each display row is a field and each month column is named in MM/yy form. It
 * also derives quarterly, trailing four-quarter, ratio and summary values from those tables.
 * Initialize must run first to load the field definitions and field hierarchy from XML into the
 * two fields every builder reads. GetQuartesCompBalTable returns an all-fields table plus a map
 * from lower-cased field symbol to row index, and FillRatiosValues and FillSummaryValues pull
 * their operands from that table through the map.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Lanralin.Misc;

namespace Lanralin.Core
{
    /// <summary>
    /// will build report data from balance table from database,
    /// by filling the SA fields and quarterization
    /// </summary>
    public class ReportBuilder
    {
         /// <summary>
         /// Field definitions keyed by field symbol. The object is empty until Initialize loads
         /// SAFields.xml, and every caption, format and field-flag lookup goes through it.
         /// </summary>
         FldFile m_ReportFields = new FldFile();
         /// <summary>
         /// Section layouts per report kind. The object is empty until Initialize loads
         /// FieldsHierarchy.xml; GetAvailableReportSections and GetReportSection take their section
         /// lists and field order from it.
         /// </summary>
         FldHierFile m_ReportFieldsHierarchy = new FldHierFile();

        
        /// <summary>
        /// constructor. 
        /// </summary>
        public ReportBuilder()
        {
            Initialized = false;
        }
        /// <summary>
        /// True only after both XML files have loaded without an exception; only Initialize sets it
        /// to true.
        /// </summary>
        public		bool	Initialized{get; private set;	} 
        /// <summary>
        /// initializes the ReportBuilder
        /// </summary>
        public void Initialize()
        {
            // A second call after a success does nothing, so the files are read once. After a
            // failure the flag stays false and the next call tries again.
            if (Initialized)
                return;
            // Both configuration files are read from a SuperAnalyst folder under the application
            // data path supplied by AceFile.Instance.
            string appData = Path.Combine( AceFile.Instance.AceAppData,"SuperAnalyst");
            var fieldFile = Path.Combine(appData, "SAFields.xml");
            var hierarchyFile = Path.Combine(appData, "FieldsHierarchy.xml");
            try
            {
				m_ReportFields		.LoadFromXml(fieldFile);
                m_ReportFieldsHierarchy.LoadFromXml(hierarchyFile);
                // Set only after both loads return, so a failure in either leaves the builder
                // marked uninitialized.
                Initialized = true;
            }
            catch(Exception e)
            {
                // Any load failure is rethrown as AceException with the original as its inner
                // exception, so callers handle one exception type.
                throw new AceException("ReportBuilder constructor failed (configuration file/s is/are missing). It will prevent you from using the FinantialReport control.", e);
            }
        }
        /// <summary>
        /// a list of the fields of the SA Report
        /// </summary>
        internal FldFile ReportFields
        {
            // Returns the loaded instance itself, so callers share the same definitions the
            // builder uses.
            get{ return m_ReportFields;}
        }
        /// <summary>
        /// a list of the fields of the SA Report with hierarchical dependency
        /// </summary>
        internal FldHierFile ReportFieldsHierarchy
        {
            get{ return m_ReportFieldsHierarchy;}
        }

        /// <summary>
        /// get the available report sections to be displayed
        /// </summary>
        /// <returns></returns>
        public List<ReportSection> GetAvailableReportSections(DataTable curCompABalTable)
        {
            // An empty balance table has no kind and no sections. char.Parse throws unless
            // Comp_kind is exactly one character.
            if (curCompABalTable.Rows.Count < 1)
                return new List<ReportSection>();
            var repKind = SaConvert.ToReportKind(char.Parse(curCompABalTable.Rows[0]["Comp_kind"].ToString()));
            // The section list depends only on the kind read from the first row; Comp_kind in the
            // other rows is never read.
            return m_ReportFieldsHierarchy.GetAvailableReportSections(repKind);
        }
        

        /// <summary>
        /// get report section, shown in the Report form, by concatenating of the three tables.  
        /// </summary>
        /// <remarks>
        /// if base field doesn't appear in hierarchy table, its sub fields will appear with them
        /// </remarks>
        /// <param name="repSection"></param>
        /// <param name="curCompABalTable"></param>
        /// <returns></returns>
        public DataTable GetReportSection(ReportSection repSection, DataTable curCompABalTable)
        {
            // Six fixed columns come first, then one string column per balance row whose
            // Date_balance parses.
            var table = new DataTable();

            table.Columns.Add("fieldSymbol", typeof(string));
            table.Columns.Add("title", typeof(string));
            table.Columns.Add("depth", typeof(int));
            table.Columns.Add("FieldProperties", typeof(DPField));
            table.Columns.Add("ValFormatter", typeof(Formatter));
            table.Columns.Add("PercFormatter", typeof(Formatter));
            // With no balance rows the caller still gets the fixed columns, with no month columns
            // and no field rows.
            if (curCompABalTable.Rows.Count < 1)
                return table;
            // The kind comes from the first row only and decides which fields the hierarchy
            // returns for the section.
            var repKind = SaConvert.ToReportKind(char.Parse(curCompABalTable.Rows[0]["Comp_kind"].ToString()));
            
            // A Date_balance in March 2021 yields a column named 03/21. Two rows in the same month
            // give the same name, and Columns.Add then throws DuplicateNameException. Rows whose
            // date does not parse get no column.
            foreach (DataRow r in curCompABalTable.Rows)
            {
                var col = new DataColumn();
                col.DataType = System.Type.GetType("System.String");
                DateTime tmpdate;
                if (DateTimeParser.TryParseExact(r["Date_balance"].ToString(), out tmpdate))
                {
                    col.ColumnName = tmpdate.ToString("MM/yy");
                    table.Columns.Add(col);
                }
            }


            // Field order and depth come from the hierarchy entry for this kind and section, and
            // each entry becomes one output row in that order.
            ListOfFields repList = m_ReportFieldsHierarchy.GetReportSectionFields(repKind, repSection);


            foreach (var fldView in repList)
            {
                DataRow row = table.NewRow();
                // The symbol is stored lower-cased, while the lookups below use FieldName as
                // written.
                row["fieldSymbol"]= fldView.FieldName.ToLower();
                string title;
                // A null or empty caption override falls back to the caption in the field
                // definitions.
                if (string.IsNullOrEmpty(fldView.CaptionOverrideValue))
                    title = m_ReportFields.Fields[fldView.FieldName].Caption;
                else
                    title = fldView.CaptionOverrideValue ;
                // A null caption stays null and skips the rewrite.
                if (title != null)
                    title += (rx)@"\^" / " ";
                row["title"]= title;
                // The hierarchy depth is stored as given; GetReportSectionTable's layout has no
                // such column.
                row["depth"]= fldView.Depth;
                row["FieldProperties"]= m_ReportFields.Fields[fldView.FieldName];
                // Both formatters are looked up in SAFormatters.Dictionary by the field's
                // value-format and percent-format keys.
                row["ValFormatter"] = SAFormatters.Dictionary[m_ReportFields.Fields[fldView.FieldName].ValFmt];
                row["PercFormatter"] = SAFormatters.Dictionary[m_ReportFields.Fields[fldView.FieldName].PercFmt];

                // Only balance fields get month values; rows for other fields keep null month
                // cells.
                if (m_ReportFields.Fields[fldView.FieldName].IsBalField)
                {
                    foreach (DataRow r in curCompABalTable.Rows)
                    {
                        try
                        {
                            DateTime tmpdate;
                            // Rows whose date does not parse are skipped here, as they were when
                            // the columns were made, so every cell name written exists.
                            if (!DateTimeParser.TryParseExact(r["Date_balance"].ToString(), out tmpdate))
                                continue;
                            // When the balance table has no column for this field, the month cell
                            // gets an empty string instead of a value.
                            object val = "";
                            if (curCompABalTable.Columns.Contains(fldView.FieldName))
                                val = r[fldView.FieldName];
                            // An exception while filling one cell is swallowed, leaving that month
                            // blank and moving on to the next balance row.
                            row[tmpdate.ToString("MM/yy")] = val;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                
                table.Rows.Add(row);
            }


            return table;
        }
        /// <summary>
        ///  does  <see cref="GetReportSection"/>, but uses a generic DPFieldList instead of fixed lists. 
        /// </summary>
        /// <param name="repSection"></param>
        /// <param name="curCompABalTable"></param>
        /// <returns></returns>
        public DataTable GetReportSectionTable(ReportSection repSection, DataTable curCompABalTable)
        {
            // An Undefined section returns null rather than an empty table, so callers must test
            // for null.
            if( repSection == ReportSection.Undefined)
                return null;
            // Same layout as GetReportSection, but without the depth column.
            var table = new DataTable();

            table.Columns.Add("fieldSymbol", typeof(string));
            table.Columns.Add("title", typeof(string));
            table.Columns.Add("FieldProperties", typeof(DPField));
            table.Columns.Add("ValFormatter", typeof(Formatter));
            table.Columns.Add("PercFormatter", typeof(Formatter));

            if (curCompABalTable.Rows.Count < 1)
                return table;
            var repKind = SaConvert.ToReportKind(char.Parse(curCompABalTable.Rows[0]["Comp_kind"].ToString()));
            // The kind's string form is compared below with each field's CompKind.
            var repKindStr = repKind.ToString(); 

            foreach (DataRow r in curCompABalTable.Rows)
            {
                var col = new DataColumn();
                col.DataType = Type.GetType("System.String");
                DateTime tmpdate;
                if (DateTimeParser.TryParseExact(r["Date_balance"].ToString(), out tmpdate))
                {
                    col.ColumnName = tmpdate.ToString("MM/yy");
                    table.Columns.Add(col);
                }
            }

            // Fields come from section lists inside the field definitions, not from the hierarchy.
            // The report kind therefore decides only which rows get values, not which rows appear.
            DPFieldList flist = m_ReportFields.ReportSectionFields.GetSectionFields( repSection);
            foreach (var fld in flist)
            {
                DataRow row = table.NewRow();
                // DBField, not FieldName, names the balance-table column for these fields.
                row["fieldSymbol"] = fld.DBField.ToLower();
                var title = fld.Caption;
                if (title != null)
                    title += (rx)@"\^" / " ";
                row["title"] = title;
                row["FieldProperties"] = fld;
                row["ValFormatter"] = SAFormatters.Dictionary[fld.ValFmt];
                row["PercFormatter"] = SAFormatters.Dictionary[fld.PercFmt];

                // A field with no CompKind applies to every kind. Otherwise its month cells are
                // filled only when CompKind passes the comparison with the kind string, and they
                // hold empty strings when it fails.
                var isFieldRelevant = string.IsNullOrEmpty(fld.CompKind) || fld.CompKind == (rx)(rx_i)repKindStr;
                
                if (fld.IsBalField)
                {
                    foreach (DataRow r in curCompABalTable.Rows)
                    {
                        try
                        {
                            DateTime tmpdate;
                            if (!DateTimeParser.TryParseExact(r["Date_balance"].ToString(), out tmpdate))
                                continue;
                            object val = "";
                            // Both conditions must hold; a relevant field whose column is missing
                            // from the balance table also shows an empty string.
                            if (isFieldRelevant && curCompABalTable.Columns.Contains(fld.DBField))
                                val = r[fld.DBField];
                            row[tmpdate.ToString("MM/yy")] = val;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                table.Rows.Add(row);
            }


            return table;
        }
        /// <summary>
        /// calculates the quarterizated data: the difference of the value 
        /// of the current quarter and the previous (if exists). 
        /// </summary>
        /// <param name="quartersTable"></param>
        /// <returns></returns>
        public DataTable CalcQuarterdata(DataTable quartersTable)
        {
            // The result copies the input's column names and types but none of its rows, and the
            // input table is left unchanged.
            var tbl = new DataTable();
            foreach (DataColumn col in quartersTable.Columns)
            {
                tbl.Columns.Add(new DataColumn(col.ColumnName, col.DataType));
            }

            foreach (DataRow r in quartersTable.Rows)
            {
                var newRow = tbl.NewRow();

                // These as-casts yield null for DBNull or for a value of another type, and a null
                // sends the whole row down the copy path.
                var fld = r["FieldProperties"] as DPField;
                var valFormatter = r["ValFormatter"] as Formatter;
                foreach (DataColumn col in quartersTable.Columns)
                {
                    var curCol = col.ColumnName;
                    // Only accumulated fields whose value formatter reports double are turned into
                    // differences. Every other row, including its FieldProperties and formatter
                    // cells, is copied as is.
                    if (fld==null || valFormatter==null || !fld.IsAccField || valFormatter.GetDataType() != typeof(double))
                        newRow[col.ColumnName] = r[col.ColumnName];
                    else
                    {
                        // Columns that fail the month-column test, such as fieldSymbol or title,
                        // are copied unchanged.
                        if( curCol != (rx)@"^(\d+)/(\d+)$") // mm/yy pattern
                            newRow[col.ColumnName] = r[col.ColumnName];
                        else
                        {
                            // The month is parsed to a number, while the year stays as text so it
                            // can be reused in the previous column's name.
                            int m = int.Parse( rx.D1 );
                            var y = rx.D2;
                            // Month 3 is the first quarter, whose accumulated value already is the
                            // quarter value, so it is copied.
                            if (m==3)
                                newRow[col.ColumnName] = r[col.ColumnName];
                            else
                            {
                                // The previous quarter's name is built as 0 followed by m-3. So
                                // 06/21 looks up 03/21, 09/21 looks up 06/21, and 12/21 looks up
                                // 09/21.
                                m -= 3;
                                var prevMonthCol = string.Format("0{0}/{1}", m, y);
                                // If the earlier quarter has no column, the cell becomes an empty
                                // string rather than keeping the accumulated value.
                                if (quartersTable.Columns.IndexOf(prevMonthCol) < 0)
                                    newRow[col.ColumnName] = "";
                                else 
                                {
                                    var curVal = Lanralin.Misc.Misc.ConvertToDouble(r[col.ColumnName]);
                                    var prevVal = Lanralin.Misc.Misc.ConvertToDouble(r[prevMonthCol]);
                                    object calcVal = "";
                                    // Example: with 06/21 = 50 and 03/21 = 20, 06/21 becomes 30.
                                    // If either value converts to NaN, the cell gets an empty
                                    // string.
                                    if (!double.IsNaN(curVal) && !double.IsNaN(prevVal))
                                        calcVal = curVal - prevVal;
                                    newRow[col.ColumnName] = calcVal;
                                }
                            }
                        }
                    }
                }
                tbl.Rows.Add(newRow);
            }
            
            return tbl;
        }

        /// <summary>
        /// calculates the quarterizated data: the difference of the value 
        /// of the current quarter and quarterized value in the last year. 
        /// </summary>
        /// <param name="quartersTable"></param>
        /// <returns></returns>
        public DataTable Calc4Quartersdata(DataTable quartersTable)
        {
            // Columns are copied as in CalcQuarterdata, and the input table is not modified.
            var tbl = new DataTable();
            foreach (DataColumn col in quartersTable.Columns)
            {
                tbl.Columns.Add(new DataColumn(col.ColumnName, col.DataType));
            }

            foreach (DataRow r in quartersTable.Rows)
            {
                var newRow = tbl.NewRow();

                var fld = r["FieldProperties"] as DPField;
                var valFormatter = r["ValFormatter"] as Formatter;
                foreach (DataColumn col in quartersTable.Columns)
                {
                    var curCol = col.ColumnName;
                    // Same filter as CalcQuarterdata: only accumulated, double-valued fields are
                    // recomputed and every other row is copied.
                    if (fld == null || valFormatter == null || !fld.IsAccField || valFormatter.GetDataType() != typeof(double))
                    {newRow[col.ColumnName] = r[col.ColumnName];continue;}


                    if (curCol != (rx)@"^(\d+)/(\d+)$")
                    {newRow[col.ColumnName] = r[col.ColumnName]; continue;}


                    var curVal = Lanralin.Misc.Misc.ConvertToDouble(r[col.ColumnName]);
                    // A current value that does not convert becomes DBNull here, where
                    // CalcQuarterdata writes an empty string.
                    if( double.IsNaN(curVal) )
                        {newRow[col.ColumnName] = DBNull.Value; continue;}


                    int m = int.Parse(rx.D1);
                    string yStr = rx.D2;
                    int y = int.Parse(yStr);

                    // December already accumulates the whole year, so it is copied.
                    if (m == 12)
                    {newRow[col.ColumnName] = r[col.ColumnName]; continue;}

                    // The year steps back as two digits: 21 becomes 20, and 5 becomes 4, which is
                    // padded to 04 to match the MM/yy column names.
                    y--;
                    yStr = y.ToString();
                    if (y < 10)
                        yStr = "0" + yStr;

                    // Same month last year, built with a leading zero, which fits months 3, 6 and
                    // 9.
                    var lastMonthCol = string.Format("0{0}/{1}", m, yStr);
                    var lastYearDec = string.Format("12/{0}", yStr);

                    var lastYearDecValue = double.NaN;
                    var lastYearMomValue = double.NaN;
                    if (quartersTable.Columns.IndexOf(lastYearDec) >= 0)
                        lastYearDecValue = Lanralin.Misc.Misc.ConvertToDouble(r[lastYearDec]);
                    if (quartersTable.Columns.IndexOf(lastMonthCol) >= 0)
                        lastYearMomValue = Lanralin.Misc.Misc.ConvertToDouble(r[lastMonthCol]);
                    // If either of last year's columns is missing or its value is NaN, the cell
                    // becomes DBNull.
                    if (double.IsNaN(lastYearDecValue) || double.IsNaN(lastYearMomValue))
                        {newRow[col.ColumnName] = DBNull.Value; continue;}

                    // The result is this year's year-to-date plus the part of last year after the
                    // same month. With 06/21 = 40, 12/20 = 100 and 06/20 = 45, the cell becomes 40
                    // + (100 - 45) = 95.
                    double calcVal = lastYearDecValue - lastYearMomValue;
                    newRow[col.ColumnName] = curVal + calcVal;
                }

                tbl.Rows.Add(newRow);
            }

            return tbl;
        }

        /// <summary>
        /// picks the balance fields from the balance table.
        /// the function adds some columns (quarters) with format pattern mm/YY.
        /// each row of the result table represents a balance field item.
        /// </summary>
        /// <remarks>
        /// this function is called ahead of any calculation (eg quarterization). before it is called, the 
        /// fields of the report must be defined (SAFields.xml)   
        /// </remarks>
        /// <returns>the fields result table</returns>
        public DataTable GetQuartesCompBalTable(DataTable curCompABalTable, out Dictionary<string,int> rowNameToIndex)
        {
            // step 1: create a table with structure, default values and columns of report fields and quarters
            var resTbl = new DataTable();
            // Two fixed columns come first, then one string column per parsed date, with the same
            // naming and duplicate-month rule as the section builders.
            resTbl.Columns.Add("FieldProperties", typeof(DPField));
            resTbl.Columns.Add("ValFormatter", typeof(Formatter));
            foreach (DataRow r in curCompABalTable.Rows)
            {
                var col = new DataColumn();
                col.DataType = Type.GetType("System.String");
                DateTime tmpdate;
                if (DateTimeParser.TryParseExact(r["Date_balance"].ToString(), out tmpdate))
                {
                    col.ColumnName = tmpdate.ToString("MM/yy");
                    resTbl.Columns.Add(col);
                }
            }

            // step 2: fill the default table with comp values 
            rowNameToIndex = new Dictionary<string, int>();
            if( curCompABalTable != null)
            {
                foreach (DataColumn col in curCompABalTable.Columns)
                {
                    var newRow = resTbl.NewRow();
                    var sym = col.ColumnName;
                    // Date_balance supplies the column names, so it never becomes a field row.
                    if( sym == "Date_balance")
                        continue;
                    DPField fld = null;
                    // Balance columns with no field definition are dropped. Only defined fields
                    // become rows and map entries.
                    if (!m_ReportFields.Fields.TryGetValue(sym, out fld))
                        continue;
                    newRow["FieldProperties"] = fld;
                    if (fld != null)
                    {
                        Formatter valFormatter = null;
                        // An unknown ValFmt leaves ValFormatter as DBNull. That later casts to
                        // null, so the quarter calculations copy the row as is.
                        if (SAFormatters.Dictionary.TryGetValue(fld.ValFmt, out valFormatter))
                            newRow["ValFormatter"] = valFormatter;
                    }


                    foreach (DataRow r in curCompABalTable.Rows)
                    {
                        try
                        {
                            DateTime tmpdate;
                            if (!DateTimeParser.TryParseExact(r["Date_balance"].ToString(), out tmpdate))
                                continue;
                            // Each parsed date receives the raw balance value, including DBNull.
                            object val = r[sym];
                            newRow[tmpdate.ToString("MM/yy")] = val;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    resTbl.Rows.Add(newRow);
                    // The key is the lower-cased symbol and the value is the row's position in
                    // resTbl, and the ratio and summary fillers find operands through it. Rows
                    // must keep this order, and a repeated key makes Add throw.
                    rowNameToIndex.Add(sym.ToLower(), resTbl.Rows.Count-1);
                }
            }

            return resTbl;
        }


        /// <summary>
        /// calc the financial ratios, using <see cref="FillRatiosValues(DataTable, DataTable, Dictionary{string, int},PeriodKind)"/>
        /// </summary>
        /// <param name="ratiosTable"></param>
        /// <param name="allTable"></param>
        /// <param name="rowNameToIndex"></param>
        public DataTable FillRatiosValues(DataTable ratiosTable, DataTable allTable, Dictionary<string,int> rowNameToIndex, PeriodKind periodKind)
        {
            // Ratios are written into ratiosTable in place, and the same table is returned. The
            // indices in rowNameToIndex must refer to allTable's rows, since operands are read
            // from allTable.
            foreach (DataRow r in ratiosTable.Rows)
            {
                var fld = r["FieldProperties"] as DPField;
                if( fld == null)
                    continue;
                foreach (DataColumn col in ratiosTable.Columns)
                {
                    var curCol = col.ColumnName;
                    // Only month columns are computed; the fixed columns are skipped.
                    if (curCol != (rx)@"^(\d+)/(\d+)$") // mm/yy pattern
                        continue;
                    int m = int.Parse( rx.D1 );
                    // The multiplier scales a year-to-date value to a full year. Month 6 gives 2
                    // unless the period kind forces 4 or 1.
                    double monthMultiplicator = MonthToMult(m, periodKind);

                    try 
                    {
                        // A field not handled by the switch keeps its current value, which is
                        // written back unchanged.
                        object calcVal = r[col.ColumnName];

                        // GetFieldRowValue returns NaN for a missing field or month, and NaN
                        // carries through the formula. Dividing by zero gives infinity or NaN
                        // under double arithmetic rather than an exception.
                        switch (fld.DBField)
                        {
                        case "r_profit_before_tax2sh":
                            {
                                var profitBeforeTax = GetFieldRowValue(rowNameToIndex, "Profit_before_tax", allTable, col.ColumnName);
                                var shareHoldersEquity = GetFieldRowValue(rowNameToIndex, "Shareholder_equity", allTable, col.ColumnName);
                                // Example for 06/21 under a period kind other than CalcQuarter or
                                // CalcYearly: profit 10 and equity 200 give 10 / 200 * 2 = 0.1.
                                calcVal = profitBeforeTax / shareHoldersEquity * monthMultiplicator;
                                break;
                            }
                        case "r_net2tot_bal":
                            {
                                var NetEarnings= GetFieldRowValue(rowNameToIndex, "Net_earnings", allTable, col.ColumnName);
                                var TotalBalance = GetFieldRowValue(rowNameToIndex, "Total_balance", allTable, col.ColumnName);
                                calcVal = NetEarnings / TotalBalance * monthMultiplicator;
                                break;
                            }
                        case "r_cust_cycle":
                            {
                                var Revenues = GetFieldRowValue(rowNameToIndex, "Revenues", allTable, col.ColumnName);
                                var Customer = GetFieldRowValue(rowNameToIndex, "Customer", allTable, col.ColumnName);
                                calcVal = Revenues / Customer * monthMultiplicator;
                                break;
                            }
                        case "r_recv_n_cust_days":
                            {
                                var Revenues = GetFieldRowValue(rowNameToIndex, "Revenues", allTable, col.ColumnName);
                                var Customer = GetFieldRowValue(rowNameToIndex, "Customer", allTable, col.ColumnName);
                                var Receivable = GetFieldRowValue(rowNameToIndex, "Receivable", allTable, col.ColumnName);
                                // Example at month 6: receivables 30 plus customers 20, with
                                // revenues 200, give 365 * 50 / (200 * 2) = 45.625.
                                calcVal = 365*(Receivable + Customer) / (Revenues * monthMultiplicator );
                                break;
                            }
                        case "r_ROA":
                            {
                                var Revenues = GetFieldRowValue(rowNameToIndex, "Revenues", allTable, col.ColumnName);
                                var TotalBalance = GetFieldRowValue(rowNameToIndex, "Total_balance", allTable, col.ColumnName);
                                calcVal = Revenues / TotalBalance * monthMultiplicator;
                                break;
                            }
                        case "r_inventory_cycle":
                            {
                                var CostOfSales = GetFieldRowValue(rowNameToIndex, "Cost_of_sales", allTable, col.ColumnName);
                                var Inventory = GetFieldRowValue(rowNameToIndex, "Inventory", allTable, col.ColumnName);
                                calcVal = CostOfSales / Inventory * monthMultiplicator;
                                break;
                            }
                        case "r_recv_days":
                            {
                                var Revenues = GetFieldRowValue(rowNameToIndex, "Revenues", allTable, col.ColumnName);
                                var Receivable = GetFieldRowValue(rowNameToIndex, "Receivable", allTable, col.ColumnName);
                                calcVal = 365 * Receivable / (Revenues * monthMultiplicator);
                                break;
                            }
                        case "r_net_profit":
                            {
                                var NetEarnings = GetFieldRowValue(rowNameToIndex, "Net_earnings", allTable, col.ColumnName);
                                var Revenues = GetFieldRowValue(rowNameToIndex, "Revenues", allTable, col.ColumnName);
                                // These margin ratios divide two values of the same month and use
                                // no multiplier.
                                calcVal =NetEarnings / Revenues;
                                break;
                            }
                        case "r_oper_profit":
                            {
                                var OperProfit= GetFieldRowValue(rowNameToIndex, "Oper_profit", allTable, col.ColumnName);
                                var Revenues= GetFieldRowValue(rowNameToIndex, "Revenues", allTable, col.ColumnName);
                                calcVal =OperProfit/ Revenues;
                                break;
                            }
                        case "r_gross_profit":
                            {
                                var GrossProfit= GetFieldRowValue(rowNameToIndex, "Gross_profit", allTable, col.ColumnName);
                                var Revenues= GetFieldRowValue(rowNameToIndex, "Revenues", allTable, col.ColumnName);
                                calcVal =GrossProfit/ Revenues;
                                break;
                            }
                        case "r_dividend2net":
                            {
                                var CFDividend= GetFieldRowValue(rowNameToIndex, "CF_dividend", allTable, col.ColumnName);
                                var NetEarnings= GetFieldRowValue(rowNameToIndex, "Net_earnings", allTable, col.ColumnName);
                                calcVal = CFDividend / NetEarnings;
                                break;
                            }
                        case "r_liq2revenues":
                            {
                                var SecuritiesAndCash= GetFieldRowValue(rowNameToIndex, "Securities_and_cash", allTable, col.ColumnName);
                                var Revenues= GetFieldRowValue(rowNameToIndex, "Revenues", allTable, col.ColumnName);
                                calcVal = SecuritiesAndCash/(Revenues*monthMultiplicator);
                                break;
                            }
                        case "r_liq2tot_bal":
                            {
                                var SecuritiesAndCash= GetFieldRowValue(rowNameToIndex, "Securities_and_cash", allTable, col.ColumnName);
                                var TotalBalance= GetFieldRowValue(rowNameToIndex, "Total_balance", allTable, col.ColumnName);
                                calcVal = SecuritiesAndCash / TotalBalance;
                                break;
                            }
                        case "r_dividend":
                            {
                                var CFDividend= GetFieldRowValue(rowNameToIndex, "CF_dividend", allTable, col.ColumnName);
                                var CNaMarketVal= GetFieldRowValue(rowNameToIndex, "cNa_market_val", allTable, col.ColumnName);
                                // The dividend's sign is dropped by Math.Abs before dividing by
                                // market value.
                                calcVal = Math.Abs(CFDividend) / CNaMarketVal;
                                break;
                            }
                        case "r_debt":
                            {
                                var OperProfit= GetFieldRowValue(rowNameToIndex, "Oper_profit", allTable, col.ColumnName);
                                var FinanceExpenses= GetFieldRowValue(rowNameToIndex, "Finance_expenses", allTable, col.ColumnName);
                                calcVal = OperProfit / FinanceExpenses;
                                break;
                            }
                        case "r_fast":
                            {
                                var CurrAsset= GetFieldRowValue(rowNameToIndex, "Curr_asset", allTable, col.ColumnName);
                                var Inventory= GetFieldRowValue(rowNameToIndex, "Inventory", allTable, col.ColumnName);
                                var CurrLiability= GetFieldRowValue(rowNameToIndex, "Curr_liability", allTable, col.ColumnName);
                                // Inventory is subtracted from current assets before dividing by
                                // current liabilities.
                                calcVal = (CurrAsset - Inventory) / CurrLiability;
                                break;
                            }
                        case "r_curr":
                            {
                                var CurrAsset= GetFieldRowValue(rowNameToIndex, "Curr_asset", allTable, col.ColumnName);
                                var CurrLiability= GetFieldRowValue(rowNameToIndex, "Curr_liability", allTable, col.ColumnName);
                                calcVal = CurrAsset / CurrLiability;
                                break;
                            }
                        case "r_liq":
                            {
                                var SecuritiesAndCash= GetFieldRowValue(rowNameToIndex, "Securities_and_cash", allTable, col.ColumnName);
                                var CurrLiability= GetFieldRowValue(rowNameToIndex, "Curr_liability", allTable, col.ColumnName);
                                calcVal = SecuritiesAndCash / CurrLiability;
                                break;
                            }
                        case "r_liq2total":
                            {
                                var CurrAsset= GetFieldRowValue(rowNameToIndex, "Curr_asset", allTable, col.ColumnName);
                                var CurrLiability= GetFieldRowValue(rowNameToIndex, "Curr_liability", allTable, col.ColumnName);
                                var TotalBalance= GetFieldRowValue(rowNameToIndex, "Total_balance", allTable, col.ColumnName);
                                calcVal = (CurrAsset-CurrLiability) / TotalBalance;
                                break;
                            }
                        case "r_book2total":
                            {
                                var ShareholderEquity= GetFieldRowValue(rowNameToIndex, "Shareholder_equity", allTable, col.ColumnName);
                                var TotalBalance= GetFieldRowValue(rowNameToIndex, "Total_balance", allTable, col.ColumnName);
                                calcVal = ShareholderEquity/ TotalBalance;
                                break;
                            }
                        case "r_total2libal":
                            {
                                var CurrLiability= GetFieldRowValue(rowNameToIndex, "Curr_liability", allTable, col.ColumnName);
                                var LongTermLiabl= GetFieldRowValue(rowNameToIndex, "Long_term_liabl", allTable, col.ColumnName);
                                var ShareholderEquity= GetFieldRowValue(rowNameToIndex, "Shareholder_equity", allTable, col.ColumnName);
                                calcVal = (CurrLiability+LongTermLiabl) / ShareholderEquity;
                                break;
                            }
                        case "r_net2book":
                            {
                                var NetEarnings= GetFieldRowValue(rowNameToIndex, "Net_earnings", allTable, col.ColumnName);
                                var ShareholderEquity= GetFieldRowValue(rowNameToIndex, "Shareholder_equity", allTable, col.ColumnName);
                                calcVal = NetEarnings * monthMultiplicator / ShareholderEquity;
                                break;
                            }
                        case "r_pe_flow":
                            {
                                var CNaMarketVal= GetFieldRowValue(rowNameToIndex, "cNa_market_val", allTable, col.ColumnName);
                                var CFOperAct= GetFieldRowValue(rowNameToIndex, "CF_oper_act", allTable, col.ColumnName);
                                calcVal = CNaMarketVal / (CFOperAct * monthMultiplicator);
                                break;
                            }
                        case "r_flow2intrest":
                            {
                                var CFOperAct= GetFieldRowValue(rowNameToIndex, "CF_oper_act", allTable, col.ColumnName);
                                var FinanceExpenses= GetFieldRowValue(rowNameToIndex, "Finance_expenses", allTable, col.ColumnName);
                                calcVal = CFOperAct / FinanceExpenses;
                                break;
                            }
                        case "r_flow2total":
                            {
                                var CFOperAct= GetFieldRowValue(rowNameToIndex, "CF_oper_act", allTable, col.ColumnName);
                                var TotalBalance= GetFieldRowValue(rowNameToIndex, "Total_balance", allTable, col.ColumnName);
                                calcVal = CFOperAct * monthMultiplicator / TotalBalance;
                                break;
                            }
                        case "r_flow2rev":
                            {
                                var CFOperAct= GetFieldRowValue(rowNameToIndex, "CF_oper_act", allTable, col.ColumnName);
                                var Revenues= GetFieldRowValue(rowNameToIndex, "Revenues", allTable, col.ColumnName);
                                calcVal = CFOperAct / Revenues;
                                break;
                            }
                        case "r_pe_revenues":
                            {
                                var CNaMarketVal= GetFieldRowValue(rowNameToIndex, "cNa_market_val", allTable, col.ColumnName);
                                var Revenues= GetFieldRowValue(rowNameToIndex, "Revenues", allTable, col.ColumnName);
                                calcVal = CNaMarketVal / (Revenues * monthMultiplicator);
                                break;
                            }
                        case "r_pe_asset":
                            {
                                var CNaMarketVal= GetFieldRowValue(rowNameToIndex, "cNa_market_val", allTable, col.ColumnName);
                                var ShareholderEquity= GetFieldRowValue(rowNameToIndex, "Shareholder_equity", allTable, col.ColumnName);
                                var calcOnMinority = false;
                                if (calcOnMinority)
                                {
                                    var MinorityInterest = GetFieldRowValue(rowNameToIndex, "Minority_interest", allTable, col.ColumnName);
                                    if (double.IsNaN(MinorityInterest))
                                        MinorityInterest = 0.0;
                                    ShareholderEquity -= MinorityInterest;
                                }
                                    calcVal = CNaMarketVal /ShareholderEquity;
                                break;
                            }
                        case "r_pe_oper":
                            {
                                var CNaMarketVal= GetFieldRowValue(rowNameToIndex, "cNa_market_val", allTable, col.ColumnName);
                                var OperProfit= GetFieldRowValue(rowNameToIndex, "Oper_profit", allTable, col.ColumnName);
                                calcVal = CNaMarketVal/ (OperProfit * monthMultiplicator);
                                break;
                            }
                        case "r_pe_profit":
                            {
                                var CNaMarketVal= GetFieldRowValue(rowNameToIndex, "cNa_market_val", allTable, col.ColumnName);
                                var NetEarnings= GetFieldRowValue(rowNameToIndex, "Net_earnings", allTable, col.ColumnName);
                                var UncosolidatedPart = GetFieldRowValue(rowNameToIndex, "Uncosolidated_part", allTable, col.ColumnName);
                                // NaN net earnings force NaN, while a missing unconsolidated part
                                // counts as zero. Market value 1000, earnings 60 and part 10 at
                                // month 6 give 1000 / (50 * 2) = 10.
                                if( double.IsNaN(NetEarnings))
                                    calcVal = double.NaN;
                                else
                                {
                                    if (double.IsNaN(UncosolidatedPart))
                                        UncosolidatedPart = 0.0;
                                    calcVal = CNaMarketVal / ((NetEarnings - UncosolidatedPart) * monthMultiplicator);
                                }
                                break;
                            }
                        }
                        
                        // The cell is overwritten in place. An exception anywhere in this try
                        // leaves it unchanged and only logs the field name.
                        r[col.ColumnName] = calcVal;
                    }
                    catch (Exception )
                    {
                        Logger.WriteVerbose("failed to calc ratio field {0}", fld.DBField); 
                    }
                }
            }
        
            return ratiosTable;
        }

        /// <summary>
        /// calc the summary fields
        /// </summary>
        /// <param name="ratiosTable"></param>
        /// <param name="allTable"></param>
        /// <param name="rowNameToIndex"></param>
        public DataTable FillSummaryValues(DataTable ratiosTable, DataTable allTable, Dictionary<string,int> rowNameToIndex, PeriodKind periodKind)
        {
            // Same loop as FillRatiosValues, but only two summary fields are handled. Each case
            // writes its own cell, so all other cells stay untouched.
            foreach (DataRow r in ratiosTable.Rows)
            {
                var fld = r["FieldProperties"] as DPField;
                if( fld == null)
                    continue;
                foreach (DataColumn col in ratiosTable.Columns)
                {
                    var curCol = col.ColumnName;
                    if (curCol != (rx)@"^(\d+)/(\d+)$") // mm/yy pattern
                        continue;
                    int m = int.Parse( rx.D1 );
                    MonthToMult(m, periodKind);

                    try 
                    {
                        object calcVal = null;
                        switch (fld.DBField)
                        {
                        case "IFRS_regulation":
                            {
                                // Both summaries read the Comments row of allTable as text. A
                                // missing row or DBNull becomes an empty string, which gives the
                                // second literal in each case.
                                var cmt = GetStringFieldRowValue(rowNameToIndex, "Comments", allTable, col.ColumnName);
                                if (cmt == null) cmt = "";
                                // The cell gets the first literal when the comment passes the
                                // comparison and the second otherwise.
                                var isIFRS = (cmt == (rx)(rx_i)"תקינה IFRS");
                                calcVal = isIFRS ? "כן" : "לא";
                                r[col.ColumnName] = calcVal;
                                break;
                            }
                        case "Rep_data_scope":
                            {
                                var cmt = GetStringFieldRowValue(rowNameToIndex, "Comments", allTable, col.ColumnName);
                                if (cmt == null) cmt = "";
                                // Same rule for the data-scope comment: the first literal on a
                                // match, the second otherwise.
                                var isPartial = (cmt == (rx)"מוזן חלקית");
                                calcVal = isPartial ? "חלקי" : "מלא";
                                r[col.ColumnName] = calcVal;
                                break;
                            }
                        }
                    }
                    catch (Exception )
                    {
                        Logger.WriteVerbose("failed to calc ratio field {0}", fld.DBField); 
                    }
                }
            }
        
            return ratiosTable;
        }



        /// <summary>
        /// converts a relavant period type and a specific month to its fraction 
        /// representation of accumulated balance from the fiscal year start.
        /// </summary>
        /// <param name="m"></param>
        /// <param name="periodKind"></param>
        /// <returns></returns>
        double MonthToMult(int m, PeriodKind periodKind)
        {
            // The period kind overrides the month: CalcQuarter always gives 4 and CalcYearly
            // always gives 1.
            if (periodKind == PeriodKind.CalcQuarter)
                return 4;
            if (periodKind == PeriodKind.CalcYearly)
                return 1;
            // Otherwise the factor is 12 divided by the months accumulated: month 3 gives 4, 6
            // gives 2, 9 about 1.333, and 12 gives 1. Any other month falls back to 4.
            switch (m)
            {
            case 3: return 4;
            case 6: return 2;
            case 9: return 1.333333333333333333333333;
            case 12: return 1;
            default: return 4;
            }
        }
        
        /// <summary>
        /// convert a specific row and column of a table to double. If row or col is not found
        /// return NaN.   
        /// </summary>
        /// <param name="rowNameToIndex"></param>
        /// <param name="fld"></param>
        /// <param name="table"></param>
        /// <param name="colName"></param>
        /// <returns></returns>
        static double GetFieldRowValue( 
            Dictionary<string,int> rowNameToIndex, 
            string fld, 
            DataTable table, 
            string colName)
        {
            // Each guard returns NaN, so callers can compute without checks and let NaN flow into
            // the result.
            int index = -1;
            if (string.IsNullOrEmpty(fld))
                return double.NaN;
            // The name is lower-cased so mixed-case names like Profit_before_tax match the keys
            // added by GetQuartesCompBalTable.
            if (!rowNameToIndex.TryGetValue(fld.ToLower(), out index))
                return double.NaN;
            // This guards only an index past the end; map indices come from Rows.Count - 1 and so
            // are never negative.
            if (table.Rows.Count <= index)
                return double.NaN;
            DataRow r = table.Rows[index];
            try
            {
                // A missing column throws inside the indexer and becomes NaN here.
                return Lanralin.Misc.Misc.ConvertToDouble(r[colName]);
            }
            catch
            {
                return double.NaN;
            }
        }
        /// <summary>
        /// Same lookup as GetFieldRowValue but returns text. Null stands for every missing case,
        /// including DBNull.
        /// </summary>
        static string GetStringFieldRowValue( 
            Dictionary<string,int> rowNameToIndex, 
            string fld, 
            DataTable table, 
            string colName)
        {
            int index = -1;
            if (string.IsNullOrEmpty(fld))
                return null;
            if (!rowNameToIndex.TryGetValue(fld.ToLower(), out index))
                return null;
            if (table.Rows.Count <= index)
                return null;
            DataRow r = table.Rows[index];
            try
            {
                var val = r[colName];
                if (val == null || val == DBNull.Value)
                    return null;
                return val.ToString();
            }
            catch
            {
                return null;
            }
        }
    }
}
