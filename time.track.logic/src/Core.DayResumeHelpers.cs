/*
 * Matches one day's movements against the schedule's breaks and turns break overruns into
 * absences. It also resolves which zone a coordinate falls in and decides the meal count. It
 * computes compensatory break time and splits worked time into extra-hour and rest-day buckets.
 * Smaller helpers flatten the movements, query pending approvals, choose the day's display colours
 * and format extra hours. The break routine rewrites the ignoreToBreakTime and ignoreMove flags in
 * the caller's movement table and adds absences through CheckIfCanAddAbsence, which also updates
 * the running total. The other methods return tuples or values and share state only through
 * _logic's Parameters and DbMethods.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using time.track.utils;

namespace time.track.logic
{
    public partial class Core
    {

        // Break times is called before "ProcessMovementAndEntrancesExits" because breaks has priority over exits and entries
        public void ProccessTimeAndMovsFromBreaks(string idEmployees, Schedules schedule, ref DataTable dtMoviments, ref TimeSpan tsTotalAbsences, ref DataTable dtAbsencessAdded)
        {
            // Any exception is logged, prefixed with the account id when running against the
            // cloud, and swallowed. Flags and absences written before the throw stay in the
            // caller's tables.
            try
            {
                // Only inner rows (index 1 to Count-2) are examined as break exits, so at least
                // three movements are needed. With four rows, b takes the values 1 and 2; the
                // first and last movements of the day are never matched as a break exit.
                if (dtMoviments.Rows.Count > 2 && schedule.BreaksList.Count > 0)
                {
                    //Process all moviments and verify Break Times
                    for (int a = 0; a < schedule.BreaksList.Count; a++)
                    {
                        // Breaks are taken in schedule order, and one whose ProccessTimeAndMovs is
                        // false is skipped entirely. After a match, the row scan for the next
                        // break starts again from row 1.
                        Breaks breaks = schedule.BreaksList[a];

                        if (breaks.ProccessTimeAndMovs)
                        {
                            //Vertical
                            for (int b = 1; b < dtMoviments.Rows.Count - 1; b++)
                            {
                                // Seconds may be dropped according to IgnoreSecondsOfMovements, so
                                // window comparisons below work on the same precision as the
                                // schedule.
                                DateTime dtDate = SharedUtils.GetDateTime(dtMoviments.Rows[b]["date"], _logic.Parameters.IgnoreSecondsOfMovements);
                                // Only exit movements can open a break pair; entries at position b
                                // are passed over.
                                bool isDayExit = SharedUtils.IsExitMovement(dtMoviments.Rows[b]["movimentType"].ToString(), false);

                                if (isDayExit)
                                {
                                    // First case: the exit itself lies inside the break window,
                                    // with both ends of the window inclusive. The following
                                    // movement is then taken as the return, whatever its type.
                                    if (dtDate >= breaks.StartEntryHour && dtDate <= breaks.StopExitHour)
                                    {
                                        // The loop bound keeps b + 1 inside the table, so the
                                        // following row can always be read here.
                                        if (b + 1 < dtMoviments.Rows.Count)
                                        {
                                            DateTime dtNextDate = SharedUtils.GetDateTime(dtMoviments.Rows[b + 1]["date"], _logic.Parameters.IgnoreSecondsOfMovements);
                                            //Confirm next exit is equal or different to busy hours.
                                            var tsInterval = dtNextDate - dtDate;

                                            // A gap longer than twice the break duration, with a
                                            // later break still to come that starts before the
                                            // return, is left for that later break. For example,
                                            // with a 30-minute duration, an exit at 12:00 and a
                                            // return at 14:00 give 120 > 60; if the next break
                                            // starts at 13:30, this row is skipped.
                                            if (tsInterval > breaks.TsDuration.Add(breaks.TsDuration) && a + 1 < schedule.BreaksList.Count && dtNextDate > schedule.BreaksList[a + 1].StartEntryHour)
                                                continue;


                                            // The return row is marked even if it turns out to be
                                            // an exit. It leaves normal movement processing and
                                            // break-time accounting just like the exit row.
                                            dtMoviments.Rows[b + 1]["ignoreToBreakTime"] = true;
                                            dtMoviments.Rows[b + 1]["ignoreMove"] = true;

                                            //Custom Breaks
                                            if (breaks.TsInterval > breaks.TsDuration)
                                            {
                                                //Add custom break in the interval after exit
                                                if (tsInterval > breaks.TsDuration)
                                                {
                                                    //Add Missing Time
                                                    var tsMissingTime = tsInterval - breaks.TsDuration;
                                                    // A custom break's window is wider than its
                                                    // duration, so only the overrun is charged, and it
                                                    // ends at the return time. For example, a 30-minute
                                                    // break with exit 12:10 and return 12:55 gives 45
                                                    // minutes, 15 over, so the absence is 12:40–12:55.
                                                    CheckIfCanAddAbsence(idEmployees, dtNextDate.Add(-tsMissingTime), dtNextDate, "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, null, ref dtAbsencessAdded, ref tsTotalAbsences, null);
                                                }
                                            }
                                            //Normal Breaks
                                            else
                                            {
                                                //Add absence after Stop Exit Hour
                                                if (dtNextDate > breaks.StopExitHour)
                                                {
                                                    // A normal break is charged from the scheduled break
                                                    // ExitHour to the return, and only when the return
                                                    // passes StopExitHour. For example, with ExitHour
                                                    // 13:00, StopExitHour 13:15 and a return at 13:40,
                                                    // the absence is 13:00–13:40, not 13:15–13:40.
                                                    CheckIfCanAddAbsence(idEmployees, breaks.ExitHour, dtNextDate, "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, null, ref dtAbsencessAdded, ref tsTotalAbsences, null);
                                                }
                                            }
                                        }

                                        // The exit is flagged as well. Leaving the row loop means
                                        // each break consumes at most one pair.
                                        dtMoviments.Rows[b]["ignoreToBreakTime"] = true;
                                        dtMoviments.Rows[b]["ignoreMove"] = true;
                                        break;
                                    }
                                    else //Special conditions
                                    {
                                        // This bound is stricter than the first case: the return
                                        // must itself be an inner row, not the last movement of
                                        // the day. With four rows, b = 2 gives 3 < 3 and is not
                                        // considered.
                                        if (b + 1 < dtMoviments.Rows.Count - 1)
                                        {
                                            DateTime dtNextDate = SharedUtils.GetDateTime(dtMoviments.Rows[b + 1]["date"], _logic.Parameters.IgnoreSecondsOfMovements);
                                            // Unlike the first case, here the following row must
                                            // be an entry for any matching to happen.
                                            bool isDayEntry = SharedUtils.IsEntryMovement(dtMoviments.Rows[b + 1]["movimentType"].ToString(), false);
                                            if (isDayEntry)
                                            {
                                                // Second case: the exit lies outside the window but
                                                // the return lands inside it.
                                                if (dtNextDate >= breaks.StartEntryHour && dtNextDate <= breaks.StopExitHour)
                                                {
                                                    //Custom Breaks
                                                    if (breaks.TsInterval > breaks.TsDuration)
                                                    {
                                                        //Add break just between both movements
                                                        var tsInterval = dtNextDate - dtDate;

                                                        // Same overrun rule as the first case. Only minutes
                                                        // beyond the break duration are charged, ending at
                                                        // the return.
                                                        if (tsInterval > breaks.TsDuration)
                                                        {
                                                            //Add Missing Time
                                                            var tsMissingTime = tsInterval - breaks.TsDuration;
                                                            CheckIfCanAddAbsence(idEmployees, dtNextDate.Add(-tsMissingTime), dtNextDate, "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, null, ref dtAbsencessAdded, ref tsTotalAbsences, null);
                                                        }
                                                    }
                                                    //Normal Breaks
                                                    else
                                                    {
                                                        //Add absence before Start Entry Hour
                                                        if (dtDate < breaks.StartEntryHour)
                                                        {
                                                            // A normal break with an early exit is charged from
                                                            // the exit up to the break's scheduled EntryHour.
                                                            // For example, with EntryHour 12:00, StartEntryHour
                                                            // 11:45 and an exit at 11:30, the absence is
                                                            // 11:30–12:00.
                                                            CheckIfCanAddAbsence(idEmployees, dtDate, breaks.EntryHour, "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, null, ref dtAbsencessAdded, ref tsTotalAbsences, null);
                                                        }
                                                    }

                                                    // Both rows of the pair are flagged before leaving
                                                    // the row loop, so neither is counted again as
                                                    // ordinary work or break time.
                                                    dtMoviments.Rows[b]["ignoreToBreakTime"] = true;
                                                    dtMoviments.Rows[b + 1]["ignoreToBreakTime"] = true;
                                                    dtMoviments.Rows[b]["ignoreMove"] = true;
                                                    dtMoviments.Rows[b + 1]["ignoreMove"] = true;
                                                    break;
                                                }
                                                else if (dtDate < breaks.StartEntryHour && dtNextDate > breaks.StopExitHour)
                                                {
                                                    //Custom Breaks
                                                    if (breaks.TsInterval > breaks.TsDuration)
                                                    {
                                                        //Add break just between both movements
                                                        var tsInterval = dtNextDate - dtDate;

                                                        // Third case, where the pair straddles the whole
                                                        // window: a custom break still charges only the time
                                                        // beyond its duration.
                                                        if (tsInterval > breaks.TsDuration)
                                                        {
                                                            //Add Missing Time
                                                            var tsMissingTime = tsInterval - breaks.TsDuration;
                                                            CheckIfCanAddAbsence(idEmployees, dtNextDate.Add(-tsMissingTime), dtNextDate, "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, null, ref dtAbsencessAdded, ref tsTotalAbsences, null);
                                                        }
                                                    }
                                                    //Normal Breaks
                                                    else
                                                    {
                                                        // For a normal break, both ends are charged. With a
                                                        // break of 12:00–13:00, an exit at 11:40 and a
                                                        // return at 13:20, the absences are 11:40–12:00 and
                                                        // 13:00–13:20.
                                                        CheckIfCanAddAbsence(idEmployees, dtDate, breaks.EntryHour, "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, null, ref dtAbsencessAdded, ref tsTotalAbsences, null);
                                                        CheckIfCanAddAbsence(idEmployees, breaks.ExitHour, dtNextDate, "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, null, ref dtAbsencessAdded, ref tsTotalAbsences, null);
                                                    }

                                                    // The pair is flagged and the row scan ends, just as
                                                    // in the other cases.
                                                    dtMoviments.Rows[b]["ignoreToBreakTime"] = true;
                                                    dtMoviments.Rows[b + 1]["ignoreToBreakTime"] = true;
                                                    dtMoviments.Rows[b]["ignoreMove"] = true;
                                                    dtMoviments.Rows[b + 1]["ignoreMove"] = true;
                                                    break;
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // An empty prefix is used when not in cloud mode.
                Shared.Log.Error(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "", ex);
            }
        }

        /// <summary>
        /// Returns the idZones of the first shape containing the point. It returns "" when there
        /// are no coordinates or no match, and "-1" when a zone matched but the current time is
        /// outside that zone's hours.
        /// </summary>
        public string CheckActualEmployeeZone(string idEmployee, string latitude, string longitude, bool checkHour = true)
        {
            Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Check actual employee zone: " + latitude + " " + longitude);

            // Polygon rows are grouped by idPolygons, so a shape stored as one row per coordinate
            // becomes one entry holding all its coordinates.
            List<Polygons> polygonsList = new List<Polygons>();
            string idZones = "";
            DataTable zonesInfo = null;
            // employeeInfo stays null when no employee id is given, which later turns off the
            // zone-hour check.
            DataTable employeeInfo = null;
            if (!string.IsNullOrEmpty(idEmployee))
            {
                employeeInfo = _logic.DbMethods.getEmployee(idEmployee, true);
                // An allowAllZones value of 0 limits the search to the employee's assigned zones;
                // any other value searches every zone.
                if (Convert.ToInt32(employeeInfo.Rows[0]["allowAllZones"]) == 0)
                {
                    zonesInfo = _logic.DbMethods.GetEmployeesZones(idEmployee);
                }
                else
                {
                    zonesInfo = _logic.DbMethods.GetZones("", true);
                }
            }
            else
            {
                zonesInfo = _logic.DbMethods.GetZones("", true);
            }

            // Empty or "0" coordinates return "" only after the zone tables have been loaded.
            if (string.IsNullOrEmpty(latitude) || string.IsNullOrEmpty(longitude) || latitude == "0" || longitude == "0")
            {
                return "";
            }

            foreach (DataRow dr in zonesInfo.Rows)
            {
                // Each zone's polygon rows are fetched separately, so the number of queries grows
                // with the number of zones.
                DataTable dt = _logic.DbMethods.GetPolygons(dr["idZones"].ToString());
                dt.Columns.Add("Position", typeof(double));

                foreach (DataRow dr2 in dt.Rows)
                {
                    // The first row for an idPolygons creates the shape with its first coordinate.
                    // Later rows append coordinates in row order, and that order becomes the
                    // vertex order used below.
                    if (!polygonsList.Where(x => x.idPolygons == Guid.Parse(dr2["idPolygons"].ToString())).Any())
                    {
                        polygonsList.Add(new Polygons()
                        {
                            idPolygons = Guid.Parse(dr2["idPolygons"].ToString()),
                            idZones = dr2["idZones"].ToString(),
                            type = dr2["type"].ToString(),
                            coordinates = new List<Coordinates>(),
                            radius = dr2["radius"].ToString()
                        });

                        polygonsList.Last().coordinates.Add(new Coordinates()
                        {
                            coordinates = dr2["coordinates"].ToString()
                        });
                    }
                    else if (polygonsList.Where(x => x.idPolygons == Guid.Parse(dr2["idPolygons"].ToString())).Any())
                    {
                        polygonsList.Where(x => x.idPolygons == Guid.Parse(dr2["idPolygons"].ToString())).FirstOrDefault().coordinates.Add(new Coordinates()
                        {
                            coordinates = dr2["coordinates"].ToString()
                        });
                    }
                }
            }

            if (polygonsList.Count > 0)
            {
                foreach (Polygons polygon in polygonsList)
                {
                    // The device coordinates accept either ',' or '.' as the decimal mark and are
                    // parsed with the invariant culture. For example, "41,15" and "41.15" give the
                    // same value.
                    var latitude1 = Convert.ToDouble(latitude.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                    var longitude1 = Convert.ToDouble(longitude.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);

                    if (polygon.type.Equals("circle"))
                    {
                        // For a circle, only the first coordinate is read, as the centre "lat,
                        // lng". Because it is split on ',', the stored values must use '.'
                        // decimals.
                        var firstCoordinate = polygon.coordinates[0].coordinates.Split(',');
                        var latitude2 = Convert.ToDouble(firstCoordinate[0].Trim().Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                        var longitude2 = Convert.ToDouble(firstCoordinate[1].Trim().Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                        var radius = Convert.ToDouble(polygon.radius.Trim().Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                        var finalDistance = Utils.GetDistance(latitude1, longitude1, latitude2, longitude2);

                        // The distance is scaled by 1000 before being compared with radius, and a
                        // point exactly on the edge does not count. For example, 0.15 from
                        // GetDistance becomes 150 and matches a radius of 200.
                        if (finalDistance * 1000 < radius)
                        {
                            idZones = polygon.idZones;

                            Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "idZones: " + idZones);

                            // The first matching shape wins. Order follows the zone rows, then the
                            // polygon rows within each zone, so overlapping zones resolve to the
                            // earlier one.
                            break;
                        }
                    }
                    else
                    {
                        // Each vertex is stored as (latitude, longitude) in X and Y, the same
                        // orientation used for the tested point below.
                        PointF[] arraypoints = new PointF[polygon.coordinates.Count];
                        arraypoints.Initialize();
                        foreach (Coordinates coordinate in polygon.coordinates)
                        {
                            var coordinateParts = coordinate.coordinates.Split(',');
                            var latitude2 = Convert.ToDouble(coordinateParts[0].Trim().Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                            var longitude2 = Convert.ToDouble(coordinateParts[1].Trim().Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);

                            // Coordinates are narrowed to float, so precision drops to roughly
                            // seven significant digits.
                            arraypoints[polygon.coordinates.IndexOf(coordinate)] = new PointF((float)latitude2, (float)longitude2);
                        }

                        if (Utils.IsCurrentLocationInPolygon(arraypoints, new PointF((float)latitude1, (float)longitude1)))
                        {
                            idZones = polygon.idZones;

                            Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "idZones: " + idZones);

                            break;
                        }
                    }
                }
            }

            // Opening hours are enforced only when a zone matched, an employee was given and
            // checkHour is true. Otherwise the matched id is returned as is.
            if (!string.IsNullOrEmpty(idZones) && employeeInfo != null && employeeInfo.Rows.Count > 0 && zonesInfo != null && zonesInfo.Rows.Count > 0 && checkHour)
            {
                // The id is quoted inside a DataTable filter expression to find the matched zone's
                // row.
                DataRow[] drZone = zonesInfo.Select($"idZones = '{idZones}'");
                if (drZone.Length > 0)
                {
                    // Only the time of day of startHour and endHour is used; both are moved onto
                    // today's date.
                    DateTime startHour = Convert.ToDateTime(drZone[0]["startHour"].ToString());
                    DateTime endHour = Convert.ToDateTime(drZone[0]["endHour"].ToString());

                    startHour = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, startHour.Hour, startHour.Minute, startHour.Second);
                    endHour = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, endHour.Hour, endHour.Minute, endHour.Second);

                    // Hours that cross midnight: up to today's end hour the zone began yesterday.
                    if (endHour < startHour && DateTime.Now <= endHour)
                        startHour = startHour.AddDays(-1);
                    else if (endHour < startHour)
                        endHour = endHour.AddDays(1);

                    // Both ends are inclusive. With hours 22:00–06:00: at 23:00 the end moves to
                    // tomorrow 06:00, which is inside; at 05:00 the start moves to yesterday
                    // 22:00, which is inside; at 12:00 the end becomes tomorrow 06:00 and the
                    // start stays today 22:00, which is outside.
                    if (DateTime.Now >= startHour && DateTime.Now <= endHour)
                    {
                        return idZones;
                    }
                    else
                    {
                        // "-1" tells callers the point is inside a zone at the wrong hour, as
                        // distinct from "" for no zone.
                        return "-1";
                    }
                }
            }

            // This is reached with the matched id, or "", when there is no employee, checkHour is
            // false, or the zone row is not found.
            return idZones;
        }

        /// <summary>
        /// Returns 1 for a meal and 0 otherwise, using a strictly-greater comparison in every
        /// branch. A scheduled day uses MinimumWokTimeToCountMeal and a day off uses
        /// MinimumWokTimeOnDayOffToCountMeal. When the threshold for that kind of day is not
        /// positive, the fallback requires more than half the expected time: with 8h expected, 4h01
        /// gives 1 and exactly 4h gives 0.
        /// </summary>
        public int CalculateMeal(TimeSpan tsFullEffectiveWorkHours, TimeSpan tsExpectedWorkHours, Schedules schedule)
        {
            if (_logic.Parameters.MinimumWokTimeToCountMeal > 0 && schedule.EmployeeHasSchedule)
            {
                // A scheduled day under the threshold returns 0 here; it does not fall back to the
                // half-of-expected rule.
                if (tsFullEffectiveWorkHours.TotalMinutes > _logic.Parameters.MinimumWokTimeToCountMeal)
                {
                    return 1;
                }
            }
            else if (_logic.Parameters.MinimumWokTimeOnDayOffToCountMeal > 0 && !schedule.EmployeeHasSchedule)
            {
                if (tsFullEffectiveWorkHours.TotalMinutes > _logic.Parameters.MinimumWokTimeOnDayOffToCountMeal)
                {
                    return 1;
                }
            }
            else
            {
                if (tsExpectedWorkHours.TotalMinutes / 2 < tsFullEffectiveWorkHours.TotalMinutes)
                {
                    return 1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns the compensatory break as seconds, plus the same minutes encoded as a time of
        /// day on 2000-01-01. The minutes are used as given unless the employee is on an
        /// hour-package day, the schedule is not a weekly complementary break and the rest-hours
        /// parameter is off. In that case only 25% of the night extra counts, and only when
        /// HourPackageNotCountNightWork is set; otherwise the result is zero.
        /// </summary>
        public (int, DateTime) CalculateCompensatoryBreak(EmployeeParameters employeeParameters, Schedules schedule, double compensatoryBreakMinutes, DateTime extraNight, TimeSpan discountFromCompensatoryBreakTime)
        {
            // The fixed base date lets the hour and minute fields carry the duration. For example,
            // 90 minutes becomes 01:30.
            DateTime weeklyComplementaryBreakMinutesDate = new DateTime(2000, 1, 1, 0, 0, 0);
            int weeklyComplementaryBreakSeconds = 0;

            if (!employeeParameters.PackageHourDay || schedule.WeeklyComplementaryBreak || _logic.Parameters.CompensatoryBreakCalculatedThroughRestHoursBetweenShifts)
            {
                weeklyComplementaryBreakMinutesDate = weeklyComplementaryBreakMinutesDate.AddMinutes(compensatoryBreakMinutes);
                // The cast truncates fractional seconds, so 7.251 minutes gives 435 seconds.
                weeklyComplementaryBreakSeconds = (int)(compensatoryBreakMinutes * 60);
            }
            //Employee is package hour day
            else
            {
                if (employeeParameters.HourPackageNotCountNightWork)
                {
                    //Only add to weekly Complementary Break the minutes of work performed at night time
                    compensatoryBreakMinutes = ((extraNight.Hour * 60 + extraNight.Minute) * 0.25);
                    weeklyComplementaryBreakMinutesDate = weeklyComplementaryBreakMinutesDate.AddMinutes(compensatoryBreakMinutes);
                    weeklyComplementaryBreakSeconds = (int)(compensatoryBreakMinutes * 60);
                }
            }

            // The discount is subtracted from the seconds only, so the returned DateTime keeps the
            // undiscounted minutes and the seconds can become negative. For example, 1800 s minus
            // a 10-minute discount gives 1200 s, while the date stays at 00:30.
            weeklyComplementaryBreakSeconds -= (int)discountFromCompensatoryBreakTime.TotalSeconds;

            return (weeklyComplementaryBreakSeconds, weeklyComplementaryBreakMinutesDate);
        }

        /// <summary>
        /// Returns minutes, in one of two modes: a rest-between-shifts shortfall, or 25% of the
        /// day's extra and rest-day hours. The shortfall mode runs only when the parameter is on
        /// and today has a schedule; otherwise the 25% sum is used.
        /// </summary>
        public double CalculateCompensatoryBreakMinutes(DateTime extraDiurnal, DateTime extraNight, DateTime weeklyComplementaryBreakUntil8h, DateTime weeklyComplementaryBreakAfter8h, DateTime holidayUntil8h, DateTime holidayAfter8h, Schedules schedule, DateTime date, string idEmployees)
        {
            var compensatoryBreakMinutes = 0d;

            if (_logic.Parameters.CompensatoryBreakCalculatedThroughRestHoursBetweenShifts && schedule.EmployeeHasSchedule)
            {
                // Tomorrow's schedule is built for the same employee. When it has none, the result
                // stays 0.
                var nextDaySchedule = new Schedules(_logic, idEmployees, date.AddDays(1), true, false, true, false);
                if (nextDaySchedule.EmployeeHasSchedule)
                {
                    // The rest rule needs 11 hours after today's scheduled exit. For example, an
                    // exit at 22:00 gives 09:00; if tomorrow's entry is 08:00, the shortfall is 60
                    // minutes.
                    var start = schedule.ExitHourDate.AddHours(11);
                    if (start > nextDaySchedule.EntryHourDate)
                    {
                        compensatoryBreakMinutes = (start - nextDaySchedule.EntryHourDate).TotalMinutes;
                    }
                }
            }
            else
            {
                // Only the hour and minute of each value are read, so seconds and the date part
                // are ignored and each value must be under one day. For example, 01:00 diurnal
                // plus 00:20 night gives 80 × 0.25 = 20 minutes.
                compensatoryBreakMinutes = ((extraDiurnal.Hour * 60 + extraDiurnal.Minute +
                    extraNight.Hour * 60 + extraNight.Minute +
                    weeklyComplementaryBreakUntil8h.Hour * 60 + weeklyComplementaryBreakUntil8h.Minute +
                    weeklyComplementaryBreakAfter8h.Hour * 60 + weeklyComplementaryBreakAfter8h.Minute +
                    holidayUntil8h.Hour * 60 + holidayUntil8h.Minute +
                    holidayAfter8h.Hour * 60 + holidayAfter8h.Minute) * 0.25);
            }

            return compensatoryBreakMinutes;
        }

        /// <summary>
        /// The values whose time of day encodes a duration are extraNight, extraDiurnal and the
        /// rest-day buckets. The hourPackage values are real timestamps bounding the day and night
        /// extra windows. The last five values are nested in an inner tuple. Only one category is
        /// filled, in this priority: required break, weekly complementary break, holiday, then
        /// ordinary extra hours when worked time exceeds expected time.
        /// </summary>
        public (DateTime, DateTime, DateTime, DateTime, DateTime, DateTime, DateTime, (DateTime, DateTime, DateTime, DateTime, DateTime)) CalculateDateTimes(TimeSpan tsFullEffectiveWorkHours, TimeSpan tsExpectedWorkHours,
            bool isHoliday, Schedules schedule, DateTime date, EmployeeParameters employeeParameters, DateTime lastMove)
        {
            // Every output starts at SharedUtils.GetMinimunDate, so any value a branch does not
            // set is returned as that minimum.
            DateTime extraDiurnal = SharedUtils.GetMinimunDate();
            DateTime hourPackageMinimumDay = SharedUtils.GetMinimunDate();
            DateTime hourPackageMaximumDay = SharedUtils.GetMinimunDate();
            DateTime extraNight = SharedUtils.GetMinimunDate();
            DateTime hourPackageCountNightWork = SharedUtils.GetMinimunDate();
            DateTime hourPackageNotCountNightWork = SharedUtils.GetMinimunDate();

            DateTime dtWeeklyComplementaryBreakUntil8h = SharedUtils.GetMinimunDate();
            DateTime dtWeeklyComplementaryBreakAfter8h = SharedUtils.GetMinimunDate();
            DateTime dtWeeklyHolidayUntil8h = SharedUtils.GetMinimunDate();
            DateTime dtWeeklyHolidayAfter8h = SharedUtils.GetMinimunDate();
            DateTime dtRequiredBreakUntil8h = SharedUtils.GetMinimunDate();
            DateTime dtRequiredBreakAfter8h = SharedUtils.GetMinimunDate();


            if (schedule.WeeklyRequiredBreak)
            {
                // More than 480 minutes splits into 8h plus the rest, and exactly 8h stays
                // entirely in the first part. For example, 9h30 becomes 08:00 and 01:30.
                if (tsFullEffectiveWorkHours.TotalMinutes > (8 * 60))
                {
                    dtRequiredBreakUntil8h = SharedUtils.GetMinimunDate().AddHours(8);
                    dtRequiredBreakAfter8h = SharedUtils.GetMinimunDate().Add(tsFullEffectiveWorkHours.Subtract(TimeSpan.FromHours(8)));
                }
                else
                {
                    dtRequiredBreakUntil8h = SharedUtils.GetMinimunDate().Add(tsFullEffectiveWorkHours);
                }
            }
            else if (schedule.WeeklyComplementaryBreak)
            {
                if (tsFullEffectiveWorkHours.TotalMinutes > (8 * 60))
                {
                    dtWeeklyComplementaryBreakUntil8h = SharedUtils.GetMinimunDate().AddHours(8);
                    dtWeeklyComplementaryBreakAfter8h = SharedUtils.GetMinimunDate().Add(tsFullEffectiveWorkHours.Subtract(TimeSpan.FromHours(8)));
                }
                else
                {
                    dtWeeklyComplementaryBreakUntil8h = SharedUtils.GetMinimunDate().Add(tsFullEffectiveWorkHours);
                }
            }
            else if (isHoliday)
            {
                if (tsFullEffectiveWorkHours.TotalMinutes > (8 * 60))
                {
                    dtWeeklyHolidayUntil8h = SharedUtils.GetMinimunDate().AddHours(8);
                    dtWeeklyHolidayAfter8h = SharedUtils.GetMinimunDate().Add(tsFullEffectiveWorkHours.Subtract(TimeSpan.FromHours(8)));
                }
                else
                {
                    dtWeeklyHolidayUntil8h = SharedUtils.GetMinimunDate().Add(tsFullEffectiveWorkHours);
                }
            }
            else if (tsFullEffectiveWorkHours.TotalMinutes > tsExpectedWorkHours.TotalMinutes)
            {
                // The extra time is the worked time beyond the expected time. It is then split
                // into day and night parts by the employee's night start.
                TimeSpan tsExtraHours = tsFullEffectiveWorkHours - tsExpectedWorkHours;
                var extraHourNightShift = date.Date.Add(employeeParameters.ExtraHourNightShift.TimeOfDay);

                // The night start is today's date plus the parameter's time of day. If that is not
                // after the start of the working day, it moves to the next day; for example, 02:00
                // with a 06:00 start of day becomes tomorrow 02:00.
                if (extraHourNightShift <= schedule.StartOfDay)
                {
                    extraHourNightShift = extraHourNightShift.AddDays(1);
                }

                if (lastMove > extraHourNightShift)
                {
                    TimeSpan lastMoveNightHours = lastMove - extraHourNightShift;
                    // When the time past the night start exceeds all the extra time, the whole
                    // extra is night time. For example, with night at 22:00, a last move at 23:30
                    // and 1h extra, extraNight is 01:00 and the window is 22:30–23:30.
                    if (lastMoveNightHours.TotalMinutes > tsExtraHours.TotalMinutes)
                    {
                        // Hours is the 0–23 component of the TimeSpan, so whole days of extra time
                        // are not carried into this value.
                        extraNight = new DateTime(2000, 1, 1, tsExtraHours.Hours, tsExtraHours.Minutes, tsExtraHours.Seconds);
                        hourPackageNotCountNightWork = lastMove;
                        hourPackageCountNightWork = lastMove.Add(-tsExtraHours);
                    }
                    else
                    {
                        // Otherwise the night part runs from the night start to the last move, and
                        // the remainder is diurnal, ending at the night start. For example, with
                        // night at 22:00, a last move at 22:30 and 2h extra, night is 00:30,
                        // diurnal is 01:30, the day window is 20:30–22:00 and the night window is
                        // 22:00–22:30.
                        extraNight = new DateTime(2000, 1, 1, lastMoveNightHours.Hours, lastMoveNightHours.Minutes, lastMoveNightHours.Seconds);
                        hourPackageCountNightWork = extraHourNightShift;
                        hourPackageNotCountNightWork = lastMove;
                        tsExtraHours = tsExtraHours.Subtract(lastMoveNightHours);
                        extraDiurnal = new DateTime(2000, 1, 1, tsExtraHours.Hours, tsExtraHours.Minutes, tsExtraHours.Seconds);
                        hourPackageMaximumDay = extraHourNightShift;
                        hourPackageMinimumDay = extraHourNightShift.Add(-tsExtraHours);
                    }
                }
                else
                {
                    // With no night work, all extra is diurnal and its window ends at the last
                    // movement.
                    extraDiurnal = new DateTime(2000, 1, 1, tsExtraHours.Hours, tsExtraHours.Minutes, tsExtraHours.Seconds);
                    hourPackageMaximumDay = lastMove;
                    hourPackageMinimumDay = hourPackageMaximumDay.Add(-tsExtraHours);
                }
            }

            return (extraDiurnal, hourPackageMinimumDay, hourPackageMaximumDay, extraNight, hourPackageCountNightWork, hourPackageNotCountNightWork, dtWeeklyComplementaryBreakUntil8h,
                (dtWeeklyComplementaryBreakAfter8h, dtWeeklyHolidayUntil8h, dtWeeklyHolidayAfter8h, dtRequiredBreakUntil8h, dtRequiredBreakAfter8h));
        }

        /// <summary>
        /// Returns every movement time in table order plus the date of the last row. A null table
        /// gives ten minimum dates and a minimum last date. Tables with more than ten rows are not
        /// truncated.
        /// </summary>
        public (List<DateTime>, DateTime) GetListMovements(DataTable todayMoviments)
        {
            List<DateTime> allTimes = new List<DateTime>();
            DateTime lastMovementDate = SharedUtils.GetMinimunDate();

            if (todayMoviments != null)
            {
                //Store entries and exits
                foreach (DataRow dr in todayMoviments.Rows)
                {
                    // Seconds are kept here, unlike the break routine, which may drop them.
                    DateTime dt = Convert.ToDateTime(dr["date"]);
                    allTimes.Add(dt);
                    lastMovementDate = dt;
                }
            }

            //Complete with most 10 entries and exits
            while (allTimes.Count < 10)
                allTimes.Add(SharedUtils.GetMinimunDate());

            return (allTimes, lastMovementDate);
        }

        /// <summary>
        /// Each flag is true when its query returns a non-null table with rows. Movements, absences
        /// and hour packages are checked over the start-to-end interval, while vacations are
        /// checked by the day's date.
        /// </summary>
        public (bool, bool, bool, bool) GetApprovalStatus(string idEmployees, DateTime startOfDay, DateTime endOfDay, DateTime date)
        {
            DataTable hasMovementsToApproveDataTable = _logic.DbMethods.GetLastEmployeeMovimentsFromintervalToApproveAdmin(idEmployees, startOfDay, endOfDay, "");
            DataTable hasAbsencesToApproveDataTable = _logic.DbMethods.GetAbsencesToApproveAdminByDate(idEmployees, startOfDay, endOfDay);
            DataTable hasVacationsToApproveDataTable = _logic.DbMethods.GetVacationsToApproveAdminByDate(idEmployees, date);
            DataTable hasHoursPackageToApproveDataTable = _logic.DbMethods.GetHoursPackageToApprove(idEmployees, startOfDay, endOfDay);

            bool hasMovementsToApprove = hasMovementsToApproveDataTable != null && hasMovementsToApproveDataTable.Rows.Count > 0;
            bool hasAbsencesToApprove = hasAbsencesToApproveDataTable != null && hasAbsencesToApproveDataTable.Rows.Count > 0;
            bool hasVacationsToApprove = hasVacationsToApproveDataTable != null && hasVacationsToApproveDataTable.Rows.Count > 0;
            bool hasHoursPackageToApprove = hasHoursPackageToApproveDataTable != null && hasHoursPackageToApproveDataTable.Rows.Count > 0;

            return (hasMovementsToApprove, hasAbsencesToApprove, hasVacationsToApprove, hasHoursPackageToApprove);
        }

        /// <summary>
        /// Colours are chosen by priority: absence, vacations, exceptions, pending approvals,
        /// holiday, weekend. Both strings stay empty when nothing applies. The description is
        /// changed only in the vacations branch.
        /// </summary>
        public (string textColor, string backColor) DetermineColors(DataTable absenceInfo, bool onVacancies,
                bool existExceptions, bool hasMovementsToApprove, bool hasAbsencesToApprove,
                bool hasVacationsToApprove, bool hasHoursPackageToApprove, bool isHoliday,
                DateTime date, DataTable todayMoviments, ref string absenceDescription)
        {
            string textColor = "";
            string backColor = "";

            try
            {
                if (absenceInfo != null && absenceInfo.Rows.Count > 0)
                {
                    bool hasDifferentColors = false;

                    // When the day has movements, the first absence row flagged
                    // differentColorsWhenMovements supplies its alternative colours. A null
                    // movements table throws here, and the catch returns empty colours.
                    if (todayMoviments.Rows.Count > 0)
                    {
                        foreach (DataRow primaryAbsenceDataRow in absenceInfo.Rows)
                        {
                            hasDifferentColors = SharedUtils.GetBool(primaryAbsenceDataRow["differentColorsWhenMovements"], false);

                            if (hasDifferentColors)
                            {
                                backColor = primaryAbsenceDataRow["backColorWhenMovements"].ToString();
                                textColor = primaryAbsenceDataRow["textColorWhenMovements"].ToString();
                                break;
                            }
                        }
                    }

                    // When no row had the flag, or there were no movements, the first absence
                    // row's normal colours are used.
                    if (!hasDifferentColors)
                    {
                        backColor = absenceInfo.Rows[0]["backColor"].ToString();
                        textColor = absenceInfo.Rows[0]["textColor"].ToString();
                    }
                }
                else if (onVacancies)
                {
                    // Vacations use their alternative colours only when there are movements and
                    // the parameter enables it.
                    if (todayMoviments.Rows.Count > 0 && _logic.Parameters.VacationsDifferentColorsWhenMovements)
                    {
                        backColor = _logic.Parameters.VacationsBackColorWhenMovements;
                        textColor = _logic.Parameters.VacationsTextColorWhenMovements;
                    }
                    else
                    {
                        backColor = _logic.Parameters.VacationsBackColor;
                        textColor = _logic.Parameters.VacationsTextColor;
                    }

                    // A blank description becomes the localized vacations text; otherwise that
                    // text is appended after " | ".
                    absenceDescription = absenceDescription.Trim() == "" ? time.track.logic.Resources.Localization.Resx.Vacations : absenceDescription + " | " + time.track.logic.Resources.Localization.Resx.Vacations;
                }
                else if (existExceptions)
                {
                    backColor = _logic.Parameters.ExceptionsBackColor;
                    textColor = _logic.Parameters.ExceptionsTextColor;
                }
                else if (hasMovementsToApprove || hasAbsencesToApprove || hasVacationsToApprove || hasHoursPackageToApprove)
                {
                    backColor = _logic.Parameters.ApprovalsBackColor;
                    textColor = _logic.Parameters.ApprovalsTextColor;
                }
                else if (isHoliday)
                {
                    backColor = _logic.Parameters.HolidaysBackColor;
                    textColor = _logic.Parameters.HolidaysTextColor;
                }
                else if (Utils.IsWeekend(date))
                {
                    backColor = _logic.Parameters.WeekendsBackColor;
                    textColor = _logic.Parameters.WeekendsTextColor;
                }
            }
            catch
            {
                backColor = "";
                textColor = "";
            }

            return (textColor, backColor);
        }

        /// <summary>
        /// A manual value takes precedence and is formatted directly. Otherwise extra hours are
        /// shown unless ignored, and for hour-package employees only when HourPackageShowExtraHours
        /// is set; in every other case the result is "00:00".
        /// </summary>
        public string DetermineExtraHoursToDisplay(bool extraHoursManual, DateTime extraHoursManualValue, bool ignoreExtraHours, EmployeeParameters employeeParameters, TimeSpan tsExtraHours, ref string resumeInfo)
        {
            string extraHours;

            if (extraHoursManual)
            {
                extraHours = Utils.DateTimeToStringOnlyHourAbbreviated(extraHoursManualValue);
            }
            else
            {
                // When RoundExtraHours is set, the time is first rounded using
                // MinTimeForExtraHours, in the direction given by RoundExtraHoursUp, before being
                // formatted.
                extraHours = (!ignoreExtraHours && (_logic.Parameters.HourPackageShowExtraHours || !employeeParameters.PackageHourDay)) ? SharedUtils.TimeSpanToHourFormat(_logic.Parameters.RoundExtraHours ? SharedUtils.RoundTimeSpan(tsExtraHours, _logic.Parameters.MinTimeForExtraHours, _logic.Parameters.RoundExtraHoursUp) : tsExtraHours) : "00:00";

                // Only in the automatic path, a zero result swaps this one resumeInfo identifier
                // for another. Any other resumeInfo value is left unchanged.
                if (extraHours == "00:00" && resumeInfo == "54a695ab-7a75-4aa3-864d-2058e8ac9d67")
                    resumeInfo = "787b6557-0ebc-4309-9545-93c15d26323a";
            }

            return extraHours;
        }
    }
}
