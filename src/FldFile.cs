/*
 * Loads field definitions from a pipe-separated text file or from XML into a dictionary keyed by
 * DBField, plus a grouping by report section that holds the same DPField objects. Each load
 * replaces both collections. SaveToXmlFile writes the flat dictionary, which LoadFromXml reads
 * back.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Lanralin.Core
{
	internal class FldFile
	{
		/// <summary>
		/// Contains a list of all the DPFields: instantiated by LoadFromTxtFile.
		/// </summary>
		private Dictionary<string, DPField> m_Fields = new Dictionary<string, DPField>();
		/// <summary>
		/// The fields grouped by report section: started anew by each load method, like m_Fields.
		/// </summary>
		private ReportSectionDPFieldDictionary m_ReportSectionFields = new ReportSectionDPFieldDictionary();
		public FldFile()
		{
		}

		public void LoadFromTxtFile(string saFieldsFileName, bool calculateCaptions)
		{
			using System.IO.StreamReader file = new System.IO.StreamReader(saFieldsFileName, Encoding.GetEncoding(Hebrew.OemCodePage));
			// Both collections are replaced before reading, so a line that fails to parse leaves
			// them holding only the fields read before it.
			m_Fields = new Dictionary<string, DPField>();
			m_ReportSectionFields = new ReportSectionDPFieldDictionary();
			while (!file.EndOfStream)
			{ // read the file
				string line = Lanralin.Hebrew.L2P(file.ReadLine(), false);
				// Blank lines and lines whose trimmed text starts with // are skipped; any other
				// line must parse as a field or LoadFromTxtFileLine throws.
				if (!line.Trim().StartsWith("//") && line.Trim().Length != 0)
				{
					DPField field = new DPField();
					field.LoadFromTxtFileLine(line, calculateCaptions);
					// Dictionary.Add throws on a repeated DBField, so each DBField must appear
					// only once in the file.
					m_Fields.Add(field.DBField, field);

					// The field's section string picks its group; the list is made on first use
					// and keeps fields in file order.
					ReportSection section = SaConvert.StringReportSection(field.Section);
					DPFieldList dpListForthisSection;
					if (!m_ReportSectionFields.TryGetValue(section, out dpListForthisSection))
					{
						dpListForthisSection = new DPFieldList();
						m_ReportSectionFields.Add(section, dpListForthisSection);
					}
					dpListForthisSection.Add(field);
				}
			}
			file.Close();
		}
		public void SaveToXmlFile(string xmlFileName)
		{
			XmlDocument doc = new XmlDocument();
			XmlDeclaration rootElement = doc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
			doc.AppendChild(rootElement);
			XmlElement fieldsElement = doc.CreateElement("Fields");
			foreach (DPField field in m_Fields.Values)
			{
				XmlElement fieldElement = field.GetXmlElement(doc);
				fieldsElement.AppendChild(fieldElement);

			}
			doc.AppendChild(fieldsElement);
			doc.Save(xmlFileName);
		}
		public void LoadFromXml(string fileName)
		{
			m_Fields = new Dictionary<string, DPField>();
			m_ReportSectionFields = new ReportSectionDPFieldDictionary();
			XmlDocument doc = new XmlDocument();
			// With no resolver, external resources the document refers to are not fetched while
			// loading.
			doc.XmlResolver = null;
			doc.Load(fileName);
			XmlElement fieldsElement = doc.DocumentElement;
			// Only Field elements directly under the root element are read.
			XmlNodeList nodeList = fieldsElement.SelectNodes("Field");
			foreach (XmlNode fieldElement in nodeList)
			{
				DPField field = new DPField();
				field.LoadFromElement((XmlElement)fieldElement);
				m_Fields.Add(field.DBField, field);

				ReportSection section = SaConvert.StringReportSection(field.Section);
				DPFieldList dpListForthisSection;
				if (!m_ReportSectionFields.TryGetValue(section, out dpListForthisSection))
				{
					dpListForthisSection = new DPFieldList();
					m_ReportSectionFields.Add(section, dpListForthisSection);
				}
				dpListForthisSection.Add(field);
			}
		}
		public Dictionary<string, DPField> Fields
		{
			get { return m_Fields; }
		}
		public ReportSectionDPFieldDictionary ReportSectionFields
		{
			get { return m_ReportSectionFields; }
		}
	}
}
