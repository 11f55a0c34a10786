/*
 * Holds the effective settings for one employee: movement rules, night-shift bounds and
 * hour-package rules. InitialiseClassVariables resets every property, either to a fixed default or
 * to the global value in _logic.Parameters. GetEmployeeParameters calls it first and then overlays
 * values from the employee's first row. When asked, it also overlays name/value rows fetched
 * through _logic.DbMethods. LoadPackageHourDay reads HourPackageDayToUse, so it belongs after
 * those loads. Each load overwrites what the previous employee left, so the instance holds one
 * employee at a time.
 */
using System;
using System.Data;

namespace time.track.logic
{
    /// <summary>
    /// The instance is mutable and reused, not immutable. Property values are only meaningful after
    /// InitialiseClassVariables or GetEmployeeParameters has run for the employee in question.
    /// </summary>
    public class EmployeeParameters
    {
        /// <summary>
        /// The shared Logic object gives access to global defaults through Parameters and to
        /// database queries through DbMethods. Both the reset and the load dereference it, so it
        /// must be set before either is called.
        /// </summary>
        private readonly Logic _logic;

        /// <summary>
        /// Only the reference is stored. Until a reset runs, properties keep language defaults:
        /// false, 0, null strings and DateTime.MinValue. For example, HourPackageDayToUse is null
        /// at that point.
        /// </summary>
        public EmployeeParameters(Logic logic) { _logic = logic; }

        /// <summary>
        /// Reset to false, but the "mandatoryToMake2Movements" row passes true as its fallback to
        /// SharedUtils.GetBool, as does its four-movement sibling below.
        /// </summary>
        public bool MandatoryToMake2Movements { get; set; }

        public bool MandatoryToMake4Movements { get; set; }

        /// <summary>
        /// Starts as the global night-shift start. It is replaced from the "initHourNightShift" row
        /// only when DifferentParameters is true.
        /// </summary>
        public DateTime ExtraHourNightShift { get; set; }

        public DateTime ExtraHourNightShiftEnd { get; set; }

        public bool DifferentTypeExtraHours { get; set; }

        /// <summary>
        /// Read from the employee row before the parameter rows are walked. It gates four
        /// overrides: both night-shift bounds and the two outside-schedule flags. Other parameter
        /// rows apply regardless of it.
        /// </summary>
        public bool DifferentParameters { get; set; }

        /// <summary>
        /// Together with HoursPackage, this decides whether the employee's own package rows are
        /// read. Otherwise the global package values from the reset remain.
        /// </summary>
        public bool DifferentPackageHoursConfigurations { get; set; }

        /// <summary>
        /// Reset to 0, and the "minExtraHoursToExport" row also falls back to 0.
        /// </summary>
        public int MinExtraHoursToExport { get; set; }

        public bool AllowMobileMovement { get; set; }

        public bool AllowPortalMovement { get; set; }

        public bool AllowTeleworkMovement { get; set; }

        public bool AllowDrag { get; set; }

        public bool NotAllowRemoveSendPosition { get; set; }

        public bool NeedToSendDetails { get; set; }

        /// <summary>
        /// Reset to "GMT Standard Time", a Windows time-zone id. The "gmtTime" row replaces it with
        /// the cell's raw text, unchecked, so a DBNull cell becomes an empty string.
        /// </summary>
        public string GmtTime { get; set; }

        public bool RequiredApprovalMovementsOutsideSchedule { get; set; }

        public bool RejectedMovementsOutsideScheduleCreateMovementOnSchedule { get; set; }

        public bool AllowOfflineMovements { get; set; }

        public bool SendDriveStatus { get; set; }

        public bool MandatoryChooseTask { get; set; }

        /// <summary>
        /// Stays false unless GetEmployeeParameters is called with loadPackageHours, the global
        /// UseHourPackage is on and the employee row's "hoursPackage" value reads as true.
        /// </summary>
        public bool HoursPackage { get; set; }

        #region Configuração do banco de horas

        public bool HoursPackageAutomaticallyApproved { get; set; }

        public bool HoursPackageNegativeValues { get; set; }

        /// <summary>
        /// Consumed by LoadPackageHourDay, which checks whether this text contains the day value
        /// SharedUtils.GetDayOhWeek returns.
        /// </summary>
        public string HourPackageDayToUse { get; set; }

        public string HourPackageDayToUseNegative { get; set; }

        public bool HourPackagePermitDiscountEffectiveWorkLessThanExpectedWork { get; set; }

        public bool HourPackageUseAutomaticallyAbsences { get; set; }

        public bool HourPackageUseAutomaticallyDelays { get; set; }

        public bool HourPackagePermitDiscountFullDayOfAbsence { get; set; }

        public int HourPackageMaxDayMinutes { get; set; }

        public int HourPackageMaxMonthMinutes { get; set; }

        public int HourPackageMaxMonthPass { get; set; }

        public int HourPackageMinDayMinutes { get; set; }

        public bool HourPackageFullDayHoliday { get; set; }

        public bool HourPackageNotCountNightWork { get; set; }

        public int HourPackageFirstToExtraHours { get; set; }

        public int HourPackageFirstToPackageHours { get; set; }

        public int HoursPackagePercent { get; set; }

        public int HourPackageMaxQuarterPass { get; set; }

        public int HourPackageMaxDayMinutesNegative { get; set; }

        public int HourPackageMaxMonthMinutesNegative { get; set; }

        public int HourPackageNumberOfMinutesToAccumulateForEachExtraHours { get; set; }

        public string HourPackageDaysToUseNumberOfMinutesToAccumulateForEachExtraHours { get; set; }

        public bool HourPackageOnlyUnroundedTimeOfExtraHoursCounts { get; set; }

        public int HourPackageFirstHourPercentage { get; set; }

        public int HourPackageSecondHourPercentage { get; set; }

        public int HourPackageThirdHourPercentage { get; set; }

        public int HourPackageSaturdayPercentage { get; set; }

        public int HourPackageSundayPercentage { get; set; }

        public int HourPackageHolidayPercentage { get; set; }

        public bool HourPackageNeedEmployeeJustification { get; set; }

        public int HourPackageHolidayFixedValue { get; set; }

        public int HourPackageHolidayMinTimeToUseFixedValue { get; set; }

        #endregion

        #region Sequencia de Dias do Banco de Horas

        /// <summary>
        /// Reset to false on every load. It is set only by LoadPackageHourDay, so it reflects the
        /// last date passed there.
        /// </summary>
        public bool PackageHourDay { get; set; }

        #endregion

        /// <summary>
        /// Sets every property, so a later load never sees values from a previous employee. The
        /// nine flags reset to fixed literals are not the same values the parameter rows fall back
        /// to.
        /// </summary>
        public void InitialiseClassVariables()
        {
            MandatoryToMake2Movements = false;
            MandatoryToMake4Movements = false;
            DifferentTypeExtraHours = false;
            DifferentParameters = false;
            DifferentPackageHoursConfigurations = false;
            // The night-shift bounds start from the global values. This way an employee without
            // DifferentParameters uses the company-wide window.
            ExtraHourNightShift = _logic.Parameters.ExtraHourNightShift;
            ExtraHourNightShiftEnd = _logic.Parameters.ExtraHourNightShiftEnd;
            MinExtraHoursToExport = 0;
            AllowMobileMovement = true;
            AllowPortalMovement = true;
            AllowTeleworkMovement = true;
            AllowDrag = true;
            NotAllowRemoveSendPosition = true;
            NeedToSendDetails = false;
            // Fixed default, not taken from _logic.Parameters like the night-shift values above.
            GmtTime = "GMT Standard Time";
            RequiredApprovalMovementsOutsideSchedule = false;
            RejectedMovementsOutsideScheduleCreateMovementOnSchedule = false;
            AllowOfflineMovements = true;
            SendDriveStatus = false;
            MandatoryChooseTask = false;
            HoursPackage = false;
            #region Hour Package
            // Every hour-package setting is copied from the global parameters. Employees without
            // their own package configuration therefore inherit the company rules unchanged.
            HoursPackageAutomaticallyApproved = _logic.Parameters.HoursPackageAutomaticallyApproved;
            HoursPackageNegativeValues = _logic.Parameters.HoursPackageNegativeValues;
            HourPackageDayToUse = _logic.Parameters.HourPackageDayToUse;
            HourPackageDayToUseNegative = _logic.Parameters.HourPackageDayToUseNegative;
            HourPackagePermitDiscountEffectiveWorkLessThanExpectedWork = _logic.Parameters.HourPackagePermitDiscountEffectiveWorkLessThanExpectedWork;
            HourPackageUseAutomaticallyAbsences = _logic.Parameters.HourPackageUseAutomaticallyAbsences;
            HourPackageUseAutomaticallyDelays = _logic.Parameters.HourPackageUseAutomaticallyDelays;
            HourPackagePermitDiscountFullDayOfAbsence = _logic.Parameters.HourPackagePermitDiscountFullDayOfAbsence;
            HourPackageMaxDayMinutes = _logic.Parameters.HourPackageMaxDayMinutes;
            HourPackageMaxMonthMinutes = _logic.Parameters.HourPackageMaxMonthMinutes;
            HourPackageMaxMonthPass = _logic.Parameters.HourPackageMaxMonthPass;
            HourPackageMinDayMinutes = _logic.Parameters.HourPackageMinDayMinutes;
            HourPackageFullDayHoliday = _logic.Parameters.HourPackageFullDayHoliday;
            HourPackageNotCountNightWork = _logic.Parameters.HourPackageNotCountNightWork;
            HourPackageFirstToExtraHours = _logic.Parameters.HourPackageFirstToExtraHours;
            HourPackageFirstToPackageHours = _logic.Parameters.HourPackageFirstToPackageHours;
            HoursPackagePercent = _logic.Parameters.HoursPackagePercent;
            HourPackageMaxQuarterPass = _logic.Parameters.HourPackageMaxQuarterPass;
            HourPackageMaxDayMinutesNegative = _logic.Parameters.HourPackageMaxDayMinutesNegative;
            HourPackageMaxMonthMinutesNegative = _logic.Parameters.HourPackageMaxMonthMinutesNegative;
            HourPackageNumberOfMinutesToAccumulateForEachExtraHours = _logic.Parameters.HourPackageNumberOfMinutesToAccumulateForEachExtraHours;
            HourPackageDaysToUseNumberOfMinutesToAccumulateForEachExtraHours = _logic.Parameters.HourPackageDaysToUseNumberOfMinutesToAccumulateForEachExtraHours;
            HourPackageOnlyUnroundedTimeOfExtraHoursCounts = _logic.Parameters.HourPackageOnlyUnroundedTimeOfExtraHoursCounts;
            HourPackageFirstHourPercentage = _logic.Parameters.HourPackageFirstHourPercentage;
            HourPackageSecondHourPercentage = _logic.Parameters.HourPackageSecondHourPercentage;
            HourPackageThirdHourPercentage = _logic.Parameters.HourPackageThirdHourPercentage;
            HourPackageSaturdayPercentage = _logic.Parameters.HourPackageSaturdayPercentage;
            HourPackageSundayPercentage = _logic.Parameters.HourPackageSundayPercentage;
            HourPackageHolidayPercentage = _logic.Parameters.HourPackageHolidayPercentage;
            HourPackageNeedEmployeeJustification = _logic.Parameters.HourPackageNeedEmployeeJustification;
            HourPackageHolidayFixedValue = _logic.Parameters.HourPackageHolidayFixedValue;
            HourPackageHolidayMinTimeToUseFixedValue = _logic.Parameters.HourPackageHolidayMinTimeToUseFixedValue;
            // Cleared here, so LoadPackageHourDay must be called again after each load before
            // PackageHourDay is read.
            PackageHourDay = false;
            #endregion
        }

        /// <summary>
        /// Precondition: call after InitialiseClassVariables or GetEmployeeParameters so
        /// HourPackageDayToUse is filled. On a fresh instance it is null and Contains throws a
        /// NullReferenceException. The result depends only on the current HourPackageDayToUse and
        /// the value SharedUtils.GetDayOhWeek derives from isHoliday and date.
        /// </summary>
        public void LoadPackageHourDay(bool isHoliday, DateTime date)
        {
            PackageHourDay = HourPackageDayToUse.Contains(SharedUtils.GetDayOhWeek(isHoliday, date));
        }

        /// <summary>
        /// Only the first row of dtEmployee is read. idEmployees is passed unchanged to the two
        /// DbMethods queries. loadParameters and loadPackageHours independently enable the two
        /// database overlays.
        /// </summary>
        public void GetEmployeeParameters(DataTable dtEmployee, string idEmployees, bool loadParameters, bool loadPackageHours)
        {
            // Runs first and unconditionally. A null or empty dtEmployee therefore yields pure
            // defaults, and no value carries over from an earlier call.
            InitialiseClassVariables();
            if(dtEmployee != null && dtEmployee.Rows.Count > 0)
            {
                // Any further rows in dtEmployee are ignored.
                var dr = dtEmployee.Rows[0];
                // These three flags must be read before the loops below. The parameter loop
                // consults DifferentParameters, and the package block consults
                // DifferentPackageHoursConfigurations. All three fall back to false.
                DifferentTypeExtraHours = SharedUtils.GetBool(dr["differentTypeExtraHours"], false);
                DifferentParameters = SharedUtils.GetBool(dr["differentParameters"], false);
                DifferentPackageHoursConfigurations = SharedUtils.GetBool(dr["differentPackageHoursConfigurations"], false);
                if (loadParameters)
                {
                    // Returns name/value rows for the employee; a null or empty table leaves the
                    // reset values in place.
                    var dtParameter = _logic.DbMethods.GetEmployeesParameters(idEmployees);
                    if (dtParameter != null && dtParameter.Rows.Count > 0)
                    {
                        // Rows apply in table order. If a name appears twice, the later row wins.
                        foreach (DataRow drParameter in dtParameter.Rows)
                        {
                            // Matching is exact and case-sensitive. A name with no case, or one
                            // differing only in letter case, is silently ignored.
                            switch (drParameter["name"].ToString())
                            {
                                case "initHourNightShift":
                                    // Inside the foreach, continue moves to the next row, so the
                                    // global night-shift start set by the reset stays in place.
                                    if(!DifferentParameters)
                                        continue;
                                    // The fallback is the global start, so an unreadable value
                                    // gives the same result as the reset.
                                    ExtraHourNightShift = SharedUtils.GetDateTime(drParameter["value"], _logic.Parameters.ExtraHourNightShift, false);
                                    break;
                                case "endHourNightShift":
                                    // Same gate as the start: without DifferentParameters the
                                    // global end is kept.
                                    if (!DifferentParameters)
                                        continue;
                                    ExtraHourNightShiftEnd = SharedUtils.GetDateTime(drParameter["value"], _logic.Parameters.ExtraHourNightShiftEnd, false);
                                    break;
                                case "minExtraHoursToExport":
                                    // Falls back to 0, the same as the reset, so an unreadable
                                    // value and a missing row behave alike.
                                    MinExtraHoursToExport = SharedUtils.GetInt(drParameter["value"], 0);
                                    break;
                                case "allowMobileMovement":
                                    // This group falls back to true, the same as its reset value,
                                    // so a missing row and an unreadable row agree.
                                    AllowMobileMovement = SharedUtils.GetBool(drParameter["value"], true);
                                    break;
                                case "allowPortalMovement":
                                    AllowPortalMovement = SharedUtils.GetBool(drParameter["value"], true);
                                    break;
                                case "allowTeleworkMovement":
                                    AllowTeleworkMovement = SharedUtils.GetBool(drParameter["value"], true);
                                    break;
                                case "allowDrag":
                                    AllowDrag = SharedUtils.GetBool(drParameter["value"], true);
                                    break;
                                case "notAllowRemoveSendPosition":
                                    NotAllowRemoveSendPosition = SharedUtils.GetBool(drParameter["value"], true);
                                    break;
                                case "needToSendDetails":
                                    // Reset sets false, but the fallback here is true. A missing
                                    // row leaves false, while a row whose value GetBool cannot
                                    // read gives true. The same split holds for the
                                    // mandatory-movement, drive-status, task and outside-schedule
                                    // flags below.
                                    NeedToSendDetails = SharedUtils.GetBool(drParameter["value"], true);
                                    break;
                                case "gmtTime":
                                    // Copied raw with no fallback. A DBNull value yields an empty
                                    // string, not the reset default.
                                    GmtTime = drParameter["value"].ToString();
                                    break;
                                case "requiredApprovalMovementsOutsideSchedule":
                                    // The outside-schedule approval flag is also gated by
                                    // DifferentParameters. Without it, the reset's false remains
                                    // whatever the row says.
                                    if (!DifferentParameters)
                                        continue;
                                    RequiredApprovalMovementsOutsideSchedule = SharedUtils.GetBool(drParameter["value"], true);
                                    break;
                                case "rejectedMovementsOutsideScheduleCreateMovementOnSchedule":
                                    // Same gate and the same false-versus-true split between the
                                    // reset and the fallback as the approval flag above.
                                    if (!DifferentParameters)
                                        continue;
                                    RejectedMovementsOutsideScheduleCreateMovementOnSchedule = SharedUtils.GetBool(drParameter["value"], true);
                                    break;
                                case "allowOfflineMovements":
                                    AllowOfflineMovements = SharedUtils.GetBool(drParameter["value"], true);
                                    break;
                                case "mandatoryToMake2Movements":
                                    MandatoryToMake2Movements = SharedUtils.GetBool(drParameter["value"], true);
                                    break;
                                case "mandatoryToMake4Movements":
                                    MandatoryToMake4Movements = SharedUtils.GetBool(drParameter["value"], true);
                                    break;
                                case "sendDriveStatus":
                                    SendDriveStatus = SharedUtils.GetBool(drParameter["value"], true);
                                    break;
                                case "mandatoryChooseTask":
                                    MandatoryChooseTask = SharedUtils.GetBool(drParameter["value"], true);
                                    break;
                            }
                        }
                    }
                }
                // Both the caller's request and the global UseHourPackage switch are needed. If
                // either is off, HoursPackage stays false and every package setting keeps its
                // global value.
                if (loadPackageHours && _logic.Parameters.UseHourPackage)
                {
                    // Read only inside this block. With package loading off, HoursPackage reports
                    // false even if the employee row says otherwise.
                    HoursPackage = SharedUtils.GetBool(dr["hoursPackage"], false);
                    // Employee-specific package rows are read only when the employee uses the
                    // package and is marked as having its own configuration.
                    if(HoursPackage && DifferentPackageHoursConfigurations)
                    {
                        // Returns name/value rows like the parameter query. Null or empty leaves
                        // the global package values from the reset.
                        var dtParameter = _logic.DbMethods.getEmployeesPackageHours(idEmployees);
                        if (dtParameter != null && dtParameter.Rows.Count > 0)
                        {
                            // Rows apply in order, so a repeated name ends with its last value.
                            // Names without a case are skipped.
                            foreach (DataRow drParameter in dtParameter.Rows)
                            {
                                switch (drParameter["name"].ToString())
                                {
                                    case "hoursPackageAutomaticallyApproved":
                                        // Every bool and int case here falls back to the matching
                                        // global value. An unreadable cell therefore leaves the
                                        // effective setting as inherited.
                                        HoursPackageAutomaticallyApproved = SharedUtils.GetBool(drParameter["value"], _logic.Parameters.HoursPackageAutomaticallyApproved);
                                        break;
                                    case "hoursPackageNegativeValues":
                                        HoursPackageNegativeValues = SharedUtils.GetBool(drParameter["value"], _logic.Parameters.HoursPackageNegativeValues);
                                        break;
                                    case "hourPackageDayToUse":
                                        // The day strings are copied raw with no global fallback.
                                        // A DBNull cell replaces the inherited value with an empty
                                        // string, which then feeds LoadPackageHourDay.
                                        HourPackageDayToUse = drParameter["value"].ToString();
                                        break;
                                    case "hourPackageDayToUseNegative":
                                        HourPackageDayToUseNegative = drParameter["value"].ToString();
                                        break;
                                    case "hourPackagePermitDiscountEffectiveWorkLessThanExpectedWork":
                                        HourPackagePermitDiscountEffectiveWorkLessThanExpectedWork = SharedUtils.GetBool(drParameter["value"], _logic.Parameters.HourPackagePermitDiscountEffectiveWorkLessThanExpectedWork);
                                        break;
                                    case "hourPackageUseAutomaticallyAbsences":
                                        HourPackageUseAutomaticallyAbsences = SharedUtils.GetBool(drParameter["value"], _logic.Parameters.HourPackageUseAutomaticallyAbsences);
                                        break;
                                    case "hourPackageUseAutomaticallyDelays":
                                        HourPackageUseAutomaticallyDelays = SharedUtils.GetBool(drParameter["value"], _logic.Parameters.HourPackageUseAutomaticallyDelays);
                                        break;
                                    case "hourPackagePermitDiscountFullDayOfAbsence":
                                        HourPackagePermitDiscountFullDayOfAbsence = SharedUtils.GetBool(drParameter["value"], _logic.Parameters.HourPackagePermitDiscountFullDayOfAbsence);
                                        break;
                                    // This key and the next two are matched with a leading capital
                                    // H, exactly as written. Stored names must use that casing for
                                    // these three settings to apply.
                                    case "HourPackageMaxDayMinutes":
                                        HourPackageMaxDayMinutes = SharedUtils.GetInt(drParameter["value"], _logic.Parameters.HourPackageMaxDayMinutes);
                                        break;
                                    case "HourPackageMaxMonthMinutes":
                                        HourPackageMaxMonthMinutes = SharedUtils.GetInt(drParameter["value"], _logic.Parameters.HourPackageMaxMonthMinutes);
                                        break;
                                    case "HourPackageMaxMonthPass":
                                        HourPackageMaxMonthPass = SharedUtils.GetInt(drParameter["value"], _logic.Parameters.HourPackageMaxMonthPass);
                                        break;
                                    case "hourPackageMinDayMinutes":
                                        HourPackageMinDayMinutes = SharedUtils.GetInt(drParameter["value"], _logic.Parameters.HourPackageMinDayMinutes);
                                        break;
                                    case "hourPackageFullDayHoliday":
                                        HourPackageFullDayHoliday = SharedUtils.GetBool(drParameter["value"], _logic.Parameters.HourPackageFullDayHoliday);
                                        break;
                                    case "hourPackageNotCountNightWork":
                                        HourPackageNotCountNightWork = SharedUtils.GetBool(drParameter["value"], _logic.Parameters.HourPackageNotCountNightWork);
                                        break;
                                    case "hourPackageFirstToExtraHours":
                                        HourPackageFirstToExtraHours = SharedUtils.GetInt(drParameter["value"], _logic.Parameters.HourPackageFirstToExtraHours);
                                        break;
                                    case "hourPackageFirstToPackageHours":
                                        HourPackageFirstToPackageHours = SharedUtils.GetInt(drParameter["value"], _logic.Parameters.HourPackageFirstToPackageHours);
                                        break;
                                    case "hoursPackagePercent":
                                        HoursPackagePercent = SharedUtils.GetInt(drParameter["value"], _logic.Parameters.HoursPackagePercent);
                                        break;
                                    case "hourPackageMaxQuarterPass":
                                        HourPackageMaxQuarterPass = SharedUtils.GetInt(drParameter["value"], _logic.Parameters.HourPackageMaxQuarterPass);
                                        break;
                                    case "hourPackageMaxDayMinutesNegative":
                                        HourPackageMaxDayMinutesNegative = SharedUtils.GetInt(drParameter["value"], _logic.Parameters.HourPackageMaxDayMinutesNegative);
                                        break;
                                    case "hourPackageMaxMonthMinutesNegative":
                                        HourPackageMaxMonthMinutesNegative = SharedUtils.GetInt(drParameter["value"], _logic.Parameters.HourPackageMaxMonthMinutesNegative);
                                        break;
                                    case "hourPackageNumberOfMinutesToAccumulateForEachExtraHours":
                                        HourPackageNumberOfMinutesToAccumulateForEachExtraHours = SharedUtils.GetInt(drParameter["value"], _logic.Parameters.HourPackageNumberOfMinutesToAccumulateForEachExtraHours);
                                        break;
                                    case "hourPackageDaysToUseNumberOfMinutesToAccumulateForEachExtraHours":
                                        // Copied raw like the other day strings, with no fallback
                                        // to the global value.
                                        HourPackageDaysToUseNumberOfMinutesToAccumulateForEachExtraHours = drParameter["value"].ToString();
                                        break;
                                    case "hourPackageOnlyUnroundedTimeOfExtraHoursCounts":
                                        HourPackageOnlyUnroundedTimeOfExtraHoursCounts = SharedUtils.GetBool(drParameter["value"], _logic.Parameters.HourPackageOnlyUnroundedTimeOfExtraHoursCounts);
                                        break;
                                    case "hourPackageFirstHourPercentage":
                                        // The hour and day percentage cases keep the same pattern:
                                        // an integer read, with the global percentage as fallback.
                                        HourPackageFirstHourPercentage = SharedUtils.GetInt(drParameter["value"], _logic.Parameters.HourPackageFirstHourPercentage);
                                        break;
                                    case "hourPackageSecondHourPercentage":
                                        HourPackageSecondHourPercentage = SharedUtils.GetInt(drParameter["value"], _logic.Parameters.HourPackageSecondHourPercentage);
                                        break;
                                    case "hourPackageThirdHourPercentage":
                                        HourPackageThirdHourPercentage = SharedUtils.GetInt(drParameter["value"], _logic.Parameters.HourPackageThirdHourPercentage);
                                        break;
                                    case "hourPackageSaturdayPercentage":
                                        HourPackageSaturdayPercentage = SharedUtils.GetInt(drParameter["value"], _logic.Parameters.HourPackageSaturdayPercentage);
                                        break;
                                    case "hourPackageSundayPercentage":
                                        HourPackageSundayPercentage = SharedUtils.GetInt(drParameter["value"], _logic.Parameters.HourPackageSundayPercentage);
                                        break;
                                    case "hourPackageHolidayPercentage":
                                        HourPackageHolidayPercentage = SharedUtils.GetInt(drParameter["value"], _logic.Parameters.HourPackageHolidayPercentage);
                                        break;
                                    case "hourPackageNeedEmployeeJustification":
                                        HourPackageNeedEmployeeJustification = SharedUtils.GetBool(drParameter["value"], _logic.Parameters.HourPackageNeedEmployeeJustification);
                                        break;
                                    case "hourPackageHolidayFixedValue":
                                        // The holiday fixed value and its minimum-time threshold
                                        // fall back to the globals like every other integer
                                        // package setting.
                                        HourPackageHolidayFixedValue = SharedUtils.GetInt(drParameter["value"], _logic.Parameters.HourPackageHolidayFixedValue);
                                        break;
                                    case "hourPackageHolidayMinTimeToUseFixedValue":
                                        HourPackageHolidayMinTimeToUseFixedValue = SharedUtils.GetInt(drParameter["value"], _logic.Parameters.HourPackageHolidayMinTimeToUseFixedValue);
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
