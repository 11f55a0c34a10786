/*
 * Turns clock readings into stored movement records and decides how each one counts. A reading
 * whose number matches a task code can re-tag a recent movement. Task readings get a movement type
 * from their work code and from the employee's previous movement, and are then written through
 * AddMovement or UpdateMovement. AddMovement is the shared writer. It rejects duplicates, may open
 * an automatic absence request for a late first entry or an early last exit, and decides from the
 * device and nearby movements whether the record counts for time, access or both. It then marks
 * the record inactive if approval is required outside the schedule window and inserts it through
 * DbMethods. Most log lines here are prefixed with the account id when that id is non-empty.
 */
using log4net;
using Microsoft.ApplicationBlocks.Data;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Mail;
using System.Security.Cryptography;
using time.track.logic.Util;
using time.track.utils;
using static time.track.utils.Shared;

namespace time.track.logic
{
    public partial class Core
    {



        /// <summary>
        /// Check if employee number is a work code, if verifcation step is yes
        /// </summary>
        /// <param name="enrollNumber"></param>
        /// <param name="movementDate"></param>
        private bool CheckIfTaskAsEmployee(string enrollNumber, DateTime movementDate)
        {
            // The enroll number is tried as a task code only when tasks are exported as employees;
            // otherwise control falls straight to the warning below and the method returns false.
            if (_logic.Parameters.TasksAreExportedAsEmployees)
            {
                //Check if work code exists among tasks
                var dtTask = _logic.DbMethods.getTaskManagementByCode(enrollNumber);
                if (dtTask != null && dtTask.Rows.Count > 0)
                {
                    //If work code exists then check if last movement is exterior work entry /exit and update moviment work code
                    var dtMove = _logic.DbMethods.GetLastMovimentsExclusiveOfTaskdevices(1, movementDate.AddSeconds(-_logic.Parameters.ToleranceForAssigningTasksToEmployees), movementDate);
                    // The work-code update runs only when a movement was found, and a negative
                    // result from it stops the re-processing and leads to the false return.
                    if (dtMove != null && dtMove.Rows.Count > 0 &&
                        _logic.DbMethods.updateMovimentWorkCode(dtMove.Rows[0]["idMoviments"].ToString(), enrollNumber) >= 0)
                    {
                        // Feeds the found movement back through NewMoviment with its own device,
                        // date, number, employee id and name, now passing the enroll number as the
                        // work code.
                        NewMoviment(dtMove.Rows[0]["device"].ToString(), 0, Convert.ToDateTime(dtMove.Rows[0]["date"]), Convert.ToInt32(dtMove.Rows[0]["number"]), 0, false, enrollNumber, true, -1, dtMove.Rows[0]["idEmployees"].ToString(), dtMove.Rows[0]["name"].ToString());
                        Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "Moviment from employee " + dtMove.Rows[0]["number"] + " updated to WorkCode " + enrollNumber + " on date " + dtMove.Rows[0]["date"]);

                        return true;
                    }
                }
            }
            // Reached whenever nothing was re-tagged, which includes the parameter being off, the
            // code not being a task, or no recent movement; logged at warning level (type 1).
            AddLogInformation("Error selecting employee id from database in enrollNumber: " + enrollNumber, 1);
            return false;
        }

        /// <summary>
        /// Processa uma Movimento de acesso como se fosse de uma tarefa
        /// </summary>
        public bool ProcessTimeMovementsClassifiedWithWorkCode(string enrollNumber, string workCode, bool update, DateTime movementDate, string idEmployees, string nameEmployee, Schedules schedule, string idDevice, int tnaEvent)
        {
            Log.Debug("Movement (entry/exit) classified with work code " + enrollNumber);
            string idStoredMove;
            // Only the odd single-digit codes 1, 3, 5, 7 and 9 become ScheduleIN. Every other
            // value, such as "2", "11" or an empty string, falls to ScheduleOUT.
            if (workCode == "1" || workCode == "3" || workCode == "5" || workCode == "7" || workCode == "9") //tarefa inicio
            {
                // With update set, the employee's movement at this date is rewritten through
                // UpdateMovement instead of a new row being inserted.
                if (update)
                {
                    Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "classified with task scheduleIN");
                    idStoredMove = UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, null);
                }
                else
                {
                    Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "classified with task scheduleIN");
                    // No photo and no reason table are passed, so AddMovement skips its automatic
                    // absence step for these movements.
                    idStoredMove = AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " task classified: " + movementDate, workCode, tnaEvent, null);
                }
            }
            else
            {
                if (update)
                {
                    Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "classified with task scheduleOUT");
                    idStoredMove = UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, null);
                }
                else
                {
                    Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "classified with task scheduleOUT");
                    idStoredMove = AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " task classified: " + movementDate, workCode, tnaEvent, null);
                }

            }
            // "-1", "" and "0" are treated as failure. AddMovement returns "-1" for a duplicate or
            // an exception, so those cases return false and nothing is marked.
            if (idStoredMove != "-1" && idStoredMove != "" && idStoredMove != "0")
            {
                // The stored movement is flagged as manually classified only once a real id has
                // come back.
                _logic.DbMethods.updateManualyClassified(idStoredMove);
                return true;
            }

            return false;

        }


        /// <summary>
        /// Processar um acesso como uma tarefa movimento
        /// início ou fim
        /// </summary>
        /// <param name="movementDate"></param>
        public bool ProcessTaskMovement(string idEmployees, string workCode, DateTime movementDate, string idDevice, string nameEmployee, Schedules schedule, int tnaEvent, bool update)
        {

            Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "workCode: " + workCode);

            //get last moviment by employee
            var dtMove = _logic.DbMethods.GetLastMovimentFromDateTimeExteriorWork(1, idEmployees, movementDate);

            if (dtMove.Rows.Count > 0)
            {
                var lastMovDate = Convert.ToDateTime(dtMove.Rows[0]["date"]);
                //De forma a clear o movimento caso seja de um dia anterior
                if (lastMovDate < schedule.StartOfDay || lastMovDate > schedule.EndOfDay)
                {
                    //estava a vir de ontem, nao devia usar o movimento
                    if (movementDate > schedule.StartOfDay)
                    {
                        dtMove.Rows.Clear();
                    }
                }
            }

            //não existe movimento guardado, logo é o primeiro movimento do dia
            if (dtMove.Rows.Count == 0)
            {
                // No usable previous movement means this reading opens the task, using the same
                // type id that every task opening in this method uses.
                if (update)
                {
                    Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "updateMove(schedule.IdSchedules, date, idEmployee, logic.Oids.oidMovimentsTypeTaskStart);");
                    UpdateMovement(movementDate, idEmployees, "84d060d0-e5a8-45f9-b867-5f3553d9418c", schedule, null);
                }
                else
                {
                    Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "workExteriorIN");
                    AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, "84d060d0-e5a8-45f9-b867-5f3553d9418c", idDevice, string.Empty, "Employee -" + nameEmployee + " Work exterior IN on date: " + movementDate, workCode, tnaEvent, null);
                }

                // This method returns true on every path; callers learn nothing about whether the
                // insert or update succeeded.
                return true;
            }
            else
            {

                string movTypeOID = dtMove.Rows[0]["movimentType"].ToString();
                string workCodeLast = dtMove.Rows[0]["workCode"].ToString();

                // Work codes are compared as strings. A reading with the same code as the last
                // movement toggles that task, while a different code switches tasks.
                bool sameTask = workCodeLast == workCode;

                // When the last movement carries either of these two type ids, the task is treated
                // as open. The next reading therefore either closes it (same code) or closes it
                // before opening another one (different code).
                bool stopTask = movTypeOID == "9143b070-d77b-4109-9998-0f3fa0d3e3f6" ||
                movTypeOID == "84d060d0-e5a8-45f9-b867-5f3553d9418c";
                //Mesma tarefa é fecho da tarefa
                if (sameTask)
                {
                    Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + (stopTask ? "task stop" : "task start"));
                    if (update)
                    {
                        // Same code: writes the closing type when the previous task was open;
                        // otherwise it writes the opening type again.
                        UpdateMovement(movementDate, idEmployees, (stopTask ? "414bd01e-d4f4-4873-a2f2-30b748b36440" : "84d060d0-e5a8-45f9-b867-5f3553d9418c"), schedule, null);
                    }
                    else
                    {
                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, (stopTask ? "414bd01e-d4f4-4873-a2f2-30b748b36440" : "84d060d0-e5a8-45f9-b867-5f3553d9418c"), idDevice, string.Empty, "Employee - " + nameEmployee + " Work exterior " + (stopTask ? "OUT" : "IN") + " on date: " + movementDate, workCode, tnaEvent, null);
                    }

                    // When TimeIgnoreTaskMovs is positive, work-code movements in that many
                    // seconds before movementDate are flagged as ignored. For example, 60 and a
                    // reading at 10:00:30 check 09:59:30 to 10:00:30. A single row is left alone;
                    // with two or more, every row found is flagged.
                    if (_logic.Parameters.TimeIgnoreTaskMovs > 0)
                    {
                        var dtMovTask = _logic.DbMethods.GetLastEmployeeMovimentsWorkCodeFrominterval(idEmployees, movementDate.AddSeconds(-_logic.Parameters.TimeIgnoreTaskMovs), movementDate);
                        if (dtMovTask.Rows.Count > 1)
                        {
                            foreach (DataRow drMovIgnore in dtMovTask.Rows)
                            {

                                this._logic.DbMethods.setMovimentIgnored(drMovIgnore["idMoviments"].ToString(), true);

                            }
                        }

                    }

                    return true;
                }
                else
                {
                    //está a fechar a tarefa, tem que gravar um registo de saída com momento um segundo antes da nova tarefa
                    if (stopTask)
                    {
                        // The previous task is closed one second before the new reading so the
                        // close sorts ahead of the new opening. For example, a switch at 10:00:00
                        // writes the close at 09:59:59.
                        DateTime auxMovementDate = movementDate.AddSeconds(-1);
                        // When simultaneous tasks are allowed, the previous task is left open.
                        // Otherwise the close carries the previous work code and is always
                        // inserted with AddMovement, even when update is true.
                        if (_logic.Parameters.AllowMultipleTasksSimultaneously == false)
                        {
                            AddMovement(auxMovementDate, idEmployees, nameEmployee, schedule.IdSchedules, "414bd01e-d4f4-4873-a2f2-30b748b36440", idDevice, string.Empty, "Employee - " + nameEmployee + " Work exterior OUT on date: " + movementDate, workCodeLast, tnaEvent, null);
                        }

                        // Same ignore rule as above, but the window is anchored at the
                        // one-second-earlier close time rather than at movementDate.
                        if (_logic.Parameters.TimeIgnoreTaskMovs > 0)
                        {
                            var dtMovTask = _logic.DbMethods.GetLastEmployeeMovimentsWorkCodeFrominterval(idEmployees, auxMovementDate.AddSeconds(-_logic.Parameters.TimeIgnoreTaskMovs), auxMovementDate);
                            if (dtMovTask.Rows.Count > 1)
                            {
                                foreach (DataRow drMovIgnore in dtMovTask.Rows)
                                {

                                    this._logic.DbMethods.setMovimentIgnored(drMovIgnore["idMoviments"].ToString(), true);

                                }
                            }
                        }
                    }
                    // Whether or not the previous task was closed, the new code is then opened
                    // with the opening type id and its own work code.
                    Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "Task Start");
                    if (update)
                    {
                        UpdateMovement(movementDate, idEmployees, "84d060d0-e5a8-45f9-b867-5f3553d9418c", schedule, null);
                    }
                    else
                    {
                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, "84d060d0-e5a8-45f9-b867-5f3553d9418c", idDevice, string.Empty, "Employee - " + nameEmployee + " Work exterior IN on date: " + movementDate, workCode, tnaEvent, null);
                    }
                    return true;
                }
            }


        }


        /// <summary>
        /// Add logline to the log file
        /// </summary>
        /// <param name="text"></param>
        /// <param name="type"></param>
        public void AddLogInformation(string text, int type = 0)
        {
            // Type 0 logs at Debug, 1 at Warn and 2 at Fatal; any other value, such as 3 or -1,
            // logs at Info.
            switch (type)
            {
                case 0://info
                    Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + text);
                    break;
                case 1://warning
                    Log.Warn((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + text);
                    break;
                case 2://fatal
                    Log.Fatal((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + text);
                    break;
                default:
                    Log.Info((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + text);
                    break;
            }
        }

        /// <summary>
        /// Returns true when date lies within TimeBetweenMovs seconds after the movement in lastMov
        /// or before the employee's next stored movement; both bounds are inclusive.
        /// </summary>
        public bool IgnoreMinInterval(string idEmployee, DateTime date, DataTable lastMov)
        {
            var dtNextMovement = _logic.DbMethods.GetNextMovimentFromDateTime(1, idEmployee, date);
            // Both tables must be non-null. A null next-movement table also skips the check
            // against lastMov, and the method returns false.
            if (lastMov != null
                && dtNextMovement != null)
            {
                if (lastMov.Rows.Count != 0)
                {
                    DateTime lastMovDate = Convert.ToDateTime(lastMov.Rows[0]["date"]);
                    // For example, with TimeBetweenMovs 60 and a last movement at 08:00:00, any
                    // date up to 08:00:60 (08:01:00) is reported as too close.
                    DateTime movPlusInter = lastMovDate.AddSeconds(_logic.Parameters.TimeBetweenMovs);

                    if (date <= movPlusInter)
                    {
                        Log.Debug("ApplicationCore (NewMoviment) - Ignored Moviment - time bettween movs(" + _logic.Parameters.TimeBetweenMovs + ") DateMOV ->" + date.ToString() + " || lastMovDate ->" + lastMovDate.ToString());
                        return true;
                    }
                }
                if (dtNextMovement.Rows.Count != 0)
                {
                    DateTime nextMovDate = Convert.ToDateTime(dtNextMovement.Rows[0]["date"]);
                    // For example, with TimeBetweenMovs 60 and a next movement at 12:00:00, a date
                    // from 11:59:00 onward is reported as too close.
                    DateTime movMinusInter = nextMovDate.AddSeconds(-_logic.Parameters.TimeBetweenMovs);

                    if (date >= movMinusInter)
                    {
                        Log.Debug("ApplicationCore (NewMoviment) - Ignored Moviment Next - time bettween movs(" + _logic.Parameters.TimeBetweenMovs + ") DateMOV ->" + date.ToString() + " || nextMovDate ->" + nextMovDate.ToString());
                        return true;
                    }
                }
            }
            return false;
        }

        //return true if it is duplicated
        public bool IsDuplicatedMoviment(DateTime date, String idEmployee, bool checkAll = true)
        {
            // The employee id "0" never counts as duplicated, and no database lookup is made for
            // it.
            if (idEmployee == "0")
            {
                return false;
            }
            DataTable dtMoviment;
            // checkAll selects GetMovimentInDB, otherwise GetMoviment; any row returned for this
            // employee and date counts as a duplicate.
            if (checkAll)
            {
                dtMoviment = _logic.DbMethods.GetMovimentInDB(idEmployee, date);
            }
            else
            {
                dtMoviment = _logic.DbMethods.GetMoviment(idEmployee, date);
            }
            if (dtMoviment != null && dtMoviment.Rows.Count > 0)
            {
                Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "IsDuplicatedMoviment has return true");
                return true;
            }
            Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "IsDuplicatedMoviment has return false");
            return false;
        }

        /// <summary>
        /// Returns the id produced by addMoviment, or "-1" when the movement is a duplicate or any
        /// exception is thrown along the way.
        /// </summary>
        public string AddMovement(DateTime date, string idEmployee, string employeeName, string idSchedule, string moveType, string idDevice, string photo,
        string infoString, string workCode, int tnaEvent, DataTable dtReason, string justification = "")
        {
            try
            {
                Log.Debug("addMove, date: " + date + ", idEmployee: " + idEmployee + ", employeeName: " + employeeName + ", idSchedule: " + idSchedule + ", moveType: " + moveType +
                                    ", idDevice: " + idDevice + ", photo: " + photo + ", infoString: " + infoString + ", workCode: " + workCode +
                                    ", tnaEvent: " + tnaEvent + ", justification: " + justification);
                // The duplicate check comes first, so a duplicate reading creates no absence
                // request and changes no other movement's time/access marking.
                if (!IsDuplicatedMoviment(date, idEmployee, true))
                {
                    // The absence step needs a work-code movement, a schedule id that is neither
                    // "-1" nor this excluded id, and at least one reason row; only the first row's
                    // idReasons is used.
                    if (SharedUtils.IsWorkCodeMovement(workCode)
                        && idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af" && idSchedule != "-1"
                        && dtReason != null && dtReason.Rows.Count > 0)
                    {
                        Schedules schedules = new Schedules(this._logic, idSchedule);

                        DateTime startOfDay = new DateTime(date.Year, date.Month, date.Day, 00, 00, 00);
                        // The working day starts at HourToChangeDay. For example, 06:30 gives
                        // 06:30 on the movement's day to 06:29:59 the next day. With
                        // StartPreviousDay set, it runs from 06:30 the day before to 06:29:59 on
                        // the movement's day.
                        startOfDay = new DateTime(date.Year, date.Month, date.Day, 00, 00, 00).AddHours(schedules.HourToChangeDay.Hour).AddMinutes(schedules.HourToChangeDay.Minute);
                        if (schedules.StartPreviousDay)
                            startOfDay = startOfDay.AddDays(-1);
                        DateTime endOfDay = startOfDay.AddDays(1).AddSeconds(-1);

                        DateTime startSched = new DateTime(date.Year, date.Month, date.Day, schedules.EntryHour.Hour, schedules.EntryHour.Minute, schedules.EntryHour.Second);
                        DateTime endStartSched = new DateTime(date.Year, date.Month, date.Day, schedules.StartEntryHour.Hour, schedules.StartEntryHour.Minute, schedules.StartEntryHour.Second);
                        DateTime startNoSched = new DateTime(date.Year, date.Month, date.Day, schedules.StopEntryHour.Hour, schedules.StopEntryHour.Minute, schedules.StopEntryHour.Second);
                        DateTime endSched = new DateTime(date.Year, date.Month, date.Day, schedules.ExitHour.Hour, schedules.ExitHour.Minute, schedules.ExitHour.Second);
                        DateTime startEndSched = new DateTime(date.Year, date.Month, date.Day, schedules.StartExitHour.Hour, schedules.StartExitHour.Minute, schedules.StartExitHour.Second);
                        DateTime endNoSched = new DateTime(date.Year, date.Month, date.Day, schedules.StopExitHour.Hour, schedules.StopExitHour.Minute, schedules.StopExitHour.Second);

                        //Novo movimento adicionado, tem de ser verificado se o anteriorfoi de pedido de ausencia
                        if (SharedUtils.IsEntryMovement(moveType, false))
                        {
                            // Looks for movements without a work code from the day's start to one
                            // second before this one; an empty result means this is the employee's
                            // first entry of the working day.
                            DataTable dtResultEntry = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployee, startOfDay, date.AddSeconds(-1), false);
                            if (dtResultEntry != null && dtResultEntry.Rows.Count == 0)
                            {
                                // Only a first entry later than the schedule's entry hour can
                                // create an absence. For example, entry 09:00 and a movement at
                                // 10:15 check absences from 08:50 to 10:25.
                                if (date > startSched)
                                {
                                    //verificar se existe pedido de ausencia/credito registado para o dia

                                    DateTime auxStartSchedEntry = startSched.AddMinutes(-10);
                                    DateTime auxEndSchedEntry = date.AddMinutes(10);

                                    DataTable dtAbsenceEntry = _logic.DbMethods.GetEmployeeDatePeriodAbsencesWithInclude(idEmployee, auxStartSchedEntry, auxEndSchedEntry);
                                    if (dtAbsenceEntry == null || dtAbsenceEntry.Rows.Count == 0)
                                    {
                                        // The absence covering startSched to date is created only
                                        // when CheckReasonsContingent returns an empty string; any
                                        // other result leaves the day without an automatic
                                        // request.
                                        if (CheckReasonsContingent(idEmployee, "", dtReason.Rows[0]["idReasons"].ToString(), startSched, date, false, true, false) == "")
                                        { // se não cria um pedido automático
                                            ProcessAbsencesToDB(idEmployee, startSched, date, dtReason.Rows[0]["idReasons"].ToString(),
                                            "", true, true, "-1", false, "", true, true, out _, "", "");
                                        }
                                    }
                                }
                            }
                        }
                        else if (SharedUtils.IsExitMovement(moveType, false))
                        {
                            // For an exit, the search runs from one second after this movement to
                            // the end of the working day; an empty result means this is the last
                            // exit of the day.
                            DataTable dtResultExit = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployee, date.AddSeconds(1), endOfDay, false);
                            if (dtResultExit != null && dtResultExit.Rows.Count == 0)
                            {
                                // Only an exit before the schedule's exit hour qualifies. For
                                // example, exit hour 18:00 and a movement at 16:40 check absences
                                // from 16:30 to 18:10, and the request would cover 16:40 to 18:00.
                                if (date < endSched)
                                {
                                    //verificar se existe pedido de ausencia/credito registado para o dia

                                    DateTime auxStartSchedEntry = date.AddMinutes(-10);
                                    DateTime auxEndSchedEntry = endSched.AddMinutes(10);

                                    DataTable dtAbsenceExit = _logic.DbMethods.GetEmployeeDatePeriodAbsencesWithInclude(idEmployee, auxStartSchedEntry, auxEndSchedEntry);
                                    if (dtAbsenceExit == null || dtAbsenceExit.Rows.Count == 0)
                                    {

                                        if (CheckReasonsContingent(idEmployee, "", dtReason.Rows[0]["idReasons"].ToString(), date, endSched, false, true, false) == "")
                                        { // se não cria um pedido automático
                                            ProcessAbsencesToDB(idEmployee, date, endSched, dtReason.Rows[0]["idReasons"].ToString(),
                                            "", true, true, "-1", false, "", true, true, out _, "", "");
                                        }
                                    }
                                }
                            }
                        }

                    }

                    // Both flags start true and timeMov starts at 0; the branches below narrow
                    // them.
                    bool isTimeMoviment = true,
                        isAccessMoviment = true,
                        _timeWithAccess = false,
                        isAccess = true, isTime = true;

                    DataTable dtDev = this._logic.DbMethods.getDevicesById(idDevice);
                    // This default type applies when the device is not found, and in that case the
                    // device flags also keep their default of true.
                    string deviceType = "ef7d0dac-8a14-409a-9ea6-55cbafc80aa2";
                    if (dtDev != null && dtDev.Rows.Count > 0)
                    {
                        deviceType = dtDev.Rows[0]["type"].ToString();
                        // A value that cannot be converted leaves the flag at true;
                        // allMovsTimeAndAccess below has no such guard, so a bad value there
                        // reaches the outer catch and the method returns "-1".
                        try { isAccess = Convert.ToBoolean(dtDev.Rows[0]["isAccessDevice"]); }
                        catch { }
                        try { isTime = Convert.ToBoolean(dtDev.Rows[0]["isTimeDevice"]); }
                        catch { }
                        _timeWithAccess = Convert.ToBoolean(dtDev.Rows[0]["allMovsTimeAndAccess"]);
                    }
                    int timeMov = 0;
                    // For the listed device types the event code alone decides, and the
                    // database-driven reclassification below is not applied.
                    if (deviceType == "784a4bb1-4c4b-43e6-8207-e575c8643e46" || deviceType == "f34daccb-5441-495d-a9e5-67ad7234d0d5" ||
                        deviceType == "c0598826-2bcd-49a3-84e3-e143a55d1c3b" || deviceType == "4691422f-76b5-423b-a221-bfbc28aa8830" ||
                        deviceType == "0e0d5693-15e4-41fe-8d58-5fce70077ef5" || deviceType == "8ee29a9c-3c15-434b-a35b-41405b338530" ||
                        deviceType == "fd056a54-eed3-4ea0-97b9-da7e9734b6c9" || deviceType == "8413ca58-45f0-411b-b85b-19c57ab09faf" ||
                        deviceType == "ea4d23bd-b9a6-46c1-ad5e-083a0860bb6a" || deviceType == "4ce6cb71-bf6e-4301-b08b-95d424592084" ||
                        deviceType == "6e18502a-e9b0-4f3d-b271-7c69b9cac668") //Leitor de passagem (atraso)
                    {
                        // For example, tnaEvent -1 gives time and access, 0 or 1 gives time only,
                        // and 4 gives access only unless the device is a time device without
                        // access.
                        if (tnaEvent < 0) //apenas tempo e acesso
                        {
                            isTimeMoviment = true;
                            isAccessMoviment = true;
                        }
                        else if ((tnaEvent == 0 || tnaEvent == 1) || (isTime && !isAccess)) //apenas tempo
                        {
                            isTimeMoviment = true;
                            isAccessMoviment = false;
                        }
                        else
                        {
                            isTimeMoviment = false;
                            isAccessMoviment = true;
                        }
                    }
                    else
                    {
                        // Other devices copy their own flags. Further rules apply only when the
                        // device counts for both time and access.
                        isTimeMoviment = isTime;
                        isAccessMoviment = isAccess;
                        try
                        {
                            if (isTimeMoviment && isAccessMoviment)
                            {
                                if (_logic.Parameters.AccessTimeMovimentWithWorkCode)
                                {
                                    // With AccessTimeMovimentWithWorkCode on, a work code such as
                                    // "2" makes the movement access-only and replaces its type;
                                    // "0", "1", "" and "-1" keep it as a time movement.
                                    if (workCode != "0" && workCode != "1" && workCode != "" && workCode != "-1")
                                    {
                                        isTimeMoviment = false;
                                        moveType = "36fed3ea-aede-4fa4-b826-b2e647d372b4";
                                    }
                                    else
                                    {
                                        isTimeMoviment = true;
                                    }
                                }
                                else
                                {
                                    // When the device records all movements as time and access,
                                    // the movement keeps both flags and this block is skipped.
                                    if (!_timeWithAccess)
                                    {
                                        Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "moviment classified with time and access");
                                        isTimeMoviment = false;
                                        // Day bounds start at midnight and are moved to
                                        // HourToChangeDay only for a real schedule; the excluded
                                        // id and "-1" keep midnight to 23:59:59.
                                        DateTime auxStartOfDay = new DateTime(date.Year, date.Month, date.Day, 00, 00, 00);
                                        DateTime auxEndOfDay;
                                        if (idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af" && idSchedule != "-1")
                                        {
                                            Schedules schedules = new Schedules(this._logic, idSchedule);

                                            auxStartOfDay = new DateTime(date.Year, date.Month, date.Day, 00, 00, 00);
                                            auxStartOfDay = new DateTime(date.Year, date.Month, date.Day, 00, 00, 00).AddHours(schedules.HourToChangeDay.Hour).AddMinutes(schedules.HourToChangeDay.Minute);
                                            if (schedules.StartPreviousDay)
                                                auxStartOfDay = auxStartOfDay.AddDays(-1);
                                        }
                                        auxEndOfDay = auxStartOfDay.AddDays(1).AddSeconds(-1);
                                        // A fixed window around the movement decides. For example,
                                        // TimeBetweenAccessMovs 120 and a movement at 10:00:00
                                        // search 09:58:00 to 10:02:00. Any hits are set to
                                        // access-only and the new one stays access-only; no hits
                                        // make it a time movement, but timeMov remains 0 on this
                                        // path.
                                        if (this._logic.Parameters.TimeBetweenAccessMovs > 0)//Determinar se o movimento é de acesso ou tempo janela fixo
                                        {
                                            Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "TimeBetweenAccessMovs has value:" + this._logic.Parameters.TimeBetweenAccessMovs);
                                            DataTable dtMovBefore = _logic.DbMethods.GetLastEmployeeMovimentsFromintervalAll(idEmployee, date.AddSeconds(-this._logic.Parameters.TimeBetweenAccessMovs), date.AddSeconds(this._logic.Parameters.TimeBetweenAccessMovs), true, date);
                                            if (dtMovBefore != null && dtMovBefore.Rows.Count > 0)
                                            {
                                                Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "Employee has moviments in period of time access. Update moviments to access only");//definir todos os movimentos de tempo vindos do TNA para access , time = 0, timeaccess = 0
                                                foreach (DataRow drMovAccess in dtMovBefore.Rows)
                                                {

                                                    _logic.DbMethods.updateMovimentInsertType(drMovAccess["idMoviments"].ToString(), 0, false, true, "36fed3ea-aede-4fa4-b826-b2e647d372b4");
                                                }
                                            }
                                            else
                                            {
                                                Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "Employee does not have moviments in the selected time, moviment will be time moviment");
                                                isTimeMoviment = true;
                                            }
                                        }
                                        else
                                        {
                                            // Without a fixed window, the whole working day is
                                            // scanned; row 0 is taken as the earliest movement and
                                            // the last row as the latest.
                                            DataTable dtMovBefore = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployee, auxStartOfDay, auxEndOfDay, false);
                                            //Verificar se existe movimentos dentro do horario do turno
                                            if (dtMovBefore.Rows.Count > 0)
                                            {
                                                Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "Employee has moviments in the schedule");

                                                DateTime dateFirstMoviment = Convert.ToDateTime(dtMovBefore.Rows[0]["date"]);
                                                DateTime dateLastMoviment = Convert.ToDateTime(dtMovBefore.Rows[dtMovBefore.Rows.Count - 1]["date"]);

                                                Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "dateFirstMoviment:" + dateFirstMoviment.ToString("yyyy-MM-dd HH:mm:ss"));
                                                Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "dateLastMoviment:" + dateLastMoviment.ToString("yyyy-MM-dd HH:mm:ss"));
                                                Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "date:" + date.ToString("yyyy-MM-dd HH:mm:ss"));

                                                //verificar se tem movimentos antes e depois do movimento atual
                                                if (date < dateFirstMoviment)
                                                {
                                                    Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "Moviment before first moviment, this will be time moviment");
                                                    isTimeMoviment = true;
                                                    timeMov = 1;
                                                    //verificar se primeiro movimento é o unico movimento do dia, se for o caso retirar a marcacao primeiro movimento so tempo//type = 1
                                                    if (dtMovBefore.Rows[0]["insertType"].ToString() == "1" && dateFirstMoviment != dateLastMoviment)
                                                    {
                                                        Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "Update first moviment, remove time moviment");
                                                        _logic.DbMethods.updateMovimentInsertType(dtMovBefore.Rows[0]["idMoviments"].ToString(), 0, false, true, "36fed3ea-aede-4fa4-b826-b2e647d372b4");
                                                    }
                                                }
                                                else if (date > dateLastMoviment)
                                                {
                                                    Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "Moviment after last moviment, this will be time moviment");
                                                    isTimeMoviment = true;
                                                    timeMov = 1;
                                                    //tirar o movimento que está com a tipo time de forma a nao acumular
                                                    if (dtMovBefore.Rows[dtMovBefore.Rows.Count - 1]["insertType"].ToString() == "1" && dateFirstMoviment != dateLastMoviment)
                                                    {
                                                        Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "Update last moviment, remove time moviment");
                                                        _logic.DbMethods.updateMovimentInsertType(dtMovBefore.Rows[dtMovBefore.Rows.Count - 1]["idMoviments"].ToString(), 0, false, true, "36fed3ea-aede-4fa4-b826-b2e647d372b4");
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "Does not exist moviments, this will be time moviment");
                                                isTimeMoviment = true;
                                                timeMov = 1;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception inside the classification is only logged; the flags
                            // keep the values they had at that point and the insert still goes
                            // ahead.
                            Log.Error(ex.Message, ex);
                        }
                    }

           

                    // A movement starts active. The schedule id excluded here skips the approval
                    // check entirely.
                    bool isActive = true;
                    if (idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
                    {
                        // The global parameter can be overridden per employee when
                        // differentParameters is set; if several rows share the name, the last one
                        // wins.
                        bool reqApprovalExceptionalWork = _logic.Parameters.RequiredApprovalMovementsOutsideSchedule;
                        DataTable dtEmployee = _logic.DbMethods.getEmployee(idEmployee, false);
                        if (dtEmployee != null && dtEmployee.Rows.Count > 0
                            && Convert.ToBoolean(dtEmployee.Rows[0]["differentParameters"]))
                        {
                            DataTable dtEmpParams = _logic.DbMethods.GetEmployeesParameters(idEmployee);
                            if (dtEmpParams != null && dtEmpParams.Rows.Count > 0)
                            {
                                for (int i = 0; i < dtEmpParams.Rows.Count; i++)
                                {
                                    if (dtEmpParams.Rows[i]["name"].ToString() == "requiredApprovalMovementsOutsideSchedule")
                                    {
                                        reqApprovalExceptionalWork = _logic.Parameters.ConvertToBolean(dtEmpParams.Rows[i]);
                                    }
                                }
                            }
                        }
                        if (reqApprovalExceptionalWork)
                        {
                            Schedules schedules = new Schedules(this._logic, idSchedule);
                            // Schedules marked Isento skip the window check, so their movements
                            // stay active.
                            if (!schedules.Isento)
                            {
                                DateTime startOfDay = new DateTime(date.Year, date.Month, date.Day, 00, 00, 00);

                                startOfDay = new DateTime(date.Year, date.Month, date.Day, 00, 00, 00);
                                startOfDay = new DateTime(date.Year, date.Month, date.Day, 00, 00, 00).AddHours(schedules.HourToChangeDay.Hour).AddMinutes(schedules.HourToChangeDay.Minute);
                                if (schedules.StartPreviousDay)
                                    startOfDay = startOfDay.AddDays(-1);
                                DateTime endOfDay = startOfDay.AddDays(1).AddSeconds(-1);

                                DateTime startSched = new DateTime(date.Year, date.Month, date.Day, schedules.EntryHour.Hour, schedules.EntryHour.Minute, schedules.EntryHour.Second);
                                // The entry hour is shifted into the working day. For example, a
                                // day starting at 06:00 and an entry hour of 02:00 moves
                                // startSched to 02:00 on the next calendar day.
                                if (startSched < startOfDay)
                                {
                                    startSched = startSched.AddDays(1);
                                }
                                if (startSched > endOfDay)
                                {
                                    startSched = startSched.AddDays(-1);
                                }
                                // StartEntryHour and StopExitHour act as durations here. For
                                // example, entry 09:00 with StartEntryHour 01:00 allows movements
                                // from 08:00, and exit 18:00 with StopExitHour 02:00 allows them
                                // until 20:00; a movement at 20:30 becomes inactive.
                                DateTime endStartSched = startSched.AddHours(-schedules.StartEntryHour.Hour).AddMinutes(-schedules.StartEntryHour.Minute).AddSeconds(-schedules.StartEntryHour.Second);
                                DateTime endSched = new DateTime(date.Year, date.Month, date.Day, schedules.ExitHour.Hour, schedules.ExitHour.Minute, schedules.ExitHour.Second);
                                if (endSched < startOfDay)
                                {
                                    endSched = endSched.AddDays(1);
                                }
                                if (endSched > endOfDay)
                                {
                                    endSched = endSched.AddDays(-1);
                                }
                                DateTime endEndSched = endSched.AddHours(schedules.StopExitHour.Hour).AddMinutes(schedules.StopExitHour.Minute).AddSeconds(schedules.StopExitHour.Second);

                                if (date < endStartSched || date > endEndSched)
                                {
                                    isActive = false;
                                }
                                else if (moveType == MovimentTypes.BreakIN.Identifier || moveType == MovimentTypes.BreakOUT.Identifier)
                                {
                                    bool validBreak = false;
                                    schedules.LoadScheduleBreaks(startOfDay, endOfDay, true);
                                    // One matching break is enough to restore isActive to true.
                                    // With no breaks loaded, the loop does not run and the
                                    // movement stays active.
                                    foreach (Breaks breaks in schedules.BreaksList)
                                    {
                                        if (date < breaks.StartEntryHour || date > breaks.StopExitHour)
                                        {
                                            isActive = false;
                                        }
                                        else
                                        {
                                            validBreak = true;
                                        }
                                    }
                                    if (validBreak && !isActive)
                                    {
                                        isActive = true;
                                    }
                                }
                            }
                        }
                    }

                    // The schedule id is stored as an empty string here, the record is marked
                    // manually classified and not ignored, and the id returned by addMoviment
                    // becomes this method's result.
                    return this._logic.DbMethods.addMoviment(date, //date
                       idEmployee, //idEmployees
                       moveType, //movimentType
                       idDevice, //device
                       photo, //photo
                       _logic.Parameters.UserAutentication.IdUser, //idUser
                       "", //idSchedule
                       workCode, //workCode
                       "", //CCJust
                       "", //LeaveJust
                       isActive, // isActive
                       isTimeMoviment, // isTimeMoviment
                       isAccessMoviment, // isAccessMoviment
                       true, // manuallyClassified
                       timeMov, // time
                       false, // isIgnored
                       "");// idStoredMove

                }
                else
                {
                    return "-1";
                }
            }
            catch (Exception ex)
            {
                // After logging, control falls through to the final "-1", the same value returned
                // for a duplicate.
                Log.Error("Error add moviment: " + ex.Message, ex);
            }

            return "-1";
        }
    }
}
