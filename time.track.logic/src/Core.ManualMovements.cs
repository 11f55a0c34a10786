/*
 * Types a single manually entered punch for one employee as a scheduled, break or extra-hours in
 * or out. It then stores the punch through AddMovement or, for a correction, through
 * UpdateMovement. A scheduled working day is tried first, where the rules split on whether an
 * earlier movement exists, then on attState, then on which of five time ranges around the
 * schedule's entry and exit windows holds movementDate, and finally on the earlier movement's type
 * and time. Punches those rules leave unsettled, and every punch on a day without schedule, on
 * vacation or on a holiday, fall to a shorter rule set keyed only on attState and the earlier
 * type. The outcome also depends on schedule.Isento and on two _logic.Parameters flags, which
 * reshape many branches in the same way.
 */
using System;
using System.Data;
using System.Security.Cryptography;
using time.track.utils;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data.SqlTypes;
using System.Xml.Serialization;
using System.Diagnostics;
using DataLayer;
using System.Data.SqlClient;
using System.Security.Policy;
using System.Runtime.InteropServices.ComTypes;
using log4net.Filter;

namespace time.track.logic {
    public partial class Core {
        /// <summary>
        /// Classifies one manual punch and either adds it as a new movement or, when update is set,
        /// re-types the existing one through UpdateMovement. attState is read as 0 check-in, 1
        /// check-out, 2 overtime-in and 3 overtime-out; other values are never recorded. The method
        /// returns true only after an AddMovement or UpdateMovement call. False means nothing was
        /// written, either because the punch was refused and logged or because no rule matched.
        /// lastMovement must not be null, because its Rows are read on every path. schedule must
        /// not be null even on days without schedule, because schedule.IdSchedules is passed to
        /// AddMovement in the generic block at the end. Only row 0 of lastMovement is read, through
        /// its movimentType and date columns; any further rows are ignored. idDevice, workCode,
        /// tnaEvent and nameEmployee reach only AddMovement, and enrollNumber only the closing
        /// debug line. Movement types are compared through their MovimentTypes names, which these
        /// comments use too.
        /// </summary>
        private bool ProccessManualMovements(Schedules schedule, bool isEmployeeOnVacations, bool isHoliday, string idEmployees, DateTime movementDate, DataTable lastMovement, bool update, string nameEmployee, string idDevice, string workCode, int tnaEvent, int attState, int enrollNumber, DataTable dtReason) {
            // Only a scheduled working day goes through the window rules. No schedule, vacation or
            // holiday skips to the generic block after this one, which ignores the windows and
            // both schedule parameters. A scheduled punch that none of the window ranges below
            // matches also leaves this block without returning. It is then handled by that generic
            // block instead of being refused.
            if (schedule.EmployeeHasSchedule && !isEmployeeOnVacations && !isHoliday) {
                // Debug lines are prefixed with the account id and a space when one is set, so
                // entries can be grouped by account. The same prefix expression repeats on every
                // debug call below.
                Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + " Employee has Schedule");

                // True when the query finds no rows for the employee from one second after this
                // punch up to schedule.EndOfDay. The lower bound is moved past movementDate so the
                // range starts after the punch itself. If the query returns null, the
                // null-conditional makes the test null == 0, which is false, so a failed lookup
                // counts the same as "there are later movements". The query runs for every punch
                // on a scheduled working day. Its result is read in one place only: a first
                // movement that is a check-out between the entry and exit windows.
                bool NoMovementInInterval = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployees, movementDate.AddSeconds(1), schedule.EndOfDay)?.Rows.Count == 0;


                // First movement path. The type depends only on attState and on the window that
                // movementDate falls in. The ranges are tested in order and every bound is
                // inclusive. Example with entry window 08:30–09:30 and exit window 17:30–18:30:
                // 08:30:00 and 09:30:00 are in the entry window, 09:30:01 to 17:29:59 are between
                // windows, 17:30:00 to 18:30:00 are in the exit window, and 18:30:01 onward is
                // after it.
                if (lastMovement.Rows.Count == 0) {
                    // The debug text is the literal condition, so a log reader can tell the
                    // first-movement path from the path with earlier movements.
                    // NoMovementInInterval has already been queried by this point, even though
                    // only one first-movement branch ever reads it: the check-out between the
                    // windows.
                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "if (lastMov.Rows.Count == 0)");

                    // Overtime-in 2 is handled exactly like check-in 0 in the scheduled block. If
                    // no range below matches, the punch leaves this block without returning. The
                    // generic block then adds WorkIN for attState 0, and returns false for
                    // attState 2.
                    if (attState == 0 /*Check-in*/ || attState == 2 /*Overtime-in*/) {
                        // When schedule.Isento is true, the windows are ignored. Every first in is
                        // ScheduleIN at the punched time. No extra-hours type is used, and nothing
                        // is moved to EntryHourDate.
                        if (schedule.Isento == true) {
                            // The update half passes UpdateMovement only the date, employee, type,
                            // schedule and reason. The device, work code, event and description
                            // text are used only by AddMovement. This same split repeats in every
                            // branch below.
                            if (update) {
                                // The debug label is the same in the update and add halves, here
                                // and in every later branch. The debug log alone therefore cannot
                                // tell a correction from a new punch.
                                Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                // A correction follows the Isento rule too, so any first in on an
                                // Isento day, at whatever hour, is re-typed as ScheduleIN.
                                // UpdateMovement receives the schedule object itself, while
                                // AddMovement receives only schedule.IdSchedules.
                                UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                            } else {
                                Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                // The arguments run: time to store, employee id, employee name,
                                // schedule id, movement type, device, an empty string in the
                                // seventh slot, a description, work code, event and reason table.
                                // The description joins the name with movementDate.ToString(), so
                                // its date format follows the current culture of the process.
                                // Every AddMovement call in the method keeps this order and the
                                // empty seventh argument.
                                AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " SCHEDULE IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                            }
                            // True here reports only that a write was requested. No result of
                            // AddMovement or UpdateMovement is read, so the caller cannot learn
                            // from this value whether the row was stored.
                            return true;
                        } else if (movementDate < schedule.StartEntryHourDate) {
                            // Example: with the entry window opening at 08:30, a first check-in at
                            // 07:45 lands here as extra hours in. Only StartEntryHourDate is
                            // compared, so the day's other three bounds play no part for such an
                            // early punch, and 08:30:00 itself goes to the next range.
                            if (update) {
                                Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");

                                // With TypologyExtraHoursOnlyOnDaysWithoutSchedule on, extra hours
                                // on a scheduled day use the ordinary types: ScheduleIN for an in,
                                // ScheduleOUT for an out. With it off they use WorkIN and WorkOUT.
                                // Every extra-hours branch in the scheduled block repeats this
                                // same switch, in both its update and add halves, so a change to
                                // the rule has to be made in all of them.
                                if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                    // With the flag on, a 07:45 first in is re-typed as
                                    // ScheduleIN, so its type matches an ordinary entry. Later
                                    // punches then see ScheduleIN as the previous type, which
                                    // steers them into the in-or-break-in branches further down
                                    // rather than the WorkIN ones.
                                    UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                                } else {
                                    // With the flag off, the correction re-types the row as
                                    // WorkIN. A later check-out then follows the branches that
                                    // look for WorkIN as the previous type, for example extra
                                    // hours out inside the entry window.
                                    UpdateMovement(movementDate, idEmployees, MovimentTypes.WorkIN.Identifier, schedule, dtReason);
                                }
                            } else {
                                // The label stays extraHoursIN whichever of the two types the flag
                                // then selects. It names the window rule that fired, not the type
                                // that is stored.
                                Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");

                                if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                    // The description says ExtraHours IN even when ScheduleIN is
                                    // stored. With the flag on, the description text and the
                                    // stored type name different things.
                                    AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                } else {
                                    // With the flag off, the 07:45 punch is added as WorkIN at its
                                    // own time. EntryHourDate is never used on this early path,
                                    // whatever ScheduleEntryAndExitHourFixed says.
                                    AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.WorkIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                }
                            }
                            // Neither flag decides whether this branch writes; only the stored
                            // type changes. An early first in is never refused.
                            return true;
                        } else if ((schedule.StartEntryHourDate <= movementDate && movementDate <= schedule.StopEntryHourDate)) {
                            // With ScheduleEntryAndExitHourFixed on, a new in anywhere inside the
                            // entry window is added at schedule.EntryHourDate, and the description
                            // text prints that time too. The update half still passes
                            // movementDate. Example: entry window 08:30–09:30, EntryHourDate
                            // 09:00, a punch at 08:47 is added as 09:00; corrected with update, it
                            // stays 08:47.
                            if (_logic.Parameters.ScheduleEntryAndExitHourFixed) {
                                // Check-in and overtime-in both reach this branch. An overtime-in
                                // inside the entry window is therefore snapped to EntryHourDate in
                                // the same way as a plain check-in when the flag is on.
                                if (update) {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                    UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                                } else {
                                    // On add, the punched time is not passed to AddMovement at
                                    // all. Nothing stored by this call records that the punch was
                                    // at, say, 08:47 rather than an EntryHourDate of 09:00.
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                    // Added at schedule.EntryHourDate rather than at the punched
                                    // time. The description prints EntryHourDate as well, so the
                                    // log text matches the stored time.
                                    AddMovement(schedule.EntryHourDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Schedule IN on date: " + schedule.EntryHourDate.ToString(), workCode, tnaEvent, dtReason);
                                }
                            } else {
                                // With the flag off, the in keeps its punched time. A 09:20 punch
                                // is stored at 09:20, twenty minutes after an EntryHourDate of
                                // 09:00, and the stored value itself shows the difference.
                                if (update) {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                    UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                                } else {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                    // Here the description prints movementDate, which is the same
                                    // time that is stored. Only the fixed-hours add above prints
                                    // EntryHourDate instead.
                                    AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Schedule IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                }
                            }
                            return true;
                        } else if ((movementDate > schedule.StopEntryHourDate && movementDate < schedule.StartExitHourDate)) {
                            // A first in between the windows, such as 12:00 with windows
                            // 08:30–09:30 and 17:30–18:30, is still the day's scheduled in.
                            // Neither flag is read, so this in is never snapped to EntryHourDate
                            // and never typed as extra hours. Both bounds are strict: 09:30:00 was
                            // taken by the entry window, and 17:30:00 goes on to the exit-window
                            // test.
                            if (update) {
                                Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                // A correction inside this gap also keeps the punched time, so
                                // update and add give the row the same type and time here.
                                UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                            } else {
                                Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " schedule IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                            }
                            return true;
                        } else if ((schedule.StartExitHourDate <= movementDate && movementDate <= schedule.StopExitHourDate)) {
                            // With no previous movement, a first in inside the exit window, for
                            // example at 17:45, is typed as extra hours rather than as a scheduled
                            // in. The typology flag chooses between ScheduleIN and WorkIN exactly
                            // as it does in the early-punch branch.
                            if (update) {
                                Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");

                                // With the flag on, a 17:45 first in becomes ScheduleIN even
                                // though the exit window has already opened. A later out then sees
                                // a scheduled in as the previous type.
                                if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                    UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                                } else {
                                    UpdateMovement(movementDate, idEmployees, MovimentTypes.WorkIN.Identifier, schedule, dtReason);
                                }
                            } else {
                                Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");

                                if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                    AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                } else {
                                    AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.WorkIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                }
                            }
                            return true;
                        } else if (movementDate > schedule.StopExitHourDate) {
                            // This range starts strictly after StopExitHourDate, so from 18:30:01
                            // in the example windows. A first in at 20:00 with the typology flag
                            // off is stored as WorkIN at 20:00.
                            if (update) {
                                Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");

                                if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                    UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                                } else {
                                    UpdateMovement(movementDate, idEmployees, MovimentTypes.WorkIN.Identifier, schedule, dtReason);
                                }
                            } else {
                                Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");

                                if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                    AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                } else {
                                    AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.WorkIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                }
                            }
                            return true;
                        }
                    } else if (attState == 1 /*Check-out*/ || attState == 3 /*Overtime-out*/) {
                        // Isento: every first out is ScheduleOUT at the punched time, whichever
                        // window it falls in.
                        if (schedule.Isento == true) {
                            // When Isento is set, a lone first out is still ScheduleOUT. The
                            // stored day can then begin with an out that has no matching in before
                            // it.
                            if (update) {
                                // As with ins, only Isento matters on this path. A first out at
                                // 03:00 and one at 15:00 are stored the same way, and neither flag
                                // from _logic.Parameters is read.
                                Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, dtReason);
                            } else {
                                Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " SCHEDULE OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                            }
                            return true;
                        } else if (movementDate < schedule.StartEntryHourDate) {
                            // A first out before the entry window, such as 07:00, opens no
                            // scheduled out. It is extra hours out, and the typology flag again
                            // chooses between ScheduleOUT and WorkOUT.
                            if (update) {
                                Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursOUT");

                                if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                    UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, dtReason); // use classic schedule type for extratrahours workd without schedule
                                } else {
                                    // With the flag off, the correction stores WorkOUT at the
                                    // punched time. A later in treats WorkOUT like ScheduleOUT and
                                    // BreakOUT before the entry window, inside the exit window and
                                    // after it.
                                    UpdateMovement(movementDate, idEmployees, MovimentTypes.WorkOUT.Identifier, schedule, dtReason);
                                }
                            } else {
                                Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursOUT");

                                if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                    AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Extra Hours OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                } else {
                                    AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.WorkOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Extra Hours OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                }
                            }
                            return true;
                        } else if (schedule.StartEntryHourDate <= movementDate && movementDate <= schedule.StopEntryHourDate) {
                            // A first out inside the entry window, for example at 09:00, is also
                            // extra hours out under the typology switch.
                            // ScheduleEntryAndExitHourFixed is not read here, so nothing is
                            // refused or moved even when fixed hours are on.
                            if (update) {
                                Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursOUT");

                                if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                    UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, dtReason);
                                } else {
                                    UpdateMovement(movementDate, idEmployees, MovimentTypes.WorkOUT.Identifier, schedule, dtReason);
                                }
                            } else {
                                Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursOUT");

                                if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                    // The description reads Schedule OUT in both halves of the
                                    // switch, while the debug label says extraHoursOUT. Only the
                                    // stored type shows which of the two types was chosen.
                                    AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Schedule OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                } else {
                                    AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.WorkOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Schedule OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                }
                            }
                            return true;
                        } else if ((movementDate > schedule.StopEntryHourDate && movementDate < schedule.StartExitHourDate)) {
                            // Example with windows 08:30–09:30 and 17:30–18:30: a first out at
                            // 13:00 with nothing stored between 13:00:01 and EndOfDay is
                            // ScheduleOUT. If an in at 14:00 is already stored, the out is
                            // BreakOUT instead. The typology and fixed-hours flags are not read on
                            // this path.
                            if (update) {
                                // The label breakOUT is logged even when NoMovementInInterval
                                // makes the stored type ScheduleOUT.
                                Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "breakOUT");

                                if (NoMovementInInterval) {
                                    UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, dtReason);
                                } else {
                                    // Example: a first out at 13:00 with an in already stored at
                                    // 14:00 is re-typed as BreakOUT by the correction, and its
                                    // punched time is kept.
                                    UpdateMovement(movementDate, idEmployees, MovimentTypes.BreakOUT.Identifier, schedule, dtReason);
                                }
                            } else {
                                Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "breakOUT");

                                if (NoMovementInInterval) {
                                    // This call passes the same description text as the BreakOUT
                                    // call below, so the text reads Break OUT even when a
                                    // ScheduleOUT row is added.
                                    AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Break OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                } else {
                                    AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.BreakOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Break OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                }
                            }
                            return true;
                        } else if ((schedule.StartExitHourDate <= movementDate && movementDate <= schedule.StopExitHourDate)) {
                            // With ScheduleEntryAndExitHourFixed on, a new out inside the exit
                            // window is added at schedule.ExitHourDate, and the description prints
                            // that time. The update half passes movementDate.
                            if (_logic.Parameters.ScheduleEntryAndExitHourFixed) {
                                // Example with the flag on: a first overtime-out or check-out at
                                // 17:42 is added at an ExitHourDate of 18:00, and its description
                                // prints 18:00. A correction of the same punch keeps 17:42.
                                if (update) {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, dtReason);
                                } else {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    AddMovement(schedule.ExitHourDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Schedule OUT on date: " + schedule.ExitHourDate.ToString(), workCode, tnaEvent, dtReason);
                                }
                            } else {
                                // With the flag off, an exit-window first out is stored at the
                                // punched time. Any out from 17:30:00 to 18:30:00 is saved exactly
                                // as punched.
                                if (update) {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, dtReason);
                                } else {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Schedule OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                }
                            }
                            return true;
                        } else if (movementDate > schedule.StopExitHourDate) {
                            // A first out after the exit window, such as 21:00, is extra hours out
                            // under the typology switch. It is never a scheduled out, even though
                            // no in comes before it.
                            if (update) {
                                Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursOUT");

                                if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                    UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, dtReason); // use classic schedule type for extratrahours workd without schedule
                                } else {
                                    UpdateMovement(movementDate, idEmployees, MovimentTypes.WorkOUT.Identifier, schedule, dtReason);
                                }
                            } else {
                                Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursOUT");

                                if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                    AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Extra Hours OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                } else {
                                    AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.WorkOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Extra Hours OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                }
                            }
                            return true;
                        }
                    }
                } else {
                    // From here the previous movement steers the result. Its movimentType and date
                    // are read with no guard. A missing column throws ArgumentException, and a
                    // DBNull date makes Convert.ToDateTime throw InvalidCastException; either one
                    // leaves the method. The generic block further down reads the type inside a
                    // try instead, so the same bad row is refused there rather than thrown.
                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "employee has moviments");

                    //get last truntype
                    string lastTurnType = lastMovement.Rows[0]["movimentType"].ToString();
                    //get last moviment Date
                    DateTime lastMovementDate = Convert.ToDateTime(lastMovement.Rows[0]["date"]);


                    // Check-in or overtime-in after an earlier movement. In most windows the
                    // previous type only has to be one of the six known ids, and all of them give
                    // the same result. The places where the previous type or lastMovementDate
                    // changes the outcome are commented.
                    if (attState == 0 /*Check-in*/ || attState == 2 /*Overtime-in*/) {
                        // Isento: every known previous type gives ScheduleIN at the punched time.
                        // Only an unknown type is refused.
                        if (schedule.Isento == true) {
                            // lastMovementDate has already been read above, even though none of
                            // the Isento branches use it, so a DBNull date still throws before
                            // Isento is consulted. Example with Isento set: ScheduleIN at 09:00
                            // and then another in at 10:00 stores a second ScheduleIN. A repeated
                            // in is accepted, not refused.
                            if (lastTurnType == MovimentTypes.ScheduleIN.Identifier) {
                                if (update) {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                    UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                                } else {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                    AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " SCHEDULE IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                }
                                return true;
                            } else if (lastTurnType == MovimentTypes.BreakIN.Identifier) {
                                if (update) {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                    UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                                } else {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                    AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " SCHEDULE IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                }
                                return true;
                            } else if (lastTurnType == MovimentTypes.WorkIN.Identifier /* ExtraHours IN*/) {
                                if (update) {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                    UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                                } else {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                    AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " SCHEDULE IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                }
                                return true;
                            } else if (lastTurnType == MovimentTypes.ScheduleOUT.Identifier || lastTurnType == MovimentTypes.BreakOUT.Identifier || lastTurnType == MovimentTypes.WorkOUT.Identifier) {
                                if (update) {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                    UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                                } else {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                    AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " SCHEDULE IN  on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                }
                                return true;
                            } else {
                                // An unrecognised previous type is never guessed at. The punch is
                                // logged with the type and employee, and refused with false so
                                // nothing is written. Every window branch below ends the same way.
                                AddLogInformation("UNABLE TO IDENTIFY MOVIMENT TYPE (" + lastTurnType + ") line 2109 . " + idEmployees);
                                // Only AddLogInformation runs before this refusal. No movement is
                                // written or re-typed, so the earlier row remains the latest
                                // movement for the employee.
                                return false;
                            }
                        } else if (movementDate < schedule.StartEntryHourDate) {
                            // Before the entry window every known previous type gives extra hours
                            // in. The previous type only screens out unknown ids here.
                            if (lastTurnType == MovimentTypes.ScheduleIN.Identifier || lastTurnType == MovimentTypes.BreakIN.Identifier) {
                                // Example: a ScheduleIN the previous evening, then an in at 07:30
                                // before an 08:30 window opens, is extra hours in. With the
                                // typology flag on it is stored as ScheduleIN, which leaves two
                                // ScheduleIN rows in a row.
                                if (update) {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");

                                    if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                                    } else {
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.WorkIN.Identifier, schedule, dtReason);
                                    }
                                } else {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");

                                    if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    } else {
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.WorkIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    }
                                }
                                return true;
                            } else if (lastTurnType == MovimentTypes.WorkIN.Identifier /* ExtraHours IN*/) {
                                if (update) {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");

                                    if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                                    } else {
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.WorkIN.Identifier, schedule, dtReason);
                                    }
                                } else {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");

                                    if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    } else {
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.WorkIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    }
                                }
                                return true;
                            } else if (lastTurnType == MovimentTypes.ScheduleOUT.Identifier || lastTurnType == MovimentTypes.BreakOUT.Identifier || lastTurnType == MovimentTypes.WorkOUT.Identifier) {
                                if (update) {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");

                                    if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                                    } else {
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.WorkIN.Identifier, schedule, dtReason);
                                    }
                                } else {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");

                                    if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    } else {
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.WorkIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    }
                                }
                                return true;
                            } else {
                                AddLogInformation("UNABLE TO IDENTIFY MOVIMENT TYPE (" + lastTurnType + ") line 2379 . " + idEmployees);
                                return false;
                            }
                        } else if (schedule.StartEntryHourDate <= movementDate && movementDate <= schedule.StopEntryHourDate) {
                            // Only the two in types enter here. They split on whether the previous
                            // in lies inside the entry window itself, and both bounds of that test
                            // are inclusive.
                            if (lastTurnType == MovimentTypes.ScheduleIN.Identifier || lastTurnType == MovimentTypes.BreakIN.Identifier) {
                                // The previous in also falls inside the entry window, so this is a
                                // second in within it. With ScheduleEntryAndExitHourFixed off it
                                // becomes break in BreakIN at the punched time. With it on, the
                                // punch is refused, logged and not written. Example: window
                                // 08:30–09:30, previous in at 08:45, new in at 09:10.
                                if (schedule.StartEntryHourDate <= lastMovementDate && lastMovementDate <= schedule.StopEntryHourDate) { /* Was on interval */
                                    // Example with the flag off: ScheduleIN at 08:40 and then
                                    // another in at 09:05, both inside 08:30–09:30, stores BreakIN
                                    // at 09:05.
                                    if (!_logic.Parameters.ScheduleEntryAndExitHourFixed) {
                                        if (update) {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "breakIN");

                                            // A correction here re-types the row as BreakIN at the
                                            // punched time. It is never moved to EntryHourDate,
                                            // because this half runs only when fixed hours are
                                            // off.
                                            UpdateMovement(movementDate, idEmployees, MovimentTypes.BreakIN.Identifier, schedule, dtReason);
                                        } else {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "breakIN");
                                            AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.BreakIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Break IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                        }
                                        return true;
                                    } else {
                                        // The refusal is decided before update is looked at, so a
                                        // correction is refused exactly like a new punch. The
                                        // message names only idEmployees, and several other in and
                                        // out branches log the same text.
                                        AddLogInformation("Application Core (NewMoviment) - Moviment ignored because parameter ScheduleEntryHourFixed is active and the employee already entry and can exit on the schedule entry hour. Employee(" + idEmployees + ")", -1);
                                        return false;
                                    }
                                } else {
                                    // The previous in lies outside the entry window, so this in
                                    // opens the day as ScheduleIN. On add it is moved to
                                    // EntryHourDate when ScheduleEntryAndExitHourFixed is on.
                                    if (_logic.Parameters.ScheduleEntryAndExitHourFixed) {
                                        // Example with both flags on: an in at 07:30 was stored as
                                        // ScheduleIN by the typology rule. At 08:50 that previous
                                        // in lies outside the window, so this new in is added as
                                        // ScheduleIN at an EntryHourDate of 09:00.
                                        if (update) {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                            UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                                        } else {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                            AddMovement(schedule.EntryHourDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Schedule IN on date: " + schedule.EntryHourDate.ToString(), workCode, tnaEvent, dtReason);
                                        }
                                    } else {
                                        // With the flag off, the same example gives ScheduleIN at
                                        // 08:50. The result is two ScheduleIN rows, at 07:30 and
                                        // at 08:50.
                                        if (update) {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                            UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                                        } else {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                            AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Schedule IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                        }
                                    }
                                    return true;
                                }
                            } else if (lastTurnType == MovimentTypes.WorkIN.Identifier /* ExtraHours IN*/) {
                                // The time of a previous WorkIN is not checked against the window,
                                // so any WorkIN leads to ScheduleIN. On add with fixed hours on,
                                // that row is snapped to EntryHourDate. Example: WorkIN at 07:10
                                // and an in at 08:45 store ScheduleIN at 09:00.
                                if (_logic.Parameters.ScheduleEntryAndExitHourFixed) {
                                    if (update) {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                                    } else {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                        AddMovement(schedule.EntryHourDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Schedule IN on date: " + schedule.EntryHourDate.ToString(), workCode, tnaEvent, dtReason);
                                    }
                                } else {
                                    if (update) {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                                    } else {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Schedule IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    }
                                }
                                return true;
                            } else if (lastTurnType == MovimentTypes.ScheduleOUT.Identifier || lastTurnType == MovimentTypes.WorkOUT.Identifier) {
                                if (_logic.Parameters.ScheduleEntryAndExitHourFixed) {
                                    if (update) {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                                    } else {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                        AddMovement(schedule.EntryHourDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Schedule IN on date: " + schedule.EntryHourDate.ToString(), workCode, tnaEvent, dtReason);
                                    }
                                } else {
                                    if (update) {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                                    } else {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Schedule IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    }
                                }
                                return true;
                            } else if (lastTurnType == MovimentTypes.BreakOUT.Identifier /* break OUT*/) {
                                // A previous break out BreakOUT inside the entry window follows
                                // the same rule as a previous in there. Without fixed hours the
                                // new in is break in BreakIN; with them it is refused.
                                if (schedule.StartEntryHourDate <= lastMovementDate && lastMovementDate <= schedule.StopEntryHourDate) { /* Was on interval */
                                    if (!_logic.Parameters.ScheduleEntryAndExitHourFixed) {
                                        if (update) {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "breakIN");

                                            UpdateMovement(movementDate, idEmployees, MovimentTypes.BreakIN.Identifier, schedule, dtReason);
                                        } else {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "breakIN");
                                            AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.BreakIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Schedule IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                        }
                                        return true;
                                    } else {
                                        AddLogInformation("Application Core (NewMoviment) - Moviment ignored because parameter ScheduleEntryHourFixed is active and the employee already entry and can exit on the schedule entry hour. Employee(" + idEmployees + ")", -1);
                                        return false;
                                    }
                                } else {
                                    // A break out outside the entry window, for example one from
                                    // the previous evening, makes this in the scheduled in. On add
                                    // with fixed hours on, the in is stored at EntryHourDate.
                                    if (_logic.Parameters.ScheduleEntryAndExitHourFixed) {
                                        if (update) {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                            UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                                        } else {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                            AddMovement(schedule.EntryHourDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Schedule IN on date: " + schedule.EntryHourDate.ToString(), workCode, tnaEvent, dtReason);
                                        }
                                    } else {
                                        if (update) {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                            UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                                        } else {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                            AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Schedule IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                        }
                                    }
                                    return true;
                                }
                            } else {
                                AddLogInformation("UNABLE TO IDENTIFY MOVIMENT TYPE (" + lastTurnType + ") line 2247 . " + idEmployees);
                                return false;
                            }
                        } else if (movementDate > schedule.StopEntryHourDate && movementDate < schedule.StartExitHourDate) {
                            if (lastTurnType == MovimentTypes.ScheduleIN.Identifier || lastTurnType == MovimentTypes.BreakIN.Identifier) {
                                // A previous in or break in at or after StartEntryHourDate is
                                // taken as belonging to this day, so the new in is break in
                                // BreakIN. There is no upper bound on lastMovementDate in this
                                // test. An older previous in leads to a scheduled in ScheduleIN
                                // instead. With ScheduleEntryAndExitHourFixed on, that new row is
                                // then added at EntryHourDate. Example: window 08:30–09:30, in at
                                // 08:40, in at 12:00 gives BreakIN; an in from the day before
                                // followed by 12:00 gives ScheduleIN.
                                if (schedule.StartEntryHourDate <= lastMovementDate) {
                                    // Only the lower bound is tested. A stored in at 14:00,
                                    // followed by an entered in at 12:00, therefore also gives
                                    // BreakIN here.
                                    if (update) {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "breakIN");

                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.BreakIN.Identifier, schedule, dtReason);
                                    } else {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "breakIN");
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.BreakIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Break IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    }
                                    return true;
                                } else {
                                    // Example with an older previous in and fixed hours on: an in
                                    // at 12:00 is added at an EntryHourDate of 09:00, a time
                                    // earlier than the punch itself. A correction keeps 12:00.
                                    if (_logic.Parameters.ScheduleEntryAndExitHourFixed) {
                                        if (update) {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                            UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                                        } else {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                            AddMovement(schedule.EntryHourDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Schedule IN on date: " + schedule.EntryHourDate.ToString(), workCode, tnaEvent, dtReason);
                                        }
                                    } else {
                                        if (update) {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                            UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                                        } else {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                            AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Schedule IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                        }
                                    }
                                    return true;
                                }
                            } else if (lastTurnType == MovimentTypes.ScheduleOUT.Identifier || lastTurnType == MovimentTypes.WorkOUT.Identifier) {
                                if (update) {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                    UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                                } else {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                    AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Schedule IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                }
                                return true;
                            } else if (lastTurnType == MovimentTypes.WorkIN.Identifier /* ExtraHours IN*/) {
                                // Example with fixed hours on: WorkIN at 07:00 and then an in at
                                // 12:00 is stored as ScheduleIN at 09:00, three hours before the
                                // punch. With the flag off it stays at 12:00.
                                if (_logic.Parameters.ScheduleEntryAndExitHourFixed) {
                                    if (update) {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                                    } else {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                        AddMovement(schedule.EntryHourDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Schedule IN on date: " + schedule.EntryHourDate.ToString(), workCode, tnaEvent, dtReason);
                                    }
                                } else {
                                    if (update) {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                                    } else {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Schedule IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    }
                                }
                                return true;
                            } else if (lastTurnType == MovimentTypes.BreakOUT.Identifier /* break OUT*/) {
                                // After a break out at or after StartEntryHourDate, the in between
                                // windows closes the break as BreakIN. An older break out leads
                                // to a scheduled in at the punched time, never moved.
                                if (schedule.StartEntryHourDate <= lastMovementDate) {
                                    if (update) {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "breakIN");
                                        // Example: BreakOUT at 12:30 and an in at 13:30 store
                                        // BreakIN at 13:30. Neither sub-branch here reads fixed
                                        // hours.
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.BreakIN.Identifier, schedule, dtReason);
                                    } else {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "breakIN");
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.BreakIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Break IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    }
                                    return true;
                                } else {
                                    // Example: a BreakOUT from the day before and an in at 11:00
                                    // today give ScheduleIN at 11:00.
                                    if (update) {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                                    } else {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleIN");
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Schedule IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    }
                                    return true;
                                }
                            } else {
                                AddLogInformation("UNABLE TO IDENTIFY MOVIMENT TYPE (" + lastTurnType + ") line 2308 . " + idEmployees);
                                return false;
                            }
                        } else if ((schedule.StartExitHourDate <= movementDate && movementDate <= schedule.StopExitHourDate)) {
                            if (lastTurnType == MovimentTypes.ScheduleIN.Identifier || lastTurnType == MovimentTypes.BreakIN.Identifier) {
                                // Both outcomes store the same extra-hours in type. The only
                                // difference is that adding a new movement whose previous in is on
                                // or after StartEntryHourDate also writes a log entry that the
                                // employee forgot to clock out. That is because an in inside the
                                // exit window is following an in with no out between. The update
                                // half never logs it.
                                if (schedule.StartEntryHourDate <= lastMovementDate) {
                                    if (update) {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");

                                        if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                            UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                                        } else {
                                            UpdateMovement(movementDate, idEmployees, MovimentTypes.WorkIN.Identifier, schedule, dtReason);
                                        }
                                    } else {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");

                                        if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                            AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                        } else {
                                            AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.WorkIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                        }
                                        AddLogInformation("Employee forgot clock OUT SCHEDULE EMPLOYEE-" + idEmployees);
                                    }

                                    return true;
                                } else {
                                    // Example: an older previous in, such as ScheduleIN on an
                                    // earlier day, then an in at 17:45, gives the same extra-hours
                                    // in. No forgot-clock-out entry is logged in this case.
                                    if (update) {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");

                                        if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                            UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason); // use classic schedule type for extratrahours workd without schedule
                                        } else {
                                            UpdateMovement(movementDate, idEmployees, MovimentTypes.WorkIN.Identifier, schedule, dtReason);
                                        }
                                    } else {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");

                                        if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                            AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                        } else {
                                            AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.WorkIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                        }
                                    }
                                    return true;
                                }
                            } else if (lastTurnType == MovimentTypes.ScheduleOUT.Identifier || lastTurnType == MovimentTypes.BreakOUT.Identifier || lastTurnType == MovimentTypes.WorkOUT.Identifier) {
                                // Example with the window 17:30–18:30: ScheduleOUT at 17:40 and
                                // then an in at 18:05 is extra hours in when fixed hours are off,
                                // and is refused when they are on. A previous out at 13:00 lies
                                // outside the window and skips the fixed-hours check.
                                if (schedule.StartExitHourDate <= lastMovementDate && lastMovementDate <= schedule.StopExitHourDate) { /* Was on interval */
                                    if (!_logic.Parameters.ScheduleEntryAndExitHourFixed) {
                                        if (update) {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");

                                            if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                                UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                                            } else {
                                                UpdateMovement(movementDate, idEmployees, MovimentTypes.WorkIN.Identifier, schedule, dtReason);
                                            }
                                        } else {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");

                                            if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                                AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                            } else {
                                                AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.WorkIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                            }
                                        }
                                        return true;
                                    } else {
                                        AddLogInformation("Application Core (NewMoviment) - Moviment ignored because parameter ScheduleEntryHourFixed is active and the employee already entry and can exit on the schedule entry hour. Employee(" + idEmployees + ")", -1);
                                        return false;
                                    }
                                } else {
                                    // A previous out outside the exit window ignores fixed hours.
                                    // BreakOUT at 13:00 and then an in at 18:05 store WorkIN when
                                    // typology is off.
                                    if (update) {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");

                                        if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                            UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason); // use classic schedule type for extratrahours workd without schedule
                                        } else {
                                            UpdateMovement(movementDate, idEmployees, MovimentTypes.WorkIN.Identifier, schedule, dtReason);
                                        }
                                    } else {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");

                                        if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                            AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                        } else {
                                            AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.WorkIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                        }
                                    }
                                    return true;
                                }
                            } else if (lastTurnType == MovimentTypes.WorkIN.Identifier /* ExtraHours IN*/) {
                                // Both halves of this lastMovementDate test store the same type
                                // through the same switch, so the time of the previous WorkIN does
                                // not change the result. Fixed hours are not read here either.
                                if (schedule.StartExitHourDate <= lastMovementDate && lastMovementDate <= schedule.StopExitHourDate) { /* Was on interval */
                                    if (update) {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");

                                        if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                            UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                                        } else {
                                            UpdateMovement(movementDate, idEmployees, MovimentTypes.WorkIN.Identifier, schedule, dtReason);
                                        }
                                    } else {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");

                                        if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                            AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                        } else {
                                            AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.WorkIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                        }
                                    }
                                    return true;
                                } else {
                                    if (update) {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");

                                        if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                            UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason); // use classic schedule type for extratrahours workd without schedule
                                        } else {
                                            UpdateMovement(movementDate, idEmployees, MovimentTypes.WorkIN.Identifier, schedule, dtReason);
                                        }
                                    } else {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");

                                        if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                            AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                        } else {
                                            AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.WorkIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                        }
                                    }
                                    return true;
                                }
                            } else {
                                AddLogInformation("UNABLE TO IDENTIFY MOVIMENT TYPE (" + lastTurnType + ") line 2369 . " + idEmployees);
                                return false;
                            }
                        } else if (movementDate > schedule.StopExitHourDate) {
                            if (lastTurnType == MovimentTypes.ScheduleIN.Identifier || lastTurnType == MovimentTypes.BreakIN.Identifier) {
                                // Both halves below store the same extra-hours in. Unlike the
                                // exit-window case, no forgot-clock-out entry is written, even
                                // when the previous in belongs to this day. Example: ScheduleIN at
                                // 09:00 and an in at 19:00 give WorkIN with typology off.
                                if (schedule.StartEntryHourDate <= lastMovementDate) {
                                    if (update) {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");

                                        if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                            UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason); // use classic schedule type for extratrahours workd without schedule
                                        } else {
                                            UpdateMovement(movementDate, idEmployees, MovimentTypes.WorkIN.Identifier, schedule, dtReason);
                                        }
                                    } else {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");

                                        if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                            AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                        } else {
                                            AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.WorkIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                        }
                                    }
                                    return true;
                                } else {
                                    if (update) {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");

                                        if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                            UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                                        } else {
                                            UpdateMovement(movementDate, idEmployees, MovimentTypes.WorkIN.Identifier, schedule, dtReason);
                                        }
                                    } else {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");

                                        if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                            AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                        } else {
                                            AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.WorkIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                        }
                                    }
                                    return true;
                                }
                            } else if (lastTurnType == MovimentTypes.ScheduleOUT.Identifier || lastTurnType == MovimentTypes.BreakOUT.Identifier || lastTurnType == MovimentTypes.WorkOUT.Identifier) {
                                if (update) {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");

                                    if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                                    } else {
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.WorkIN.Identifier, schedule, dtReason);
                                    }
                                } else {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");

                                    if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    } else {
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.WorkIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    }
                                }
                                return true;
                            } else if (lastTurnType == MovimentTypes.WorkIN.Identifier /* ExtraHours IN*/) {
                                if (update) {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");

                                    if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleIN.Identifier, schedule, dtReason);
                                    } else {
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.WorkIN.Identifier, schedule, dtReason);
                                    }
                                } else {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");

                                    if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    } else {
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.WorkIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours IN on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    }
                                }
                                return true;
                            }
                        }
                        // Two cases reach this refusal. One is an unknown previous type after the
                        // exit window, because that branch has no else of its own. The other is an
                        // in whose time matched none of the five window ranges, which can only
                        // happen when the four bounds are not in ascending order. Both return
                        // false with nothing written.
                        AddLogInformation("UNABLE TO IDENTIFY MOVIMENT TYPE (" + lastTurnType + ") line 2402 . " + idEmployees);
                        return false;
                    } else if (attState == 1 /*Check-out Normal*/ || attState == 3 /*Overtime-out*/) {
                        // Isento: every known previous type gives ScheduleOUT at the punched time.
                        // The windows are not consulted, and only an unknown type is refused.
                        if (schedule.Isento == true) {
                            if (lastTurnType == MovimentTypes.ScheduleIN.Identifier) {
                                // The same-day test compares the two short-date strings, but both
                                // halves store ScheduleOUT at the punched time, so the test
                                // changes nothing. Example: an in at 22:00 and an out at 06:00 the
                                // next day give different strings, and the else half runs with the
                                // same result.
                                if (String.Compare(lastMovementDate.ToShortDateString(), movementDate.ToShortDateString()) == 0) {
                                    if (update) {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, dtReason);
                                    } else {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " SCHEDULE OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    }
                                } else {
                                    if (update) {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, dtReason);
                                    } else {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " SCHEDULE OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    }
                                }
                                return true;
                            } else if (lastTurnType == MovimentTypes.ScheduleOUT.Identifier || lastTurnType == MovimentTypes.BreakOUT.Identifier) {
                                if (update) {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, dtReason);
                                } else {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " SCHEDULE OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                }
                                return true;
                            } else if (lastTurnType == MovimentTypes.WorkIN.Identifier /* ExtraHours IN*/) {
                                if (update) {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, dtReason);
                                } else {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " SCHEDULE OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                }
                                return true;
                            } else if (lastTurnType == MovimentTypes.WorkOUT.Identifier) {
                                if (update) {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, dtReason);
                                } else {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " SCHEDULE OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                }
                                return true;
                            } else if (lastTurnType == MovimentTypes.BreakIN.Identifier) {
                                if (update) {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, dtReason);
                                } else {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " SCHEDULE OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                }
                                return true;
                            } else {
                                AddLogInformation("UNABLE TO IDENTIFY MOVIMENT TYPE (" + lastTurnType + ") line 2458 . " + idEmployees);
                                return false;
                            }
                        } else if (movementDate < schedule.StartEntryHourDate) {
                            // An out before the entry window that follows an in or break in closes
                            // it as ScheduleOUT. The typology flag is not read here, unlike the
                            // extra-hours branches.
                            if (lastTurnType == MovimentTypes.ScheduleIN.Identifier || lastTurnType == MovimentTypes.BreakIN.Identifier) {
                                // Example: ScheduleIN the previous night at 22:00, then an out at
                                // 06:00 before an 08:30 window opens. Both halves store
                                // ScheduleOUT at 06:00.
                                if (update) {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, dtReason);
                                } else {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Schedule OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                }
                                return true;
                            } else if (lastTurnType == MovimentTypes.ScheduleOUT.Identifier || lastTurnType == MovimentTypes.BreakOUT.Identifier || lastTurnType == MovimentTypes.WorkOUT.Identifier) {
                                // An out before the entry window that follows another out or a
                                // break out is extra hours out, with the typology switch.
                                if (update) {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursOUT");

                                    if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, dtReason);
                                    } else {
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.WorkOUT.Identifier, schedule, dtReason);
                                    }
                                } else {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursOUT");

                                    if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    } else {
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.WorkOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    }
                                }
                                return true;
                            } else if (lastTurnType == MovimentTypes.WorkIN.Identifier /* ExtraHours IN*/) {
                                if (update) {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursOUT");

                                    if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, dtReason);
                                    } else {
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.WorkOUT.Identifier, schedule, dtReason);
                                    }
                                } else {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursOUT");

                                    if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    } else {
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.WorkOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    }
                                }
                                return true;
                            } else {
                                AddLogInformation("UNABLE TO IDENTIFY MOVIMENT TYPE (" + lastTurnType + ") line 2948 . " + idEmployees);
                                return false;
                            }
                        } else if (schedule.StartEntryHourDate <= movementDate && movementDate <= schedule.StopEntryHourDate) {
                            if (lastTurnType == MovimentTypes.ScheduleIN.Identifier) {
                                // Both halves of this window test give the same results, so the
                                // time of the previous ScheduleIN does not matter. Example:
                                // ScheduleIN at 08:40, or the day before, then an out at 09:10:
                                // both store BreakOUT with fixed hours off and are refused with
                                // them on.
                                if (schedule.StartEntryHourDate <= lastMovementDate && lastMovementDate <= schedule.StopEntryHourDate) { /* Was on interval */
                                    // An out in the entry window after a scheduled in is break out
                                    // BreakOUT, unless ScheduleEntryAndExitHourFixed is on. In
                                    // that case it is refused, logged and not written.
                                    if (!_logic.Parameters.ScheduleEntryAndExitHourFixed) {
                                        if (update) {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "breakOUT");

                                            UpdateMovement(movementDate, idEmployees, MovimentTypes.BreakOUT.Identifier, schedule, dtReason);
                                        } else {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "breakOUT");
                                            AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.BreakOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Break OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                        }
                                        return true;
                                    } else {
                                        AddLogInformation("Application Core (NewMoviment) - Moviment ignored because parameter ScheduleEntryHourFixed is active and the employee already entry and can exit on the schedule entry hour. Employee(" + idEmployees + ")", -1);
                                        return false;
                                    }
                                } else {

                                    // Example: ScheduleIN at 07:50, stored there by the typology
                                    // rule, then an out at 09:10. The previous in is outside
                                    // 08:30–09:30, yet the out is still BreakOUT with fixed hours
                                    // off and is refused with them on.
                                    if (!_logic.Parameters.ScheduleEntryAndExitHourFixed) {
                                        if (update) {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "breakOUT");

                                            UpdateMovement(movementDate, idEmployees, MovimentTypes.BreakOUT.Identifier, schedule, dtReason);
                                        } else {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "breakOUT");
                                            AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.BreakOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Break OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                        }
                                        return true;
                                    } else {
                                        AddLogInformation("Application Core (NewMoviment) - Moviment ignored because parameter ScheduleEntryHourFixed is active and the employee already entry and can exit on the schedule entry hour. Employee(" + idEmployees + ")", -1);
                                        return false;
                                    }
                                }
                            } else if (lastTurnType == MovimentTypes.ScheduleOUT.Identifier || lastTurnType == MovimentTypes.BreakOUT.Identifier || lastTurnType == MovimentTypes.WorkOUT.Identifier) {
                                // After any previous out, including BreakOUT, another out in the
                                // entry window is ScheduleOUT at the punched time. Fixed hours are
                                // not consulted.
                                if (update) {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, dtReason);
                                } else {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Schedule OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                }
                                return true;
                            } else if (lastTurnType == MovimentTypes.BreakIN.Identifier) {
                                // BreakIN follows the ScheduleIN case: both halves store BreakOUT
                                // with fixed hours off and refuse with them on. Example: BreakIN
                                // at 09:00 and an out at 09:20 give BreakOUT at 09:20.
                                if (schedule.StartEntryHourDate <= lastMovementDate && lastMovementDate <= schedule.StopEntryHourDate) { /* Was on interval */
                                    if (!_logic.Parameters.ScheduleEntryAndExitHourFixed) {
                                        if (update) {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "breakOUT");

                                            UpdateMovement(movementDate, idEmployees, MovimentTypes.BreakOUT.Identifier, schedule, dtReason);
                                        } else {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "breakOUT");
                                            AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.BreakOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Break OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                        }
                                        return true;
                                    } else {
                                        AddLogInformation("Application Core (NewMoviment) - Moviment ignored because parameter ScheduleEntryHourFixed is active and the employee already entry and can exit on the schedule entry hour. Employee(" + idEmployees + ")", -1);
                                        return false;
                                    }
                                } else {

                                    // Example: a BreakIN from the previous day and an out at 09:00
                                    // also give BreakOUT, so break types can follow each other
                                    // across days.
                                    if (!_logic.Parameters.ScheduleEntryAndExitHourFixed) {
                                        if (update) {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "breakOUT");

                                            UpdateMovement(movementDate, idEmployees, MovimentTypes.BreakOUT.Identifier, schedule, dtReason);
                                        } else {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "breakOUT");
                                            AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.BreakOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Break OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                        }
                                        return true;
                                    } else {
                                        AddLogInformation("Application Core (NewMoviment) - Moviment ignored because parameter ScheduleEntryHourFixed is active and the employee already entry and can exit on the schedule entry hour. Employee(" + idEmployees + ")", -1);
                                        return false;
                                    }
                                }
                            } else if (lastTurnType == MovimentTypes.WorkIN.Identifier /* ExtraHours IN*/) {
                                // After WorkIN, an out in the entry window is extra hours out.
                                // Example: WorkIN at 07:00 and an out at 09:00 store WorkOUT when
                                // typology is off.
                                if (update) {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursOUT");

                                    if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, dtReason);
                                    } else {
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.WorkOUT.Identifier, schedule, dtReason);
                                    }
                                } else {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursOUT");

                                    if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    } else {
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.WorkOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    }
                                }
                                return true;
                            }

                            // A previous type not matched above, in the entry window for an out,
                            // ends here with false. Unlike every other window, no log entry is
                            // written first.
                            return false;
                        } else if (movementDate > schedule.StopEntryHourDate && movementDate < schedule.StartExitHourDate) {
                            // Between the windows, every known previous type gives break out
                            // BreakOUT at the punched time, whatever lastMovementDate is. Later
                            // movements are not checked here, unlike the first-movement case. A
                            // previous extra-hours in WorkIN also yields a break out, not an
                            // extra-hours out.
                            if (lastTurnType == MovimentTypes.ScheduleIN.Identifier || lastTurnType == MovimentTypes.BreakIN.Identifier) {
                                // Example with windows 08:30–09:30 and 17:30–18:30: ScheduleIN at
                                // 09:00 and then an out at 13:00 store BreakOUT at 13:00.
                                if (schedule.StartEntryHourDate <= lastMovementDate) {
                                    if (update) {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "breakOUT");

                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.BreakOUT.Identifier, schedule, dtReason);
                                    } else {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "breakOUT");
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.BreakOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Break OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    }
                                    return true;
                                } else {
                                    if (update) {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "breakOUT");

                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.BreakOUT.Identifier, schedule, dtReason);
                                    } else {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "breakOUT");
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.BreakOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Break OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    }
                                    return true;
                                }
                            } else if (lastTurnType == MovimentTypes.ScheduleOUT.Identifier || lastTurnType == MovimentTypes.WorkOUT.Identifier) {
                                // After a schedule out or extra-hours out, an out between the
                                // windows is still recorded as break out BreakOUT.
                                if (update) {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "breakOUT");

                                    UpdateMovement(movementDate, idEmployees, MovimentTypes.BreakOUT.Identifier, schedule, dtReason);
                                } else {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "breakOUT");
                                    AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.BreakOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Break OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                }
                                return true;
                            } else if (lastTurnType == MovimentTypes.BreakOUT.Identifier /* break OUT*/) {
                                // Example: BreakOUT at 12:00 and then another out at 12:30 store a
                                // second BreakOUT. Consecutive break outs are accepted.
                                if (schedule.StartEntryHourDate <= lastMovementDate) {
                                    if (update) {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "breakOUT");

                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.BreakOUT.Identifier, schedule, dtReason);
                                    } else {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "breakOUT");
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.BreakOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Break OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    }
                                    return true;
                                } else {
                                    if (update) {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "breakOUT");

                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.BreakOUT.Identifier, schedule, dtReason);
                                    } else {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "breakOUT");
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.BreakOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Break OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    }
                                    return true;
                                }
                            } else if (lastTurnType == MovimentTypes.WorkIN.Identifier /* ExtraHours IN*/) {
                                // Example: WorkIN at 07:00 and an out at 13:00 give BreakOUT at
                                // 13:00, under either typology setting.
                                if (update) {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "breakOUT");

                                    UpdateMovement(movementDate, idEmployees, MovimentTypes.BreakOUT.Identifier, schedule, dtReason);
                                } else {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "breakOUT");
                                    AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.BreakOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Break OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                }
                                return true;
                            } else {
                                // An unknown previous type with an out between the windows is
                                // logged and refused.
                                AddLogInformation("UNABLE TO IDENTIFY MOVIMENT TYPE (" + lastTurnType + ") line 2579 . " + idEmployees);
                                return false;
                            }

                        } else if ((schedule.StartExitHourDate <= movementDate && movementDate <= schedule.StopExitHourDate)) {
                            if (lastTurnType == MovimentTypes.ScheduleIN.Identifier || lastTurnType == MovimentTypes.BreakIN.Identifier) {
                                if (schedule.StartEntryHourDate <= lastMovementDate) {
                                    // With ScheduleEntryAndExitHourFixed on, a new scheduled out
                                    // after an in is added at schedule.ExitHourDate. This holds
                                    // whether or not the previous in is on or after
                                    // StartEntryHourDate.
                                    if (_logic.Parameters.ScheduleEntryAndExitHourFixed) {
                                        if (update) {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                            UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, dtReason);
                                        } else {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                            // Example: ScheduleIN at 09:00 and an out at 17:42 are
                                            // added at an ExitHourDate of 18:00, and the
                                            // description prints 18:00 as well.
                                            AddMovement(schedule.ExitHourDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Schedule OUT on date: " + schedule.ExitHourDate.ToString(), workCode, tnaEvent, dtReason);
                                        }
                                    } else {
                                        if (update) {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                            UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, dtReason);
                                        } else {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                            // With fixed hours off, ScheduleIN at 09:00 and an out
                                            // at 17:50 store ScheduleOUT at 17:50.
                                            AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Schedule OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                        }
                                    }
                                    return true;
                                } else {
                                    // Example: a previous in from the day before and an
                                    // exit-window out at 18:10 give ScheduleOUT. On add with fixed
                                    // hours on it is stored at ExitHourDate, the same as for a
                                    // same-day in.
                                    if (_logic.Parameters.ScheduleEntryAndExitHourFixed) {
                                        if (update) {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                            UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, dtReason);
                                        } else {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                            AddMovement(schedule.ExitHourDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Schedule OUT on date: " + schedule.ExitHourDate.ToString(), workCode, tnaEvent, dtReason);
                                        }
                                    } else {
                                        if (update) {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                            // With fixed hours off, ScheduleIN from the day before
                                            // and an out at 18:10 store ScheduleOUT at 18:10.
                                            UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, dtReason);
                                        } else {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                            AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Schedule OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                        }
                                    }
                                    return true;
                                }
                            } else if (lastTurnType == MovimentTypes.ScheduleOUT.Identifier /* Schedule OUT*/) {
                                // A second out inside the exit window after ScheduleOUT is added as
                                // another ScheduleOUT at the punched time. With
                                // ScheduleEntryAndExitHourFixed on it is refused and logged
                                // instead.
                                if (!_logic.Parameters.ScheduleEntryAndExitHourFixed) {
                                    // Example with fixed hours off: ScheduleOUT at 17:40 and
                                    // another out at 18:10 store a second ScheduleOUT at 18:10.
                                    if (update) {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, dtReason);
                                    } else {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " extraHours OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    }
                                    return true;
                                } else {
                                    // This refusal passes a single argument and words its message
                                    // differently from the other fixed-hours refusals, so a log
                                    // search on their shared text does not find it.
                                    AddLogInformation("Application Core (NewMoviment) - moviment ignored because parameter scheduleEntryAndExitHourFixed!!");
                                    return false;
                                }
                            } else if (lastTurnType == MovimentTypes.WorkOUT.Identifier) {
                                // After an extra-hours out WorkOUT, ScheduleEntryAndExitHourFixed
                                // turns an exit-window out into the scheduled out, added at
                                // ExitHourDate.
                                if (_logic.Parameters.ScheduleEntryAndExitHourFixed) {
                                    if (update) {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                        // Example with fixed hours on: WorkOUT at 07:00 and an out
                                        // at 17:45 are added as ScheduleOUT at 18:00. A correction
                                        // keeps 17:45.
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, dtReason);
                                    } else {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                        AddMovement(schedule.ExitHourDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " schedule OUT on date: " + schedule.ExitHourDate.ToString(), workCode, tnaEvent, dtReason);
                                    }
                                    return true;
                                } else {
                                    // Fixed hours off: the time of the previous WorkOUT decides.
                                    // If it falls inside the exit window the new out is extra
                                    // hours out; if not, the new out is the scheduled out.
                                    if (schedule.StartExitHourDate <= lastMovementDate && lastMovementDate <= schedule.StopExitHourDate) {
                                        if (update) {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursOUT");

                                            if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                                // Example: WorkOUT at 17:35 and another out at
                                                // 18:10, both inside 17:30–18:30, with fixed hours
                                                // off, give a second extra-hours out, stored as
                                                // WorkOUT when typology is off.
                                                UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, dtReason);
                                            } else {
                                                UpdateMovement(movementDate, idEmployees, MovimentTypes.WorkOUT.Identifier, schedule, dtReason);
                                            }
                                        } else {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursOUT");

                                            if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                                AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " extraHours OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                            } else {
                                                AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.WorkOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " extraHours OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                            }
                                        }
                                        return true;
                                    } else {
                                        // Example: WorkOUT at 07:00, outside the exit window, and
                                        // an out at 17:45 with fixed hours off give ScheduleOUT at
                                        // 17:45.
                                        if (update) {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                            UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, dtReason);
                                        } else {
                                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                            AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " schedule OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                        }
                                    }
                                    return true;
                                }
                            } else if (lastTurnType == MovimentTypes.BreakOUT.Identifier /* break OUT*/) {
                                // After a break out, an out in the exit window is the day's
                                // scheduled out ScheduleOUT. It is moved to ExitHourDate on add when
                                // ScheduleEntryAndExitHourFixed is on.
                                if (_logic.Parameters.ScheduleEntryAndExitHourFixed) {
                                    if (update) {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                        // Example: BreakOUT at 13:00 and an out at 17:50 with
                                        // fixed hours on are added as ScheduleOUT at an
                                        // ExitHourDate of 18:00. A correction keeps 17:50.
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, dtReason);
                                    } else {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                        AddMovement(schedule.ExitHourDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " schedule OUT on date: " + schedule.ExitHourDate.ToString(), workCode, tnaEvent, dtReason);
                                    }
                                } else {
                                    if (update) {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, dtReason);
                                    } else {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " schedule OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    }
                                }
                                return true;
                            } else if (lastTurnType == MovimentTypes.WorkIN.Identifier /* ExtraHours IN*/) {
                                // After WorkIN, an exit-window out stays extra hours out and is
                                // never snapped to ExitHourDate, because fixed hours are not read
                                // here. Example: WorkIN at 17:35 and an out at 18:20 give WorkOUT
                                // with typology off.
                                if (update) {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursOUT");

                                    if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, dtReason);
                                    } else {
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.WorkOUT.Identifier, schedule, dtReason);
                                    }
                                } else {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursOUT");

                                    if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " extraHours OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    } else {
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.WorkOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " extraHours OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    }
                                }
                                return true;
                            } else { // last movement not identified
                                // Unknown previous type in the exit window: logged and refused.
                                AddLogInformation("UNABLE TO IDENTIFY MOVIMENT TYPE (" + lastTurnType + ") line 2678 . " + idEmployees);
                                return false;
                            }
                        } else if (movementDate > schedule.StopExitHourDate) {
                            // After an in or break in, an out past the exit window is ScheduleOUT at
                            // the punched time. ScheduleEntryAndExitHourFixed does not move it to
                            // ExitHourDate here.
                            if (lastTurnType == MovimentTypes.ScheduleIN.Identifier || lastTurnType == MovimentTypes.BreakIN.Identifier) {
                                // Example: ScheduleIN at 09:00 and an out at 19:15 store
                                // ScheduleOUT at 19:15, with no extra-hours type.
                                if (update) {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, dtReason);
                                } else {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                                    AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " Schedule OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                }
                                return true;
                            } else if (lastTurnType == MovimentTypes.ScheduleOUT.Identifier || lastTurnType == MovimentTypes.BreakOUT.Identifier || lastTurnType == MovimentTypes.WorkOUT.Identifier) {
                                // Example: ScheduleOUT at 18:00 and another out at 19:00 store
                                // WorkOUT with typology off. Two outs in a row are accepted.
                                if (update) {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursOUT");

                                    if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, dtReason);
                                    } else {
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.WorkOUT.Identifier, schedule, dtReason);
                                    }
                                } else {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursOUT");

                                    if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    } else {
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.WorkOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    }
                                }
                                return true;
                            } else if (lastTurnType == MovimentTypes.WorkIN.Identifier /* ExtraHours IN*/) {
                                // After an extra-hours in, an out past the exit window is extra
                                // hours out.
                                if (update) {
                                    // The label is extraHoursOUT in both halves, and the stored
                                    // type follows the typology switch as in the other extra-hours
                                    // branches. Fixed hours never apply here.
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursOUT");

                                    if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, dtReason);
                                    } else {
                                        UpdateMovement(movementDate, idEmployees, MovimentTypes.WorkOUT.Identifier, schedule, dtReason);
                                    }
                                } else {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursOUT");

                                    if (_logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule) {
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    } else {
                                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.WorkOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " ExtraHours OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                                    }
                                }
                                return true;
                            }
                            // Unknown previous type for an out past the exit window: logged and
                            // refused.
                            AddLogInformation("UNABLE TO IDENTIFY MOVIMENT TYPE (" + lastTurnType + ") line 2707 . " + idEmployees);
                            return false;
                        }
                    }
                }
            }
            // Generic rules for days without schedule, vacation, holidays, and scheduled punches
            // that matched none of the window ranges. Only attState and the previous type decide
            // here. TypologyExtraHoursOnlyOnDaysWithoutSchedule and ScheduleEntryAndExitHourFixed
            // are never read. Extra hours therefore always use WorkIN and WorkOUT, and every
            // time is stored as punched.
            if (lastMovement.Rows.Count == 0) {
                // For a first movement in the generic block, only check-in 0 and check-out 1 are
                // recorded. Overtime-in 2 and overtime-out 3 match neither test and end at the
                // closing debug line with false, although they are recorded when a previous
                // movement exists.
                if (attState == 0) {
                    // Example: a first check-in at 10:00 on a holiday stores WorkIN at 10:00.
                    // These generic rules never produce ScheduleIN or any break type.
                    if (update) {
                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");
                        UpdateMovement(movementDate, idEmployees, MovimentTypes.WorkIN.Identifier, schedule, dtReason);
                    } else {
                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");
                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.WorkIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " EXTRA HOURS IN  on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                    }
                    return true;
                } else if (attState == 1) {
                    // Example: a first check-out at 15:00 on a day without schedule stores WorkOUT
                    // at 15:00, with no window or flag consulted.
                    if (update) {
                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursOUT");
                        UpdateMovement(movementDate, idEmployees, MovimentTypes.WorkOUT.Identifier, schedule, dtReason);
                    } else {
                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursOUT");
                        // On these days, the correction and the add both use WorkOUT. The same
                        // first out on a scheduled day before the entry window would follow the
                        // typology switch instead.
                        AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.WorkOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " EXTRA HOURS OUT on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                    }
                    return true;
                }
            } else {
                // The "-1" default matters. A missing movimentType column throws below, the catch
                // swallows it, and "-1" then matches no known type. The punch is then refused by
                // the error log at the end of this block instead of propagating the exception.
                string lastTurnType = "-1";
                // Only movimentType is read in this block; the date column is not. On days without
                // schedule, a DBNull date therefore causes no exception.
                try {
                    lastTurnType = lastMovement.Rows[0]["movimentType"].ToString();
                } catch (Exception) {
                }
                // Any known previous type makes this in extra hours in WorkIN, even right after
                // a scheduled in. A repeated in is not refused.
                if (attState == 0 || attState == 2) {
                    // Example: a ScheduleIN from a scheduled day and then an in at 10:00 on a
                    // holiday store WorkIN at 10:00.
                    if (lastTurnType == MovimentTypes.ScheduleIN.Identifier || lastTurnType == MovimentTypes.BreakIN.Identifier) {
                        if (update) {
                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");
                            UpdateMovement(movementDate, idEmployees, MovimentTypes.WorkIN.Identifier, schedule, dtReason);
                        } else {
                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");
                            AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.WorkIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " EXTRA HOURS IN  on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                        }
                        return true;
                    } else if (lastTurnType == MovimentTypes.WorkIN.Identifier) {
                        if (update) {
                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");
                            UpdateMovement(movementDate, idEmployees, MovimentTypes.WorkIN.Identifier, schedule, dtReason);
                        } else {
                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");
                            AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.WorkIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " EXTRA HOURS IN  on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                        }
                        return true;
                    } else if (lastTurnType == MovimentTypes.ScheduleOUT.Identifier || lastTurnType == MovimentTypes.BreakOUT.Identifier || lastTurnType == MovimentTypes.WorkOUT.Identifier) {
                        if (update) {
                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");
                            UpdateMovement(movementDate, idEmployees, MovimentTypes.WorkIN.Identifier, schedule, dtReason);
                        } else {
                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursIN");
                            AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.WorkIN.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " EXTRA HOURS IN  on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                        }
                        return true;
                    }
                } else if (attState == 1 || attState == 3) {
                    // An out after an in or break in closes it as ScheduleOUT, even on a day without
                    // schedule. After an out or an extra-hours in, it is WorkOUT.
                    if (lastTurnType == MovimentTypes.ScheduleIN.Identifier || lastTurnType == MovimentTypes.BreakIN.Identifier) {
                        // Example: a ScheduleIN from a scheduled day and then an out at 08:00 on a
                        // vacation day store ScheduleOUT at 08:00, which closes that earlier in.
                        if (update) {
                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                            UpdateMovement(movementDate, idEmployees, MovimentTypes.ScheduleOUT.Identifier, schedule, dtReason);

                        } else {
                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "scheduleOUT");
                            // The description says SCHEDULE OUT even on a holiday or vacation day,
                            // which matches the stored type.
                            AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.ScheduleOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " SCHEDULE OUT  on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                        }
                        return true;
                    } else if (lastTurnType == MovimentTypes.ScheduleOUT.Identifier || lastTurnType == MovimentTypes.BreakOUT.Identifier || lastTurnType == MovimentTypes.WorkOUT.Identifier) {
                        if (update) {
                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursOUT");
                            UpdateMovement(movementDate, idEmployees, MovimentTypes.WorkOUT.Identifier, schedule, dtReason);
                        } else {
                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursOUT");
                            AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.WorkOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " EXTRA HOURS OUT  on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                        }
                        return true;
                    } else if (lastTurnType == MovimentTypes.WorkIN.Identifier) {
                        if (update) {
                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursOUT");
                            UpdateMovement(movementDate, idEmployees, MovimentTypes.WorkOUT.Identifier, schedule, dtReason);
                        } else {
                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "extraHoursOUT");
                            AddMovement(movementDate, idEmployees, nameEmployee, schedule.IdSchedules, MovimentTypes.WorkOUT.Identifier, idDevice, string.Empty, "Employee -" + nameEmployee + " EXTRA HOURS OUT  on date: " + movementDate.ToString(), workCode, tnaEvent, dtReason);
                        }
                        return true;
                    }
                }
                // Ends here when the previous type is unknown, including the "-1" default, or when
                // attState is outside 0–3. The log names both values, and nothing is written.
                AddLogInformation("ERROR FINDING MOVIMENT TYPE... " + attState + " OR LAST moviment type " + lastTurnType);
                // In the scheduled block, an attState outside 0–3 matches no branch and passes
                // through to here. Overtime states 2 and 3 reach this point only when the previous
                // type is unknown, because with a known type they are recorded.
                return false;
            }
            // Only reached with no previous movement and an attState other than 0 or 1. The branch
            // with a previous movement always returns, so nothing else gets here. Nothing has been
            // written, and the method returns false after this debug line.
            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "New ProccessManualMovements end: idDevice: " + idDevice + "; enrollNumber: " + enrollNumber + "; date: " + movementDate.ToString());
            // enrollNumber is read only on this line. It therefore reaches the log only for first
            // punches that end unwritten.
            return false;
        }
    }
}
