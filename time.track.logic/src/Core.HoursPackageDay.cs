/*
 * Works out how many minutes one employee gains or loses in the hours package for one date and
 * stores that figure as the day's package row. The method returns at once unless the package
 * feature is on globally and for the employee. A locked day row is left alone, and month-exempt or
 * weekly schedules hand the work to the month and week routines. For other days, extra minutes
 * from the work resume are split between package hours and displayed extra hours. Absences or a
 * short day can take minutes away, and holiday and weekday rules add, scale, round and cap the
 * result. The single day row is then inserted or updated, and the package table is refreshed.
 */
using System;
using System.Data;
using System.Linq;
using time.track.utils;

namespace time.track.logic {
    public partial class Core {

        /// <summary>
        /// Callers that already hold the schedule and work-resume figures pass them in. When
        /// schedule is null, the method loads them itself and overwrites isHoliday, idWorkResume
        /// and the four time values. employeeParameters and dtEmployee are also filled in when
        /// null.
        /// </summary>
        public bool ResumePackageHours(string idEmployee, DateTime date, System.Data.DataTable dtEmployee, Schedules schedule = null, bool isHoliday = false, string idWorkResume = "", DateTime? extraHours = null, DateTime? extraNight = null,
            DateTime? minWorkHours = null, DateTime? efectiveWorkHours = null, EmployeeParameters employeeParameters = null) {
            // This is declared at method level so the holiday block further down can reuse the
            // absences that the negative-day block already read. That block queries them again
            // only when this is still null.
            System.Data.DataTable dtAbsences = null;

            // When the global flag is off, nothing is read or written and the method goes straight
            // to the final return true.
            if (_logic.Parameters.UseHourPackage) {//se temos a opção a true (package ativo)
                if (dtEmployee == null) {
                    // This runs outside the try below, so an exception from this lookup, or from
                    // building the parameters, is not caught here and reaches the caller.
                    dtEmployee = _logic.DbMethods.getEmployee(idEmployee, false);
                }
                if (employeeParameters == null) {
                    employeeParameters = new EmployeeParameters(_logic);
                    // The parameters are built from dtEmployee, so this must run after the
                    // employee table has been loaded above.
                    employeeParameters.GetEmployeeParameters(dtEmployee, idEmployee, false, true);
                }
                if (dtEmployee != null && dtEmployee.Rows.Count > 0) {
                    try {
                        // The employee-level switch. When it is off, no day row is written and
                        // updateHoursPackageTable is not called.
                        if (employeeParameters.HoursPackage) {//verificar se as condições são validas
                            int valueToUpdate;
                            // The negative limits may be configured as positive numbers. They are
                            // turned negative so they can be compared directly with a negative
                            // valueToUpdate: 60 becomes -60. A zero stays zero, and the checks
                            // further down read zero as no limit.
                            int employeeMaxDayMinutes = employeeParameters.HourPackageMaxDayMinutesNegative;
                            int employeeMaxMonthMinutes = employeeParameters.HourPackageMaxMonthMinutesNegative;
                            if (employeeMaxDayMinutes > 0) {
                                employeeMaxDayMinutes *= -1;
                            }
                            if (employeeMaxMonthMinutes > 0) {
                                employeeMaxMonthMinutes *= -1;
                            }
                            // A date should have at most one package row. The result is kept until
                            // the end, where it decides between insert and update.
                            System.Data.DataTable dtPackageHoursDay = _logic.DbMethods.GetHoursPackageResumeDay(idEmployee, date);//verificar se já existe package hours para o dia em questão
                            if (dtPackageHoursDay != null && dtPackageHoursDay.Rows.Count > 0) {
                                try {
                                    // Duplicate rows are deleted, starting from the second one.
                                    // Row 0 survives and is the row updated at the end, so the day
                                    // ends with a single row.
                                    for (int i = 1; i < dtPackageHoursDay.Rows.Count; i++) {
                                        _logic.DbMethods.DeleteHoursPackageResumeById(dtPackageHoursDay.Rows[i]["idHoursPackageResume"].ToString());
                                    }
                                    // A locked row means the stored value must not change. The
                                    // method returns before recalculating, and
                                    // updateHoursPackageTable is not called. A null, empty or
                                    // unparsable locked value counts as not locked, or ends in the
                                    // catch, and processing continues.
                                    if (dtPackageHoursDay.Rows[0]["locked"] != null && dtPackageHoursDay.Rows[0]["locked"].ToString() != "" && Convert.ToBoolean(dtPackageHoursDay.Rows[0]["locked"])) {
                                        return true;
                                    }
                                }
                                catch (Exception ex1) {
                                    // A failure while reading the lock is only logged. The
                                    // calculation carries on as if the row were unlocked.
                                    Shared.Log.Error($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Error getting locked state: " + ex1.Message, ex1);
                                }
                            }

                            #region Validate Employee Schedule
                            if (schedule == null) {
                                // The schedule is built for the single date. The work resume is
                                // read for that whole day, from midnight to one second before the
                                // next midnight.
                                schedule = new Schedules(_logic, idEmployee, date, true, true);
                                System.Data.DataTable dtWorkResumeTmp = _logic.DbMethods.GetWorkResume(date.Date, date.Date.AddDays(1).AddSeconds(-1), idEmployee);

                                // If a parameter treats holidays as normal days for scheduled
                                // employees, a scheduled employee is never on holiday. Otherwise
                                // the holiday state comes from the first work-resume row when one
                                // exists, and from the holiday table when none does.
                                isHoliday = ((_logic.Parameters.HolidayAsNormalDayIfEmployeeHasSchedule && schedule.EmployeeHasSchedule) ? false : (dtWorkResumeTmp.Rows.Count > 0 ? GetHolidayFromWorkResume(dtWorkResumeTmp.Rows[0], date, idEmployee) :
                                    VerifyHolidays(date, idEmployee)));//verificar se é feriado
                                if (dtWorkResumeTmp != null && dtWorkResumeTmp.Rows.Count > 0) {
                                    // Only the first work-resume row of the day is used. Its id
                                    // later lets extra hours be shown, and it enables the positive
                                    // branch.
                                    idWorkResume = dtWorkResumeTmp.Rows[0]["idWorkResume"].ToString();
                                    extraHours = Convert.ToDateTime(dtWorkResumeTmp.Rows[0]["extraHours"]);
                                    extraNight = Convert.ToDateTime(dtWorkResumeTmp.Rows[0]["extraNight"]);
                                    minWorkHours = Convert.ToDateTime(dtWorkResumeTmp.Rows[0]["minWorkHours"]);
                                    // These four values are read as DateTime, and only their hour,
                                    // minute and second parts are used as durations further down.
                                    efectiveWorkHours = Convert.ToDateTime(dtWorkResumeTmp.Rows[0]["efectiveWorkHours"]);//Import unfoldedWorkDay values
                                    //We need to remove from EffectiveWork the ExtraHours we give for Package Hours, caus this will be always counted as Package hours
                                    //And not as extra hours. For example: We have 8:24 of EffectiveWork and 0:24 of extra Hours, if we don't remove, the system will give 8:48 of ExtraHours to Package Hours and that will not happen
                                    if (_logic.Parameters.FullEffectiveHours == false)
                                        efectiveWorkHours = efectiveWorkHours.Value.AddHours(extraHours.Value.Hour).AddMinutes(extraHours.Value.Minute);
                                }
                            }


                            #endregion

                            // Month-exempt and weekly schedules are settled over a longer period
                            // by their own routines. Their return value becomes this method's
                            // result, and nothing below runs.
                            if (schedule.EmployeeHasSchedule) {
                                if (schedule.MonthIsento) {
                                    return ResumePackageHoursMonth(idEmployee, date, schedule, employeeParameters.HoursPackageAutomaticallyApproved, employeeParameters.HourPackageNeedEmployeeJustification, employeeParameters, dtEmployee);
                                }
                                else if (schedule.WeekSchedule) {
                                    // Implementação do regime semanal
                                    return ResumePackageHoursWeek(idEmployee, date, schedule, employeeParameters.HoursPackageAutomaticallyApproved, employeeParameters.HourPackageNeedEmployeeJustification, employeeParameters.HourPackageDayToUse, employeeParameters, dtEmployee);
                                }
                            }
                            else {
                                //Processing weekend schedule
                                if (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday) {
                                    // With no schedule on a weekend day, the schedule of the
                                    // preceding Friday is used to find the regime. A Saturday
                                    // steps back one day and a Sunday two, so weekend work by a
                                    // month-exempt or weekly employee still goes to the matching
                                    // routine.
                                    Schedules scheduleWeekend = new Schedules(_logic, idEmployee, date.DayOfWeek == DayOfWeek.Saturday ? date.AddDays(-1) : date.AddDays(-2), true, true);
                                    // A Friday schedule with neither regime falls through to the
                                    // daily calculation below.
                                    if (scheduleWeekend.EmployeeHasSchedule && (scheduleWeekend.MonthIsento || scheduleWeekend.WeekSchedule)) {
                                        if (scheduleWeekend.MonthIsento) {
                                            return ResumePackageHoursMonth(idEmployee, date, scheduleWeekend, employeeParameters.HoursPackageAutomaticallyApproved, employeeParameters.HourPackageNeedEmployeeJustification, employeeParameters, dtEmployee);
                                        }
                                        else if (scheduleWeekend.WeekSchedule) {
                                            return ResumePackageHoursWeek(idEmployee, date, scheduleWeekend, employeeParameters.HoursPackageAutomaticallyApproved, employeeParameters.HourPackageNeedEmployeeJustification, employeeParameters.HourPackageDayToUse, employeeParameters, dtEmployee);
                                        }
                                    }
                                }
                            }

                            Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Calc package hours for employee: {dtEmployee.Rows[0]["name"]}, " +
                                $"date: {date.ToString("yyyy-MM-dd")}, ID: {idEmployee}");

                            // Starts at zero, so a day that is not a package day, or has nothing
                            // to count, writes 0 or nothing at all.
                            valueToUpdate = 0;
                            // A day code string comes back, with holidays possibly given their own
                            // code. The code treats "1" as the Sunday code and "7" as the Saturday
                            // code, pairing them with the Sunday and Saturday parameters.
                            string dayOfWeek = SharedUtils.GetDayOhWeek(isHoliday, date);// definimos o tipo de dia da semana: sábado, domingo ou dia de semana
                            // Two separate day lists decide whether the day may earn minutes
                            // (positive) and whether it may lose them (negative). A day can be in
                            // both, one, or neither.
                            bool positiveDay = employeeParameters.HourPackageDayToUse.Contains(dayOfWeek);
                            Boolean negativeDay = employeeParameters.HourPackageDayToUseNegative.Contains(dayOfWeek);

                            // When the day is in neither list, the else branch only logs.
                            // valueToUpdate stays 0, so an existing row is set to 0 and no new row
                            // is inserted.
                            if (positiveDay || negativeDay) {
                                // The positive side needs a work resume. Without one, extraHours
                                // and the other values may be null, so only the negative-day
                                // checks run.
                                if (!string.IsNullOrEmpty(idWorkResume)) {
                                    // Night extra time is taken out of the extra hours before
                                    // anything counts. With night 00:30 and extra 02:00, 01:30 is
                                    // left. When night time equals or exceeds the extra time,
                                    // extra time becomes a midnight value, meaning zero.
                                    if (employeeParameters.HourPackageNotCountNightWork) {
                                        if (extraNight >= extraHours) {
                                            extraHours = new DateTime(2000, 1, 1, 0, 0, 0);
                                        }
                                        else {
                                            extraHours = extraHours.Value.AddHours(-extraNight.Value.Hour).AddMinutes(-extraNight.Value.Minute).AddSeconds(-extraNight.Value.Second);
                                        }
                                    }

                                    if (positiveDay) {
                                        Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Employee work on this day. Total extra hours to process: " + extraHours.Value.ToString("HH:mm:ss"));
                                        // On a holiday with this option set, the whole effective
                                        // working time counts instead of the extra time. For
                                        // example, 07:45 effective gives 465 minutes.
                                        if (employeeParameters.HourPackageFullDayHoliday == true && isHoliday == true) {//we have option on
                                            Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}It's holiday, and option hourPackageFullDayHoliday is active!");
                                            valueToUpdate = (efectiveWorkHours.Value.Hour * 60) + (efectiveWorkHours.Value.Minute);
                                        }
                                        else if (extraHours.Value.Hour < 0 || extraHours.Value.Minute < 0 || extraHours.Value.Second < 0 || (extraHours.Value.Hour == 0 && extraHours.Value.Minute == 0 && extraHours.Value.Second == 0)) {
                                            Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Employee does not have extra hours on this day");
                                        }
                                        else {
                                            Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Employees made extra hours! Going to Package hours!");
                                            // Sundays can use a separate rule that ignores how
                                            // much extra time was made. If none of the full-day,
                                            // half-day or fixed flags is set, the value stays 0.
                                            if (dayOfWeek.Equals("1") && _logic.Parameters.HourPackageDifferentValueSunday) {//If isHoliday, also process default day
                                                Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Day of week sunday and have different value to Sunday!");
                                                if (_logic.Parameters.HourPackageFullDaySunday) {
                                                    Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Add full day of work!");
                                                    valueToUpdate = (minWorkHours.Value.Hour * 60) + (minWorkHours.Value.Minute);
                                                }
                                                else if (_logic.Parameters.HourPackageHalfDaySunday) {
                                                    Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Add half day of work!");
                                                    valueToUpdate = ((minWorkHours.Value.Hour * 60) + (minWorkHours.Value.Minute)) / 2;
                                                }
                                                else if (_logic.Parameters.HourPackageFixedValueSunday) {
                                                    Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Add fixed value of work!");
                                                    valueToUpdate = _logic.Parameters.HourPackageFixedValueSundayMinutes;
                                                }
                                            }
                                            else {
                                                // The extra time becomes whole minutes, and seconds
                                                // are dropped. Exactly one of the split rules below
                                                // is applied, in this order of precedence.
                                                valueToUpdate = (extraHours.Value.Hour * 60) + (extraHours.Value.Minute);
                                                Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Normal package hours, value to process: " + valueToUpdate.ToString());
                                                // The first N minutes stay as paid extra hours and
                                                // only the rest goes to the package. With N = 30 and
                                                // 100 extra minutes, 70 go to the package and the
                                                // work resume shows 00:30 as extra hours. With 20
                                                // extra minutes the remainder is -10, so it is set
                                                // to 0 and the displayed extra hours are not
                                                // changed.
                                                if (employeeParameters.HourPackageFirstToExtraHours > 0) {
                                                    valueToUpdate -= employeeParameters.HourPackageFirstToExtraHours;
                                                    Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}First " + employeeParameters.HourPackageFirstToExtraHours + " minutes are for extra hours, remaining: " + valueToUpdate);
                                                    if (valueToUpdate > 0) {
                                                        TimeSpan toSeeHours = TimeSpan.FromMinutes(employeeParameters.HourPackageFirstToExtraHours);//para mostrar na tabela
                                                        // The displayed extra hours are written back to the
                                                        // work resume as a minimum-date value plus the
                                                        // duration, together with an hh:mm text.
                                                        _logic.DbMethods.changeWorkResumeExtraHoursToDisplay(idWorkResume, SharedUtils.GetMinimunDate().Add(toSeeHours), toSeeHours.ToString(@"hh\:mm"));
                                                    }
                                                    else {
                                                        Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Does not remaining any value to package hours!");
                                                        valueToUpdate = 0;
                                                    }
                                                }
                                                else if (employeeParameters.HourPackageFirstToPackageHours > 0) {
                                                    valueToUpdate -= employeeParameters.HourPackageFirstToPackageHours;
                                                    Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}First " + employeeParameters.HourPackageFirstToPackageHours + " minutes are for package hours, remaining: " + valueToUpdate);
                                                    if (valueToUpdate > 0) {
                                                        // toSeeHours must capture the surplus before
                                                        // valueToUpdate is replaced by N on the next line.
                                                        TimeSpan toSeeHours = TimeSpan.FromMinutes(valueToUpdate);//para mostrar na tabela
                                                        valueToUpdate = employeeParameters.HourPackageFirstToPackageHours;
                                                        _logic.DbMethods.changeWorkResumeExtraHoursToDisplay(idWorkResume, SharedUtils.GetMinimunDate().Add(toSeeHours), toSeeHours.ToString(@"hh\:mm"));
                                                    }
                                                    else {
                                                        valueToUpdate += employeeParameters.HourPackageFirstToPackageHours;
                                                        Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Does not remaining any value to extra hours!");
                                                        _logic.DbMethods.changeWorkResumeExtraHoursToDisplay(idWorkResume, new DateTime(2001, 1, 1, 0, 0, 0), "00:00");
                                                    }
                                                }
                                                else if (employeeParameters.HoursPackagePercent > 0) {
                                                    Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}First " + employeeParameters.HoursPackagePercent + " percent are for package hours!");
                                                    int extraMinutes = valueToUpdate;
                                                    valueToUpdate = (int)((employeeParameters.HoursPackagePercent / 100d) * extraMinutes);
                                                    extraMinutes -= valueToUpdate;
                                                    Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Value of packageHours: " + employeeParameters.HoursPackagePercent + ", value of extra hours: " + extraMinutes);
                                                    TimeSpan toSeeHours = TimeSpan.FromMinutes(extraMinutes);//para mostrar na tabela
                                                    _logic.DbMethods.changeWorkResumeExtraHoursToDisplay(idWorkResume, SharedUtils.GetMinimunDate().Add(toSeeHours), toSeeHours.ToString(@"hh\:mm"));
                                                }
                                                else if (employeeParameters.HourPackageNumberOfMinutesToAccumulateForEachExtraHours > 0 && employeeParameters.HourPackageDaysToUseNumberOfMinutesToAccumulateForEachExtraHours.Contains(dayOfWeek)) {
                                                    Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Only count " + employeeParameters.HourPackageNumberOfMinutesToAccumulateForEachExtraHours + " of each extra hours for package hours!");
                                                    valueToUpdate = employeeParameters.HourPackageNumberOfMinutesToAccumulateForEachExtraHours * extraHours.Value.Hour;
                                                }
                                                else if (employeeParameters.HourPackageOnlyUnroundedTimeOfExtraHoursCounts) {
                                                    Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Only remain unrounded extra hours counts for package hours!");
                                                    // Only the part of the extra time cut off by
                                                    // rounding goes to the package. aux starts as the
                                                    // full extra time and is rounded down to a block
                                                    // boundary below. The difference is what counts.
                                                    DateTime aux = extraHours.Value;
                                                    if (_logic.Parameters.RoundExtraHours) {
                                                        int timeRound = Convert.ToInt32(_logic.Parameters.MinTimeForExtraHours);
                                                        // The hour is split into blocks of the minimum
                                                        // extra-hours time. With 15, there are 4 blocks
                                                        // starting at minutes 0, 15, 30 and 45.
                                                        int blocks = 60 / timeRound;
                                                        for (int i = 0; i < blocks; i++) {
                                                            if (i == 0) {
                                                                // In the first block, any minute below one block is
                                                                // removed along with the seconds. Minute 0 is left
                                                                // as is.
                                                                if (aux.Minute > 0 && aux.Minute < timeRound) {
                                                                    aux = aux.AddMinutes(-aux.Minute);
                                                                    aux = aux.AddSeconds(-aux.Second);
                                                                }
                                                                continue;
                                                            }
                                                            else if (aux.Minute > timeRound * i && aux.Minute < timeRound * (i + 1)) {
                                                                int rememberAux = aux.Minute;
                                                                aux = aux.AddMinutes((timeRound * i) - rememberAux);
                                                                aux = aux.AddSeconds(-aux.Second);
                                                            }
                                                        }
                                                    }
                                                    // The rounded time is subtracted from the original.
                                                    // In the example, 01:37:20 minus 01:30:00 leaves
                                                    // 00:07:20, so the package gets 7 minutes. When
                                                    // rounding is off, aux equals extraHours and the
                                                    // result is 0.
                                                    DateTime valueNotRounded = extraHours.Value.AddHours(-aux.Hour).AddMinutes(-aux.Minute).AddSeconds(-aux.Second);
                                                    valueToUpdate = (valueNotRounded.Hour * 60) + (valueNotRounded.Minute);
                                                    if (valueToUpdate < 0) {
                                                        valueToUpdate = 0;
                                                    }
                                                }
                                                else {
                                                    // With no split rule configured, every whole extra
                                                    // minute goes to the package.
                                                    Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}All value to package hours!");
                                                    valueToUpdate = (extraHours.Value.Hour * 60) + (extraHours.Value.Minute);
                                                }
                                            }
                                        }
                                    }
                                    else {
                                        Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Employee does not have option to add positive value on this day");
                                    }
                                }
                                // The negative side runs after the positive one and subtracts from
                                // the same valueToUpdate. Credits and debits for the same day
                                // therefore net out before the limits are applied.
                                if (negativeDay) {
                                    Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Check absences");
                                    // Absences are only examined for a scheduled employee, because
                                    // the absence query needs the schedule's day start and end.
                                    if (schedule.EmployeeHasSchedule) {
                                        // The employee's current package balance, adjusted by the
                                        // month and quarter limits passed in. Late entries and
                                        // absences are checked against it to see whether they can
                                        // be covered.
                                        int hoursPackageTotalEmployee = getTotalHourPackage(idEmployee, employeeParameters.HourPackageMaxMonthMinutes, employeeParameters.HourPackageMaxMonthPass, employeeParameters.HourPackageMaxQuarterPass, employeeMaxMonthMinutes);
                                        // Set when any absence or late entry is compensated. It
                                        // stops the short-day check further down from taking the
                                        // same missing time a second time.
                                        bool hasValueToDiscount = false;
                                        dtAbsences = _logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployee, schedule.StartOfDay, schedule.EndOfDay, date, schedule.Isento, false, true);
                                        //verify employee absences
                                        if (dtAbsences != null && dtAbsences.Rows.Count > 0) {
                                            //caso a absence estivesse marcada para determinada compensação a code tem de ser aqui acimentada
                                            for (int i = 0; i < dtAbsences.Rows.Count; i++) {
                                                bool compensateAbsence = false; //para saber se a compensação é feita ou não
                                                bool discountAbsence = false; //discount absence from package hours
                                                Boolean addToEffectiveHours = true;
                                                // If either flag cannot be read, the error is logged
                                                // and the defaults stay: no package discount, and
                                                // adding to effective hours.
                                                try {
                                                    discountAbsence = Convert.ToBoolean(dtAbsences.Rows[i]["discountFromPackageHours"]);
                                                    addToEffectiveHours = Convert.ToBoolean(dtAbsences.Rows[i]["addToEffectiveHours"]);
                                                }
                                                catch (Exception e) {
                                                    Shared.Log.Error($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}", e);
                                                }
                                                // The absence length in minutes, from its hours and
                                                // minutes columns: 1 h 15 gives 75.
                                                int minutesAbsence = (Convert.ToInt32(dtAbsences.Rows[i]["hours"]) * 60) + Convert.ToInt32(dtAbsences.Rows[i]["minutes"]); //por absence

                                                // Absences with this fixed reason id, or early
                                                // exits, are compensated automatically only when the
                                                // employee allows it. An absence of at least the
                                                // expected working time is compensated only if
                                                // full-day discounts are permitted, and no balance
                                                // check is made.
                                                if (dtAbsences.Rows[i]["idReason"].ToString() == "64696ecc-4ffd-4e76-b646-67b947444cbb" ||
                                                    dtAbsences.Rows[i]["idReason"].ToString() == EAbsenceType.EarlyExit) {
                                                    //atrasos ou faltas
                                                    if (employeeParameters.HourPackageUseAutomaticallyAbsences == true) {
                                                        Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Discount hours for the absence");
                                                        if ((minWorkHours.Value.Hour * 60) + (minWorkHours.Value.Minute) <= minutesAbsence) {
                                                            if (employeeParameters.HourPackagePermitDiscountFullDayOfAbsence) {
                                                                compensateAbsence = true;
                                                                hasValueToDiscount = true;
                                                            }
                                                        }
                                                        else if (minutesAbsence > hoursPackageTotalEmployee)// para caso o funcionário não tenha tantos horas para descontar
                                                        {
                                                            Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Not enough package hours to discount! minutesAbsence: " + minutesAbsence + ", totalHoursPackage: " + hoursPackageTotalEmployee);
                                                            if (employeeParameters.HoursPackageNegativeValues) //se funcionario pode ficar a saldo negativo ou não
                                                            {
                                                                Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Is permited to have negative values, continue processing");
                                                                compensateAbsence = true;
                                                                hasValueToDiscount = true;
                                                            }
                                                            else {
                                                                Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Is not permited to have negative values, ignore justification");
                                                            }
                                                        }
                                                        else {
                                                            compensateAbsence = true;
                                                            hasValueToDiscount = true;
                                                            Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Employee has value to discount on absence");
                                                        }
                                                    }
                                                    else {
                                                        Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Not allow to automatic discount on absences");
                                                    }
                                                }
                                                else if (dtAbsences.Rows[i]["idReason"].ToString() == EAbsenceType.LateEntry) {
                                                    //atrasos no chegar
                                                    if (employeeParameters.HourPackageUseAutomaticallyDelays) {
                                                        if (minutesAbsence > hoursPackageTotalEmployee) {// para caso o funcionário não tenha tantos horas para descontar
                                                            Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Not enough package hours to discount! minutesAbsence: " + minutesAbsence + ", totalHoursPackage: " + hoursPackageTotalEmployee);
                                                            if (employeeParameters.HoursPackageNegativeValues) {//se funcionario pode ficar a saldo negativo ou não
                                                                Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Is permited to have negative values, continue processing");
                                                                compensateAbsence = true;
                                                                hasValueToDiscount = true;
                                                            }
                                                            else {
                                                                Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Is not permited to have negative values, ignore justification");
                                                            }
                                                        }
                                                        else {
                                                            compensateAbsence = true;
                                                            hasValueToDiscount = true;
                                                            Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Employee has value to discount on lates");
                                                        }
                                                    }
                                                    else {
                                                        Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Not allow to automatic discount on lates");
                                                    }
                                                }
                                                else {
                                                    // Other reasons are not compensated or rewritten.
                                                    // They subtract from the package only when flagged,
                                                    // but when addToEffectiveHours is set they still
                                                    // count as worked time. That raises
                                                    // efectiveWorkHours for the short-day check and the
                                                    // holiday fixed value below.
                                                    if (discountAbsence) {
                                                        //outras ausencias? ausencia a 100% tipo medica ou outro motivo, onde o parametro diga q é necessário descontar no package hours
                                                        Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Employees have package hours absence that discount");
                                                        valueToUpdate -= (Convert.ToInt32(dtAbsences.Rows[i]["hours"]) * 60) + Convert.ToInt32(dtAbsences.Rows[i]["minutes"]);
                                                        if (addToEffectiveHours) {
                                                            efectiveWorkHours = efectiveWorkHours.Value.AddHours(Convert.ToInt32(dtAbsences.Rows[i]["hours"])).AddMinutes(Convert.ToInt32(dtAbsences.Rows[i]["minutes"]));//Adiciona hoo unfoldedWorkDay
                                                        }
                                                    }
                                                    else {
                                                        Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Employees have justified absence that does not discount");
                                                        if (addToEffectiveHours) {
                                                            efectiveWorkHours = efectiveWorkHours.Value.AddHours(Convert.ToInt32(dtAbsences.Rows[i]["hours"])).AddMinutes(Convert.ToInt32(dtAbsences.Rows[i]["minutes"]));//Adiciona hoo unfoldedWorkDay
                                                        }
                                                    }
                                                }
                                                // A compensated absence is subtracted, and its
                                                // reason is changed to a fixed id.
                                                // UpdateAbsencesInfo then runs again for the day
                                                // after each such change.
                                                if (compensateAbsence) {
                                                    Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Discount hours for the delay : " + minutesAbsence);
                                                    valueToUpdate -= (Convert.ToInt32(dtAbsences.Rows[i]["hours"]) * 60) + Convert.ToInt32(dtAbsences.Rows[i]["minutes"]);
                                                    _logic.DbMethods.updateAbsencesReason(dtAbsences.Rows[i]["idAbsences"].ToString(), "ecc9338f-64ed-4ce0-84df-4be195cd4757"); //all good
                                                    UpdateAbsencesInfo(idEmployee, date);
                                                }
                                            }
                                        }
                                        else {
                                            Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Employees does not have absences");
                                        }

                                        // Any shortfall of effective time against expected time is
                                        // subtracted, but only when no absence was compensated
                                        // above.
                                        if (employeeParameters.HourPackagePermitDiscountEffectiveWorkLessThanExpectedWork && !hasValueToDiscount) {
                                            Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Check if employee work less than expected");
                                            TimeSpan tsExpected = minWorkHours.Value.TimeOfDay;
                                            TimeSpan tsEffective = efectiveWorkHours.Value.TimeOfDay;
                                            Shared.Log.Debug($"tsExpected: {tsExpected.ToString(@"hh\:mm")}, tsEffective: {tsEffective.ToString(@"hh\:mm")}");
                                            if (tsExpected > tsEffective) {
                                                Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Employee work less than expected, discount from package hours");
                                                TimeSpan toDiscount = tsExpected - tsEffective;
                                                bool discount = true;
                                                // The tolerance is given in minutes, and a shortfall
                                                // below it is forgiven. With 08:00 expected and
                                                // 07:50 effective, the 10-minute shortfall is
                                                // forgiven under a 15-minute tolerance and
                                                // subtracted under a 5-minute one.
                                                if (_logic.Parameters.MaxAbsencesWorkDays > 0) {
                                                    Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Employee has tolerance, check if greater");
                                                    TimeSpan timeSpanTolerance = TimeSpan.FromMinutes(_logic.Parameters.MaxAbsencesWorkDays);
                                                    if (toDiscount < timeSpanTolerance) {
                                                        discount = false;
                                                        Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Tolerance is greater, do not discount");
                                                    }
                                                }
                                                if (discount) {
                                                    Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Value to discount: " + (int)toDiscount.TotalMinutes);
                                                    valueToUpdate -= (int)toDiscount.TotalMinutes;
                                                }
                                            }
                                        }
                                    }
                                }
                                else {
                                    Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Employee does not have option to add negative value on this day");
                                }

                                // On a holiday with enough effective time, the value is raised to
                                // the fixed holiday amount if it is lower. A higher earned value
                                // is kept.
                                if (isHoliday && employeeParameters.HourPackageHolidayFixedValue > 0 && efectiveWorkHours.Value.TimeOfDay.TotalMinutes >= employeeParameters.HourPackageHolidayMinTimeToUseFixedValue
                                    && valueToUpdate < employeeParameters.HourPackageHolidayFixedValue) {
                                    valueToUpdate = employeeParameters.HourPackageHolidayFixedValue;
                                }
                                if (isHoliday) {
                                    // Reason configurations can grant extra minutes on holidays.
                                    // Without any configuration rows, this whole block adds
                                    // nothing.
                                    System.Data.DataTable dt = _logic.DbMethods.GetAllHoursPackageReasonsConfigurations();
                                    if (dt != null && dt.Rows.Count > 0) {
                                        if (dtAbsences == null) {
                                            dtAbsences = _logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployee, schedule.StartOfDay, schedule.EndOfDay, date, schedule.Isento, false, true);
                                        }
                                        if (dtAbsences != null && dtAbsences.Rows.Count > 0) {
                                            // Only the first absence whose reason has a
                                            // configuration adds its minutes. The break stops any
                                            // further absences from adding more.
                                            foreach (DataRow dataRow in dtAbsences.Rows) {
                                                DataRow[] foundRows = dt.Select($"idReasons = '{dataRow["idReason"]}'");
                                                if (foundRows != null && foundRows.Length > 0) {
                                                    valueToUpdate += Convert.ToInt32(foundRows[0]["numberMinutes"]);
                                                    break;
                                                }
                                            }
                                        }
                                        // A separate configuration row under a fixed reason id
                                        // adds its minutes once when the employee has a vacation
                                        // record on this date.
                                        DataRow[] foundRowsVacation = dt.Select("idReasons = '00000000-0000-0000-0000-000000000000'");
                                        if (foundRowsVacation != null && foundRowsVacation.Length > 0) {
                                            System.Data.DataTable dtVacation = _logic.DbMethods.GetEmployeeVacationFromDate(idEmployee, date);
                                            if (dtVacation != null && dtVacation.Rows.Count > 0) {
                                                valueToUpdate += Convert.ToInt32(foundRowsVacation[0]["numberMinutes"]);
                                            }
                                        }
                                    }
                                }
                                // The multipliers below apply to positive values only, so debits
                                // are never scaled. Only the first matching rule applies, and
                                // holiday takes precedence over Sunday and Saturday.
                                if (valueToUpdate > 0) {
                                    if (isHoliday && employeeParameters.HourPackageHolidayPercentage > 0) {
                                        // Integer arithmetic, multiplying before dividing: 90
                                        // minutes at 150 percent gives 135.
                                        valueToUpdate = valueToUpdate * employeeParameters.HourPackageHolidayPercentage / 100;
                                    }
                                    else if (dayOfWeek == "1" && employeeParameters.HourPackageDayToUse.Contains(dayOfWeek) && employeeParameters.HourPackageSundayPercentage > 0) {
                                        valueToUpdate = valueToUpdate * employeeParameters.HourPackageSundayPercentage / 100;
                                    }
                                    else if (dayOfWeek == "7" && employeeParameters.HourPackageDayToUse.Contains(dayOfWeek) && employeeParameters.HourPackageSaturdayPercentage > 0) {
                                        valueToUpdate = valueToUpdate * employeeParameters.HourPackageSaturdayPercentage / 100;
                                    }
                                    else if (employeeParameters.HourPackageFirstHourPercentage > 0 || employeeParameters.HourPackageSecondHourPercentage > 0 || employeeParameters.HourPackageThirdHourPercentage > 0) {
                                        int finalMinutes = 0;
                                        int secondMinutes = 0;
                                        int thirdMinutes = 0;
                                        if (valueToUpdate > 120 && employeeParameters.HourPackageThirdHourPercentage > 0) {
                                            thirdMinutes = valueToUpdate - 120;
                                            valueToUpdate = 120;
                                            thirdMinutes = thirdMinutes * employeeParameters.HourPackageThirdHourPercentage / 100;
                                        }
                                        if (valueToUpdate > 60 && employeeParameters.HourPackageSecondHourPercentage > 0) {
                                            secondMinutes = valueToUpdate - 60;
                                            valueToUpdate = 60;
                                            secondMinutes = secondMinutes * employeeParameters.HourPackageSecondHourPercentage / 100;
                                        }
                                        if (valueToUpdate > 0) {
                                            finalMinutes = valueToUpdate;
                                            finalMinutes = finalMinutes * (employeeParameters.HourPackageFirstHourPercentage > 0 ? employeeParameters.HourPackageFirstHourPercentage : 100) / 100;
                                        }
                                        valueToUpdate = finalMinutes + secondMinutes + thirdMinutes;
                                    }
                                }

                                #region discount minutes logic
                                //ver se existe algum horas package no mês para somar a este dia
                                System.Data.DataTable dtPackageMonthMinutes = _logic.DbMethods.GetTotalHoursPackageFromMonthOfEmployee(idEmployee, date.Month, date.Year, date.Day);
                                // The month total fetched just above is read from its first cell.
                                // A value that cannot be converted, such as a database null,
                                // counts as 0.
                                int minutesFromPackageMonth = 0;
                                if (dtPackageMonthMinutes.Rows.Count > 0) {
                                    try {
                                        minutesFromPackageMonth = Convert.ToInt32(dtPackageMonthMinutes.Rows[0][0]);
                                    }
                                    catch {
                                        minutesFromPackageMonth = 0;
                                    }
                                }
                                Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}value To Update before conditions: " + valueToUpdate);
                                // A debit is capped first by the daily limit and then by what is
                                // left of the monthly limit. With a -60 daily limit, -90 becomes
                                // -60. With the month already at -100 and a -120 limit, -60
                                // becomes -20.
                                if (valueToUpdate < 0) {//valor negativo, logo tem que descontar
                                    Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Negative value, has to discount");
                                    if (valueToUpdate < employeeMaxDayMinutes && employeeMaxDayMinutes < 0) {
                                        Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Minutes to discount greater than the defined for the day!:   " + valueToUpdate + "  <  " + employeeMaxDayMinutes);
                                        valueToUpdate = employeeMaxDayMinutes;
                                    }
                                    if (valueToUpdate + minutesFromPackageMonth < employeeMaxMonthMinutes &&
                                        employeeMaxMonthMinutes < 0) {
                                        Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Minutes to discount greater than the defined to the max of the month, valueToUpdate: " + valueToUpdate + " + monthValue: " + minutesFromPackageMonth + "  >  " + employeeMaxMonthMinutes);
                                        valueToUpdate = employeeMaxMonthMinutes - minutesFromPackageMonth;
                                    }
                                }
                                else if (valueToUpdate >= employeeParameters.HourPackageMinDayMinutes) {
                                    if (_logic.Parameters.HourPackageRoundValues == true) {
                                        int block = _logic.Parameters.HourPackageRoundValuesBlock;
                                        // Rounding uses the remainder by the block size. With a
                                        // 15-minute block and 52 minutes, the remainder is 7, so
                                        // rounding down gives 45 and rounding up gives 60. When
                                        // neither direction flag is set, the value is unchanged.
                                        int reminder = valueToUpdate % block;
                                        if (_logic.Parameters.HourPackageRoundLower) {
                                            valueToUpdate -= reminder;
                                        }
                                        else if (_logic.Parameters.HourPackageRoundHigher && reminder > 0) {
                                            valueToUpdate += block - reminder;
                                        }
                                    }
                                    // Caps are applied after rounding, so a capped value may not
                                    // be a multiple of the block. A 120 daily cap turns 130 into
                                    // 120. With 550 already this month and a 600 monthly cap, 120
                                    // becomes 50.
                                    if (valueToUpdate > employeeParameters.HourPackageMaxDayMinutes && employeeParameters.HourPackageMaxDayMinutes > 0) {
                                        Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Minutes to add greater than the defined for the day!:   " + valueToUpdate + "  >  " + employeeParameters.HourPackageMaxDayMinutes);
                                        valueToUpdate = employeeParameters.HourPackageMaxDayMinutes;
                                    }
                                    if (valueToUpdate + minutesFromPackageMonth > employeeParameters.HourPackageMaxMonthMinutes && employeeParameters.HourPackageMaxMonthMinutes > 0) {
                                        Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Minutes to add greater than the defined to the max of the month, valueToUpdate: " + valueToUpdate + " + monthValue: " + minutesFromPackageMonth + "  >  " + employeeParameters.HourPackageMaxMonthMinutes);
                                        valueToUpdate = employeeParameters.HourPackageMaxMonthMinutes - minutesFromPackageMonth;
                                    }
                                }
                                else {
                                    valueToUpdate = 0;
                                    Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}Not enough minutes to count to package hours!");
                                }
                                Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}value To Update after conditions: " + valueToUpdate);
                                #endregion

                            }
                            else {
                                Shared.Log.Debug($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}This day is not day of package hours");
                            }
                            // A new row is inserted only for a non-zero value. An existing row is
                            // always updated, even to 0, which clears an earlier value for the
                            // day.
                            if (dtPackageHoursDay == null || dtPackageHoursDay.Rows.Count == 0) {
                                if (valueToUpdate != 0) {
                                    // The new row carries a fixed reason id. Approval comes from
                                    // the employee setting, and the last argument is true when no
                                    // employee justification is needed.
                                    _logic.DbMethods.InsertHoursPackageResume(idEmployee, valueToUpdate, date, employeeParameters.HoursPackageAutomaticallyApproved, "28e78659-e182-484f-9a16-3db0aaffd012", !employeeParameters.HourPackageNeedEmployeeJustification);
                                }
                            }
                            else {
                                _logic.DbMethods.UpdateHoursPackageResume(dtPackageHoursDay.Rows[0]["idHoursPackageResume"].ToString(), valueToUpdate);
                            }
                            // Runs after the day row is written, so the package table is rebuilt
                            // with this day's value included.
                            updateHoursPackageTable(idEmployee, date, employeeParameters, dtEmployee);
                        }
                    }
                    catch (Exception ex2) {
                        // Any error inside the calculation is only logged. Rows deleted or updated
                        // before the failure stay as they are.
                        Shared.Log.Error($"{((_logic.DbMethods.UseCloud) ? _logic.DbMethods.AccountID + " " : "")}saveWorkResume: if (_logic.Parameters.defaultHourPackage)  ", ex2);
                    }
                }

            }

            // Apart from the month and week delegations, every return gives true, even after a
            // logged error. Callers cannot tell from the result whether a value was stored.
            return true;

        }
    }
}
