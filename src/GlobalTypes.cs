using System;
using System.Collections.Generic;

namespace itask
{
    /// <summary>
    /// Globals written by event monitors fire on every write; those of time monitors are not
    /// logged on each change.
    /// </summary>
    class GlobalTypes
    {
        public static readonly ICollection<String> DYNAMICS = MonitorTypes.EVENTS;

        public static readonly ICollection<String> FREQUENTS = MonitorTypes.TIME_EVENTS;
    }
}
