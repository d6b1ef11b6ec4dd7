/*
 * Lists DPFields; GetSectionFields returns the list stored for a section, or null when none is
 * stored.
 */
using System.Collections.Generic;

namespace Lanralin.Core
{
	public class DPFieldList : List<DPField>
	{
	}
	public class ReportSectionDPFieldDictionary : Dictionary<ReportSection, DPFieldList>
	{
		public DPFieldList GetSectionFields(ReportSection section)
		{
			DPFieldList dpf;
			if (this.TryGetValue(section, out dpf))
				return dpf;
			return null;
		}
	}
}
