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
        /// SearchFullName and Default share the SearchName bit, so they cannot be told apart.
        /// </summary>
        SearchFullName    = SearchName,
        Default           = SearchName,
        All               = 0xFFFF,
    }
}
