/*
 * Keeps one process-wide cache of item loaders keyed by symbol and one of report loaders keyed by
 * symbol, section and period kind, each dictionary guarded by a lock on itself, plus a concurrent
 * set of symbols known to have no data. GetSAItemReport creates and starts the loaders on demand
 * and returns whatever exists so far, so callers retry until the tables are loaded. Initialize
 * must run first to set CoreServ and start a background thread that drops, every minute, entries
 * not read for five minutes; Cleanup drops everything at once.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Collections.Concurrent;

namespace Lanralin.Core.Calculator
{
	#region SAItemDataManager implementation
	public class SAItemDataManager
	{
		#region class fields
		private static SAItemDataManager m_Instance = null;
		/// <summary>
		/// Core field read for each item to learn its issuer number.
		/// </summary>
		private static String IssuerFld = "issuer_num";
		#endregion

		#region class members
		private Thread								m_ClearCacheThread	= null;
		private Dictionary<String, SAItemData>		m_SADataItems		= new Dictionary<String, SAItemData>();
		private Dictionary<String, SAItemReport>	m_ReportKindDictionary = new Dictionary<String, SAItemReport>();
		/// <summary>
		/// Written from request threads and from SAItemData timer threads.
		/// </summary>
		internal	ConcurrentDictionary<String, Boolean>	
										m_BadItems          = new ConcurrentDictionary<String, Boolean> ();
		
		#endregion

		#region construction
		private SAItemDataManager()
		{
		}
		/// <summary>
		/// Created on first access and then reused.
		/// </summary>
		public static SAItemDataManager Instance
		{
			get
			{
				if (m_Instance == null)
					m_Instance = new SAItemDataManager();
				return m_Instance;
			}
		}
		#endregion

		#region class properties
		public ICoreServer CoreServ
		{
			get; private set;
		}
		#endregion

		#region public interface
		public void Initialize(ICoreServer serv)
		{
			CoreServ = serv;
			InitClearCacheThreadCallback();
		}
		/// <summary>
		/// Reads the item's issuer_num value: an Int32 is used as is, a Double is truncated so
		/// 123.9 gives 123, text is parsed, and anything else gives -1. A NotFound result gives -2
		/// whatever its type, and callers take that as a bad item.
		/// </summary>
		public Int32 GetItemIssuerNumber(String userId, Item item)
		{
			Object data = CoreServ.GetData(userId, item.Symbol, IssuerFld, null);
			Int32 num = -1;
			if (data is Int32)
				num = (Int32)data;
			else
			if (data is Double)
				num = (Int32)(Double)data;
			else if (data is String && !Int32.TryParse((String)data, out num))
				num = -1;
			if (data != null && data.ToString() == CoreResult.NotFound.ToString())
				return -2;
			return num;
		}

		public Int32 SADataItemsCount
		{
			get {return m_SADataItems.Count;}
		}
		public Int32 ReportKindDictionaryCount
		{
			get {return m_ReportKindDictionary.Count;}
		}
		public bool IsBadItem(Item item)
		{
			return item == null || item.Symbol == "" || m_BadItems.ContainsKey(item.Symbol);
		}
		#endregion
	
		/// <summary>
		/// Returns the loader for the item and creates and starts one on first use; the issuer
		/// number is read on every call, before the lock. A new loader with a negative issuer is
		/// kept but never started, and its symbol is marked bad. Each call refreshes the access
		/// time that the cleanup thread checks.
		/// </summary>
		private SAItemData GetSAItemData(String userId, Item item)
		{
			if (item == null || item.Symbol == "")
				return null;
			Int32 num = GetItemIssuerNumber(userId, item);
			if (num == -2)
			{
				m_BadItems.TryAdd(item.Symbol, true);
				return null;
			}
			lock (m_SADataItems)
			{
				SAItemData saitem;
				if (!m_SADataItems.TryGetValue(item.Symbol, out saitem))
				{
					saitem = new SAItemData(userId, item, num, CoreServ);
					m_SADataItems.Add(item.Symbol, saitem);
					if (num >= 0)
						saitem.Start();
					else
						m_BadItems.TryAdd(item.Symbol, true);
				}
				saitem.AccessDataTime = DateTime.Now;
				return saitem;
			}
		}
		private String GetKey(Item item, ReportSection repSection, PeriodKind periodKind)
		{
			// The symbol "ABC" with Balance and CalcYearly gives "ABC-Balance-CalcYearly".
			return String.Format("{0}-{1}-{2}", item.Symbol, repSection, periodKind);
		}

		/// <summary>
		/// Initializes the data provider on the first call and returns null until it reports
		/// Initialized. The report lock is held while GetSAItemData takes the item lock, so here
		/// the two locks are taken in that order. No report is made until the item's balance table
		/// has loaded, and a new report starts its own load, so its ReportTable is null at first.
		/// </summary>
		public SAItemReport GetSAItemReport(String userId, Item item, ReportSection repSection, PeriodKind periodKind)
		{			
			if (SADataProvider.Instance.InitStat == SADataProvider.InitilizeStat.None)
				SADataProvider.Instance.Initialize(CoreServ);
			if (SADataProvider.Instance.InitStat != SADataProvider.InitilizeStat.Initialized)
				return null;
			if (item == null || item.Symbol == "")
				return null;
			lock (m_ReportKindDictionary)
			{
				String key = GetKey(item, repSection, periodKind);
				SAItemReport saireport;
				if (!m_ReportKindDictionary.TryGetValue(key, out saireport))
				{
					SAItemData saitem = GetSAItemData(userId, item);
					if (saitem == null)
						return null;
					if (saitem.Table == null)
						return null;					
					saireport = new SAItemReport(saitem, repSection, periodKind);
					m_ReportKindDictionary.Add(key, saireport);
					saireport.Start();
				}
				saireport.AccessDataTime = DateTime.Now;
				return saireport;
			}
		}
		private void RemoveReportKind(Item item, ReportSection repSection, PeriodKind periodKind)
		{
			if (item == null || item.Symbol == "")
				return;
			String key = GetKey(item, repSection, periodKind);
			lock (m_ReportKindDictionary)
			{
				if (!m_ReportKindDictionary.ContainsKey(key))
					return;
				m_ReportKindDictionary.Remove(key);
			}
		}
		public void RemoveReportKind(SAItemReport report)
		{
			RemoveReportKind(report.Item, report.Section, report.Period);
		}
		/// <summary>
		/// Empties both caches and the bad-item set, so every item is looked up again on its next
		/// request.
		/// </summary>
		public void Cleanup()
		{
			lock(m_SADataItems)
				m_SADataItems.Clear();
			lock(m_ReportKindDictionary)
				m_ReportKindDictionary.Clear();
			m_BadItems.Clear();
		}
		
		#region threads
		protected void InitClearCacheThreadCallback()
		{
			if (m_ClearCacheThread != null)
				return;
			m_ClearCacheThread = new Thread(ClearCacheThreadCallback);
			m_ClearCacheThread.IsBackground = true;
			m_ClearCacheThread.Start();
		}
		/// <summary>
		/// Every minute, removes entries whose last access is at least 5 minutes (300000 ms) old;
		/// keys are collected first because a Dictionary cannot be changed while it is being
		/// enumerated. An error is logged, and the sweep of the other dictionary and the loop go
		/// on.
		/// </summary>
		protected void ClearCacheThreadCallback()
		{
			Int32 holdingTimeMs	    = (Int32)(new TimeSpan(0, 5, 0).TotalMilliseconds);
			Int32 timeToBreathMs    = (Int32)(new TimeSpan(0, 1, 0).TotalMilliseconds);
			while (true)
			{
				DateTime now = DateTime.Now;
				lock (m_SADataItems)
				{
					try
					{
						List<String> removeList = new List<String>();
						foreach (SAItemData item in m_SADataItems.Values)
						{
							TimeSpan age = now - item.AccessDataTime;
							if (age.TotalMilliseconds >= holdingTimeMs)
								removeList.Add(item.Item.Symbol);
						}
						for (Int32 i = 0; i < removeList.Count; i++)
							m_SADataItems.Remove(removeList[i]);
					}
					catch
					{
						Logger.WriteError("fail to clean SA items cache");
					}
				}
				lock(m_ReportKindDictionary)
				{
					try
					{
						List<String> removeList = new List<String>();
						foreach (String key in m_ReportKindDictionary.Keys)
						{
							SAItemReport saireport = m_ReportKindDictionary[key];
							TimeSpan age = now - saireport.AccessDataTime;
							if (age.TotalMilliseconds >= holdingTimeMs)
								removeList.Add(key);
						}
						for (Int32 i = 0; i < removeList.Count; i++)
							m_ReportKindDictionary.Remove(removeList[i]);
					}
					catch
					{
						Logger.WriteError("fail to clean SA items Reports cache");
					}
				}
				Thread.Sleep(timeToBreathMs);
			}
		}
		#endregion
	} // end class SAItemDataManager
	#endregion
} // end namespace Lanralin.Core.Calculator
