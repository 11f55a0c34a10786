/*
 * Generates automatic clock-in and clock-out movements day by day from per-employee
 * configurations. It also recomputes an employee's yearly vacation total and carry-over, and keeps
 * contingent value rows in step with worked time and absences. All methods read and write through
 * _logic.DbMethods and take defaults and the acting user from _logic.Parameters. Each one catches
 * every exception and logs it, prefixed with the account identifier when UseCloud is set.
 * CalcEmployeeContingent creates or refreshes the value row for a contingent period, and
 * DeleteEmployeeContingent and RecalcEmployeeContingentValues later change the used amounts of
 * value rows found by date.
 */
using System;
using System.Data;
using System.Linq;
using System.Resources;
using time.track.utils;

namespace time.track.logic
{
    public partial class Core
    {

        /// <summary>
        /// Walks every automatic in/out configuration row returned for the employee, from the day
        /// after its lastRun up to the configuration's end date and the current time. Holidays and
        /// vacation days are skipped, and so are days whose weekday digit is not in daysToRepeat.
        /// On each remaining day it either derives an entry and exit from the employee's schedule
        /// or writes one movement at a fixed time. After each row it stores the last day it went
        /// through as the new lastRun. It returns true whether or not an exception was caught and
        /// logged.
        /// </summary>
        public bool verifyAutomaticInsOuts(string idEmployee)
        {
            try
            {
                // The result can hold several configuration rows. A null table means nothing is
                // processed and the method just returns true.
                DataTable employeesToProcess = _logic.DbMethods.GetEmployeesAutomaticInsOutsToProcess(idEmployee);

                if (employeesToProcess != null)
                {
                    // tabalela percorrida por colaboradorId
                    for (var row = 0; row < employeesToProcess.Rows.Count; row++)
                    {
                        // identificador do registo
                        string idemployeesAutomaticInsOuts =
                            employeesToProcess.Rows[row]["idEmployeesAutomaticInsOuts"].ToString();

                        // identifica a ultima verificação processada
                        DateTime lastProcessed = Convert.ToDateTime(employeesToProcess.Rows[row]["lastRun"]);
                        // identifica o start date da configuração
                        DateTime auxStartDate = Convert.ToDateTime(employeesToProcess.Rows[row]["beginDate"]);
                        // identificador o end date da configuração
                        DateTime auxEndDate = Convert.ToDateTime(employeesToProcess.Rows[row]["endDate"]);

                        // considerando os casos em que existam dias sem processamento (servidor tinha estado desligado, sem ligação a internet)
                        // vai percorrendo os dias para ver se tem alguma movimentação
                        // só verifica no seguinte dia da ultima verifação
                        var processarDia = lastProcessed.AddDays(1);
                        // coloca as horas á meia noite
                        processarDia = new DateTime(processarDia.Year, processarDia.Month, processarDia.Day, 23, 59, 59);

                        // a data final, caso ela exista
                        var finalDate = auxEndDate.AddHours(23);
                        // finalDate is endDate pushed to 23:59:59, so the end day itself is
                        // processed when endDate carries a midnight time; the next two lines add
                        // the minutes and seconds.
                        finalDate = finalDate.AddMinutes(59);
                        // Every day is stamped 23:59:59, and the loop below only runs while that
                        // stamp is before DateTime.Now, so the current day is not processed until
                        // it has ended and it is picked up by a later call.
                        finalDate = finalDate.AddSeconds(59);

                        // identifica a ultima data a processar
                        while (processarDia < auxStartDate)
                        {
                            // Skips forward in whole days, keeping the 23:59:59 stamp, until the
                            // day is on or after beginDate. Example: lastRun on day 3 gives day 4
                            // 23:59:59, and beginDate day 10 00:00 stops the loop at day 10
                            // 23:59:59, so the begin day itself is processed.
                            processarDia = processarDia.AddDays(1);
                            // coloca as horas á meia noite
                            processarDia = new DateTime(processarDia.Year, processarDia.Month, processarDia.Day, 23, 59,
                                59);
                        }

                        // vai percorrer dia a dia para ver se é necessário fazer marcação
                        while (processarDia < DateTime.Now && processarDia <= finalDate)
                        {
                            // a verificação não é a desta tarefa mas temos que ter isso em consideração, não se justifica que feriados ou ausencias esteja com marcações automáticas
                            bool isHoliday = VerifyHolidays(processarDia, idEmployee);
                            // Both checks use the idEmployee argument with processarDia at
                            // 23:59:59. The vacation check's out value is discarded.
                            bool isOnVacation = IsEmployeeOnVacations(idEmployee, processarDia, out _);

                            // A holiday or vacation day writes nothing but still counts as
                            // processed, because the day advance at the bottom of the loop and the
                            // later lastRun update still cover it.
                            if (!isHoliday && !isOnVacation)
                            {
                                // identifica os dias a processar
                                string daysAuxProces = employeesToProcess.Rows[row]["daysToRepeat"].ToString();
                                // currentDayIs holds the weekday as a digit from "1" (Sunday) to
                                // "7" (Saturday), the coding daysToRepeat is matched against.
                                string currentDayIs = "";
                                bool runToday = false;

                                // DayOfWeek.ToString returns the English enum name, so each of the
                                // seven cases maps one weekday to its digit.
                                switch (processarDia.DayOfWeek.ToString())
                                {
                                    // sunday
                                    case "Sunday":
                                        currentDayIs = "1";
                                        break;
                                    // monday
                                    case "Monday":
                                        currentDayIs = "2";
                                        break;
                                    // tuesday
                                    case "Tuesday":
                                        currentDayIs = "3";
                                        break;
                                    // wednesday
                                    case "Wednesday":
                                        currentDayIs = "4";
                                        break;
                                    // thursday
                                    case "Thursday":
                                        currentDayIs = "5";
                                        break;
                                    // friday
                                    case "Friday":
                                        currentDayIs = "6";
                                        break;
                                    // saturday
                                    case "Saturday":
                                        currentDayIs = "7";
                                        break;
                                }

                                // This is a substring test on daysToRepeat, so the digit can sit
                                // anywhere in the stored string. Example: a value of "23456" runs
                                // Monday to Friday and skips Saturday and Sunday.
                                if (daysAuxProces.Contains(currentDayIs))
                                {
                                    runToday = true;
                                }

                                Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "runToday: " + runToday.ToString());

                                if (runToday)
                                {
                                    // verica se é para processar
                                    bool toProcess = true;
                                    // When onlyAddIfHaveMovements is set, the day is processed
                                    // only if it already holds at least one movement whose device
                                    // differs from the fixed identifier that this method writes
                                    // its own automatic movements with. Days with no movements, or
                                    // with only automatic ones, are skipped.
                                    if (Convert.ToBoolean(employeesToProcess.Rows[row]["onlyAddIfHaveMovements"]))
                                    {
                                        toProcess = false;
                                        // neste caso verificar se existem movimentações nesse dia
                                        DataTable dtLastMov = _logic.DbMethods.GetLastMovimentFromDate(idEmployee, processarDia);
                                        // A null or empty result leaves toProcess false, so
                                        // nothing is written for that day.
                                        if (dtLastMov != null && dtLastMov.Rows.Count > 0)
                                        {
                                            foreach (DataRow dr in dtLastMov.Rows)
                                            {
                                                // se tiver alguma movimentação que não seja de uma marcação automatica
                                                if (dr["device"].ToString() != "1b427d1e-48e0-43b4-b960-30020af78eaa")
                                                {
                                                    // One movement from another device is enough, so the
                                                    // scan stops at the first match.
                                                    toProcess = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    if (toProcess)
                                    {
                                        Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Run today");
                                        // marcações segundo o horario
                                        if (Convert.ToBoolean(employeesToProcess.Rows[row]["accordingToSchedule"]))
                                        {
                                            Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "accordingToSchedule");
                                            // verificar se na data a processar o colaborador tem horario, ou se tem é isento não faz far nada
                                            bool hasSchedule = HasEmployeeSchedule(idEmployee, processarDia, out var dtSchedule,
                                                out _, out _);

                                            // With no schedule for the day, nothing is written and
                                            // the day still counts as processed.
                                            if (hasSchedule)
                                            {
                                                // Only a single-row schedule that is not marked
                                                // isento is used. Schedules with several rows write
                                                // no automatic movement.
                                                if (dtSchedule != null && dtSchedule.Rows.Count == 1 &&
                                                    !Convert.ToBoolean(dtSchedule.Rows[0]["isento"]))
                                                {
                                                    Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "process automatic in and out");
                                                    // ir buscar as horas de entrada inicio e fim e vice versa
                                                    DateTime entryPoint = Convert.ToDateTime(dtSchedule.Rows[0]["entryHour"]);
                                                    // define a data completa com o dia que esta a ser processado
                                                    entryPoint = new DateTime(processarDia.Year, processarDia.Month,
                                                        processarDia.Day, entryPoint.Hour, entryPoint.Minute,
                                                        entryPoint.Second);
                                                    // startEntryHour is the scheduled entry moved back
                                                    // by the time-of-day stored in startEntryHour.
                                                    // Example: entry 09:00 with a stored 00:30 gives
                                                    // 08:30.
                                                    DateTime auxstartEntryHour =
                                                        Convert.ToDateTime(dtSchedule.Rows[0]["startEntryHour"]);
                                                    // no ponto de inicio pode ser antes da hora da entrada do colaborador
                                                    DateTime startEntryHour = entryPoint;
                                                    startEntryHour =
                                                        startEntryHour.AddHours(-auxstartEntryHour.Hour);
                                                    startEntryHour =
                                                        startEntryHour.AddMinutes(-auxstartEntryHour.Minute);
                                                    startEntryHour =
                                                        startEntryHour.AddSeconds(-auxstartEntryHour.Second);

                                                    DateTime auxstopEntryHour =
                                                        Convert.ToDateTime(dtSchedule.Rows[0]["stopEntryHour"]);
                                                    // stopEntryHour is the scheduled entry moved forward
                                                    // by the stored stopEntryHour. Example: 09:00 plus
                                                    // 00:15 gives 09:15.
                                                    DateTime stopEntryHour = entryPoint;
                                                    stopEntryHour = stopEntryHour.AddHours(auxstopEntryHour.Hour);
                                                    stopEntryHour = stopEntryHour.AddMinutes(auxstopEntryHour.Minute);
                                                    stopEntryHour = stopEntryHour.AddSeconds(auxstopEntryHour.Second);

                                                    // The exit hour is rebuilt on the processed date,
                                                    // like the entry, so only its time of day is kept
                                                    // from the schedule.
                                                    DateTime exitPoint = Convert.ToDateTime(dtSchedule.Rows[0]["exitHour"]);
                                                    exitPoint = new DateTime(processarDia.Year, processarDia.Month,
                                                        processarDia.Day, exitPoint.Hour, exitPoint.Minute,
                                                        exitPoint.Second);
                                                    DateTime startExitHour =
                                                        Convert.ToDateTime(dtSchedule.Rows[0]["startExitHour"]);
                                                    // initExit and endExit bracket the exit in the same
                                                    // way: the exit minus startExitHour and the exit
                                                    // plus stopExitHour. Example: exit 18:00 with 00:10
                                                    // and 00:20 gives 17:50 and 18:20.
                                                    DateTime initExit = exitPoint;
                                                    initExit = initExit.AddHours(-startExitHour.Hour);
                                                    initExit = initExit.AddMinutes(-startExitHour.Minute);
                                                    initExit = initExit.AddSeconds(-startExitHour.Second);
                                                    DateTime stopExitHour =
                                                        Convert.ToDateTime(dtSchedule.Rows[0]["stopExitHour"]);
                                                    DateTime endExit = exitPoint;
                                                    endExit = endExit.AddHours(stopExitHour.Hour);
                                                    endExit = endExit.AddMinutes(stopExitHour.Minute);
                                                    endExit = endExit.AddSeconds(stopExitHour.Second);

                                                    // obter o dia no qual o horario muda
                                                    DateTime hourToChangeDay = Convert.ToDateTime(dtSchedule.Rows[0]["hourToChangeDay"]);
                                                    // obter se a marcação inicial é para o dia em que esta a proscessar ou para o dia anterior
                                                    bool startPreviousDay = Convert.ToBoolean(dtSchedule.Rows[0]["startPreviousDay"]);

                                                    // caso a entrada e a saida estejam definidas no mesmo dia, adicionam um dia á saida para que fiquem em dias diferentes
                                                    if (exitPoint < entryPoint)
                                                    {
                                                        // An exit earlier than the entry marks a shift that
                                                        // crosses midnight. Example: entry 22:00 and exit
                                                        // 06:00 move the exit to 06:00 on the next day.
                                                        exitPoint = exitPoint.AddDays(1);
                                                    }

                                                    // definir o inicio do dia correspondente conforme o parametro de mudança de dia e de dias anteriores
                                                    DateTime defaultStartDate = new DateTime(processarDia.Year,
                                                        processarDia.Month, processarDia.Day, 0, 0, 0);
                                                    // The working day runs from hourToChangeDay on the
                                                    // processed date, or on the day before when
                                                    // startPreviousDay is set, for exactly 24 hours
                                                    // minus one second. Example: 06:00 without the flag
                                                    // gives 06:00 today to 05:59:59 tomorrow.
                                                    defaultStartDate = defaultStartDate.AddHours(hourToChangeDay.Hour)
                                                        .AddMinutes(hourToChangeDay.Minute);
                                                    if (startPreviousDay)
                                                    {
                                                        defaultStartDate = defaultStartDate.AddDays(-1);
                                                    }

                                                    // definir o fim do dia correspondente conforme o parametro de mudança de dia e de dias anteriores
                                                    DateTime defaultEndDate = defaultStartDate.AddDays(1).AddSeconds(-1);

                                                    // caso o colaborador tenha uma marcação (entrada prevista) anterior ao novo dia temos que mudar as datas
                                                    if (entryPoint < defaultStartDate)
                                                    {
                                                        // An entry before the start of that window belongs
                                                        // to the following calendar day, so the entry and
                                                        // exit move forward together and keep their
                                                        // distance.
                                                        entryPoint = entryPoint.AddDays(1);
                                                        exitPoint = exitPoint.AddDays(1);
                                                    }

                                                    // This check runs after the previous one, so both
                                                    // shifts can apply. Example: startPreviousDay with
                                                    // 20:00 gives a window from yesterday 20:00 to today
                                                    // 19:59:59. Entry 22:00 and exit 06:00 tomorrow
                                                    // overrun the window, so both move back a day to
                                                    // yesterday 22:00 and today 06:00.
                                                    if (exitPoint > defaultEndDate)
                                                    {
                                                        entryPoint = entryPoint.AddDays(-1);
                                                        exitPoint = exitPoint.AddDays(-1);
                                                    }

                                                    Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "after initialize entries and exist");
                                                    // adicionar marcação automatica de entrada caso ainda não tenha sido feita
                                                    DataTable lastMov =
                                                        _logic.DbMethods.GetLastMovimentFromDateFiltredByMovimentType(
                                                            idEmployee, processarDia,
                                                            MovimentTypes.ScheduleIN.Identifier);
                                                    // The entry is written only when the lookup finds no
                                                    // ScheduleIN movement for processarDia, so rerunning
                                                    // a day does not add a second one. The exit check
                                                    // below works the same way with ScheduleOUT.
                                                    if (lastMov == null || lastMov.Rows.Count == 0)
                                                    {
                                                        Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "add moviment of entry");
                                                        // The movement is written with the fixed automatic
                                                        // device identifier, which the
                                                        // onlyAddIfHaveMovements check compares against, the
                                                        // current user's id and the "Marcação Automática"
                                                        // text.
                                                        _logic.DbMethods.addMoviment(
                                                            new DateTime(entryPoint.Year, entryPoint.Month,
                                                                entryPoint.Day, entryPoint.Hour, entryPoint.Minute,
                                                                entryPoint.Second), idEmployee,
                                                            MovimentTypes.ScheduleIN.Identifier,
                                                            "1b427d1e-48e0-43b4-b960-30020af78eaa",
                                                            string.Empty, _logic.Parameters.UserAutentication.IdUser,
                                                            "Marcação Automática",
                                                            "0", "", "", true, true, false, true, 0, true, "");
                                                    }

                                                    // adicionar marcação automatica de saida caso ainda não tenha sido feita
                                                    lastMov =
                                                        _logic.DbMethods.GetLastMovimentFromDateFiltredByMovimentType(
                                                            idEmployee, processarDia,
                                                            MovimentTypes.ScheduleOUT.Identifier);
                                                    // The exit is checked separately from the entry, so
                                                    // a day with only a manual ScheduleIN still gets its
                                                    // automatic exit.
                                                    if (lastMov == null || lastMov.Rows.Count == 0)
                                                    {
                                                        Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "add moviment of exit");
                                                        _logic.DbMethods.addMoviment(
                                                            new DateTime(exitPoint.Year, exitPoint.Month,
                                                                exitPoint.Day, exitPoint.Hour, exitPoint.Minute,
                                                                exitPoint.Second), idEmployee,
                                                            MovimentTypes.ScheduleOUT.Identifier,
                                                            "1b427d1e-48e0-43b4-b960-30020af78eaa",
                                                            string.Empty, _logic.Parameters.UserAutentication.IdUser,
                                                            "Marcação Automática",
                                                            "0", "", "", true, true, false, true, 0, true, "");
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // neste caso, independentemente do horario lança as marcações
                                            Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "not accordingToSchedule");
                                            // In the branch that ignores the schedule, the
                                            // configured time must be a colon-separated
                                            // "hours:minutes:seconds" text.
                                            string time = employeesToProcess.Rows[row]["time"].ToString();
                                            string[] timeSplit = time.Split(':');
                                            Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "time: " + time);
                                            Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "timeSplit.Length: " + timeSplit.Length);
                                            // Any other number of parts writes nothing for that
                                            // day. A part that is not a number makes
                                            // Convert.ToInt32 throw, which ends the whole method
                                            // in the catch before lastRun is stored for the
                                            // current row.
                                            if (timeSplit.Length == 3)
                                            {
                                                // Example: a time of "08:30:00" produces 08:30:00 on
                                                // the processed date.
                                                DateTime date = new DateTime(processarDia.Year, processarDia.Month,
                                                    processarDia.Day,
                                                    Convert.ToInt32(timeSplit[0]), Convert.ToInt32(timeSplit[1]),
                                                    Convert.ToInt32(timeSplit[2]));

                                                // The movement type comes from the configuration
                                                // row, so this branch can write any type, not only a
                                                // schedule entry or exit.
                                                string movimType = employeesToProcess.Rows[row]["movimentType"].ToString();
                                                // se por um lado existir uma marcação nos x segundos antes da marcação automatica ou x segundos depois
                                                DataTable lastMov = _logic.DbMethods.GetLastEmployeeMovimentsFrominterval(idEmployee, date.AddSeconds(-_logic.Parameters.TimeBetweenMovs), date.AddSeconds(_logic.Parameters.TimeBetweenMovs), true);
                                                // The day is skipped when any movement lies within
                                                // TimeBetweenMovs seconds on either side of the
                                                // planned time. Example: 60 seconds around 08:30:00
                                                // checks 08:29:00 to 08:31:00.
                                                if (lastMov != null && lastMov.Rows.Count > 0)
                                                {
                                                    // neste caso, ignorar este dia
                                                    Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "ignore this day ");
                                                    Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "lastMov.Rows.Count: " + lastMov.Rows.Count);
                                                    // adiciona 1 dia á data que esta proscessar
                                                    processarDia = processarDia.AddDays(1);
                                                    // continue jumps past the day advance at the bottom
                                                    // of the loop, so the day must be advanced here
                                                    // first or the same day would be checked forever.
                                                    continue;
                                                }
                                                // Unlike the schedule branch, this write has no
                                                // lookup by movement type; the interval check above
                                                // is the only guard against duplicates.
                                                _logic.DbMethods.addMoviment(date, idEmployee, movimType,
                                                    "1b427d1e-48e0-43b4-b960-30020af78eaa", string.Empty,
                                                    _logic.Parameters.UserAutentication.IdUser,
                                                    "Marcação Automática",
                                                    "0", "", "", true, true, false, true, 0, true, "");
                                            }
                                        }
                                    }
                                }
                            }
                            // vai para o dia seguinte
                            processarDia = processarDia.AddDays(1);
                        }
                        // guarda na base de dados a ultima verificação
                        _logic.DbMethods.UpdateEmployeesAutomaticInsOutsLastRun(idemployeesAutomaticInsOuts,
                            processarDia.AddDays(-1));
                    }
                }
            }
            catch (Exception e)
            {
                Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "verifyAutomaticInsOuts error ", e);
            }

            // Callers always get true, including when a configuration failed midway and the error
            // was only logged.
            return true;
        }

        /// <summary>
        /// Builds the vacation summary of one employee for one year. The carry-over is computed
        /// from the previous year's row. The day total comes either from a manual value or from the
        /// default days adjusted by seniority rules and the previous year's discounting absences.
        /// The year's row is then updated, or inserted when missing.
        /// </summary>
        public void CalcVacationsResume(string idEmployee, int year)
        {
            try
            {
                DataTable resume = _logic.DbMethods.GetEmployeeYearVacationsResume(idEmployee, year);
                // A past year without a summary gets an all-zero row and returns at once, with no
                // carry-over or seniority calculation.
                if (year < DateTime.Now.Year && resume.Rows.Count == 0)
                {
                    _logic.DbMethods.AddVacationsResume(idEmployee, year, 0, 0, 0, "", "", true);
                    return;
                }

                // Procurar na tabela dos anos anteriores, para ver "o que sobrou" dos dias de ferias
                double lastYearValue = 0;
                // The previous year's row supplies the carry-over. Without one, lastYearValue
                // stays 0.
                DataTable vacationsResumeLastYear = _logic.DbMethods.GetEmployeeYearVacationsResume(idEmployee, year - 1);
                if (vacationsResumeLastYear != null)
                {
                    if (vacationsResumeLastYear.Rows.Count > 0)
                    {
                        var totalDays = Convert.ToDouble(vacationsResumeLastYear.Rows[0]["total"]);
                        var usedDays = Convert.ToDouble(vacationsResumeLastYear.Rows[0]["used"]);
                        var olderDays = Convert.ToDouble(vacationsResumeLastYear.Rows[0]["older"]);
                        var approvedOlderDays = Convert.ToBoolean(vacationsResumeLastYear.Rows[0]["olderApproved"]);
                        // Older days only carry over once they are approved.
                        if (!approvedOlderDays)
                        {
                            olderDays = 0;
                        }

                        // Example: total 22, older 3 approved and used 20 carry over 5 days; with
                        // the older days not approved the carry-over is 2.
                        lastYearValue = totalDays + olderDays - usedDays;
                    }
                }

                // Parameters.VacationsDays is the starting total unless the year's row is marked
                // manualyClassified.
                double vacationsDays = _logic.Parameters.VacationsDays;
                bool manualyClassified = false;
                if (resume != null)
                {
                    if (resume.Rows.Count > 0)
                    {
                        manualyClassified = Convert.ToBoolean(resume.Rows[0]["manualyClassified"]);
                        // A manual row keeps its stored total, and every automatic adjustment
                        // below, including the past-year discount, is skipped.
                        if (manualyClassified)
                        {
                            vacationsDays = Convert.ToDouble(resume.Rows[0]["total"]);
                        }
                    }
                }

                if (!manualyClassified)
                {
                    // considerar as configurações de desconto de dias segundo os anos de trabalho
                    DataTable vacationsConfiguration = _logic.DbMethods.GetAllVacationsConfiguration();
                    // With no seniority configuration rows, the total stays at the default and
                    // only the past-year discount applies.
                    if (vacationsConfiguration != null && vacationsConfiguration.Rows.Count > 0)
                    {
                        // obter o colaborador
                        DataTable dtemployee = _logic.DbMethods.getEmployee(idEmployee, false);
                        // Both dates are stored encrypted and are decrypted before parsing. A
                        // seniority date before 1940 falls back to the join date.
                        DateTime seniorityStartDate = Convert.ToDateTime(Data.CryptorEngine.Decrypt(dtemployee.Rows[0]["publicFunctionJoinDate"].ToString()));
                        DateTime joinDate = Convert.ToDateTime(Data.CryptorEngine.Decrypt(dtemployee.Rows[0]["joinDate"].ToString()));
                        if (seniorityStartDate.Year < 1940)
                        {
                            seniorityStartDate = joinDate;
                        }

                        // Seniority is counted up to today, not up to the year being calculated.
                        int years = Utils.CalculateYearsToDate(seniorityStartDate, DateTime.Now);

                        // ir percorrendo os anos para ver se a quantidade de dias para descontar já ultrapassou os dias de vantagem
                        for (int i = 0; i < vacationsConfiguration.Rows.Count; i++)
                        {
                            int firstYear = Convert.ToInt32(vacationsConfiguration.Rows[i]["firstYear"]);
                            int lastYear = Convert.ToInt32(vacationsConfiguration.Rows[i]["lastYear"]);
                            int numberDaysToAdd = Convert.ToInt32(vacationsConfiguration.Rows[i]["numberDaysToAdd"]);
                            bool twoDayForEachMonthOfWork = Convert.ToBoolean(vacationsConfiguration.Rows[i]["twoDayForEachMonthOfWork"]);
                            bool oneDayForEachMonthOfWork = Convert.ToBoolean(vacationsConfiguration.Rows[i]["oneDayForEachMonthOfWork"]);
                            // The range includes firstYear and excludes lastYear. Every matching
                            // row applies, so overlapping ranges add their days together.
                            if (years >= firstYear && years < lastYear)
                            {
                                // 1 dia das ferias é descontado por mês, se for para admitir no ano em curso temos que o "tratar",
                                // colocando os dias a zero e colocando o número de dias a descontar igual aos meses até dezembro
                                if (twoDayForEachMonthOfWork)
                                {
                                    // In the join year the total is replaced by two days for each
                                    // month left after the join month.
                                    if (joinDate.Year == year)
                                    {
                                        vacationsDays = 0;

                                        // Example: joining in month 3 gives (12 - 3) * 2 = 18
                                        // days. Joining in month 1 gives 22, which is capped at
                                        // 20.
                                        int newDaysToAdd = (12 - joinDate.Month) * 2;
                                        if (newDaysToAdd > 20)
                                        {
                                            newDaysToAdd = 20; 
                                        }
                                        vacationsDays = newDaysToAdd;
                                    }
                                }

                                else if (oneDayForEachMonthOfWork)
                                {
                                    if (joinDate.Year == year)
                                    {
                                        // With one day per month, joining in month 3 gives 9 days.
                                        vacationsDays = 12 - joinDate.Month;
                                    }
                                }

                                // numberDaysToAdd is added on top, whether or not the join-year
                                // replacement took place.
                                vacationsDays += numberDaysToAdd;
                            }
                        }
                    }

                    // calcular o "used" do ano anterior para descontar o respetivos dias
                    double pastYearUsed = 0;
                    // Absences from the previous year that discount this year's vacations are read
                    // and turned into days.
                    DataTable auxUsedDays =
                        _logic.DbMethods.GetEmployeeAbsencesDiscountVacationsNextYear(idEmployee, year - 1, -1);
                    if (auxUsedDays != null)
                    {
                        foreach (DataRow dr in auxUsedDays.Rows)
                        {
                            TimeSpan auxTime = new TimeSpan(Convert.ToInt32(dr["hours"]),
                                Convert.ToInt32(dr["minutes"]), 0);
                            // An absence longer than 300 minutes counts as a full day, otherwise
                            // as half a day. Example: 4h30 (270 minutes) counts 0.5, and 6h counts
                            // 1.
                            if (auxTime.TotalMinutes > 300) // se a ausencia for menor ou igual a 5 horas desconta 0.5
                                pastYearUsed++;
                            else
                                pastYearUsed += 0.5;
                        }
                    }

                    // ao total de dias descontamos o used do ano anterior
                    vacationsDays -= pastYearUsed;
                }

                // An update keeps the row's used days, code and notes and writes only the new
                // total and carry-over.
                if (resume != null && resume.Rows.Count > 0)
                {
                    // atualizar
                    _logic.DbMethods.UpdateVacationsResume(resume.Rows[0]["idVacationsResume"].ToString(), idEmployee,
                        year, vacationsDays, Convert.ToDouble(resume.Rows[0]["used"]), lastYearValue,
                        resume.Rows[0]["code"].ToString(), resume.Rows[0]["notes"].ToString());
                }
                else
                {
                    // inserir
                    _logic.DbMethods.AddVacationsResume(idEmployee, year, vacationsDays, 0, lastYearValue, "", "", !_logic.Parameters.ApprovalOlderVacationsRequired);
                }
            }
            catch (Exception e)
            {
                // An exception leaves the summary unwritten for this call and is only logged.
                Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "", e);
            }
        }

        /// <summary>
        /// For each contingent assigned to the employee whose period contains dateCalc, it finds
        /// the value row already covering dateCalc or works out the sub-period a new row should
        /// cover. It then computes the value for the contingent's calculation type. Types other
        /// than 6 always end in an insert or a balance update. Type 6 grants fixedValue based on
        /// where movements were located and can delete the matched row instead.
        /// </summary>
        public void CalcEmployeeContingent(string idEmployee, DataTable dtEmployeeContigent, DateTime dateCalc)
        {
            try
            {
                // vão ser considerados a startDate e endDate da tabela employeesContingent
                // caso o value ainda não exista, insere, caso exista apenas altera os valores
                if (dtEmployeeContigent == null)
                {
                    // With no table passed in, every contingent of the employee is loaded.
                    dtEmployeeContigent = _logic.DbMethods.getEmployeeContingent(idEmployee);
                }

                foreach (DataRow drEmployeeContingent in dtEmployeeContigent.Rows)
                {
                    DateTime contingentStartDate = Convert.ToDateTime(drEmployeeContingent["startDate"]);
                    DateTime contingentEndDate = Convert.ToDateTime(drEmployeeContingent["endDate"]);
                    int typeOfCalculation = Convert.ToInt32(drEmployeeContingent["calcValues"]);
                    double fixedValue = Convert.ToInt32(drEmployeeContingent["fixedValue"]);
                    int period = Convert.ToInt32(drEmployeeContingent["period"]);
                    int daysOrHours = Convert.ToInt32(drEmployeeContingent["daysOrHours"]); // 1 - dias / 2 - horas
                    string idEmployeesContingent = drEmployeeContingent["idEmployeesContingent"].ToString();
                    string idContingent = drEmployeeContingent["idContingent"].ToString();

                    // caso a data a ser calculada esteja dentro das datas de contigente
                    if (dateCalc >= contingentStartDate && dateCalc < contingentEndDate)
                    {
                        // createValue stays true unless an existing value row already covers
                        // dateCalc.
                        bool createValue = true;
                        string idEmployeesContingentValues = "";
                        DateTime startDateValue = new DateTime();
                        DateTime endDateValue = new DateTime();
                        DataTable dtContingentValues =
                            _logic.DbMethods.getEmployeeContingentValuesByIdEmployeesContingent(idEmployeesContingent);
                        if (dtContingentValues != null && dtContingentValues.Rows.Count > 0)
                        {
                            foreach (DataRow drContingentValues in dtContingentValues.Rows)
                            {
                                startDateValue = Convert.ToDateTime(drContingentValues["startDate"]);
                                endDateValue = Convert.ToDateTime(drContingentValues["endDate"]);
                                // Type 6 rows match only when their start equals dateCalc exactly.
                                // Other types match any row whose start and end, both inclusive,
                                // surround dateCalc.
                                if (typeOfCalculation == 6)
                                {
                                    if (dateCalc == startDateValue)
                                    {
                                        idEmployeesContingentValues = drContingentValues["idEmployeesContingentValues"]
                                            .ToString();
                                        createValue = false;
                                        break;
                                    }
                                }
                                else
                                {
                                    // When nothing matches, startDateValue and endDateValue keep
                                    // the dates of the last row looked at; they are replaced below
                                    // because createValue is still true. When a row matches, its
                                    // dates bound the work-resume queries.
                                    if (dateCalc >= startDateValue && dateCalc <= endDateValue)
                                    {
                                        idEmployeesContingentValues = drContingentValues["idEmployeesContingentValues"]
                                            .ToString();
                                        createValue = false;
                                        break;
                                    }
                                }
                            }
                        }

                        // inicialização do próximo contigente
                        double value = 0.0;

                        DateTime auxStartDateValue;
                        DateTime auxEndDateValue;
                        int monthsToPlus;
                        // definir a data de inicio e fim da data a calcular com base nas datas de contigente
                        if (createValue)
                        {
                            auxStartDateValue = contingentStartDate;
                            auxEndDateValue = contingentEndDate;

                            // Single and unknown periods leave -1, which stops the window loop
                            // from running.
                            monthsToPlus = -1;
                            switch (period)
                            {
                                case 1: //Muinsal
                                    monthsToPlus = 1;
                                    break;
                                case 2: //Bimensal
                                    monthsToPlus = 2;
                                    break;
                                case 3: //Trimestral
                                    monthsToPlus = 3;
                                    break;
                                case 4: //Semestral
                                    monthsToPlus = 6;
                                    break;
                                case 5: //Anual
                                    monthsToPlus = 12;
                                    break;
                                case 6: //Unico
                                    break;
                            }

                            // Period 7 keeps the contingent's own start and end as the window.
                            if (period != 7) // 7 = Por verba
                            {
                                // Moves the window start forward by whole periods until the period
                                // starting there reaches dateCalc. Example: a quarterly contingent
                                // starting on the first of month 1 with dateCalc in month 5 moves
                                // once, to the first of month 4.
                                while (auxStartDateValue.AddMonths(monthsToPlus).AddSeconds(-1) < dateCalc && monthsToPlus != -1)
                                {
                                    auxStartDateValue = auxStartDateValue.AddMonths(monthsToPlus);
                                }

                                // The window is one period long. It is cut at the contingent end
                                // and then pulled back one second, so in the example it ends at
                                // the last second of month 6.
                                auxEndDateValue = auxStartDateValue.AddMonths(monthsToPlus);

                                if (auxEndDateValue > contingentEndDate)
                                {
                                    auxEndDateValue = contingentEndDate;
                                }

                                auxEndDateValue = auxEndDateValue.AddSeconds(-1);

                                // Single and unknown periods instead end at 31 December of
                                // dateCalc's year, at midnight.
                                if (monthsToPlus == -1)
                                {
                                    auxEndDateValue = new DateTime(dateCalc.Year, 1, 1);
                                    auxEndDateValue = new DateTime(dateCalc.Year, 12, 31);
                                }
                            }

                            startDateValue = auxStartDateValue;
                            endDateValue = auxEndDateValue;
                        }

                        // Type 1 grants the configured fixed amount without reading any work data.
                        if (typeOfCalculation == 1)
                        {
                            // numero limitado de dias (dias de ferias por exemplo)
                            value = fixedValue;
                        }
                        else if (typeOfCalculation == 2)
                        {
                            // trabalho ao fim-de-semana
                            DataTable workResume = _logic.DbMethods.GetWorkResume(startDateValue,
                                endDateValue, idEmployee, "", false, false, false, false, false, false);
                            if (workResume != null)
                            {
                                foreach (DataRow drWorkResume in workResume.Rows)
                                {
                                    // Type 2 counts only extra time worked on Sundays.
                                    if ((int)Convert.ToDateTime(drWorkResume["date"]).DayOfWeek == 0
                                    ) // o dia da semana 0 é o domingo
                                    {
                                        value += int.Parse(drWorkResume["HoursExtra"].ToString());
                                    }
                                }
                            }

                            if (value > 0)
                            {
                                // HoursExtra sums are minutes, so dividing by 60 gives hours.
                                // Example: 150 minutes become 2.5.
                                value = value / 60;
                            }
                        }
                        else if (typeOfCalculation == 3)
                        {
                            // trabalho em dias úteis + feriados
                            DataTable workResume = _logic.DbMethods.GetWorkResume(startDateValue,
                                endDateValue, idEmployee, "", false, false, false, false, false, false);
                            if (workResume != null)
                            {
                                foreach (DataRow drWorkResume in workResume.Rows)
                                {
                                    DateTime date = Convert.ToDateTime(drWorkResume["date"]);
                                    // Type 3 counts weekdays, plus any other day that
                                    // GetHolidayFromWorkResume reports as a holiday.
                                    if (date.DayOfWeek == DayOfWeek.Monday ||
                                        date.DayOfWeek == DayOfWeek.Tuesday ||
                                        date.DayOfWeek == DayOfWeek.Wednesday ||
                                        date.DayOfWeek == DayOfWeek.Thursday ||
                                        date.DayOfWeek == DayOfWeek.Friday ||
                                        GetHolidayFromWorkResume(drWorkResume, date, idEmployee)
                                    )
                                    {
                                        value += int.Parse(drWorkResume["HoursExtra"].ToString());
                                    }
                                }
                            }

                            if (value > 0)
                            {
                                value = value / 60;
                            }
                        }
                        else if (typeOfCalculation == 4)
                        {
                            // todas as horas acumuladas
                            DataTable workResume = _logic.DbMethods.GetWorkResume(startDateValue,
                                endDateValue, idEmployee, "", false, false, false, false, false, false);
                            if (workResume != null)
                            {
                                foreach (DataRow drWorkResume in workResume.Rows)
                                {
                                    // Type 4 adds the extra time of every day in the window.
                                    value += int.Parse(drWorkResume["HoursExtra"].ToString());
                                }
                            }

                            if (value > 0)
                            {
                                value = value / 60;
                            }
                        }
                        else if (typeOfCalculation == 5)
                        {
                            // até às 7 horas, quanto tem mais de 7 coloca 7 horas
                            // obter o mês anterior

                            DateTime lastMonth = startDateValue.AddMonths(-1);
                            // Type 5 looks at the whole calendar month before the window start,
                            // from its first day to its last second.
                            lastMonth = new DateTime(lastMonth.Year, lastMonth.Month, 1);
                            DataTable workResume = _logic.DbMethods.GetWorkResume(lastMonth,
                                lastMonth.AddMonths(1).AddSeconds(-1), idEmployee, "", false, false, false, false, false, false);

                            int hoursExpect = 0;
                            int hoursWork = 0;
                            if (workResume != null)
                            {
                                foreach (DataRow dr in workResume.Rows)
                                {
                                    hoursExpect += int.Parse(dr["HoursExpectedWork"].ToString());
                                    hoursWork += int.Parse(dr["HoursEfectiveWork"].ToString());
                                    // Extra minutes count as worked only while they are not
                                    // approved.
                                    if (!Convert.ToBoolean(dr["extraHoursAproved"]))
                                    {
                                        hoursWork += int.Parse(dr["HoursExtra"].ToString());
                                    }
                                }
                            }

                            // The surplus of worked over expected minutes is limited to 0 to 420
                            // minutes, that is 7 hours. Example: 9900 worked against 9600 expected
                            // gives 300 minutes, or 5 hours; 10200 worked is capped at 7 hours.
                            value = hoursWork - hoursExpect;
                            if (value < 0)
                                value = 0;
                            if (value > 7 * 60) // temos que trabalhar em minutos
                                value = 7 * 60;
                            if (value > 0)
                            {
                                value = value / 60;
                            }
                        }
                        else if (typeOfCalculation == 6)
                        {
                            DataTable employee = _logic.DbMethods.getEmployee(idEmployee, false);
                            if (employee != null && employee.Rows.Count > 0)
                            {
                                // Type 6 needs the employee's humanResourcesArea; when it is empty
                                // no value is granted.
                                string zone = employee.Rows[0]["humanResourcesArea"].ToString();
                                if (!string.IsNullOrEmpty(zone))
                                {
                                    DateTime dateCalcDay = dateCalc.Date;
                                    // The lookback covers 90 days before dateCalc, but never
                                    // starts before the contingent.
                                    DateTime windowStart = dateCalcDay.AddDays(-90);
                                    if (windowStart < contingentStartDate)
                                        windowStart = contingentStartDate;

                                    // This skips to the next contingent row when any value row
                                    // already starts inside the lookback window, so a type 6 grant
                                    // is given at most once per window.
                                    if (dtContingentValues.Select(string.Format("startDate >= '{0}' AND startDate <= '{1}'", windowStart, dateCalc)).Length != 0)
                                        continue;

                                    // Location movements are read from the window start through
                                    // the last second of dateCalc.
                                    DataTable dtLocation = _logic.DbMethods.GetDeviceMovementsLocation(idEmployee, windowStart, dateCalc.Date.AddDays(1).AddSeconds(-1));

                                    // A grant needs movements in the window, none of them located
                                    // in the employee's area, and the first returned row dated
                                    // within one day of the window start.
                                    if (dtLocation != null && dtLocation.Rows.Count > 0 && dtLocation.Select("location = '" + zone.Replace("'", "''") + "'").Length == 0 && Convert.ToDateTime(dtLocation.Rows[0]["date"]) < windowStart.AddDays(1))
                                    {
                                        value = fixedValue;
                                        if (createValue)
                                        {
                                            // A new type 6 row starts on dateCalc and ends at the
                                            // computed window end.
                                            _logic.DbMethods.addEmployeeContingentValues(idEmployeesContingent,
                                                idEmployee, idContingent, dateCalc, endDateValue, (int)value, value, 0, 0, 0);
                                        }
                                        else
                                        {
                                            _logic.DbMethods.updateEmployeeContingentValuesBalance(
                                                idEmployeesContingentValues, value);
                                        }
                                    }
                                }
                            }
                            // With no grant and an existing row matched for dateCalc, that row is
                            // deleted.
                            if (value == 0.0 && !createValue)
                            {
                                _logic.DbMethods.deleteEmployeeContingentValues(idEmployeesContingentValues);
                            }
                        }
                        // atualização do valor
                        if (typeOfCalculation != 6)
                        {
                            // The value goes in twice: truncated to an int and as the double.
                            // Example: 2.5 hours become 2 and 2.5.
                            if (createValue)
                            {
                                _logic.DbMethods.addEmployeeContingentValues(idEmployeesContingent,
                                    idEmployee, idContingent, startDateValue, endDateValue, (int)value, value, 0, 0, 0);
                            }
                            else
                            {
                                _logic.DbMethods.updateEmployeeContingentValuesBalance(
                                    idEmployeesContingentValues, value);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception in one contingent ends the loop, so later contingents are not
                // calculated in this call.
                Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "", e);
            }
        }

        /// <summary>
        /// Only reasons flagged needContingent are handled. For each contingent linked to the
        /// reason, it lowers the used amount of the employee's value rows found at startDate.
        /// Day-based rows drop by one day. Hour-based rows drop by the hours the absence covered
        /// over each day from startDate to endDate.
        /// </summary>
        public void DeleteEmployeeContingent(string idReasons, string idEmployee, DateTime startDate, DateTime endDate, bool diasSeguidos)
        {
            try
            {
                // saber se a ausencia tem que comprometer nos contigentes
                DataRow[] drReasons = _logic.Parameters.AllAuxTab.Reasons.Select($"idReasons = '{idReasons}' ");
                // needContingent is stored as a number, and any non-zero value counts as set.
                if (drReasons.Length > 0 &&
                    Convert.ToBoolean(Convert.ToInt32(drReasons[0]["needContingent"])))
                {
                    // se tiver que comprometer vai percorrer os contigentes na data da ausência
                    DataTable dtEmployeeContingentValues = _logic.DbMethods.getEmployeeContingentValuesByDate(idEmployee, startDate);

                    // percorrer os contigentes configurados no motivo  de ausência
                    DataTable dtReasonsContigent = _logic.DbMethods.getReasonsContingent(idReasons);
                    foreach (DataRow drReasonsContingent in dtReasonsContigent.Rows)
                    {
                        // ver se tem contigente desse tipo em employeesContigentValues e qual é o tipo (se é em dias ou em horas)

                        DataRow[] drEmployeeContigentValues =
                            dtEmployeeContingentValues.Select(
                                $"idContingent = '{drReasonsContingent["idContingent"]}' ");

                        if (drEmployeeContigentValues.Length > 0)
                        {
                            foreach (DataRow drEmployeeContigentValue in drEmployeeContigentValues)
                            {
                                // atualizar
                                if (drEmployeeContigentValue["daysOrHours"].ToString() == "1")
                                {
                                    // Day-based rows drop by exactly one day, whatever the length
                                    // of the absence.
                                    _logic.DbMethods.updateEmployeeContingentValues(
                                        drEmployeeContigentValue["idEmployeesContingentValues"].ToString(),
                                        Convert.ToDouble(drEmployeeContigentValue["usedDays"]) - 1);
                                }
                                else
                                {
                                    // validar os dias de ausencia de trabalho (feriados, não tem horário, etc) para o colaborador 
                                    double usedhours = 0;

                                    // The day loop compares full timestamps. Example: an absence
                                    // from 09:00 on day 1 to 18:00 on day 3 visits days 1, 2 and
                                    // 3, each at 09:00.
                                    DateTime auxStartDate = startDate;
                                    TimeSpan sevenHours = new TimeSpan(7, 0, 0);
                                    while (auxStartDate <= endDate)
                                    {
                                        Schedules schedule = new Schedules(_logic, idEmployee, auxStartDate, true,
                                            false, false, false);
                                        // With diasSeguidos every day counts, including days with
                                        // no schedule and holidays.
                                        if (schedule.EmployeeHasSchedule || diasSeguidos)
                                        {
                                            // verify holidays
                                            if (VerifyHolidays(auxStartDate, idEmployee) && !diasSeguidos)
                                            {
                                                auxStartDate = auxStartDate.AddDays(1);
                                                continue;
                                            }

                                            // caso a ausência exista em cima das horas do horários, apenas desconta a parte correspondente ao horário
                                            DateTime startAbsenceDate = startDate;
                                            DateTime endAbsenceDate = endDate;

                                            TimeSpan scheduleAbsence = new TimeSpan(0, 0, 0, 0);
                                            if (!diasSeguidos)
                                            {
                                                // CalculateAbsenceTime limits the full absence range
                                                // to that day's schedule, so only the scheduled part
                                                // is counted.
                                                scheduleAbsence = CalculateAbsenceTime(schedule, auxStartDate, startAbsenceDate, endAbsenceDate, TimeSpan.FromSeconds(0));
                                            }
                                            else
                                            {
                                                // Consecutive-day absences count a flat 7 hours per
                                                // day. Example: three days give 21 hours.
                                                scheduleAbsence = sevenHours;
                                            }

                                            // caso a ausência tenha mais de 1 dia de tempo
                                            if (scheduleAbsence.Days >= 1)
                                            {
                                                // Only the part below one day is kept. Example: 1
                                                // day and 3 hours counts 3 hours.
                                                scheduleAbsence = scheduleAbsence.Subtract(new TimeSpan(scheduleAbsence.Days, 0, 0, 0));
                                            }

                                            usedhours = usedhours + scheduleAbsence.TotalHours;
                                        }

                                        // incrementar um dia
                                        auxStartDate = auxStartDate.AddDays(1);
                                    }

                                    // The summed hours are subtracted from usedHours in a single
                                    // write per value row.
                                    _logic.DbMethods.updateEmployeeContingentValues(
                                        drEmployeeContigentValue["idEmployeesContingentValues"].ToString(),
                                        Convert.ToDouble(drEmployeeContigentValue["usedHours"]) - usedhours);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failure leaves later contingents of the reason unchanged and is only logged.
                Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "", e);
            }
        }

        /// <summary>
        /// Rebuilds the used amount of the employee's value rows at date for every contingent
        /// linked to the reason. The amount is counted from all absences of that reason inside each
        /// row's period, not adjusted step by step.
        /// </summary>
        public void RecalcEmployeeContingentValues(string idEmployee, DateTime date, string reason)
        {
            //ir buscar os contigentsValues da data
            try
            {
                // Value rows are found by date, and each is checked again against its own period
                // below.
                DataTable EmployeeContingentValues =
                    _logic.DbMethods.getEmployeeContingentValuesByDate(idEmployee, date);

                // percorrer os contigentes configurados no motivo  de ausência
                DataTable dtReasonsContigent = _logic.DbMethods.getReasonsContingent(reason);
                foreach (DataRow drReasonsContingent in dtReasonsContigent.Rows)
                {
                    // ver se tem contigente desse tipo em employeesContigentValues e qual é o tipo (se é em dias ou em horas)

                    DataRow[] drEmployeeContigentValues =
                        EmployeeContingentValues.Select($"idContingent = '{drReasonsContingent["idContingent"]}' ");

                    if (drEmployeeContigentValues.Length > 0)
                    {
                        foreach (DataRow drEmployeeContigentValue in drEmployeeContigentValues)
                        {
                            // The period check below is strict, so a date equal to a row's start
                            // or end leaves that row unchanged.
                            DateTime startDateContigent = Convert.ToDateTime(drEmployeeContigentValue["startDate"]);
                            DateTime endDateContigent = Convert.ToDateTime(drEmployeeContigentValue["endDate"]);

                            // dentro das datas de contigent recalcular o valor
                            if (date > startDateContigent && date < endDateContigent)
                            {
                                double contingentHours = 0;

                                bool isDays = false;
                                // daysOrHours "1" marks a day-based row; any other value is
                                // handled as hours.
                                if (drEmployeeContigentValue["daysOrHours"].ToString() == "1")
                                {
                                    isDays = true;
                                }

                                // obter as ausencias num determinado periodo de tempo
                                DataTable dtAbsences = _logic.DbMethods.GetEmployeeDatePeriodAbsencesByReason(idEmployee, startDateContigent,
                                    endDateContigent, reason);

                                if (dtAbsences != null && dtAbsences.Rows.Count > 0)
                                {
                                    foreach (DataRow drAbsences in dtAbsences.Rows)
                                    {
                                        if (isDays)
                                        {
                                            // Day-based rows count one per absence record,
                                            // whatever the absence length.
                                            contingentHours = contingentHours + 1;
                                        }
                                        else
                                        {
                                            int hours = Convert.ToInt32(drAbsences["hours"]);
                                            int minutes = Convert.ToInt32(drAbsences["minutes"]);

                                            contingentHours = contingentHours + hours;
                                            // Example: absences of 2h30 and 1h15 give 2 + 0.5 + 1
                                            // + 0.25 = 3.75 hours.
                                            contingentHours = contingentHours + (minutes / 60.0);
                                        }
                                    }
                                }

                                // Rounding to two decimals turns 20 minutes (0.333...) into 0.33.
                                contingentHours = Math.Round(contingentHours, 2);

                                // Rows with no absences in their period are reset to 0.
                                _logic.DbMethods.updateEmployeeContingentValues(
                                    drEmployeeContigentValue["idEmployeesContingentValues"].ToString(),
                                    contingentHours);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception stops the remaining recalculations for this call and is only
                // logged.
                Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "", e);
            }
        }
    }
}
