/*
 * Maps integer codes to Branch objects, adding no members to Dictionary.
 */
using System.Collections.Generic;

namespace Lanralin.Core
{
    public class BranchDictionary : Dictionary<int,Branch>
    {
    }
}
