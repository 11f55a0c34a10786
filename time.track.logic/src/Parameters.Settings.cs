/*
 * Holds the application's settings and the lookup tables the logic keeps in memory, both filled by
 * LoadParameters. Settings arrive as name/value rows: each row's name is matched by reflection,
 * ignoring case, to a public instance property, and the value is converted according to that
 * property's type. Rows whose name matches nothing, or whose property has an unhandled type, are
 * skipped. After the settings, the auxiliary tables are read through the owning Logic's data layer
 * for the user in UserAutentication. Logic builds this object and calls LoadParameters at the end
 * of its own constructor, after DbMethods exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;

namespace time.track.logic
{
    public partial class Parameters
    {
        /// <summary>
        /// Owning Logic, set once in the constructor; every database read in LoadParameters goes
        /// through its DbMethods.
        /// </summary>
        private readonly Logic _logic;

        /// <summary>
        /// Only stores the owner and reads nothing, so until LoadParameters runs, every setting
        /// holds its initializer or type default: false, 0, an empty string or DateTime.MinValue.
        /// </summary>
        public Parameters(Logic logic)
        {
            _logic = logic;
        }

        /// <summary>
        /// LoadParameters replaces each table in this object one by one; each holds whatever the
        /// matching data-layer call returned.
        /// </summary>
        public AuxiliarTables AllAuxTab { get; set; } = new AuxiliarTables();

        /// <summary>
        /// Its IdUser is passed to the employee query in LoadParameters, so changing the user
        /// afterwards does not re-filter AllAuxTab.Employees until LoadParameters runs again.
        /// </summary>
        public UserAutentication UserAutentication { get; set; } = new UserAutentication();

        /// <summary>
        /// Has no initializer, so it is null until something assigns it; LoadParameters never sets
        /// it through the settings loop because ArrayList matches no conversion branch.
        /// </summary>
        public ArrayList Months { get; set; }

        public ArrayList Years { get; set; }

        public ArrayList SchedulesOperations { get; set; }

        /// <summary>
        /// Has no initializer and is not a type the settings loop converts, so a settings row with
        /// this name is ignored.
        /// </summary>
        public Dictionary<string, string> AnvizSerialRelations { get; set; }

        #region Settings (name/value rows of the Parameters table, the name being the property's)

        /// <summary>
        /// Bool settings: each is set from its row through ConvertToBolean, and one with no row in
        /// the table keeps false.
        /// </summary>
        public bool AbsenceInNotApprove { get; set; }
        public bool AbsenceInNotFullWork { get; set; }
        public bool AccessTimeMovimentWithWorkCode { get; set; }
        public bool AddAbsenceIfBreakLongerThanDuration { get; set; }
        public bool AddAbsenceIfNoBreakMovements { get; set; }
        public bool AddAbsencesAndExtraHoursInExemptSchedules { get; set; }
        public bool AddMonthlyAbsence { get; set; }
        public bool AllWorkingTimeOutsideTheSchedulePeriodIsConsideredExtraHours { get; set; }
        public bool AllowMultipleTasksSimultaneously { get; set; }
        public bool AlwaysDiscountLateTime { get; set; }
        public bool ApprovalAbsencesRequired { get; set; }
        public bool ApprovalByLevels { get; set; }
        public bool ApprovalByLevelsAbsences { get; set; }
        public bool ApprovalByLevelsExtraHours { get; set; }
        public bool ApprovalByLevelsMoviments { get; set; }
        public bool ApprovalByLevelsVacations { get; set; }
        public bool ApprovalDeleteEmployeesRequired { get; set; }
        public bool ApprovalEditEmployeesRequired { get; set; }
        public bool ApprovalExtraHoursRequired { get; set; }
        public bool ApprovalLevelUp { get; set; }
        public bool ApprovalMovimentsRequired { get; set; }
        public bool ApprovalNewEmployeesRequired { get; set; }
        public bool ApprovalOlderVacationsRequired { get; set; }
        public bool ApprovalVacationsRequired { get; set; }
        public bool AutomaticAnalyseMovs { get; set; }
        public bool AutomaticApproveSystemFaults { get; set; }
        public bool AutomaticCloseTask { get; set; }
        public bool AutomaticOutOnDayEnd { get; set; }
        public bool AutomaticRecalcData { get; set; }
        public bool AutomaticStartAssiduity { get; set; }
        public bool BreakCountToLateTime { get; set; }
        public bool CompensatoryBreakCalculatedThroughRestHoursBetweenShifts { get; set; }
        public bool DiscountOneHourDinnerAfter20h { get; set; }
        public bool DiscountVacationsIfWork { get; set; }
        public bool ExtraHoursDiscountTolerancePeriod { get; set; }
        public bool ExtraHoursOnHolidaysGoesNormal { get; set; }
        public bool ExtraHoursOnSaturdayGoesNormal { get; set; }
        public bool ExtraHoursOnSundayGoesNormal { get; set; }
        public bool FaultInCaseOfLateEntryOrEarlyExit { get; set; }
        public bool FaultInCaseOfLateEntryOrEarlyExitBreaks { get; set; }
        public bool FaultInCaseOfMissingFixedSchedule { get; set; }
        public bool FullEffectiveHours { get; set; }
        public bool HiddeExtraHoursOnDayWithSchedule { get; set; }
        public bool HolidayAsNormalDayIfEmployeeHasSchedule { get; set; }
        public bool HourPackageDifferentValueSunday { get; set; }
        public bool HourPackageFixedValueSunday { get; set; }
        public bool HourPackageFullDaySunday { get; set; }
        public bool HourPackageHalfDaySunday { get; set; }
        public bool HourPackageRoundHigher { get; set; }
        public bool HourPackageRoundLower { get; set; }
        public bool HourPackageRoundValues { get; set; }
        public bool HourPackageShowExtraHours { get; set; }
        public bool IgnoreExtraHours { get; set; }
        public bool IgnoreHolidays { get; set; }
        public bool IgnoreMovimentsDateGreaterThanToday { get; set; }
        public bool IgnoreSecondsOfMovements { get; set; }
        public bool MovementsInBreakToleranceCountToWork { get; set; }
        public bool MovementsInToleranceCountToWork { get; set; }
        public bool RejectedMovementsOutsideScheduleCreateMovementOnSchedule { get; set; }
        public bool RemoveToleranceTimeFromExtraHours { get; set; }
        public bool RequiredApprovalMovementsOutsideSchedule { get; set; }
        public bool RequiredNumberOfApprovals { get; set; }
        public bool RoundExtraHours { get; set; }
        public bool RoundExtraHoursUp { get; set; }
        public bool RoundParamExtraHours { get; set; }
        public bool ScheduleEntryAndExitHourFixed { get; set; }
        public bool TasksAreExportedAsEmployees { get; set; }
        public bool TimeBeforeOrAfterScheduleAsDayOff { get; set; }
        public bool TimeMovementsClassifiedWithWorkCode { get; set; }
        public bool ToleranceCountToLateEntry { get; set; }
        public bool ToleranceTimeDoesNotCountToEffectiveHours { get; set; }
        public bool TypologyExtraHoursOnlyOnDaysWithoutSchedule { get; set; }
        public bool UseHourPackage { get; set; }
        public bool UseScheduleTimeIfMovementsInTolerancePeriod { get; set; }
        public bool VacationsDifferentColorsWhenMovements { get; set; }
        public bool WorkHoursOnlyInScheduleTime { get; set; }
        public bool HoursPackageAutomaticallyApproved { get; set; }
        public bool HoursPackageNegativeValues { get; set; }
        public bool HourPackagePermitDiscountEffectiveWorkLessThanExpectedWork { get; set; }
        public bool HourPackageUseAutomaticallyAbsences { get; set; }
        public bool HourPackageUseAutomaticallyDelays { get; set; }
        public bool HourPackagePermitDiscountFullDayOfAbsence { get; set; }
        public bool HourPackageFullDayHoliday { get; set; }
        public bool HourPackageNotCountNightWork { get; set; }
        public bool HourPackageOnlyUnroundedTimeOfExtraHoursCounts { get; set; }
        public bool HourPackageNeedEmployeeJustification { get; set; }
        /// <summary>
        /// Int settings are read with SharedUtils.GetInt, passing 0 as the fallback for a value
        /// that does not convert.
        /// </summary>
        public int HourPackageFixedValueSundayMinutes { get; set; }
        public int HourPackageRoundValuesBlock { get; set; }
        public int MaxAbsencesWorkDays { get; set; }
        public int MaxExtraHoursMonth { get; set; }
        public int MaxExtraHoursNotWorkDays { get; set; }
        public int MaxExtraHoursWeek { get; set; }
        public int MaxExtraHoursWorkDays { get; set; }
        public int MaxExtraHoursYear { get; set; }
        public int MaxLateMonth { get; set; }
        public int MinExtraHoursWorkDays { get; set; }
        public int MinTimeForExtraHours { get; set; }
        public int MinWorkTimeOnDayWithoutScheduleToRemoveTime { get; set; }
        public int MinimumWokTimeOnDayOffToCountMeal { get; set; }
        public int MinimumWokTimeToCountMeal { get; set; }
        public int NumberOfApprovals { get; set; }
        public int TimeBetweenAccessMovs { get; set; }
        public int TimeBetweenMovs { get; set; }
        public int TimeIgnoreTaskMovs { get; set; }
        public int TimeToRemoveOnDayWithoutSchedule { get; set; }
        public int ToleranceForAssigningTasksToEmployees { get; set; }
        public int ToleranceNightWork { get; set; }
        public int ValueToDiscountFromExtraHours { get; set; }
        public int HourPackageMaxDayMinutes { get; set; }
        public int HourPackageMaxMonthMinutes { get; set; }
        public int HourPackageMaxMonthPass { get; set; }
        public int HourPackageMinDayMinutes { get; set; }
        public int HourPackageFirstToExtraHours { get; set; }
        public int HourPackageFirstToPackageHours { get; set; }
        public int HoursPackagePercent { get; set; }
        public int HourPackageMaxQuarterPass { get; set; }
        public int HourPackageMaxDayMinutesNegative { get; set; }
        public int HourPackageMaxMonthMinutesNegative { get; set; }
        public int HourPackageNumberOfMinutesToAccumulateForEachExtraHours { get; set; }
        public int HourPackageFirstHourPercentage { get; set; }
        public int HourPackageSecondHourPercentage { get; set; }
        public int HourPackageThirdHourPercentage { get; set; }
        public int HourPackageSaturdayPercentage { get; set; }
        public int HourPackageSundayPercentage { get; set; }
        public int HourPackageHolidayPercentage { get; set; }
        public int HourPackageHolidayFixedValue { get; set; }
        public int HourPackageHolidayMinTimeToUseFixedValue { get; set; }
        /// <summary>
        /// Parsed with NumberStyles.Any and the invariant culture, so "1.5" gives 1.5 on any
        /// machine locale, and the comma is taken as a group separator, so "22,5" gives 225; text
        /// that fails to parse gives 0.
        /// </summary>
        public double VacationsDays { get; set; }
        /// <summary>
        /// DateTime settings are read with SharedUtils.GetDateTime, passing
        /// SharedUtils.GetMinimunDate() as the fallback.
        /// </summary>
        public DateTime ExtraHourNightShift { get; set; }
        public DateTime ExtraHourNightShiftEnd { get; set; }
        /// <summary>
        /// String settings take the row's value text as it is; the initializers keep them non-null
        /// when the table has no row for them.
        /// </summary>
        public string ApprovalsBackColor { get; set; } = "";
        public string ApprovalsTextColor { get; set; } = "";
        public string ExceptionsBackColor { get; set; } = "";
        public string ExceptionsTextColor { get; set; } = "";
        public string HolidaysBackColor { get; set; } = "";
        public string HolidaysTextColor { get; set; } = "";
        public string VacationsBackColor { get; set; } = "";
        public string VacationsTextColor { get; set; } = "";
        public string VacationsBackColorWhenMovements { get; set; } = "";
        public string VacationsTextColorWhenMovements { get; set; } = "";
        public string WeekendsBackColor { get; set; } = "";
        public string WeekendsTextColor { get; set; } = "";
        public string HourPackageDayToUse { get; set; } = "";
        public string HourPackageDayToUseNegative { get; set; } = "";
        public string HourPackageDaysToUseNumberOfMinutesToAccumulateForEachExtraHours { get; set; } = "";
        #endregion

        // Loads the settings and the auxiliary tables from the database.
        public void LoadParameters()
        {
            // The data layer may hand back null here; the null-conditional call and the
            // empty-array fallback below turn that into zero rows, so the loop is skipped and
            // every setting keeps its current value.
            DataTable dtParameters = _logic.DbMethods.getParameters();
            foreach (DataRow row in dtParameters?.Select() ?? Array.Empty<DataRow>())
            {
                // Only public instance properties are candidates, and IgnoreCase lets a row named
                // "ignoreholidays" set IgnoreHolidays. Properties such as AllAuxTab, Months or
                // UserAutentication can also match a name, but their types fit no branch below, so
                // they are left untouched.
                PropertyInfo property = GetType().GetProperty(row["name"].ToString(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                // An unknown name skips the row instead of failing the whole load, so extra rows
                // in the table do no harm.
                if (property == null)
                {
                    continue;
                }
                // Dispatch on the property's declared type; each branch converts the row's "value"
                // column to that type, and a property of any other type gets no assignment.
                if (property.PropertyType == typeof(bool))
                    property.SetValue(this, ConvertToBolean(row));
                else if (property.PropertyType == typeof(int))
                    property.SetValue(this, SharedUtils.GetInt(row["value"], 0));
                else if (property.PropertyType == typeof(double))
                    property.SetValue(this, double.TryParse(row["value"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out double value) ? value : 0);
                else if (property.PropertyType == typeof(DateTime))
                    property.SetValue(this, SharedUtils.GetDateTime(row["value"], SharedUtils.GetMinimunDate(), false));
                else if (property.PropertyType == typeof(string))
                    property.SetValue(this, row["value"].ToString());
            }

            // Read after the settings loop, with UserAutentication.IdUser as it stands at this
            // moment.
            AllAuxTab.Employees = _logic.DbMethods.getAllEmployeesDetails(UserAutentication.IdUser, false, false);
            AllAuxTab.Holidays = _logic.DbMethods.getAllHolidays();
            // Schedules.BindClassVariables and the Schedules constructor that takes a schedule id
            // read from this cached table by idSchedules instead of querying.
            AllAuxTab.Schedules = _logic.DbMethods.getAllSchedules("", false);
            // Break rows of every schedule; Schedules.LoadScheduleBreaks filters them by
            // idSchedules when asked not to go to the database.
            AllAuxTab.Breaks = _logic.DbMethods.getAllSchedulesBreaks();
            AllAuxTab.Reasons = _logic.DbMethods.getAllReasons();
            AllAuxTab.SystemAuditType = _logic.DbMethods.getAllSystemAuditType();
            AllAuxTab.Departments = _logic.DbMethods.getAllDepartments();
            // These two calls come last, after every table above has been assigned.
            LoadAuxiliarParameters();
            LoadListDepartments();
        }
    }

    // The tables the logic keeps in memory.
    public class AuxiliarTables
    {
        /// <summary>
        /// Employee details as returned for the user whose id was current when LoadParameters ran.
        /// </summary>
        public DataTable Employees { get; set; }

        public DataTable Holidays { get; set; }

        /// <summary>
        /// Schedule rows used by the Schedules class to bind a schedule by id without a query; a
        /// missing id there leaves that Schedules object with no schedule.
        /// </summary>
        public DataTable Schedules { get; set; }

        /// <summary>
        /// Break rows for all schedules, filtered with a Select on idSchedules, so their columns
        /// must match what LoadScheduleBreaks reads: idBreaks, duration, exitHour, entryHour and
        /// the four tolerance hours.
        /// </summary>
        public DataTable Breaks { get; set; }

        public DataTable Reasons { get; set; }

        public DataTable SystemAuditType { get; set; }

        /// <summary>
        /// Department rows, read before LoadListDepartments runs.
        /// </summary>
        public DataTable Departments { get; set; }

        /// <summary>
        /// Has no initializer and is not assigned in LoadParameters itself, so it is null until
        /// something sets it.
        /// </summary>
        public string ListDepartments { get; set; }
    }

    // The user on whose behalf the logic acts; the caller sets it.
    public class UserAutentication
    {
        /// <summary>
        /// Starts as an empty string instead of null, and that value is what LoadParameters passes
        /// to the employee query when nothing has set it before.
        /// </summary>
        public string IdUser { get; set; } = "";

        public string IdEmployee { get; set; } = "";

        /// <summary>
        /// Starts as an empty dictionary, so lookups by key work before any role is loaded.
        /// </summary>
        public Dictionary<string, string> UserRoles { get; set; } = new Dictionary<string, string>();
    }
}
