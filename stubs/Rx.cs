// Stand-in for the maker's shared library (namespace Lanralin): the regular-expression helper rx and its
// case-ignoring form rx_i, as the project's code uses them.
using System.Text.RegularExpressions;

#pragma warning disable 0660, 0661 // == matches text against a pattern; it is no equality

namespace Lanralin
{
	/// <summary>
	/// (rx)"pattern" is case-sensitive, (rx)(rx_i)"pattern" ignores case. text == rx matches and keeps
	/// the calling thread's last match, read through D0 to D4 and Post. rx / "replacement" gives an rx
	/// that text + rx turns into the text with every match replaced.
	/// </summary>
	public class rx
	{
		[System.ThreadStatic]
		private static Match m_LastMatch;

		private string m_Pattern;
		private RegexOptions m_Options;
		private string m_Replacement;

		private rx(string pattern, RegexOptions options, string replacement)
		{
			m_Pattern = pattern;
			m_Options = options;
			m_Replacement = replacement;
		}
		public static explicit operator rx(string pattern)
		{
			return new rx(pattern, RegexOptions.None, null);
		}
		public static explicit operator rx(rx_i pattern)
		{
			return new rx(pattern.Pattern, RegexOptions.IgnoreCase, null);
		}
		public static bool operator ==(string text, rx r)
		{
			m_LastMatch = Regex.Match(text, r.m_Pattern, r.m_Options);
			return m_LastMatch.Success;
		}
		public static bool operator !=(string text, rx r)
		{
			return !(text == r);
		}
		public static rx operator /(rx r, string replacement)
		{
			return new rx(r.m_Pattern, r.m_Options, replacement);
		}
		public static string operator +(string text, rx r)
		{
			return Regex.Replace(text, r.m_Pattern, r.m_Replacement, r.m_Options);
		}
		public static string D0 { get { return Group(0); } }
		public static string D1 { get { return Group(1); } }
		public static string D2 { get { return Group(2); } }
		public static string D3 { get { return Group(3); } }
		public static string D4 { get { return Group(4); } }
		/// <summary>
		/// The text after the last match.
		/// </summary>
		public static string Post
		{
			get { return m_LastMatch != null && m_LastMatch.Success ? m_LastMatch.Result("$'") : ""; }
		}
		private static string Group(int i)
		{
			return m_LastMatch != null && m_LastMatch.Groups[i].Success ? m_LastMatch.Groups[i].Value : "";
		}
	}

	/// <summary>
	/// A pattern to be matched ignoring case, once cast to rx.
	/// </summary>
	public class rx_i
	{
		private rx_i(string pattern)
		{
			Pattern = pattern;
		}
		public static explicit operator rx_i(string pattern)
		{
			return new rx_i(pattern);
		}
		internal string Pattern
		{
			get; private set;
		}
	}
}
