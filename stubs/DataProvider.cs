// Stand-in for the host server's plug-in types (namespace Lanralin.Aix.DataProvider): a plain stand-in
// of the host's calculated-field base, enough for the host's part to load the plug-in and ask it for
// values; not a rebuild of the host.
using System;
using System.Collections.Generic;
using System.Text;

namespace Lanralin.Aix.DataProvider
{
	public class ParamManager2
	{
	}
	public class ParamsList : List<String>
	{
	}
	public class ParamsValues : Dictionary<String, Object>
	{
	}
	public class Context
	{
	}

	/// <summary>
	/// A field that a provider defines.
	/// </summary>
	public class Field
	{
		public String Symbol { get; set; }
		public String Caption { get; set; }
		public Type Type { get; set; }
		public Formatter Formatter { get; set; }
		public String Group { get; set; }
		public String Header { get; set; }
	}

	/// <summary>
	/// The base of a calculated-field provider: its fields and their groups, the params of each group
	/// and the values that it has calculated.
	/// </summary>
	public abstract class BaseCalcProvider
	{
		private String m_Name;
		private Dictionary<String, Field> m_Fields = new Dictionary<String, Field>();
		private Dictionary<String, ParamsList> m_GroupParams = new Dictionary<String, ParamsList>();
		private Dictionary<String, Object> m_Values = new Dictionary<String, Object>();
		/// <summary>
		/// Kept as the provider sets them; values stay until ClearCache.
		/// </summary>
		protected int m_FldValHoldDur;
		protected int m_NPFldValHoldDur;
		/// <summary>
		/// The group of each field symbol.
		/// </summary>
		protected Dictionary<String, String> FieldToGroup = new Dictionary<String, String>();

		protected BaseCalcProvider(String name, ParamManager2 paramManager)
		{
			m_Name = name;
		}

		public ICoreServer CoreServ
		{
			get; private set;
		}

		public abstract bool IsSuitableForItem(String userId, String fieldsGroup, Item item);
		protected abstract void OnCalculate(String userId, String fieldsGroup, Item item, String Symbol, Context context, ParamsValues pvalues);
		protected abstract Object CalculateAndGetData(String userId, Item item, Field f, Context context, ParamsValues pvalues, bool parmless, String fieldsGroup);
		protected abstract void InitFields();

		public virtual bool Initialize(ICoreServer server)
		{
			CoreServ = server;
			InitFields();
			return true;
		}
		public virtual String GetAttribute()
		{
			return null;
		}
		public virtual String CachedMemoryString()
		{
			lock (m_Values)
				return String.Format("{0}: Fields={1} Values={2}", m_Name, m_Fields.Count, m_Values.Count);
		}
		protected virtual ParamsList GetParams(String fieldsGroup)
		{
			ParamsList list;
			if (m_GroupParams.TryGetValue(fieldsGroup, out list))
				return list;
			return new ParamsList();
		}
		protected virtual bool IgnoreParamForGroup(String p, String fieldsGroup)
		{
			return !GetParams(fieldsGroup).Contains(p);
		}
		public virtual void OnNotification(String msg)
		{
		}

		protected void DefineParam(String param, String fieldsGroup)
		{
			if (!m_GroupParams.ContainsKey(fieldsGroup))
				m_GroupParams.Add(fieldsGroup, new ParamsList());
			m_GroupParams[fieldsGroup].Add(param);
		}
		/// <param name="option">passed by the provider; this stand-in does not use it.</param>
		protected void DefineField(String symbol, String caption, Type type, Formatter formatter, bool option, String fieldsGroup, String header)
		{
			m_Fields.Add(symbol, new Field { Symbol = symbol, Caption = caption, Type = type, Formatter = formatter, Group = fieldsGroup, Header = header });
			FieldToGroup.Add(symbol, fieldsGroup);
		}

		/// <summary>
		/// Keeps a value under the item, the field and the values of its group's params.
		/// </summary>
		protected void SetOutput(Context context, Item item, ParamsValues pvalues, String symbol, Object value)
		{
			lock (m_Values)
				m_Values[GetKey(item, symbol, pvalues)] = value;
		}
		protected bool GetCachedFieldValue(Item item, Field f, Context context, ParamsValues pvalues, ref Object value)
		{
			lock (m_Values)
				return m_Values.TryGetValue(GetKey(item, f.Symbol, pvalues), out value);
		}
		protected void ClearCache()
		{
			lock (m_Values)
				m_Values.Clear();
		}
		private String GetKey(Item item, String symbol, ParamsValues pvalues)
		{
			String group = FieldToGroup[symbol];
			StringBuilder key = new StringBuilder(item.Symbol).Append('|').Append(symbol);
			foreach (String p in GetParams(group))
			{
				Object pvalue;
				if (!IgnoreParamForGroup(p, group) && pvalues.TryGetValue(p, out pvalue))
					key.Append('|').Append(p).Append('=').Append(pvalue);
			}
			return key.ToString();
		}

		/// <summary>
		/// The host's call: a symbol with a leading "_" is the parameterless form.
		/// </summary>
		public Object GetData(String userId, Item item, String symbol, ParamsValues pvalues)
		{
			bool parmless = symbol.StartsWith("_");
			if (parmless)
				symbol = symbol.Substring(1);
			Field f;
			if (!m_Fields.TryGetValue(symbol, out f))
				return CoreResult.NotAvailable;
			return CalculateAndGetData(userId, item, f, new Context(), pvalues, parmless, f.Group);
		}
	}
}
