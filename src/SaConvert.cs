/*
 * Converts between the report section and report kind enums and their text or single-character
 * codes, and between quarter-end dates and a quarter number counted from the first quarter of
 * 1980. Unknown text or characters map to Undefined rather than throwing; ToQuarter, ToDate and
 * the string overload of ToReportKind can throw.
 */
using System;
using System.Collections.Generic;

namespace Lanralin.Core
{
    public class SaConvert
    {
        /// <summary>
        /// Maps the Hebrew section names to ReportSection; ToHebrewString is its inverse for these
        /// six sections, and any other text becomes Undefined.
        /// </summary>
        public static ReportSection ToReportSection(string value)
        {
            switch (value)
            {
                case "מאזן":
                    return ReportSection.Balance;
                case "תזרים":
                    return ReportSection.Cashflow;
                case "הון":
                    return ReportSection.Capital;
                case "רוה\"ס":
                    return ReportSection.ProfitAndLoss;
                case "יחסים":
                    return ReportSection.Ratios;
                case "תמצית":
                    return ReportSection.Summary;
            }

            return ReportSection.Undefined;
        }

        /// <summary>
        /// Default and Undefined both fall to the final return.
        /// </summary>
        public static string ToHebrewString(ReportSection repSec)
        {
            switch (repSec)
            {
                case ReportSection.Balance:
                    return "מאזן";
                case ReportSection.Capital:
                    return "הון";
                case ReportSection.Cashflow:
                    return "תזרים";
                case ReportSection.ProfitAndLoss:
                    return "רוה\"ס";
                case ReportSection.Ratios:
                    return "יחסים";
                case ReportSection.Summary:
                    return "תמצית";
            }

            return "לא מוגדר";
        }

        /// <summary>
        /// Matches the English enum names exactly, case included; null or empty gives Default, any
        /// other text Undefined.
        /// </summary>
        public static ReportSection StringReportSection(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return ReportSection.Default;
            }

            switch (s)
            {
                case "Balance":
                    return ReportSection.Balance;
                case "ProfitAndLoss":
                    return ReportSection.ProfitAndLoss;
                case "Cashflow":
                    return ReportSection.Cashflow;
                case "Capital":
                    return ReportSection.Capital;
                case "Summary":
                    return ReportSection.Summary;
                case "Ratios":
                    return ReportSection.Ratios;
                case "Default":
                    return ReportSection.Default;
            }

            return ReportSection.Undefined;
        }

        /// <summary>
        /// Single-character kind codes, as stored in the Comp_kind column read by GetReportKind;
        /// unmapped characters give Undefined.
        /// </summary>
        public static ReportKind ToReportKind(char value)
        {
            switch (value)
            {
                case 'ב':
                    return ReportKind.Bank;
                case '*':
                    return ReportKind.Mutual;
                case 'ט':
                    return ReportKind.Insurance;
                case 'ש':
                    return ReportKind.Investments;
                case 'ח':
                    return ReportKind.Oil;
                case 'נ':
                    return ReportKind.RealEstate;
                case 'ר':
                    return ReportKind.Regular;
            }

            return ReportKind.Undefined;
        }

        /// <summary>
        /// One entry per character, in order, with Undefined for unmapped ones; a null string
        /// throws.
        /// </summary>
        public static List<ReportKind> ToReportKind(string values)
        {
            List<ReportKind> list = new List<ReportKind>();

            foreach (var c in values.ToCharArray())
            {
                list.Add(ToReportKind(c));
            }

            return list;
        }

        /// <summary>
        /// Accepts only quarter-end dates, and any other date throws. MinValue gives 0, the same
        /// number as 31 March 1980.
        /// </summary>
        public static int ToQuarter(DateTime dt)
        {
            if (dt == DateTime.MinValue)
            {
                return 0;
            }

            if (dt.Month != 3 || dt.Day != 31)
            {
                if (dt.Month != 6 || dt.Day != 30)
                {
                    if (dt.Month != 9 || dt.Day != 30)
                    {
                        if (dt.Month != 12 || dt.Day != 31)
                        {
                            throw new Exception("bad index date");
                        }
                    }
                }
            }

            // Example: 31 December 2020 gives (2020 - 1980) * 4 + 12 / 3 - 1 = 163, and 31 March
            // 1980 gives 0.
            int qtr = (dt.Year - 1980) * 4 + (dt.Month / 3) - 1;

            return qtr;
        }

        /// <summary>
        /// Inverse of ToQuarter: 163 gives year 1980 + 40 = 2020, month (3 + 1) * 3 = 12, day 31. A
        /// quarter of -1 gives month 0, and the DateTime constructor throws.
        /// </summary>
        public static DateTime ToDate(int quarter)
        {
            int year = 1980 + (quarter / 4);
            int month = ((quarter % 4) + 1) * 3;
            int day = (month == 3 || month == 12) ? 31 : 30;
            return new DateTime(year, month, day);
        }
    }
}
