using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Text.RegularExpressions;


namespace Lanralin.Core
{
	internal class CompanyDictionary : Dictionary<int, Company>
	{
	}
	public class CompanyList : List<Company>
	{
	}
	/// <summary>
	/// Implements a singleton design pattern for handling a single instance of a CompaniesManager object.
	/// </summary>
	public class CompaniesManager : ISADataProviderListener
	{
		/// <summary>
		/// Holds the single instance of the CompaniesManager object.
		/// </summary>
		private static CompaniesManager m_Instance;
		/// <summary>
		/// Used in the singleton design pattern for locking the object during access.
		/// </summary>
		private static object m_SyncLockObject = new object();
		/// <summary>
		/// Keyed by company ID; it is replaced with a new dictionary on every reload and is empty
		/// until the provider has initialized.
		/// </summary>
		CompanyDictionary m_Companies;
		/// <summary>
		/// The singleton constructor. Is called only once by the static property Instance.
		/// </summary>
		private CompaniesManager()
		{
			// we need to request to initialize these twice, incase SADataProvider was already initialized
			InitCompanies();
			// The companies are loaded before registering, so a provider that already finished
			// initializing is covered, and a later finish event reloads the list.
			SADataProvider.Instance.AddListener(this);
		}

		public void SAProviderDataChanged()
		{
		}

		public void SAProviderFinishInitialize()
		{
			InitCompanies();
		}



		private bool InitCompanies()
		{
			// A new dictionary is created first, so when the provider is not yet initialized,
			// lookups find an empty list rather than a null reference.
			m_Companies = new CompanyDictionary();
			if (!SADataProvider.Instance.Initialized)
				return false;
			int id;
			string name, fullName, kind;
			Company company;
			foreach (DataRow row in SADataProvider.Instance.CompaniesTable.Rows)
			{
				id = Convert.ToInt32(row["ID"]);
				name = Convert.ToString(row["Name"]);
				fullName = Convert.ToString(row["FullName"]);
				kind = Convert.ToString(row["Kind"]);
				company = new Company(id, name, fullName, kind);
				// Add throws on a repeated ID, so the companies table must hold each ID at most
				// once.
				m_Companies.Add(company.CompanyId, company);
			}
			return true;
		}
		/// <summary>
		/// Returns a Company with a specified ID.
		/// </summary>
		/// <param name="companyId">Company ID.</param>
		/// <returns></returns>
		public Company GetCompanyById(int companyId)
		{
			// An unknown ID returns null rather than throwing.
			if (!m_Companies.ContainsKey(companyId))
				return null;
			return m_Companies[companyId];
		}

		public CompanyList Search(string searchPattern, CompanySearchOptions searchOptions)
		{
			// The pattern is a regular expression, not a plain substring, and an invalid pattern
			// throws when the Regex is built.
			CompanyList found = new CompanyList();
			Regex r;
			if ((searchOptions & CompanySearchOptions.CaseSensitive) != 0)
				r = new Regex(searchPattern, RegexOptions.Compiled);
			else
				r = new Regex(searchPattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);
			bool name = ((searchOptions & CompanySearchOptions.SearchName) != 0);
			bool fullName = ((searchOptions & CompanySearchOptions.SearchFullName) != 0);
			foreach (Company c in m_Companies.Values)
			{
				// Each company is added at most once, even when both its name and its full name
				// match.
				if (name && r.Match(c.Name).Success)
					found.Add(c);
				else if (fullName && r.Match(c.FullName).Success)
					found.Add(c);
			}
			return found;
		}

		/// <summary>
		/// A single access point to the CompaniesManager object instance.
		/// </summary>
		public static CompaniesManager Instance
		{
			get
			{
				// Double-checked locking: the unlocked test skips the lock once the instance
				// exists, and the second test stops two threads that both saw null from each
				// building it.
				if (m_Instance == null)
				{
					lock (m_SyncLockObject)
					{
						if (m_Instance == null)
							m_Instance = new CompaniesManager();
					}
				}
				return m_Instance;
			}
		}
	}
	/// <summary>
	/// Implements an object to abstract a company.
	/// </summary>
	public class Company
	{
		/// <summary>
		/// -1 stays the ID for a company made with the default constructor.
		/// </summary>
		private int m_CompanyId = -1;
		private string m_Name;
		private string m_FullName;
		private Branch m_Branch;
		private string m_Kind;
		private Company()
		{
		}
		public Company(int companyId)
		{	// sets the id and refreshes the data from the data provider
			// Goes through the setter so the name, full name and branch are fetched from the
			// provider; the setter skips the fetch when the ID equals the current -1.
			this.CompanyId = companyId;
		}
		/// <summary>
		/// Used by the company manager to create a pre-configured instance.
		/// </summary>
		/// <param name="companyId"></param>
		/// <param name="name"></param>
		/// <param name="fullName"></param>
		/// <param name="kind"></param>
		public Company(int companyId, string name, string fullName, string kind)
		{
			m_CompanyId = companyId;
			m_Name = name;
			m_FullName = fullName;
			// Only the branch is looked up here; name, full name and kind come straight from the
			// caller's table row.
			m_Branch = SADataProvider.Instance.GetBranch(m_CompanyId);
			m_Kind = kind;
		}
		/// <summary>
		/// Creates a copy of the current Company object.
		/// </summary>
		/// <returns></returns>
		public Company Copy()
		{
			// The copy is rebuilt from the provider by ID and carries the Kind, which the provider
			// does not give.
			Company copy = new Company(CompanyId);
			copy.m_Kind = m_Kind;
			return copy;
		}
		public void RefreshData()
		{
			m_Name = SADataProvider.Instance.GetCompanyName(m_CompanyId);
			m_FullName = SADataProvider.Instance.GetCompanyFullName(m_CompanyId);
			m_Branch = SADataProvider.Instance.GetBranch(m_CompanyId);
		}
		/// <summary>
		/// The standard equality operator.
		/// </summary>
		/// <param name="a">Operand A.</param>
		/// <param name="b">Operand B.</param>
		public static bool operator ==(Company a, Company b)
		{
			if (Object.ReferenceEquals(a, b))
				return true;
			if (((object)a == null) || ((object)b == null))
				return false;
			return a.CompanyId == b.CompanyId;
		}
		/// <summary>
		/// The standard not equal operator.
		/// </summary>
		/// <param name="a">Operand A.</param>
		/// <param name="b">Operand B.</param>
		public static bool operator !=(Company a, Company b)
		{
			return !(a == b);
		}
		/// <summary>
		/// A display string representing the Company object.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}
		/// <summary>
		/// The standard Equals object member.
		/// </summary>
		/// <param name="obj">Object to compare against.</param>
		public override bool Equals(object obj)
		{
			return this == obj as Company;
		}
		/// <summary>
		/// The standard hash code object member.
		/// </summary>
		public override int GetHashCode()
		{
			return this.CompanyId.GetHashCode();
		}
		/// <summary>
		/// The company database id in SA.
		/// </summary>
		public int CompanyId
		{
			get
			{
				return m_CompanyId;
			}
			set
			{
				// A value equal to the current ID is ignored, and so is an invalid ID once the
				// provider is initialized; before initialization any ID is accepted.
				if (m_CompanyId == value || (SADataProvider.Instance.Initialized && !SADataProvider.Instance.IsValidCompanyId(value)))
					return;
				m_CompanyId = value;
				RefreshData();
			}
		}
		/// <summary>
		/// The company name in SA.
		/// </summary>
		public string Name
		{
			get
			{
				return m_Name;
			}
		}
		/// <summary>
		/// The company full name in SA.
		/// </summary>
		public string FullName
		{
			get
			{
				return m_FullName;
			}
		}
		/// <summary>
		/// The company Branch (read-only) object.
		/// </summary>
		public Branch Branch
		{
			get
			{
				return m_Branch;
			}
		}
		/// <summary>
		/// The company report kind object.
		/// </summary>
		public string Kind
		{
			get
			{
				return m_Kind;
			}
		}
		/// <summary>
		/// The company report kind enum type object.
		/// </summary>
		public ReportKind RepKind
		{
			get
			{
				// char.Parse needs Kind to be exactly one character; null, empty or longer strings
				// throw.
				return SaConvert.ToReportKind(char.Parse(Kind));
			}
		}
	}
}
