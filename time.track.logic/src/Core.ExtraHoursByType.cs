/*
 * Divides one day's extra hours among the configured extra-hour types and stores each share
 * through _logic.DbMethods.AddExtraHours. The amount is trimmed to whole minutes, optionally
 * rounded to stages, then passed down a fixed cascade of blocks keyed by type id: hours reaching a
 * neighbouring day, holiday and weekend types, two monthly caps, night-window hours, tiers above
 * two and one hour, a split at the night start, and two catch-all types. All blocks share the
 * running total totalHours; each takes a share and either returns or leaves the rest to the next,
 * so block order decides the outcome.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Resources;
using log4net;
using static time.track.utils.Shared;
using System.Linq;
using System.Xml.Serialization;
using System.Net.Mail;
using System.Diagnostics;
using System.Net.Http;
using Newtonsoft.Json;

namespace time.track.logic
{
    public partial class Core
    {
        /// <summary>
        /// Returns nothing; its effect is zero or more AddExtraHours writes, each passing the day
        /// the hours are booked on, the quantity as text, the type id, the employee, the by-country
        /// id (or the text NULL) and date as the final argument. todayMoviments is read as ordered
        /// in time: its first row is taken as the first entry, its last row as the last exit, and
        /// neighbouring rows are paired as entry and exit. startDay and endDay are the bounds used
        /// to move schedule times onto the right calendar day.
        /// </summary>
        public void AddExtraHours(string idEmployee, DateTime date, TimeSpan extraHours, bool haveSchedule, DataTable todayMoviments, EmployeeParameters employeeParameters, Schedules schedule, DateTime startDay, DateTime endDay, bool removeBreakHour, bool byCountry, DataTable allExtraHoursType, bool isHoliday)
        {
            // Strips the seconds component so the rounding below works on whole minutes; for
            // example 2:37:45 becomes 2:37:00. Only TimeSpan.Seconds is subtracted, so days, hours
            // and minutes stay as they were.
            extraHours = extraHours.Subtract(TimeSpan.FromSeconds(extraHours.Seconds));
            double totalHours;
            // When rounding is on, the minutes part is snapped to a multiple of
            // MinTimeForExtraHours; the hours part only changes when rounding up carries the
            // minutes to 60.
            if (_logic.Parameters.RoundParamExtraHours)
            {
                // minutesStage is the stage width in minutes and numberStages how many stages fit
                // in an hour. With width 10 there are 6 stages covering 0-10, 10-20 and so on up
                // to 50-60. A width that does not divide 60 leaves the top minutes uncovered: with
                // 25 there are 2 stages, so minutes 50 to 59 never change. A width above 60 gives
                // 0 stages and no rounding, and a width of zero makes the integer division throw.
                int minutesStage = Convert.ToInt32(_logic.Parameters.MinTimeForExtraHours);
                int numberStages = 60 / minutesStage;

                // Each stage tests whether the current minutes fall strictly inside its band, so a
                // value already on a multiple, such as 30 with width 10, matches no band and
                // stays. The loop keeps running after a change, but a changed value always sits on
                // a band boundary, so later stages leave it alone.
                for (int stage = 0; stage < numberStages; stage++)
                {
                    if (stage == 0)
                    {
                        // The first band covers 1 to width-1 minutes; 0 minutes is excluded so a
                        // whole number of hours is never touched.
                        if (extraHours.Minutes > 0 && extraHours.Minutes < minutesStage)
                        {
                            if (_logic.Parameters.RoundExtraHoursUp)
                            {
                                // In round-up mode the halfway point of the stage decides the
                                // direction. With width 10 the half is 5: 2:04 drops to 2:00 and
                                // 2:06 rises to 2:10.
                                double mimimumToRound = _logic.Parameters.MinTimeForExtraHours / 2;
                                if (extraHours.Minutes >= mimimumToRound)
                                    extraHours = extraHours.Add(TimeSpan.FromMinutes(minutesStage - extraHours.Minutes));
                                else
                                    extraHours = extraHours.Subtract(TimeSpan.FromMinutes(extraHours.Minutes));
                            }
                            else
                            {
                                // Without round-up mode the first band always truncates, so with
                                // width 10 any value from 2:01 to 2:09 becomes 2:00.
                                extraHours = extraHours.Subtract(TimeSpan.FromMinutes(extraHours.Minutes));
                            }
                        }
                    }
                    else
                    {
                        // A later band covers the minutes strictly between width*stage and
                        // width*(stage+1); with width 10 and stage 3 that is 31 to 39.
                        if (extraHours.Minutes > minutesStage * stage && extraHours.Minutes < minutesStage * (stage + 1))
                        {
                            if (_logic.Parameters.RoundExtraHoursUp)
                            {
                                double mimimumToRound = _logic.Parameters.MinTimeForExtraHours / 2;
                                // minutesToRound is the distance above the band's lower edge.
                                // Tracing 2:37 with width 10: stage 3 matches, the distance is 7,
                                // which reaches the half of 5, so 3 minutes are added and the
                                // result is 2:40. With 2:57 the same step gives 3:00, carrying
                                // into the hour.
                                int minutesToRound = extraHours.Minutes - minutesStage * stage;
                                if (minutesToRound >= mimimumToRound)
                                    extraHours = extraHours.Add(TimeSpan.FromMinutes(minutesStage - minutesToRound));
                                else
                                {
                                    // Moves the value down to the band's lower edge by adding
                                    // width*stage minus the current minutes, a negative amount;
                                    // 2:33 with width 10 adds -3 and becomes 2:30.
                                    int minutesCurrent = extraHours.Minutes;
                                    extraHours = extraHours.Add(TimeSpan.FromMinutes(minutesStage * stage - minutesCurrent));
                                }
                            }
                            else
                            {
                                // Truncation mode always takes the lower edge of the band, so 2:39
                                // with width 10 becomes 2:30.
                                int minutesCurrent = extraHours.Minutes;
                                extraHours = extraHours.Add(TimeSpan.FromMinutes(minutesStage * stage - minutesCurrent));
                            }
                        }
                    }
                }
                // TotalHours turns the rounded span into fractional hours, for example 2:40 into
                // about 2.6667.
                totalHours = extraHours.TotalHours;
            }
            else
                totalHours = extraHours.TotalHours;
            // Both paths are rounded to two decimals, so 2:40 becomes 2.67 and 0:20 becomes 0.33;
            // every later share is computed from this rounded figure.
            totalHours = Math.Round(totalHours, 2);

            // Nothing is recorded when the day yields no positive extra time, including when
            // truncation brought a few minutes down to zero.
            if (totalHours <= 0)
                return;

            // Maps each usable type id to the value passed as the by-country argument of every
            // write. Every cascade block first checks this map, so a type absent from it, or
            // present with a zero factor, takes no part.
            Dictionary<string, string> listExtraHoursType = new Dictionary<string, string>();

            if (allExtraHoursType != null && allExtraHoursType.Rows.Count > 0)
            {
                for (int i = 0; i < allExtraHoursType.Rows.Count; i++)
                {
                    string idType = allExtraHoursType.Rows[i]["idTypeExtraHours"].ToString();

                    // Only rows with a positive factor enter the map; the by-country column is
                    // read only when byCountry is true, otherwise the literal text NULL is stored.
                    // Dictionary.Add throws on a repeated key, so two positive-factor rows with
                    // the same idTypeExtraHours end the call with an exception before anything is
                    // written.
                    if (Convert.ToDecimal(allExtraHoursType.Rows[i]["factor"]) > 0)
                        listExtraHoursType.Add(idType, byCountry ? allExtraHoursType.Rows[i]["idTypeExtraHoursByCountry"].ToString() : "NULL");
                }
            }

            DataTable dt;

            // The type 20bc091b-dfce-43d9-b09d-d45a989ff213 block moves hours worked outside the
            // widened schedule onto a neighbouring calendar day that has no schedule. It needs the
            // type, a schedule for this day, the TimeBeforeOrAfterScheduleAsDayOff parameter and
            // at least one movement. If the type exists but the employee has no schedule, the else
            // branch books everything to it; with a schedule and the parameter off, neither branch
            // runs and the cascade continues.
            if (listExtraHoursType.ContainsKey("20bc091b-dfce-43d9-b09d-d45a989ff213") && haveSchedule && _logic.Parameters.TimeBeforeOrAfterScheduleAsDayOff && todayMoviments.Rows.Count > 0)
            {
                // The schedule's entry time is placed on date and then moved by one day if it
                // falls outside startDay to endDay, so schedules crossing midnight land on the
                // right side. With startDay at 06:00 on date, an entry hour of 02:00 first lands
                // before startDay and moves to 02:00 on the following day.
                DateTime entrySchedule = new DateTime(date.Year, date.Month, date.Day, schedule.EntryHour.Hour, schedule.EntryHour.Minute, schedule.EntryHour.Second);
                if (entrySchedule < startDay)
                    entrySchedule = entrySchedule.AddDays(1);
                if (entrySchedule > endDay)
                    entrySchedule = entrySchedule.AddDays(-1);
                // The exit time is placed the same way, independently of the entry, so a
                // late-night entry and an early-morning exit can end up on different calendar
                // days.
                DateTime exitSchedule = new DateTime(date.Year, date.Month, date.Day, schedule.ExitHour.Hour, schedule.ExitHour.Minute, schedule.ExitHour.Second);
                if (exitSchedule < startDay)
                    exitSchedule = exitSchedule.AddDays(1);
                if (exitSchedule > endDay)
                    exitSchedule = exitSchedule.AddDays(-1);
                // startEntryHour widens the window backwards by the StartEntryHour offset and
                // endExitHour widens it forwards by StopExitHour; only movements outside these
                // widened limits count here. With entry 08:00 and an offset of 0:30, only time
                // before 07:30 is considered.
                DateTime startEntryHour = entrySchedule.AddHours(-schedule.StartEntryHour.Hour).AddMinutes(-schedule.StartEntryHour.Minute).AddSeconds(-schedule.StartEntryHour.Second);
                DateTime endExitHour = exitSchedule.AddHours(schedule.StopExitHour.Hour).AddMinutes(schedule.StopExitHour.Minute).AddSeconds(schedule.StopExitHour.Second);
                // The first and last rows serve as the day's first entry and last exit, which
                // relies on todayMoviments being sorted by date; the branch condition guarantees
                // at least one row.
                DateTime firstEntry = Convert.ToDateTime(todayMoviments.Rows[0]["date"]);
                DateTime lastExit = Convert.ToDateTime(todayMoviments.Rows[todayMoviments.Rows.Count - 1]["date"]);

                // Applies only when the first entry is before the midnight that starts date and
                // also before the widened start, so work began on the previous calendar day.
                if (firstEntry < date.Date && firstEntry < startEntryHour)
                {
                    DateTime dayBefore = date.AddDays(-1);

                    // Hours move to the previous day only when HasEmployeeSchedule reports no
                    // schedule for it; if that day was scheduled, this part is skipped and the
                    // hours stay in the running total for later blocks.
                    if (!HasEmployeeSchedule(idEmployee, dayBefore, out dt, out _, out _))
                    {
                        for (int i = 0; i < todayMoviments.Rows.Count; i++)
                        {
                            DataRow row = todayMoviments.Rows[i];
                            DateTime datemoviment = Convert.ToDateTime(row["date"]);
                            string typeMoviment = row["movimentType"].ToString();

                            // Each entry row before the widened start that has a following row
                            // opens a segment that ends at that following row, whatever its type.
                            if (datemoviment < startEntryHour && SharedUtils.IsEntryMovement(typeMoviment, false) && i + 1 < todayMoviments.Rows.Count)
                            {
                                DateTime dateExitMov = Convert.ToDateTime(todayMoviments.Rows[i + 1]["date"]);

                                // The segment end is clamped to date, so only the part before date
                                // moves. With date at midnight, an entry at 22:00 the previous day
                                // followed by an exit at 02:00 on date gives 2 hours.
                                if (dateExitMov > date)
                                    dateExitMov = date;

                                TimeSpan ts = dateExitMov - datemoviment;
                                double hours = ts.TotalHours;

                                if (hours > 0)
                                {
                                    // Each share is capped at what is left of totalHours, so this
                                    // block never books more than the day's rounded total.
                                    if (hours > totalHours)
                                        hours = totalHours;

                                    // The share is booked on dayBefore while date is still passed
                                    // as the final argument. The quantity goes as
                                    // hours.ToString(), so its decimal separator follows the
                                    // current culture; the same holds for every write below.
                                    _logic.DbMethods.AddExtraHours(dayBefore, hours.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff213", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff213"], date);
                                    totalHours -= hours;

                                    // Once the total is used up the method ends, so no later type
                                    // receives anything for this day.
                                    if (totalHours <= 0)
                                        return;
                                }
                            }
                        }
                    }
                }

                // The mirror case: the last exit falls after 23:59:59 of date and after the
                // widened end, so work went past the midnight that ends date.
                if (lastExit > date.Date.AddDays(1).AddSeconds(-1) && lastExit > endExitHour)
                {
                    DateTime dayAfter = date.AddDays(1);

                    // As before, the following day must have no schedule for the hours to move
                    // there.
                    if (!HasEmployeeSchedule(idEmployee, dayAfter, out dt, out _, out _))
                    {
                        // Rows are scanned from the last one backwards, pairing each exit after
                        // the widened end with the row just before it.
                        for (int i = todayMoviments.Rows.Count - 1; i >= 0; i--)
                        {
                            DataRow row = todayMoviments.Rows[i];
                            DateTime datemoviment = Convert.ToDateTime(row["date"]);
                            string typeMoviment = row["movimentType"].ToString();

                            if (datemoviment > endExitHour && SharedUtils.IsExitMovement(typeMoviment, false) && i - 1 >= 0)
                            {
                                DateTime dateEntryMov = Convert.ToDateTime(todayMoviments.Rows[i - 1]["date"]);

                                // The segment start is clamped to dayAfter, so only the part from
                                // it onwards counts; with date at midnight, an entry at 23:00 on
                                // date and an exit at 03:00 the next day give 3 hours booked on
                                // dayAfter.
                                if (dateEntryMov < dayAfter)
                                    dateEntryMov = dayAfter;

                                TimeSpan ts = datemoviment - dateEntryMov;
                                double hours = ts.TotalHours;

                                if (hours > 0)
                                {
                                    if (hours > totalHours)
                                        hours = totalHours;

                                    _logic.DbMethods.AddExtraHours(dayAfter, hours.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff213", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff213"], date);
                                    totalHours -= hours;

                                    if (totalHours <= 0)
                                        return;
                                }
                            }
                        }
                    }
                }
            }
            else if (listExtraHoursType.ContainsKey("20bc091b-dfce-43d9-b09d-d45a989ff213") && !haveSchedule)
            {
                // Without a schedule, every remaining hour goes to this type on date itself and
                // the method ends, so no later block runs, not even the holiday or weekend ones.
                if (totalHours > 0)
                    _logic.DbMethods.AddExtraHours(date, totalHours.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff213", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff213"], date);

                return;
            }

            // The type ba0153ee-e7a4-462d-85c2-6fc198109114 block repeats the neighbouring-day
            // split under the same conditions, adding that the neighbouring day must be reported
            // by VerifyHolidays. It works on whatever the previous block left, and unlike that
            // block it has no fallback for employees without a schedule.
            if (listExtraHoursType.ContainsKey("ba0153ee-e7a4-462d-85c2-6fc198109114") && haveSchedule && _logic.Parameters.TimeBeforeOrAfterScheduleAsDayOff && todayMoviments.Rows.Count > 0)
            {
                // Both neighbouring days are checked up front, even when only one side ends up
                // being used.
                bool holidayBefore = VerifyHolidays(date.AddDays(-1), idEmployee);
                bool holidayNext = VerifyHolidays(date.AddDays(1), idEmployee);
                DateTime entrySchedule = new DateTime(date.Year, date.Month, date.Day, schedule.EntryHour.Hour, schedule.EntryHour.Minute, schedule.EntryHour.Second);
                if (entrySchedule < startDay)
                    entrySchedule = entrySchedule.AddDays(1);
                if (entrySchedule > endDay)
                    entrySchedule = entrySchedule.AddDays(-1);
                DateTime exitSchedule = new DateTime(date.Year, date.Month, date.Day, schedule.ExitHour.Hour, schedule.ExitHour.Minute, schedule.ExitHour.Second);
                if (exitSchedule < startDay)
                    exitSchedule = exitSchedule.AddDays(1);
                if (exitSchedule > endDay)
                    exitSchedule = exitSchedule.AddDays(-1);
                DateTime startEntryHour = entrySchedule.AddHours(-schedule.StartEntryHour.Hour).AddMinutes(-schedule.StartEntryHour.Minute).AddSeconds(-schedule.StartEntryHour.Second);
                DateTime endExitHour = exitSchedule.AddHours(schedule.StopExitHour.Hour).AddMinutes(schedule.StopExitHour.Minute).AddSeconds(schedule.StopExitHour.Second);
                DateTime firstEntry = Convert.ToDateTime(todayMoviments.Rows[0]["date"]);
                DateTime lastExit = Convert.ToDateTime(todayMoviments.Rows[todayMoviments.Rows.Count - 1]["date"]);

                // Hours before midnight move to the previous day only when that day is a holiday
                // per VerifyHolidays, has no schedule per HasEmployeeSchedule, and the first entry
                // lies before both the midnight starting date and the widened start.
                if (holidayBefore && firstEntry < date.Date && firstEntry < startEntryHour)
                {
                    DateTime dayBefore = date.AddDays(-1);

                    if (!HasEmployeeSchedule(idEmployee, dayBefore, out dt, out _, out _))
                    {
                        for (int i = 0; i < todayMoviments.Rows.Count; i++)
                        {
                            DataRow row = todayMoviments.Rows[i];
                            DateTime datemoviment = Convert.ToDateTime(row["date"]);
                            string typeMoviment = row["movimentType"].ToString();

                            if (datemoviment < startEntryHour && SharedUtils.IsEntryMovement(typeMoviment, false) && i + 1 < todayMoviments.Rows.Count)
                            {
                                DateTime dateExitMov = Convert.ToDateTime(todayMoviments.Rows[i + 1]["date"]);

                                if (dateExitMov > date)
                                    dateExitMov = date;

                                TimeSpan ts = dateExitMov - datemoviment;
                                double hours = ts.TotalHours;

                                if (hours > 0)
                                {
                                    if (hours > totalHours)
                                        hours = totalHours;

                                    _logic.DbMethods.AddExtraHours(dayBefore, hours.ToString(), "ba0153ee-e7a4-462d-85c2-6fc198109114", idEmployee, listExtraHoursType["ba0153ee-e7a4-462d-85c2-6fc198109114"], date);
                                    totalHours -= hours;

                                    if (totalHours <= 0)
                                        return;
                                }
                            }
                        }
                    }
                }

                // Hours after midnight move to the following day under the matching conditions: it
                // is a holiday, it has no schedule, and the last exit is after 23:59:59 of date
                // and after the widened end.
                if (holidayNext && lastExit > date.Date.AddDays(1).AddSeconds(-1) && lastExit > endExitHour)
                {
                    DateTime dayAfter = date.AddDays(1);

                    if (!HasEmployeeSchedule(idEmployee, dayAfter, out dt, out _, out _))
                    {
                        for (int i = todayMoviments.Rows.Count - 1; i >= 0; i--)
                        {
                            DataRow row = todayMoviments.Rows[i];
                            DateTime datemoviment = Convert.ToDateTime(row["date"]);
                            string typeMoviment = row["movimentType"].ToString();

                            if (datemoviment > endExitHour && SharedUtils.IsExitMovement(typeMoviment, false) && i - 1 >= 0)
                            {
                                DateTime dateEntryMov = Convert.ToDateTime(todayMoviments.Rows[i - 1]["date"]);

                                if (dateEntryMov < dayAfter)
                                    dateEntryMov = dayAfter;

                                TimeSpan ts = datemoviment - dateEntryMov;
                                double hours = ts.TotalHours;

                                if (hours > 0)
                                {
                                    if (hours > totalHours)
                                        hours = totalHours;

                                    _logic.DbMethods.AddExtraHours(dayAfter, hours.ToString(), "ba0153ee-e7a4-462d-85c2-6fc198109114", idEmployee, listExtraHoursType["ba0153ee-e7a4-462d-85c2-6fc198109114"], date);
                                    totalHours -= hours;

                                    if (totalHours <= 0)
                                        return;
                                }
                            }
                        }
                    }
                }
            }

            // Holiday, Saturday and Sunday are tested in that order, so a holiday on a weekend
            // only goes through the holiday check. Each type takes the whole remainder and ends
            // the method unless its GoesNormal parameter is on while a schedule exists; in that
            // case, or when the type is not configured, the hours continue to the ordinary blocks
            // below.
            if (isHoliday)
            {
                // The condition reduces to: ExtraHoursOnHolidaysGoesNormal is off, or there is no
                // schedule.
                if (listExtraHoursType.ContainsKey("ba0153ee-e7a4-462d-85c2-6fc198109114") && (!_logic.Parameters.ExtraHoursOnHolidaysGoesNormal || (_logic.Parameters.ExtraHoursOnHolidaysGoesNormal && !haveSchedule)))
                {
                    if (totalHours > 0)
                        _logic.DbMethods.AddExtraHours(date, totalHours.ToString(), "ba0153ee-e7a4-462d-85c2-6fc198109114", idEmployee, listExtraHoursType["ba0153ee-e7a4-462d-85c2-6fc198109114"], date);

                    return;
                }
            }
            else if (date.DayOfWeek == DayOfWeek.Saturday)
            {
                // Same rule for Saturdays, using type b529c03c-e0a1-4eac-923b-180d5942bc6b and
                // ExtraHoursOnSaturdayGoesNormal.
                if (listExtraHoursType.ContainsKey("b529c03c-e0a1-4eac-923b-180d5942bc6b") && (!_logic.Parameters.ExtraHoursOnSaturdayGoesNormal || (_logic.Parameters.ExtraHoursOnSaturdayGoesNormal && !haveSchedule)))
                {
                    if (totalHours > 0)
                        _logic.DbMethods.AddExtraHours(date, totalHours.ToString(), "b529c03c-e0a1-4eac-923b-180d5942bc6b", idEmployee, listExtraHoursType["b529c03c-e0a1-4eac-923b-180d5942bc6b"], date);

                    return;
                }
            }
            else if (date.DayOfWeek == DayOfWeek.Sunday)
            {
                // Same rule for Sundays, using type 7e730a39-1a9b-45c7-bc05-a38dab4ccaad and
                // ExtraHoursOnSundayGoesNormal.
                if (listExtraHoursType.ContainsKey("7e730a39-1a9b-45c7-bc05-a38dab4ccaad") && (!_logic.Parameters.ExtraHoursOnSundayGoesNormal || (_logic.Parameters.ExtraHoursOnSundayGoesNormal && !haveSchedule)))
                {
                    if (totalHours > 0)
                        _logic.DbMethods.AddExtraHours(date, totalHours.ToString(), "7e730a39-1a9b-45c7-bc05-a38dab4ccaad", idEmployee, listExtraHoursType["7e730a39-1a9b-45c7-bc05-a38dab4ccaad"], date);

                    return;
                }
            }

            // The type 20bc091b-dfce-43d9-b09d-d45a989ff211 is filled up to a monthly cap read
            // from its numberHours column. It counts what is already recorded for the employee
            // this month up to the previous day and books only the part of today's hours that fits
            // under the cap.
            if (listExtraHoursType.ContainsKey("20bc091b-dfce-43d9-b09d-d45a989ff211"))
            {
                // The row is looked up again in allExtraHoursType with a DataTable filter
                // expression, because the map holds only the by-country value and not numberHours.
                DataRow[] auto = allExtraHoursType.Select(string.Format("idTypeExtraHours = '{0}'", "20bc091b-dfce-43d9-b09d-d45a989ff211"));

                if (auto.Length > 0)
                {
                    // Convert.ToInt32 rounds the stored value to a whole number of hours; a cap of
                    // zero or less switches the block off.
                    int numberAuto = Convert.ToInt32(auto[0]["numberHours"]);

                    if (numberAuto > 0)
                    {
                        double totalHoursInMonth = 0;

                        // The period runs from the first of date's month to one second before
                        // date's midnight, so nothing recorded for date itself is counted. The
                        // returned table must have a quantity column, and every returned row's
                        // quantity is added.
                        DataTable dtMoviments = _logic.DbMethods.GetEmployeeDatePeriodExtraHours(idEmployee, new DateTime(date.Year, date.Month, 1), date.Date.AddSeconds(-1));

                        for (int i = 0; i < dtMoviments.Rows.Count; i++)
                        {
                            totalHoursInMonth += Convert.ToDouble(dtMoviments.Rows[i]["quantity"]);
                        }

                        // Worked through with a cap of 10: with 8 already counted and 3 today, the
                        // sum 11 passes the cap, so 2 hours are booked here and 1 continues down
                        // the cascade. With only 1.5 today, all of it is booked here and the
                        // method ends. With 10 or more already counted, nothing is booked and the
                        // full total continues.
                        if (totalHoursInMonth < numberAuto)
                        {
                            if (totalHoursInMonth + totalHours > numberAuto)
                            {
                                double hoursNormal = numberAuto - totalHoursInMonth;

                                if (hoursNormal > 0)
                                    _logic.DbMethods.AddExtraHours(date, hoursNormal.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff211", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff211"], date);

                                totalHours -= hoursNormal;
                            }
                            else
                            {
                                if (totalHours > 0)
                                    _logic.DbMethods.AddExtraHours(date, totalHours.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff211", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff211"], date);

                                return;
                            }
                        }
                    }
                }
            }

            // The type 20bc091b-dfce-43d9-b09d-d45a989ff212 takes the whole remainder, and ends
            // the method, only once the monthly count has reached its own numberHours cap; below
            // the cap it books nothing.
            if (listExtraHoursType.ContainsKey("20bc091b-dfce-43d9-b09d-d45a989ff212"))
            {
                DataRow[] auto = allExtraHoursType.Select(string.Format("idTypeExtraHours = '{0}'", "20bc091b-dfce-43d9-b09d-d45a989ff212"));

                if (auto.Length > 0)
                {
                    int numberAuto = Convert.ToInt32(auto[0]["numberHours"]);

                    if (numberAuto > 0)
                    {
                        double totalHoursInMonth = 0;

                        // Here the period ends at date itself rather than one second before its
                        // midnight, so records up to and including date are part of the count.
                        DataTable dtMoviments = _logic.DbMethods.GetEmployeeDatePeriodExtraHours(idEmployee, new DateTime(date.Year, date.Month, 1), date);

                        for (int i = 0; i < dtMoviments.Rows.Count; i++)
                        {
                            totalHoursInMonth += Convert.ToDouble(dtMoviments.Rows[i]["quantity"]);
                        }

                        // At or above the cap all remaining hours go to this type; with a cap of
                        // 10 and 12 already counted, today's 2.5 hours are all booked here.
                        if (totalHoursInMonth >= numberAuto)
                        {
                            if (totalHours > 0)
                                _logic.DbMethods.AddExtraHours(date, totalHours.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff212", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff212"], date);

                            return;
                        }
                    }
                }
            }

            // The type 20bc091b-dfce-43d9-b09d-d45a989ff29f block books the part of the remaining
            // hours that falls inside the employee's night window and leaves the rest for later
            // blocks. With a schedule it walks the movements to place the extra minutes on the
            // timeline; without one it measures from the night start to the last movement. Any
            // exception inside is logged and swallowed, and the cascade continues with totalHours
            // as it stood.
            if (listExtraHoursType.ContainsKey("20bc091b-dfce-43d9-b09d-d45a989ff29f"))
            {
                try
                {
                    // A null or empty movement table ends the whole method here, so none of the
                    // later blocks, including the catch-all types, see the hours.
                    if (todayMoviments == null)
                        return;
                    if (todayMoviments.Rows.Count == 0)
                        return;

                    // The window starts on date at the ExtraHourNightShift time of day and ends at
                    // the ExtraHourNightShiftEnd time on the following day; the end always moves
                    // one day forward. With 22:00 and 06:00 the window runs from 22:00 on date to
                    // 06:00 the next day.
                    DateTime startNightShift = new DateTime(date.Year, date.Month, date.Day).Add(employeeParameters.ExtraHourNightShift.TimeOfDay);
                    DateTime endNightShift = new DateTime(date.Year, date.Month, date.Day).Add(employeeParameters.ExtraHourNightShiftEnd.TimeOfDay);
                    endNightShift = endNightShift.AddDays(1);

                    // schedule.EmployeeHasSchedule, not the haveSchedule argument, chooses between
                    // the movement walk and the simpler last-movement measure.
                    if (schedule.EmployeeHasSchedule)
                    {
                        // totalMinutesPendint is a budget of extra minutes still to be placed on
                        // the timeline. It keeps only the hours and minutes components, so 2.67
                        // hours, which is 2:40:12, gives 160 minutes, and a total of a day or more
                        // loses its days part. The budget shrinks by every outside-schedule
                        // segment found, while totalHours shrinks only by the night part of those
                        // segments.
                        TimeSpan extra = TimeSpan.FromHours(totalHours);
                        int totalMinutesPendint = extra.Hours * 60 + extra.Minutes;
                        // The schedule limits are built as in the neighbouring-day blocks, but
                        // here they decide which pieces of the day count as outside the schedule.
                        DateTime entrySchedule = new DateTime(date.Year, date.Month, date.Day, schedule.EntryHour.Hour, schedule.EntryHour.Minute, schedule.EntryHour.Second);
                        if (entrySchedule < startDay)
                            entrySchedule = entrySchedule.AddDays(1);
                        if (entrySchedule > endDay)
                            entrySchedule = entrySchedule.AddDays(-1);
                        DateTime exitSchedule = new DateTime(date.Year, date.Month, date.Day, schedule.ExitHour.Hour, schedule.ExitHour.Minute, schedule.ExitHour.Second);
                        if (exitSchedule < startDay)
                            exitSchedule = exitSchedule.AddDays(1);
                        if (exitSchedule > endDay)
                            exitSchedule = exitSchedule.AddDays(-1);
                        DateTime startEntryHour = entrySchedule.AddHours(-schedule.StartEntryHour.Hour).AddMinutes(-schedule.StartEntryHour.Minute).AddSeconds(-schedule.StartEntryHour.Second);
                        DateTime endExitHour = exitSchedule.AddHours(schedule.StopExitHour.Hour).AddMinutes(schedule.StopExitHour.Minute).AddSeconds(schedule.StopExitHour.Second);

                        if (todayMoviments != null)
                        {
                            for (int i = 0; i < todayMoviments.Rows.Count; i++)
                            {
                                // GetDateTime reads each movement time with
                                // IgnoreSecondsOfMovements, whereas the neighbouring-day blocks
                                // above use Convert.ToDateTime directly.
                                DateTime dateMoviment = SharedUtils.GetDateTime(todayMoviments.Rows[i]["date"], _logic.Parameters.IgnoreSecondsOfMovements);
                                string typeMoviment = todayMoviments.Rows[i]["movimentType"].ToString();
                                // isLastMoviment matters only for late exits: on the last row the
                                // extra is measured backwards from the exit by the remaining
                                // budget.
                                bool isLastMoviment = i == todayMoviments.Rows.Count - 1;

                                // Entry rows are checked for arrival before the schedule,
                                // ScheduleOUT and WorkOUT rows for staying late, and break-out
                                // rows for breaks longer than planned. Each case consumes budget
                                // and may book night hours.
                                if (SharedUtils.IsEntryMovement(typeMoviment, false))
                                {
                                    // An entry counts when it is before the widened start or, with
                                    // ExtraHoursDiscountTolerancePeriod off, anywhere before the
                                    // scheduled entry. A following row is required because it
                                    // closes the segment.
                                    if (i + 1 < todayMoviments.Rows.Count && (dateMoviment < startEntryHour || (dateMoviment < entrySchedule && !_logic.Parameters.ExtraHoursDiscountTolerancePeriod)))
                                    {
                                        DateTime dateExitMov = SharedUtils.GetDateTime(todayMoviments.Rows[i + 1]["date"], _logic.Parameters.IgnoreSecondsOfMovements);
                                        string typeExitMov = todayMoviments.Rows[i + 1]["movimentType"].ToString();

                                        // If the next row is after the scheduled entry, the person
                                        // arrived early and kept working, so the extra segment
                                        // runs from the entry to entrySchedule; arriving at 06:30
                                        // for an 08:00 entry gives 90 minutes.
                                        if (dateExitMov > entrySchedule)
                                        {
                                            TimeSpan ts = entrySchedule - dateMoviment;
                                            int minutes = (int)ts.TotalMinutes;
                                            // When the budget covers the whole segment, its night
                                            // part is booked and the budget drops by its full
                                            // length; otherwise only the first stretch of the
                                            // segment, as long as the budget, is used and the walk
                                            // stops.
                                            if (totalMinutesPendint >= minutes)
                                            {
                                                // Night overlap: if the segment starts inside the
                                                // window it runs to the earlier of the segment end
                                                // and the window end; otherwise, if the segment end
                                                // is inside the window, it runs from the window
                                                // start to the segment end.
                                                if (dateMoviment > startNightShift && dateMoviment < endNightShift)
                                                {
                                                    // With a 22:00 to 06:00 window, an entry at 23:30
                                                    // and a scheduled entry at 00:30 the next day lie
                                                    // inside the window, so 1 hour is booked.
                                                    if (entrySchedule < endNightShift)
                                                    {
                                                        ts = entrySchedule - dateMoviment;
                                                        double hours = ts.TotalHours;

                                                        if (hours > 0)
                                                        {
                                                            // The share is capped at the remaining total and the
                                                            // total is kept from going negative, so night
                                                            // bookings never exceed what is left of the day.
                                                            if (hours > totalHours)
                                                                hours = totalHours;

                                                            totalHours -= hours;

                                                            if (totalHours < 0)
                                                                totalHours = 0;

                                                            // Only a positive share is written; the same cap,
                                                            // subtract and write steps repeat for every night
                                                            // overlap below.
                                                            if (hours > 0)
                                                                _logic.DbMethods.AddExtraHours(date, hours.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // The segment runs past the window end, so only the
                                                        // part up to endNightShift counts; an entry at 04:00
                                                        // with a 07:00 scheduled entry books 2 hours against
                                                        // a 06:00 window end.
                                                        ts = endNightShift - dateMoviment;
                                                        double hours = ts.TotalHours;

                                                        if (hours > 0)
                                                        {
                                                            if (hours > totalHours)
                                                                hours = totalHours;

                                                            totalHours -= hours;

                                                            if (totalHours < 0)
                                                                totalHours = 0;

                                                            if (hours > 0)
                                                                _logic.DbMethods.AddExtraHours(date, hours.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                        }
                                                    }
                                                }
                                                else if (entrySchedule > startNightShift && entrySchedule < endNightShift)
                                                {
                                                    // The segment starts before the window but ends
                                                    // inside it: an entry at 21:00 with a scheduled
                                                    // entry at 23:00 books 1 hour from 22:00.
                                                    ts = entrySchedule - startNightShift;
                                                    double hours = ts.TotalHours;

                                                    if (hours > 0)
                                                    {
                                                        if (hours > totalHours)
                                                            hours = totalHours;

                                                        totalHours -= hours;

                                                        if (totalHours < 0)
                                                            totalHours = 0;

                                                        if (hours > 0)
                                                            _logic.DbMethods.AddExtraHours(date, hours.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                    }
                                                }
                                                // The whole segment length comes off the budget,
                                                // night part or not, so daytime early arrivals still
                                                // use up minutes before later segments are examined.
                                                totalMinutesPendint -= minutes;
                                            }
                                            else
                                            {
                                                // The budget is smaller than the segment, so the
                                                // extra minutes are placed at its start, from the
                                                // entry forward, and the night overlap is measured
                                                // on that shorter piece.
                                                DateTime end = dateMoviment.AddMinutes(totalMinutesPendint);
                                                if (dateMoviment > startNightShift && dateMoviment < endNightShift)
                                                {
                                                    if (end < endNightShift)
                                                    {
                                                        ts = end - dateMoviment;
                                                        double hours = ts.TotalHours;

                                                        if (hours > 0)
                                                        {
                                                            if (hours > totalHours)
                                                                hours = totalHours;

                                                            totalHours -= hours;

                                                            if (totalHours < 0)
                                                                totalHours = 0;

                                                            if (hours > 0)
                                                                _logic.DbMethods.AddExtraHours(date, hours.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        ts = endNightShift - dateMoviment;
                                                        double hours = ts.TotalHours;

                                                        if (hours > 0)
                                                        {
                                                            if (hours > totalHours)
                                                                hours = totalHours;

                                                            totalHours -= hours;

                                                            if (totalHours < 0)
                                                                totalHours = 0;

                                                            if (hours > 0)
                                                                _logic.DbMethods.AddExtraHours(date, hours.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                        }
                                                    }
                                                }
                                                else if (end > startNightShift && end < endNightShift)
                                                {
                                                    ts = end - startNightShift;
                                                    double hours = ts.TotalHours;

                                                    if (hours > 0)
                                                    {
                                                        if (hours > totalHours)
                                                            hours = totalHours;

                                                        totalHours -= hours;

                                                        if (totalHours < 0)
                                                            totalHours = 0;

                                                        if (hours > 0)
                                                            _logic.DbMethods.AddExtraHours(date, hours.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                    }
                                                }
                                                // The budget is now spent, so the walk over the
                                                // movements ends.
                                                totalMinutesPendint = 0;
                                                break;
                                            }
                                        }
                                        else if (SharedUtils.IsExitMovement(typeExitMov, false))
                                        {
                                            // The next row is an exit at or before the scheduled
                                            // entry, so the whole entry-exit pair lies before the
                                            // schedule and all of it is extra; it is measured and
                                            // booked the same way.
                                            TimeSpan ts = dateExitMov - dateMoviment;
                                            int minutes = (int)ts.TotalMinutes;
                                            if (totalMinutesPendint >= minutes)
                                            {
                                                if (dateMoviment > startNightShift && dateMoviment < endNightShift)
                                                {
                                                    if (dateExitMov < endNightShift)
                                                    {
                                                        TimeSpan tsNight = dateExitMov - dateMoviment;
                                                        double hoursNightShift = tsNight.TotalHours;

                                                        if (hoursNightShift > 0)
                                                        {
                                                            if (hoursNightShift > totalHours)
                                                                hoursNightShift = totalHours;

                                                            totalHours -= hoursNightShift;

                                                            if (totalHours < 0)
                                                                totalHours = 0;

                                                            if (hoursNightShift > 0)
                                                                _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        TimeSpan tsNight = endNightShift - dateMoviment;
                                                        double hoursNightShift = tsNight.TotalHours;

                                                        if (hoursNightShift > 0)
                                                        {
                                                            if (hoursNightShift > totalHours)
                                                                hoursNightShift = totalHours;

                                                            totalHours -= hoursNightShift;

                                                            if (totalHours < 0)
                                                                totalHours = 0;

                                                            if (hoursNightShift > 0)
                                                                _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                        }
                                                    }
                                                }
                                                else if (dateExitMov > startNightShift && dateExitMov < endNightShift)
                                                {
                                                    TimeSpan tsNight = dateExitMov - startNightShift;
                                                    double hoursNightShift = tsNight.TotalHours;

                                                    if (hoursNightShift > 0)
                                                    {
                                                        if (hoursNightShift > totalHours)
                                                            hoursNightShift = totalHours;

                                                        totalHours -= hoursNightShift;

                                                        if (totalHours < 0)
                                                            totalHours = 0;

                                                        if (hoursNightShift > 0)
                                                            _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                    }
                                                }
                                                totalMinutesPendint -= minutes;
                                            }
                                            else
                                            {
                                                // As before, a short budget is laid from the entry
                                                // forward and the walk ends.
                                                DateTime end = dateMoviment.AddMinutes(totalMinutesPendint);
                                                if (dateMoviment > startNightShift && dateMoviment < endNightShift)
                                                {
                                                    if (end < endNightShift)
                                                    {
                                                        TimeSpan ts_endNIghtShift = end - dateMoviment;
                                                        double hoursNightShift = ts_endNIghtShift.TotalHours;

                                                        if (hoursNightShift > 0)
                                                        {
                                                            if (hoursNightShift > totalHours)
                                                                hoursNightShift = totalHours;

                                                            totalHours -= hoursNightShift;

                                                            if (totalHours < 0)
                                                                totalHours = 0;

                                                            if (hoursNightShift > 0)
                                                                _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        TimeSpan ts_endNIghtShift = endNightShift - dateMoviment;
                                                        double hoursNightShift = ts_endNIghtShift.TotalHours;

                                                        if (hoursNightShift > 0)
                                                        {
                                                            if (hoursNightShift > totalHours)
                                                                hoursNightShift = totalHours;

                                                            totalHours -= hoursNightShift;

                                                            if (totalHours < 0)
                                                                totalHours = 0;

                                                            if (hoursNightShift > 0)
                                                                _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                        }
                                                    }
                                                }
                                                else if (end > startNightShift && end < endNightShift)
                                                {
                                                    TimeSpan ts_endNIghtShift = end - startNightShift;
                                                    double hoursNightShift = ts_endNIghtShift.TotalHours;

                                                    if (hoursNightShift > 0)
                                                    {
                                                        if (hoursNightShift > totalHours)
                                                            hoursNightShift = totalHours;

                                                        totalHours -= hoursNightShift;

                                                        if (totalHours < 0)
                                                            totalHours = 0;

                                                        if (hoursNightShift > 0)
                                                            _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                    }
                                                }
                                                totalMinutesPendint = 0;
                                                break;
                                            }

                                            // The exit row was used as the end of this pair, so
                                            // the index moves past it and the loop's own increment
                                            // goes on to the row after.
                                            i++;
                                        }
                                    }
                                }
                                else if (typeMoviment == MovimentTypes.ScheduleOUT.Identifier || typeMoviment == MovimentTypes.WorkOUT.Identifier)
                                {
                                    // Only ScheduleOUT and WorkOUT exits are considered here, not
                                    // every type IsExitMovement accepts. The exit counts when it
                                    // is after the widened end or, with
                                    // ExtraHoursDiscountTolerancePeriod off, anywhere after the
                                    // scheduled exit, and a previous row must exist to pair with.
                                    if (i > 0 && (dateMoviment > endExitHour || (dateMoviment > exitSchedule && !_logic.Parameters.ExtraHoursDiscountTolerancePeriod)))
                                    {
                                        DateTime dateEntryMov = SharedUtils.GetDateTime(todayMoviments.Rows[i - 1]["date"], _logic.Parameters.IgnoreSecondsOfMovements);
                                        string typeEntryMov = todayMoviments.Rows[i - 1]["movimentType"].ToString();

                                        // If the previous row is before the scheduled exit, the
                                        // person worked through the scheduled end and stayed late.
                                        if (dateEntryMov < exitSchedule)
                                        {
                                            if (isLastMoviment)
                                            {
                                                // For the last movement the extra is placed as the
                                                // final stretch ending at the exit, as long as the
                                                // budget: an exit at 23:30 with 90 minutes left
                                                // gives 22:00 to 23:30. The measured length equals
                                                // the budget, so the first branch below is taken.
                                                DateTime start = dateMoviment.AddMinutes(-totalMinutesPendint);

                                                TimeSpan ts = dateMoviment - start;
                                                int minutes = (int)ts.TotalMinutes;

                                                if (totalMinutesPendint >= minutes)
                                                {
                                                    // Night overlap of that stretch uses the same rules
                                                    // as for early arrivals, with the stretch start in
                                                    // place of the entry.
                                                    if (start > startNightShift && start < endNightShift)
                                                    {
                                                        if (dateMoviment < endNightShift)
                                                        {
                                                            TimeSpan tsNight = dateMoviment - start;
                                                            double hoursNightShift = tsNight.TotalHours;

                                                            if (hoursNightShift > 0)
                                                            {
                                                                if (hoursNightShift > totalHours)
                                                                    hoursNightShift = totalHours;

                                                                totalHours -= hoursNightShift;

                                                                if (totalHours < 0)
                                                                    totalHours = 0;

                                                                if (hoursNightShift > 0)
                                                                    _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            TimeSpan tsNight = endNightShift - start;
                                                            double hoursNightShift = tsNight.TotalHours;

                                                            if (hoursNightShift > 0)
                                                            {
                                                                if (hoursNightShift > totalHours)
                                                                    hoursNightShift = totalHours;

                                                                totalHours -= hoursNightShift;

                                                                if (totalHours < 0)
                                                                    totalHours = 0;

                                                                if (hoursNightShift > 0)
                                                                    _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                            }
                                                        }
                                                    }
                                                    else if (dateMoviment > startNightShift && dateMoviment < endNightShift)
                                                    {
                                                        TimeSpan tsNight = dateMoviment - startNightShift;
                                                        double hoursNightShift = tsNight.TotalHours;

                                                        if (hoursNightShift > 0)
                                                        {
                                                            if (hoursNightShift > totalHours)
                                                                hoursNightShift = totalHours;

                                                            totalHours -= hoursNightShift;

                                                            if (totalHours < 0)
                                                                totalHours = 0;

                                                            if (hoursNightShift > 0)
                                                                _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                        }
                                                    }
                                                    // This brings the budget to zero, and the check at
                                                    // the end of the loop body stops the walk.
                                                    totalMinutesPendint -= minutes;
                                                }
                                                else
                                                {
                                                    TimeSpan ts_endNIghtShift;
                                                    double hoursNightShift;
                                                    if (start > startNightShift && start < endNightShift)
                                                    {
                                                        if (dateMoviment < endNightShift)
                                                        {
                                                            ts_endNIghtShift = dateMoviment - start;
                                                            hoursNightShift = ts_endNIghtShift.TotalHours;

                                                            if (hoursNightShift > 0)
                                                            {
                                                                if (hoursNightShift > totalHours)
                                                                    hoursNightShift = totalHours;

                                                                totalHours -= hoursNightShift;

                                                                if (totalHours < 0)
                                                                    totalHours = 0;

                                                                if (hoursNightShift > 0)
                                                                    _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            ts_endNIghtShift = endNightShift - start;
                                                            hoursNightShift = ts_endNIghtShift.TotalHours;

                                                            if (hoursNightShift > 0)
                                                            {
                                                                if (hoursNightShift > totalHours)
                                                                    hoursNightShift = totalHours;

                                                                totalHours -= hoursNightShift;

                                                                if (totalHours < 0)
                                                                    totalHours = 0;

                                                                if (hoursNightShift > 0)
                                                                    _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                            }
                                                        }
                                                    }
                                                    else if (dateMoviment > startNightShift && dateMoviment < endNightShift)
                                                    {
                                                        ts_endNIghtShift = dateMoviment - startNightShift;
                                                        hoursNightShift = ts_endNIghtShift.TotalHours;

                                                        if (hoursNightShift > 0)
                                                        {
                                                            if (hoursNightShift > totalHours)
                                                                hoursNightShift = totalHours;

                                                            totalHours -= hoursNightShift;

                                                            if (totalHours < 0)
                                                                totalHours = 0;

                                                            if (hoursNightShift > 0)
                                                                _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                        }
                                                    }
                                                    totalMinutesPendint = 0;
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                // For an exit that is not the last row, the late
                                                // segment runs from the scheduled exit to this exit,
                                                // for example 18:00 to 19:45 for 105 minutes.
                                                TimeSpan ts = dateMoviment - exitSchedule;
                                                int minutes = (int)ts.TotalMinutes;
                                                if (totalMinutesPendint >= minutes)
                                                {
                                                    // When the scheduled exit is inside the window the
                                                    // overlap starts there; otherwise, if only the
                                                    // actual exit is inside, it starts at the window
                                                    // start.
                                                    if (exitSchedule > startNightShift && exitSchedule < endNightShift)
                                                    {
                                                        if (dateMoviment < endNightShift)
                                                        {
                                                            TimeSpan tsNight = dateMoviment - exitSchedule;
                                                            double hoursNightShift = tsNight.TotalHours;

                                                            if (hoursNightShift > 0)
                                                            {
                                                                if (hoursNightShift > totalHours)
                                                                    hoursNightShift = totalHours;

                                                                totalHours -= hoursNightShift;

                                                                if (totalHours < 0)
                                                                    totalHours = 0;

                                                                if (hoursNightShift > 0)
                                                                    _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            TimeSpan tsNight = endNightShift - exitSchedule;
                                                            double hoursNightShift = tsNight.TotalHours;

                                                            if (hoursNightShift > 0)
                                                            {
                                                                if (hoursNightShift > totalHours)
                                                                    hoursNightShift = totalHours;

                                                                totalHours -= hoursNightShift;

                                                                if (totalHours < 0)
                                                                    totalHours = 0;

                                                                if (hoursNightShift > 0)
                                                                    _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                            }
                                                        }
                                                    }
                                                    else if (dateMoviment > startNightShift && dateMoviment < endNightShift)
                                                    {
                                                        TimeSpan tsNight = dateMoviment - startNightShift;
                                                        double hoursNightShift = tsNight.TotalHours;

                                                        if (hoursNightShift > 0)
                                                        {
                                                            if (hoursNightShift > totalHours)
                                                                hoursNightShift = totalHours;

                                                            totalHours -= hoursNightShift;

                                                            if (totalHours < 0)
                                                                totalHours = 0;

                                                            if (hoursNightShift > 0)
                                                                _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                        }
                                                    }
                                                    totalMinutesPendint -= minutes;
                                                }
                                                else
                                                {
                                                    // With a smaller budget the extra is taken from the
                                                    // end of the late segment backwards, ending at this
                                                    // exit, and the walk stops.
                                                    DateTime start = dateMoviment.AddMinutes(-totalMinutesPendint);

                                                    TimeSpan ts_endNIghtShift;
                                                    double hoursNightShift;
                                                    if (start > startNightShift && start < endNightShift)
                                                    {
                                                        if (dateMoviment < endNightShift)
                                                        {
                                                            ts_endNIghtShift = dateMoviment - start;
                                                            hoursNightShift = ts_endNIghtShift.TotalHours;

                                                            if (hoursNightShift > 0)
                                                            {
                                                                if (hoursNightShift > totalHours)
                                                                    hoursNightShift = totalHours;

                                                                totalHours -= hoursNightShift;

                                                                if (totalHours < 0)
                                                                    totalHours = 0;

                                                                if (hoursNightShift > 0)
                                                                    _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            ts_endNIghtShift = endNightShift - start;
                                                            hoursNightShift = ts_endNIghtShift.TotalHours;

                                                            if (hoursNightShift > 0)
                                                            {
                                                                if (hoursNightShift > totalHours)
                                                                    hoursNightShift = totalHours;

                                                                totalHours -= hoursNightShift;

                                                                if (totalHours < 0)
                                                                    totalHours = 0;

                                                                if (hoursNightShift > 0)
                                                                    _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                            }
                                                        }
                                                    }
                                                    else if (dateMoviment > startNightShift && dateMoviment < endNightShift)
                                                    {
                                                        ts_endNIghtShift = dateMoviment - startNightShift;
                                                        hoursNightShift = ts_endNIghtShift.TotalHours;

                                                        if (hoursNightShift > 0)
                                                        {
                                                            if (hoursNightShift > totalHours)
                                                                hoursNightShift = totalHours;

                                                            totalHours -= hoursNightShift;

                                                            if (totalHours < 0)
                                                                totalHours = 0;

                                                            if (hoursNightShift > 0)
                                                                _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                        }
                                                    }
                                                    totalMinutesPendint = 0;
                                                    break;
                                                }
                                            }
                                        }
                                        else if (SharedUtils.IsEntryMovement(typeEntryMov, false))
                                        {
                                            // The previous row is an entry at or after the
                                            // scheduled exit, so the whole entry-exit pair is
                                            // extra time after the schedule.
                                            TimeSpan ts = dateMoviment - dateEntryMov;
                                            int minutes = (int)ts.TotalMinutes;
                                            if (totalMinutesPendint >= minutes)
                                            {
                                                if (dateEntryMov > startNightShift && dateEntryMov < endNightShift)
                                                {
                                                    if (dateMoviment < endNightShift)
                                                    {
                                                        TimeSpan tsNight = dateMoviment - dateEntryMov;
                                                        double hoursNightShift = tsNight.TotalHours;

                                                        if (hoursNightShift > 0)
                                                        {
                                                            if (hoursNightShift > totalHours)
                                                                hoursNightShift = totalHours;

                                                            totalHours -= hoursNightShift;

                                                            if (totalHours < 0)
                                                                totalHours = 0;

                                                            if (hoursNightShift > 0)
                                                                _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        TimeSpan tsNight = endNightShift - dateEntryMov;
                                                        double hoursNightShift = tsNight.TotalHours;

                                                        if (hoursNightShift > 0)
                                                        {
                                                            if (hoursNightShift > totalHours)
                                                                hoursNightShift = totalHours;

                                                            totalHours -= hoursNightShift;

                                                            if (totalHours < 0)
                                                                totalHours = 0;

                                                            if (hoursNightShift > 0)
                                                                _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                        }
                                                    }
                                                }
                                                else if (dateMoviment > startNightShift && dateMoviment < endNightShift)
                                                {
                                                    TimeSpan tsNight = dateMoviment - startNightShift;
                                                    double hoursNightShift = tsNight.TotalHours;

                                                    if (hoursNightShift > 0)
                                                    {
                                                        if (hoursNightShift > totalHours)
                                                            hoursNightShift = totalHours;

                                                        totalHours -= hoursNightShift;

                                                        if (totalHours < 0)
                                                            totalHours = 0;

                                                        if (hoursNightShift > 0)
                                                            _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                    }
                                                }
                                                totalMinutesPendint -= minutes;
                                            }
                                            else
                                            {
                                                // A smaller budget is laid backwards from the exit
                                                // here as well.
                                                DateTime start = dateMoviment.AddMinutes(-totalMinutesPendint);

                                                TimeSpan ts_endNIghtShift;
                                                double hoursNightShift;
                                                if (start > startNightShift && start < endNightShift)
                                                {
                                                    if (dateMoviment < endNightShift)
                                                    {
                                                        ts_endNIghtShift = dateMoviment - start;
                                                        hoursNightShift = ts_endNIghtShift.TotalHours;

                                                        if (hoursNightShift > 0)
                                                        {
                                                            if (hoursNightShift > totalHours)
                                                                hoursNightShift = totalHours;

                                                            totalHours -= hoursNightShift;

                                                            if (totalHours < 0)
                                                                totalHours = 0;

                                                            if (hoursNightShift > 0)
                                                                _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        ts_endNIghtShift = endNightShift - start;
                                                        hoursNightShift = ts_endNIghtShift.TotalHours;

                                                        if (hoursNightShift > 0)
                                                        {
                                                            if (hoursNightShift > totalHours)
                                                                hoursNightShift = totalHours;

                                                            totalHours -= hoursNightShift;

                                                            if (totalHours < 0)
                                                                totalHours = 0;

                                                            if (hoursNightShift > 0)
                                                                _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                        }
                                                    }
                                                }
                                                else if (dateMoviment > startNightShift && dateMoviment < endNightShift)
                                                {
                                                    ts_endNIghtShift = dateMoviment - startNightShift;
                                                    hoursNightShift = ts_endNIghtShift.TotalHours;

                                                    if (hoursNightShift > 0)
                                                    {
                                                        if (hoursNightShift > totalHours)
                                                            hoursNightShift = totalHours;

                                                        totalHours -= hoursNightShift;

                                                        if (totalHours < 0)
                                                            totalHours = 0;

                                                        if (hoursNightShift > 0)
                                                            _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                    }
                                                }
                                                totalMinutesPendint = 0;
                                                break;
                                            }

                                            // The index advances one extra row, so the loop next
                                            // examines the row two places after this exit.
                                            i++;
                                        }
                                    }
                                }
                                else if (typeMoviment == MovimentTypes.BreakOUT.Identifier && !removeBreakHour && i + 1 < todayMoviments.Rows.Count)
                                {
                                    // Find the break of the schedule this movement belongs to, since a break may appear more than once in the schedule
                                    Breaks br = null;
                                    // sm holds the smallest distance in minutes found so far
                                    // between the movement and a break start; starting at
                                    // int.MaxValue lets the first candidate within an hour win.
                                    int sm = int.MaxValue;

                                    // A single break is used as it is, however far the movement is
                                    // from its times.
                                    if (schedule.BreaksList.Count == 1)
                                        br = schedule.BreaksList[0];
                                    else
                                    {
                                        foreach (Breaks b in schedule.BreaksList)
                                        {
                                            // Break times are placed on date only, with no day
                                            // shift, unlike the schedule entry and exit.
                                            DateTime entryBreak = new DateTime(date.Year, date.Month, date.Day, b.EntryHour.Hour, b.EntryHour.Minute, b.EntryHour.Second);
                                            DateTime exitBreak = new DateTime(date.Year, date.Month, date.Day, b.ExitHour.Hour, b.ExitHour.Minute, b.ExitHour.Second);

                                            // A movement inside a break's window picks that break
                                            // at once and ends the search.
                                            if (dateMoviment >= entryBreak && dateMoviment <= exitBreak)
                                            {
                                                br = b;
                                                break;
                                            }

                                            // Otherwise the nearest break start under an hour away
                                            // wins: a movement at 12:50 against a 12:00 to 12:30
                                            // break and one starting 13:00 gives distances 50 and
                                            // 10, so the 13:00 break is chosen. A movement an hour
                                            // or more from every start leaves br null.
                                            TimeSpan ts = entryBreak - dateMoviment;
                                            int minutes = (int)ts.TotalMinutes;

                                            if (minutes < 0)
                                                minutes *= -1;

                                            if (minutes < sm && minutes < 60)
                                            {
                                                sm = minutes;
                                                br = b;
                                            }
                                        }
                                    }

                                    // With no matched break nothing is booked, but the index still
                                    // advances below, so the next row is passed over as well.
                                    if (br != null)
                                    {
                                        DateTime dateNext = SharedUtils.GetDateTime(todayMoviments.Rows[i + 1]["date"], _logic.Parameters.IgnoreSecondsOfMovements);

                                        // Only a break longer than its planned TsDuration is
                                        // examined; the gap runs from the break-out to the next
                                        // row, whatever its type.
                                        if (dateNext - dateMoviment > br.TsDuration)
                                        {
                                            // The chosen break's start and end are placed on date,
                                            // as in the search.
                                            DateTime entryBreak = new DateTime(date.Year, date.Month, date.Day, br.EntryHour.Hour, br.EntryHour.Minute, br.EntryHour.Second);
                                            DateTime exitBreak = new DateTime(date.Year, date.Month, date.Day, br.ExitHour.Hour, br.ExitHour.Minute, br.ExitHour.Second);

                                            // If the break-out came after the planned break start,
                                            // the time from that start to the break-out was worked
                                            // inside the planned break and counts as extra.
                                            if (dateMoviment > entryBreak)
                                            {
                                                TimeSpan ts = dateMoviment - entryBreak;
                                                int minutes = (int)ts.TotalMinutes;
                                                // When the budget covers this in-break piece, its
                                                // night part is booked and the budget drops by its
                                                // full length.
                                                if (totalMinutesPendint >= minutes)
                                                {
                                                    // Night overlap follows the same pattern as the
                                                    // other segments, with the planned break start as
                                                    // the segment start.
                                                    if (entryBreak > startNightShift && entryBreak < endNightShift)
                                                    {
                                                        if (dateMoviment < endNightShift)
                                                        {
                                                            TimeSpan tsNight = dateMoviment - entryBreak;
                                                            double hoursNightShift = tsNight.TotalHours;

                                                            if (hoursNightShift > 0)
                                                            {
                                                                if (hoursNightShift > totalHours)
                                                                    hoursNightShift = totalHours;

                                                                totalHours -= hoursNightShift;

                                                                if (totalHours < 0)
                                                                    totalHours = 0;

                                                                if (hoursNightShift > 0)
                                                                    _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            TimeSpan tsNight = endNightShift - entryBreak;
                                                            double hoursNightShift = tsNight.TotalHours;

                                                            if (hoursNightShift > 0)
                                                            {
                                                                if (hoursNightShift > totalHours)
                                                                    hoursNightShift = totalHours;

                                                                totalHours -= hoursNightShift;

                                                                if (totalHours < 0)
                                                                    totalHours = 0;

                                                                if (hoursNightShift > 0)
                                                                    _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                            }
                                                        }
                                                    }
                                                    else if (dateMoviment > startNightShift && dateMoviment < endNightShift)
                                                    {
                                                        TimeSpan tsNight = dateMoviment - startNightShift;
                                                        double hoursNightShift = tsNight.TotalHours;

                                                        if (hoursNightShift > 0)
                                                        {
                                                            if (hoursNightShift > totalHours)
                                                                hoursNightShift = totalHours;

                                                            totalHours -= hoursNightShift;

                                                            if (totalHours < 0)
                                                                totalHours = 0;

                                                            if (hoursNightShift > 0)
                                                                _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                        }
                                                    }
                                                    totalMinutesPendint -= minutes;
                                                }
                                                else
                                                {
                                                    // With a smaller budget the extra is taken backwards
                                                    // from the break-out, and the walk ends.
                                                    DateTime start = dateMoviment.AddMinutes(-totalMinutesPendint);
                                                    if (start > startNightShift && start < endNightShift)
                                                    {
                                                        if (dateMoviment < endNightShift)
                                                        {
                                                            TimeSpan tsNight = dateMoviment - start;
                                                            double hoursNightShift = tsNight.TotalHours;

                                                            if (hoursNightShift > 0)
                                                            {
                                                                if (hoursNightShift > totalHours)
                                                                    hoursNightShift = totalHours;

                                                                totalHours -= hoursNightShift;

                                                                if (totalHours < 0)
                                                                    totalHours = 0;

                                                                if (hoursNightShift > 0)
                                                                    _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            TimeSpan tsNight = endNightShift - start;
                                                            double hoursNightShift = tsNight.TotalHours;

                                                            if (hoursNightShift > 0)
                                                            {
                                                                if (hoursNightShift > totalHours)
                                                                    hoursNightShift = totalHours;

                                                                totalHours -= hoursNightShift;

                                                                if (totalHours < 0)
                                                                    totalHours = 0;

                                                                if (hoursNightShift > 0)
                                                                    _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                            }
                                                        }
                                                    }
                                                    else if (dateMoviment > startNightShift && dateMoviment < endNightShift)
                                                    {
                                                        TimeSpan tsNight = dateMoviment - startNightShift;
                                                        double hoursNightShift = tsNight.TotalHours;

                                                        if (hoursNightShift > 0)
                                                        {
                                                            if (hoursNightShift > totalHours)
                                                                hoursNightShift = totalHours;

                                                            totalHours -= hoursNightShift;

                                                            if (totalHours < 0)
                                                                totalHours = 0;

                                                            if (hoursNightShift > 0)
                                                                _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                        }
                                                    }
                                                    totalMinutesPendint = 0;
                                                    break;
                                                }
                                            }

                                            // If the person came back before the planned break
                                            // end, the time from the return to that end is extra
                                            // too. With a 12:00 to 14:00 break of 60 minutes,
                                            // going out at 12:20 and back at 13:40 gives an
                                            // 80-minute gap, so both the 20 minutes before the
                                            // break-out and the 20 minutes after the return count.
                                            if (dateNext < exitBreak)
                                            {
                                                TimeSpan ts = exitBreak - dateNext;
                                                int minutes = (int)ts.TotalMinutes;
                                                if (totalMinutesPendint >= minutes)
                                                {
                                                    // Night overlap for the return piece uses the return
                                                    // as its start and the planned break end as its end.
                                                    if (dateNext > startNightShift && dateNext < endNightShift)
                                                    {
                                                        if (exitBreak < endNightShift)
                                                        {
                                                            TimeSpan tsNight = exitBreak - dateNext;
                                                            double hoursNightShift = tsNight.TotalHours;

                                                            if (hoursNightShift > 0)
                                                            {
                                                                if (hoursNightShift > totalHours)
                                                                    hoursNightShift = totalHours;

                                                                totalHours -= hoursNightShift;

                                                                if (totalHours < 0)
                                                                    totalHours = 0;

                                                                if (hoursNightShift > 0)
                                                                    _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            TimeSpan tsNight = endNightShift - dateNext;
                                                            double hoursNightShift = tsNight.TotalHours;

                                                            if (hoursNightShift > 0)
                                                            {
                                                                if (hoursNightShift > totalHours)
                                                                    hoursNightShift = totalHours;

                                                                totalHours -= hoursNightShift;

                                                                if (totalHours < 0)
                                                                    totalHours = 0;

                                                                if (hoursNightShift > 0)
                                                                    _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                            }
                                                        }
                                                    }
                                                    else if (exitBreak > startNightShift && exitBreak < endNightShift)
                                                    {
                                                        TimeSpan tsNight = exitBreak - startNightShift;
                                                        double hoursNightShift = tsNight.TotalHours;

                                                        if (hoursNightShift > 0)
                                                        {
                                                            if (hoursNightShift > totalHours)
                                                                hoursNightShift = totalHours;

                                                            totalHours -= hoursNightShift;

                                                            if (totalHours < 0)
                                                                totalHours = 0;

                                                            if (hoursNightShift > 0)
                                                                _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                        }
                                                    }
                                                    totalMinutesPendint -= minutes;
                                                }
                                                else
                                                {
                                                    // A smaller budget is laid forward from the return,
                                                    // and the walk ends.
                                                    DateTime end = dateNext.AddMinutes(totalMinutesPendint);
                                                    if (dateNext > startNightShift && dateNext < endNightShift)
                                                    {
                                                        if (end < endNightShift)
                                                        {
                                                            TimeSpan tsNight = end - dateNext;
                                                            double hoursNightShift = tsNight.TotalHours;

                                                            if (hoursNightShift > 0)
                                                            {
                                                                if (hoursNightShift > totalHours)
                                                                    hoursNightShift = totalHours;

                                                                totalHours -= hoursNightShift;

                                                                if (totalHours < 0)
                                                                    totalHours = 0;

                                                                if (hoursNightShift > 0)
                                                                    _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            TimeSpan tsNight = endNightShift - dateNext;
                                                            double hoursNightShift = tsNight.TotalHours;

                                                            if (hoursNightShift > 0)
                                                            {
                                                                if (hoursNightShift > totalHours)
                                                                    hoursNightShift = totalHours;

                                                                totalHours -= hoursNightShift;

                                                                if (totalHours < 0)
                                                                    totalHours = 0;

                                                                if (hoursNightShift > 0)
                                                                    _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                            }
                                                        }
                                                    }
                                                    else if (end > startNightShift && end < endNightShift)
                                                    {
                                                        TimeSpan tsNight = end - startNightShift;
                                                        double hoursNightShift = tsNight.TotalHours;

                                                        if (hoursNightShift > 0)
                                                        {
                                                            if (hoursNightShift > totalHours)
                                                                hoursNightShift = totalHours;

                                                            totalHours -= hoursNightShift;

                                                            if (totalHours < 0)
                                                                totalHours = 0;

                                                            if (hoursNightShift > 0)
                                                                _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                        }
                                                    }
                                                    totalMinutesPendint = 0;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    // The index advances past the row that followed the break-out
                                    // whether or not a break was matched or booked.
                                    i++;
                                }

                                // The walk stops as soon as the budget is spent; any unbooked
                                // remainder of totalHours continues to the later blocks.
                                if (totalMinutesPendint <= 0)
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // Without a schedule, the night share is measured from the window start to
                        // the last movement, whatever time the day began.
                        DateTime end = SharedUtils.GetDateTime(todayMoviments.Rows[todayMoviments.Rows.Count - 1]["date"], _logic.Parameters.IgnoreSecondsOfMovements);

                        if (end > startNightShift)
                        {
                            TimeSpan ts_endNIghtShift = end - startNightShift;
                            double hoursNightShift = ts_endNIghtShift.TotalHours;

                            if (hoursNightShift > 0)
                            {
                                if (hoursNightShift > totalHours)
                                    hoursNightShift = totalHours;

                                totalHours -= hoursNightShift;

                                if (totalHours < 0)
                                    totalHours = 0;

                                // The share is first capped at the total, then time after the
                                // window end is given back. With a 22:00 to 06:00 window, a last
                                // movement at 07:30 and 10 hours remaining, the raw share is 9.5,
                                // leaving 0.5; the 1.5 hours after 06:00 are returned, giving a
                                // night share of 8 and a remainder of 2.
                                if (end > endNightShift)
                                {
                                    TimeSpan ts = end - endNightShift;
                                    double diff = Math.Min(ts.TotalHours, hoursNightShift);

                                    hoursNightShift -= diff;
                                    totalHours += diff;
                                }

                                // Only a positive night share is written; the hours given back
                                // stay in totalHours for the tier and split blocks below.
                                if (hoursNightShift > 0)
                                    _logic.DbMethods.AddExtraHours(date, hoursNightShift.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, listExtraHoursType["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged at debug level, prefixed with the account id when UseCloud
                    // is on; shares already written stay written and the method carries on with
                    // totalHours as it stood when the error was thrown.
                    Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Error process night extra hours: " + ex.Message, ex);
                }
            }

            // The part of the remainder above 2 hours goes to type
            // 61ca2efd-80c3-4d0c-b8ad-7a56159e3e0d, leaving exactly 2 in the total; with 3.5
            // remaining, 1.5 is booked here.
            if (totalHours > 2 && listExtraHoursType.ContainsKey("61ca2efd-80c3-4d0c-b8ad-7a56159e3e0d"))
            {
                double hoursOverTwo = totalHours - 2;
                if (hoursOverTwo > 0)
                    _logic.DbMethods.AddExtraHours(date, hoursOverTwo.ToString(), "61ca2efd-80c3-4d0c-b8ad-7a56159e3e0d", idEmployee, listExtraHoursType["61ca2efd-80c3-4d0c-b8ad-7a56159e3e0d"], date);

                totalHours -= hoursOverTwo;
            }

            // Then the part above 1 hour goes to type 79435897-22bf-496a-a950-08b513743935,
            // leaving exactly 1. Continuing the 3.5 example, 1 hour is booked here and 1 moves on,
            // so with both tiers configured no more than 1 hour reaches the next block.
            if (totalHours > 1 && listExtraHoursType.ContainsKey("79435897-22bf-496a-a950-08b513743935"))
            {
                double hoursOverOne = totalHours - 1;
                if (hoursOverOne > 0)
                    _logic.DbMethods.AddExtraHours(date, hoursOverOne.ToString(), "79435897-22bf-496a-a950-08b513743935", idEmployee, listExtraHoursType["79435897-22bf-496a-a950-08b513743935"], date);

                totalHours -= hoursOverOne;
            }

            // The type a0e732e9-5ee6-47bf-92a3-b7db1920acea takes the part of the remainder not
            // covered by the time between the night start and the last movement; errors are caught
            // and logged as in the night block.
            if (listExtraHoursType.ContainsKey("a0e732e9-5ee6-47bf-92a3-b7db1920acea"))
            {
                try
                {
                    // A null or empty movement table ends the method here too, so the catch-all
                    // types below get nothing.
                    if (todayMoviments == null || todayMoviments.Rows.Count == 0)
                        return;

                    // Only the night start is needed in this block; the window end plays no part.
                    DateTime end = SharedUtils.GetDateTime(todayMoviments.Rows[todayMoviments.Rows.Count - 1]["date"], _logic.Parameters.IgnoreSecondsOfMovements);
                    DateTime startNightShift = new DateTime(date.Year, date.Month, date.Day).Add(employeeParameters.ExtraHourNightShift.TimeOfDay);

                    // If the last movement is not after the night start, all of the remainder goes
                    // to this type and the method ends.
                    if (end <= startNightShift)
                    {
                        if (totalHours > 0)
                            _logic.DbMethods.AddExtraHours(date, totalHours.ToString(), "a0e732e9-5ee6-47bf-92a3-b7db1920acea", idEmployee, listExtraHoursType["a0e732e9-5ee6-47bf-92a3-b7db1920acea"], date);

                        return;
                    }
                    else
                    {
                        // Otherwise the time from the night start to the last movement is held
                        // back and only the rest is booked. With 3 hours left and a last movement
                        // one hour after the night start, 2 hours are booked and 1 continues; if
                        // the last movement is 3 hours or more past the start, nothing is booked.
                        TimeSpan ts_endNIghtShift = end - startNightShift;
                        double hoursNotExtraordinary = totalHours - ts_endNIghtShift.TotalHours;

                        if (hoursNotExtraordinary > 0)
                        {
                            _logic.DbMethods.AddExtraHours(date, hoursNotExtraordinary.ToString(), "a0e732e9-5ee6-47bf-92a3-b7db1920acea", idEmployee, listExtraHoursType["a0e732e9-5ee6-47bf-92a3-b7db1920acea"], date);
                            totalHours -= hoursNotExtraordinary;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logged at debug level with the same account prefix rule; the cascade
                    // continues afterwards with the current total.
                    Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Error process daily extra hours: " + ex.Message, ex);
                }
            }

            // Two catch-all types end the cascade: 053cca18-f573-4429-aef3-dec5258c3a5b takes all
            // that remains when configured, and 195c9bcd-dd1d-4396-b276-58519eb3b540 is used only
            // when the first is absent. Either one returns, even when nothing remains to book.
            if (listExtraHoursType.ContainsKey("053cca18-f573-4429-aef3-dec5258c3a5b"))
            {
                if (totalHours > 0)
                    _logic.DbMethods.AddExtraHours(date, totalHours.ToString(), "053cca18-f573-4429-aef3-dec5258c3a5b", idEmployee, listExtraHoursType["053cca18-f573-4429-aef3-dec5258c3a5b"], date);

                return;
            }
            else if (listExtraHoursType.ContainsKey("195c9bcd-dd1d-4396-b276-58519eb3b540"))
            {
                if (totalHours > 0)
                    _logic.DbMethods.AddExtraHours(date, totalHours.ToString(), "195c9bcd-dd1d-4396-b276-58519eb3b540", idEmployee, listExtraHoursType["195c9bcd-dd1d-4396-b276-58519eb3b540"], date);

                return;
            }

            // Reached only when neither catch-all type is configured; the remainder, which may
            // already be zero after earlier blocks, is logged at debug level and not stored.
            Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "There are " + totalHours.ToString() + " extraHours that not be contabelized for employee " + idEmployee + " on day " + Utils.DateTimeToString(date) + "!");
        }
    }
}
