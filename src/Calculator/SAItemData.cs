/*
 * Loads the statement data for one item in the background. SAItemData finds the item's company
 * from its issuer number and fetches the company's balance table, and SAItemReport, built from a
 * loaded SAItemData, extracts one report section for one period kind from that table. Each object
 * runs its load once on a thread-pool timer after Start, and a failed load marks the item's symbol
 * bad in the shared SAItemDataManager. Until a load ends, Table or ReportTable stays null, which
 * is how callers tell that a load is still pending.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using System.Data;

namespace Lanralin.Core.Calculator
{
	#region SAItemData
	public class SAItemData
	{
		// construction
		protected SAItemData()
		{
			Initialize();
		}
		public SAItemData(String userId, Item item, Int32 issuer, ICoreServer serv)
			: this()
		{
			Item = item;
			CoreServ = serv;
			UserId = userId == null ? "" : userId;
			Issuer = issuer;
			Company = null;
			Table = null;
		}
		// properties
		public ICoreServer CoreServ
		{
			get; protected set;
		}
		public DateTime AccessDataTime
		{
			get; set;
		}
		public String UserId
		{
			get; protected set;
		}
		public Item Item
		{
			get; protected set;
		}
		public Int32 Issuer
		{
			get; protected set;
		}
		public DataTable Table
		{
			get; protected set;
		}
		public Company Company
		{
			get; protected set;
		}
		protected virtual bool DoGetSAData()
		{
			// When the provider is not initialized yet, nothing is loaded, but the item is not
			// marked bad.
			if (!SADataProvider.Instance.Initialized)
				return true;
				
			Logger.WriteVerbose("SAItemData: getting data for item ({0})", Item.Symbol);
			this.Company = GetCompany();
			if (this.Company == null)
				return false;
			Table = SADataProvider.Instance.GetCompanyBalanceTable(this.Company.CompanyId);
			return Table != null;
		}
		private Company GetCompany()
		{
			// A negative issuer, such as the -1 or -2 from GetItemIssuerNumber, has no company.
			if (Issuer < 0)
				return null;
			Int32 CompanyId = SADataProvider.Instance.GetCompanyId(Issuer);
			Company company = null;
			if (CompanyId > -1)
				company = CompaniesManager.Instance.GetCompanyById(CompanyId);
			return company;
		}
		protected void Initialize()
		{
			if (m_Timer != null)
				return;
			// Created stopped; Start fires a single run at once with no repeat.
			m_Timer = new Timer(TimerReadValues, null, Timeout.Infinite, Timeout.Infinite);			
		}
		/// <summary>
		/// Runs on a timer thread; the timer is stopped first, so the load happens once.
		/// </summary>
		protected virtual void TimerReadValues(Object state)
		{
			Stop();
			if (Item == null)
				return;
			if (!DoGetSAData())
				SAItemDataManager.Instance.m_BadItems.TryAdd(Item.Symbol, true);
		}
		public virtual void Start()
		{
			if (Item == null)
				return;
			m_Timer.Change(0, Timeout.Infinite);
		}	
		public virtual void Stop()
		{
			m_Timer.Change(Timeout.Infinite, Timeout.Infinite);
		}	

		protected Timer m_Timer;
	} // end class SAItemData
	#endregion

	#region SAItemReport
	public class SAItemReport : SAItemData
	{
		public SAItemReport(SAItemData saitem, ReportSection repSection, PeriodKind periodKind)
			: base()
		{
			Section = repSection;
			Period = periodKind;
			// A null source leaves Item null, so Start does nothing and the report never loads;
			// Issuer is not copied, because the report only works from the loaded Table.
			if (saitem == null)
				return;
				
			Item = saitem.Item;
			Table = saitem.Table;
			Company = saitem.Company;
			UserId = saitem.UserId;
			CoreServ = saitem.CoreServ;
		}
		public ReportSection Section
		{
			get; private set;
		}
		public PeriodKind Period
		{
			get; private set;
		}
		public DataTable ReportTable
		{
			get; private set;
		}
		/// <summary>
		/// Works only from the copied balance table; with no table the load fails and the item is
		/// marked bad.
		/// </summary>
		protected override bool DoGetSAData()
		{
			if (Table == null)
				return false;
			Logger.WriteVerbose("SAItemReport: getting data for item ({0}, {1})", Item.Symbol, Section);
			ReportTable = SADataProvider.Instance.GetReportSection(Table, Section, Period);
			return ReportTable != null;
		}
	}
	#endregion
} // end namespace Lanralin.Core.Calculator
