/*
 * Recalculates and stores an employee's daily summaries, holiday flags and hours-package balances.
 * It reaches the database, global parameters and shared lookup caches only through the Logic
 * instance given to the constructor. RecalcData drives a period recalculation: it builds an id
 * list, deletes derived rows for the period, calls BuildEmployeesDataToWorkResume to chain one
 * Schedules per day for each employee, bulk-loads absences, vacations, movements and work resumes,
 * and hands each employee to RecalcEmployeeData. ResumePackageHoursWeek and
 * ResumePackageHoursMonth compare worked minutes with a schedule's required minutes, write the
 * difference on the period's last day, and then call updateHoursPackageTable to roll the month
 * balance forward. Holiday checks go through VerifyHolidaysWithHalfDay, which reads the Employees
 * and Holidays tables cached in Parameters.AllAuxTab.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Diagnostics;
using static time.track.utils.Shared;

namespace time.track.logic
{
    public partial class Core
    {
        #region Vars

        /// <summary>
        /// Shared context for every method: database access through DbMethods, and global settings
        /// plus cached lookup tables through Parameters. Assigned once by the constructor.
        /// </summary>
        private readonly Logic _logic;

        #endregion


        /// <summary>
        /// Atualizar o Resumo com a informação de Ausencias
        /// </summary>
        /// <param name="idEmployee">Identificador do empregado</param>
        /// <param name="date">Dia a ser viasualizado</param>      
        public void UpdateAbsencesInfo(string idEmployee, DateTime date)
        {
            try
            {
                // Reads the work-resume rows for the single day, from midnight to 23:59:59 of the
                // given date. Only the first returned row is used below, and if no row comes back
                // the method does nothing.
                DataTable dtDay = _logic.DbMethods.GetWorkResume(date.Date, date.Date.AddDays(1).AddSeconds(-1), idEmployee, "", false, false, false, false, false, false);
                if (dtDay != null && dtDay.Rows.Count > 0)
                {
                    // The absence query is bounded by that row's startOfDay and endOfDay rather
                    // than by calendar midnight, and it passes the row's isento flag, so the
                    // absences follow the employee's own working day.
                    DataTable dt = _logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployee, Convert.ToDateTime(dtDay.Rows[0]["startOfDay"]), Convert.ToDateTime(dtDay.Rows[0]["endOfDay"]), date, Convert.ToBoolean(dtDay.Rows[0]["isento"]), false, true);
                    // The same absence table is rendered four times with different flag
                    // combinations. Each string goes to the matching argument of
                    // changeWorkResumeAbsenceInfo, so the order of the flags and the order of the
                    // arguments must stay aligned.
                    string AllAbsenceInfo = Utils.BuildAbsenceInfo(dt);
                    string InitialAbsenceInfo = Utils.BuildAbsenceInfo(dt, true);
                    string usedAbsenceInfo = Utils.BuildAbsenceInfo(dt, false, true);
                    string fullDurationAbsenceInfo = Utils.BuildAbsenceInfo(dt, false, false, true);

                    // Colours default to the ones already stored on the day's summary. They are
                    // replaced by the first absence row's colours when any absence exists, so with
                    // several absences the first row returned decides the display.
                    string backColor = dtDay.Rows[0]["backColor"].ToString();
                    string textColor = dtDay.Rows[0]["textColor"].ToString();

                    if (dt != null && dt.Rows.Count > 0)
                    {
                        backColor = dt.Rows[0]["backColor"].ToString();
                        textColor = dt.Rows[0]["textColor"].ToString();
                    }

                    _logic.DbMethods.changeWorkResumeAbsenceInfo(dtDay.Rows[0]["idWorkResume"].ToString()
                                                                , AllAbsenceInfo
                                                                , InitialAbsenceInfo
                                                                , usedAbsenceInfo
                                                                , fullDurationAbsenceInfo
                                                                , textColor
                                                                , backColor);
                }
            }
            catch (Exception ex)
            {
                // The account id prefixes the log entry only in cloud mode; otherwise the prefix
                // is empty. The error is logged and not rethrown, so the caller is not told that
                // the update failed.
                Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : ""), ex);
            }
        }


        /// <summary>
        /// Obter o dia da semana a ser apresentado na coluna do dia da semana
        /// </summary>
        /// <param name="idEmployees">Identificador do empregado</param>
        /// <param name="date">Data a ser analizada</param>
        /// <returns>Descrição do dia da semana na lingua do computador</returns>
        public string GetDayOfWeek(string idEmployees, DateTime date)
        {
            // When HolidayAsNormalDayIfEmployeeHasSchedule is set, the holiday lookup is skipped
            // by short-circuit and false is passed, so the plain weekday name is produced. The
            // package-hours methods match this string against HourPackageDayToUse with Contains,
            // so both must use the same wording.
            return SharedUtils.GetDayOhWeek(!_logic.Parameters.HolidayAsNormalDayIfEmployeeHasSchedule && VerifyHolidays(date, idEmployees), date);
        }


        /// <summary>
        /// Computes the weekly hours-package balance for the Monday-to-Sunday week that holds date.
        /// Required minutes come from the schedule, minus a share for each day not owed. Worked
        /// minutes come from days whose name is listed in HourPackageDayToUse. A tolerance is taken
        /// off positive results, the balance is written on the week's last day, and the month total
        /// is then rebuilt. Returns true whenever it finishes; exceptions from the database layer
        /// reach the caller.
        /// </summary>
        public bool ResumePackageHoursWeek(string idEmployee, DateTime date, Schedules schedule, bool HoursPackageAutomaticallyApproved, bool HourPackageNeedEmployeeJustification, string HourPackageDayToUse, EmployeeParameters employeeParameters, DataTable dtEmployee)
        {
            // Both bounds start on date's own day: startDate at 00:00:00 and endDate at 23:59:59,
            // so the loops below include the final day.
            DateTime startDate = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
            DateTime endDate = new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);

            // Get Start Date of the week
            switch (date.DayOfWeek)
            {
                // Moves startDate back to Monday and endDate forward to Sunday. For a Wednesday,
                // startDate goes back 2 days and endDate forward 4, giving Monday 00:00:00 to
                // Sunday 23:59:59.
                case DayOfWeek.Monday:
                    startDate = startDate.AddDays(0);
                    endDate = endDate.AddDays(6);
                    break;
                case DayOfWeek.Tuesday:
                    startDate = startDate.AddDays(-1);
                    endDate = endDate.AddDays(5);
                    break;
                case DayOfWeek.Wednesday:
                    startDate = startDate.AddDays(-2);
                    endDate = endDate.AddDays(4);
                    break;
                case DayOfWeek.Thursday:
                    startDate = startDate.AddDays(-3);
                    endDate = endDate.AddDays(3);
                    break;
                case DayOfWeek.Friday:
                    startDate = startDate.AddDays(-4);
                    endDate = endDate.AddDays(2);
                    break;
                case DayOfWeek.Saturday:
                    startDate = startDate.AddDays(-5);
                    endDate = endDate.AddDays(1);
                    break;
                case DayOfWeek.Sunday:
                    startDate = startDate.AddDays(-6);
                    endDate = endDate.AddDays(0);
                    break;
            }

            // MinWeekWorkHours holds a duration as an offset from the base DateTime built here: a
            // value 40 hours past that base gives 40 h. ToleranceWeekIsento keeps only its time of
            // day, so it is read as less than 24 hours.
            TimeSpan totalWeek = schedule.MinWeekWorkHours - new DateTime(2001, 1, 1);
            TimeSpan totalTolerance = schedule.ToleranceWeekIsento.TimeOfDay;

            // Each owed weekday is worth a fifth of the weekly total. For example, 40 h gives 8 h
            // per day, and every excluded day below subtracts that share.
            double hoursForOneDay = totalWeek.TotalHours / 5;
            if (startDate.Month != date.Month)
            {
                // Retirar a partir do primeiro dia do mês os dias que não teve schedule ou que teve horario de isenção em outro mês pois não se pode guardar isso no mês anterior
                while (!HasEmployeeSchedule(idEmployee, startDate, out DataTable dtFlexSchedule, out bool IsLastDay, out bool IsNextDay) && startDate < date)
                {
                    // Only Monday to Friday remove a share; a skipped Saturday or Sunday still
                    // moves startDate forward. Example: if the month starts on a Thursday and the
                    // Monday to Wednesday before it have no schedule, 3 × 8 h are removed from 40
                    // h and counting starts on Thursday. The loop also stops once startDate
                    // reaches date.
                    if (startDate.DayOfWeek == DayOfWeek.Monday || startDate.DayOfWeek == DayOfWeek.Tuesday || startDate.DayOfWeek == DayOfWeek.Wednesday || startDate.DayOfWeek == DayOfWeek.Thursday || startDate.DayOfWeek == DayOfWeek.Friday)
                    {
                        totalWeek = totalWeek.Subtract(TimeSpan.FromHours(hoursForOneDay));
                    }
                    startDate = startDate.AddDays(1);
                }
            }

            // startDate may have moved forward above, so this loop and the work-resume sum both
            // cover only the remaining days up to Sunday.
            for (DateTime iDateTime = startDate; iDateTime < endDate; iDateTime = iDateTime.AddDays(1))
            {
                Schedules schedules = new Schedules(_logic, idEmployee, iDateTime, false, false, true, false);
                // A day governed by a different schedule removes one day's share and skips the
                // reset, absence, vacation and holiday steps for that day.
                if (schedules.EmployeeHasSchedule && schedules.IdSchedules != schedule.IdSchedules)
                {
                    totalWeek = totalWeek.Subtract(TimeSpan.FromHours(hoursForOneDay));
                    continue;
                }

                // Any package-resume row already present on a day of the week is reset to zero.
                // This way a rerun does not leave earlier per-day balances next to the balance
                // written on endDate below.
                DataTable dt = _logic.DbMethods.GetHoursPackageResumeDay(idEmployee, iDateTime);
                if(dt != null && dt.Rows.Count != 0)
                {
                    _logic.DbMethods.UpdateHoursPackageResume(dt.Rows[0]["idHoursPackageResume"].ToString(), 0);
                }
                
                DataTable dtAbsence = _logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployee, iDateTime, iDateTime.AddDays(1).AddSeconds(-1), iDateTime, true, false, true);
                for (int y = 0; y < dtAbsence.Rows.Count; y++) // Retirar ao total as Faltas para trabalho gravadas na tabela AA_EmployeesAbsences
                {
                    // Only absences with a non-system reason, whose start falls on a weekday name
                    // listed in HourPackageDayToUse, are counted. Each one removes its exact hours
                    // and minutes: 2 h 30 min taken from 40 h leaves 37 h 30 min.
                    if(!SharedUtils.IsSystemFault(dtAbsence.Rows[y]["idReason"].ToString(), true) && employeeParameters.HourPackageDayToUse.Contains(GetDayOfWeek(idEmployee, Convert.ToDateTime(dtAbsence.Rows[y]["startDate"]))))
                    {
                        int hours = Convert.ToInt32(dtAbsence.Rows[y]["hours"]);
                        int minutes = Convert.ToInt32(dtAbsence.Rows[y]["minutes"]);

                        totalWeek = totalWeek.Subtract(TimeSpan.FromHours(hours));
                        totalWeek = totalWeek.Subtract(TimeSpan.FromMinutes(minutes));
                    }
                }

                string dayOfWeek = GetDayOfWeek(idEmployee, iDateTime);
                // A vacation day on an included weekday name removes one day's share.
                if (IsEmployeeOnVacations(idEmployee, iDateTime, out int typeOfVacations) && (employeeParameters.HourPackageDayToUse.Contains(dayOfWeek))) // Retirar ao total as Faltas para Ferias
                {
                    totalWeek = totalWeek.Subtract(TimeSpan.FromHours(hoursForOneDay));
                }
                // The holiday check is independent of the vacation check and of
                // HourPackageDayToUse. A weekday that is both a vacation day and a holiday
                // therefore removes two shares.
                if (iDateTime.DayOfWeek != DayOfWeek.Sunday && iDateTime.DayOfWeek != DayOfWeek.Saturday && VerifyHolidays(iDateTime, idEmployee)) // Feriados
                {
                    totalWeek = totalWeek.Subtract(TimeSpan.FromHours(hoursForOneDay));
                }
            }

            int totalWorkWeek = 0;
            
            DataTable dtWorkResume = _logic.DbMethods.GetWorkResume(startDate, endDate, idEmployee, "", false, false, false, false, false, false);
            for (int i = 0; i < dtWorkResume.Rows.Count; i++) // Fazer o somatório do WorkResume
            {
                // Only summaries whose date maps to a weekday name in HourPackageDayToUse count
                // toward the worked total.
                if (employeeParameters.HourPackageDayToUse.Contains(GetDayOfWeek(idEmployee, Convert.ToDateTime(dtWorkResume.Rows[i]["date"]))))
                {
                    DateTime efectiveWorkHours = Convert.ToDateTime(dtWorkResume.Rows[i]["efectiveWorkHours"]);
                    DateTime extraHours = Convert.ToDateTime(dtWorkResume.Rows[i]["extraHours"]);

                    // With FullEffectiveHours set, extra hours are replaced by today's midnight,
                    // whose hour and minute are zero, so only effective hours count.
                    if (_logic.Parameters.FullEffectiveHours)
                    {
                        extraHours = DateTime.Now.Date;
                    }

                    // Worked time is stored as DateTime values, and only their Hour and Minute
                    // parts are added as minutes. For example, 07:45 effective plus 01:10 extra
                    // adds 465 + 70 = 535 minutes.
                    totalWorkWeek += efectiveWorkHours.Hour * 60;
                    totalWorkWeek += efectiveWorkHours.Minute;
                    totalWorkWeek += (extraHours.Hour * 60);
                    totalWorkWeek += extraHours.Minute;
                }
            }

            // The balance is worked minutes minus required minutes: 2460 worked against 40 h
            // (2400) gives 60. A positive balance is reduced by the tolerance and floored at zero,
            // so a 30-minute tolerance leaves 30 and a 90-minute one leaves 0. Negative balances
            // keep their full value.
            int balance = (int)(totalWorkWeek - totalWeek.TotalMinutes);
            if (balance > 0 && totalTolerance.TotalMinutes > 0)
            {
                balance = (int)(balance - totalTolerance.TotalMinutes);
                if (balance < 0)
                {
                    balance = 0;
                }
            }

            // The week's balance lives on the row for endDate. If there is no such row, one is
            // inserted only for a nonzero balance, with a fixed reason identifier and flags from
            // employeeParameters; the last flag is the inverse of
            // HourPackageNeedEmployeeJustification. An existing row is overwritten, even with
            // zero.
            DataTable dtHoursPackageResumeEnd = _logic.DbMethods.GetHoursPackageResumeDay(idEmployee, endDate);
            if (dtHoursPackageResumeEnd == null || dtHoursPackageResumeEnd.Rows.Count == 0)
            {
                if (balance != 0)
                {
                    _logic.DbMethods.InsertHoursPackageResume(idEmployee, balance, endDate, employeeParameters.HoursPackageAutomaticallyApproved, "28e78659-e182-484f-9a16-3db0aaffd012", !employeeParameters.HourPackageNeedEmployeeJustification);
                }
            }
            else
            {
                _logic.DbMethods.UpdateHoursPackageResume(dtHoursPackageResumeEnd.Rows[0]["idHoursPackageResume"].ToString(), balance);
            }

            // Rebuilds the stored month balance for date's month after the weekly row has been
            // written.
            updateHoursPackageTable(idEmployee, date, employeeParameters, dtEmployee);
            return true;
        }

        /// <summary>
        /// Monthly counterpart of the weekly calculation over the whole calendar month of date.
        /// Each excluded day is worth the month requirement divided by the business-day count.
        /// Absences, vacations and worked time are not filtered by HourPackageDayToUse.
        /// </summary>
        public bool ResumePackageHoursMonth(string idEmployee, DateTime date, Schedules schedule, bool HoursPackageAutomaticallyApproved, bool HourPackageNeedEmployeeJustification, EmployeeParameters employeeParameters, DataTable dtEmployee)
        {
            DateTime startDate = new DateTime(date.Year, date.Month, 1, 0, 0, 0);
            // endDate is the last second of the month, so the loop below visits every day,
            // including the last one.
            DateTime endDate = startDate.AddMonths(1).AddSeconds(-1);

            TimeSpan totalMonth = schedule.MinMonthWorkHours - new DateTime(2001, 1, 1);
            TimeSpan totalTolerance = schedule.ToleranceMonthIsento.TimeOfDay;

            DateTime[] dateTimes = new DateTime[] { };
            // The divisor comes from Utils.BusinessDaysUntil over the whole month with an empty
            // date array. For example, 160 h over 20 business days gives 8 h per excluded day.
            int numberOfDaysOfMonth = Utils.BusinessDaysUntil(startDate, endDate, dateTimes);
            double hoursForOneDay = totalMonth.TotalHours / numberOfDaysOfMonth;

            for (DateTime iDateTime = startDate; iDateTime < endDate; iDateTime = iDateTime.AddDays(1))
            {
                Schedules schedules = new Schedules(_logic, idEmployee, iDateTime, false, false, true, false);
                // A day under a different schedule removes a share and skips the other checks, as
                // in the weekly version.
                if (schedules.EmployeeHasSchedule && schedules.IdSchedules != schedule.IdSchedules)
                {
                    totalMonth = totalMonth.Subtract(TimeSpan.FromHours(hoursForOneDay));
                    continue;
                }

                // Existing per-day resume rows are zeroed, so the month balance written at endDate
                // is the only nonzero one the loop leaves behind.
                DataTable dtHoursPackageResume = _logic.DbMethods.GetHoursPackageResumeDay(idEmployee, iDateTime);
                if (dtHoursPackageResume != null && dtHoursPackageResume.Rows.Count > 0)
                {
                    _logic.DbMethods.UpdateHoursPackageResume(dtHoursPackageResume.Rows[0]["idHoursPackageResume"].ToString(), 0);
                }

                DataTable dtAbsence = _logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployee, iDateTime, iDateTime.AddDays(1).AddSeconds(-1), iDateTime, true, false, true);
                for (int y = 0; y < dtAbsence.Rows.Count; y++) // Retirar ao total as Faltas para trabalho gravadas na tabela AA_EmployeesAbsences
                {
                    // Every absence except system faults is subtracted, on any day of the week.
                    if (!SharedUtils.IsSystemFault(dtAbsence.Rows[y]["idReason"].ToString(), true))
                    {
                        int hours = Convert.ToInt32(dtAbsence.Rows[y]["hours"]);
                        int minutes = Convert.ToInt32(dtAbsence.Rows[y]["minutes"]);

                        totalMonth = totalMonth.Subtract(TimeSpan.FromHours(hours));
                        totalMonth = totalMonth.Subtract(TimeSpan.FromMinutes(minutes));
                    }
                }

                // Vacation days remove a share on any day, weekends included, while holidays below
                // count only from Monday to Friday.
                if (IsEmployeeOnVacations(idEmployee, iDateTime, out int typeOfVacations)) // Retirar ao total as Faltas para Ferias
                {
                    totalMonth = totalMonth.Subtract(TimeSpan.FromHours(hoursForOneDay));
                }
                if (iDateTime.DayOfWeek != DayOfWeek.Sunday && iDateTime.DayOfWeek != DayOfWeek.Saturday && VerifyHolidays(iDateTime, idEmployee)) // Feriados
                {
                    totalMonth = totalMonth.Subtract(TimeSpan.FromHours(hoursForOneDay));
                }
            }

            int totalWorkMonth = 0;

            DataTable dtWorkResume = _logic.DbMethods.GetWorkResume(startDate, endDate, idEmployee, "", false, false, false, false, false, false);
            for (int i = 0; i < dtWorkResume.Rows.Count; i++) // Fazer o somatório do WorkResume
            {
                DateTime efectiveWorkHours = Convert.ToDateTime(dtWorkResume.Rows[i]["efectiveWorkHours"]);
                DateTime extraHours = Convert.ToDateTime(dtWorkResume.Rows[i]["extraHours"]);

                if (_logic.Parameters.FullEffectiveHours)
                {
                    extraHours = DateTime.Now.Date;
                }

                totalWorkMonth += efectiveWorkHours.Hour * 60;
                totalWorkMonth += efectiveWorkHours.Minute;
                totalWorkMonth += (extraHours.Hour * 60);
                totalWorkMonth += extraHours.Minute;
            }

            // Same balance rule as the week: a positive result loses ToleranceMonthIsento's
            // minutes and stops at zero, while a negative result is kept as it is.
            int balance = (int)(totalWorkMonth - totalMonth.TotalMinutes);
            if (balance > 0 && totalTolerance.TotalMinutes > 0)
            {
                balance = (int)(balance - totalTolerance.TotalMinutes);
                if (balance < 0)
                {
                    balance = 0;
                }
            }

            // The month balance is stored on the row for the month's last second. That row is
            // inserted only when the balance is nonzero, and otherwise an existing row is
            // overwritten.
            DataTable dt = _logic.DbMethods.GetHoursPackageResumeDay(idEmployee, endDate);
            if (dt == null || dt.Rows.Count == 0)
            {
                if (balance != 0)
                {
                    _logic.DbMethods.InsertHoursPackageResume(idEmployee, balance, endDate, employeeParameters.HoursPackageAutomaticallyApproved, "28e78659-e182-484f-9a16-3db0aaffd012", !employeeParameters.HourPackageNeedEmployeeJustification);
                }
            }
            else
            {
                _logic.DbMethods.UpdateHoursPackageResume(dt.Rows[0]["idHoursPackageResume"].ToString(), balance);
            }

            updateHoursPackageTable(idEmployee, date, employeeParameters, dtEmployee);
            return true;
        }

        /// <summary>
        /// Rebuilds the stored hours-package balance for date's month. It takes the balance carried
        /// from an earlier month (capped), adds the month's resume total with manual overrides,
        /// caps the result by HourPackageMaxMonthMinutes, adds manual adjustments, and then inserts
        /// or updates the month row.
        /// </summary>
        public void updateHoursPackageTable(string idEmployee, DateTime date, EmployeeParameters employeeParameters, DataTable dtEmployee)
        {
            int totalHours = 0;

            // Ver se já existe um regisro daquele mês e retornar o balanço atual
            DataTable dtHoursPackage = _logic.DbMethods.GetAllHoursPackageFiltrerByIdEmployeeAndDate(idEmployee, date.Month, date.Year);
            
            // Ir buscar o balanço do mês anterior 
            DataTable dtBalance = _logic.DbMethods.GetAllHoursPackageFiltrerByIdEmployeeAndBeforeDate(idEmployee, date);

            // dtEmployee is only needed to build parameters, but it is fetched whenever it is
            // null, even if parameters were supplied. Callers may pass null for both arguments.
            if(dtEmployee == null)
            {
                dtEmployee = _logic.DbMethods.getEmployee(idEmployee, false);
            }
            if(employeeParameters == null)
            {
                employeeParameters = new EmployeeParameters(_logic);
                employeeParameters.GetEmployeeParameters(dtEmployee, idEmployee, false, true);
            }

            int previousMonthBalance = 0;
            // The carried balance is the balance column of the first row returned for an earlier
            // date. In January, May and September it is first capped by HourPackageMaxQuarterPass,
            // and in every month by HourPackageMaxMonthPass; a cap of zero or less is ignored.
            // Caps only lower a balance: 600 carried in May with caps of 480 and 300 becomes 300.
            if (dtBalance != null && dtBalance.Rows.Count != 0)
            {
                previousMonthBalance = Convert.ToInt32(dtBalance.Rows[0]["balance"]);
                if (employeeParameters.HourPackageMaxQuarterPass > 0)
                {
                    if (date.Month == 1 || date.Month == 5 || date.Month == 9)
                    {
                        if (previousMonthBalance > employeeParameters.HourPackageMaxQuarterPass && employeeParameters.HourPackageMaxQuarterPass > 0)
                        {
                            previousMonthBalance = employeeParameters.HourPackageMaxQuarterPass;
                        }
                    }
                }
                if (previousMonthBalance > employeeParameters.HourPackageMaxMonthPass && employeeParameters.HourPackageMaxMonthPass > 0)
                {
                    previousMonthBalance = employeeParameters.HourPackageMaxMonthPass;
                }
            }

            // The first cell of the month-total query is converted to minutes. A value that cannot
            // be converted, such as a database null, makes the total 0.
            DataTable dtHoursPackageResume = _logic.DbMethods.GetTotalHoursPackageFromMonthOfEmployee(idEmployee, date.Month, date.Year, -1);
            if (dtHoursPackageResume != null && dtHoursPackageResume.Rows.Count > 0)
            {
                try
                {
                    totalHours = Convert.ToInt32(dtHoursPackageResume.Rows[0][0]);

                }
                catch
                {
                    totalHours = 0; 
                }
            }

            DataTable dtHoursPackageManual = _logic.DbMethods.GetHoursPackageManualFromMonthOfEmployee(idEmployee, date.Month, date.Year);
            if (dtHoursPackageManual != null && dtHoursPackageManual.Rows.Count > 0)
            {
                // Each manual row swaps its computed total for its manual value: a total of 120
                // with totalManual 90 lowers the month by 30.
                foreach(DataRow dr in dtHoursPackageManual.Rows)
                {
                    totalHours -= Convert.ToInt32(dr["total"]);
                    totalHours += Convert.ToInt32(dr["totalManual"]);
                }
            }

            // The upper cap applies after the carried balance has been added. No lower cap is
            // applied in this method.
            totalHours += previousMonthBalance;
            if (totalHours > employeeParameters.HourPackageMaxMonthMinutes && employeeParameters.HourPackageMaxMonthMinutes > 0)
            {
                totalHours = employeeParameters.HourPackageMaxMonthMinutes;
            }

            // Manual adjustments are added after the cap, so they can take the total above
            // HourPackageMaxMonthMinutes.
            DataTable dtHoursPackageManualAdjustments = _logic.DbMethods.GetHoursPackageManualAdjustmentsByDate(idEmployee, date.Month, date.Year);
            if (dtHoursPackageManualAdjustments != null && dtHoursPackageManualAdjustments.Rows.Count > 0)
            {
                foreach (DataRow dr in dtHoursPackageManualAdjustments.Rows)
                {
                    totalHours += Convert.ToInt32(dr["balance"]);             
                }
            }

            // One month row per employee: it is inserted the first time and updated on later runs.
            if (dtHoursPackage == null || dtHoursPackage.Rows.Count == 0)
            {
                _logic.DbMethods.InsertHoursPackage(idEmployee, date, totalHours);
            }
            else
            {
                _logic.DbMethods.UpdateHoursPackage(idEmployee, date, totalHours);
            }
            return;
        }

        /// <summary>
        /// Obter as Horas Totais do Pacote
        /// </summary>
        /// <param name="idEmployee">identificador do empregado</param>
        /// <param name="hourPackageMaxMonthMinutes">Numero maximo em que o saldo pode ficar</param>
        /// <param name="hourPackageMaxMonthPass">Numero maximo de entrada dos pacote de horas num mês</param>
        /// <param name="hourPackageMaxQuarterPass">Numero maximo de entrada dos pacote de horas num trimestre</param>
        /// <param name="hourPackageMaxMonthMinutesNegative">Numero de horas totais que pode estar negativo</param>
        private int getTotalHourPackage(string idEmployee, int hourPackageMaxMonthMinutes, int hourPackageMaxMonthPass, int hourPackageMaxQuarterPass, int hourPackageMaxMonthMinutesNegative)
        {
            // Returns the package balance for the current month by the system clock. An existing
            // month row is returned as stored, without recalculation. Otherwise the balance is
            // built like updateHoursPackageTable, without manual overrides or adjustments, bounded
            // by the two limits, inserted and returned. On an exception the error is logged and
            // the value reached so far is returned.
            int totalHourPackage = 0;
            try
            {
                DataTable dtHoursPackage = _logic.DbMethods.GetAllHoursPackageFiltrerByIdEmployeeAndDate(idEmployee, DateTime.Now.Month, DateTime.Now.Year);
                if (dtHoursPackage == null || dtHoursPackage.Rows.Count == 0)
                {
                    DataTable dtBalance = _logic.DbMethods.GetAllHoursPackageFiltrerByIdEmployeeAndBeforeDate(idEmployee, DateTime.Now);
                    int previousMonthBalance = 0;

                    if (dtBalance != null && dtBalance.Rows.Count != 0)
                    {
                        previousMonthBalance = Convert.ToInt32(dtBalance.Rows[0]["balance"]);
                        if (hourPackageMaxQuarterPass > 0)
                        {
                            if (DateTime.Now.Month == 1 || DateTime.Now.Month == 5 || DateTime.Now.Month == 9)
                            {
                                if (previousMonthBalance > hourPackageMaxQuarterPass && hourPackageMaxQuarterPass > 0)
                                {
                                    previousMonthBalance = hourPackageMaxQuarterPass;
                                }
                            }
                        }
                        if (previousMonthBalance > hourPackageMaxMonthPass && hourPackageMaxMonthPass > 0)
                        {
                            previousMonthBalance = hourPackageMaxMonthPass;
                        }
                    }

                    DataTable dtHoursPackageResume = _logic.DbMethods.GetTotalHoursPackageFromMonthOfEmployee(idEmployee, DateTime.Now.Month, DateTime.Now.Year, -1);
                    if (dtHoursPackageResume != null && dtHoursPackageResume.Rows.Count > 0)
                    {
                        try
                        {
                            totalHourPackage = Convert.ToInt32(dtHoursPackageResume.Rows[0][0]);

                        }
                        catch
                        {
                            totalHourPackage = 0;
                        }
                    }

                    totalHourPackage += previousMonthBalance;

                    if (totalHourPackage > hourPackageMaxMonthMinutes && hourPackageMaxMonthMinutes > 0)
                    {
                        totalHourPackage = hourPackageMaxMonthMinutes;
                    }

                    // The negative floor applies only when its limit is below zero. With a limit
                    // of -600, a total of -900 becomes -600.
                    if (totalHourPackage < hourPackageMaxMonthMinutesNegative && hourPackageMaxMonthMinutesNegative < 0)
                    {
                        totalHourPackage = hourPackageMaxMonthMinutesNegative;
                    }

                    _logic.DbMethods.InsertHoursPackage(idEmployee, DateTime.Now, totalHourPackage);

                }
                else
                {
                    totalHourPackage = Convert.ToInt32(dtHoursPackage.Rows[0]["balance"]);
                }
            }
            catch (Exception ex)
            {
                Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : ""), ex);
            }

            return totalHourPackage;
        }

        public bool GetHolidayFromWorkResume(DataRow drWorkResume, DateTime date, string idEmployee)
        {
            // Uses the isHoliday flag cached on the work-resume row when it parses as a boolean.
            // An empty or database-null cell fails the parse, so the holiday is computed and
            // written back to that row for later calls. With no row, the value is computed but not
            // stored.
            if (drWorkResume != null && bool.TryParse(drWorkResume["isHoliday"].ToString(), out bool isHoliday))
                return isHoliday;

            bool calcIsHoliday = VerifyHolidays(date, idEmployee);

            if (drWorkResume != null)
            {
                _logic.DbMethods.UpdateWorkResumeIsHoliday(drWorkResume["idWorkResume"].ToString(), calcIsHoliday);
            }

            return calcIsHoliday;
        }

        /// <summary>
        /// Função que verifica em BD se uma data corresponde a um feriado, para todo o cliente ou para a localidade do utilizador.
        /// Alimenta a componente interna em memoria 'Sem.Feriados'
        /// </summary>
        /// <param name="date">Dia a ser obtido na base de dados (dia, mes, ano, isFixed(Feriado que se repete todos os anos) e Halfday (Feriado de manhã))</param>
        /// <param name="idEmployee">Identificador do Area com o Local do Trabalho</param>
        /// <returns>True se o dia for feriado, False se não for</returns>
        public bool VerifyHolidays(DateTime date, string idEmployee)
        {
            // Drops the half-day part, so a half-day holiday still counts as a holiday.
            return VerifyHolidaysWithHalfDay(date, idEmployee).Item1;
        }

        public (bool,bool) VerifyHolidaysWithHalfDay(DateTime date, string idEmployee)
        {
            try
            {
                // Returns (isHoliday, isHalfDay). The global IgnoreHolidays setting and a fixed
                // default city apply unless the employee is found in the cached Employees table,
                // whose ignoreHolidays and workCity then replace them.
                bool ignoreHolidays = _logic.Parameters.IgnoreHolidays;
                string workCity = "34e64f4f-07a3-4723-a660-27a1eef32f0d";

                // The employee details table is loaded into the shared cache on first use, for the
                // authenticated user, and reused by later calls.
                if (_logic.Parameters.AllAuxTab.Employees == null)
                {
                    _logic.Parameters.AllAuxTab.Employees = _logic.DbMethods.getAllEmployeesDetails(_logic.Parameters.UserAutentication.IdUser, false, false);
                }

                DataRow[] drsEmployee = _logic.Parameters.AllAuxTab.Employees.Select("idEmployees = '" + idEmployee + "'");
                if (drsEmployee.Length > 0)
                {
                    DataRow drEmployee = drsEmployee[0];
                    ignoreHolidays = SharedUtils.GetBool(drEmployee["ignoreHolidays"], false);
                    workCity = drEmployee["workCity"].ToString();
                }
                if (!ignoreHolidays)
                {

                    // A holiday row matches on day and month, and also either on year or, when
                    // fixed is 1, in any year.
                    DataRow[] drsHoliday = _logic.Parameters.AllAuxTab.Holidays.Select(string.Format("day = '{0}' AND month = '{1}' AND (year = '{2}' OR fixed = 1)", date.Day, date.Month, date.Year));
                    foreach (DataRow drHoliday in drsHoliday)
                    {
                        string holidayCity = drHoliday["holidayCity"].ToString();
                        // A holiday counts when its city equals the default city value compared
                        // here or the employee's workCity. The first matching row decides, and its
                        // halfDay flag (false when missing) is returned.
                        if (holidayCity == "34e64f4f-07a3-4723-a660-27a1eef32f0d" || holidayCity == workCity)
                        {
                            return (true, SharedUtils.GetBool(drHoliday["halfDay"],false));
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are logged and the date is reported as a normal, non-holiday day.
                Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : ""), ex);
            }


            return (false, false);
        }


        public bool IgnoredRecalc { get; set; }




        public Core(Logic logic)
        {
            // The given Logic is stored without checks and used by every method.
            _logic = logic;
        }



        /// <summary>
        /// Processa os dados pendentes de empregados que têm registos no WorkResume para o período em causa 
        /// </summary>
        /// <param name="listIdEmployees">Lista de identificadores dos empregados</param>
        /// <param name="startDate">Datainício</param>
        /// <param name="endDate">Datafim</param>
        /// <param name="searchStartDate">Data de início da pesquisa</param>
        /// <param name="searchEndDate">Data de fim da pesquisa</param>
        public List<EmployeesWorkResumeInformation> BuildEmployeesDataToWorkResume(string listIdEmployees, DateTime startDate, DateTime endDate, DateTime searchStartDate, DateTime searchEndDate)
        {
            // Entries are built per employee. An employee with no schedule row in the search
            // window gets no entry, so callers looking it up receive null.
            List<EmployeesWorkResumeInformation> list = new List<EmployeesWorkResumeInformation>();

            try
            {
                // Query to check if the idEmployees has schedule changes
                DataTable dtEmployees = _logic.DbMethods.GetEmployeeScheduleFromInterval(listIdEmployees, searchStartDate, searchEndDate);

                // Query to check if the idEmployees has flexible schedule
                DataTable dtFlexSchedule = _logic.DbMethods.GetSchedulesChanges(listIdEmployees, searchStartDate, searchEndDate);

                // Query to check if the idEmployees has service scale
                DataTable dtServiceScale = _logic.DbMethods.GetEmployeesServiceScale(listIdEmployees, searchStartDate, searchEndDate);

                // In this process we are using search start and search end date to get the schedules from the last day of truth, if not we are compromissing the truth of the data

                string[] employees = listIdEmployees.Replace("'", "").Split(new string[] { ", " }, StringSplitOptions.None);

                // Get All Schedules to employees in the data interval
                _logic.Parameters.AllAuxTab.Schedules = _logic.DbMethods.getAllSchedules("", false);

                // Get All Schedules Break to recalc
                _logic.Parameters.AllAuxTab.Breaks = _logic.DbMethods.getAllSchedulesBreaks();
                // listIdEmployees is a quoted list separated by comma and space. Removing the
                // quotes and splitting on the separator gives bare ids used to filter each query
                // result. Schedules and breaks were just reloaded into the shared cache, before
                // this loop creates any Schedules instance.
                foreach (string employee in employees)
                {
                    // dtEmployees is read as one row per employee with one column per day, named
                    // yyyy-MM-dd and holding that day's schedule id. Only the first matching row
                    // is read and written.
                    DataRow[] drsEmployeeSchedules = dtEmployees != null ? dtEmployees.Select("idEmployees = '" + employee + "'") : null;
                    DataRow[] drsScheduleChanges = dtFlexSchedule != null ? dtFlexSchedule.Select("idEmployee = '" + employee + "'") : null;
                    DataRow[] drsServiceScale = dtServiceScale != null ? dtServiceScale.Select("idEmployees = '" + employee + "'") : null;
                    if (drsEmployeeSchedules == null || drsEmployeeSchedules.Length == 0)
                    {
                        continue;
                    }

                    // Each schedule change overwrites the day column formed from year, month and
                    // day with idScheduleAfter; for example, month 3 and day 7 address the column
                    // ending -03-07. The row is changed in place inside dtEmployees.
                    if (drsEmployeeSchedules != null && drsScheduleChanges != null && drsScheduleChanges.Length > 0)
                    {
                        foreach (DataRow dr in drsScheduleChanges)
                        {
                            drsEmployeeSchedules[0][$"{dr["year"]}-{dr["month"]:D2}-{dr["day"]:D2}"] = Guid.Parse(dr["idScheduleAfter"].ToString());
                        }
                    }

                    // Service-scale schedules are written into a day column only when that column
                    // equals the literal compared here. Other values are left unchanged.
                    if (drsEmployeeSchedules != null && drsServiceScale != null && drsEmployeeSchedules.Length > 0 && drsServiceScale.Length > 0)
                    {
                        foreach (DataRow dr in drsServiceScale)
                        {
                            if (drsEmployeeSchedules[0][Convert.ToDateTime(dr["date"]).ToString("yyyy-MM-dd")].ToString() == "00000000-0000-0000-0000-000000000000")
                            {
                                drsEmployeeSchedules[0][Convert.ToDateTime(dr["date"]).ToString("yyyy-MM-dd")] = Guid.Parse(dr["idSchedules"].ToString());
                            }
                        }
                    }

                    List<Schedules> listSchedule = new List<Schedules>();

                    // Get schedule of first search(a day before the start date, to get the original schedule)
                    Schedules scheduleDayBefore = new Schedules(_logic, employee, drsEmployeeSchedules[0][$"{searchStartDate:yyyy-MM-dd}"].ToString(), searchStartDate, null, dtFlexSchedule.Select($"idEmployee = '{employee}' AND day = '{searchStartDate.Day}' AND month = '{searchStartDate.Month}' AND year = '{searchStartDate.Year}'").Length > 0);

                    // Each day from startDate to endDate inclusive gets its own Schedules, built
                    // from that day's column and linked to the previous day's instance. The chain
                    // starts from searchStartDate, the day before startDate. The last argument is
                    // true when a schedule-change row exists for that exact day. Only the
                    // requested days go into the list.
                    for (DateTime day = startDate; day <= endDate; day = day.AddDays(1))
                    {
                        Schedules daySchedule = new Schedules(_logic, employee, drsEmployeeSchedules[0][$"{day:yyyy-MM-dd}"].ToString(), day, scheduleDayBefore, dtFlexSchedule.Select($"idEmployee = '{employee}' AND day = '{day.Day}' AND month = '{day.Month}' AND year = '{day.Year}'").Length > 0);
                        listSchedule.Add(daySchedule);
                        scheduleDayBefore = daySchedule;
                    }

                    // If the same employee appears twice in the id list, the later pass replaces
                    // the earlier schedule list instead of adding a second entry.
                    EmployeesWorkResumeInformation employeesWork = list
                                                                .Where(x => x.IdEmployees == employee)
                                                                .FirstOrDefault();
                    if (employeesWork != null)
                    {
                        employeesWork.ListSchedules = listSchedule;
                    }
                    else
                    {
                        list.Add(new EmployeesWorkResumeInformation()
                        {
                            IdEmployees = employee,
                            ListSchedules = listSchedule
                        });
                    }

                }

            }
            catch (Exception ex)
            {
                // On an error, the entries built so far are returned and the remaining employees
                // are missing.
                Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + " Error " + ex.Message, ex);
            }

            return list;
        }

        /// <summary>
        /// Atualizar o dados do recalculo, e necessário que o DataTable que vem cumpra as especificações que estão no BuildEmployeesDataToWorkResume
        /// </summary>
        /// <param name="dtEmployees"></param>
        /// <param name="idEmployees"> Só é utilizado este campo caso o dtEmployee passe null</param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="closeDays"></param>
        public void RecalcData(DataTable dtEmployees, string idEmployees, DateTime startDate, DateTime endDate, bool closeDays, bool recalcMovements, ArrayList selectedIdEmployees)
        {
            try
            {

                Stopwatch stopwatch = Stopwatch.StartNew();


                // The id list is built with the same priority as the dispatch below: ids from
                // dtEmployees, else the single idEmployees wrapped in quotes, else the selected
                // list, else an empty string.
                string listIdEmployees;
                if (dtEmployees != null)
                {
                    listIdEmployees = SharedUtils.ConvertDataTableToListString(dtEmployees, "idEmployees");
                }
                else
                {
                    if (idEmployees != "")
                        listIdEmployees = "'" + idEmployees + "'";
                    else if (selectedIdEmployees != null)
                        listIdEmployees = SharedUtils.ConvertArrayListToString(selectedIdEmployees);
                    else
                        listIdEmployees = "";
                }

                // Datas preparadas para efeitos do calculo, para ver alteração da tolerancia antes do dia e depois do dia
                DateTime searchStartDate = startDate.Date.AddDays(-1);
                // Reads cover one extra day on each side, up to the end of the day after endDate,
                // while the deletions below use only the requested period.
                DateTime searchEndDate = SharedUtils.GetEndDay(endDate.AddDays(1));


                // Derived rows for the period are deleted before the schedules and bulk tables are
                // read. System faults are deleted up to the end of endDate's day.
                _logic.DbMethods.DeleteExtraHoursFromEmployeeOnPeriod(listIdEmployees, startDate, endDate);
                _logic.DbMethods.DeleteExceptions(listIdEmployees, startDate, endDate);
                _logic.DbMethods.DeleteAllEmployeesSystemFaults(listIdEmployees, startDate, SharedUtils.GetEndDay(endDate));

                List<EmployeesWorkResumeInformation> list = BuildEmployeesDataToWorkResume(listIdEmployees, startDate, endDate, searchStartDate, searchEndDate);

                // These tables are loaded once for all employees, and the same instances are
                // passed to every RecalcEmployeeData call.
                DataTable dtAbsences = _logic.DbMethods.GetAllEmployeesAbsences(listIdEmployees, searchStartDate, searchEndDate);
                DataTable dtVacations = _logic.DbMethods.GetAllEmployeesVacations(listIdEmployees, searchStartDate, searchEndDate);
                DataTable dtMovements = _logic.DbMethods.GetAllEmployeesMovements(listIdEmployees, searchStartDate, searchEndDate);
                DataTable dtWorkResumes = _logic.DbMethods.GetWorkResume(searchStartDate, searchEndDate, "", listIdEmployees, false, false, false, false, false, false);


                // Tratar dos registos empregado a empregado 
                if (dtEmployees != null)
                {
                    for (int i = 0; i < dtEmployees.Rows.Count; i++)
                    {
                        string idEmployee = dtEmployees.Rows[i]["idEmployees"].ToString();

                        // The schedule entry may be null when the employee had no schedule row in
                        // the search window.
                        RecalcEmployeeData(idEmployee,
                                startDate,
                                endDate,
                                closeDays,
                                recalcMovements,
                                list
                                .Where(x => x.IdEmployees == idEmployee)
                                .FirstOrDefault(),
                                dtAbsences,
                                dtVacations,
                                dtMovements,
                                dtWorkResumes);
                    }
                }
                else if (idEmployees != "")
                {
                    RecalcEmployeeData(idEmployees,
                                    startDate,
                                    endDate,
                                    closeDays,
                                    recalcMovements,
                                    list
                                    .Where(x => x.IdEmployees == idEmployees)
                                    .FirstOrDefault(),
                                    dtAbsences,
                                    dtVacations,
                                    dtMovements,
                                    dtWorkResumes);
                }
                else if (selectedIdEmployees != null)
                {
                    foreach (string idEmpl in selectedIdEmployees)
                    {
                        RecalcEmployeeData(idEmpl,
                                        startDate,
                                        endDate,
                                        closeDays,
                                        recalcMovements,
                                        list
                                        .Where(x => x.IdEmployees == idEmpl)
                                        .FirstOrDefault(),
                                        dtAbsences,
                                        dtVacations,
                                        dtMovements,
                                        dtWorkResumes);
                    }
                }
                stopwatch.Stop();
                // Elapsed time is logged in whole seconds by integer division, so 1999 ms logs 1.
                Log.Debug("Recalc time: " + (stopwatch.ElapsedMilliseconds / 1000L).ToString());
            }
            catch (Exception ex)
            {
                // An error stops the remaining employees and is only logged.
                Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : ""), ex);
            }
        }

    }
}
