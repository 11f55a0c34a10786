
/*
 * Classifies one clock movement of an employee and stores it, either by passing it to
 * UpdateMovement or by recording it through AddMovement. The movement type is chosen from two
 * things: the type of the employee's last movement and where the movement time falls against the
 * schedule's entry and exit windows. Scheduled days on which the employee is not on vacation and
 * which are not holidays use the window rules; other days use the simpler no-schedule rules.
 * Parameters read from _logic.Parameters can pin recorded times to the schedule hours, refuse some
 * movements, or change which types count as extra hours.
 */
namespace time.track.logic
{
    using System;

    using System.Data;
    using System.Data.Common;
    using System.Data.OleDb;


    using Microsoft.ApplicationBlocks.Data;
    using System.Data.SqlClient;

    public partial class Core
    {
        /// <summary>
        /// Returns true once a movement type has been chosen and handed to UpdateMovement or
        /// AddMovement, and false when the last movement type is not recognised or a parameter rule
        /// refuses the movement. update picks the path: when true only movementDate, idEmployees,
        /// the type, schedule and dtReason go to UpdateMovement; otherwise AddMovement also
        /// receives the name, schedule id, device, work code, a description text and tnaEvent.
        /// lastMovement must be non-null, because its Rows collection is read before anything else,
        /// and only its first row is used.
        /// </summary>
        private bool ProccessAutomaticAnalyseMovements(Schedules schedule,
                                                               bool isEmployeeOnVacations,
                                                               bool isHoliday,
                                                               string idEmployees,
                                                               DateTime movementDate,
                                                               DataTable lastMovement,
                                                               bool update,
                                                               string nameEmployee,
                                                               string idDevice,
                                                               string workCode,
                                                               int tnaEvent,
                                                               int enrollNumber,
                                                               DataTable dtReason)
        {
            #region If you have a schedule

            // All three conditions must hold for the window rules to apply. A vacation or holiday
            // on a scheduled day skips this whole block and falls through to the no-schedule
            // rules, so such a movement is typed as work or schedule in and out with no window
            // checks at all.
            if ((schedule.EmployeeHasSchedule) && (!isEmployeeOnVacations) && (!isHoliday))
            {

                // Each debug line is prefixed with the account id and a space when AccountID is
                // non-empty. With an empty AccountID the message is logged bare, so log lines from
                // different accounts look alike.
                time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + " Employee has Schedule");

                // if there is no moviment
                if (lastMovement.Rows.Count == 0)
                {
                    // With no previous movement, the first movement of a scheduled day is always a
                    // schedule entry, whatever the time. No window or parameter is checked, so a
                    // first swipe at 23:00 is still recorded as ScheduleIN.
                    time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "if (lastMov.Rows.Count == 0)");
                    //if has no moviment and this moviment possible an update is a schedile IN
                    if (update)
                    {
                        time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                        // On the update path the schedule object itself is passed, not its id, so
                        // UpdateMovement gets every window and hour the schedule carries along
                        // with the chosen type.
                        UpdateMovement(
                            movementDate,
                            idEmployees,
                            MovimentTypes.ScheduleIN.Identifier,
                            schedule,
                            dtReason
                        );
                    }
                    else
                    {
                        time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                        // The add path passes the description text built here and an empty string
                        // in the slot after idDevice. The same argument order is used by every
                        // AddMovement call in this method, so a change to AddMovement's signature
                        // affects all of them.
                        AddMovement(
                            movementDate,
                            idEmployees,
                            nameEmployee,
                            schedule.IdSchedules,
                            MovimentTypes.ScheduleIN.Identifier,
                            idDevice,
                            String.Empty,
                            "Employee -" + nameEmployee + " SCHEDULE IN on date: " + movementDate.ToString(),
                            workCode,
                            tnaEvent,
                            dtReason);
                    }


                    // Returns before lastMovement.Rows[0] is read below, which would throw on an
                    // empty table.
                    return true;
                }

                // From this point lastMovement has at least one row, so Rows[0] is safe to index.
                time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "employee has moviments");

                // if there is moviment, analyse diferences between moviment and can update:
                string typOfLastMov = lastMovement.Rows[0]["movimentType"].ToString();
                // The last movement's type and time come from the "movimentType" and "date"
                // columns of the first row. A DBNull type becomes an empty string and ends in the
                // unidentified-type branch of whichever window matches. A DBNull date makes
                // Convert.ToDateTime throw, so the date column must be filled.
                var dateOfLastMov =
                        Convert.ToDateTime(lastMovement.Rows[0]["date"]);
                // True only when the lookup returns a table with zero rows for the span from one
                // second after movementDate up to schedule.EndOfDay. The extra second leaves out a
                // row stamped at exactly movementDate. If the lookup returns null, `?.` yields a
                // null int?, null == 0 is false, and the flag is false. Later, a false flag leads
                // to BreakOUT and a true flag to ScheduleOUT. Example: for a movement at 12:00:00
                // the query covers 12:00:01 to EndOfDay. The query runs for every movement that
                // has a previous one, including Isento schedules that never read the flag.
                var NoWorkCodeMovementsInTimeInterval = (_logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployees, movementDate.AddSeconds(+1), schedule.EndOfDay, false)?.Rows.Count) == 0;


                // For Isento schedules the time windows are skipped entirely: movements simply
                // alternate between ScheduleIN and ScheduleOUT based on the last type. Every path
                // of this block returns, so no window rule below is ever reached for such a
                // schedule.
                if (schedule.Isento)
                {
                    // Any IN type, including WorkIN, is closed with ScheduleOUT here. On an Isento
                    // day a WorkIN opened earlier is therefore closed as a schedule exit and not
                    // as a work exit.
                    if (typOfLastMov == MovimentTypes.ScheduleIN.Identifier ||
                        typOfLastMov == MovimentTypes.BreakIN.Identifier ||
                        typOfLastMov == MovimentTypes.WorkIN.Identifier
                    )
                    {
                        time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                        if (update)
                        {

                            UpdateMovement(
                                movementDate,
                                idEmployees,
                                MovimentTypes.ScheduleOUT.Identifier,
                                schedule,
                                dtReason
                            );

                        }
                        else
                        {

                            AddMovement(
                                movementDate,
                                idEmployees,
                                nameEmployee,
                                schedule.IdSchedules,
                                MovimentTypes.ScheduleOUT.Identifier,
                                idDevice,
                                String.Empty,
                                "Employee -" + nameEmployee + " SCHEDULE OUT on date: " + movementDate.ToString(),
                                workCode,
                                tnaEvent,
                                dtReason);

                        }
                    }
                    else if (typOfLastMov == MovimentTypes.ScheduleOUT.Identifier ||
                        typOfLastMov == MovimentTypes.BreakOUT.Identifier ||
                        typOfLastMov == MovimentTypes.WorkOUT.Identifier)
                    {
                        // Any OUT type, BreakOUT included, is followed by ScheduleIN. So on an
                        // Isento schedule a return from a break is stored as a new schedule entry
                        // and not as BreakIN.
                        time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                        if (update)
                        {
                            UpdateMovement(
                                movementDate,
                                idEmployees,
                                MovimentTypes.ScheduleIN.Identifier,
                                schedule,
                                dtReason
                            );

                        }
                        else
                        {

                            AddMovement(
                                movementDate,
                                idEmployees,
                                nameEmployee,
                                schedule.IdSchedules,
                                MovimentTypes.ScheduleIN.Identifier,
                                idDevice,
                                String.Empty,
                                "Employee -" + nameEmployee + " SCHEDULE IN on date: " + movementDate.ToString(),
                                workCode,
                                tnaEvent,
                                dtReason);
                        }
                    }
                    else
                    {
                        // An unrecognised last type (for example an empty string from a DBNull
                        // column) logs at level 1 and returns false without writing anything. This
                        // pattern repeats at the end of each window below.
                        AddLogInformation("UNABLE TO IDENTIFY MOVIMENT TYPE ("+typOfLastMov + ") line 1773 . " + idEmployees,1);
                        return false;
                    }

                    // Reached after either the IN or the OUT branch wrote its movement.
                    return true;
                }
                // The five window checks that follow are separate if statements, not an else-if
                // chain. Their bounds divide the day into ranges when StartEntryHourDate <=
                // StopEntryHourDate <= StartExitHourDate <= StopExitHourDate. If the schedule's
                // hours break that order, a movement can match none of them and falls through to
                // the no-schedule rules.
                time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "have schedule");

                #region Before Schedule Entry Hour

                // Movement strictly before the entry window opens. Example with an entry window of
                // 08:30 to 09:30: a swipe at 07:50 lands here, while one at exactly 08:30 goes to
                // the entry-window block.
                if (movementDate < schedule.StartEntryHourDate)
                {
                    //if last moviment was a schedule entry, then is a schedule exit.
                    //but if its a schedule exit is an extrahours in, cannot be a break entry
                    if (typOfLastMov == MovimentTypes.ScheduleIN.Identifier ||
                        typOfLastMov == MovimentTypes.BreakIN.Identifier)
                    {
                        // A schedule or break entry followed by an early swipe closes it with
                        // ScheduleOUT, as the comment above says. No break types are produced
                        // before the entry window.
                        if (update)
                        {
                            time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                            UpdateMovement(

                                movementDate,
                                idEmployees,
                                MovimentTypes.ScheduleOUT.Identifier,
                                schedule,
                                dtReason
                                );


                        }
                        else
                        {
                            time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                            // The description text here says "work IN" although the stored type is
                            // ScheduleOUT; only the type argument decides how the movement is
                            // classified.
                            AddMovement(

                                movementDate,
                                idEmployees,
                                nameEmployee,
                                schedule.IdSchedules,
                                MovimentTypes.ScheduleOUT.Identifier,
                                idDevice,
                                String.Empty,
                                "Employee -" + nameEmployee + " work IN on date: " + movementDate.ToString(),
                                workCode,
                                tnaEvent,
                                dtReason);

                        }
                    }
                    //if the last moviment was a schedule exit (or extra hour out), then is a extra hours in.
                    else if (SharedUtils.IsExitMovement(typOfLastMov))
                    {
                        // This exit test comes before the WorkIN test, so the WorkIN branch below
                        // is reached only when SharedUtils.IsExitMovement returned false for the
                        // last type.
                        if (update)
                        {
                            time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");
                            // When TypologyExtraHoursOnlyOnDaysWithoutSchedule is on, extra hours
                            // on a scheduled day are stored as ScheduleIN, otherwise as WorkIN.
                            // The same choice is made wherever extra hours are opened in this
                            // method, except in the no-schedule rules, which always use WorkIN.
                            UpdateMovement(

                                movementDate,
                                idEmployees,
                                _logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule ? MovimentTypes.ScheduleIN.Identifier : MovimentTypes.WorkIN.Identifier,
                                schedule,
                                dtReason
                                );

                        }
                        else
                        {
                            time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");
                            // Same parameter-driven type choice as the update path above, with an
                            // interpolated description text.
                            AddMovement(

                                movementDate,
                                idEmployees,
                                nameEmployee,
                                schedule.IdSchedules,
                                _logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule ? MovimentTypes.ScheduleIN.Identifier : MovimentTypes.WorkIN.Identifier,
                                idDevice,
                                String.Empty,
                                $"Employee -{nameEmployee} ExtraHours IN on date: {movementDate}",
                                workCode,
                                tnaEvent,
                                dtReason);
                        }
                    }
                    else if (typOfLastMov == MovimentTypes.WorkIN.Identifier)
                    {
                        // A WorkIN before the entry window is closed as extra-hours out. The
                        // stored type mirrors the opening rule: ScheduleOUT when the typology
                        // parameter is on, WorkOUT when it is off.
                        if (update)
                        {
                            time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "extraHoursOUT");
                            // With the parameter on, extra hours were opened as ScheduleIN, so
                            // closing them as ScheduleOUT keeps each pair of the same kind.
                            if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule)
                            {
                                UpdateMovement(

                                    movementDate,
                                    idEmployees,
                                    MovimentTypes.ScheduleOUT.Identifier,
                                    schedule,
                                    dtReason
                                    );
                            }
                            else
                            {
                                UpdateMovement(

                                movementDate,
                                idEmployees,
                                MovimentTypes.WorkOUT.Identifier,
                                schedule,
                                dtReason
                                );
                            }

                        }
                        else
                        {
                            time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "extraHoursOUT");
                            // The add path makes the same typology choice as the update path
                            // above.
                            if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule)
                            {
                                AddMovement(

                                    movementDate,
                                    idEmployees,
                                    nameEmployee,
                                    schedule.IdSchedules,
                                    MovimentTypes.ScheduleOUT.Identifier,
                                    idDevice,
                                    String.Empty,
                                    "Employee -" + nameEmployee + " ExtraHours OUT on date: " + movementDate.ToString(),
                                    workCode,
                                    tnaEvent,
                                    dtReason);
                            }
                            else
                            {
                                AddMovement(

                                    movementDate,
                                    idEmployees,
                                    nameEmployee,
                                    schedule.IdSchedules,
                                    MovimentTypes.WorkOUT.Identifier,
                                    idDevice,
                                    String.Empty,
                                    "Employee -" + nameEmployee + " ExtraHours OUT on date: " + movementDate.ToString(),
                                    workCode,
                                    tnaEvent,
                                    dtReason);
                            }
                        }
                    }
                    else
                    {
                        // A last type that is none of ScheduleIN, BreakIN, an exit per
                        // IsExitMovement, or WorkIN is refused here.
                        AddLogInformation("UNABLE TO IDENTIFY MOVIMENT TYPE ("+ typOfLastMov + ") line 1802 . " + idEmployees ,1);
                        return false;
                    }

                    // Every recognised type in the before-entry block returns true, so no later
                    // window is checked for such a movement.
                    return true;
                }


                #endregion

                #region Schedule Entry

                // Both ends are inclusive. With an entry window of 08:30 to 09:30, swipes at
                // 08:30:00 and 09:30:00 both land here, and 09:30:01 goes to the between-windows
                // block.
                if ((schedule.StartEntryHourDate <= movementDate) && (movementDate <= schedule.StopEntryHourDate))
                {
                    //is Schedule Entry, then is a breack out or schedule entry
                    if (typOfLastMov == MovimentTypes.ScheduleIN.Identifier ||
                        typOfLastMov == MovimentTypes.BreakIN.Identifier)
                    {
                        // Both the last entry and this swipe fall inside the entry window, so this
                        // swipe is treated as leaving again right after arriving. If the last
                        // entry came before the window opened, the else branch records a new
                        // ScheduleIN instead.
                        if ((schedule.StartEntryHourDate <= dateOfLastMov) && (dateOfLastMov <= schedule.StopEntryHourDate))
                        {
                            //if the parameter ScheduleEntryAndExitHourFixed is not active, it is possible to break off
                            if (!(_logic.Parameters.ScheduleEntryAndExitHourFixed))
                            {

                                if (update)
                                {
                                    time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "breakOUT");
                                    // Leaving within the entry window becomes ScheduleOUT when the
                                    // query above found no later rows for the day, and BreakOUT
                                    // otherwise.
                                    if (NoWorkCodeMovementsInTimeInterval)
                                    {
                                        UpdateMovement(

                                            movementDate,
                                            idEmployees,
                                            MovimentTypes.ScheduleOUT.Identifier,
                                            schedule,
                                            dtReason
                                            );
                                    }
                                    else
                                    {
                                        UpdateMovement(

                                            movementDate,
                                            idEmployees,
                                            MovimentTypes.BreakOUT.Identifier,
                                            schedule,
                                            dtReason
                                            );
                                    }


                                }
                                else
                                {
                                    time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "breakOUT");
                                    // The add path makes the same ScheduleOUT or BreakOUT choice
                                    // as the update path, driven by the same flag.
                                    if (NoWorkCodeMovementsInTimeInterval)
                                    {
                                        AddMovement(

                                            movementDate,
                                            idEmployees,
                                            nameEmployee,
                                            schedule.IdSchedules,
                                            MovimentTypes.ScheduleOUT.Identifier,
                                            idDevice,
                                            String.Empty,
                                            "Employee -" + nameEmployee + " Break OUT on date: " + movementDate.ToString(),
                                            workCode,
                                            tnaEvent,
                                            dtReason);
                                    }
                                    else
                                    {
                                        AddMovement(

                                            movementDate,
                                            idEmployees,
                                            nameEmployee,
                                            schedule.IdSchedules,
                                            MovimentTypes.BreakOUT.Identifier,
                                            idDevice,
                                            String.Empty,
                                            "Employee -" + nameEmployee + " Break OUT on date: " + movementDate.ToString(),
                                            workCode,
                                            tnaEvent,
                                            dtReason);
                                    }
                                    // This level-1 log entry is written only on the add path,
                                    // after the movement has been handed to AddMovement.
                                    AddLogInformation("Break, out of break time." + idEmployees,1);

                                }
                                // Returns only from the branch where ScheduleEntryAndExitHourFixed
                                // is off; when it is on, the else branch returns false.
                                return true;
                            }
                            else
                            {
                                // With ScheduleEntryAndExitHourFixed on, a second swipe inside the
                                // entry window is refused: nothing is written, a level -1 entry is
                                // logged and false is returned.
                                AddLogInformation("Application Core (NewMoviment) - Moviment ignored because parameter ScheduleEntryHourFixed is active and the employee already entry and can exit on the schedule entry hour. " + "Employee(" + idEmployees + ")", -1);
                                return false;
                            }


                        }
                        else
                        {
                            // The last entry lies outside the entry window, so this swipe is a
                            // fresh schedule entry. With the fixed-hours parameter on, the add
                            // path records it at schedule.EntryHourDate instead of the swipe time;
                            // the update path still passes movementDate.
                            if (_logic.Parameters.ScheduleEntryAndExitHourFixed)
                            {
                                if (update)
                                {
                                    time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                    UpdateMovement(
                                        movementDate,
                                        idEmployees,
                                        MovimentTypes.ScheduleIN.Identifier,
                                        schedule,
                                        dtReason
                                        );
                                }
                                else
                                {
                                    time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                    // Example: with EntryHourDate at 09:00, a swipe at 08:47 is
                                    // stored with the time 09:00, and the description shows 09:00
                                    // as well.
                                    AddMovement(
                                        schedule.EntryHourDate,
                                        idEmployees,
                                        nameEmployee,
                                        schedule.IdSchedules,
                                        MovimentTypes.ScheduleIN.Identifier,
                                        idDevice,
                                        String.Empty,
                                        "Employee -" + nameEmployee + " Schedule IN on date: " + schedule.EntryHourDate.ToString(),
                                        workCode,
                                        tnaEvent,
                                        dtReason);
                                }
                            }
                            else
                            {
                                if (update)
                                {
                                    time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                    // Parameter off: ScheduleIN is recorded at the actual swipe
                                    // time on both paths.
                                    UpdateMovement(
                                        movementDate,
                                        idEmployees,
                                        MovimentTypes.ScheduleIN.Identifier,
                                        schedule,
                                        dtReason
                                        );
                                }
                                else
                                {
                                    time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                    AddMovement(
                                        movementDate,
                                        idEmployees,
                                        nameEmployee,
                                        schedule.IdSchedules,
                                        MovimentTypes.ScheduleIN.Identifier,
                                        idDevice,
                                        String.Empty,
                                        "Employee -" + nameEmployee + " Schedule IN on date: " + movementDate.ToString(),
                                        workCode,
                                        tnaEvent,
                                        dtReason);
                                }

                            }

                        }
                        // Shared return for every sub-branch of the ScheduleIN/BreakIN case except
                        // the two inner branches that return early.
                        return true;

                    }

                    else if ((typOfLastMov == MovimentTypes.ScheduleOUT.Identifier ||
                   typOfLastMov == MovimentTypes.WorkOUT.Identifier))
                    {
                        // After a schedule or work exit, a swipe inside the entry window is a
                        // schedule entry. The fixed-hours parameter again moves the added record
                        // to EntryHourDate.
                        if (_logic.Parameters.ScheduleEntryAndExitHourFixed)
                        {
                            if (update)
                            {
                                time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                UpdateMovement(
                                    movementDate,
                                    idEmployees,
                                    MovimentTypes.ScheduleIN.Identifier,
                                    schedule,
                                    dtReason
                                    );
                            }
                            else
                            {
                                time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                // The swipe time is replaced by schedule.EntryHourDate, so a late
                                // or early arrival inside the window is stored at the exact entry
                                // hour.
                                AddMovement(
                                    schedule.EntryHourDate,
                                    idEmployees,
                                    nameEmployee,
                                    schedule.IdSchedules,
                                    MovimentTypes.ScheduleIN.Identifier,
                                    idDevice,
                                    String.Empty,
                                    "Employee -" + nameEmployee + " Schedule IN on date: " + schedule.EntryHourDate.ToString(),
                                    workCode,
                                    tnaEvent,
                                    dtReason);
                            }
                        }
                        else
                        {
                            if (update)
                            {
                                time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                UpdateMovement(
                                    movementDate,
                                    idEmployees,
                                    MovimentTypes.ScheduleIN.Identifier,
                                    schedule,
                                    dtReason
                                    );
                            }
                            else
                            {
                                time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                AddMovement(
                                    movementDate,
                                    idEmployees,
                                    nameEmployee,
                                    schedule.IdSchedules,
                                    MovimentTypes.ScheduleIN.Identifier,
                                    idDevice,
                                    String.Empty,
                                    "Employee -" + nameEmployee + " Schedule IN on date: " + movementDate.ToString(),
                                    workCode,
                                    tnaEvent,
                                    dtReason);
                            }
                        }
                        // BreakOUT is not part of this branch; it is handled by the next one with
                        // its own window test.
                        return true;

                    }
                    else if (typOfLastMov == MovimentTypes.BreakOUT.Identifier)
                    {
                        // A break that began inside the entry window and ends inside it is closed
                        // with BreakIN. A BreakOUT stamped outside the window leads to a
                        // ScheduleIN instead.
                        if ((schedule.StartEntryHourDate <= dateOfLastMov) && (dateOfLastMov <= schedule.StopEntryHourDate))
                        {
                            if (!(_logic.Parameters.ScheduleEntryAndExitHourFixed))//if the parameter is active the employee dont enter before schedule entry and dont exit after schedule entry.
                            {
                                if (update)
                                {
                                    time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "breakIN");
                                    // BreakIN is always recorded at the swipe time; the
                                    // fixed-hours parameter never applies here, because when it is
                                    // on this whole branch refuses the movement.
                                    UpdateMovement(
                                        movementDate,
                                        idEmployees,
                                        MovimentTypes.BreakIN.Identifier,
                                        schedule,
                                        dtReason
                                        );
                                }
                                else
                                {
                                    time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "breakIN");
                                    AddMovement(
                                        movementDate,
                                        idEmployees,
                                        nameEmployee,
                                        schedule.IdSchedules,
                                        MovimentTypes.BreakIN.Identifier,
                                        idDevice,
                                        String.Empty,
                                        "Employee -" + nameEmployee + " Schedule IN on date: " + movementDate.ToString(),
                                        workCode,
                                        tnaEvent,
                                        dtReason);
                                }

                                return true;
                            }
                            else
                            {
                                // Same refusal as for a repeated entry: with the fixed-hours
                                // parameter on, a return from a break inside the entry window
                                // writes nothing, logs at level -1 and returns false.
                                AddLogInformation("Application Core (NewMoviment) - Moviment ignored because parameter ScheduleEntryHourFixed is active and the employee already entry and can exit on the schedule entry hour. " + "Employee(" + idEmployees + ")", -1);
                                return false;
                            }

                        }
                        else
                        {
                            // The break began outside the entry window, so this swipe starts the
                            // scheduled period again as ScheduleIN, snapped to EntryHourDate on
                            // the add path when the parameter is on.
                            if (_logic.Parameters.ScheduleEntryAndExitHourFixed)
                            {
                                if (update)
                                {
                                    time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                    UpdateMovement(
                                        movementDate,
                                        idEmployees,
                                        MovimentTypes.ScheduleIN.Identifier,
                                        schedule,
                                        dtReason
                                        );
                                }
                                else
                                {
                                    time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                    AddMovement(
                                        schedule.EntryHourDate,
                                        idEmployees,
                                        nameEmployee,
                                        schedule.IdSchedules,
                                        MovimentTypes.ScheduleIN.Identifier,
                                        idDevice,
                                        String.Empty,
                                        "Employee -" + nameEmployee + " Schedule IN on date: " + schedule.EntryHourDate.ToString(),
                                        workCode,
                                        tnaEvent,
                                        dtReason);
                                }
                            }
                            else
                            {
                                if (update)
                                {
                                    time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                    UpdateMovement(
                                        movementDate,
                                        idEmployees,
                                        MovimentTypes.ScheduleIN.Identifier,
                                        schedule,
                                        dtReason
                                        );
                                }
                                else
                                {
                                    time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                    AddMovement(
                                        movementDate,
                                        idEmployees,
                                        nameEmployee,
                                        schedule.IdSchedules,
                                        MovimentTypes.ScheduleIN.Identifier,
                                        idDevice,
                                        String.Empty,
                                        "Employee -" + nameEmployee + " Schedule IN on date: " + movementDate.ToString(),
                                        workCode,
                                        tnaEvent,
                                        dtReason);
                                }
                            }
                            // Returned from the branch where the last BreakOUT lies outside the
                            // entry window.
                            return true;
                        }
                    }
                    else if (typOfLastMov == MovimentTypes.WorkIN.Identifier)
                    {
                        // A WorkIN still open when the entry window arrives is closed with
                        // ScheduleOUT, whatever the typology parameter is.
                        if (_logic.Parameters.ScheduleEntryAndExitHourFixed)
                        {
                            if (update)
                            {
                                time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                UpdateMovement(
                                    movementDate,
                                    idEmployees,
                                    MovimentTypes.ScheduleOUT.Identifier,
                                    schedule,
                                    dtReason
                                    );
                            }
                            else
                            {
                                time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                // With the fixed-hours parameter on, this ScheduleOUT is stored at
                                // schedule.EntryHourDate, so the open period is cut at the entry
                                // hour and not at the swipe time.
                                AddMovement(
                                    schedule.EntryHourDate,
                                    idEmployees,
                                    nameEmployee,
                                    schedule.IdSchedules,
                                    MovimentTypes.ScheduleOUT.Identifier,
                                    idDevice,
                                    String.Empty,
                                    "Employee -" + nameEmployee + " Schedule IN on date: " + schedule.EntryHourDate.ToString(),
                                    workCode,
                                    tnaEvent,
                                    dtReason);
                            }
                        }
                        else
                        {
                            if (update)
                            {
                                time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                UpdateMovement(
                                    movementDate,
                                    idEmployees,
                                    MovimentTypes.ScheduleOUT.Identifier,
                                    schedule,
                                    dtReason
                                    );
                            }
                            else
                            {
                                time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                AddMovement(
                                    movementDate,
                                    idEmployees,
                                    nameEmployee,
                                    schedule.IdSchedules,
                                    MovimentTypes.ScheduleOUT.Identifier,
                                    idDevice,
                                    String.Empty,
                                    "Employee -" + nameEmployee + " Schedule IN on date: " + movementDate.ToString(),
                                    workCode,
                                    tnaEvent,
                                    dtReason);
                            }
                        }
                        // Returned whichever fixed-hours branch was taken.
                        return true;
                    }

                    // Only reached when the last type matched none of the four cases above; all of
                    // those return before this point.
                    AddLogInformation("UNABLE TO IDENTIFY MOVIMENT TYPE ("+typOfLastMov + ") line 1871 . " + idEmployees ,1);
                    return false;

                }


                #endregion

                #region Between Schedule Entry and Exit

                // Both bounds are exclusive, so this covers the gap strictly between the two
                // windows. With an entry window ending at 09:30 and an exit window starting at
                // 17:30, a swipe at 12:00 lands here.
                if ((movementDate > schedule.StopEntryHourDate) && (movementDate < schedule.StartExitHourDate))
                {
                    // Any open IN type, WorkIN included, is closed here. Unlike the other windows,
                    // no fixed-hours check applies.
                    if (typOfLastMov == MovimentTypes.ScheduleIN.Identifier ||
                        typOfLastMov == MovimentTypes.BreakIN.Identifier ||
                        typOfLastMov == MovimentTypes.WorkIN.Identifier)
                    {

                        if (update)
                        {
                            time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "breakOUT");
                            // Example: last ScheduleIN at 09:00, swipe at 12:00. If the query
                            // found no rows from 12:00:01 to EndOfDay the swipe is ScheduleOUT,
                            // otherwise BreakOUT.
                            if (NoWorkCodeMovementsInTimeInterval)
                            {
                                UpdateMovement(
                                    movementDate,
                                    idEmployees,
                                    MovimentTypes.ScheduleOUT.Identifier,
                                    schedule,
                                    dtReason
                                    );
                            }
                            else
                            {
                                UpdateMovement(
                                    movementDate,
                                    idEmployees,
                                    MovimentTypes.BreakOUT.Identifier,
                                    schedule,
                                    dtReason
                                    );
                            }

                        }
                        else
                        {
                            time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "breakOUT");
                            if (NoWorkCodeMovementsInTimeInterval)
                            {
                                AddMovement(
                                    movementDate,
                                    idEmployees,
                                    nameEmployee,
                                    schedule.IdSchedules,
                                    MovimentTypes.ScheduleOUT.Identifier,
                                    idDevice,
                                    String.Empty,
                                    "Employee -" + nameEmployee + " Break OUT on date: " + movementDate.ToString(),
                                    workCode,
                                    tnaEvent,
                                    dtReason);
                            }
                            else
                            {
                                AddMovement(
                                    movementDate,
                                    idEmployees,
                                    nameEmployee,
                                    schedule.IdSchedules,
                                    MovimentTypes.BreakOUT.Identifier,
                                    idDevice,
                                    String.Empty,
                                    "Employee -" + nameEmployee + " Break OUT on date: " + movementDate.ToString(),
                                    workCode,
                                    tnaEvent,
                                    dtReason);
                            }
                        }
                        // Every IN case in this window returns here after its movement is written.
                        return true;

                    }
                    else if ((typOfLastMov == MovimentTypes.ScheduleOUT.Identifier) ||
                        (typOfLastMov == MovimentTypes.WorkOUT.Identifier))
                    {
                        // After a schedule or work exit, a mid-day swipe reopens the day as
                        // ScheduleIN, with no typology or fixed-hours check.
                        if (update)
                        {
                            time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                            UpdateMovement(
                                movementDate,
                                idEmployees,
                                MovimentTypes.ScheduleIN.Identifier,
                                schedule,
                                dtReason
                                );

                        }
                        else
                        {
                            time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                            AddMovement(
                                movementDate,
                                idEmployees,
                                nameEmployee,
                                schedule.IdSchedules,
                                MovimentTypes.ScheduleIN.Identifier,
                                idDevice,
                                String.Empty,
                                "Employee -" + nameEmployee + " Schedule IN on date: " + movementDate.ToString(),
                                workCode,
                                tnaEvent,
                                dtReason);

                        }
                        return true;
                    }
                    else if ((typOfLastMov == MovimentTypes.BreakOUT.Identifier))
                    {
                        // Only the lower bound is tested here. Example: with StartEntryHourDate
                        // 08:30, a BreakOUT at 12:00 followed by a swipe at 13:00 gives BreakIN,
                        // while a BreakOUT stamped at 07:00 gives ScheduleIN.
                        if (schedule.StartEntryHourDate <= dateOfLastMov)
                        {
                            if (update)
                            {
                                time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "breakIN");
                                UpdateMovement(
                                    movementDate,
                                    idEmployees,
                                    MovimentTypes.BreakIN.Identifier,
                                    schedule,
                                    dtReason
                                    );
                            }
                            else
                            {
                                time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "breakIN");
                                AddMovement(
                                    movementDate,
                                    idEmployees,
                                    nameEmployee,
                                    schedule.IdSchedules,
                                    MovimentTypes.BreakIN.Identifier,
                                    idDevice,
                                    String.Empty,
                                    "Employee -" + nameEmployee + " Break IN on date: " + movementDate.ToString(),
                                    workCode,
                                    tnaEvent,
                                    dtReason);
                            }
                            return true;

                        }
                        else
                        {
                            // The BreakOUT came before the entry window opened, so the return is
                            // stored as a new schedule entry.
                            if (update)
                            {
                                time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                UpdateMovement(
                                    movementDate,
                                    idEmployees,
                                    MovimentTypes.ScheduleIN.Identifier,
                                    schedule,
                                    dtReason
                                    );
                            }
                            else
                            {
                                time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                AddMovement(
                                    movementDate,
                                    idEmployees,
                                    nameEmployee,
                                    schedule.IdSchedules,
                                    MovimentTypes.ScheduleIN.Identifier,
                                    idDevice,
                                    String.Empty,
                                    "Employee -" + nameEmployee + " Schedule IN on date: " + movementDate.ToString(),
                                    workCode,
                                    tnaEvent,
                                    dtReason);
                            }
                        }
                        // Returned from the branch where the BreakOUT precedes StartEntryHourDate;
                        // the other branch returned above.
                        return true;
                    }
                    else
                    {
                        // A last type outside the handled cases in this window is refused with a
                        // level-1 log.
                        AddLogInformation("UNABLE TO IDENTIFY MOVIMENT TYPE (" + typOfLastMov + ") line 1925 . " + idEmployees, 1);
                        return false;
                    }
                }
                #endregion


                #region Between Schedule Exit

                // Both ends are inclusive. With an exit window of 17:30 to 18:30, swipes at
                // 17:30:00 and 18:30:00 both land here.
                if ((schedule.StartExitHourDate <= movementDate) && (movementDate <= schedule.StopExitHourDate))
                {



                    if (typOfLastMov == MovimentTypes.ScheduleIN.Identifier ||
                        typOfLastMov == MovimentTypes.BreakIN.Identifier)
                    {
                        // Both sub-branches below record ScheduleOUT. Only the fixed-hours
                        // parameter changes the outcome: it moves the added record's time to
                        // schedule.ExitHourDate.
                        if (schedule.StartEntryHourDate <= dateOfLastMov)
                        {
                            if (_logic.Parameters.ScheduleEntryAndExitHourFixed)
                            {
                                if (update)
                                {
                                    time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    UpdateMovement(
                                                movementDate,
                                                idEmployees,
                                                MovimentTypes.ScheduleOUT.Identifier,
                                                schedule,
                                                dtReason
                                                );
                                }
                                else
                                {
                                    time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    // Example: with ExitHourDate 18:00, a swipe at 17:42 or at
                                    // 18:20 is stored as ScheduleOUT at 18:00, and the description
                                    // shows 18:00 too.
                                    AddMovement(

                                        schedule.ExitHourDate,
                                        idEmployees,
                                        nameEmployee,
                                        schedule.IdSchedules,
                                        MovimentTypes.ScheduleOUT.Identifier,
                                        idDevice,
                                        String.Empty,
                                        "Employee -" + nameEmployee + " Schedule OUT on date: " + schedule.ExitHourDate.ToString(),
                                        workCode,
                                        tnaEvent,
                                        dtReason);
                                }
                            }
                            else
                            {
                                if (update)
                                {
                                    time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    UpdateMovement(
                                                movementDate,
                                                idEmployees,
                                                MovimentTypes.ScheduleOUT.Identifier,
                                                schedule,
                                                dtReason
                                                );
                                }
                                else
                                {
                                    time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    AddMovement(

                                        movementDate,
                                        idEmployees,
                                        nameEmployee,
                                        schedule.IdSchedules,
                                        MovimentTypes.ScheduleOUT.Identifier,
                                        idDevice,
                                        String.Empty,
                                        "Employee -" + nameEmployee + " Schedule OUT on date: " + movementDate.ToString(),
                                        workCode,
                                        tnaEvent,
                                        dtReason);
                                }
                            }
                            return true;

                        }
                        else
                        {
                            // The entry was stamped before StartEntryHourDate, but the exit is
                            // handled the same way as in the branch above.
                            if (_logic.Parameters.ScheduleEntryAndExitHourFixed)
                            {
                                if (update)
                                {
                                    time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    UpdateMovement(
                                                movementDate,
                                                idEmployees,
                                                MovimentTypes.ScheduleOUT.Identifier,
                                                schedule,
                                                dtReason
                                                );
                                }
                                else
                                {
                                    time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    AddMovement(

                                        schedule.ExitHourDate,
                                        idEmployees,
                                        nameEmployee,
                                        schedule.IdSchedules,
                                        MovimentTypes.ScheduleOUT.Identifier,
                                        idDevice,
                                        String.Empty,
                                        "Employee -" + nameEmployee + " Schedule OUT on date: " + schedule.ExitHourDate.ToString(),
                                        workCode,
                                        tnaEvent,
                                        dtReason);
                                }
                            }
                            else
                            {
                                if (update)
                                {
                                    time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    UpdateMovement(
                                                movementDate,
                                                idEmployees,
                                                MovimentTypes.ScheduleOUT.Identifier,
                                                schedule,
                                                dtReason
                                                );
                                }
                                else
                                {
                                    time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    AddMovement(

                                        movementDate,
                                        idEmployees,
                                        nameEmployee,
                                        schedule.IdSchedules,
                                        MovimentTypes.ScheduleOUT.Identifier,
                                        idDevice,
                                        String.Empty,
                                        "Employee -" + nameEmployee + " Schedule OUT on date: " + movementDate.ToString(),
                                        workCode,
                                        tnaEvent,
                                        dtReason);
                                }
                            }

                            // Returned after whichever of the four combinations of last-entry time
                            // and fixed-hours parameter ran.
                            return true;
                        }

                    }
                    else if (typOfLastMov == MovimentTypes.BreakOUT.Identifier)
                    {
                        // A break still open in the exit window is closed with BreakIN and not
                        // with ScheduleOUT. With the fixed-hours parameter on, the added record is
                        // stored at ExitHourDate.
                        if (_logic.Parameters.ScheduleEntryAndExitHourFixed)
                        {
                            if (update)
                            {
                                UpdateMovement(
                                    movementDate,
                                    idEmployees,
                                    MovimentTypes.BreakIN.Identifier,
                                    schedule,
                                    dtReason
                                );
                            }
                            else
                            {
                                // The description text reads "Schedule OUT" while the stored type
                                // is BreakIN; only the type argument decides the classification.
                                AddMovement(

                                    schedule.ExitHourDate,
                                    idEmployees,
                                    nameEmployee,
                                    schedule.IdSchedules,
                                    MovimentTypes.BreakIN.Identifier,
                                    idDevice,
                                    String.Empty,
                                    "Employee -" + nameEmployee + " Schedule OUT on date: " + schedule.ExitHourDate.ToString(),
                                    workCode,
                                    tnaEvent,
                                    dtReason);
                            }
                        }
                        else
                        {
                            if (update)
                            {
                                UpdateMovement(

                                    movementDate,
                                    idEmployees,
                                    MovimentTypes.BreakIN.Identifier,
                                    schedule,
                                    dtReason
                                    );
                            }
                            else
                            {
                                AddMovement(

                                    movementDate,
                                    idEmployees,
                                    nameEmployee,
                                    schedule.IdSchedules,
                                    MovimentTypes.BreakIN.Identifier,
                                    idDevice,
                                    String.Empty,
                                    "Employee -" + nameEmployee + " Schedule OUT on date: " + movementDate.ToString(),
                                    workCode,
                                    tnaEvent,
                                    dtReason);
                            }

                        }

                        // Returned whichever fixed-hours branch ran.
                        return true;
                    }
                    else if (typOfLastMov == MovimentTypes.ScheduleOUT.Identifier || typOfLastMov == MovimentTypes.WorkOUT.Identifier)
                    {
                        // After an exit stamped on or after the start of the entry window, a swipe
                        // in the exit window opens extra hours. If the exit came before that
                        // window, the else branch treats this swipe as a schedule exit.
                        if (schedule.StartEntryHourDate <= dateOfLastMov)
                        {
                            // Only a ScheduleOUT is checked against the fixed-hours parameter; a
                            // WorkOUT skips to the unconditional extra-hours branch.
                            if (typOfLastMov == MovimentTypes.ScheduleOUT.Identifier)
                            {
                                // With fixed hours off, re-entering after the schedule exit counts
                                // as extra hours, typed ScheduleIN or WorkIN according to the
                                // typology parameter.
                                if (!(_logic.Parameters.ScheduleEntryAndExitHourFixed))
                                {
                                    if (update)
                                    {
                                        time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");
                                        if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule)
                                        {
                                            UpdateMovement(
                                                movementDate,
                                                idEmployees,
                                                MovimentTypes.ScheduleIN.Identifier,
                                                schedule,
                                                dtReason
                                                );
                                        }
                                        else
                                        {
                                            UpdateMovement(
                                                movementDate,
                                                idEmployees,
                                                MovimentTypes.WorkIN.Identifier,
                                                schedule,
                                                dtReason
                                                );
                                        }
                                    }
                                    else
                                    {
                                        time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");
                                        if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule)
                                        {
                                            AddMovement(

                                            movementDate,
                                            idEmployees,
                                            nameEmployee,
                                            schedule.IdSchedules,
                                            MovimentTypes.ScheduleIN.Identifier,
                                            idDevice,
                                            String.Empty,
                                            "Employee -" + nameEmployee + " EXTRA HOURS IN on date: " + movementDate.ToString(),
                                            workCode,
                                            tnaEvent,
                                            dtReason);
                                        }
                                        else
                                        {
                                            AddMovement(

                                                movementDate,
                                                idEmployees,
                                                nameEmployee,
                                                schedule.IdSchedules,
                                                MovimentTypes.WorkIN.Identifier,
                                                idDevice,
                                                String.Empty,
                                                "Employee -" + nameEmployee + " EXTRA HOURS IN on date: " + movementDate.ToString(),
                                                workCode,
                                                tnaEvent,
                                                dtReason);
                                        }
                                    }
                                    return true;
                                }
                                else
                                {
                                    // With fixed hours on, a re-entry after a ScheduleOUT inside
                                    // the exit window is refused: nothing is written and false is
                                    // returned.
                                    AddLogInformation("Application Core (NewMoviment) - Moviment ignored because parameter ScheduleEntryHourFixed is active and the employee already exit and can entry on the schedule entry hour. " + "Employee(" + idEmployees + ")", -1);
                                    return false;
                                }

                            }
                            else
                            {

                                // Reached for a WorkOUT: extra hours reopen with no fixed-hours
                                // check, using the same typology choice.
                                if (update)
                                {
                                    time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");

                                    if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule)
                                    {
                                        UpdateMovement(
                                            movementDate,
                                            idEmployees,
                                            MovimentTypes.ScheduleIN.Identifier,
                                            schedule,
                                            dtReason
                                            );
                                    }
                                    else
                                    {
                                        UpdateMovement(
                                            movementDate,
                                            idEmployees,
                                            MovimentTypes.WorkIN.Identifier,
                                            schedule,
                                            dtReason
                                            );
                                    }
                                }
                                else
                                {
                                    time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");
                                    if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule)
                                    {
                                        AddMovement(

                                            movementDate,
                                            idEmployees,
                                            nameEmployee,
                                            schedule.IdSchedules,
                                            MovimentTypes.ScheduleIN.Identifier,
                                            idDevice,
                                            String.Empty,
                                            "Employee -" + nameEmployee + " EXTRA HOURS IN on date: " + movementDate.ToString(),
                                            workCode,
                                            tnaEvent,
                                            dtReason);
                                    }
                                    else
                                    {
                                        AddMovement(

                                            movementDate,
                                            idEmployees,
                                            nameEmployee,
                                            schedule.IdSchedules,
                                            MovimentTypes.WorkIN.Identifier,
                                            idDevice,
                                            String.Empty,
                                            "Employee -" + nameEmployee + " EXTRA HOURS IN on date: " + movementDate.ToString(),
                                            workCode,
                                            tnaEvent,
                                            dtReason);
                                    }
                                }

                            }


                            // Returned for both the ScheduleOUT and the WorkOUT branches, except
                            // the refused one above.
                            return true;
                        }
                        else
                        {
                            // The last exit came before StartEntryHourDate, so this swipe is
                            // recorded as ScheduleOUT even though the last movement was already an
                            // exit.
                            if (_logic.Parameters.ScheduleEntryAndExitHourFixed)
                            {
                                if (update)
                                {
                                    time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    UpdateMovement(
                                                movementDate,
                                                idEmployees,
                                                MovimentTypes.ScheduleOUT.Identifier,
                                                schedule,
                                                dtReason
                                                );
                                }
                                else
                                {
                                    time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    AddMovement(

                                        schedule.ExitHourDate,
                                        idEmployees,
                                        nameEmployee,
                                        schedule.IdSchedules,
                                        MovimentTypes.ScheduleOUT.Identifier,
                                        idDevice,
                                        String.Empty,
                                        "Employee -" + nameEmployee + " Schedule OUT on date: " + schedule.ExitHourDate.ToString(),
                                        workCode,
                                        tnaEvent,
                                        dtReason);
                                }

                            }
                            else
                            {
                                if (update)
                                {
                                    time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    UpdateMovement(
                                                movementDate,
                                                idEmployees,
                                                MovimentTypes.ScheduleOUT.Identifier,
                                                schedule,
                                                dtReason
                                                );
                                }
                                else
                                {
                                    time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    AddMovement(

                                        movementDate,
                                        idEmployees,
                                        nameEmployee,
                                        schedule.IdSchedules,
                                        MovimentTypes.ScheduleOUT.Identifier,
                                        idDevice,
                                        String.Empty,
                                        "Employee -" + nameEmployee + " Schedule OUT on date: " + movementDate.ToString(),
                                        workCode,
                                        tnaEvent,
                                        dtReason);
                                }
                            }

                            // Returned whichever fixed-hours branch ran.
                            return true;
                        }

                    }
                    else if (typOfLastMov == MovimentTypes.WorkIN.Identifier)
                    {
                        // A WorkIN opened on or after the start of the entry window is closed as
                        // extra-hours out. The type is ScheduleOUT or WorkOUT per the typology
                        // parameter, mirroring how it was opened.
                        if (schedule.StartEntryHourDate <= dateOfLastMov)
                        {
                            if (update)
                            {
                                time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "extraHoursOUT");
                                // Parameter on pairs the close with a ScheduleOUT; parameter off
                                // with a WorkOUT.
                                if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule)
                                {
                                    UpdateMovement(
                                                movementDate,
                                                idEmployees,
                                                MovimentTypes.ScheduleOUT.Identifier,
                                                schedule,
                                                dtReason
                                                );
                                }
                                else
                                {
                                    UpdateMovement(
                                                movementDate,
                                                idEmployees,
                                                MovimentTypes.WorkOUT.Identifier,
                                                schedule,
                                                dtReason
                                                );
                                }
                            }
                            else
                            {
                                time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "extraHoursOUT");
                                if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule)
                                {
                                    AddMovement(

                                        movementDate,
                                        idEmployees,
                                        nameEmployee,
                                        schedule.IdSchedules,
                                        MovimentTypes.ScheduleOUT.Identifier,
                                        idDevice,
                                        String.Empty,
                                        "Employee -" + nameEmployee + " extra hours OUT on date: " + movementDate.ToString(),
                                        workCode,
                                        tnaEvent,
                                        dtReason);
                                }
                                else
                                {
                                    AddMovement(

                                        movementDate,
                                        idEmployees,
                                        nameEmployee,
                                        schedule.IdSchedules,
                                        MovimentTypes.WorkOUT.Identifier,
                                        idDevice,
                                        String.Empty,
                                        "Employee -" + nameEmployee + " extra hours OUT on date: " + movementDate.ToString(),
                                        workCode,
                                        tnaEvent,
                                        dtReason);
                                }
                            }
                            return true;
                        }
                        else
                        {
                            // A WorkIN stamped before the entry window is closed with ScheduleOUT.
                            // With fixed hours on, the add path stores it at ExitHourDate.
                            if (_logic.Parameters.ScheduleEntryAndExitHourFixed)
                            {
                                if (update)
                                {
                                    time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    UpdateMovement(
                                                movementDate,
                                                idEmployees,
                                                MovimentTypes.ScheduleOUT.Identifier,
                                                schedule,
                                                dtReason
                                                );
                                }
                                else
                                {
                                    time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    AddMovement(

                                        schedule.ExitHourDate,
                                        idEmployees,
                                        nameEmployee,
                                        schedule.IdSchedules,
                                        MovimentTypes.ScheduleOUT.Identifier,
                                        idDevice,
                                        String.Empty,
                                        "Employee -" + nameEmployee + " Schedule OUT on date: " + schedule.ExitHourDate.ToString(),
                                        workCode,
                                        tnaEvent,
                                        dtReason);
                                }
                            }
                            else
                            {
                                if (update)
                                {
                                    time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    UpdateMovement(
                                                movementDate,
                                                idEmployees,
                                                MovimentTypes.ScheduleOUT.Identifier,
                                                schedule,
                                                dtReason
                                                );
                                }
                                else
                                {
                                    time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    AddMovement(

                                        movementDate,
                                        idEmployees,
                                        nameEmployee,
                                        schedule.IdSchedules,
                                        MovimentTypes.ScheduleOUT.Identifier,
                                        idDevice,
                                        String.Empty,
                                        "Employee -" + nameEmployee + " Schedule OUT on date: " + movementDate.ToString(),
                                        workCode,
                                        tnaEvent,
                                        dtReason);
                                }
                            }

                        }
                        // Returned after either the extra-hours close or the ScheduleOUT close.
                        return true;

                    }
                    else
                    {
                        // Any other last type in the exit window is refused with a level-1 log.
                        AddLogInformation("UNABLE TO IDENTIFY MOVIMENT TYPE ("+ typOfLastMov + ") line 2215 . " + idEmployees ,1);
                        return false;
                    }

                }

                #endregion

                #region After Shcedule Exit

                // Strictly after the exit window. With StopExitHourDate 18:30, a swipe at 18:30:01
                // lands here. No fixed-hours parameter is read in this block, so every record
                // keeps the swipe time.
                if (movementDate > schedule.StopExitHourDate)
                {
                    // An entry still open after the exit window is closed with ScheduleOUT at the
                    // swipe time.
                    if (typOfLastMov == MovimentTypes.ScheduleIN.Identifier ||
                        typOfLastMov == MovimentTypes.BreakIN.Identifier)
                    {
                        if (update)
                        {
                            time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                            UpdateMovement(
                                        movementDate,
                                        idEmployees,
                                        MovimentTypes.ScheduleOUT.Identifier,
                                        schedule,
                                        dtReason
                                        );
                        }
                        else
                        {
                            time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                            AddMovement(

                                movementDate,
                                idEmployees,
                                nameEmployee,
                                schedule.IdSchedules,
                                MovimentTypes.ScheduleOUT.Identifier,
                                idDevice,
                                String.Empty,
                                "Employee -" + nameEmployee + " Schedule OUT on date: " + movementDate.ToString(),
                                workCode,
                                tnaEvent,
                                dtReason);
                        }
                        return true;

                    }
                    else if (
                      (typOfLastMov == MovimentTypes.BreakOUT.Identifier) ||
                      (typOfLastMov == MovimentTypes.WorkOUT.Identifier) ||
                      (typOfLastMov == MovimentTypes.ScheduleOUT.Identifier))
                    {
                        // After any exit, BreakOUT included, a late swipe opens extra hours
                        // instead of resuming the break.
                        if (update)
                        {
                            time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");
                            // Same typology choice as elsewhere: ScheduleIN when the parameter is
                            // on, WorkIN when it is off.
                            if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule)
                            {
                                UpdateMovement(
                                            movementDate,
                                            idEmployees,
                                            MovimentTypes.ScheduleIN.Identifier,
                                            schedule,
                                            dtReason
                                            );
                            }
                            else
                            {
                                UpdateMovement(
                                            movementDate,
                                            idEmployees,
                                            MovimentTypes.WorkIN.Identifier,
                                            schedule,
                                            dtReason
                                            );
                            }
                        }
                        else
                        {
                            time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");
                            if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule)
                            {
                                AddMovement(

                                    movementDate,
                                    idEmployees,
                                    nameEmployee,
                                    schedule.IdSchedules,
                                    MovimentTypes.ScheduleIN.Identifier,
                                    idDevice,
                                    String.Empty,
                                    "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(),
                                    workCode,
                                    tnaEvent,
                                    dtReason);
                            }
                            else
                            {
                                AddMovement(

                                    movementDate,
                                    idEmployees,
                                    nameEmployee,
                                    schedule.IdSchedules,
                                    MovimentTypes.WorkIN.Identifier,
                                    idDevice,
                                    String.Empty,
                                    "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(),
                                    workCode,
                                    tnaEvent,
                                    dtReason);
                            }
                        }
                        return true;
                    }
                    else if (typOfLastMov == MovimentTypes.WorkIN.Identifier)
                    {
                        // An open WorkIN after the exit window is closed as extra-hours out,
                        // paired with its opening type by the typology parameter.
                        if (update)
                        {
                            time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "extraHoursOUT");
                            if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule)
                            {
                                UpdateMovement(
                                            movementDate,
                                            idEmployees,
                                            MovimentTypes.ScheduleOUT.Identifier,
                                            schedule,
                                            dtReason
                                            );
                            }
                            else
                            {
                                UpdateMovement(
                                            movementDate,
                                            idEmployees,
                                            MovimentTypes.WorkOUT.Identifier,
                                            schedule,
                                            dtReason
                                            );
                            }
                        }
                        else
                        {
                            time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "extraHoursOUT");
                            if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule)
                            {
                                AddMovement(

                                movementDate,
                                idEmployees,
                                nameEmployee,
                                schedule.IdSchedules,
                                MovimentTypes.ScheduleOUT.Identifier,
                                idDevice,
                                String.Empty,
                                "Employee -" + nameEmployee + " ExtraHours OUT on date: " + movementDate.ToString(),
                                workCode,
                                tnaEvent,
                                dtReason);
                            }
                            else
                            {
                                AddMovement(

                                movementDate,
                                idEmployees,
                                nameEmployee,
                                schedule.IdSchedules,
                                MovimentTypes.WorkOUT.Identifier,
                                idDevice,
                                String.Empty,
                                "Employee -" + nameEmployee + " ExtraHours OUT on date: " + movementDate.ToString(),
                                workCode,
                                tnaEvent,
                                dtReason);
                            }
                        }
                        return true;
                    }
                    else
                    {
                        // An unrecognised last type after the exit window is refused; this is the
                        // last unmatched case of the scheduled rules.
                        AddLogInformation("UNABLE TO IDENTIFY MOVIMENT TYPE (" + typOfLastMov + ") line 2047 . " + idEmployees, 1);
                        return false;
                    }

                }


                #endregion

            }

            #endregion

            #region No Schedule



            // Reached for days with no schedule, vacations, holidays, and scheduled movements that
            // matched no window. With no previous movement, the swipe opens as WorkIN; unlike the
            // scheduled case, no ScheduleIN is recorded here.
            if (lastMovement.Rows.Count == 0)
            {
                time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");
                if (update)
                {
                    UpdateMovement(
                        movementDate,
                        idEmployees,
                        MovimentTypes.WorkIN.Identifier,
                        schedule,
                        dtReason
                        );
                }
                else
                {
                    AddMovement(

                        movementDate,
                        idEmployees,
                        nameEmployee,
                        schedule.IdSchedules,
                        MovimentTypes.WorkIN.Identifier,
                        idDevice,
                        String.Empty,
                        "Employee -" + nameEmployee + " EXTRA HOURS IN  on date: " + movementDate.ToString(),
                        workCode,
                        tnaEvent,
                        dtReason);
                }

                return true;
            }

            // The row is read again under a separate local. On days with a schedule the earlier
            // typOfLastMov holds the same value, but that local is only assigned inside the
            // scheduled block.
            string typeOfLastMovement = lastMovement.Rows[0]["movimentType"].ToString();

            // A schedule or break entry left open from a scheduled period is closed with
            // ScheduleOUT, so the pair keeps the schedule kind.
            if (typeOfLastMovement == MovimentTypes.ScheduleIN.Identifier ||
                typeOfLastMovement == MovimentTypes.BreakIN.Identifier)
            {
                time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                if (update)
                {
                    UpdateMovement(
                        movementDate,
                        idEmployees,
                        MovimentTypes.ScheduleOUT.Identifier,
                        schedule,
                        dtReason
                        );
                }
                else
                {
                    AddMovement(

                        movementDate,
                        idEmployees,
                        nameEmployee,
                        schedule.IdSchedules,
                        MovimentTypes.ScheduleOUT.Identifier,
                        idDevice,
                        String.Empty,
                        "Employee -" + nameEmployee + " SCHEDULE OUT  on date: " + movementDate.ToString(),
                        workCode,
                        tnaEvent,
                        dtReason);
                }
                return true;
            }
            else if ((typeOfLastMovement == MovimentTypes.WorkIN.Identifier))
            {
                // WorkIN is closed with WorkOUT here regardless of the typology parameter, which
                // the no-schedule rules never read.
                time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "extraHoursOUT");
                if (update)
                {
                    UpdateMovement(
                        movementDate,
                        idEmployees,
                        MovimentTypes.WorkOUT.Identifier,
                        schedule,
                        dtReason
                        );
                }
                else
                {
                    AddMovement(

                        movementDate,
                        idEmployees,
                        nameEmployee,
                        schedule.IdSchedules,
                        MovimentTypes.WorkOUT.Identifier,
                        idDevice,
                        String.Empty,
                        "Employee -" + nameEmployee + " EXTRA HOURS OUT  on date: " + movementDate.ToString(),
                        workCode,
                        tnaEvent,
                        dtReason);
                }

                return true;
            }
            else if (typeOfLastMovement == MovimentTypes.ScheduleOUT.Identifier ||
                typeOfLastMovement == MovimentTypes.BreakOUT.Identifier ||
                typeOfLastMovement == MovimentTypes.WorkOUT.Identifier)
            {
                // Any exit is followed by WorkIN. For example, after a ScheduleOUT a swipe on a
                // holiday starts work hours, not a new schedule period.
                time.track.utils.Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");
                if (update)
                {
                    UpdateMovement(
                        movementDate,
                        idEmployees,
                        MovimentTypes.WorkIN.Identifier,
                        schedule,
                        dtReason
                        );
                }
                else
                {
                    AddMovement(

                        movementDate,
                        idEmployees,
                        nameEmployee,
                        schedule.IdSchedules,
                        MovimentTypes.WorkIN.Identifier,
                        idDevice,
                        String.Empty,
                        "Employee -" + nameEmployee + " EXTRA HOURS IN  on date: " + movementDate.ToString(),
                        workCode,
                        tnaEvent,
                        dtReason);
                }

                return true;
            }
            else
            {
                // Any other value, including an empty string from a DBNull type column, is logged
                // at level 1 and the method returns false without writing.
                AddLogInformation("UNABLE TO IDENTIFY MOVIMENT TYPE (" + typeOfLastMovement + ") line 2779 . " + idEmployees, 1);
                return false;
            }


            #endregion

        }

    }
}
