using System;
using System.Collections.Generic;

namespace AccessUtils
{
    /// <summary>
    /// A block of time in a day during which access is allowed.
    /// </summary>
    public class DayScheduleBlock
    {
        /// <summary>
        /// Both default to DateTime.MinValue until they are set.
        /// </summary>
        public DateTime StartHour { get; set; }
        public DateTime StopHour { get; set; }
    }

    /// <summary>
    /// The blocks of time of one day.
    /// </summary>
    public class DayScheduleBlockCollection : List<DayScheduleBlock>
    {
    }
}
