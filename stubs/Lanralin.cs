// Stand-in for the maker's shared library (namespace Lanralin): the logger, the date parser, the visual
// Hebrew conversion, the exception type, the core results and the item that the project's code uses.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Lanralin
{
	/// <summary>
	/// Writes one line to System.Diagnostics.Trace for each call.
	/// </summary>
	public static class Logger
	{
		public static void WriteVerbose(string format, params object[] args)
		{
			Trace.WriteLine("VERBOSE " + string.Format(format, args));
		}
		public static void WriteError(string format, params object[] args)
		{
			Trace.WriteLine("ERROR " + string.Format(format, args));
		}
		public static void WriteException(Exception ex, string message)
		{
			Trace.WriteLine("EXCEPTION " + message + ": " + ex.Message);
		}
	}

	/// <summary>
	/// Exact, culture-free parse of the day tables' dates and of the dates typed as a findate.
	/// </summary>
	public static class DateTimeParser
	{
		private static readonly string[] m_Formats = { "dd/MM/yyyy", "d/M/yyyy", "dd/MM/yy", "yyyy-MM-dd" };

		public static bool TryParseExact(string s, out DateTime dt)
		{
			return DateTime.TryParseExact(s, m_Formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt);
		}
	}

	/// <summary>
	/// Turns logical Hebrew text into the visual order of the field files and back.
	/// </summary>
	public static class Hebrew
	{
		private static readonly Regex m_HebrewRun = new Regex("[\u05D0-\u05EA](?:[ \"'\u05F3\u05F4]*[\u05D0-\u05EA])*");
		private static readonly Regex m_LatinRun = new Regex("[A-Za-z0-9]+");

		static Hebrew()
		{
			// Code page 862 comes from the code pages provider, which must be registered first.
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		}
		/// <summary>
		/// The OEM code page of the field files.
		/// </summary>
		public static int OemCodePage
		{
			get { return 862; }
		}
		/// <summary>
		/// With rtl false every run of Hebrew letters, with the spaces and quote marks between two of
		/// them, is reversed in place; with rtl true the whole string is reversed and each run of Latin
		/// letters and digits is then turned back.
		/// </summary>
		public static string L2P(string s, bool rtl)
		{
			if (rtl)
				return m_LatinRun.Replace(Reverse(s), m => Reverse(m.Value));
			return m_HebrewRun.Replace(s, m => Reverse(m.Value));
		}
		/// <summary>
		/// Undoes L2P; each conversion is its own inverse.
		/// </summary>
		public static string P2L(string s, bool rtl)
		{
			return L2P(s, rtl);
		}
		public static string P2L(string s)
		{
			return P2L(s, false);
		}
		private static string Reverse(string s)
		{
			char[] chars = s.ToCharArray();
			Array.Reverse(chars);
			return new string(chars);
		}
	}

	public class AceException : Exception
	{
		public AceException(string message)
			: base(message)
		{
		}
		public AceException(string message, Exception inner)
			: base(message, inner)
		{
		}
	}

	public static class StringExtensions
	{
		public static string FastToLower(this string s)
		{
			return s.ToLowerInvariant();
		}
	}

	/// <summary>
	/// The answers a calculated field gives instead of a value.
	/// </summary>
	public enum CoreResult
	{
		NotAvailable,
		NotInCache,
		NoValue,
		Irrelevant,
		CalcError,
		NotFound,
		newAocdayDbNotify
	}

	/// <summary>
	/// The item that the host asks about.
	/// </summary>
	public class Item
	{
		public Item(string symbol)
		{
			Symbol = symbol;
		}
		public string Symbol
		{
			get; private set;
		}
	}

	public class LanralinDayQueryInfoResponse
	{
	}
	public class LanralinDayResponse
	{
	}
}
