/*
 * Holds one break of a schedule on a given day as read-only values that are set once by the
 * constructor. The break's times come as DateTime values: the break hours, the window around each
 * hour, and a duration. Two derived TimeSpans are computed from these values on every read.
 */
using System;

namespace time.track.logic
{
    // A break of a schedule on a given day: the break runs from EntryHour to ExitHour, each with its window.
    public class Breaks
    {
        public Breaks(string idBreaks, DateTime duration, DateTime exitHour, DateTime entryHour, DateTime startEntryHour, DateTime stopEntryHour,
            DateTime startExitHour, DateTime stopExitHour, bool countToRemoveLunchHour, bool proccessTimeAndMovs)
        {
            IdBreaks = idBreaks;
            Duration = duration;
            ExitHour = exitHour;
            EntryHour = entryHour;
            StartEntryHour = startEntryHour;
            StopEntryHour = stopEntryHour;
            StartExitHour = startExitHour;
            StopExitHour = stopExitHour;
            CountToRemoveLunchHour = countToRemoveLunchHour;
            ProccessTimeAndMovs = proccessTimeAndMovs;
        }

        public string IdBreaks { get; }

        public DateTime Duration { get; }

        /// <summary>
        /// Only the time-of-day part of Duration counts, so a Duration of 01:30 on any date gives 1
        /// hour 30 minutes.
        /// </summary>
        public TimeSpan TsDuration => Duration.TimeOfDay;

        public DateTime ExitHour { get; }

        public DateTime EntryHour { get; }

        /// <summary>
        /// Exit minus entry, so this is negative when ExitHour is earlier than EntryHour. For
        /// example, entry 13:00 and exit 12:00 give minus one hour.
        /// </summary>
        public TimeSpan TsInterval => ExitHour - EntryHour;

        public DateTime StartEntryHour { get; }

        public DateTime StopEntryHour { get; }

        public DateTime StartExitHour { get; }

        public DateTime StopExitHour { get; }

        public bool CountToRemoveLunchHour { get; }

        public bool ProccessTimeAndMovs { get; }
    }
}
