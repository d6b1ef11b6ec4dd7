using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Lanralin.Core
{
	/// <summary>
	/// Represents a view of a specific DPField
	/// e.g.
	/// ^'?סה"כ פרויקטים בבנייה בפועל ;' ;
	/// </summary>
	public class FieldView
	{
		/// <summary>
		/// Represents the presence of such symbols in the field record  -/+ 
		/// </summary>
		private NodePosition m_NodePosition;

		/// <summary>
		/// Represents the presence of such symbols in the field record  [^+] 
		/// </summary>
		private int m_Depth;
		/// <summary>
		/// Represents the presence of such symbols in the field record  [.+] 
		/// </summary>
		private string m_FieldName;
		/// <summary>
		/// Represents the presence of such symbols in the field record  (?<=;).* 
		/// </summary>
		private string m_CaptionOverrideValue;
		public FieldView()
		{
			this.m_NodePosition = NodePosition.Leaf;
		}
		public FieldView(string fieldViewString)
		{
			LoadFromFldFileLine(fieldViewString);
		}
		public FieldView(XmlElement xmlElement)
		{
			LoadFromElement(xmlElement);
		}


		public void LoadFromFldFileLine(string line)
		{
			// Groups: optional "+" or "-", one or more "^" giving the depth, the field name, and
			// the caption after the last ";", which may be empty; a line with no ";" is rejected.
			string pattern = @"^\s*([-+]?)(\^+)(.+);([^;]*)$";
			Regex reg = new Regex(pattern, RegexOptions.IgnoreCase);
			Match m = reg.Match(line);
			if (m.Success)
			{
				switch (m.Groups[1].Value)
				{
					case ""	:	this.m_NodePosition = NodePosition.Leaf;break;
					case "+": this.m_NodePosition = NodePosition.Close;break;
					// "-" is mapped to Open and "+" to Close.
					case "-": this.m_NodePosition = NodePosition.Open;break;
					default:this.m_NodePosition = NodePosition.Leaf;break;
				}
				// The depth is the count of "^" characters; e.g. "^^^" gives 3.
				this.m_Depth = m.Groups[2].Value.Length;
				this.m_FieldName = m.Groups[3].Value;
				// An empty override leaves the field null, so such a view reads back as having no
				// override.
				if (m.Groups[4].Value != string.Empty)
					this.m_CaptionOverrideValue = m.Groups[4].Value;
			}
			else
				throw new ArgumentException(string.Format("error: Trying to load field view data from a badly formattes field line: {0}", line));
		}
		public XmlElement GetXmlElement(XmlDocument doc)
		{
			XmlElement fieldviewElement = doc.CreateElement("FieldView");
			XmlAttribute att = doc.CreateAttribute("NodePosition");
			att.Value = this.m_NodePosition.ToString();
			fieldviewElement.Attributes.Append(att);

			att = doc.CreateAttribute("Depth");
			att.Value = this.m_Depth.ToString();
			fieldviewElement.Attributes.Append(att);

			att = doc.CreateAttribute("FieldName");
			att.Value = this.FieldName.ToString();
			fieldviewElement.Attributes.Append(att);

			att = doc.CreateAttribute("CaptionOverrideValue");
			// Setting a null value gives the attribute empty text, so a missing override reads
			// back from XML as an empty string, not null.
			att.Value = this.m_CaptionOverrideValue;
			fieldviewElement.Attributes.Append(att);

			return fieldviewElement;
		}
		public void LoadFromElement(XmlElement xmlElement)
		{
			if (xmlElement == null)
				throw new ArgumentNullException("xmlElement");
			if (string.Compare(xmlElement.Name, "FieldView") != 0)
				throw new Exception(string.Format("error: Bad XmlElement name: {0}", xmlElement.Name));
			this.m_NodePosition = (NodePosition)Enum.Parse(typeof(NodePosition), xmlElement.Attributes["NodePosition"].Value);
			this.m_Depth = int.Parse(xmlElement.Attributes["Depth"].Value);
			this.m_FieldName = xmlElement.Attributes["FieldName"].Value;
			// All four attributes are required; a missing one throws NullReferenceException.
			this.m_CaptionOverrideValue = xmlElement.Attributes["CaptionOverrideValue"].Value;
		}
		#region FieldView Properties
		public NodePosition NodePosition
		{
			get { return m_NodePosition; }
		}
		public int Depth
		{
			get { return m_Depth; }
		}
		public string FieldName
		{
			get { return m_FieldName; }
			set { m_FieldName = value; }
		}
		public string CaptionOverrideValue
		{
			get { return m_CaptionOverrideValue; }
		}
		#endregion
	}
	/// <summary>
	/// represents all the fields available from a certain report kind and section.
	/// </summary>
	public class ListOfFields : List<FieldView>
	{
	}
	/// <summary>
	/// represents all the sections available from a certain report kind.
	/// </summary>
	class ReportSectionDictionary : Dictionary<ReportSection, ListOfFields>
	{
	}
	/// <summary>
	/// Represents a dictionary of all report kinds available
	/// </summary>
	class ReportKindDictionary : Dictionary<ReportKind, ReportSectionDictionary>
	{
	}
	/// <summary>
	/// A class to hold the name of all the fields available to a report.
	/// </summary>
	public class FldHierFile
	{
		ReportKindDictionary m_Reports = new ReportKindDictionary();
		internal ReportKindDictionary Reports
		{
			get { return m_Reports; }
		}
		public FldHierFile()
		{
		}

		/// <summary>
		/// Reads "std.fld" relative to the current working directory.
		/// </summary>
		internal void LoadFromFldFile()
		{
			LoadFromFldFile("std.fld");
		}

		public void LoadFromFldFile(string fileName)
		{
			using System.IO.StreamReader fldFile = new System.IO.StreamReader(fileName, Encoding.GetEncoding(Hebrew.OemCodePage));
			ReportSection currentRS = ReportSection.Undefined;
			List<ReportKind> currentRKs = new List<ReportKind>();
			while (!fldFile.EndOfStream)
			{
				// Lines are trimmed, so leading spaces do not hide a remark or section marker.
				string line = Hebrew.P2L(fldFile.ReadLine().Trim(), false);
				if (!IsRemark(line))
				{
					if (StartingNewReportSection(line))
					{
						// parse the section
						string pattern = @"^\s*\[\s*(\S+)\s*:\s*(\S+)\s*\]\s*$";
						Regex reg = new Regex(pattern);
						// The regex runs on the line converted back, while the section name alone
						// is converted again for lookup; both conversions are needed for it to
						// match.
						Match m = reg.Match(Hebrew.L2P(line,false));
						if (m.Success)
						{
							currentRS = SaConvert.ToReportSection(Hebrew.P2L(m.Groups[2].Captures[0].Value));
							// One header can name several report kinds, and the section is
							// registered under each of them.
							currentRKs = SaConvert.ToReportKind(m.Groups[1].Captures[0].Value);
							foreach (ReportKind currentRK in currentRKs)
							{
								// if one of the values is "Undefined" that mean there was a problem in converting the section entry
								if (currentRS == ReportSection.Undefined || currentRK == ReportKind.Undefined)
									throw new Exception("error: The Fld file is badly formatted.");
								// else, process
								if (!m_Reports.ContainsKey(currentRK))
									m_Reports.Add(currentRK, new ReportSectionDictionary());
								if (!m_Reports[currentRK].ContainsKey(currentRS))
									m_Reports[currentRK].Add(currentRS, new ListOfFields());
							}
						}
						else
							throw new Exception(string.Format("error: The fld file is badly formatted. See the line: {0}", line));
					}
					else
					{
						// add the fieldview to the report list
						FieldView fv = new FieldView(line);
						// Field lines before the first header have no current kinds and are
						// dropped; later lines share one FieldView object across all current
						// kinds.
						foreach (ReportKind currentRK in currentRKs)
							m_Reports[currentRK][currentRS].Add(fv);
					}
				}
			}
			// A parse error closes the file too, as the using declaration disposes it.
			fldFile.Close();
		}
		/// <summary>
		/// Identifies lines that start with any of the following letters: ($)/(#)/an empty line as remarks.
		/// </summary>
		private bool IsRemark(string line)
		{
			// An empty line is treated as a remark.
			if (line.Length < 1 || line.StartsWith("$") || line.StartsWith("#"))
				return true;
			return false;
		}
		private bool StartingNewReportSection(string line)
		{
			if (line.StartsWith("["))
				return true;
			return false;
		}
		public ListOfFields GetReportSectionFields(ReportKind repKind, ReportSection repSection)
		{
			// Throws KeyNotFoundException for a kind or section that was never loaded.
			return m_Reports[repKind][repSection];
		}
		public void SaveToXmlFile(string xmlFileName)
		{
			XmlDocument doc = new XmlDocument();
			XmlDeclaration declaration = doc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
			doc.AppendChild(declaration);
			XmlElement reportsElement = doc.CreateElement("Reports");
			foreach (ReportKind rType in m_Reports.Keys)
			{
				XmlElement elemReportKind = doc.CreateElement("ReportKind");
				elemReportKind.SetAttribute("Name", rType.ToString());

				foreach (ReportSection rSec in m_Reports[rType].Keys)
				{
					XmlElement elemReportSec = doc.CreateElement("ReportSection");
					elemReportSec.SetAttribute("Name", rSec.ToString());
					ListOfFields lfv = GetReportSectionFields(rType, rSec);
					foreach (FieldView fv in lfv)
						elemReportSec.AppendChild(fv.GetXmlElement(doc));
					elemReportKind.AppendChild(elemReportSec);
				}
				reportsElement.AppendChild(elemReportKind);
			}
			doc.AppendChild(reportsElement);
			doc.Save(xmlFileName);
		}
		public void LoadFromXml(string xmlFileName)
		{
			// Replaces all earlier content; every kind and section is added, even one with no
			// FieldView elements.
			m_Reports = new ReportKindDictionary();
			XmlDocument doc = new XmlDocument();
			// Stops external resources from being fetched while the file loads.
			doc.XmlResolver = null;
			doc.Load(xmlFileName);
			XmlElement reports = doc.DocumentElement;
			XmlNodeList nodeList = reports.SelectNodes("ReportKind");
			foreach (XmlNode reportKind in nodeList)
			{
				ReportKind rk = (ReportKind)Enum.Parse(typeof(ReportKind), reportKind.Attributes["Name"].Value);
				if (!m_Reports.ContainsKey(rk))
					m_Reports.Add(rk, new ReportSectionDictionary());
				XmlNodeList reportSectionList = reportKind.SelectNodes("ReportSection");
				foreach (XmlNode reportSection in reportSectionList)
				{
					ReportSection rs = (ReportSection)Enum.Parse(typeof(ReportSection), reportSection.Attributes["Name"].Value);
					if (!m_Reports[rk].ContainsKey(rs))
						m_Reports[rk].Add(rs, new ListOfFields());
					XmlNodeList fieldViewList = reportSection.SelectNodes("FieldView");
					foreach (XmlNode fview in fieldViewList)
					{
						FieldView fv = new FieldView((XmlElement)fview);
						m_Reports[rk][rs].Add(fv);
					}
				}
			}
		}
		public List<ReportSection> GetAvailableReportSections(ReportKind repKind)
		{
			List<ReportSection> sections = new List<ReportSection>();
			// Throws KeyNotFoundException for a kind that is not loaded.
			foreach (ReportSection rs in m_Reports[repKind].Keys)
				sections.Add(rs);
			return sections;
		}
	}
}
