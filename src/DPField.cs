using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Lanralin.Core
{
	/// <summary>
	/// One field definition, read from a pipe-separated text line or from an XML Field element, and
	/// written back to XML.
	/// </summary>
	public class DPField : ICloneable
	{
		/// <summary>
		/// Based on the DP98 documentation
		/// Represents the get first expression in the record definition
		/// 
		/// e.g.
		/// סה"כ קרקעות בישראל
		/// 
		/// </summary>
		private string m_DBField;
		/// <summary>
		/// Based on the DP98 documentation
		/// First field in the record definition
		/// </summary>
		private bool m_IsRelField;
		/// <summary>
		/// Based on the DP98 documentation
		/// The second expression in the record definition - a dictionary of ReportKind specific captions
		/// </summary>
		private Dictionary<ReportKind, string> m_Captions;

		#region DPField Has No Setter
		private string m_Caption;
		private bool m_IsAccField;
		private bool m_IsValField;
		private bool m_IsBalField;
		private InternalPercentRefType m_InternalPercentRefTo;
		private FormatType m_ValFmt;
		private FormatType m_PercFmt;
		private string m_Section;
		private string m_Symbol;
		private string m_Header;
		private string m_CompKind;

		#endregion

		public DPField()
		{
			Init();
		}
		private DPField(string dbfield, 
			string symbol, string section, string compkind, 
			bool isRelField, Dictionary<ReportKind, string> captions, 
			string caption, string header, 
			bool isAccField, bool isValField, bool isBalField, 
			InternalPercentRefType internalPercentRefTo, 
			FormatType valFmt, FormatType percFmt)
		{
			m_DBField = dbfield;
			m_Symbol = symbol;
			m_Section = section;
			m_CompKind = compkind;
			m_IsRelField = isRelField;
			m_Captions = captions;
			m_Caption = caption;
			m_Header = header;
			m_IsAccField = isAccField;
			m_IsValField = isValField;
			m_IsBalField = isBalField;
			m_InternalPercentRefTo = internalPercentRefTo;
			m_ValFmt = valFmt;
			m_PercFmt = percFmt;
		}

		private void Init()
		{
			m_DBField = string.Empty;
			m_IsRelField = false;
			// Sized for one caption per ReportKind value.
			m_Captions = new Dictionary<ReportKind, string>(Enum.GetValues(typeof(ReportKind)).Length);
			m_Caption = string.Empty;
			m_Header = string.Empty;
			m_IsAccField = false;
			m_IsValField = false;
			m_IsBalField = false;
			m_InternalPercentRefTo = InternalPercentRefType.IN_NONE;
			m_ValFmt = FormatType.FMT_STR;
			m_PercFmt = FormatType.FMT_STR;
			m_Section = string.Empty;
			m_Symbol = string.Empty;
			m_CompKind = string.Empty;
		}
		public string GetCaption(ReportKind cType)
		{
			// Throws KeyNotFoundException for a kind with no caption, and NullReferenceException
			// after captions were cleared or loaded from XML.
			return m_Captions[cType];
		}
		public XmlElement GetXmlElement(XmlDocument doc)
		{
			XmlElement fieldElement = doc.CreateElement("Field");
			XmlAttribute att = doc.CreateAttribute("DBField");
			// The raw fields go out for DBField and Caption, but the Symbol, Header and CompKind
			// properties fall back to other values when empty, so those fallbacks are saved as
			// literal text.
			att.Value = m_DBField.ToString();
			fieldElement.Attributes.Append(att);

			att = doc.CreateAttribute("Symbol");
			att.Value = this.Symbol.ToString();
			fieldElement.Attributes.Append(att);

			att = doc.CreateAttribute("Header");
			att.Value = this.Header.ToString();
			fieldElement.Attributes.Append(att);

			att = doc.CreateAttribute("Section");
			att.Value = this.Section.ToString();
			fieldElement.Attributes.Append(att);

			att = doc.CreateAttribute("CompKind");
			att.Value = this.CompKind.ToString();
			fieldElement.Attributes.Append(att);

			att = doc.CreateAttribute("IsRelField");
			att.Value = m_IsRelField.ToString();
			fieldElement.Attributes.Append(att);

			att = doc.CreateAttribute("Caption");
			att.Value = m_Caption;
			fieldElement.Attributes.Append(att);

			att = doc.CreateAttribute("IsAccField");
			att.Value = m_IsAccField.ToString();
			fieldElement.Attributes.Append(att);

			att = doc.CreateAttribute("IsValField");
			att.Value = m_IsValField.ToString();
			fieldElement.Attributes.Append(att);

			att = doc.CreateAttribute("IsBalField");
			att.Value = m_IsBalField.ToString();
			fieldElement.Attributes.Append(att);

			att = doc.CreateAttribute("InternalPercentRefTo");
			att.Value = m_InternalPercentRefTo.ToString();
			fieldElement.Attributes.Append(att);

			att = doc.CreateAttribute("ValFmt");
			att.Value = m_ValFmt.ToString();
			fieldElement.Attributes.Append(att);

			att = doc.CreateAttribute("PercFmt");
			att.Value = m_PercFmt.ToString();
			fieldElement.Attributes.Append(att);

			return fieldElement;
		}
		public void LoadFromElement(XmlElement xmlElement)
		{
			// DBField, IsRelField, Caption, the three flags and the three enums are required; a
			// missing attribute throws NullReferenceException, and a bad value throws from Parse.
			m_DBField = xmlElement.Attributes["DBField"].Value;
			XmlAttribute symbolAtt = xmlElement.Attributes["Symbol"];
			if (symbolAtt != null) 
				m_Symbol = symbolAtt.Value;

			m_Section = "Default";
			XmlAttribute secAtt = xmlElement.Attributes["Section"];
			if (secAtt != null)
				m_Section = secAtt.Value;

			m_CompKind = "";
			XmlAttribute compkindAtt = xmlElement.Attributes["CompKind"];
			if (compkindAtt != null)
				m_CompKind = compkindAtt.Value;
			XmlAttribute headerAtt = xmlElement.Attributes["Header"];
			if (headerAtt != null)
				m_Header = headerAtt.Value;


			m_IsRelField = bool.Parse(xmlElement.Attributes["IsRelField"].Value);
			// XML holds only the single Caption, so the per-kind captions are gone and GetCaption
			// cannot be used on a field loaded this way.
			m_Captions = null;
			m_Caption = xmlElement.Attributes["Caption"].Value;
			m_IsAccField = bool.Parse(xmlElement.Attributes["IsAccField"].Value);
			m_IsValField = bool.Parse(xmlElement.Attributes["IsValField"].Value);
			m_IsBalField = bool.Parse(xmlElement.Attributes["IsBalField"].Value);
			m_InternalPercentRefTo = (InternalPercentRefType)Enum.Parse(typeof(InternalPercentRefType), xmlElement.Attributes["InternalPercentRefTo"].Value);
			m_ValFmt = (FormatType)Enum.Parse(typeof(FormatType), xmlElement.Attributes["ValFmt"].Value);
			m_PercFmt = (FormatType)Enum.Parse(typeof(FormatType), xmlElement.Attributes["PercFmt"].Value);
		}
		/// <summary>
		/// Loads a DB record into the DP67 item, based on the format of the
		/// SA.Options.Bat output.
		/// This function assumes that all the entries are separated by "|"
		/// </summary>
		public void LoadFromTxtFileLine(string fieldStrRepresentation, bool calculateCaptions)
		{
			// Resets every member first so nothing from an earlier load carries over, and gives a
			// fresh caption dictionary to add into.
			this.Init();
			fieldStrRepresentation = Lanralin.Hebrew.L2P(fieldStrRepresentation, false);
			string[] result = fieldStrRepresentation.Split(new Char[] { '|' });
			if (result.Length < 14)
				throw new ArgumentException("error - the field representation string is not formatted well.", "fieldStrRepresentation");
			// Columns 2 to 7 are the six captions, and they get the extra conversion the other
			// columns do not; a line needs at least 14 columns, as checked above.
			for (int i = 2; i < 8; i++)
				result[i] = Hebrew.L2P(result[i], true);
			m_DBField = result[0].Trim();
			m_IsRelField = bool.Parse(result[1].Trim());
			string cRegular = result[2].Trim();
			string cRE = result[3].Trim();
			// With calculateCaptions, an empty kind-specific caption falls back to the Regular
			// caption; e.g. "|||" in the real-estate column yields the Regular text.
			if (calculateCaptions && cRE.Length == 0)
				cRE = cRegular;
			string cInv = result[4].Trim();
			if (calculateCaptions && cInv.Length == 0)
				cInv = cRegular;
			string cOil = result[5].Trim();
			if (calculateCaptions && cOil.Length == 0)
				cOil = cRegular;
			string cBnk = result[6].Trim();
			if (calculateCaptions && cBnk.Length == 0)
				cBnk = cRegular;
			string cIns = result[7].Trim();
			if (calculateCaptions && cIns.Length == 0)
				cIns = cRegular;
			m_Captions.Add(ReportKind.Regular, cRegular);
			m_Captions.Add(ReportKind.RealEstate, cRE);
			m_Captions.Add(ReportKind.Investments, cInv);
			m_Captions.Add(ReportKind.Oil, cOil);
			m_Captions.Add(ReportKind.Bank, cBnk);
			m_Captions.Add(ReportKind.Insurance, cIns);
			// The flag and format columns are not trimmed, so surrounding spaces make bool.Parse
			// or Enum.Parse throw.
			m_IsAccField = bool.Parse(result[8]);
			m_IsValField = bool.Parse(result[9]);
			m_IsBalField = bool.Parse(result[10]);
			m_InternalPercentRefTo = (InternalPercentRefType)Enum.Parse(typeof(InternalPercentRefType), result[11]);
			m_ValFmt = (FormatType)Enum.Parse(typeof(FormatType), result[12]);
			m_PercFmt = (FormatType)Enum.Parse(typeof(FormatType), result[13]);
		}
		public List<ReportKind> GetAvailableReportKinds()
		{
			List<ReportKind> list = new List<ReportKind>();

			if (m_Captions != null)
				foreach (ReportKind rt in m_Captions.Keys)
					if (m_Captions.ContainsKey(rt) && !string.IsNullOrEmpty(m_Captions[rt])
						&& string.Compare(m_Captions[rt], "*") != 0)
						list.Add(rt);
			return list;
		}
		public void CleanCaptionsExcept(ReportKind repKindToKeep)
		{
			if (m_Captions != null && m_Captions.ContainsKey(repKindToKeep))
			{
				// Collapses to the one caption for the given kind; after this the per-kind
				// dictionary is gone and the same call throws.
				m_Caption = m_Captions[repKindToKeep];
				m_Captions = null;
			}
			else
				throw new Exception(string.Format("This object doesn't contain a caption for the specified ReportKind: {0}", repKindToKeep));
		}
		public void CleanCaptions()
		{
			m_Captions = null;
		}

		#region DPField Properties
		/// <summary>
		/// Based on the DP98 documentation
		/// Represents the get first expression in the record definition
		/// </summary>
		public string DBField { get { return m_DBField; } set { m_DBField = value; } }
		/// <summary>
		/// The symbol that was loaded from the fld file field record. if missing, the dbfield will be returned as symbol
		/// </summary>
		public string Symbol
		{
			get
			{
				if (string.IsNullOrEmpty(m_Symbol))
					return this.DBField;
				return m_Symbol;
			}
			set { m_Symbol = value; }
		}
		/// <summary>
		/// The section that was loaded from the fld file field record
		/// </summary>
		public string Section
		{
			get { return m_Section; }
			set { m_Section = value; }
		}
		/// <summary>
		/// The CompKind that was loaded from the fld file field record
		/// </summary>
		public string CompKind
		{
			get { return m_CompKind; }
			set { m_CompKind = value; }
		}
		/// <summary>
		/// Based on the DP98 documentation
		/// First field in the record definition
		/// </summary>
		public bool IsRelField { get { return m_IsRelField; } }
		public bool IsAccField { get { return m_IsAccField; } }
		public bool IsBalField { get { return m_IsBalField; } }
		public bool IsValField { get { return m_IsValField; } }
		internal InternalPercentRefType InternalPercentRefTo { get { return m_InternalPercentRefTo; } }
		public FormatType ValFmt { get { return m_ValFmt; } }
		public FormatType PercFmt { get { return m_PercFmt; } }
		/// <summary>
		/// The caption that will be used in auto-generated headers above hte field name.
		/// </summary>
		public string Caption
		{
			get
			{
				if (string.IsNullOrEmpty(m_Caption))
					return this.Symbol;
				return m_Caption;
			}
			set { m_Caption = value; }
		}
		/// <summary>
		/// Represents the header name that will be used on top of that field.
		/// </summary>
		public string Header
		{
			get
			{
				if (string.IsNullOrEmpty(m_Header))
					return this.Caption;
				return m_Header;
			}
			set { m_Header = value; }
		}
		#endregion
		#region ICloneable Members

		public object Clone()
		{
			// The caption dictionary is shared by reference, so adding to the clone's captions
			// also changes the original's.
			return new DPField(
			m_DBField,
			m_Symbol, m_Section, m_CompKind,
			m_IsRelField, m_Captions,
			m_Caption, m_Header,
			m_IsAccField, m_IsValField, m_IsBalField,
			m_InternalPercentRefTo,
			m_ValFmt, m_PercFmt);
		}

		#endregion
	}

}
