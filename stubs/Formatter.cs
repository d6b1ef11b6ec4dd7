// Stand-in for the maker's shared library (namespace Lanralin): the value formatter behind the report
// fields' format types.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Lanralin
{
	/// <summary>
	/// Formats values with a .NET format pattern; an empty pattern gives the value's own text.
	/// </summary>
	public class Formatter
	{
		private string m_Pattern;

		public Formatter(string pattern)
		{
			m_Pattern = pattern;
		}
		/// <summary>
		/// The value formatted with the pattern, cut to width characters.
		/// </summary>
		public string ToString(object value, Type type, int width)
		{
			string text;
			if (m_Pattern.Length > 0 && value is IFormattable)
				text = ((IFormattable)value).ToString(m_Pattern, CultureInfo.InvariantCulture);
			else
				text = Convert.ToString(value, CultureInfo.InvariantCulture);
			return text.Length > width ? text.Substring(0, width) : text;
		}
		/// <summary>
		/// string for an empty pattern, DateTime for a date pattern, double for a numeric one, else null.
		/// </summary>
		public Type GetDataType()
		{
			if (m_Pattern.Length == 0)
				return typeof(string);
			if (Regex.IsMatch(m_Pattern, "[dMyHhms]"))
				return typeof(DateTime);
			if (m_Pattern.IndexOfAny(new char[] { '#', '0' }) >= 0)
				return typeof(double);
			return null;
		}
	}
}
