/*
 * Holds the shared number, percent, text and date formatters for statement fields, and FormatValue
 * picks one by a value's runtime type. The Dictionary property builds the FormatType lookup once
 * under a lock and returns a new copy on each read, so callers can change their copy without
 * touching the shared map, while the Formatter objects themselves are shared. SACalcProvider uses
 * it to find the formatter named by a field's ValFmt.
 */
using System;
using System.Collections.Generic;
using Lanralin;
using Lanralin.Core;

namespace Lanralin.Core
{
	public static class SAFormatters
	{
		static Dictionary<FormatType, Formatter>	m_Dictionary;
		/// <summary>
		/// Each pattern has a positive, a negative and a zero section, separated by semicolons.
		/// </summary>
		static private Formatter		m_ValFmt		    = new Formatter("#,0.##;-#,0.##;#");
		static private Formatter		m_Val1DigitFmt	    = new Formatter("#,0.#;-#,0.#;#");
		static private Formatter		m_Val2DigitsFmt	    = new Formatter("#,0.##;-#,0.##;#");
		static private Formatter		m_Val2DigitsNFmt    = new Formatter("#,0.00;-#,0.00;#");
		static private Formatter		m_PercFmt		    = new Formatter("+0%;-0%;#");
		static private Formatter		m_Perc1DigitFmt	    = new Formatter("+0.#%;-0.#%;#");
		static private Formatter		m_Perc2DigitsFmt    = new Formatter("+0.##%;-0.##%;#");
		static private Formatter		m_Perc2DigitsNFmt   = new Formatter("+0.00%;-0.00%;#");
		static private Formatter		m_ValSignFmt	    = new Formatter("+#,0.##;-#,0.##;#");
		static private Formatter		m_Val1DigitSignFmt  = new Formatter("+#,0.#;-#,0.#;#");
		static private Formatter		m_StringFmt		    = new Formatter("");
		static private Formatter		m_DateFmt		    = new Formatter("dd-MM-yy");

		/// <summary>
		/// FMT_DEF_VAL and FMT_DEF_REL return the same object as the two-digit value formatter, and
		/// FMT_DEF_PERC the same object as the two-digit percent formatter.
		/// </summary>
		static private Formatter		m_DefaultValFmt		= m_Val2DigitsFmt;
		static private Formatter		m_DefaultPercFmt    = m_Perc2DigitsFmt;
		static private Formatter		m_DefaultRelFmt     = m_Val2DigitsFmt;

		/// <summary>
		/// Null gives an empty string. Int32 uses the plain value format, DateTime uses dd-MM-yy,
		/// Double uses the default two-digit value format and String uses the empty text format,
		/// while any other type falls back to ToString.
		/// </summary>
		public static String FormatValue(Object value)
		{			
			if (value == null)
				return String.Empty;
			if (value is Int32)
				return m_ValFmt.ToString(value, typeof(Int32), 80);
			if (value is DateTime)
				return m_DateFmt.ToString(value, typeof(DateTime), 80);
			if (value is Double)
				return m_DefaultValFmt.ToString(value, typeof(Double), 80);
			if (value is String)
				return m_StringFmt.ToString(value, typeof(String), 80);
			return value.ToString();
		}
		private static Object m_DictionaryLock = new object();
		#region class properties
		// static properties are better accessible with initialization (do not have to be refered)
		public static Dictionary<FormatType, Formatter> Dictionary
		{
			get	
			{
				lock (m_DictionaryLock)
				{
					if (m_Dictionary == null)
					{
						m_Dictionary = new Dictionary<FormatType, Formatter>();
						m_Dictionary.Add(FormatType.FMT_VAL           , m_ValFmt			);
						m_Dictionary.Add(FormatType.FMT_VAL1DIGIT     , m_Val1DigitFmt      );
						m_Dictionary.Add(FormatType.FMT_VAL2DIGITS    , m_Val2DigitsFmt     );
						m_Dictionary.Add(FormatType.FMT_VAL2DIGITS_N  , m_Val2DigitsNFmt    );
						m_Dictionary.Add(FormatType.FMT_PERC          , m_PercFmt			);
						m_Dictionary.Add(FormatType.FMT_PERC1DIGIT    , m_Perc1DigitFmt     );
						m_Dictionary.Add(FormatType.FMT_PERC2DIGITS   , m_Perc2DigitsFmt    );
						m_Dictionary.Add(FormatType.FMT_PERC2DIGITS_N , m_Perc2DigitsNFmt   );
						m_Dictionary.Add(FormatType.FMT_VAL_SIGN      , m_ValSignFmt        );
						m_Dictionary.Add(FormatType.FMT_VAL1DIGIT_SIGN, m_Val1DigitSignFmt  );
						m_Dictionary.Add(FormatType.FMT_STR           , m_StringFmt		    );
						m_Dictionary.Add(FormatType.FMT_DATE          , m_DateFmt			);
						m_Dictionary.Add(FormatType.FMT_DEF_VAL       , m_DefaultValFmt     );
						m_Dictionary.Add(FormatType.FMT_DEF_PERC      , m_DefaultPercFmt    );
						m_Dictionary.Add(FormatType.FMT_DEF_REL       , m_DefaultRelFmt     );
					}
					return new Dictionary<FormatType, Formatter>(m_Dictionary);
				}
			}
		}
		#endregion class properties
	} // end class SAFormatters
} // end namespace Lanralin.Core
