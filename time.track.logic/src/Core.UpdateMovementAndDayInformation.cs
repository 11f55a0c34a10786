/*
 * Reclassifies a stored time-clock movement after its type changes, works out which punches belong
 * to a working day, adds automatic assiduity-start and task-close movements, and builds a per-date
 * snapshot of schedules and employees. UpdateMovement reads the stored movement row and writes the
 * new type. It may then set approval, record an absence through a work-code reason, and switch the
 * movement between time and access-only. GetMovimentsFromDate turns a schedule's day-change hour
 * into a 24-hour query window. LoadDayInformation gathers holidays, vacations and absences, then
 * has LoadDateSchedulesInfo group profile employees into CoreSchedules whose timed operations are
 * numbered from the shared idCoreSchedulesCount counter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DataLayer;
using Microsoft.ApplicationBlocks.Data;
using static time.track.utils.Shared;
using static time.track.utils.Shared.SharedUtils;
using System.Linq.Expressions;

namespace time.track.logic
{
    public partial class Core
    {
        /// <summary>
        /// Running id for CoreSchedules objects built by LoadDateSchedulesInfo. It is incremented
        /// just before each one is created and is never reset here, so ids keep growing across
        /// calls on the same Core instance. Each CoreSchedules shares its number with the
        /// CoreOperations built for it.
        /// </summary>
        private int idCoreSchedulesCount;

        #region Class Methods

        /// <summary>
        /// Returns "-1" when no stored movement exists for the employee at that date; otherwise
        /// returns the stored idMoviments. This happens even when the classification steps fail,
        /// because their exceptions are only logged. The steps run in order: type update, approval,
        /// absence filling for work-code movements, then time/access classification.
        /// </summary>
        public string UpdateMovement(DateTime movementDate, string idEmployees, string movementType, Schedules schedule, DataTable dtReason)
        {
            // Only the first returned row is used, even if several movements match the employee
            // and date.
            DataTable dtMovs = _logic.DbMethods.GetMoviment(idEmployees, movementDate);
            if(dtMovs == null || dtMovs.Rows.Count == 0)
            {
                // The sentinel is returned before anything is written, so callers can tell "not
                // found" from a real id.
                return "-1";
            }

            var row             = dtMovs.Rows[0];
            string idMoviments  = row["idMoviments"].ToString();
            string aprovLevel   = row["aprovmentLevel"].ToString();
            string workCode       = row["workCode"].ToString();
            // Each flag is read with its own fallback passed to GetBool: true for
            // manualyClassified and isTimeMoviment, false for isAccessMoviment and
            // differentParameters.
            bool   manualyClassified = GetBool(row["manualyClassified"], true);
            bool   isTimeMoviment    = GetBool(row["isTimeMoviment"], true);
            bool   isAccessMoviment  = GetBool(row["isAccessMoviment"], false);
            string insertType     = row["insertType"].ToString();
            bool   differentParameters = GetBool(row["differentParameters"], false);

            // The new type is written unconditionally and before any check, so it persists
            // whatever the approval or classification steps decide later.
            _logic.DbMethods.updateMovimentType(idMoviments, movementType);
            
            // Approval is only evaluated for level "0" movements of employees who have a schedule;
            // otherwise the stored approval flag is left untouched.
            if (aprovLevel == "0" && schedule.EmployeeHasSchedule)
            {
                bool     approved     = true;
                // The global parameter is the default; an employee flagged with
                // differentParameters can override it below.
                bool     requiredApproveWhenMovOutSchedule   = _logic.Parameters.RequiredApprovalMovementsOutsideSchedule;
                if(differentParameters)
                {
                    var dtEmpParams = _logic.DbMethods.GetEmployeesParameters(idEmployees);
                    if (dtEmpParams != null)
                    {
                        // Looks for the per-employee row named
                        // requiredApprovalMovementsOutsideSchedule; if there is none, the global
                        // value stays in force.
                        DataRow r = dtEmpParams.AsEnumerable().FirstOrDefault(dr => dr.Field<string>("name") == "requiredApprovalMovementsOutsideSchedule");
                        if (r != null)
                        {
                            // The per-employee value replaces the global one, with false passed as
                            // GetBool's fallback.
                            requiredApproveWhenMovOutSchedule = GetBool(r["value"], false);
                        }
                    }
                }
                

                // Exempt (Isento) schedules skip the check, and when the requirement is off no
                // approval value is written at all.
                if (requiredApproveWhenMovOutSchedule && !schedule.Isento)
                {

                    // Anything outside the window from StartEntryHourDate to StopExitHourDate is
                    // unapproved. For example, with a 07:30–19:00 window a movement at 07:10 gets
                    // approved = false.
                    if (movementDate < schedule.StartEntryHourDate || movementDate > schedule.StopExitHourDate)
                    {
                        approved = false;
                    }
                    else if (movementType == MovimentTypes.BreakIN.Identifier || movementType == MovimentTypes.BreakOUT.Identifier)
                    {
                        bool isInBreakMov = false;
                        // Breaks are loaded lazily, only when a break movement needs them and the
                        // list is still empty.
                        if (schedule.BreaksList.Count == 0)
                        {
                            schedule.LoadScheduleBreaks(schedule.StartOfDay, schedule.EndOfDay, true);
                        }

                        // Every break is tested. A break that does not contain the movement sets
                        // approved to false, and any break that does contain it sets isInBreakMov.
                        foreach (Breaks breaks in schedule.BreaksList)
                        {
                            if (movementDate < breaks.StartEntryHour || movementDate > breaks.StopExitHour)
                            {
                                approved = false;
                            }
                            else
                            {
                                isInBreakMov = true;
                            }
                        }

                        // Else exist pause and the movement is outside pauses bu dont have time moviment
                        if (isInBreakMov && !approved)
                        {
                            // Net rule: a break movement is approved if it falls inside at least
                            // one break. With breaks 12:00–13:00 and 16:00–16:15, a BreakIN at
                            // 12:30 fails the second break but hits the first, so it ends
                            // approved. If no breaks exist even after loading, approved stays
                            // true.
                            approved = true;
                        }
                    }

                    // The flag is written whenever the requirement applies, both for approvals and
                    // for rejections.
                    _logic.DbMethods.updateMovimentApproved(idMoviments, approved);

                }
            }

            // For work-code movements with a reason supplied, the uncovered part of the scheduled
            // day is booked as an absence using the first reason row. For an entry this is the
            // span from the scheduled entry to the movement; for an exit it is the span from the
            // movement to the scheduled exit.
            if (IsWorkCodeMovement(workCode) && dtReason != null && dtReason.Rows.Count > 0 && schedule.EmployeeHasSchedule)
            {
                if(IsEntryMovement(movementType, false))
                {
                    // Looks for time movements from the start of the schedule day up to one second
                    // before this movement. The one-second offset keeps movements at this exact
                    // timestamp out of the search.
                    DataTable dtLastMovs = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployees, schedule.StartOfDay, movementDate.AddSeconds(-1), false);
                    // Acts only when there is no earlier time movement and the work-code entry is
                    // after the scheduled entry. For example, entry 09:00 and a work-code entry at
                    // 10:15 with no prior punch gives a 09:00–10:15 gap.
                    if (dtLastMovs != null && dtLastMovs.Rows.Count == 0 && movementDate > schedule.EntryHourDate)
                    {
                        // A gap already covered by any absence is left alone.
                        DataTable dtAbsences = _logic.DbMethods.GetEmployeeDatePeriodAbsencesWithInclude(idEmployees, schedule.EntryHourDate, movementDate);
                        if (dtAbsences == null || dtAbsences.Rows.Count == 0)
                        {
                            // An empty message from CheckReasonsContingent is treated as
                            // permission to record the absence; any other text blocks it.
                            string msg = CheckReasonsContingent(idEmployees, "", dtReason.Rows[0]["idReasons"].ToString(), schedule.EntryHourDate, movementDate, false, true, false);
                            if(msg == "")
                            {
                                // The out result of ProcessAbsencesToDB is discarded; failures
                                // here only surface through its own handling or the outer flow.
                                ProcessAbsencesToDB(idEmployees, schedule.EntryHourDate, movementDate, dtReason.Rows[0]["idReasons"].ToString(), "", true, true, "-1", false, "", true, true, out _);
                            }
                            
                        }
                    }
                }
                else if(IsExitMovement(movementType, false))
                {
                    
                    // Mirror of the entry case: searches from one second after the exit to the end
                    // of the schedule day.
                    DataTable dtLastMovs = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployees, movementDate.AddSeconds(+1), schedule.EndOfDay, false);
                    // Acts only when nothing follows the exit that day and the exit is earlier
                    // than the scheduled exit. For example, exit 16:00 against a scheduled 18:00
                    // gives a 16:00–18:00 gap.
                    if (dtLastMovs != null && dtLastMovs.Rows.Count == 0 && movementDate < schedule.ExitHourDate)
                    {
                        // Skips the gap if an absence already overlaps the
                        // movement-to-scheduled-exit span.
                        DataTable dtAbsences = _logic.DbMethods.GetEmployeeDatePeriodAbsencesWithInclude(idEmployees, movementDate, schedule.ExitHourDate);
                        if (dtAbsences == null || dtAbsences.Rows.Count == 0)
                        {
                            string msg = CheckReasonsContingent(idEmployees, "", dtReason.Rows[0]["idReasons"].ToString(), movementDate, schedule.ExitHourDate, false, true, false);
                            if (msg == "")
                            {
                                ProcessAbsencesToDB(idEmployees, movementDate, schedule.ExitHourDate, dtReason.Rows[0]["idReasons"].ToString(), "", true, true, "-1", false, "", true, true, out _);
                            }
                        }
                    }
                }
            }

            // Classification is wrapped so that any failure is logged and idMoviments is still
            // returned.
            try
            {
                // Stays 0 unless the last branch decides the movement is an outermost punch of the
                // day.
                int insertTypeNum = 0;


                // The three branches are exclusive, and each requires an automatically classified
                // movement that is currently both time and access. The first one, with
                // AccessTimeMovimentWithWorkCode on, turns any movement carrying a real work code
                // (anything but "0", "1", "" or "-1") into access-only.
                if (manualyClassified == false && isTimeMoviment == true && isAccessMoviment == true && _logic.Parameters.AccessTimeMovimentWithWorkCode == true)
                {
                    if (workCode != "0" && workCode != "1" && workCode != "" && workCode != "-1")
                    {
                        // Arguments follow the same order as the call near the end of the method:
                        // insertType 0, not a time movement, an access movement, and the fixed
                        // access type identifier.
                        _logic.DbMethods.updateMovimentInsertType(idMoviments, 0, false, true, "36fed3ea-aede-4fa4-b826-b2e647d372b4");
                    }
                }
                else if(manualyClassified == false && isTimeMoviment == true && isAccessMoviment == true && _logic.Parameters.TimeBetweenAccessMovs > 0)
                {
                    // Second branch: exits followed closely by another movement are treated as
                    // short access passes instead of time punches.
                    Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "TimeBetweenAccessMovs has value:" + _logic.Parameters.TimeBetweenAccessMovs.ToString());
                    // Only exits are examined; entries keep their time classification in this
                    // branch.
                    if (utils.Shared.SharedUtils.IsExitMovement(movementType, false))
                    {
                        // Check if time passed is less then TimeBetweenAccess to define moviment as access moviment
                        // Get next moviment
                        DataTable dtLastMoviments = _logic.DbMethods.GetLastEmployeeMovimentsFromintervalAll(idEmployees, movementDate.AddSeconds(+1), movementDate.AddSeconds(_logic.Parameters.TimeBetweenAccessMovs), true, movementDate);
                        // The window runs from one second after the exit to TimeBetweenAccessMovs
                        // seconds after it. For example, an exit at 12:00:00 with 300 gives
                        // 12:00:01–12:05:00.
                        if(dtLastMoviments != null && dtLastMoviments.Rows.Count > 0)
                        {
                            // Check if employee movs are manualyClassified... if true, replace manualyClassified with false
                            bool foundUnclassifiedMov = false;
                            Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "Employee has moviments in period of time access. Update moviments to access only");
                            foreach (DataRow dr in dtLastMoviments.Rows)
                            {
                                // Only the first automatically classified movement in the window
                                // is converted, then the loop stops; manually classified rows are
                                // never changed here.
                                if(!Convert.ToBoolean(dr["manualyClassified"]))
                                {
                                    Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "Movs are not manualyClassified");
                                    foundUnclassifiedMov = true;
                                    _logic.DbMethods.updateMovimentInsertType(dr["idMoviments"].ToString(), 0, false, true, "36fed3ea-aede-4fa4-b826-b2e647d372b4");
                                    break;
                                }
                            }
                            // The exit itself is converted only when a partner movement was
                            // converted, so an exit followed only by manual movements stays a time
                            // movement.
                            if(foundUnclassifiedMov == true)
                            {
                                _logic.DbMethods.updateMovimentInsertType(idMoviments, 0, false, true, "36fed3ea-aede-4fa4-b826-b2e647d372b4");
                            }
                            else
                            {
                                Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "There are no movs not manualy classified in DataTable interval");
                            }
                            
                        }
                        else
                        {
                            Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "Employee does not have moviments in the selected time, moviment will be time moviment");
                        }
                    }
                    else
                    {
                        Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "Moviment is entry, don't check if is access mov");
                    }
                }
                else if ((insertType == "1" || aprovLevel == "0") && manualyClassified == false && isTimeMoviment == true && isAccessMoviment == true)
                {
                    // Check if there are times employee movs
                    try
                    {
                        if (isAccessMoviment == true && isTimeMoviment == true)
                        {
                            // Third branch starts by assuming access-only and restores time status
                            // only for an outermost punch of the day. For example, with punches
                            // 08:00, 12:00, 13:00 and 17:00, a movement at 10:00 becomes
                            // access-only; one at 18:00 stays time, and the old last punch at
                            // 17:00 is demoted if its insertType is "1".
                            isTimeMoviment = false;
                            // The window covers the whole schedule day. If the movement being
                            // updated is among the rows, the equality checks below stop it from
                            // demoting itself.
                            DataTable dtLastMoviments = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployees, schedule.StartOfDay, schedule.EndOfDay, false);
                            // Row 0 is taken as the earliest and the last row as the latest, so
                            // the result's date ordering matters.
                            if (dtLastMoviments.Rows.Count > 0)
                            {
                                DateTime firstMoviment  = Convert.ToDateTime(dtLastMoviments.Rows[0]["date"]);
                                DateTime lastMoviment   = Convert.ToDateTime(dtLastMoviments.Rows[dtLastMoviments.Rows.Count - 1]["date"]);

                                if (movementDate <= firstMoviment)
                                {
                                    isTimeMoviment = true;
                                    insertTypeNum = 1;
                                    // The previous first punch is demoted only if it was itself an
                                    // automatic outer punch (insertType "1"). There must also be
                                    // at least two distinct times, and it must not share this
                                    // movement's timestamp.
                                    if (dtLastMoviments.Rows[0]["insertType"].ToString() == "1" && firstMoviment != lastMoviment && movementDate != firstMoviment)
                                    {
                                        _logic.DbMethods.updateMovimentInsertType(dtLastMoviments.Rows[0]["idMoviments"].ToString(), 0, false, true, "36fed3ea-aede-4fa4-b826-b2e647d372b4");
                                    }
                                }
                                else if (movementDate >= lastMoviment)
                                {
                                    isTimeMoviment = true;
                                    insertTypeNum = 1;
                                    if (dtLastMoviments.Rows[dtLastMoviments.Rows.Count - 1]["insertType"].ToString() == "1" && firstMoviment != lastMoviment && movementDate != lastMoviment)
                                    {
                                        _logic.DbMethods.updateMovimentInsertType(dtLastMoviments.Rows[dtLastMoviments.Rows.Count - 1]["idMoviments"].ToString(), 0, false, true, "36fed3ea-aede-4fa4-b826-b2e647d372b4");
                                    }
                                }
                            }
                            else
                            {
                                // With no time movements that day, this movement becomes the sole
                                // time punch.
                                isTimeMoviment = true;
                                insertTypeNum = 1;
                            }

                            if(!isTimeMoviment)
                            {
                                // The local type is swapped for the fixed access type identifier
                                // only when the movement ends up access-only, and it is used just
                                // for the write below.
                                movementType = "36fed3ea-aede-4fa4-b826-b2e647d372b4";
                            }

                            // Written for every outcome of this branch, including when the
                            // movement stays a time punch with insertType 1.
                            _logic.DbMethods.updateMovimentInsertType(idMoviments, insertTypeNum, isTimeMoviment, isAccessMoviment, movementType);
                        }
                    }
                    catch (Exception exc)
                    {
                        // Errors here are logged and swallowed, so the outer handler never sees
                        // them.
                        Log.Error("", exc);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("", e);
            }

            return idMoviments;
            
        }

        /// <summary>
        /// Get employee moviments of the working day of the date
        /// </summary>
        public DataTable GetMovimentsFromDate(DateTime date, string idEmployees, bool needCheckSchedule, DateTime hourToChangeDaySchedule, DateTime start, DateTime stop, bool startPreviousDay, ref DataTable dtSchedule)
        {

            // Stays null if anything throws, so callers must handle a null result.
            DataTable res = null;
            try
            {
                // When false, the caller's hourToChangeDaySchedule and startPreviousDay are used
                // as given. The incoming start and stop are always recomputed below either way.
                if (needCheckSchedule)
                {
                    // Defaults are a midnight day change and no previous-day start, used when no
                    // schedule supplies values.
                    hourToChangeDaySchedule = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                    start = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                    stop = new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);
                    startPreviousDay = false;

                    // Fallback order: the date's own schedule, then yesterday's, then, on Sundays
                    // only, the schedule two days back. dtSchedule receives whatever
                    // HasEmployeeSchedule returns for the date itself, because out parameters are
                    // always assigned.
                    if (HasEmployeeSchedule(idEmployees, date, out dtSchedule, out _, out _))
                    {
                        if (dtSchedule != null && dtSchedule.Rows.Count > 0)
                        {
                            try
                            {
                                // An unconvertible or missing hourToChangeDay keeps the midnight
                                // default without logging.
                                hourToChangeDaySchedule = Convert.ToDateTime(dtSchedule.Rows[0]["hourToChangeDay"]);
                            }
                            catch { }

                            try
                            {
                                startPreviousDay = Convert.ToBoolean(dtSchedule.Rows[0]["startPreviousDay"]);
                            }
                            catch (Exception e)
                            {
                                Log.Error("Error: startPreviousDay not defined. Use default (false)", e);
                            }
                        }
                    }
                    else
                    {
                        // Yesterday's schedule supplies the day boundary when the date has none of
                        // its own.
                        if (HasEmployeeSchedule(idEmployees, date.AddDays(-1), out DataTable yesterdaySchedule, out _, out _))
                        {
                            if(yesterdaySchedule != null && yesterdaySchedule.Rows.Count > 0)
                            {
                                try
                                {
                                    hourToChangeDaySchedule = Convert.ToDateTime(yesterdaySchedule.Rows[0]["hourToChangeDay"]);
                                }
                                catch { }

                                try
                                {
                                    startPreviousDay = Convert.ToBoolean(yesterdaySchedule.Rows[0]["startPreviousDay"]);
                                }
                                catch (Exception e)
                                {
                                    Log.Error("Error: startPreviousDay not defined. Use default (false)", e);
                                }
                            }
                        }
                        else
                        {
                            // When is sunday, contratained day could be friday or saturday
                            // Have in mind that duplicated movs dont have 2 days contratained schedule
                            if(date.DayOfWeek == DayOfWeek.Sunday)
                            {
                                // On Sunday the schedule two days back, a Friday, is tried last.
                                if (HasEmployeeSchedule(idEmployees, date.AddDays(-2), out DataTable twoDaysBeforeSchedule, out _, out _))
                                {
                                    if (twoDaysBeforeSchedule != null && twoDaysBeforeSchedule.Rows.Count > 0)
                                    {
                                        try
                                        {
                                            hourToChangeDaySchedule = Convert.ToDateTime(twoDaysBeforeSchedule.Rows[0]["hourToChangeDay"]);
                                        }
                                        catch { }

                                        try
                                        {
                                            startPreviousDay = Convert.ToBoolean(twoDaysBeforeSchedule.Rows[0]["startPreviousDay"]);
                                        }
                                        catch (Exception e)
                                        {
                                            Log.Error("Error: startPreviousDay not defined. Use default (false)", e);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Only the hour and minute of the day-change time are applied; its seconds are
                // ignored.
                start = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                start = start.AddHours(hourToChangeDaySchedule.Hour).AddMinutes(hourToChangeDaySchedule.Minute);

                // For example, with date 10 March and a 06:00 day change, the window is 10 March
                // 06:00:00 to 11 March 05:59:59. With startPreviousDay it becomes 9 March 06:00:00
                // to 10 March 05:59:59.
                if (startPreviousDay)
                {
                    start = start.AddDays(-1);
                }

                // The window always spans exactly one day minus one second, so consecutive working
                // days never overlap.
                stop = start.AddDays(1).AddSeconds(-1);

                // Only time movements without a work code are returned for the window.
                res = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployees, start, stop, false);

            }
            catch(Exception e)
            {
                Log.Error("", e);
            }
            
            return res;
        }

        /// <summary>
        /// Check if there are parameters enabled for start / stop assiduity and automatically close task
        /// </summary>
        public void CheckMovementsParameters(string idEmployees, string workCode, DateTime date, string idDevices, string latitude, string longitude, Schedules schedule, bool approved = true)
        {
            try
            {
                // Unapproved movements never trigger automatic movements.
                if(approved == false)
                {
                    return;
                }

                Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "CheckMovementsParameters");


                // Automatic assiduity start applies only to work-code movements.
                if (_logic.Parameters.AutomaticStartAssiduity && IsWorkCodeMovement(workCode))
                {
                    // Check if there is open Assiduity moviment
                    // Validate last moviment
                    DataTable dtLastEmployeeMoviments = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployees, schedule.StartOfDay, date, false);
                    // Time movements from the start of the schedule day up to this date decide the
                    // case; a null result does nothing.
                    if (dtLastEmployeeMoviments != null)
                    {
                        // Case one: no time movement yet today. A ScheduleIN is added only if
                        // there is no earlier work-code movement either.
                        if (dtLastEmployeeMoviments.Rows.Count == 0)    // No time moviment of day moviments, employee does not have any time moviment, check work code moviments
                        {
                            // Get moviments until 1 second before
                            DataTable dtLastEmployeeAssiduityMoviments = _logic.DbMethods.GetLastEmployeeMovimentsWorkCodeFrominterval(idEmployees, schedule.StartOfDay, date.AddSeconds(-1));
                            if (dtLastEmployeeAssiduityMoviments != null)
                            {
                                if (dtLastEmployeeAssiduityMoviments.Rows.Count == 0)
                                {   // Only auto start assiduity if there's not assiduity moviment
                                    // The automatic entry is placed one second before the
                                    // triggering movement so it sorts ahead of it. It is skipped
                                    // when IsDuplicatedMoviment reports a movement at that
                                    // timestamp.
                                    DateTime assiduityMovimentDate = date.AddSeconds(-1);
                                    if (!_logic.Core.IsDuplicatedMoviment(assiduityMovimentDate, idEmployees))
                                    {
                                        // The addMoviment result is only written to the log;
                                        // nothing here reacts to a failed insert.
                                        Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "CheckMovementsParameters result addMov: " + _logic.DbMethods.addMoviment(assiduityMovimentDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, "1b427d1e-48e0-43b4-b960-30020af78eaa", "", "4a4ba34f-3395-4544-843c-db227dd9c1fb", "Inicio de assiduidade automático", "0", latitude, longitude, true, true, false, true, 0, true, ""));
                                    }
                                }
                            }
                        }
                        else if (IsExitMovement(dtLastEmployeeMoviments.Rows[dtLastEmployeeMoviments.Rows.Count - 1]["movimentType"].ToString(), false))
                        {
                            // Check if there are any assiduity moviment between last entry moviment and current date
                            DateTime lastMovDate = Convert.ToDateTime(dtLastEmployeeMoviments.Rows[dtLastEmployeeMoviments.Rows.Count - 1]["date"]);
                            // Case two: the last time movement is an exit. A new entry is added
                            // when no work-code movement lies strictly between that exit and this
                            // one. For example, an exit at 12:00 and a work-code movement at 14:00
                            // with nothing between gives an entry at 13:59:59.
                            DataTable dtLastEmployeeAssiduityMoviments = _logic.DbMethods.GetLastEmployeeMovimentsWorkCodeFrominterval(idEmployees, lastMovDate.AddSeconds(+1), date.AddSeconds(-1));
                            if (dtLastEmployeeAssiduityMoviments != null)
                            {
                                if (dtLastEmployeeAssiduityMoviments.Rows.Count == 0)
                                {   // Only auto start assiduity if there's not assiduity moviment

                                    DateTime assiduityMovimentDate = date.AddSeconds(-1);
                                    if (!_logic.Core.IsDuplicatedMoviment(assiduityMovimentDate, idEmployees))
                                    {
                                        Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "CheckMovementsParameters result addMov: " + _logic.DbMethods.addMoviment(assiduityMovimentDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, "1b427d1e-48e0-43b4-b960-30020af78eaa", "", "4a4ba34f-3395-4544-843c-db227dd9c1fb", "Inicio de assiduidade automático", "0", latitude, longitude, true, true, false, true, 0, true, ""));
                                    }
                                }
                            }
                        }
                        
                    }
                }

                // Close request task
                if (_logic.Parameters.AutomaticCloseTask &&  !IsWorkCodeMovement(workCode))
                {
                    // 1. Check if device is time device
                    DataTable dtDevice = _logic.DbMethods.getDevicesById(idDevices);
                    // Task closing applies only to non-work-code movements recorded on a device
                    // flagged as a time device.
                    if(dtDevice != null && dtDevice.Rows.Count > 0 && Convert.ToBoolean(dtDevice.Rows[0]["isTimeDevice"]))
                    {
                        // 2. Check if last employee moviment is entry time moviment
                        DataTable dtLastEmployeeMov = _logic.DbMethods.GetLastMovimentFromDateTime(1, idEmployees, date);
                        // Fetches the single latest movement up to this date, and ignores it if it
                        // is not after the start of the schedule day.
                        if(dtLastEmployeeMov != null && dtLastEmployeeMov.Rows.Count > 0 && Convert.ToDateTime(dtLastEmployeeMov.Rows[0]["date"]) > schedule.StartOfDay)
                        {
                            string movType = dtLastEmployeeMov.Rows[0]["movimentType"].ToString();
                            // These two fixed type identifiers are the ones this code treats as an
                            // open task entry.
                            if (movType == "9143b070-d77b-4109-9998-0f3fa0d3e3f6" || movType == "84d060d0-e5a8-45f9-b867-5f3553d9418c")
                            {
                                // 3. Add Close task moviment 1 second before time moviment
                                Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "Last employee moviment is entry task, forgot to close task. Automatic close");
                                // The closing movement reuses the open task's work code and is
                                // placed one second before this movement.
                                string workCodeClose = dtLastEmployeeMov.Rows[0]["workCode"].ToString();
                                DateTime movementDate = date.AddSeconds(-1);
                                if (!IsDuplicatedMoviment(movementDate, idEmployees))
                                {
                                    Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "CheckMovementsParameters result addMov: " + _logic.DbMethods.addMoviment(movementDate, idEmployees, "414bd01e-d4f4-4873-a2f2-30b748b36440", "1b427d1e-48e0-43b4-b960-30020af78eaa", "", "4a4ba34f-3395-4544-843c-db227dd9c1fb", "Fecho de tarefa automático com movimento de assiduidade", workCodeClose, latitude, longitude, true, true, false, true, 0, true, ""));
                                }
                            }
                        }

                        // 4. Close employee tasks or machines
                        DataTable dtEmployeeMachinesAndVehiclesRequests = _logic.DbMethods.GetEmployeesOrMachinesRunningByEmployeeToClose(idEmployees);
                        // Runs whether or not a closing movement was added above. Each running
                        // task, employee or machine record is marked done one second before this
                        // movement.
                        if(dtEmployeeMachinesAndVehiclesRequests != null && dtEmployeeMachinesAndVehiclesRequests.Rows.Count > 0)
                        {
                            foreach(DataRow dr in dtEmployeeMachinesAndVehiclesRequests.Rows)
                            {
                                _logic.DbMethods.UpdateTaskManagementEmployeesOrMachinesMovementsDone(dr["idTaskManagementEmployeesOrMachinesMovements"].ToString(), idEmployees, date.AddSeconds(-1), false);
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                // All failures are logged and swallowed; the caller gets no signal.
                Log.Error("", e);
            }
        }


        public ArrayList Operations { get; set; }
        public DateTime DateToday { get; set; }
        public ArrayList EmployeesIN { get; set; }
        public ArrayList EmployeesLATE { get; set; }
        public ArrayList EmployeesLATEOUT { get; set; }
        public ArrayList EmployeesFAULTS { get; set; }
        public ArrayList EmployeesONBREAK { get; set; }
        public ArrayList EmployeesEXTRAHOURS { get; set; }
        public ArrayList EmployeesOthers { get; set; }
        public ArrayList EmployeesVACANCIES { get; set; }
        public ArrayList EmployeesABCENSES { get; set; }


        #region Date Info
        public DaysInformation LoadDayInformation(DateTime date)
        {
            var dayInformation      = new DaysInformation(date);
            // Holidays are selected from a copy of the shared table. A row matches on day and
            // month with either the same year or fixed = 1, so a fixed 25 December matches every
            // year.
            DataTable dtHolidays    = _logic.Parameters.AllAuxTab.Holidays.Copy();
            dayInformation.Holidays = dtHolidays.Select("day = " + date.Day + " AND month = " + date.Month + " AND (year = " + date.Year + " OR fixed = 1)");
            // On a holiday, unless holidays are ignored, only Holidays is filled; vacation,
            // absence, schedule and employee data are skipped.
            if (dayInformation.Holidays.Length == 0 || _logic.Parameters.IgnoreHolidays)
            {
                // The first column of each row is stored as a string.
                DataTable dt = _logic.DbMethods.GetEmployeesOnVacationsFromDate(date, _logic.Parameters.UserAutentication.IdUser);
                if (dt != null)
                {
                    var arrayListVacations = new ArrayList();
                    for (var i = 0; i < dt.Rows.Count; i++)
                    {
                        arrayListVacations.Add(dt.Rows[i][0].ToString());
                    }
                    dayInformation.EmployeesOnVacations = arrayListVacations;
                }

                //get employees with absences from date

                DataTable dtAbsences = _logic.DbMethods.GetEmployeesOnAbsencesFromDate(date, _logic.Parameters.UserAutentication.IdUser);
                // Absences are split by reason: system faults go to EmployeesFault and all others
                // to EmployeesOnAbsences. Repeats are dropped per list, but an employee with both
                // kinds appears in both lists.
                if (dtAbsences != null)
                {
                    var arrayListAbsences = new ArrayList();
                    var arrayListFault = new ArrayList();
                    for (var i = 0; i < dtAbsences.Rows.Count; i++)
                    {
                        if (!SharedUtils.IsSystemFault(dtAbsences.Rows[i]["reason"].ToString()))
                        {
                            if (arrayListAbsences.Contains(dtAbsences.Rows[i][0].ToString()) == false)
                            {
                                arrayListAbsences.Add(dtAbsences.Rows[i][0].ToString());
                            }
                        }
                        else
                        {
                            if (arrayListFault.Contains(dtAbsences.Rows[i][0].ToString()) == false)
                            {
                                arrayListFault.Add(dtAbsences.Rows[i][0].ToString());
                            }
                        }
                    }
                    dayInformation.EmployeesOnAbsences = arrayListAbsences;
                    dayInformation.EmployeesFault = arrayListFault;
                }

                //get Employees with date schedule
                DataTable dtSchedules = _logic.DbMethods.GetDateIdSchedules(date);
                if (dtSchedules != null)
                {
                    // LoadDateSchedulesInfo fills and returns the same DaysInformation object.
                    dayInformation = LoadDateSchedulesInfo(dtSchedules, dayInformation, date);
                }

                // Employees is the concatenation of every schedule group's employees.
                dayInformation.Employees = LoadAllEmployeesOnSchedules(dayInformation.CoreSchedules);
            }

            return dayInformation;
        }

        /// <summary>
        /// Concatenates employee lists in schedule order without removing duplicates, so an
        /// employee in two groups appears twice.
        /// </summary>
        private ArrayList LoadAllEmployeesOnSchedules(ArrayList coreSchedules)
        {
            var employees = new ArrayList();
            for (var k = 0; k < coreSchedules.Count; k++)
            {
                var cs = (CoreSchedules)coreSchedules[k];
                employees.AddRange(cs.Employees);
            }
            return employees;
        }

        /// <summary>
        /// Two passes. The first builds a CoreSchedules per schedule-profile row, excluding
        /// employees who have a schedule change on this date. The second attaches those changed
        /// employees, grouped by their idScheduleBefore, to an existing group with that schedule id
        /// or to a newly built one.
        /// </summary>
        public DaysInformation LoadDateSchedulesInfo(DataTable dateSchedulesProfiles, DaysInformation res, DateTime data)
        {
            // Maps idScheduleBefore to the ArrayList of employee ids moved into that schedule for
            // the date.
            var changedScheduleEmployees = new Hashtable();

            for (var i = 0; i < dateSchedulesProfiles.Rows.Count; i++)
            {
                string idSchedule = dateSchedulesProfiles.Rows[i]["idSchedule"].ToString();
                // Rows with this fixed schedule identifier are skipped entirely.
                if (idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
                {
                    bool isento = false;
                    try
                    {
                        // isento defaults to false when the column cannot be converted, and it is
                        // passed on to the absence and vacation filtering.
                        isento = Convert.ToBoolean(dateSchedulesProfiles.Rows[i]["isento"]);
                    }
                    catch { }

                    string idProfile = dateSchedulesProfiles.Rows[i]["idProfile"].ToString();
                    DataTable dtEmployeesProfile = _logic.DbMethods.GetAllProfileEmployees(idProfile, _logic.Parameters.UserAutentication.IdUser, data);
                    if (dtEmployeesProfile != null)
                    {
                        ArrayList allEmployeesProfile = RemoveEmployeesOnAbsencesOrOnVacations(dtEmployeesProfile, res.Date, isento);

                        // Iterates over a clone because matching employees are removed from the
                        // original list inside the loop.
                        ArrayList auxArrayList = (ArrayList)allEmployeesProfile.Clone();
                        for (var k = 0; k < auxArrayList.Count; k++)
                        {
                            DataTable dtChangeSchedule = _logic.DbMethods.GetEmployeeScheduleChangeFromDate(auxArrayList[k].ToString(), res.Date);
                            if (dtChangeSchedule != null && dtChangeSchedule.Rows.Count > 0)
                            {
                                allEmployeesProfile.Remove(auxArrayList[k]);
                                // Only the first change row is used to pick the target schedule.
                                string changedId = dtChangeSchedule.Rows[0]["idScheduleBefore"].ToString();
                                if (changedScheduleEmployees[changedId] == null)
                                {
                                    var employees = new ArrayList { auxArrayList[k].ToString() };
                                    changedScheduleEmployees.Add(changedId, employees);
                                }
                                else
                                {
                                    var employees = (ArrayList)changedScheduleEmployees[changedId];
                                    employees.Add(auxArrayList[k].ToString());
                                    changedScheduleEmployees[changedId] = employees;
                                }
                            }
                        }

                        // A profile left with no employees produces no CoreSchedules and consumes
                        // no id.
                        if (allEmployeesProfile.Count > 0)
                        {
                            // Incremented first so the new CoreSchedules and all its operations
                            // carry the same id.
                            idCoreSchedulesCount++;
                            var cs = new CoreSchedules(idCoreSchedulesCount, res.Date, idSchedule, allEmployeesProfile);
                            DataTable dt = _logic.DbMethods.GetSchedule(idSchedule);
                            if (dt != null)
                            {
                                if (dt.Rows.Count > 0)
                                {
                                    cs.Schedule = dt;
                                    cs.Breaks = _logic.DbMethods.getSchedulesBreaks(idSchedule);
                                    var operations = new ArrayList();
                                    // Exempt schedules still get a CoreSchedules, but with an
                                    // empty operation list.
                                    if (Convert.ToBoolean(dt.Rows[0]["isento"]) == false)
                                    {
                                        //get entry hour
                                        DateTime entryHour = Convert.ToDateTime(dt.Rows[0]["entryHour"]);
                                        // The time of day from entryHour is placed on the snapshot
                                        // date; this point gets operation code 0 with Alarm set.
                                        DateTime entryHrC = new DateTime(res.Date.Year, res.Date.Month, res.Date.Day, entryHour.Hour, entryHour.Minute, entryHour.Second);
                                        operations.Add(new CoreOperations(entryHrC, 0, idCoreSchedulesCount) { Alarm = true });

                                        //get start entry Hour
                                        DateTime startEntryHour = Convert.ToDateTime(dt.Rows[0]["startEntryHour"]);
                                        DateTime startEntryHourC = entryHrC;
                                        // startEntryHour is subtracted as a duration. For example,
                                        // entry 09:00 with 01:30:00 gives 07:30, stored with code
                                        // 3.
                                        startEntryHourC = startEntryHourC.AddHours(-startEntryHour.Hour);
                                        startEntryHourC = startEntryHourC.AddMinutes(-startEntryHour.Minute);
                                        startEntryHourC = startEntryHourC.AddSeconds(-startEntryHour.Second);
                                        operations.Add(new CoreOperations(startEntryHourC, 3, idCoreSchedulesCount));

                                        //get stop entry hour
                                        DateTime stopEntryHour = Convert.ToDateTime(dt.Rows[0]["stopEntryHour"]);
                                        DateTime stopEntryHourC = entryHrC;
                                        // stopEntryHour is added as a duration. For example, 09:00
                                        // plus 00:15:00 gives 09:15, stored with code 1 and the
                                        // group's employee list.
                                        stopEntryHourC = stopEntryHourC.AddHours(stopEntryHour.Hour);
                                        stopEntryHourC = stopEntryHourC.AddMinutes(stopEntryHour.Minute);
                                        stopEntryHourC = stopEntryHourC.AddSeconds(stopEntryHour.Second);
                                        operations.Add(new CoreOperations(stopEntryHourC, 1, idCoreSchedulesCount) { Employees = allEmployeesProfile });

                                        //get exit Hour
                                        DateTime exitHour = Convert.ToDateTime(dt.Rows[0]["exitHour"]);
                                        // Exit time on the snapshot date, code 0 with Alarm, like
                                        // the entry.
                                        DateTime exitHourC = new DateTime(res.Date.Year, res.Date.Month, res.Date.Day, exitHour.Hour, exitHour.Minute, exitHour.Second);
                                        operations.Add(new CoreOperations(exitHourC, 0, idCoreSchedulesCount) { Alarm = true });

                                        //get start exit Hour
                                        DateTime startExitHour = Convert.ToDateTime(dt.Rows[0]["startExitHour"]);
                                        DateTime startExitHourC = exitHourC;
                                        // Early exit bound, exit minus startExitHour, also code 0
                                        // but without Alarm.
                                        startExitHourC = startExitHourC.AddHours(-startExitHour.Hour);
                                        startExitHourC = startExitHourC.AddMinutes(-startExitHour.Minute);
                                        startExitHourC = startExitHourC.AddSeconds(-startExitHour.Second);
                                        operations.Add(new CoreOperations(startExitHourC, 0, idCoreSchedulesCount));

                                        //get end exit Hour
                                        DateTime stopExitHour = Convert.ToDateTime(dt.Rows[0]["stopExitHour"]);
                                        DateTime stopExitHourC = exitHourC;
                                        // Late exit bound with code 2. Adding hours can roll past
                                        // midnight; for example, 18:00 plus 07:00:00 gives 01:00
                                        // on the next day.
                                        stopExitHourC = stopExitHourC.AddHours(stopExitHour.Hour);
                                        stopExitHourC = stopExitHourC.AddMinutes(stopExitHour.Minute);
                                        stopExitHourC = stopExitHourC.AddSeconds(stopExitHour.Second);
                                        operations.Add(new CoreOperations(stopExitHourC, 2, idCoreSchedulesCount));

                                    }
                                    cs.Operations = operations;
                                }
                                else
                                {
                                    // An existing but empty schedule leaves cs without Schedule or
                                    // Operations, and it is still added below.
                                    Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID : "") + "ApplicationCore - schedule(" + idSchedule + ") details are removed.");
                                }
                            }
                            else
                            {
                                Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID : "") + "ApplicationCore - Error finding schedule(" + idSchedule + ") details.");
                            }

                            // Added even when schedule details could not be loaded.
                            res.CoreSchedules.Add(cs);
                        }
                    }
                }
            }
            // Second pass: place employees whose schedule changed on this date.
            if (changedScheduleEmployees.Keys.Count != 0)
            {
                foreach (object key in changedScheduleEmployees.Keys)
                {
                    var itemExists = false;
                    string idSchedule = key.ToString();
                    var changedEmployees = (ArrayList)changedScheduleEmployees[key];

                    // When a group with that schedule id already exists, the changed employees are
                    // appended to the first match.
                    foreach (CoreSchedules cs in res.CoreSchedules)
                    {
                        if (cs.IdSchedule == idSchedule)
                        {
                            itemExists = true;
                            cs.Employees.AddRange(changedEmployees);
                            break;
                        }
                    }

                    if (!itemExists)
                    {
                        // Otherwise a new group is built exactly as in the first pass, with the
                        // changed employees as its members.
                        idCoreSchedulesCount++;
                        var cs = new CoreSchedules(idCoreSchedulesCount, res.Date, idSchedule, changedEmployees);
                        DataTable dt = _logic.DbMethods.GetSchedule(idSchedule);
                        if (dt != null)
                        {
                            if (dt.Rows.Count > 0)
                            {
                                cs.Schedule = dt;
                                cs.Breaks = _logic.DbMethods.getSchedulesBreaks(idSchedule);
                                var operations = new ArrayList();
                                if (Convert.ToBoolean(dt.Rows[0]["isento"]) == false)
                                {
                                    //get entry hour
                                    DateTime entryHour = Convert.ToDateTime(dt.Rows[0]["entryHour"]);
                                    DateTime entryHrC = new DateTime(res.Date.Year, res.Date.Month, res.Date.Day, entryHour.Hour, entryHour.Minute, entryHour.Second);
                                    operations.Add(new CoreOperations(entryHrC, 0, idCoreSchedulesCount) { Alarm = true });

                                    //get start entry Hour
                                    DateTime startEntryHour = Convert.ToDateTime(dt.Rows[0]["startEntryHour"]);
                                    DateTime startEntryHourC = entryHrC;
                                    startEntryHourC = startEntryHourC.AddHours(-startEntryHour.Hour);
                                    startEntryHourC = startEntryHourC.AddMinutes(-startEntryHour.Minute);
                                    startEntryHourC = startEntryHourC.AddSeconds(-startEntryHour.Second);
                                    operations.Add(new CoreOperations(startEntryHourC, 3, idCoreSchedulesCount));

                                    //get stop entry hour
                                    DateTime stopEntryHour = Convert.ToDateTime(dt.Rows[0]["stopEntryHour"]);
                                    DateTime stopEntryHourC = entryHrC;
                                    stopEntryHourC = stopEntryHourC.AddHours(stopEntryHour.Hour);
                                    stopEntryHourC = stopEntryHourC.AddMinutes(stopEntryHour.Minute);
                                    stopEntryHourC = stopEntryHourC.AddSeconds(stopEntryHour.Second);
                                    // The stop-entry operation here carries the changed-employee
                                    // list.
                                    operations.Add(new CoreOperations(stopEntryHourC, 1, idCoreSchedulesCount) { Employees = changedEmployees });

                                    //get exit Hour
                                    DateTime exitHour = Convert.ToDateTime(dt.Rows[0]["exitHour"]);
                                    DateTime exitHourC = new DateTime(res.Date.Year, res.Date.Month, res.Date.Day, exitHour.Hour, exitHour.Minute, exitHour.Second);
                                    operations.Add(new CoreOperations(exitHourC, 0, idCoreSchedulesCount) { Alarm = true });

                                    //get start exit Hour
                                    DateTime startExitHour = Convert.ToDateTime(dt.Rows[0]["startExitHour"]);
                                    DateTime startExitHourC = exitHourC;
                                    startExitHourC = startExitHourC.AddHours(-startExitHour.Hour);
                                    startExitHourC = startExitHourC.AddMinutes(-startExitHour.Minute);
                                    startExitHourC = startExitHourC.AddSeconds(-startExitHour.Second);
                                    operations.Add(new CoreOperations(startExitHourC, 0, idCoreSchedulesCount));

                                    //get end exit Hour
                                    DateTime stopExitHour = Convert.ToDateTime(dt.Rows[0]["stopExitHour"]);
                                    DateTime stopExitHourC = exitHourC;
                                    stopExitHourC = stopExitHourC.AddHours(stopExitHour.Hour);
                                    stopExitHourC = stopExitHourC.AddMinutes(stopExitHour.Minute);
                                    stopExitHourC = stopExitHourC.AddSeconds(stopExitHour.Second);
                                    operations.Add(new CoreOperations(stopExitHourC, 2, idCoreSchedulesCount));

                                }
                                cs.Operations = operations;
                            }
                            else
                            {
                                Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID : "") + "ApplicationCore - schedule(" + idSchedule + ") details are removed.");
                            }
                        }
                        else
                        {
                            Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID : "") + "ApplicationCore - Error finding schedule(" + idSchedule + ") details.");
                        }

                        // Added even when the schedule lookup failed, as in the first pass.
                        res.CoreSchedules.Add(cs);


                    }
                }
            }
            // Returns the same DaysInformation that was passed in, now extended with the new
            // groups.
            return res;
        }

        #endregion
        #endregion Class Methods
    }
}
