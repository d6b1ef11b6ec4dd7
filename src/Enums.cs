using System.ComponentModel;

namespace Lanralin.Core
{
	/// <summary>
	/// Описывает какое представление будет на вкладке
	/// </summary>
	public enum ReportSection
	{
		/// <summary>
		/// Undefined sits at -1 so that the real sections keep the values 0 to 6, which may be
		/// stored or compared as numbers.
		/// </summary>
		Undefined		= -1,
		Balance			= 0,
		ProfitAndLoss	= 1,
		Cashflow		= 2,
		Capital			= 3,
        Summary         = 4,
        Ratios          = 5,
        Default         = 6
	}
  
	/// <summary>
	/// Описывает тип компании(анкеты)
	/// </summary>
	public enum ReportKind
	{
		/// <summary>
		/// Undefined is -1, which leaves Regular as 0, the default value of a ReportKind field.
		/// </summary>
		Undefined			= -1,
		Regular				= 0,
		RealEstate			= 1,
		Investments			= 2,
		Oil					= 3,
		Bank				= 4,
		Insurance			= 5,
		Mutual				= 6
	}
	
	public enum NodePosition
	{
		Leaf	= 0,
		Close	= 1, 
		Open	= 2
	}

	/// <summary>
	/// Описывает на какий курс надо "вытаскивать" данные для текущей валюты
	/// </summary>
	public enum Currency
	{
		/// <summary>
		/// No explicit values are set, so inserting or reordering members shifts the numbers NIS 0
		/// to CAD 3.
		/// </summary>
		NIS,
		USD,
		SLD,
        CAD
	}

    /// <summary>
    /// Описывает способ периодизации данных
    /// </summary>
    public enum PeriodKind
    {
        [Description("Accumulated")]
        Accumulated,
        [Description("CalcQuarter")]
        CalcQuarter,
        /// <summary>
        /// CalcYearly has no Description attribute, unlike the two members above it.
        /// </summary>
        CalcYearly
    }

	public enum InternalPercentRefType
	{
		IN_NONE,
		IN_TOT_BALANCE,
		IN_SALE
	}

	public enum FormatType 
	{
		FMT_VAL,
		FMT_VAL1DIGIT,
		FMT_VAL2DIGITS,
		FMT_VAL2DIGITS_N,
		FMT_PERC,
		FMT_PERC1DIGIT,
		FMT_PERC2DIGITS,
		FMT_PERC2DIGITS_N,
		FMT_VAL_SIGN,
		FMT_VAL1DIGIT_SIGN,
		FMT_STR,
		FMT_DATE,
		FMT_DEF_VAL,
		FMT_DEF_PERC,
        FMT_DEF_REL
	}

    /// <summary>
    /// Holds one quarter's index figures: the CPI and the dollar and CAD rates.
    /// </summary>
    public struct QuarterLinkAssets
    {
        public int Quarter;
        public double Cpi;
        public double DollarRate;
        public double CADRate;
    }
}
