// Stand-in for the maker's shared library (namespace Lanralin.Misc): number conversion and the
// app-data folder.
using System;

namespace Lanralin.Misc
{
	public static class Misc
	{
		/// <summary>
		/// The number of a numeric value or text as Double.TryParse reads it; NaN for null, DBNull,
		/// empty or other text.
		/// </summary>
		public static double ConvertToDouble(object value)
		{
			double d;
			return double.TryParse(Convert.ToString(value), out d) ? d : double.NaN;
		}
	}

	public class AceFile
	{
		private static readonly AceFile m_Instance = new AceFile();

		private AceFile()
		{
			AceAppData = AppContext.BaseDirectory;
		}
		public static AceFile Instance
		{
			get { return m_Instance; }
		}
		/// <summary>
		/// The app-data folder; the program's own folder unless set.
		/// </summary>
		public string AceAppData
		{
			get; set;
		}
	}
}
