/*
 * Extends DateTime to snap the minute to a multiple of the step and then move one step: 10:07 with
 * 15 gives 10:15, and with -15 gives 10:00.
 */
using System;

namespace SolvoLio.Components
{
    public static class Extensions
    {
        public static DateTime AddMinutesRoundUp(this DateTime dt, Int32 value)
        {
            Int32 mod = dt.Minute % value;
            Int32 minute = 0;
            if (value < 0)
            {

                if (mod > 0)
                    minute = Math.Abs(value);
            }

            return dt.AddMinutes(minute - mod).AddMinutes(value);
        }
    }
}
