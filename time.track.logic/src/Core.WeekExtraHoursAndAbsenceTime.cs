/*
 * Books an employee's extra hours for one day into typed buckets, and computes how much of an
 * absence counts against a schedule. AddExtraHoursWeekSchedule trims the amount and may round it
 * down. It then looks up the types that apply to the employee or country and fills them in a fixed
 * order, calling DbMethods.AddExtraHours once per bucket: the monthly-limit types first, then the
 * over-two-hours and over-one-hour tiers, then a base type. CalculateAbsenceTime rebases the
 * absence onto the day and clips it to the schedule via GetAbsenceDurationWithSchedule. It
 * subtracts overlapping breaks from GetTotalBreaksTimeOnAbsence and caps the result at the day's
 * expected hours.
 */
#region Using Directives

using DataLayer;


using log4net;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using time.track.utils;
#endregion
namespace time.track.logic
{
    public partial class Core
    {
        #region private fields
        #endregion

        public void AddExtraHoursWeekSchedule(string idEmployee, DateTime date, TimeSpan extraHours, DataTable dtEmployee, string idCountry)
        {
            // Drops the seconds component so only whole minutes and hours are booked, e.g. 1:37:42
            // becomes 1:37:00; milliseconds are not touched.
            extraHours = extraHours.Subtract(TimeSpan.FromSeconds(extraHours.Seconds));

            Boolean differentTypesExtraHours = false;
            try
            {
                if (dtEmployee.Rows.Count > 0)
                    differentTypesExtraHours = Convert.ToBoolean(dtEmployee.Rows[0]["differentTypeExtraHours"]);
            }
            catch (Exception e)
            {
                // On a read or conversion failure the error is logged, prefixed with the account
                // ID when running on the cloud, and the flag stays false, so the shared or country
                // types are used instead of per-employee ones.
                Shared.Log.Error("" + (_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : ""), e);
            }


            //arrendondamento de horas extras
            #region round extra hours
            double auxQuantidade;
            if (_logic.Parameters.RoundParamExtraHours == true)
            {
                // MinTimeForExtraHours is the rounding step in minutes and must be nonzero because
                // it divides 60; with 15 the loop runs 4 times.
                int minutesStage = Convert.ToInt32(_logic.Parameters.MinTimeForExtraHours);
                int vezes = 60 / minutesStage;

                for (int iter = 0; iter < vezes; iter++)
                {
                    if (iter == 0)
                    {
                        // Minutes strictly between 0 and one step are removed, e.g. 0:10 with a
                        // 15-minute step becomes 0:00 and is then rejected below.
                        if (extraHours.Minutes > 0 && extraHours.Minutes < minutesStage)
                            extraHours = extraHours.Subtract(TimeSpan.FromMinutes(extraHours.Minutes));
                    }
                    else
                    {
                        // Floors minutes lying strictly between two multiples of the step down to
                        // the lower one, e.g. 1:37 with step 15 matches at iter 2 and gets 30-37 =
                        // -7 minutes, giving 1:30; minutes exactly on a multiple such as 1:45 are
                        // kept.
                        if (extraHours.Minutes > minutesStage * iter && extraHours.Minutes < minutesStage * (iter + 1))
                        {
                            int minutos = extraHours.Minutes;
                            extraHours = extraHours.Add(TimeSpan.FromMinutes(minutesStage * iter - minutos));
                        }
                    }
                }
                auxQuantidade = extraHours.TotalHours;
            }
            else
                auxQuantidade = extraHours.TotalHours;
            #endregion
            // Two decimal places of hours, e.g. 1:20 gives 1.3333 and is stored as 1.33.
            auxQuantidade = Math.Round(auxQuantidade, 2);

            // Nothing is written when rounding leaves zero or the input was negative.
            if (auxQuantidade <= 0)
                return;

            //Tipos de hora extra
            Dictionary<string, string> dictTypesHorasExtras = new Dictionary<string, string>();
            Boolean typeHorasByCountry = false;


            //Tipos de hora extra funcionario
            DataTable dtTypeExtraHours;
            // Type source: per-employee types when the employee row enables them; otherwise all
            // types for the one fixed country ID, else the country's types with a fallback to all
            // types when the country has none.
            if (differentTypesExtraHours)
                dtTypeExtraHours = _logic.DbMethods.GetEmployeesTypeExtraHours(idEmployee);
            else
            {
                if (idCountry == "45eebe60-f844-40e1-92d5-c1cc1527b450")
                    dtTypeExtraHours = _logic.DbMethods.GetAllTypeExtraHours();
                else
                {
                    dtTypeExtraHours = _logic.DbMethods.GetTypeExtraHoursByCountry(idCountry);
                    if (dtTypeExtraHours == null || dtTypeExtraHours.Rows.Count == 0)
                        dtTypeExtraHours = _logic.DbMethods.GetAllTypeExtraHours();
                    else
                        typeHorasByCountry = true;
                }
            }

            if (dtTypeExtraHours != null && dtTypeExtraHours.Rows.Count != 0)
            {
                for (int i = 0; i < dtTypeExtraHours.Rows.Count; i++)
                {
                    string auxId = dtTypeExtraHours.Rows[i]["idTypeExtraHours"].ToString();
                    // Keys are type IDs; the value is the per-country ID or the literal text
                    // "NULL", passed through to AddExtraHours. A type ID repeated in the table
                    // makes Dictionary.Add throw.
                    if (Convert.ToDecimal(dtTypeExtraHours.Rows[i]["factor"]) > 0)//Apenas tipos de hora que devem ser contabilizados
                        dictTypesHorasExtras.Add(auxId, typeHorasByCountry ? dtTypeExtraHours.Rows[i]["idTypeExtraHoursByCountry"].ToString() : "NULL");
                }
            }
            // Limite de horas por mes (apenas para portugal)
            if (dictTypesHorasExtras.ContainsKey("20bc091b-dfce-43d9-b09d-d45a989ff211"))
            {
                // The key passed the dictionary check, so this filter finds the row that carries
                // the monthly cap in numberHours.
                DataRow[] drTypePortugalLimit = dtTypeExtraHours.Select(string.Format("idTypeExtraHours = '{0}'", "20bc091b-dfce-43d9-b09d-d45a989ff211"));
                if (drTypePortugalLimit.Length != 0)
                {
                    int numberHours = Convert.ToInt32(drTypePortugalLimit[0]["numberHours"]);

                    if (numberHours > 0)
                    {
                        double totalPreviousValue = 0;
                        // Sums hours already booked this month before the current day: from the
                        // 1st at midnight up to one second before this day's midnight.
                        DataTable dtPreviousExtraHours = _logic.DbMethods.GetEmployeeDatePeriodExtraHours(idEmployee, new DateTime(date.Year, date.Month, 1), (date.Date).AddSeconds(-1));

                        for (int i = 0; i < dtPreviousExtraHours.Rows.Count; i++)
                        {
                            totalPreviousValue += Convert.ToDouble(dtPreviousExtraHours.Rows[i]["quantity"]);
                        }

                        // When the cap is already reached, nothing is booked here and the full
                        // amount falls through to the later types.
                        if (totalPreviousValue < numberHours)
                        {
                            if (totalPreviousValue + auxQuantidade > numberHours)
                            {
                                // Books only what fits under the cap and carries the rest on, e.g.
                                // cap 10, previous 8, today 3.5 gives 2 here and 1.5 continues.
                                double hoursUpToLimit = numberHours - totalPreviousValue;
                                if (hoursUpToLimit > 0)
                                {
                                    _logic.DbMethods.AddExtraHours(date, hoursUpToLimit.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff211", idEmployee, dictTypesHorasExtras["20bc091b-dfce-43d9-b09d-d45a989ff211"], date);
                                }
                                auxQuantidade -= hoursUpToLimit;
                            }
                            else
                            {
                                if (auxQuantidade > 0)
                                {
                                    _logic.DbMethods.AddExtraHours(date, auxQuantidade.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff211", idEmployee, dictTypesHorasExtras["20bc091b-dfce-43d9-b09d-d45a989ff211"], date);
                                }
                                // The whole amount fitted under the cap, so no other type receives
                                // hours.
                                return;
                            }
                        }
                    }
                }
            }

            // Limite de horas (apenas para portugal)
            if (dictTypesHorasExtras.ContainsKey("20bc091b-dfce-43d9-b09d-d45a989ff212"))
            {
                DataRow[] drTypePortugalLimitYear = dtTypeExtraHours.Select(string.Format("idTypeExtraHours = '{0}'", "20bc091b-dfce-43d9-b09d-d45a989ff212"));
                if (drTypePortugalLimitYear.Length != 0)
                {
                    int numberHours = Convert.ToInt32(drTypePortugalLimitYear[0]["numberHours"]);

                    if (numberHours > 0)
                    {
                        double totalPreviousValue = 0;
                        // Unlike the block above, the end of this range is the day's DateTime
                        // itself rather than one second before it.
                        DataTable dtPreviousExtraHours = _logic.DbMethods.GetEmployeeDatePeriodExtraHours(idEmployee, new DateTime(date.Year, date.Month, 1), date);

                        for (int i = 0; i < dtPreviousExtraHours.Rows.Count; i++)
                        {
                            totalPreviousValue += Convert.ToDouble(dtPreviousExtraHours.Rows[i]["quantity"]);
                        }

                        // Once the cap is met or exceeded, every remaining hour goes to this type
                        // and the tiering below is skipped.
                        if (totalPreviousValue >= numberHours)
                        {
                            if (auxQuantidade > 0)
                            {
                                _logic.DbMethods.AddExtraHours(date, auxQuantidade.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff212", idEmployee, dictTypesHorasExtras["20bc091b-dfce-43d9-b09d-d45a989ff212"], date);
                            }
                            return;
                        }
                    }
                }
            }

            // Tiering peels hours from the top: the part above 2 goes to this type and 2 remain,
            // e.g. 3.75 books 1.75 here. Without this type, the next tier takes everything above
            // 1.
            if (auxQuantidade > 2 && dictTypesHorasExtras.ContainsKey("61ca2efd-80c3-4d0c-b8ad-7a56159e3e0d"))//mais de 2 horas
            {
                double valueFifty = auxQuantidade - 2;
                if (valueFifty > 0)
                {
                    _logic.DbMethods.AddExtraHours(date, valueFifty.ToString(), "61ca2efd-80c3-4d0c-b8ad-7a56159e3e0d", idEmployee, dictTypesHorasExtras["61ca2efd-80c3-4d0c-b8ad-7a56159e3e0d"], date);
                }
                auxQuantidade -= valueFifty;
            }

            // The part above 1 goes to this type and exactly 1 remains, e.g. 2 books 1 here.
            if (auxQuantidade > 1 && dictTypesHorasExtras.ContainsKey("79435897-22bf-496a-a950-08b513743935"))//mais de 1 hora
            {
                double value = auxQuantidade - 1;
                if (value > 0)
                {
                    _logic.DbMethods.AddExtraHours(date, value.ToString(), "79435897-22bf-496a-a950-08b513743935", idEmployee, dictTypesHorasExtras["79435897-22bf-496a-a950-08b513743935"], date);
                }
                auxQuantidade -= value;
            }

            // The remaining hours, at most 1 when both tiers above exist, go to the first of these
            // two base types present.
            if (dictTypesHorasExtras.ContainsKey("053cca18-f573-4429-aef3-dec5258c3a5b"))
            {
                if (auxQuantidade > 0)
                {
                    _logic.DbMethods.AddExtraHours(date, auxQuantidade.ToString(), "053cca18-f573-4429-aef3-dec5258c3a5b", idEmployee, dictTypesHorasExtras["053cca18-f573-4429-aef3-dec5258c3a5b"], date);
                }
            }
            //hora normal 
            else if (dictTypesHorasExtras.ContainsKey("195c9bcd-dd1d-4396-b276-58519eb3b540"))//Apenas para PORTUGAL
            {
                if (auxQuantidade > 0)
                {
                    _logic.DbMethods.AddExtraHours(date, auxQuantidade.ToString(), "195c9bcd-dd1d-4396-b276-58519eb3b540", idEmployee, dictTypesHorasExtras["195c9bcd-dd1d-4396-b276-58519eb3b540"], date);
                }
            }
            else
            {
                // No base type applies, so the remainder is only logged at debug level and never
                // stored.
                Shared.Log.Debug("" + (_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "There are " + auxQuantidade + " extraHours that not be contabelized for employee " + idEmployee + " on day " + Utils.DateTimeToString(date) + "!");
            }
        }

        /// <summary>
        /// Returns zero for a null schedule; otherwise the absence clipped to the schedule, less
        /// breaks inside it, capped at the expected hours with seconds dropped.
        /// </summary>
        public TimeSpan CalculateAbsenceTime(Schedules schedule, DateTime day, DateTime absenceStart, DateTime absenceStop, TimeSpan durationOfBreak)
        {
            // A year before 2010 marks a time-only value, which is moved onto the given day with
            // its time of day kept.
            if (absenceStart.Year < 2010)
                absenceStart = new DateTime(day.Year, day.Month, day.Day, absenceStart.Hour, absenceStart.Minute, absenceStart.Second);

            if (absenceStop.Year < 2010)
                absenceStop = new DateTime(day.Year, day.Month, day.Day, absenceStop.Hour, absenceStop.Minute, absenceStop.Second);

            // A stop earlier than the start means the absence crosses midnight, e.g. 22:00 to
            // 02:00 ends at 02:00 the next day.
            if (absenceStop < absenceStart)
                absenceStop = absenceStop.AddDays(1);

            if (schedule == null)
                return new TimeSpan();

            // The expected hours are held in the time of day of a DateTime; on a weekday with a
            // week schedule and a midnight value, a fifth of MinWeekWorkHours' time of day is used
            // instead, e.g. 20:00 gives 4 hours.
            var hoursToCompleteDay = schedule.ExpectedWorkHours;
            //Horario semanal/ flexivel
            if (schedule.WeekSchedule && hoursToCompleteDay.Hour == 0 && hoursToCompleteDay.Minute == 0 && hoursToCompleteDay.Second == 0 &&
                day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday)
            {
                double divisionTime = schedule.MinWeekWorkHours.TimeOfDay.TotalHours / 5.0;
                hoursToCompleteDay = hoursToCompleteDay.AddHours(divisionTime);
            }

            var absenceWithScheduleTime = GetAbsenceDurationWithSchedule(schedule.EntryHourDate, schedule.ExitHourDate, absenceStart, absenceStop, schedule.Isento);
            var breaksTimeOnAbsence = GetTotalBreaksTimeOnAbsence(absenceStart, absenceStop, schedule.BreaksList, durationOfBreak);

            // Breaks are subtracted only when smaller than the clipped absence; otherwise the
            // absence is left unchanged rather than going to zero or below.
            if (absenceWithScheduleTime > breaksTimeOnAbsence)
                absenceWithScheduleTime = absenceWithScheduleTime.Subtract(breaksTimeOnAbsence);

            // The cap uses hours and minutes only; when the expected hours stay at midnight, as on
            // weekends, every nonnegative absence returns zero.
            var absenceTimeToReturn = new TimeSpan(hoursToCompleteDay.Hour, hoursToCompleteDay.Minute, 0);
            if (absenceWithScheduleTime >= absenceTimeToReturn)
                return absenceTimeToReturn;

            return absenceWithScheduleTime;
        }

        /// <summary>
        /// Calcula os tempos de  falta de acordo com o horario
        /// </summary>
        public TimeSpan GetAbsenceDurationWithSchedule(DateTime startScheduleAux, DateTime endScheduleAux, DateTime absenceStartAux, DateTime absenceStopAux, bool isento)
        {
            // Returned when no case matches, e.g. an absence that ends at or before the entry
            // hour.
            TimeSpan durationAbsenceWithSchedule = TimeSpan.Zero;

            // Exempt schedules count the raw absence length with no clipping to entry or exit.
            if (isento)
                return absenceStopAux.Subtract(absenceStartAux);

            //falta durante todo o expediente
            if (absenceStartAux <= startScheduleAux && absenceStopAux >= endScheduleAux)
            {
                var differenceSchedule = endScheduleAux.Subtract(startScheduleAux);
                // The span's hours and minutes are returned with one whole day added, so in
                // CalculateAbsenceTime this normally exceeds the cap and the expected hours are
                // returned.
                return new TimeSpan(1, differenceSchedule.Hours, differenceSchedule.Minutes, 0);
            }

            //falta antes da hora de entrada
            if (absenceStartAux < startScheduleAux && absenceStopAux > startScheduleAux)
            {
                // Counts only from the entry hour, e.g. schedule 9:00 to 18:00 and absence 8:00 to
                // 11:00 give 2 hours.
                return absenceStopAux.Subtract(startScheduleAux);
            }

            //falta depois da hora de saida
            if (absenceStopAux > endScheduleAux && absenceStartAux < endScheduleAux)
            {
                // Counts only up to the exit hour, e.g. absence 16:00 to 19:00 against an 18:00
                // exit gives 2 hours.
                return endScheduleAux.Subtract(absenceStartAux);
            }

            //falta a dentro do horario não é necessario descontar nada
            if (startScheduleAux <= absenceStartAux && endScheduleAux >= absenceStopAux)
            {
                return absenceStopAux.Subtract(absenceStartAux);
            }

            //falta depois da hora de saida
            if (absenceStopAux > endScheduleAux && absenceStartAux > startScheduleAux)
            {
                return endScheduleAux.Subtract(absenceStartAux);
            }

            return durationAbsenceWithSchedule;
        }

        /// <summary>
        /// Calcula os tempos de intervalo que o funcionario esta dentro de um determinado periodo de falta
        /// </summary>
        private TimeSpan GetTotalBreaksTimeOnAbsence(DateTime absenceStart, DateTime absenceStop, List<Breaks> breaksList, TimeSpan durationOfBreak)
        {
            // Both ends are moved onto a fixed date with seconds dropped, so only hour and minute
            // are compared with EntryHour and ExitHour.
            DateTime absenceStartAux = new DateTime(1, 1, 1, absenceStart.Hour, absenceStart.Minute, 0);
            DateTime absenceEndAux = new DateTime(1, 1, 1, absenceStop.Hour, absenceStop.Minute, 0);
            TimeSpan totalDurationBreaksOnAbsence = TimeSpan.Zero;

            foreach (Breaks currentBreak in breaksList)
            {
                // Breaks marked ProccessTimeAndMovs are skipped and never reduce the absence.
                if (!currentBreak.ProccessTimeAndMovs)
                {
                    // A window (TsInterval) longer than the break itself (TsDuration) is counted
                    // only when the break already taken, durationOfBreak, is shorter than
                    // TsDuration.
                    if (currentBreak.TsInterval > currentBreak.TsDuration)
                    {
                        if (durationOfBreak < currentBreak.TsDuration)
                        {
                            //Mais que um intervalo na mesma absence
                            if (absenceStartAux <= currentBreak.EntryHour && absenceEndAux >= currentBreak.ExitHour)
                            {
                                // The whole window lies inside the absence, so the full break
                                // length is counted once per such break.
                                totalDurationBreaksOnAbsence = totalDurationBreaksOnAbsence.Add(currentBreak.TsDuration);
                                continue;
                            }

                            if (currentBreak.EntryHour < absenceStartAux)
                            {
                                var tempTime = currentBreak.EntryHour;
                                // The break is assumed to start at the window's entry; when it
                                // ends after the absence starts, the tail is counted. E.g. window
                                // 12:00 to 14:00 with 1 hour and absence from 12:30 give 30
                                // minutes.
                                if (tempTime.AddMinutes(currentBreak.TsDuration.TotalMinutes) > absenceStartAux)
                                {
                                    tempTime = currentBreak.EntryHour;
                                    tempTime = tempTime.AddMinutes(currentBreak.TsDuration.TotalMinutes);
                                    var timeBreak = tempTime.Subtract(absenceStartAux);
                                    totalDurationBreaksOnAbsence = totalDurationBreaksOnAbsence.Add(timeBreak);
                                    continue;
                                }
                            }

                            if (currentBreak.ExitHour > absenceEndAux)
                            {
                                var tempTime = currentBreak.ExitHour;
                                // The break is assumed to end at the window's exit; when it starts
                                // before the absence ends, the head is counted. E.g. window 12:00
                                // to 14:00 with 1 hour and absence until 13:30 give 30 minutes.
                                if (tempTime.AddMinutes(-currentBreak.TsDuration.TotalMinutes) < absenceEndAux)
                                {
                                    tempTime = currentBreak.ExitHour;
                                    var timeBreak = absenceEndAux.Subtract(tempTime.AddMinutes(-currentBreak.TsDuration.TotalMinutes));
                                    totalDurationBreaksOnAbsence = totalDurationBreaksOnAbsence.Add(timeBreak);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (absenceStartAux <= currentBreak.EntryHour && absenceEndAux >= currentBreak.ExitHour)
                        {
                            // For a fixed break fully inside the absence, the entry-to-exit span
                            // is counted but never more than TsDuration.
                            TimeSpan durationBreak = currentBreak.ExitHour.Subtract(currentBreak.EntryHour);
                            if (durationBreak > currentBreak.TsDuration)        //Mudou o intervalo na empresa
                                durationBreak = currentBreak.TsDuration;
                            totalDurationBreaksOnAbsence = totalDurationBreaksOnAbsence.Add(durationBreak);
                            continue;
                        }

                        //Falta depois da entrada e esta dentro do break
                        if (currentBreak.EntryHour < absenceStartAux && currentBreak.ExitHour > absenceStartAux)
                        {
                            // The absence starts inside the break, so the time from that start to
                            // the break's exit is counted.
                            var timeBreak = currentBreak.ExitHour.Subtract(absenceStartAux);
                            totalDurationBreaksOnAbsence = totalDurationBreaksOnAbsence.Add(timeBreak);
                            continue;
                        }
                        // Falta antes da saida e esta dentro do break                            
                        if (currentBreak.ExitHour > absenceEndAux && currentBreak.EntryHour < absenceEndAux)
                        {
                            // The absence ends inside the break, so the time from the break's
                            // entry to that end is counted.
                            var timeBreak = absenceEndAux.Subtract(currentBreak.EntryHour);
                            totalDurationBreaksOnAbsence = totalDurationBreaksOnAbsence.Add(timeBreak);
                            continue;
                        }
                    }
                }
            }
            return totalDurationBreaksOnAbsence;
        }
    }
}
