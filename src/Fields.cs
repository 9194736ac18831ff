using System;

namespace Medium
{
    /// <summary>
    /// Nothing uses it: the database only creates one.
    /// </summary>
    [Obsolete]
    public class Fields
    {
    }
}
