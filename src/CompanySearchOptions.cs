using System;

namespace Lanralin.Core
{
    [Flags]
    public enum CompanySearchOptions
    {
        None              = 0x0000,
        CaseSensitive     = 0x0001,
        SearchName        = 0x0002,
        /// <summary>
        /// Searches the full name; Default searches both the name and the full name.
        /// </summary>
        SearchFullName    = 0x0004,
        Default           = SearchName | SearchFullName,
        All               = 0xFFFF,
    }
}
