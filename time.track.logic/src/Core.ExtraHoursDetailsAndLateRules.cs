/*
 * Turns a day's clock movements into stored extra-hour intervals and applies the schedule's
 * tolerance, lateness and fixed-period rules for one employee and date.
 * SaveWorkResumeExtraHoursDetails walks the movement rows in table order and carves a total of
 * extra minutes into start/end intervals, keeping stored intervals that match and deleting the
 * rest. ApplyExtraHoursDiscountTolerance and RemoveToleranceTimeFromExtraHours each return a
 * reduced extra-hours TimeSpan, clamped at zero. The late and early handlers share the by-ref
 * dtAbsencessAdded and tsTotalAbsences, pass each candidate interval to CheckIfCanAddAbsence, and
 * let AdjustForFixedSchedule snap movements inside a fixed period first.
 */
using Newtonsoft.Json;
using System;
using System.CodeDom;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace time.track.logic
{
    public partial class Core
    {

        /// <summary>
        /// Distributes tsExtraHours over the day's movements as start/end intervals for the work
        /// resume idWorkResume, each saved with one approval flag. Minutes are taken from a running
        /// total in movement order, and the walk stops once the total reaches zero. A stored
        /// interval with the same start and end is kept by clearing its toDelete flag instead of
        /// being inserted again, and stored intervals still flagged afterwards are deleted.
        /// </summary>
        public void SaveWorkResumeExtraHoursDetails(bool haveInfo, string idWorkResume, TimeSpan tsExtraHours, DataRow[] drWorkResumes, Schedules schedule,
                                                    bool isHoliday, DataTable todayMoviments, bool removeBreakHour)
        {
            // Without info, or with the id "-1", the method returns without reading or writing any
            // interval.
            if (haveInfo && idWorkResume != "-1")
            {
                // Currently stored intervals for this work resume; the Select lookups below match
                // against it and the cleanup loops delete whatever in it was not matched.
                DataTable dtExtraHoursDetails = _logic.DbMethods.GetWorkResumeExtraHoursDetails(idWorkResume);

                // TotalMinutes is truncated, so 90.9 minutes becomes 90, and a span under one
                // minute or a negative one takes the removal branch at the end.
                int totalMinuteExtraHours = (int)tsExtraHours.TotalMinutes;
                if (totalMinuteExtraHours > 0)
                {
                    // Approval defaults to true only when the parameters do not require approval;
                    // an existing work resume row overrides it with its own extraHoursAproved
                    // value, and that single flag goes on every interval added in this call.
                    bool aproved = !_logic.Parameters.ApprovalExtraHoursRequired;
                    if (drWorkResumes != null && drWorkResumes.Length > 0)
                    {
                        aproved = Convert.ToBoolean(drWorkResumes[0]["extraHoursAproved"]);
                    }

                    // With a schedule on a non-holiday the extra minutes are placed around the
                    // scheduled entry, exit and breaks; otherwise only entry-to-exit pairs are
                    // used.
                    if (schedule.EmployeeHasSchedule && !isHoliday)
                    {
                        if (todayMoviments != null)
                        {
                            // Captured before the loop for the leftover step after it; the last
                            // row of the table is taken as the day's final movement.
                            var lastMovementDate = todayMoviments.Rows[todayMoviments.Rows.Count - 1]["date"].GetDateTime(_logic.Parameters.IgnoreSecondsOfMovements);

                            for (int i = 0; i < todayMoviments.Rows.Count; i++)
                            {
                                var dtm = todayMoviments.Rows[i]["date"].GetDateTime(_logic.Parameters.IgnoreSecondsOfMovements);
                                var typeM = todayMoviments.Rows[i]["movimentType"].ToString();
                                var lastRecord = i == todayMoviments.Rows.Count - 1;

                                if (typeM.IsEntryMovement())
                                {
                                    // An entry counts as early when it precedes
                                    // StartEntryHourDate, or precedes EntryHourDate while the
                                    // tolerance discount is off; with the discount on, entries
                                    // inside the tolerance window are left alone here, the same
                                    // window ApplyExtraHoursDiscountTolerance subtracts. A
                                    // following row is needed to bound the interval.
                                    if (i + 1 < todayMoviments.Rows.Count && (dtm < schedule.StartEntryHourDate || (dtm < schedule.EntryHourDate && !_logic.Parameters.ExtraHoursDiscountTolerancePeriod)))
                                    {
                                        var nextDate = todayMoviments.Rows[i + 1]["date"].GetDateTime(_logic.Parameters.IgnoreSecondsOfMovements);
                                        var nextType = todayMoviments.Rows[i + 1]["movimentType"].ToString();

                                        if (nextDate > schedule.EntryHourDate) // Nos casos em que passa da hora em que iria entrar
                                        {
                                            // The next movement lies after the scheduled entry, so
                                            // only the stretch from this entry up to EntryHourDate
                                            // is extra; e.g. entry 07:30 and EntryHourDate 08:00
                                            // give 30 minutes.
                                            TimeSpan extraHoursToEntry = schedule.EntryHourDate - dtm;

                                            // Enough minutes remain to cover the whole stretch, so
                                            // it is recorded in full and subtracted: 45 remaining
                                            // minus 30 leaves 15 for later movements.
                                            if (totalMinuteExtraHours >= (int)extraHoursToEntry.TotalMinutes)
                                            {
                                                int finalMinutes = (int)extraHoursToEntry.TotalMinutes;
                                                // The duration is stored as a DateTime whose time of
                                                // day carries the minutes on a fixed base date, so
                                                // 30 minutes becomes 00:30 and 90 becomes 01:30.
                                                DateTime extraTime = new DateTime(2000, 1, 1).AddMinutes(finalMinutes);
                                                // Looks for an already stored interval with the same
                                                // start and end; the match works only when
                                                // Utils.DateTimeToString yields the same text the
                                                // extraStart and extraEnd columns hold.
                                                var dr = dtExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}' ", Utils.DateTimeToString(dtm), Utils.DateTimeToString(schedule.EntryHourDate)));

                                                if (dr.Length == 0)
                                                {
                                                    _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, dtm, schedule.EntryHourDate, extraTime, aproved);
                                                }
                                                else
                                                {
                                                    // Existing match: the row is marked as kept instead
                                                    // of being inserted again.
                                                    dr[0]["toDelete"] = 0;
                                                }

                                                totalMinuteExtraHours -= finalMinutes;
                                            }
                                            else
                                            {
                                                // Fewer minutes remain than the stretch is long, so
                                                // the interval starts at the entry and is cut short;
                                                // entry 07:30 with 20 minutes left gives 07:30 to
                                                // 07:50, after which the total is zero and the walk
                                                // ends.
                                                DateTime extraEnd = dtm.AddMinutes(totalMinuteExtraHours);
                                                DateTime extraTime = new DateTime(2000, 1, 1).AddMinutes(totalMinuteExtraHours);
                                                var dr = dtExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}' ", Utils.DateTimeToString(dtm), Utils.DateTimeToString(extraEnd)));

                                                if (dr.Length == 0)
                                                {
                                                    _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, dtm, extraEnd, extraTime, aproved);
                                                }
                                                else
                                                {
                                                    dr[0]["toDelete"] = 0;
                                                }

                                                totalMinuteExtraHours = 0;
                                                break;
                                            }
                                        }
                                        else if (nextType.IsExitMovement())
                                        {
                                            // The next movement is an exit at or before the
                                            // scheduled entry, so the whole entry-to-exit pair
                                            // lies outside the schedule and counts as extra.
                                            TimeSpan extraHoursToEntry = nextDate - dtm;
                                            int finalMinuteExtraHours = (int)extraHoursToEntry.TotalMinutes;

                                            if (totalMinuteExtraHours >= finalMinuteExtraHours)
                                            {
                                                DateTime extraTime = new DateTime(2000, 1, 1).AddMinutes(finalMinuteExtraHours);
                                                var dr = dtExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}' ", Utils.DateTimeToString(dtm), Utils.DateTimeToString(nextDate)));

                                                if (dr.Length == 0)
                                                {
                                                    _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, dtm, nextDate, extraTime, aproved);
                                                }
                                                else
                                                {
                                                    dr[0]["toDelete"] = 0;
                                                }

                                                totalMinuteExtraHours -= finalMinuteExtraHours; 
                                            }
                                            else
                                            {
                                                DateTime extraEnd = dtm.AddMinutes(totalMinuteExtraHours);
                                                DateTime extraTime = new DateTime(2000, 1, 1).AddMinutes(totalMinuteExtraHours);
                                                var dr = dtExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}' ", Utils.DateTimeToString(dtm), Utils.DateTimeToString(extraEnd)));

                                                if (dr.Length == 0)
                                                {
                                                    _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, dtm, extraEnd, extraTime, aproved);
                                                }
                                                else
                                                {
                                                    dr[0]["toDelete"] = 0;
                                                }

                                                totalMinuteExtraHours = 0;
                                                break;
                                            }

                                            // The paired exit has been consumed, so it is skipped
                                            // before the loop's own increment.
                                            i += 1;
                                        }
                                    }
                                }
                                else if (typeM == MovimentTypes.ScheduleOUT.Identifier || typeM == MovimentTypes.WorkOUT.Identifier)
                                {
                                    // An exit counts as late when it follows StopExitHourDate, or
                                    // follows ExitHourDate while the tolerance discount is off; a
                                    // previous row is needed to know where the worked stretch
                                    // began.
                                    if (i > 0 && (dtm > schedule.StopExitHourDate || (dtm > schedule.ExitHourDate && !_logic.Parameters.ExtraHoursDiscountTolerancePeriod)))
                                    {
                                        DateTime preDate = todayMoviments.Rows[i - 1]["date"].GetDateTime(_logic.Parameters.IgnoreSecondsOfMovements);
                                        string preType = todayMoviments.Rows[i - 1]["movimentType"].ToString();

                                        // The stretch began before the scheduled exit, so only the
                                        // part after ExitHourDate can be extra.
                                        if (preDate < schedule.ExitHourDate)
                                        {
                                            if (lastRecord)
                                            {
                                                // On the final movement the interval is anchored to
                                                // end at the exit and run back by all remaining
                                                // minutes, so finalMinutes equals the remaining
                                                // total and the whole remainder is placed here,
                                                // bringing it to zero.
                                                DateTime correctExit = dtm.AddMinutes(-totalMinuteExtraHours);
                                                TimeSpan extraTime2 = dtm - correctExit;
                                                int finalMinutes = (int)extraTime2.TotalMinutes;

                                                if (totalMinuteExtraHours >= finalMinutes)
                                                {
                                                    DateTime finalExtraTime = new DateTime(2000, 1, 1).AddMinutes(finalMinutes);
                                                    var dr = dtExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}'", Utils.DateTimeToString(correctExit), Utils.DateTimeToString(dtm)));

                                                    if (dr.Length == 0)
                                                    {
                                                        _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, correctExit, dtm, finalExtraTime, aproved);
                                                    }
                                                    else
                                                    {
                                                        dr[0]["toDelete"] = 0;
                                                    }

                                                    totalMinuteExtraHours -= finalMinutes;
                                                }
                                                else
                                                {
                                                    DateTime correctExit2 = dtm.AddMinutes(-totalMinuteExtraHours);
                                                    DateTime finalExtraTime = new DateTime(2000, 1, 1).AddMinutes(totalMinuteExtraHours);
                                                    var dr = dtExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}'", Utils.DateTimeToString(correctExit2), Utils.DateTimeToString(dtm)));

                                                    if (dr.Length == 0)
                                                    {
                                                        _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, correctExit2, dtm, finalExtraTime, aproved);
                                                    }
                                                    else
                                                    {
                                                        dr[0]["toDelete"] = 0;
                                                    }

                                                    totalMinuteExtraHours = 0;
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                // Not the final movement: the interval runs from
                                                // ExitHourDate to this exit; e.g. ExitHourDate 17:00
                                                // and exit 18:10 give 70 minutes.
                                                TimeSpan extraTime2 = dtm - schedule.ExitHourDate;
                                                int finalMinutes = (int)extraTime2.TotalMinutes;

                                                // With 80 minutes remaining the full 70 are recorded
                                                // and 10 carry on; with only 50, the else branch
                                                // records 17:20 to 18:10 instead, ending at the
                                                // exit.
                                                if (totalMinuteExtraHours >= finalMinutes)
                                                {
                                                    DateTime finalExtraTime = new DateTime(2000, 1, 1).AddMinutes(finalMinutes);
                                                    var dr = dtExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}'", Utils.DateTimeToString(schedule.ExitHourDate), Utils.DateTimeToString(dtm)));

                                                    if (dr.Length == 0)
                                                    {
                                                        _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, schedule.ExitHourDate, dtm, finalExtraTime, aproved);
                                                    }
                                                    else
                                                    {
                                                        dr[0]["toDelete"] = 0;
                                                    }

                                                    totalMinuteExtraHours -= finalMinutes;
                                                }
                                                else
                                                {
                                                    DateTime correctExit2 = dtm.AddMinutes(-totalMinuteExtraHours);
                                                    DateTime finalExtraTime = new DateTime(2000, 1, 1).AddMinutes(totalMinuteExtraHours);
                                                    var dr = dtExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}'", Utils.DateTimeToString(correctExit2), Utils.DateTimeToString(dtm)));

                                                    if (dr.Length == 0)
                                                    {
                                                        _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, correctExit2, dtm, finalExtraTime, aproved);
                                                    }
                                                    else
                                                    {
                                                        dr[0]["toDelete"] = 0;
                                                    }

                                                    totalMinuteExtraHours = 0;
                                                    break;
                                                }
                                            }
                                        }
                                        else if (preType.IsEntryMovement())
                                        {
                                            // The previous row is an entry at or after
                                            // ExitHourDate, so the whole entry-to-exit pair lies
                                            // past the schedule and counts as extra, capped by the
                                            // remaining minutes and then anchored to end at the
                                            // exit.
                                            TimeSpan extraTime2 = dtm - preDate;
                                            int finalMinutes = (int)extraTime2.TotalMinutes;

                                            if (totalMinuteExtraHours >= finalMinutes)
                                            {
                                                DateTime finalExtraTime = new DateTime(2000, 1, 1).AddMinutes(finalMinutes);
                                                var dr = dtExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}'", Utils.DateTimeToString(preDate), Utils.DateTimeToString(dtm)));

                                                if (dr.Length == 0)
                                                {
                                                    _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, preDate, dtm, finalExtraTime, aproved);
                                                }
                                                else
                                                {
                                                    dr[0]["toDelete"] = 0;
                                                }

                                                totalMinuteExtraHours -= finalMinutes;
                                            }
                                            else
                                            {
                                                DateTime correctExit2 = dtm.AddMinutes(-totalMinuteExtraHours);
                                                DateTime finalExtraTime = new DateTime(2000, 1, 1).AddMinutes(totalMinuteExtraHours);
                                                var dr = dtExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}'", Utils.DateTimeToString(correctExit2), Utils.DateTimeToString(dtm)));

                                                if (dr.Length == 0)
                                                {
                                                    _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, correctExit2, dtm, finalExtraTime, aproved);
                                                }
                                                else
                                                {
                                                    dr[0]["toDelete"] = 0;
                                                }

                                                totalMinuteExtraHours = 0;
                                                break;
                                            }

                                            // Skips the row after this exit as well, before the
                                            // loop's own increment.
                                            i += 1;
                                        }
                                    }
                                }
                                else if (typeM == MovimentTypes.BreakOUT.Identifier && !removeBreakHour)
                                {
                                    // Break outs are examined only when removeBreakHour is false
                                    // and a following row exists to act as the return.
                                    if (i + 1 < todayMoviments.Rows.Count)
                                    {
                                        // GetCorrectBreak picks the scheduled break for this time;
                                        // with no break found the pair is skipped without placing
                                        // minutes.
                                        Breaks correctBreak = GetCorrectBreak(schedule, dtm);

                                        if (correctBreak != null)
                                        {
                                            var nextDate = todayMoviments.Rows[i + 1]["date"].GetDateTime(_logic.Parameters.IgnoreSecondsOfMovements);
                                            TimeSpan duration = nextDate - dtm;

                                            // Minutes are placed around a break only when the
                                            // actual break lasted longer than the scheduled
                                            // Duration, compared by its hour, minute and second.
                                            if (duration > new TimeSpan(correctBreak.Duration.Hour, correctBreak.Duration.Minute, correctBreak.Duration.Second))
                                            {
                                                // Leaving for the break after the break's EntryHour
                                                // means the stretch from EntryHour up to the break
                                                // out counts as extra; e.g. EntryHour 12:00 and
                                                // break out 12:20 give 20 minutes.
                                                if (dtm > correctBreak.EntryHour)
                                                {
                                                    TimeSpan extraHoursBreak = dtm - correctBreak.EntryHour;
                                                    int minutes = (int)extraHoursBreak.TotalMinutes;

                                                    if (totalMinuteExtraHours >= minutes)
                                                    {
                                                        DateTime dtFinalD = new DateTime(2000, 1, 1).AddMinutes(minutes);
                                                        var dr = dtExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}'", Utils.DateTimeToString(correctBreak.EntryHour), Utils.DateTimeToString(dtm)));

                                                        if (dr.Length == 0)
                                                        {
                                                            _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, correctBreak.EntryHour, dtm, dtFinalD, aproved);
                                                        }
                                                        else
                                                        {
                                                            dr[0]["toDelete"] = 0;
                                                        }

                                                        totalMinuteExtraHours -= minutes;
                                                    }
                                                    else
                                                    {
                                                        // Too few minutes left: the interval is anchored to
                                                        // end at the break out, so 12:20 with 5 remaining
                                                        // gives 12:15 to 12:20.
                                                        var dtFinal = dtm.AddMinutes(-totalMinuteExtraHours);
                                                        DateTime dtFinalD = new DateTime(2000, 1, 1).AddMinutes(totalMinuteExtraHours);
                                                        var dr = dtExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}'", Utils.DateTimeToString(dtFinal), Utils.DateTimeToString(dtm)));

                                                        if (dr.Length == 0)
                                                        {
                                                            _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, dtFinal, dtm, dtFinalD, aproved);
                                                        }
                                                        else
                                                        {
                                                            dr[0]["toDelete"] = 0;
                                                        }

                                                        totalMinuteExtraHours = 0;
                                                        break;
                                                    }
                                                }

                                                // Returning before the break's ExitHour makes the
                                                // stretch from the return up to ExitHour extra. Both
                                                // checks can fire for one break, each taking from
                                                // the same running total.
                                                if (nextDate < correctBreak.ExitHour)
                                                {
                                                    TimeSpan extraHoursBreak = correctBreak.ExitHour - nextDate;
                                                    int minutes = (int)extraHoursBreak.TotalMinutes;

                                                    if (totalMinuteExtraHours >= minutes)
                                                    {
                                                        DateTime dtFinalD = new DateTime(2000, 1, 1).AddMinutes(minutes);
                                                        var dr = dtExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}'", Utils.DateTimeToString(nextDate), Utils.DateTimeToString(correctBreak.ExitHour)));

                                                        if (dr.Length == 0)
                                                        {
                                                            _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, nextDate, correctBreak.ExitHour, dtFinalD, aproved);
                                                        }
                                                        else
                                                        {
                                                            dr[0]["toDelete"] = 0;
                                                        }

                                                        totalMinuteExtraHours -= minutes;
                                                    }
                                                    else
                                                    {
                                                        // Too few minutes left: this interval starts at the
                                                        // return and runs forward, unlike the one before the
                                                        // break, which ends at the break out.
                                                        var dtFinal = nextDate.AddMinutes(totalMinuteExtraHours);
                                                        DateTime dtFinalD = new DateTime(2000, 1, 1).AddMinutes(totalMinuteExtraHours);
                                                        var dr = dtExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}'", Utils.DateTimeToString(nextDate), Utils.DateTimeToString(dtFinal)));

                                                        if (dr.Length == 0)
                                                        {
                                                            _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, nextDate, dtFinal, dtFinalD, aproved);
                                                        }
                                                        else
                                                        {
                                                            dr[0]["toDelete"] = 0;
                                                        }

                                                        totalMinuteExtraHours = 0;
                                                        break;
                                                    }
                                                }
                                            }
                                        }

                                        // The return movement is consumed whether or not a break
                                        // was found or minutes were placed.
                                        i += 1;
                                    }
                                }

                                // Stops the walk once subtraction has brought the remaining
                                // minutes to zero.
                                if (totalMinuteExtraHours <= 0)
                                {
                                    break;
                                }
                            }

                            // Minutes the walk could not place, e.g. when no movement fell outside
                            // the schedule, go into one interval ending at the last movement: 25
                            // left with a last movement at 18:00 gives 17:35 to 18:00.
                            if (totalMinuteExtraHours > 0)
                            {
                                DateTime correctExit = lastMovementDate.AddMinutes(-totalMinuteExtraHours);
                                DateTime extraTime = new DateTime(2000, 1, 1).AddMinutes(totalMinuteExtraHours);
                                var dr = dtExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}' ", Utils.DateTimeToString(correctExit), Utils.DateTimeToString(lastMovementDate)));

                                if (dr.Length == 0)
                                {
                                    _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, correctExit, lastMovementDate, extraTime, aproved);
                                }
                                else
                                {
                                    dr[0]["toDelete"] = 0;
                                }
                            }
                        }

                        // Cleanup runs even when there are no movements: every stored interval
                        // whose toDelete still reads 1, because nothing computed above matched it,
                        // is deleted by id.
                        foreach (DataRow rwtdelete in dtExtraHoursDetails.Rows)
                        {
                            if (rwtdelete["toDelete"].ToString() == "1")
                            {
                                _logic.DbMethods.DeleteWorkResumeExtraHoursById(rwtdelete["idWorkResumeExtraHours"].ToString());
                            }
                        }
                    }
                    else
                    {
                        if (todayMoviments != null)
                        {
                            // Without a schedule, or on a holiday, each entry is paired with an
                            // immediately following exit and the whole pair counts as extra, in
                            // table order, until the minutes run out.
                            for (int i = 0; i < todayMoviments.Rows.Count; i++)
                            {
                                DateTime dtm = todayMoviments.Rows[i]["date"].GetDateTime(_logic.Parameters.IgnoreSecondsOfMovements);
                                string typeM = todayMoviments.Rows[i]["movimentType"].ToString();

                                if (typeM.IsEntryMovement() && i + 1 < todayMoviments.Rows.Count)
                                {
                                    DateTime nextDate = todayMoviments.Rows[i + 1]["date"].GetDateTime(_logic.Parameters.IgnoreSecondsOfMovements);
                                    string nextType = todayMoviments.Rows[i + 1]["movimentType"].ToString();

                                    if (nextType.IsExitMovement())
                                    {
                                        TimeSpan extraHoursToEntry = nextDate - dtm;
                                        var finalMinutes = (int)extraHoursToEntry.TotalMinutes;

                                        if (totalMinuteExtraHours >= finalMinutes)
                                        {
                                            DateTime extraTime = new DateTime(2000, 1, 1).AddMinutes(finalMinutes);
                                            var dr = dtExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}' ", Utils.DateTimeToString(dtm), Utils.DateTimeToString(nextDate)));

                                            if (dr.Length == 0)
                                            {
                                                _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, dtm, nextDate, extraTime, aproved);
                                            }
                                            else
                                            {
                                                dr[0]["toDelete"] = 0;
                                            }

                                            totalMinuteExtraHours -= finalMinutes;
                                        }
                                        else
                                        {
                                            // Only part of the pair is needed: the interval starts
                                            // at the entry and runs for the remaining minutes, so
                                            // entry 09:00 with 40 left gives 09:00 to 09:40.
                                            DateTime extraEnd = dtm.AddMinutes(totalMinuteExtraHours);
                                            DateTime extraTime = new DateTime(2000, 1, 1).AddMinutes(totalMinuteExtraHours);
                                            var dr = dtExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}' ", Utils.DateTimeToString(dtm), Utils.DateTimeToString(extraEnd)));

                                            if (dr.Length == 0)
                                            {
                                                _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, dtm, extraEnd, extraTime, aproved);
                                            }
                                            else
                                            {
                                                dr[0]["toDelete"] = 0;
                                            }

                                            totalMinuteExtraHours = 0;
                                            break;
                                        }

                                        // Skips the exit already paired with this entry.
                                        i += 1;
                                    }
                                }

                                // Ends the walk when the minutes are used up; minutes still left
                                // after the last pair stay unplaced, since this branch has no
                                // leftover step.
                                if (totalMinuteExtraHours <= 0)
                                {
                                    break;
                                }
                            }
                        }

                        // Same cleanup as the scheduled branch: stored intervals not matched above
                        // are deleted.
                        foreach (DataRow rwtdelete in dtExtraHoursDetails.Rows)
                        {
                            if (rwtdelete["toDelete"].ToString() == "1")
                            {
                                _logic.DbMethods.DeleteWorkResumeExtraHoursById(rwtdelete["idWorkResumeExtraHours"].ToString());
                            }
                        }
                    }
                }
                else if (dtExtraHoursDetails.Rows.Count > 0)
                {
                    // No positive extra minutes: if intervals were stored before, all of them for
                    // this work resume are removed in one call.
                    _logic.DbMethods.DeleteWorkResumeExtraHours(idWorkResume);
                }
            }
        }
        /// <summary>
        /// Subtracts from tsExtraHours the minutes each movement spends inside a tolerance window:
        /// after StartEntryHourDate but before the scheduled entry, or after the scheduled exit but
        /// before StopExitHourDate. With windows 07:45–08:00 and 17:00–17:15 and movements at 07:50
        /// and 17:10, 10 + 10 minutes come off, turning 40 extra minutes into 20.
        /// </summary>
        private TimeSpan ApplyExtraHoursDiscountTolerance(TimeSpan tsExtraHours, bool isHoliday, bool halfHoliday, Schedules schedule, DataTable todayMoviments)
        {
            // Returned unchanged when the discount parameter is off, the schedule is Isento, the
            // span is exactly zero, or the day is a full holiday not handled as a normal scheduled
            // day; a half holiday is not exempted by that last test.
            if (!_logic.Parameters.ExtraHoursDiscountTolerancePeriod || schedule.Isento || tsExtraHours.TotalSeconds == 0 ||
                (isHoliday && !halfHoliday && (!_logic.Parameters.HolidayAsNormalDayIfEmployeeHasSchedule || !(schedule.EmployeeHasSchedule))))
                return tsExtraHours;

            // Without a schedule nothing is subtracted, even though the guard let the call
            // through.
            if (schedule.EmployeeHasSchedule)
            {
                foreach (DataRow mov in todayMoviments.Rows)
                {
                    var MovDate = mov["date"].GetDateTime(_logic.Parameters.IgnoreSecondsOfMovements);
                    // Every movement is tested, not only the first entry, and both bounds are
                    // strict, so a movement exactly on StartEntryHourDate or EntryHourDate
                    // subtracts nothing.
                    if (schedule.StartEntryHourDate < MovDate && MovDate < schedule.EntryHourDate)
                        tsExtraHours = tsExtraHours.Subtract(schedule.EntryHourDate - MovDate);

                    if (schedule.ExitHourDate < MovDate && MovDate < schedule.StopExitHourDate)
                        tsExtraHours = tsExtraHours.Subtract(MovDate - schedule.ExitHourDate);
                }

                // The subtractions can exceed the extra total, so the result is clamped at zero.
                if (tsExtraHours.TotalSeconds < 0)
                    tsExtraHours = TimeSpan.Zero;
            }

            return tsExtraHours;
        }
        /// <summary>
        /// Removes a whole tolerance window width per movement outside the windows: each movement
        /// at or before StartEntryHourDate takes off EntryHourDate minus StartEntryHourDate, each
        /// at or after StopExitHourDate takes off StopExitHourDate minus ExitHourDate. With
        /// 15-minute windows, an entry at 07:30 and an exit at 17:40 take 30 minutes off; the
        /// result is clamped at zero.
        /// </summary>
        private TimeSpan RemoveToleranceTimeFromExtraHours(TimeSpan tsExtraHours, bool isHoliday, bool halfHoliday, Schedules schedule, DataTable todayMoviments)
        {
            // Same guard as ApplyExtraHoursDiscountTolerance but keyed on
            // RemoveToleranceTimeFromExtraHours; a zero or negative span is filtered out by the
            // check below instead.
            if (!_logic.Parameters.RemoveToleranceTimeFromExtraHours || schedule.Isento ||
                (isHoliday && !halfHoliday && (!_logic.Parameters.HolidayAsNormalDayIfEmployeeHasSchedule || !(schedule.EmployeeHasSchedule))))
                return tsExtraHours;

            if (schedule.EmployeeHasSchedule && tsExtraHours.TotalSeconds > 0)
            {
                foreach (DataRow mov in todayMoviments.Rows)
                {
                    var MovDate = mov["date"].GetDateTime(_logic.Parameters.IgnoreSecondsOfMovements);
                    // The test runs on every row, so two movements before StartEntryHourDate
                    // remove the entry window width twice.
                    if (MovDate <= schedule.StartEntryHourDate)
                        tsExtraHours = tsExtraHours.Subtract(schedule.EntryHourDate - schedule.StartEntryHourDate);

                    if (MovDate >= schedule.StopExitHourDate)
                        tsExtraHours = tsExtraHours.Subtract(schedule.StopExitHourDate - schedule.ExitHourDate);
                }

                if (tsExtraHours.TotalSeconds < 0)
                    tsExtraHours = TimeSpan.Zero;
            }

            return tsExtraHours;
        }
        /// <summary>
        /// Records a late entry as an absence when the employee is late today and the lateness
        /// minutes already logged earlier this month exceed MaxLateMonth. Only the day's first
        /// entry movement is considered.
        /// </summary>
        private void HandleMaxLateMonth(string idEmployees, DateTime date, bool late, Schedules schedule, DataTable todayMoviments, ref DataTable dtAbsencessAdded, ref TimeSpan tsTotalAbsences)
        {
            // A MaxLateMonth of zero or less switches the rule off.
            if (_logic.Parameters.MaxLateMonth > 0 & late)
            {
                DateTime dtMaxLateMonthStart = new DateTime(date.Year, date.Month, 1, 0, 0, 0);
                // The range runs from the first of the month through 23:59:59 of the day before
                // date, so today's own lateness is not part of the total.
                DateTime dtMaxLateMonthEnd = new DateTime(date.Year, date.Month, date.Day, 23, 59, 59).AddDays(-1);

                // Each work resume's lateTime is read as a DateTime and only its time of day
                // counts, so a stored 00:15 adds 15 minutes; 20 and 15 give 35, which passes a
                // limit of 30.
                double total = _logic.DbMethods.GetWorkResume(dtMaxLateMonthStart, dtMaxLateMonthEnd, idEmployees, "", false, false, false, false, false, false).AsEnumerable().
                           Sum(row => Convert.ToDateTime(row["lateTime"]).TimeOfDay.TotalMinutes);

                if (total > _logic.Parameters.MaxLateMonth)
                {
                    foreach (DataRow rw in todayMoviments.Rows)
                    {
                        // The loop stops at the first entry movement whether or not an absence is
                        // added; an entry at 08:12 against an EntryHourDate of 08:00 is passed as
                        // the span 08:00 to 08:12.
                        if (rw["movimentType"].ToString().IsEntryMovement())
                        {
                            var dtmDate = rw["date"].GetDateTime(_logic.Parameters.IgnoreSecondsOfMovements);
                            if (dtmDate > schedule.EntryHourDate)
                                CheckIfCanAddAbsence(idEmployees, schedule.EntryHourDate, dtmDate, EAbsenceType.LateEntry, true, false, schedule, ref dtAbsencessAdded, ref tsTotalAbsences);

                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Checks the first movement for a late entry, the last for an early exit and each break
        /// movement against its scheduled break, passing every offending span to
        /// CheckIfCanAddAbsence. late and lateTime are updated through ref from the spans
        /// CheckIfCanAddAbsence returns.
        /// </summary>
        private void HandleLateEntryOrEarlyExit(string idEmployee, DateTime date, bool isHoliday, bool halfHoliday, bool onVacancies, ref bool late, ref TimeSpan lateTime, Schedules schedule, DataTable todayMoviments, ref DataTable dtAbsencessAdded, ref TimeSpan tsTotalAbsences)
        {
            // Either parameter enables the walk; below, the first governs the day's entry and exit
            // checks and the second the break checks.
            if (_logic.Parameters.FaultInCaseOfLateEntryOrEarlyExit || _logic.Parameters.FaultInCaseOfLateEntryOrEarlyExitBreaks)
            {
                if (schedule.EmployeeHasSchedule)
                {
                    // A holiday is checked only when it is handled as a normal day for employees
                    // with a schedule.
                    if (!isHoliday || (isHoliday && _logic.Parameters.HolidayAsNormalDayIfEmployeeHasSchedule && schedule.EmployeeHasSchedule))
                    {
                        // Isento schedules, vacation days and days without movements produce no
                        // absences.
                        if (!schedule.Isento && !onVacancies && todayMoviments.Rows.Count > 0)
                        {
                            // Any exception ends the walk and is only logged; absences added
                            // before it stay in the ref table and total.
                            try
                            {
                                foreach (DataRow row in todayMoviments.Rows)
                                {
                                    string typeMoviment = row["movimentType"].ToString();
                                    DateTime datemoviment = row["date"].GetDateTime(_logic.Parameters.IgnoreSecondsOfMovements);

                                    // Only row 0 is checked for a late entry, and only if it is an
                                    // entry movement; later entries fall through to the break
                                    // tests.
                                    if (typeMoviment.IsEntryMovement() && _logic.Parameters.FaultInCaseOfLateEntryOrEarlyExit && todayMoviments.Rows.IndexOf(row) == 0)
                                    {
                                        // A time inside a fixed period is first moved to that
                                        // period's start.
                                        AdjustForFixedSchedule(schedule, date, ref datemoviment, true);

                                        // Arrivals up to StopEntryHourDate are within tolerance.
                                        // When late, ToleranceCountToLateEntry sets where the span
                                        // starts: with entry 08:00, StopEntry 08:10 and arrival
                                        // 08:15, from 08:00 (15 minutes) when set, from 08:10 (5
                                        // minutes) when not.
                                        if (datemoviment > schedule.StopEntryHourDate)
                                        {
                                            TimeSpan calcLate = CheckIfCanAddAbsence(idEmployee, _logic.Parameters.ToleranceCountToLateEntry ? schedule.EntryHourDate : schedule.StopEntryHourDate, datemoviment, EAbsenceType.LateEntry, true, false, schedule, ref dtAbsencessAdded, ref tsTotalAbsences);

                                            // late and lateTime change here only if no earlier
                                            // step already marked the day late; the absence itself
                                            // was already passed on above.
                                            if (!late && calcLate.TotalMinutes > 0)
                                            {
                                                late = true;
                                                lateTime = lateTime.Add(calcLate);
                                            }
                                        }
                                    }
                                    else if (typeMoviment.IsExitMovement() && todayMoviments.Rows.IndexOf(row) == todayMoviments.Rows.Count - 1 && _logic.Parameters.FaultInCaseOfLateEntryOrEarlyExit)
                                    {
                                        // For the exit check a time inside a fixed period moves to
                                        // the period's stop.
                                        AdjustForFixedSchedule(schedule, date, ref datemoviment, false);

                                        // Only the last row, when it is an exit before
                                        // StartExitHourDate, yields an early-exit span from the
                                        // exit to ExitHourDate; the returned value does not touch
                                        // late or lateTime.
                                        if (datemoviment < schedule.StartExitHourDate)
                                            CheckIfCanAddAbsence(idEmployee, datemoviment, schedule.ExitHourDate, EAbsenceType.EarlyExit, false, true, schedule, ref dtAbsencessAdded, ref tsTotalAbsences);
                                    }
                                    else if (typeMoviment == MovimentTypes.BreakIN.Identifier && _logic.Parameters.FaultInCaseOfLateEntryOrEarlyExitBreaks)
                                    {
                                        // Break movements are judged against the scheduled break
                                        // found for their time by the helpers below.
                                        HandleBreakEntry(idEmployee, date, schedule, datemoviment, row, todayMoviments, ref late, ref lateTime, ref dtAbsencessAdded, ref tsTotalAbsences);
                                    }
                                    else if (typeMoviment == MovimentTypes.BreakOUT.Identifier && _logic.Parameters.FaultInCaseOfLateEntryOrEarlyExitBreaks)
                                    {
                                        HandleBreakExit(idEmployee, date, schedule, datemoviment, ref dtAbsencessAdded, ref tsTotalAbsences);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // When running against the cloud the account id prefixes the
                                // message.
                                time.track.utils.Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Error extraHoursDiscountTolerancePeriod, for employee(id):  " + idEmployee, ex);
                            }
                        }

                    }
                }
            }
        }
        /// <summary>
        /// When FaultInCaseOfMissingFixedSchedule is on, moves a movement time that falls strictly
        /// inside an enabled fixed period to the period's start (isStart) or stop. With a fixed
        /// period 09:00–12:00, a movement at 10:30 becomes 09:00 for start checks and 12:00 for end
        /// checks; one exactly at 09:00 stays.
        /// </summary>
        private void AdjustForFixedSchedule(Schedules schedule, DateTime date, ref DateTime dateMoviment, bool isStart)
        {
            if (_logic.Parameters.FaultInCaseOfMissingFixedSchedule)
            {
                if (schedule.Fixed1 && dateMoviment > schedule.FixedStart1Date && dateMoviment < schedule.FixedStop1Date)
                {
                    dateMoviment = isStart ? schedule.FixedStart1Date : schedule.FixedStop1Date;
                }
                // The second period is tested with the value possibly already moved by the first,
                // so a time snapped to a first-period bound moves again only if that bound lies
                // strictly inside the second period.
                if (schedule.Fixed2 && dateMoviment > schedule.FixedStart2Date && dateMoviment < schedule.FixedStop2Date)
                {
                    dateMoviment = isStart ? schedule.FixedStart2Date : schedule.FixedStop2Date;
                }
            }
        }
        /// <summary>
        /// Checks a break return: either it comes after the break's StopEntryHour, or, failing
        /// that, the break since the preceding break out lasted longer than scheduled. At most one
        /// of the two adds to late and lateTime, because lateAdded blocks the second.
        /// </summary>
        private void HandleBreakEntry(string idEmployee, DateTime date, Schedules schedule, DateTime dateMoviment, DataRow row, DataTable todayMoviments, ref bool late, ref TimeSpan lateTime, ref DataTable dtAbsencessAdded, ref TimeSpan tsTotalAbsences)
        {
            // The break is looked up with the raw time, before any fixed-period adjustment.
            Breaks bBreak = GetCorrectBreak(schedule, dateMoviment);
            if (bBreak != null)
            {
                AdjustForFixedSchedule(schedule, date, ref dateMoviment, true);
                bool lateAdded = false;

                if (dateMoviment > bBreak.StopEntryHour)
                {
                    // Unlike the day's first entry, each late break return adds to lateTime even
                    // when the day is already marked late.
                    TimeSpan calcLate = CheckIfCanAddAbsence(idEmployee, _logic.Parameters.ToleranceCountToLateEntry ? bBreak.EntryHour : bBreak.StopEntryHour, dateMoviment, EAbsenceType.LateEntry, false, false, schedule, ref dtAbsencessAdded, ref tsTotalAbsences);

                    if (calcLate.TotalMinutes > 0)
                    {
                        late = true;
                        lateTime = lateTime.Add(calcLate);
                        lateAdded = true;
                    }
                }

                // Second check: the row just before must be a BreakOUT, so the actual break length
                // is known.
                if (!lateAdded && todayMoviments.Rows.IndexOf(row) > 0 && todayMoviments.Rows[todayMoviments.Rows.IndexOf(row) - 1]["movimentType"].ToString() == MovimentTypes.BreakOUT.Identifier)
                {
                    DateTime breakOutDate = todayMoviments.Rows[todayMoviments.Rows.IndexOf(row) - 1]["date"].GetDateTime(_logic.Parameters.IgnoreSecondsOfMovements);

                    // Uses the adjusted return time, so a return inside a fixed period is measured
                    // from that period's start.
                    TimeSpan dur = dateMoviment - breakOutDate;
                    if (dur > bBreak.TsDuration)
                    {
                        // The excess is placed at the end of the break: break out 12:00, return
                        // 13:20 and a one-hour TsDuration give 20 minutes, passed as 13:00 to
                        // 13:20.
                        TimeSpan calcLate = CheckIfCanAddAbsence(idEmployee, dateMoviment.AddMinutes(-(dur - bBreak.TsDuration).TotalMinutes), dateMoviment, EAbsenceType.LateEntry, false, false, schedule, ref dtAbsencessAdded, ref tsTotalAbsences);

                        if (calcLate.TotalMinutes > 0)
                        {
                            late = true;
                            lateTime = lateTime.Add(calcLate);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Passes a break departure before the break's StartExitHour to CheckIfCanAddAbsence as an
        /// early exit. The span ends at ExitHour or StartExitHour depending on
        /// ToleranceCountToLateEntry, the same flag used for late returns; the result is not used
        /// and late is left as it is.
        /// </summary>
        private void HandleBreakExit(string idEmployee, DateTime date, Schedules schedule, DateTime dateMoviment, ref DataTable dtAbsencessAdded, ref TimeSpan tsTotalAbsences)
        {
            Breaks bBreak = GetCorrectBreak(schedule, dateMoviment);
            if (bBreak != null)
            {
                // Inside a fixed period the departure moves to the period's stop before the
                // comparison.
                AdjustForFixedSchedule(schedule, date, ref dateMoviment, false);

                if (dateMoviment < bBreak.StartExitHour)
                    CheckIfCanAddAbsence(idEmployee, dateMoviment, _logic.Parameters.ToleranceCountToLateEntry ? bBreak.ExitHour : bBreak.StartExitHour, EAbsenceType.EarlyExit, false, false, schedule, ref dtAbsencessAdded, ref tsTotalAbsences);
            }
        }
        /// <summary>
        /// Hands each enabled fixed period to ProcessFixedSchedule when the day has movements, or
        /// to ProcessFixedScheduleWithoutMovements when it has none; both periods are processed
        /// independently and share the ref absence table and total.
        /// </summary>
        private void HandleFixedSchedules(DataTable todayMoviments, DateTime date, bool isHoliday, bool onVacancies, Schedules schedule, string idEmployees, ref DataTable dtAbsencessAdded, ref TimeSpan tsTotalAbsences)
        {
            if (_logic.Parameters.FaultInCaseOfMissingFixedSchedule && schedule.EmployeeHasSchedule)
            {
                // Same holiday rule as the late-entry checks: a holiday is processed only when
                // handled as a normal scheduled day.
                if (!isHoliday || (isHoliday && _logic.Parameters.HolidayAsNormalDayIfEmployeeHasSchedule && schedule.EmployeeHasSchedule))
                {
                    if (todayMoviments.Rows.Count > 0)
                    {
                        if (schedule.Fixed1)
                        {
                            ProcessFixedSchedule(todayMoviments, date, schedule.FixedStart1Date, schedule.FixedStop1Date, idEmployees, schedule, ref dtAbsencessAdded, ref tsTotalAbsences);
                        }
                        if (schedule.Fixed2)
                        {
                            ProcessFixedSchedule(todayMoviments, date, schedule.FixedStart2Date, schedule.FixedStop2Date, idEmployees, schedule, ref dtAbsencessAdded, ref tsTotalAbsences);
                        }
                    }
                    else if (todayMoviments.Rows.Count == 0)
                    {
                        if (schedule.Fixed1)
                        {
                            ProcessFixedScheduleWithoutMovements(date, schedule.FixedStart1Date, schedule.FixedStop1Date, idEmployees, schedule, ref dtAbsencessAdded, ref tsTotalAbsences);
                        }
                        if (schedule.Fixed2)
                        {
                            ProcessFixedScheduleWithoutMovements(date, schedule.FixedStart2Date, schedule.FixedStop2Date, idEmployees, schedule, ref dtAbsencessAdded, ref tsTotalAbsences);
                        }
                    }
                }
            }
        }
    }
}
