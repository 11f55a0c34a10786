/*
 * Validates and records employee requests. It checks an absence reason against the vacation
 * balance, the day limits and the contingent quota, and it computes a production index average. It
 * also decides whether a request counts as approved, stores approval and tracking progress, and
 * writes mailbox messages. CheckApprovedOrNot and AddOrUpdateApprovals share the approvals row
 * that GetApprovalsById returns: the first reads its level or count to decide, and the second
 * appends the approver and raises that level or count. CheckTrackingRequests keeps a separate
 * tracking row with semicolon-joined lists of approvers and deleters. Every public method catches
 * exceptions, logs them and returns a fallback value instead of throwing.
 */
using log4net;
using System;
using System.Data;
using Localization = time.track.logic.Resources.Localization;
using time.track.utils;

namespace time.track.logic
{
    public partial class Core
    {

        /// <summary>
        /// Returns "" when the request passes or when the reason is unknown, and the error's message
        /// after a logged error. Otherwise it returns a localized message ending with the employee
        /// number. The checks run in order: vacation balance, minimum days, maximum days, quota. The
        /// first one that fails wins. Passing the quota check also writes the new used value.
        /// </summary>
        public string CheckReasonsContingent(string idEmployee, string emplNumber, string reason, DateTime startDate, DateTime endDate, bool diasSeguidos, bool insert, bool reasonChanged)
        {
            try
            {
                // Looks up the reason's settings row by id. When no row matches, every check is
                // skipped and the method falls through to return "", so an unknown reason passes.
                DataRow[] rowsRease = _logic.Parameters.AllAuxTab.Reasons.Select(string.Format("idReasons = '{0}' ", reason));
                if (rowsRease.Length != 0)
                {
                    // Properties left unset (as on the reasons the system adds) read as 0 and false.
                    int minDuration = Shared.SharedUtils.GetInt(rowsRease[0]["minDuration"], 0);
                    // A zero minDuration or maxDuration switches that limit off in the checks that
                    // follow the day loop.
                    int maxDuration = Shared.SharedUtils.GetInt(rowsRease[0]["maxDuration"], 0);
                    bool adjustFixedPeriod = Shared.SharedUtils.GetBool(rowsRease[0]["adjustFixedPeriod"], false);
                    bool separateFixedPeriod = Shared.SharedUtils.GetBool(rowsRease[0]["separateFixedPeriod"], false);
                    bool discountFromVacations = Shared.SharedUtils.GetBool(rowsRease[0]["discountFromVacations"], false);
                    // needContingent alone gates the quota step at the end. discountFromVacations
                    // gates the vacation balance step, and that step also needs insert.
                    bool needContingent = Shared.SharedUtils.GetBool(rowsRease[0]["needContingent"], false);

                    int days = 0;

                    // numberDaysAbsence is the number of whole days in the span, plus one when the
                    // remainder is 7 hours or more. For example, 1 Mar 09:00 to 3 Mar 18:00 is 2
                    // days 9 hours and counts as 3, while 1 Mar 09:00 to 1 Mar 15:00 is 6 hours
                    // and counts as 0.
                    TimeSpan t = endDate - startDate;
                    int numberDaysAbsence = t.Days;
                    if (t.Hours >= 7)
                        numberDaysAbsence++;

                    // The balance check runs only on insert, so edits of an existing request never
                    // hit it.
                    if (discountFromVacations && insert)
                    {
                        DataTable resumeYear = _logic.DbMethods.GetEmployeeYearVacationsResume(idEmployee, startDate.Year);
                        // When the year summary is missing it is calculated once and read again.
                        // If it is still empty, the balance check is skipped and the request goes
                        // on to the later checks.
                        if (resumeYear.Rows.Count < 1)
                        {
                            //calcular resumo
                            _logic.Core.CalcVacationsResume(idEmployee, startDate.Year);
                            //tentar outra vez
                            resumeYear = _logic.DbMethods.GetEmployeeYearVacationsResume(idEmployee, startDate.Year);
                        }
                        if (resumeYear != null && resumeYear.Rows.Count > 0)
                        {
                            double total = Convert.ToDouble(resumeYear.Rows[0]["total"]);
                            double older = Convert.ToDouble(resumeYear.Rows[0]["older"]);

                            // Carried-over days are counted only when olderApproved is true.
                            if (!Convert.ToBoolean(resumeYear.Rows[0]["olderApproved"]))
                            {
                                older = 0;
                            }

                            double used = Convert.ToDouble(resumeYear.Rows[0]["used"]);

                            // Example: total 22 plus approved older 3 minus used 20 gives a
                            // balance of 5. A span counted as 6 days fails here, and one counted
                            // as 5 passes.
                            double balance = total + older - used;

                            if (numberDaysAbsence > balance)
                            {
                                return Localization.Resx.CannotSelectMoreDaysThanTheDaysYouHaveAvailable + " " + emplNumber + "!";
                            }
                        }
                    }

                    double totalHours = 0;
                    // The loop steps one full day at a time from startDate's time of day, so the
                    // last date is visited only if that time is not later than endDate. For
                    // example, 1 Mar 14:00 to 3 Mar 10:00 visits 1 and 2 March but not 3 March.
                    DateTime dtP = startDate;
                    TimeSpan sevenHours = new TimeSpan(7, 0, 0);
                    while (dtP <= endDate)
                    {
                        // A schedule is built for each visited day. Days without a schedule are
                        // skipped unless diasSeguidos is set, in which case every calendar day
                        // counts.
                        Schedules s = new Schedules(_logic, idEmployee, dtP, true, false, false, false);
                        if (s.EmployeeHasSchedule || diasSeguidos)
                        {
                            // When VerifyHolidays returns true for the day and diasSeguidos is
                            // false, the day is skipped and not counted.
                            if (VerifyHolidays(dtP, idEmployee) && !diasSeguidos)
                            {
                                dtP = dtP.AddDays(1);
                                continue;
                            }

                            // days counts only the visited days that pass the schedule and holiday
                            // filters. It feeds the min and max checks and the day-based quota.
                            days++;

                            // start and stop reset to the full request bounds on every day, so a
                            // clamp applied on one day does not carry into the next.
                            DateTime start = startDate;
                            DateTime stop = endDate;

                            // With adjustFixedPeriod, the bounds are narrowed to the schedule's
                            // fixed period. When both fixed blocks exist, the period runs from the
                            // first block's start to the second block's stop; otherwise it is the
                            // single block that exists.
                            if (adjustFixedPeriod)
                            {
                                //to limit when part of the absence is presence and part is absence
                                if (s.Fixed1 && s.Fixed2)
                                {
                                    // Clamping only narrows the bounds: a start earlier than the
                                    // fixed start moves up to it, and a stop later than the fixed
                                    // stop moves down to it.
                                    if (start < s.FixedStart1Date)
                                    {
                                        start = s.FixedStart1Date;
                                    }
                                    if (stop > s.FixedStop2Date)
                                    {
                                        stop = s.FixedStop2Date;
                                    }
                                }
                                else if (s.Fixed1)
                                {
                                    if (start < s.FixedStart1Date)
                                    {
                                        start = s.FixedStart1Date;
                                    }
                                    if (stop > s.FixedStop1Date)
                                    {
                                        stop = s.FixedStop1Date;
                                    }
                                }
                                else if (s.Fixed2)
                                {
                                    if (start < s.FixedStart2Date)
                                    {
                                        start = s.FixedStart2Date;
                                    }
                                    if (stop > s.FixedStop2Date)
                                    {
                                        stop = s.FixedStop2Date;
                                    }
                                }
                            }
                            TimeSpan tsNegative = new TimeSpan(0, 0, 0, 0);
                            // For a span counted as more than one day, CalculateAbsenceTime always
                            // supplies that day's time. For a span counted as 0 or 1 day with
                            // diasSeguidos set, a flat seven hours is used instead.
                            if (numberDaysAbsence > 1)
                                tsNegative = CalculateAbsenceTime(s, dtP, start, stop, TimeSpan.FromSeconds(0));
                            else
                            {
                                if (!diasSeguidos)
                                    tsNegative = CalculateAbsenceTime(s, dtP, start, stop, TimeSpan.FromSeconds(0));
                                else
                                    tsNegative = sevenHours;
                            }
                            // Whole days are removed from the day's result, so each visited day
                            // adds less than 24 hours. For example, 1 day 3 hours becomes 3 hours.
                            if (tsNegative.Days >= 1)
                            {
                                tsNegative = tsNegative.Subtract(new TimeSpan(tsNegative.Days, 0, 0, 0));
                            }
                            totalHours += tsNegative.TotalHours;
                        }
                        dtP = dtP.AddDays(1);
                    }
                    // Rounding to two decimals happens once, after the loop, before totalHours is
                    // compared with hour-based quotas.
                    totalHours = Math.Round(totalHours, 2);

                    // Example: minDuration 2 with one counted day fails here. maxDuration 5 with
                    // six counted days fails at the next check.
                    if (minDuration != 0 && days < minDuration)
                    {
                        return Localization.Resx.NotHaveTheMinimumNumberOfDaysSelectedToUseThisAbsence + " " + emplNumber + "!";
                    }
                    if (maxDuration != 0 && days > maxDuration)
                    {
                        return Localization.Resx.HaveSelectedMoreDaysThanAllowedToBeAbleToUseThisAbsenceReason + " " + emplNumber + "!";
                    }
                    if (needContingent)
                    {
                        // Quota is consumed on insert, or on an edit only when the reason changed.
                        // An edit that keeps the reason does not consume quota again.
                        if (insert || (!insert && reasonChanged))
                        {
                            // The employee's contingent is recalculated for the start date before
                            // its values are read below.
                            CalcEmployeeContingent(idEmployee, null, startDate);

                            bool foundReasonData = false;
                            bool updateContingentData = false;
                            DataTable contingentData = _logic.DbMethods.getEmployeeContingentValuesByDate(idEmployee, startDate);
                            DataTable reasonContingentData = _logic.DbMethods.getReasonsContingent(reason);
                            // Contingents linked to the reason are tried in the order the query
                            // returns them. The first value row with room gets the new used
                            // amount, and both loops stop.
                            foreach (DataRow rowRC in reasonContingentData.Rows)
                            {
                                DataRow[] foundRows = contingentData.Select(string.Format("idContingent = '{0}' ", rowRC["idContingent"]));
                                if (foundRows.Length != 0) // encontrou
                                {
                                    foundReasonData = true;
                                    foreach (DataRow row in foundRows)
                                    {
                                        int balance, used;

                                        // A daysOrHours of "1" compares counted days against
                                        // balanceDays. Any other value compares totalHours against
                                        // balanceHours.
                                        if (row["daysOrHours"].ToString() == "1")
                                        {
                                            //Dias
                                            balance = Convert.ToInt32(row["balanceDays"]);
                                            used = Convert.ToInt32(row["usedDays"]);

                                            // Example: balanceDays 10, usedDays 7 and 3 counted
                                            // days give 10 <= 10, so the stored used value becomes
                                            // 10. Four counted days would fail this row, and the
                                            // next row would be tried.
                                            if (days + used <= balance)
                                            {
                                                _logic.DbMethods.updateEmployeeContingentValues(row["idEmployeesContingentValues"].ToString(), days + used);
                                                updateContingentData = true;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            //Horas
                                            double balanceH = Convert.ToDouble(row["balanceHours"]);
                                            double usedH = Convert.ToDouble(row["usedHours"]);

                                            // Example: balanceHours 16, usedHours 9.5 and
                                            // totalHours 7 give 16.5 > 16, so this row is passed
                                            // over.
                                            if (totalHours + usedH <= balanceH)
                                            {
                                                _logic.DbMethods.updateEmployeeContingentValues(row["idEmployeesContingentValues"].ToString(), totalHours + usedH);
                                                updateContingentData = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (updateContingentData)
                                        break;
                                }
                            }
                            // When no value row exists for any linked contingent, including when
                            // the reason has no linked contingents, the missing-quota message is
                            // returned. When rows exist but none has room, the no-balance message
                            // is returned.
                            if (!foundReasonData)
                            {
                                return Localization.Resx.DoesNotHaveNecessaryQuotaToUseAbsence + " " + emplNumber + "!";
                            }
                            if (!updateContingentData)
                            {
                                return Localization.Resx.TheEmployeeHasNoBalanceToUseThisAbsence + " " + emplNumber + "!";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A caught error returns its message, so the request does not pass.
                Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + null, ex);
                return ex.Message;
            }
            return "";
        }

        /// <summary>
        /// Returns an index average for the employees and the task management id. Index type 0
        /// returns the stored value as is. Type 1 averages the daily production rows over the
        /// preceding window of days, and type 2 does the same over preceding whole months. Returns
        /// -1 after a logged error, and 0 for an unknown type or when the window has no rows.
        /// </summary>
        public double RecalcTaskManagementProduction(string idEmployees, DateTime startDate, string idTaskManagement, int taskManagementIndexType, double taskManagementIndexValue)
        {
            try
            {
                // A type of -1 means both values are read from the task management record. When
                // that record is missing, both stay 0, and case 0 then returns 0.
                if (taskManagementIndexType == -1)
                {
                    taskManagementIndexType = 0;
                    taskManagementIndexValue = 0;

                    DataTable dtEmployeesTM = _logic.DbMethods.getTaskManagementById(idTaskManagement);
                    if (dtEmployeesTM != null && dtEmployeesTM.Rows.Count > 0)
                    {
                        taskManagementIndexType = Convert.ToInt32(dtEmployeesTM.Rows[0]["taskManagementIndexType"]);
                        taskManagementIndexValue = Convert.ToDouble(dtEmployeesTM.Rows[0]["taskManagementIndexValue"]);
                    }
                }

                // An index row for these employees, when one exists, overrides both values,
                // including values the caller passed in. A failed conversion is logged, and any
                // value assigned before the failure stays.
                DataTable dtEmployeesTMi = _logic.DbMethods.getEmployeesTaskManagementIndexByTaskManagement(idEmployees, idTaskManagement);
                if (dtEmployeesTMi != null && dtEmployeesTMi.Rows.Count > 0)
                {
                    try
                    {
                        taskManagementIndexType = Convert.ToInt32(dtEmployeesTMi.Rows[0]["taskManagementIndexType"]);
                        taskManagementIndexValue = Convert.ToDouble(dtEmployeesTMi.Rows[0]["taskManagementIndexValue"]);
                    }
                    catch (Exception ex)
                    {
                        Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + null, ex);
                    }
                }

                double taskManagementIndexAvg = 0;
                switch (taskManagementIndexType)
                {
                    case 0:
                        taskManagementIndexAvg = taskManagementIndexValue;
                        break;
                    case 1:
                        double countDays = 0;
                        double sumDays = 0;
                        // d is the last second of the day before startDate, and the window starts
                        // at midnight taskManagementIndexValue days before d. For example,
                        // startDate 10 May with value 7 gives 2 May 00:00 to 9 May 23:59:59.
                        DateTime d = startDate.Date.AddSeconds(-1);
                        DataTable dtDays = _logic.DbMethods.getTaskManagementProductionByDateAndIdEmployees(d.AddDays(-taskManagementIndexValue).Date, d, idEmployees);
                        if (dtDays != null && dtDays.Rows.Count > 0)
                        {
                            foreach (DataRow r in dtDays.Rows)
                            {
                                // Each returned row counts once, so the result is the plain mean
                                // of the rows' average column, rounded to two decimals.
                                countDays++;
                                sumDays += Convert.ToDouble(r["average"]);
                            }
                        }
                        if (countDays > 0)
                        {
                            taskManagementIndexAvg = Math.Round(sumDays / countDays, 2);
                        }
                        break;
                    case 2:
                        int countMonths = 0;
                        double sumMonths = 0;
                        DateTime date = startDate.Date;
                        // The window covers whole months before startDate's month, and the cast
                        // truncates the value to an int. For example, startDate 10 May with value
                        // 3 gives 1 Feb 00:00 to 30 Apr 23:59:59.
                        date = date.AddMonths(-(int)taskManagementIndexValue);
                        date = new DateTime(date.Year, date.Month, 1);
                        DataTable dtMonths = _logic.DbMethods.getTaskManagementProductionByDateAndIdEmployees(date, date.AddMonths((int)taskManagementIndexValue).AddSeconds(-1), idEmployees);
                        if (dtMonths != null && dtMonths.Rows.Count > 0)
                        {
                            foreach (DataRow r in dtMonths.Rows)
                            {
                                countMonths++;
                                sumMonths += Convert.ToDouble(r["average"]);
                            }
                        }
                        if (countMonths > 0)
                        {
                            taskManagementIndexAvg = Math.Round(sumMonths / countMonths, 2);
                        }
                        break;
                }

                return taskManagementIndexAvg;
            }
            catch (Exception ex)
            {
                Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + null, ex);
            }
            // Reached only when the outer catch has logged an error.
            return -1;
        }

        /// <summary>
        /// Returns whether the request counts as approved under the current approval settings. It
        /// returns false when an error is caught and logged.
        /// </summary>
        public bool CheckApprovedOrNot(bool onlyIsData, string type, string idGeneral, string idEmployeeMakesRequest, string idEmployeeForWichIsRequest, bool automaticApproval, bool insert, bool isToApprove)
        {
            bool approved = false;
            
            try
            {
                // When employees request for themselves, the result is automaticApproval and no
                // approval settings are read.
                if (idEmployeeForWichIsRequest == idEmployeeMakesRequest)
                {
                    approved = automaticApproval;
                }
                else
                {
                    DataTable dtApprovals = new DataTable();
                    // Existing progress is loaded only for an edit with a real id. On insert, or
                    // when the id is "-1", the empty table means level 0 and count 0.
                    if (!insert && idGeneral != "-1")
                    {
                        dtApprovals = _logic.DbMethods.GetApprovalsById(idGeneral);
                    }
                    // Any type whose required-approval flag is off, and any type string not listed
                    // here, is approved at once by the final else.
                    if (((type == "vacations" && _logic.Parameters.ApprovalVacationsRequired)
                     || (type == "absences" && _logic.Parameters.ApprovalAbsencesRequired)
                     || (type == "moviments" && _logic.Parameters.ApprovalMovimentsRequired)
                     || (type == "extraHours" && _logic.Parameters.ApprovalExtraHoursRequired)
                     || (type == "newEmployee" && _logic.Parameters.ApprovalNewEmployeesRequired)
                     || (type == "editEmployee" && _logic.Parameters.ApprovalEditEmployeesRequired)
                     || (type == "deleteEmployee" && _logic.Parameters.ApprovalDeleteEmployeesRequired)))
                    {
                        // Levels apply only to the four listed types. The employee types, and any
                        // listed type whose level flag is off, fall through to the
                        // number-of-approvals logic.
                        if (_logic.Parameters.ApprovalByLevels)
                        {
                            if ((type == "vacations" && _logic.Parameters.ApprovalByLevelsVacations)
                            || (type == "absences" && _logic.Parameters.ApprovalByLevelsAbsences)
                            || (type == "moviments" && _logic.Parameters.ApprovalByLevelsMoviments)
                            || (type == "extraHours" && _logic.Parameters.ApprovalByLevelsExtraHours))
                            {
                                int levelOfApproval = 0;
                                int toLevel = -1;

                                // For an absence not open to all superior levels, toLevel is the
                                // last entry of customApprovalLevels. For example, "1,3" gives 3,
                                // and an unparsable last entry leaves -1, meaning no cap.
                                if (type == "absences" && idGeneral != "-1")
                                {
                                    DataTable dtTable = _logic.DbMethods.GetAbsence(idGeneral);
                                    if (dtTable != null && dtTable.Rows.Count > 0 && !Convert.ToBoolean(dtTable.Rows[0]["allSuperiorLevels"]))
                                    {
                                        //Entre quais niveis necessita ser aprovado
                                        string[] levels = dtTable.Rows[0]["customApprovalLevels"].ToString().Split(',');
                                        if (levels.Length > 0 && !Int32.TryParse(levels[levels.Length - 1], out toLevel))
                                        {
                                            toLevel = -1;
                                        }
                                    }
                                }

                                if (dtApprovals.Rows.Count > 0)
                                {
                                    levelOfApproval = Convert.ToInt32(dtApprovals.Rows[0]["levelOfApproval"]);
                                }

                                DataTable dtSuperiors = _logic.DbMethods.GetEmployeeSuperior(idEmployeeForWichIsRequest);

                                // When this call is itself an approval, the approver's level in
                                // the superiors table raises the current level if it is higher.
                                // The first matching row wins.
                                if (isToApprove)
                                {
                                    foreach (DataRow r in dtSuperiors.Rows)
                                    {
                                        if (r["idEmployeesSuperior"].ToString() == idEmployeeMakesRequest && levelOfApproval < Convert.ToInt32(r["level"]))
                                        {
                                            levelOfApproval = Convert.ToInt32(r["level"]);
                                            break;
                                        }
                                    }
                                }

                                // The request stays pending while its level is below the level on
                                // the last superiors row and, when toLevel is set, below toLevel.
                                // Example: superiors at levels 1, 2 and 3 with toLevel 2 approve
                                // at level 2, but with no toLevel they need level 3. An employee
                                // with no superiors is approved.
                                if ((dtSuperiors.Rows.Count > 0 && levelOfApproval < Convert.ToInt32(dtSuperiors.Rows[dtSuperiors.Rows.Count - 1]["level"])) && (toLevel <= -1 || levelOfApproval < toLevel))//Se não tiver chegado ao nivel máximo
                                {
                                    //Aguardar que o nivel máximo aprove
                                    approved = false;
                                }
                                else
                                {
                                    approved = true; //Quando atingir o nivel máximo - aprovado
                                }
                                // Returning here means the number-of-approvals branch never runs
                                // for types that use levels.
                                return approved;
                            }
                        }

                        if (_logic.Parameters.RequiredNumberOfApprovals)
                        {
                            int numberOfApprovals = _logic.Parameters.NumberOfApprovals;

                            // A positive numberOfApprovalsRequired on the absence record replaces
                            // the global count for that absence.
                            if (type == "absences" && idGeneral != "-1")
                            {
                                DataTable dtTable = _logic.DbMethods.GetAbsence(idGeneral);
                                if (dtTable != null && dtTable.Rows.Count > 0 && Int32.TryParse(dtTable.Rows[0]["numberOfApprovalsRequired"].ToString(), out int numberFromTable) && (numberFromTable > 0))
                                {
                                    numberOfApprovals = numberFromTable;
                                }
                            }

                            //Quantidade de pedidos necessários numero de aprovações
                            int approvedCounter = 0;

                            // The approval in progress counts before it is stored. For example,
                            // with 2 required, 1 stored and isToApprove, the counter reaches 2 and
                            // the request is approved.
                            if (isToApprove)
                            {
                                approvedCounter = 1;
                            }

                            if (dtApprovals.Rows.Count > 0)
                            {
                                approvedCounter += Convert.ToInt32(dtApprovals.Rows[0]["numberOfApprovals"]);
                            }
                            if (approvedCounter >= numberOfApprovals)
                            {
                                approved = true;
                            }
                        }
                        else
                        {
                            //No 1st nao necessitam aprovação
                            approved = true;
                        }
                    }
                    else
                    {
                        approved = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + null, ex);
            }

            return approved;
        }

        /// <summary>
        /// Creates or updates the approvals row for idGeneral. Returns -2 when the row's approver
        /// list text already contains this employee id, and 1 in every other case, including after
        /// a logged error.
        /// </summary>
        public int AddOrUpdateApprovals(string type, string idGeneral, string idEmployeeMakesRequest, string idEmployeeForWichIsRequest, bool approved, bool isToApprove)
        {
            try
            {
                string list = "", idApprovals = "";
                int numberOfApprovals = 0, levelOfApproval = 0;

                DataTable dtApprovals = _logic.DbMethods.GetApprovalsById(idGeneral);
                if (dtApprovals != null && dtApprovals.Rows.Count > 0)
                {
                    DataRow r = dtApprovals.Rows[0];
                    idApprovals = r["idApprovals"].ToString();
                    list = r["idEmployeesWhoApproved"].ToString();
                    numberOfApprovals = Convert.ToInt32(r["numberOfApprovals"]);
                    levelOfApproval = Convert.ToInt32(r["levelOfApproval"]);

                    // The test is a substring match on the whole semicolon-joined list text.
                    if (list.Contains(idEmployeeMakesRequest))
                    {
                        //Pedido já foi aceite/rejeitado por esse supervisor
                        return -2;
                    }

                    // On an existing row, a call that is not an approval writes nothing.
                    if (isToApprove)
                    {
                        UpdateApproval(ref list, idEmployeeMakesRequest, ref numberOfApprovals, ref levelOfApproval, type, idEmployeeForWichIsRequest, approved, idGeneral);
                        _logic.DbMethods.UpdateApprovals(idApprovals, list, numberOfApprovals, levelOfApproval, approved);
                    }
                }
                else
                {
                    // A new row either records the first approver, or, for a non-approval absence
                    // call under levels, sets its starting level without an approver.
                    if (isToApprove)
                    {
                        UpdateApproval(ref list, idEmployeeMakesRequest, ref numberOfApprovals, ref levelOfApproval, type, idEmployeeForWichIsRequest, approved, idGeneral);
                    }
                    else
                    {
                        if (_logic.Parameters.ApprovalByLevels && type == "absences" && _logic.Parameters.ApprovalByLevelsAbsences)
                        {
                            AdjustLevelOfApproval(type, idGeneral, ref levelOfApproval, approved);
                        }
                    }

                    // The row is added even when the list is empty and both counters are 0.
                    _logic.DbMethods.AddApprovals(type, idGeneral, list, numberOfApprovals, levelOfApproval, approved);
                }
            }
            catch (Exception ex)
            {
                Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + null, ex);
            }

            return 1;
        }

        /// <summary>
        /// Appends the approver to the semicolon-joined list, then either raises the level (levels
        /// mode) or adds one to the count (number mode). Neither changes when both modes are off.
        /// Passing false keeps number mode from being treated as levels mode here.
        /// </summary>
        private void UpdateApproval(ref string listIdEmployees, string idEmployeeMakesRequest, ref int numberOfApprovals, ref int levelOfApproval, string type, string idEmployeeForWichIsRequest, bool approved, string idGeneral)
        {
            if (!string.IsNullOrEmpty(listIdEmployees)) listIdEmployees += ";";
            listIdEmployees += idEmployeeMakesRequest;

            if (IsApprovalByLevelsRequired(type, false))
            {
                AdjustLevelOfApproval(type, idGeneral, ref levelOfApproval, approved, idEmployeeMakesRequest, idEmployeeForWichIsRequest);
            }
            else if (_logic.Parameters.RequiredNumberOfApprovals) //By one or by number of approvals
            {
                numberOfApprovals++;
            }
        }

        /// <summary>
        /// True when levels apply to one of the four listed types. It is also true when
        /// byNumberOfApprovals is set and number mode is on, so the tracking code lets several
        /// approvers through in either mode.
        /// </summary>
        private bool IsApprovalByLevelsRequired(string type, bool byNumberOfApprovals)
        {
            return (_logic.Parameters.ApprovalByLevels && (
                type == "vacations" && _logic.Parameters.ApprovalByLevelsVacations
                || type == "absences" && _logic.Parameters.ApprovalByLevelsAbsences
                || type == "moviments" && _logic.Parameters.ApprovalByLevelsMoviments
                || type == "extraHours" && _logic.Parameters.ApprovalByLevelsExtraHours))
                || (byNumberOfApprovals && _logic.Parameters.RequiredNumberOfApprovals);
        }

        /// <summary>
        /// First raises the level to the approver's superior level, but only when both employee ids
        /// are given. Then, for a not-approved absence with custom levels, it skips ahead to listed
        /// levels.
        /// </summary>
        private void AdjustLevelOfApproval(string type, string idGeneral, ref int levelOfApproval, bool approved, string idEmployeeMakesRequest = null, string idEmployeeForWichIsRequest = null)
        {
            if (!string.IsNullOrEmpty(idEmployeeMakesRequest) && !string.IsNullOrEmpty(idEmployeeForWichIsRequest))
            {
                DataTable dtEmpSup = _logic.DbMethods.GetEmployeeSuperior(idEmployeeForWichIsRequest);
                foreach (DataRow r in dtEmpSup.Rows)
                {
                    if (r["idEmployeesSuperior"].ToString() == idEmployeeMakesRequest && levelOfApproval < Convert.ToInt32(r["level"]))
                    {
                        levelOfApproval = Convert.ToInt32(r["level"]);
                        break;
                    }
                }
            }

            // The level steps up until the text of level + 1 appears in customApprovalLevels,
            // stopping at 20. For example, level 0 with "2,4" stops at 1, because 2 is the next
            // listed level.
            if (type == "absences" && idGeneral != "-1" && !approved)
            {
                DataTable dtTable = _logic.DbMethods.GetAbsence(idGeneral);
                if (dtTable != null && dtTable.Rows.Count > 0 && !Convert.ToBoolean(dtTable.Rows[0]["allSuperiorLevels"]))
                {
                    string columnValue = dtTable.Rows[0]["customApprovalLevels"].ToString();
                    while (!columnValue.Contains((levelOfApproval + 1).ToString()) && levelOfApproval < 20)
                        levelOfApproval++;
                }
            }
        }

        public void CheckTrackingRequests(string idGeneral, string type, string idEmployee, bool approved, bool delete, string idEmployeeApproveReject = "")
        {
            try
            {
                // An empty or null approver id falls back to the authenticated user's employee id.
                idEmployeeApproveReject = string.IsNullOrEmpty(idEmployeeApproveReject) ? _logic.Parameters.UserAutentication.IdEmployee : idEmployeeApproveReject;
                DataTable dt = _logic.DbMethods.getTrackingRequestsByIdGeneral(idGeneral);
                if (dt != null && dt.Rows.Count > 0)
                {
                    string idTrackingRequests = dt.Rows[0]["idTrackingRequests"].ToString();
                    string listEmployeesApproved = dt.Rows[0]["idEmployeesApprovedRejected"].ToString();
                    string listEmployeesDeleted = dt.Rows[0]["idEmployeesDeleted"].ToString();

                    // With neither flag set, an existing tracking row is left unchanged.
                    if (approved | delete)
                    {
                        UpdateApprovalAndDeletion(type, approved, delete, idEmployeeApproveReject, idTrackingRequests, ref listEmployeesApproved, ref listEmployeesDeleted);
                    }
                }
                else
                {
                    // A missing tracking row is created first, and then its initial approved or
                    // deleted state is written.
                    string idTrackingRequests = _logic.DbMethods.addTrackingRequests(type, idGeneral, idEmployee, DateTime.Now, idEmployeeApproveReject);
                    HandleNewTrackingRequest(idTrackingRequests, approved, delete, idEmployeeApproveReject);
                }
            }
            catch (Exception ex)
            {
                Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + null, ex);
            }
        }

        /// <summary>
        /// In multi-approver mode, each id not already in the list text is appended. Otherwise only
        /// the first approver and the first deleter are recorded, and later ones are ignored.
        /// </summary>
        private void UpdateApprovalAndDeletion(string type, bool approved, bool delete, string idEmployeeApproveReject, string idTrackingRequests, ref string listEmployeesApproved, ref string listEmployeesDeleted)
        {
            if (IsApprovalByLevelsRequired(type, true))
            {
                if (approved && !listEmployeesApproved.Contains(idEmployeeApproveReject))
                {
                    UpdateListAndDb(ref listEmployeesApproved, idEmployeeApproveReject, idTrackingRequests, approved, true);
                }
                if (delete && !listEmployeesDeleted.Contains(idEmployeeApproveReject))
                {
                    UpdateListAndDb(ref listEmployeesDeleted, idEmployeeApproveReject, idTrackingRequests, delete, false);
                }
            }
            else
            {
                if (approved && string.IsNullOrEmpty(listEmployeesApproved))
                {
                    UpdateListAndDb(ref listEmployeesApproved, idEmployeeApproveReject, idTrackingRequests, approved, true);
                }
                if (delete && string.IsNullOrEmpty(listEmployeesDeleted))
                {
                    UpdateListAndDb(ref listEmployeesDeleted, idEmployeeApproveReject, idTrackingRequests, delete, false);
                }
            }
        }

        /// <summary>
        /// On a new row, approved writes "true" with the approver's id. delete writes approved
        /// "false" and then deleted "true", so when both flags are set the row ends up deleted and
        /// not approved.
        /// </summary>
        private void HandleNewTrackingRequest(string idTrackingRequests, bool approved, bool delete, string idEmployeeApproveReject)
        {
            if (approved)
            {
                _logic.DbMethods.updateTrackingRequestsApproved(idTrackingRequests, "true", idEmployeeApproveReject, DateTime.Now);
            }
            if (delete)
            {
                _logic.DbMethods.updateTrackingRequestsApproved(idTrackingRequests, "false", idEmployeeApproveReject, DateTime.Now);
                _logic.DbMethods.updateTrackingRequestsDeleted(idTrackingRequests, "true", idEmployeeApproveReject, DateTime.Now);
            }
        }

        /// <summary>
        /// Appends the id to the semicolon-joined list, then writes the status from bool.ToString,
        /// which gives "True" or "False", together with the whole list and the current time.
        /// </summary>
        private void UpdateListAndDb(ref string list, string idEmployeeApproveReject, string idTrackingRequests, bool status, bool isApproval)
        {
            if (!string.IsNullOrEmpty(list)) list += ";";
            list += idEmployeeApproveReject;

            if (isApproval)
            {
                _logic.DbMethods.updateTrackingRequestsApproved(idTrackingRequests, status.ToString(), list, DateTime.Now);
            }
            else
            {
                _logic.DbMethods.updateTrackingRequestsDeleted(idTrackingRequests, status.ToString(), list, DateTime.Now);
            }
        }

        /// <summary>
        /// Writes one mailbox entry chosen by the alert type id. The first id group builds a
        /// message from a type word, the status text and the date, with the flag false. The second
        /// group, the single id and "employees" look up the employee and put the name and number in
        /// the message, with the flag true. They write nothing when the employee is not found. An
        /// alert type id that matches no branch writes nothing.
        /// </summary>
        public void MailBox(string idEmployee, string idAlertsType, DateTime occurrenceDate, string strApprovedDeleted)
        {
            try
            {
                if (idAlertsType == "b73c72d0-0f94-44cd-8a1c-74c43cf1f3fc" || idAlertsType == "9b2888f4-b719-4c9c-9201-3964eab4e3e6" || idAlertsType == "48dedf33-5a46-4842-a112-01c15a3f46bb")
                {
                    //Request Absence or Moviments or Vacations
                    string type = "ausência/movimento/férias";
                    if (idAlertsType == "b73c72d0-0f94-44cd-8a1c-74c43cf1f3fc")
                    {
                        type = "ausência";
                    }
                    else if (idAlertsType == "9b2888f4-b719-4c9c-9201-3964eab4e3e6")
                    {
                        type = "movimento";
                    }
                    else if (idAlertsType == "48dedf33-5a46-4842-a112-01c15a3f46bb")
                    {
                        type = "férias";
                    }
                    // strApprovedDeleted is inserted as the status word here, while the
                    // "employees" branch uses it for the description of the changed data.
                    string message = string.Format("O seu pedido de {0} foi {1} no dia {2}", type, strApprovedDeleted, Utils.DateTimeToString(occurrenceDate));
                    _logic.DbMethods.AddMailBox(idEmployee, idAlertsType, occurrenceDate, message, false);
                }
                else if (idAlertsType == "c843159b-7162-46b3-93fa-6620b5e95190" || idAlertsType == "6534b33a-e945-432a-90fa-645669c3eb03" || idAlertsType == "520c60be-a294-4a5d-a37a-e2b20fafb567")
                {
                    //Delete Absence or Moviments or Vacations
                    DataTable dt = _logic.DbMethods.getEmployee(idEmployee, false);
                    // A missing employee row means no message is written for this group.
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        string type = "ausência/movimento/férias";
                        if (idAlertsType == "c843159b-7162-46b3-93fa-6620b5e95190")
                        {
                            type = "ausência";
                        }
                        else if (idAlertsType == "6534b33a-e945-432a-90fa-645669c3eb03")
                        {
                            type = "movimento";
                        }
                        else if (idAlertsType == "520c60be-a294-4a5d-a37a-e2b20fafb567")
                        {
                            type = "férias";
                        }
                        string message = string.Format("O funcionário {0}, com o número {1} submeteu um pedido de {2} na data {3}", dt.Rows[0]["name"].ToString(), dt.Rows[0]["number"].ToString(), type, Utils.DateTimeToString(occurrenceDate));
                        _logic.DbMethods.AddMailBox(idEmployee, idAlertsType, occurrenceDate, message, true);
                    }
                }
                else if (idAlertsType == "08d8268f-7d1f-4cc5-9380-0238302a9f21")
                {
                    //Delete day vacations
                    DataTable dt = _logic.DbMethods.getEmployee(idEmployee, false);
                    // This branch always uses the same fixed type word and takes no input from
                    // strApprovedDeleted.
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        string t = "férias";
                        string message = string.Format("O funcionário {0}, com o número {1} desmarcou um dia de {2} na data {3}", dt.Rows[0]["name"].ToString(), dt.Rows[0]["number"].ToString(), t, Utils.DateTimeToString(occurrenceDate));
                        _logic.DbMethods.AddMailBox(idEmployee, idAlertsType, occurrenceDate, message, true);
                    }
                }
                else if (idAlertsType == "employees")
                {
                    DataTable dt = _logic.DbMethods.getEmployee(idEmployee, false);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        string message = string.Format("O funcionário {0}, com o número {1} submeteu um pedido de alteração de dados ({2}) na data {3}", dt.Rows[0]["name"].ToString(), dt.Rows[0]["number"].ToString(), strApprovedDeleted, Utils.DateTimeToString(occurrenceDate));
                        _logic.DbMethods.AddMailBox(idEmployee, idAlertsType, occurrenceDate, message, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so a failure to write the mailbox entry is not reported
                // to the caller.
                Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + null, ex);
            }
        }
    }
}
