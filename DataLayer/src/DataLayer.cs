/*
 * Forwards time-tracking data operations to the dbSchedules, dbHoursPackage, dbDevices,
 * dbMoviments, dbEmployees and dbConstructions members of this partial class. Each method passes
 * its arguments through in order and returns the callee's result. Many queries receive a DataSet
 * and return its first table through ?.Tables[0]: a null set gives null, and a set with no tables
 * throws. A few return the callee's DataTable or DataSet unchanged. DelScheduleSequence is the
 * only method that makes two calls: it deletes a sequence's elements before the sequence and adds
 * the two results. Several wrappers fill extra callee parameters with fixed empty strings, false
 * or zero.
 */
using System;
using System.Collections.Generic;
using System.Data;
using time.track.utils;
using log4net.Repository.Hierarchy;
using Microsoft.ApplicationBlocks.Data;
using System.Data.SqlClient;
using Data;
using log4net;

namespace DataLayer
{
    public partial class DataLayer
    {
        #region workResume
        /// <summary>
        /// Writes a whole work-resume record in one call. Every argument goes to
        /// dbSchedules.changeWorkResume in the same order. Many neighbouring parameters share a
        /// type, such as the runs of DateTime for m1 to m10 and the extra-hour ranges, and the bool
        /// flags at the end. A swapped pair still compiles, so when a parameter is added or moved,
        /// the call below must be edited in the same position.
        /// </summary>
        public int changeWorkResume(string idWorkResume, string idEmployee, DateTime date, string idSchedule,
            bool onAbsences, bool onVacancies, bool changedSchedule, bool isento, DateTime expectedWorkHours,
            DateTime efectiveWorkHours, DateTime extraHours, string comments, string resumeInfo, bool late, bool fault, DateTime lateTime,
            bool existExceptions, DateTime expectedBreakHours, DateTime breakHours, int absenceHours, int absenceMinutes,
            bool removeBreakHour, DateTime fullEfectiveWorkHours, DateTime hoursPackage, DateTime m1, DateTime m2,
            DateTime m3, DateTime m4, DateTime m5, DateTime m6, DateTime m7, DateTime m8, DateTime m9, DateTime m10,
            DateTime extraDiurnal, DateTime extraStart, DateTime extraEnd, DateTime extraNight, DateTime extraNightStart,
            DateTime extraNightEnd, DateTime weeklyComplementaryBreakUntil8h, DateTime weeklyComplementaryBreakAfter8h,
            DateTime holidayUntil8h, DateTime holidayAfter8h, DateTime compensatoryBreak, DateTime weeklyRequiredBreakUntil8h,
            DateTime weeklyRequiredBreakAfter8h, int meal, int compensatoryBreakSeconds, bool isPackageHoursDay, bool hasExceptions, string extraHoursToDisplay, string textColor,
            string backColor, string absenceDescription, string absenceDescriptionDetails, string absenceDescriptionCode,
            string absenceDescriptionOnlyName, DateTime startOfDay, DateTime endOfDay, DateTime nightWork, bool extraHoursManual, DateTime extraHoursManualValue, 
            bool hasMovementsToApprove,
            bool hasAbsencesToApprove,
            bool hasVacationsToApprove,
            bool hasHoursPackageToApprove,
            bool isHoliday)
        {
            // The argument order here must match the parameter list above one to one. The compiler
            // catches only type mismatches, not two DateTime or two bool values that have traded
            // places.
            return dbSchedules.changeWorkResume(idWorkResume, idEmployee, date, idSchedule, onAbsences, onVacancies,
                changedSchedule, isento, expectedWorkHours, efectiveWorkHours, extraHours, comments, resumeInfo, late, fault, lateTime,
                existExceptions, expectedBreakHours, breakHours, absenceHours, absenceMinutes, removeBreakHour,
                fullEfectiveWorkHours, hoursPackage, m1, m2, m3, m4, m5, m6, m7, m8, m9, m10, extraDiurnal,
                extraStart, extraEnd, extraNight, extraNightStart, extraNightEnd, weeklyComplementaryBreakUntil8h,
                weeklyComplementaryBreakAfter8h, holidayUntil8h, holidayAfter8h, compensatoryBreak,
                weeklyRequiredBreakUntil8h, weeklyRequiredBreakAfter8h, meal, compensatoryBreakSeconds, isPackageHoursDay,
                hasExceptions, extraHoursToDisplay, textColor, backColor, absenceDescription, absenceDescriptionDetails,
                absenceDescriptionCode, absenceDescriptionOnlyName, startOfDay, endOfDay, nightWork, extraHoursManual, extraHoursManualValue,
                hasMovementsToApprove,
                hasAbsencesToApprove,
                hasVacationsToApprove,
                hasHoursPackageToApprove,
                isHoliday);
        }
        /// <summary>
        /// Changes only the package-hours flag of a single work resume, keyed by idWorkResume. A
        /// caller can use it instead of resending every value through changeWorkResume.
        /// </summary>
        public int changeWorkResumeIsPackageHoursDay(string idWorkResume, bool isPackageHoursDay)
        {
            return dbSchedules.changeWorkResumeIsPackageHoursDay(idWorkResume, isPackageHoursDay);
        }

        /// <summary>
        /// Sets the closed state of a single work resume. Nothing here checks the current state, so
        /// calling it with the same value twice simply forwards it twice.
        /// </summary>
        public int changeWorkResumeClosedState(string idWorkResume, bool closedState)
        {
            return dbSchedules.changeWorkResumeClosedState(idWorkResume, closedState);
        }

        /// <summary>
        /// Updates the manual extra-hours flag and its value together, so the two fields are always
        /// sent as a pair. changeWorkResume also carries both values among its full parameter list.
        /// </summary>
        public int changeWorkResumeExtraHoursManual(string idWorkResume, bool extraHoursManual, DateTime extraHoursManualValue)
        {
            return dbSchedules.changeWorkResumeExtraHoursManual(idWorkResume, extraHoursManual, extraHoursManualValue);
        }

        /// <summary>
        /// Updates the stored extra-hours time together with its display text in one call. This
        /// keeps the two values in step without rewriting the rest of the work resume.
        /// </summary>
        public int changeWorkResumeExtraHoursToDisplay(string idWorkResume, DateTime extraHours, string extraHoursToDisplay)
        {
            return dbSchedules.changeWorkResumeExtraHoursToDisplay(idWorkResume, extraHours, extraHoursToDisplay);
        }
        /// <summary>
        /// Deletes one work resume by its id. The int result from dbSchedules is returned unchanged
        /// to the caller.
        /// </summary>
        public int delWorkResume(string idWorkResume)
        {
            return dbSchedules.delWorkResume(idWorkResume);
        }

        #endregion


        /// <summary>
        /// Adds a dated hour-balance entry of nMinutes for one employee and type. Minutes are
        /// passed as a plain int, so a negative or zero amount reaches dbHoursPackage unchecked.
        /// </summary>
        public int InsertHourBalanceDate(string idEmployee, string idType, DateTime date, int nMinutes)
        {
            return dbHoursPackage.InsertHourBalanceDate(idEmployee, idType, date, nMinutes);
        }



        /// <summary>
        /// Returns the employee's real hour balance between startDate and endDate. The DataTable
        /// comes straight from dbHoursPackage, with no first-table unwrapping.
        /// </summary>
        public DataTable GetRealHourBalanceByEmployeeBetweenDate(string idEmployee, DateTime startDate, DateTime endDate)
        {
            return dbHoursPackage.GetRealHourBalanceByEmployeeBetweenDate(idEmployee, startDate, endDate);
        }

        /// <summary>
        /// Single-date counterpart of GetRealHourBalanceByEmployeeBetweenDate. It takes one date
        /// instead of a range.
        /// </summary>
        public DataTable GetRealHourBalanceByEmployeeDate(string idEmployee, DateTime date)
        {
            return dbHoursPackage.GetRealHourBalanceByEmployeeDate(idEmployee, date);
        }

        /// <summary>
        /// Same as GetRealHourBalanceByEmployeeDate, but idType is passed on as a further filter.
        /// </summary>
        public DataTable GetRealHourBalanceByEmployeeDateType(string idEmployee, DateTime date, string idType)
        {
            return dbHoursPackage.GetRealHourBalanceByEmployeeDateType(idEmployee, date, idType);
        }

        /// <summary>
        /// Returns a string rather than the int that InsertHourBalanceDate gives, so callers must
        /// not read its result as a count.
        /// </summary>
        public string InsertHourPackageRealTimeDB(string idEmployee, string idType, DateTime date, int nMinutes)
        {
            return dbHoursPackage.InsertHourPackageRealTimeDB(idEmployee, idType, date, nMinutes);
        }

        /// <summary>
        /// Updates an existing real hour-package entry identified by id. Employee, type, date and
        /// minutes are all resent together.
        /// </summary>
        public int UpdateHourPackageRealDB(string id, string idEmployee, string idType, DateTime date, int nMinutes)
        {
            return dbHoursPackage.UpdateHourPackageRealDB(id, idEmployee, idType, date, nMinutes);
        }
        /// <summary>
        /// Deletes a real hour-package entry by the same id string that UpdateHourPackageRealDB
        /// takes.
        /// </summary>
        public int DeleteHourPackageRealDB(string id)
        {
            return dbHoursPackage.DeleteHourPackageRealDB(id);
        }
        /// <summary>
        /// Takes the type as a string plus a date and returns a DataTable.
        /// GetRealHourBalanceByEmployeeTotalByType below takes an int type with no date and returns
        /// an int.
        /// </summary>
        public DataTable GetRealHourBalanceByEmployeeTotalByTypeDT(string idEmployee, string type, DateTime date)
        {
            return dbHoursPackage.GetRealHourBalanceByEmployeeTotalByTypeDT(idEmployee, type, date);
        }
        /// <summary>
        /// Integer form of the per-type total. Callers get a single int from dbHoursPackage instead
        /// of a table.
        /// </summary>
        public int GetRealHourBalanceByEmployeeTotalByType(string idEmployee, int type)
        {
            return dbHoursPackage.GetRealHourBalanceByEmployeeTotalByType(idEmployee, type);
        }
        /// <summary>
        /// Employee-wide total across all types, returned as a DataTable from dbHoursPackage.
        /// </summary>
        public DataTable GetRealHourBalanceByEmployeeTotal(string idEmployee)
        {
            return dbHoursPackage.GetRealHourBalanceByEmployeeTotal(idEmployee);
        }

        /// <summary>
        /// Its argument order is idEmployee, idType, nMinutes, date, which differs from
        /// InsertHourPackageRealTimeDB, where date comes before nMinutes. Callers must not copy one
        /// call's arguments into the other.
        /// </summary>
        public string InsertHourPackageRealTimeResumeDB(string idEmployee, string idType, int nMinutes, DateTime date)
        {
            return dbHoursPackage.InsertHourPackageRealTimeResumeDB(idEmployee, idType, nMinutes, date);
        }

        /// <summary>
        /// Updates a resume entry by id with a new type and minute count. No date is taken, unlike
        /// UpdateHourPackageRealDB.
        /// </summary>
        public string UpdateHourPackageRealResumeDB(string id, string idEmployee, string idType, int nMinutes)
        {
            return dbHoursPackage.UpdateHourPackageRealResumeDB(id, idEmployee, idType, nMinutes);
        }

        /// <summary>
        /// Updates the resume entry chosen by employee, type and date instead of by id. This suits
        /// callers that do not hold the entry's id.
        /// </summary>
        public string UpdateHourPackageRealResumeOfEmpAndTypeDB(string idEmployee, string idType, int nMinutes, DateTime date)
        {
            return dbHoursPackage.UpdateHourPackageRealResumeOfEmpAndTypeDB(idEmployee, idType, nMinutes, date);
        }

        /// <summary>
        /// Deletes a resume entry by id and returns the int result from dbHoursPackage.
        /// </summary>
        public int DeleteHourPackageRealResumeDB(string id)
        {
            return dbHoursPackage.DeleteHourPackageRealResumeDB(id);
        }

        /// <summary>
        /// Records extra hours for a date. quantity and idEmployees are strings passed on
        /// untouched, and dateOfProccess is sent separately from date.
        /// </summary>
        public int AddExtraHours(DateTime date, string quantity, string idTypeExtrahours, string idEmployees, string idTypeExtraHoursByCountry, DateTime dateOfProccess)
        {
            return dbSchedules.AddExtraHours(date, quantity, idTypeExtrahours, idEmployees, idTypeExtraHoursByCountry, dateOfProccess);
        }
        /// <summary>
        /// Deletes a single extra-hours record by its id.
        /// </summary>
        public int DelExtraHours(string idExtraHours)
        {
            return dbSchedules.DelExtraHours(idExtraHours);
        }
        /// <summary>
        /// Deletes the extra-hours records of an employee on one date.
        /// DeleteExtraHoursFromEmployeeOnPeriod covers a date range instead.
        /// </summary>
        public int DelExtraHoursFromEmployeeOnDate(string idEmployees, DateTime date)
        {
            return dbSchedules.DelExtraHoursFromEmployeeOnDate(idEmployees, date);
        }
        /// <summary>
        /// Range form of DelExtraHoursFromEmployeeOnDate. It passes startDate and endDate as given,
        /// without checking their order.
        /// </summary>
        public int DeleteExtraHoursFromEmployeeOnPeriod(string idEmployees, DateTime startDate, DateTime endDate)
        {
            return dbSchedules.DeleteExtraHoursFromEmployeeOnPeriod(idEmployees, startDate, endDate);
        }
        /// <summary>
        /// Unlike most queries here, this returns the callee's whole DataSet rather than its first
        /// table.
        /// </summary>
        public DataSet GetEmployeeExtraHours(string idEmployees, DateTime date)
        {
            return dbSchedules.GetEmployeeExtraHours(idEmployees, date);
        }
        /// <summary>
        /// Sends an empty string as the fourth argument of
        /// dbSchedules.GetEmployeeDatePeriodExtraHours. Callers of this wrapper cannot supply that
        /// value.
        /// </summary>
        public DataTable GetEmployeeDatePeriodExtraHours(string idEmployees, DateTime startDate, DateTime endDate)
        {
            return dbSchedules.GetEmployeeDatePeriodExtraHours(idEmployees, startDate, endDate, "");
        }

        /// <summary>
        /// Creates a schedule sequence from a code, name, day count and enabled flag. The string
        /// result from dbSchedules is returned unchanged.
        /// </summary>
        public string AddScheduleSequence(string code, string name, int numberDays, bool enable)
        {
            return dbSchedules.AddScheduleSequence(code, name, numberDays, enable);
        }
        /// <summary>
        /// Rewrites every field of an existing schedule sequence chosen by idScheduleSequence.
        /// </summary>
        public int UpdateScheduleSequence(string idScheduleSequence, string code, string name, int numberDays, bool enable)
        {
            return dbSchedules.UpdateScheduleSequence(idScheduleSequence, code, name, numberDays, enable);
        }
        /// <summary>
        /// Removes a schedule sequence together with its elements, returning the sum of both int
        /// results. For example, results of 3 from the element delete and 1 from the sequence
        /// delete give 4.
        /// </summary>
        public int DelScheduleSequence(string idScheduleSequence)
        {
            // The elements go first, so none remain tied to the sequence id once the sequence
            // itself is deleted.
            int res = dbSchedules.DelAllSSElementFromScheduleSequence(idScheduleSequence); // Del old SSElements from the schedules sequence 
            res += dbSchedules.DelScheduleSequence(idScheduleSequence);
            return res;
        }
        /// <summary>
        /// Returns the first table of the callee's DataSet. A null set gives null, and a set with
        /// no tables throws.
        /// </summary>
        public DataTable GetAllScheduleSequence()
        {
            return dbSchedules.GetAllScheduleSequence()?.Tables[0];

        }
        /// <summary>
        /// Fetches one schedule sequence by id, unwrapping the first table the same way as
        /// GetAllScheduleSequence.
        /// </summary>
        public DataTable GetScheduleSequence(string idScheduleSequence)
        {
            return dbSchedules.GetScheduleSequence(idScheduleSequence)?.Tables[0];

        }
        /// <summary>
        /// Adds an element at position number of a schedule sequence. Nothing here checks whether
        /// that position is already used.
        /// </summary>
        public string AddSSElement(string idScheduleSequence, int number, string idSchedule)
        {
            return dbSchedules.AddSSElement(idScheduleSequence, number, idSchedule);
        }
        /// <summary>
        /// Changes the sequence, position and schedule of an existing element in one call.
        /// </summary>
        public int UpdateSSElement(string idSSElement, string idScheduleSequence, int number, string idSchedule)
        {
            return dbSchedules.UpdateSSElement(idSSElement, idScheduleSequence, number, idSchedule);
        }
        /// <summary>
        /// Deletes a single element. DelScheduleSequence uses DelAllSSElementFromScheduleSequence
        /// to clear a whole sequence instead.
        /// </summary>
        public int DelSSElement(string idSSElement)
        {
            return dbSchedules.DelSSElement(idSSElement);
        }
        /// <summary>
        /// Lists a sequence's elements as the first table of the callee's result, or null when that
        /// result is null.
        /// </summary>
        public DataTable GetAllSSElementFromScheduleSequence(string idScheduleSequence)
        {
            return dbSchedules.GetAllSSElementFromScheduleSequence(idScheduleSequence)?.Tables[0];

        }
        /// <summary>
        /// Assigns a schedule to one day of a month schedule. No range check on day is done here,
        /// so out-of-range values reach dbSchedules as given.
        /// </summary>
        public int SetMonthScheduleIdScheduleInDay(string idMonthSchedule, int day, string idSchedule)
        {
            return dbSchedules.SetMonthScheduleIdScheduleInDay(idMonthSchedule, day, idSchedule);
        }

        /// <summary>
        /// Looks up, for a profile and date, the schedule and month-schedule ids, returned as the
        /// first table.
        /// </summary>
        public DataTable GetProfileIdScheduleAndIdMonthScheduleFromDate(string idProfile, DateTime date)
        {
            return dbSchedules.GetProfileIdScheduleAndIdMonthScheduleFromDate(idProfile, date)?.Tables[0];

        }


        //********************************** MOVIMENTOS PC ********************************
        public DataTable GetPcMovementsLogs(string idDevice)
        {
            // Reads the PC movement log rows for one device, unwrapped to the first table.
            return dbDevices.GetPcMovementsLogs(idDevice)?.Tables[0];

        }
        /// <summary>
        /// Stores a PC movement log entry. The hour, movement type, device, enroll number, notes
        /// and directory name are all passed on unchanged.
        /// </summary>
        public int AddPcMovimentLog(DateTime hora, int movementType, string idDevice, int enrollNumber, string obs, string activeDirName)
        {
            return dbDevices.AddPcMovimentLog(hora, movementType, idDevice, enrollNumber, obs, activeDirName);

        }

        /// <summary>
        /// Marks one temporary PC movement as imported, keyed by its id.
        /// </summary>
        public int SetImportedPcMov(string idPcMovementsTemp)
        {
            return dbDevices.SetImportedPcMov(idPcMovementsTemp);
        }

        /// <summary>
        /// Resolves a device id from the PC code string. Whatever dbDevices returns for an unknown
        /// code is passed back as is.
        /// </summary>
        public string GetIdDeviceByCode(string pcId)
        {
            return dbDevices.GetIdDeviceByCode(pcId);
        }

        //******************** DISPOSITIVOS
        public DataTable getAllDevices()
        {
            // Lists all devices as the first table of the callee's DataSet.
            return dbDevices.GetAllDevices()?.Tables[0];

        }

        /// <summary>
        /// Lists the devices linked to one user, unwrapped in the same way as getAllDevices.
        /// </summary>
        public DataTable getDevicesByUser(string idUser)
        {
            return dbDevices.GetDevicesByUser(idUser)?.Tables[0];

        }
        /// <summary>
        /// Creates a device from its full configuration and returns the callee's string result.
        /// changeDevices takes the same list with idDevice in front, so the two must be kept in
        /// step.
        /// </summary>
        public string addDevices(string name, string location, bool ethernet, int password, string ipAddress, int port,
            int portNumber, int baundRate, string type, bool enable, int number, bool isGPRS, int gprsPort,
            bool importFingerPrints, int timerInterval, string serialNumber, string code, int enrollNumber,
            int versionFingerPrint, int deviceTimeZone, string communicationLogin, string communicationPassword,
            bool importFaces, int anvizMode, int supremaMode, bool isTimeDevice, bool isAccessDevice, bool isAdms,
            bool importPalm, bool deleteMovimentsAfterImport, string idCostCenter, string idDevicesTypeBrand, string idDevicesTypeModel,
            bool allMovsTimeAndAccess,
            int valueAddInSummerTime,
            bool timeAndAccessMovementDefinedInDevice,
            bool exclusiveTaskDevice,
            int timezonePushDevices,
            bool fleetActive,
            string fleetURL,
            string fleetUsername,
            string fleetPassword,
            string fleetImei,
            int supremaTimezone,
            bool supremaSyncTime)
        {
            // The order of the trailing arguments, from allMovsTimeAndAccess through
            // supremaSyncTime, must match the dbDevices signature exactly. Several of them are
            // adjacent ints or bools that would still compile if swapped.
            return dbDevices.addDevices(name, location, ethernet, password, ipAddress, port, portNumber, baundRate,
                type, enable, number, isGPRS, gprsPort, importFingerPrints, timerInterval, serialNumber, code,
                enrollNumber, versionFingerPrint, deviceTimeZone, communicationLogin, communicationPassword, importFaces,
                anvizMode, supremaMode, isTimeDevice, isAccessDevice, isAdms, importPalm, deleteMovimentsAfterImport,
                idCostCenter, idDevicesTypeBrand, idDevicesTypeModel, allMovsTimeAndAccess, valueAddInSummerTime,
                timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice, timezonePushDevices, fleetActive, fleetURL, fleetUsername, fleetPassword, fleetImei, supremaTimezone, supremaSyncTime);

        }
        /// <summary>
        /// Updates every configuration field of an existing device. It returns an int where
        /// addDevices returns a string.
        /// </summary>
        public int changeDevices(string idDevice, string name, string location, bool ethernet, int password, string ipAddress,
            int port, int portNumber, int baundRate, string type, bool enable, int number, bool isGPRS, int gprsPort,
            bool importFingerPrints, int timerInterval, string serialNumber, string code, int enrollNumber,
            int versionFingerPrint, int deviceTimeZone, string communicationLogin, string communicationPassword,
            bool importFaces, int anvizMode, int supremaMode, bool isTimeDevice, bool isAccessDevice, bool isAdms,
            bool importPalm, bool deleteMovimentsAfterImport, string idCostCenter, string idDevicesTypeBrand, string idDevicesTypeModel,
            bool allMovsTimeAndAccess,
            int valueAddInSummerTime,
            bool timeAndAccessMovementDefinedInDevice,
            bool exclusiveTaskDevice,
            int timezonePushDevices,
            bool fleetActive,
            string fleetURL,
            string fleetUsername,
            string fleetPassword,
            string fleetImei,
            int supremaTimezone,
            bool supremaSyncTime)
        {
            // Mirrors the argument list of addDevices after idDevice. A parameter added to one of
            // the two methods needs the same slot in the other.
            return dbDevices.changeDevices(idDevice, name, location, ethernet, password, ipAddress, port, portNumber,
                baundRate, type, enable, number, isGPRS, gprsPort, importFingerPrints, timerInterval, serialNumber, code,
                enrollNumber, versionFingerPrint, deviceTimeZone, communicationLogin, communicationPassword, importFaces,
                anvizMode, supremaMode, isTimeDevice, isAccessDevice, isAdms, importPalm, deleteMovimentsAfterImport,
                idCostCenter, idDevicesTypeBrand, idDevicesTypeModel, allMovsTimeAndAccess, valueAddInSummerTime,
                timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice, timezonePushDevices, fleetActive, fleetURL, fleetUsername, fleetPassword, fleetImei, supremaTimezone, supremaSyncTime);

        }

        /// <summary>
        /// Maps a device's machine number to its id string through dbDevices.
        /// </summary>
        public string getIdDeviceFromMachineNumber(int machineNumber)
        {
            return dbDevices.getIdDeviceFromMachineNumber(machineNumber);
        }


        /// <summary>
        /// Returns the stored IP address string for a device id.
        /// </summary>
        public string GetIpDeviceFromIdDevice(string idDevice)
        {
            return dbDevices.GetIpDeviceFromIdDevice(idDevice);

        }

        /// <summary>
        /// Forwards to dbDevices.delDevices, whose name is plural although a single id is passed.
        /// </summary>
        public int delDevice(string idDevice)
        {
            return dbDevices.delDevices(idDevice);

        }

        //******************** MOVIMENTOS
        public DataTable GetEmployeeExceptionFromDate(string idEmployee, DateTime date)
        {
            // Returns the employee's exceptions on one date as the first table.
            return dbMoviments.GetEmployeeExceptionFromDate(idEmployee, date)?.Tables[0];

        }
        /// <summary>
        /// Interval form of GetEmployeeExceptionFromDate, passing start and stop unchanged.
        /// </summary>
        public DataTable GetEmployeeExceptionFromDateInterval(string idEmployee, DateTime start, DateTime stop)
        {
            return dbMoviments.GetEmployeeExceptionFromDateInterval(idEmployee, start, stop)?.Tables[0];

        }
        /// <summary>
        /// Returns exceptions not yet treated for the given user's scope, as the first table.
        /// </summary>
        public DataTable GetNotTratedExceptions(string idUser)
        {
            return dbMoviments.GetNotTratedExceptions(idUser)?.Tables[0];

        }
        /// <summary>
        /// Same as GetNotTratedExceptions, with further name, department and date-range filters
        /// passed through.
        /// </summary>
        public DataTable GetNotTratedShowExceptions(string idUser, string emplName, string department, DateTime start, DateTime stop)
        {
            return dbMoviments.GetNotTratedShowExceptions(idUser, emplName, department, start, stop)?.Tables[0];

        }
        /// <summary>
        /// Creates an exception here with exceptionType as a string, while changeException takes it
        /// as an int.
        /// </summary>
        public string addException(DateTime date, string idEmployee, string idMoviment, string exceptionType, int priority, string description)
        {
            return dbMoviments.addException(date, idEmployee, idMoviment, exceptionType, priority, description);

        }
        /// <summary>
        /// Rewrites an exception in full, including its treated and ignored flags.
        /// setExceptionTrated and setExceptionIgnored change one flag each.
        /// </summary>
        public int changeException(string idException, DateTime date, string idEmployee, string idMoviment, int exceptionType,
            int priority, string description, bool trated, bool ignored)
        {
            return dbMoviments.changeException(idException, date, idEmployee, idMoviment, exceptionType, priority, description, trated, ignored);

        }
        /// <summary>
        /// Sets only the treated flag of one exception.
        /// </summary>
        public int setExceptionTrated(string idException, bool trated)
        {
            return dbMoviments.setExceptionTrated(idException, trated);

        }
        /// <summary>
        /// Sets only the ignored flag of one exception.
        /// </summary>
        public int setExceptionIgnored(string idException, bool ignored)
        {
            return dbMoviments.setExceptionIgnored(idException, ignored);

        }

        /// <summary>
        /// Forwards to dbEmployees.DelAbsencesFromDate, not to dbMoviments like the exception
        /// methods around it.
        /// </summary>
        public int delEmployeeAbsencesFromDate(string idEmployee, DateTime date)
        {
            return dbEmployees.DelAbsencesFromDate(idEmployee, date);

        }

        /// <summary>
        /// Deletes the absence relation rows of an employee from the given date, through
        /// dbEmployees.
        /// </summary>
        public int DelEmployeeAbsencesRelationFromDate(string idEmployee, DateTime date)
        {
            return dbEmployees.DelEmployeeAbsencesRelationFromDate(idEmployee, date);

        }

        /// <summary>
        /// Returns up to numbMovs movements after the given date and time as the first table. The
        /// count is passed on without checks.
        /// </summary>
        public DataTable GetNextMovimentFromDateTime(int numbMovs, string idEmployee, DateTime date)
        {
            return dbMoviments.GetNextMovimentFromDateTime(numbMovs, idEmployee, date)?.Tables[0];

        }

        /// <summary>
        /// Short overload: sends an empty string and false after insertType, so those two callee
        /// options cannot be set from here.
        /// </summary>
        public string addMoviment(DateTime date, string idEmp, string movType, string device, string photo, string idUser,
            string just, string workCode, bool approved, bool isTimeMoviment, bool isAccessMoviment, bool approvedBySuperior,
            int insertType)
        {
            return dbMoviments.addMoviment(date, idEmp, movType, device, photo, idUser, just, workCode, approved,
                isTimeMoviment, isAccessMoviment, approvedBySuperior, insertType, "", false);

        }
        /// <summary>
        /// Overload with latitude and longitude. It defaults approvedBySuperior to true and
        /// insertType to 0, and always adds false as the callee's last argument.
        /// </summary>
        public string addMoviment(DateTime date, string idEmp, string movimentType, string device, string photo, string idUser,
           string just, string workCode, string latitude, string longitude, bool approved, bool isTimeMoviment, bool isAccessMoviment,
           bool approvedBySuperior = true, int insertType = 0, bool manualyClassified = false, string idZones = "")
        {
            return dbMoviments.addMoviment(date, idEmp, movimentType, device, photo, idUser, just, workCode,
                latitude, longitude, approved, isTimeMoviment, isAccessMoviment, approvedBySuperior, insertType, manualyClassified, idZones, false);

        }


        /// <summary>
        /// Returns the movement count straight from dbMoviments.
        /// </summary>
        public int getMovimentsCount()
        {
            return dbMoviments.getMovimentsCount();
        }

        /// <summary>
        /// Fixes the two flags after approved to true and false, and passes six empty strings and
        /// false for the callee's remaining parameters.
        /// </summary>
        public string addMovimentFromTimeTrackMobile(DateTime date, string idEmp, string movimentType, string device, string photo, string idUser,
            string just, string workCode, string latitude, string longitude, bool approved, bool approvedBySuperior)
        {
            return dbMoviments.addMovimentFromTimeTrackMobile(date, idEmp, movimentType, device, photo, idUser,
                just, workCode, latitude, longitude, approved, true, false, approvedBySuperior, "", "", "", "", "", "", false);

        }
        /// <summary>
        /// Sets or clears the ignored flag of one movement.
        /// </summary>
        public int setMovimentIgnored(string idMoviment, bool ignored)
        {
            return dbMoviments.setMovimentIgnored(idMoviment, ignored);

        }

        /// <summary>
        /// Changes only the movement type. The overload below also sets the time, access, break and
        /// zone fields.
        /// </summary>
        public int updateMovimentType(string idMoviment, string idMovimentType)
        {
            return dbMoviments.updateMovimentType(idMoviment, idMovimentType);

        }

        /// <summary>
        /// Changes the type and the manually-classified flag together in one call.
        /// </summary>
        public int updateMovimentTypeAndManualyClassified(string idMoviment, string idMovimentType, bool manualyClassified)
        {
            return dbMoviments.updateMovimentTypeAndManualyClassified(idMoviment, idMovimentType, manualyClassified);

        }

        /// <summary>
        /// Changes the type and work code of one movement together.
        /// </summary>
        public int updateMovimentTypeAndWorkCode(string idMoviment, string idMovimentType, string workCode)
        {
            return dbMoviments.updateMovimentTypeAndWorkCode(idMoviment, idMovimentType, workCode);
        }


        /// <summary>
        /// Full reclassification of a movement: type, time and access flags, break-time exclusion
        /// and zones in a single call.
        /// </summary>
        public int updateMovimentType(string idMoviment, string idMovimentType, bool isTimeMoviment, bool isAccessMoviment, bool ignoreToBreakTime, string idZones)
        {
            return dbMoviments.updateMovimentType(idMoviment, idMovimentType, isTimeMoviment, isAccessMoviment, ignoreToBreakTime, idZones);

        }
        /// <summary>
        /// Same as the full updateMovimentType, but leaves the movement type alone.
        /// </summary>
        public int updateTimeAccessMoviment(string idMoviment, bool isTimeMoviment, bool isAccessMoviment, bool ignoreToBreakTime, string idZones)
        {
            return dbMoviments.updateTimeAccessMoviment(idMoviment, isTimeMoviment, isAccessMoviment, ignoreToBreakTime, idZones);

        }

        /// <summary>
        /// Sets the approved flag of one movement.
        /// </summary>
        public int updateMovimentApproved(string idMoviment, bool approved)
        {
            return dbMoviments.updateMovimentApproved(idMoviment, approved);

        }

        /// <summary>
        /// Changes both the type and the date of one movement.
        /// </summary>
        public int updateMovimentTypeAndDate(string idMoviment, string idMovimentType, DateTime date)
        {
            return dbMoviments.updateMovimentTypeAndDate(idMoviment, idMovimentType, date);

        }

        /// <summary>
        /// Takes no value, unlike updateManualyClassifiedValue below, which passes an explicit
        /// bool.
        /// </summary>
        public int updateManualyClassified(string idMoviment)
        {
            return dbMoviments.updateManualyClassified(idMoviment);

        }
        /// <summary>
        /// Updates the insert type, the time and access flags, and the movement type together.
        /// </summary>
        public int updateMovimentInsertType(string idMoviment, int insertType, bool isTimeMoviment, bool isAccessMoviment, string movimentType)
        {
            return dbMoviments.updateMovimentInsertType(idMoviment, insertType, isTimeMoviment, isAccessMoviment, movimentType);
        }

        /// <summary>
        /// Sets the manually-classified flag to the given value.
        /// </summary>
        public int updateManualyClassifiedValue(string idMoviment, bool value)
        {
            return dbMoviments.updateManualyClassifiedValue(idMoviment, value);

        }

        /// <summary>
        /// Replaces only the work code of one movement.
        /// </summary>
        public int updateMovimentWorkCode(string idMoviment, string workCode)
        {
            return dbMoviments.updateMovimentWorkCode(idMoviment, workCode);

        }

        /// <summary>
        /// Looks up the employee's movement on a date from a specific device, as the first table.
        /// </summary>
        public DataTable GetMovimentFromDevice(string idEmployee, DateTime date, string device)
        {
            return dbMoviments.GetMovimentFromDevice(idEmployee, date, device)?.Tables[0];

        }

        /// <summary>
        /// Returns the callee's DataTable directly, with no first-table unwrapping, unlike
        /// GetMovimentInDB below.
        /// </summary>
        public DataTable GetMoviment(string idEmployee, DateTime date)
        {
            return dbMoviments.GetMoviment(idEmployee, date);

        }

        /// <summary>
        /// Same inputs as GetMoviment, but dbMoviments returns a DataSet here and only its first
        /// table is given back.
        /// </summary>
        public DataTable GetMovimentInDB(string idEmployee, DateTime date)
        {
            return dbMoviments.GetMovimentInDB(idEmployee, date)?.Tables[0];

        }

        /// <summary>
        /// Returns the employee's movement log rows in the interval as the first table.
        /// </summary>
        public DataTable GetLastEmployeeMovimentsLogsFrominterval(string idEmployee, DateTime start, DateTime end)
        {
            return dbMoviments.GetLastEmployeeMovimentsLogsFrominterval(idEmployee, start, end)?.Tables[0];
        }

        /// <summary>
        /// Fetches the employee's last movement on or before the date, as the first table.
        /// </summary>
        public DataTable GetLastMovimentFromDate(string idEmployee, DateTime date)
        {
            return dbMoviments.GetLastMovimentFromDate(idEmployee, date)?.Tables[0];

        }
        /// <summary>
        /// Like GetLastMovimentFromDate, but restricted to idMovimentType.
        /// </summary>
        public DataTable GetLastMovimentFromDateFiltredByMovimentType(string idEmployee, DateTime date, string idMovimentType)
        {
            return dbMoviments.GetLastMovimentFromDateFiltredByMovimentType(idEmployee, date, idMovimentType)?.Tables[0];

        }
        /// <summary>
        /// Returns up to numbMovs earlier time movements from the given moment.
        /// </summary>
        public DataTable GetLastTimeMovimentFromDateTime(int numbMovs, string idEmployee, DateTime date)
        {
            return dbMoviments.GetLastTimeMovimentFromDateTime(numbMovs, idEmployee, date)?.Tables[0];

        }

        /// <summary>
        /// Unlike GetLastTimeMovimentFromDateTime, the callee already returns a DataTable, which is
        /// passed back as is.
        /// </summary>
        public DataTable GetLastMovimentFromDateTime(int numbMovs, string idEmployee, DateTime date)
        {
            return dbMoviments.GetLastMovimentFromDateTime(numbMovs, idEmployee, date);

        }



        /// <summary>
        /// Interval form with a numbMovs limit. The DataTable comes back from dbMoviments without
        /// unwrapping.
        /// </summary>
        public DataTable GetLastTimeMovementFromInterval(int numbMovs, string idEmployee, DateTime startDate, DateTime endDate)
        {
            return dbMoviments.GetLastTimeMovementFromInterval(numbMovs, idEmployee, startDate, endDate);

        }

        /// <summary>
        /// Variant of GetLastMovimentFromDateTime served by a separate dbMoviments query, returned
        /// as the first table.
        /// </summary>
        public DataTable GetLastMovimentFromDateTimeExteriorWork(int numbMovs, string idEmployee, DateTime date)
        {
            return dbMoviments.GetLastMovimentFromDateTimeExteriorWork(numbMovs, idEmployee, date)?.Tables[0];

        }

        /// <summary>
        /// Same shape as GetLastMovimentFromDateTime, but it reads movement logs.
        /// </summary>
        public DataTable GetLastMovimentLogFromDateTime(int numbMovs, string idEmployee, DateTime date)
        {
            return dbMoviments.GetLastMovimentLogFromDateTime(numbMovs, idEmployee, date)?.Tables[0];

        }

        /// <summary>
        /// Returns the employee's last numberOfMovs movements with no date bound.
        /// </summary>
        public DataTable GetLastEmployeeMoviments(string idEmployee, int numberOfMovs)
        {
            return dbMoviments.GetLastEmployeeMoviments(idEmployee, numberOfMovs)?.Tables[0];

        }

        /// <summary>
        /// Returns one last movement per employee for the date, as the first table.
        /// </summary>
        public DataTable GetLastMovimentFromEachEmployee(DateTime date)
        {
            return dbMoviments.GetLastMovimentFromEachEmployee(date)?.Tables[0];

        }
        /// <summary>
        /// Sends false, 0 and an empty string in the callee's extra slots. Only idDevices is
        /// exposed here, and it defaults to empty.
        /// </summary>
        public DataTable GetLastMoviments(int numberOfMovs, string idUser, DateTime startDate, DateTime endDate, string idDevices = "")
        {
            return dbMoviments.GetLastMoviments(numberOfMovs, idUser, startDate, endDate, false, 0, idDevices, "")?.Tables[0];

        }
        /// <summary>
        /// Returns the last numberOfMovs task movements for the user's scope.
        /// </summary>
        public DataTable GetLastMovimentsTasks(int numberOfMovs, string idUser)
        {
            return dbMoviments.GetLastMovimentsTasks(numberOfMovs, idUser)?.Tables[0];

        }

        /// <summary>
        /// onlyApproved defaults to true, so callers must pass false to see movements that are not
        /// approved.
        /// </summary>
        public DataTable GetLastEmployeeMovimentsFrominterval(string idEmployee, DateTime start, DateTime end, bool onlyApproved = true)
        {
            return dbMoviments.GetLastEmployeeMovimentsFrominterval(idEmployee, start, end, onlyApproved)?.Tables[0];

        }
        /// <summary>
        /// Selects movements by creation date rather than movement date, returned as the first
        /// table.
        /// </summary>
        public DataTable GetLastEmployeeMovimentsFromCreatedAt(string idEmployee, DateTime date)
        {
            return dbMoviments.GetLastEmployeeMovimentsFromCreatedAt(idEmployee, date)?.Tables[0];

        }
        /// <summary>
        /// Counterpart of GetLastEmployeeMovimentsFrominterval without the onlyApproved option.
        /// </summary>
        public DataTable GetAllLastEmployeeMovimentsFrominterval(string idEmployee, DateTime start, DateTime end)
        {
            return dbMoviments.GetAllLastEmployeeMovimentsFrominterval(idEmployee, start, end)?.Tables[0];

        }

        /// <summary>
        /// listIdEmployees defaults to an empty string and is passed through together with
        /// idEmployee.
        /// </summary>
        public DataTable GetLastEmployeeMovimentsFromintervalToApprove(string idEmployee, DateTime start, DateTime end, string listIdEmployees = "")
        {
            return dbMoviments.GetLastEmployeeMovimentsFromintervalToApprove(idEmployee, start, end, listIdEmployees)?.Tables[0];

        }

        /// <summary>
        /// accessMoviments defaults to false and is forwarded to dbMoviments as given.
        /// </summary>
        public DataTable GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(string idEmployee, DateTime start, DateTime end, bool accessMoviments = false)
        {
            return dbMoviments.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployee, start, end, accessMoviments)?.Tables[0];

        }
        /// <summary>
        /// Returns the employee's work-code movements in the interval as the first table.
        /// </summary>
        public DataTable GetLastEmployeeMovimentsWorkCodeFrominterval(string idEmployee, DateTime start, DateTime end)
        {
            return dbMoviments.GetLastEmployeeMovimentsWorkCodeFrominterval(idEmployee, start, end)?.Tables[0];

        }




        /// <summary>
        /// Filters the employee's interval movements by one work code.
        /// </summary>
        public DataTable GetLastEmployeeMovimentsFromintervalWithWorkCode(string idEmployee, DateTime start, DateTime end, string code)
        {
            return dbMoviments.GetLastEmployeeMovimentsFromintervalWithWorkCode(idEmployee, start, end, code)?.Tables[0];

        }

        /// <summary>
        /// Finds employees that have movements with the given work code in the range.
        /// </summary>
        public DataTable GetEmployeeWithWorkCode(string code, DateTime start, DateTime end)
        {
            return dbMoviments.GetEmployeeWithWorkCode(code, start, end)?.Tables[0];

        }
        /// <summary>
        /// Returns all of the employee's movements in the interval as the first table.
        /// </summary>
        public DataTable GetEmployeeAllMovimentsFrominterval(string idEmployee, DateTime start, DateTime end)
        {
            return dbMoviments.GetEmployeeAllMovimentsFrominterval(idEmployee, start, end)?.Tables[0];

        }

        /// <summary>
        /// Takes a list of employee ids as one string. The DataTable is returned without
        /// unwrapping.
        /// </summary>
        public DataTable GetAccessMovimentsFrominterval(string listIdEmployees, DateTime start, DateTime end)
        {
            return dbMoviments.GetAccessMovimentsFrominterval(listIdEmployees, start, end);
        }

        /// <summary>
        /// Same list-string input as GetAccessMovimentsFrominterval, covering all movement kinds.
        /// </summary>
        public DataTable GetEmployeeAllMovimentsByListIdEmployeesAndInterval(string listIdEmployees, DateTime start, DateTime end)
        {
            return dbMoviments.GetEmployeeAllMovimentsByListIdEmployeesAndInterval(listIdEmployees, start, end);
        }

        /// <summary>
        /// Returns movements recorded by one device in the range.
        /// </summary>
        public DataTable GetMovimentsByIdDeviceAndDate(string idDevice, DateTime start, DateTime end)
        {
            return dbMoviments.GetMovimentsByIdDeviceAndDate(idDevice, start, end)?.Tables[0];

        }

        /// <summary>
        /// Selects movements by a single department id.
        /// </summary>
        public DataTable GetMovimentsFromIntervalByDep(string idDep, DateTime start, DateTime end)
        {
            return dbMoviments.GetMovimentsFromIntervalByDep(idDep, start, end)?.Tables[0];

        }

        /// <summary>
        /// List form of GetMovimentsFromIntervalByDep, forwarding the List&lt;string&gt; unchanged.
        /// </summary>
        public DataTable GetMovimentsFromIntervalByDepList(List<string> idDep, DateTime start, DateTime end)
        {
            return dbMoviments.GetMovimentsFromIntervalByDepList(idDep, start, end)?.Tables[0];

        }
        /// <summary>
        /// Forwards to dbMoviments.GetMovimentsFromIntervalByEmpl, whose name differs from this
        /// wrapper's.
        /// </summary>
        public DataTable GetMovimentsFromIntervalByEmp(List<string> idEmpl, DateTime start, DateTime end)
        {
            return dbMoviments.GetMovimentsFromIntervalByEmpl(idEmpl, start, end)?.Tables[0];

        }

        //dados de obra

        public DataTable getAllConstructions(bool active)
        {
            // Lists constructions filtered by the active flag, as the first table.
            return dbConstructions.GetAllConstructions(active)?.Tables[0];

        }

        /// <summary>
        /// Searches constructions by name and active flag.
        /// </summary>
        public DataTable getConstructionsName(string name, bool active)
        {
            return dbConstructions.GetConstructionsName(name, active)?.Tables[0];

        }

        /// <summary>
        /// Fetches one construction by id as the first table.
        /// </summary>
        public DataTable getConstructionsByID(string id)
        {
            return dbConstructions.GetConstructionsByID(id)?.Tables[0];

        }

        /// <summary>
        /// Closes a construction by id, returning the int from dbConstructions.
        /// </summary>
        public int closeConstruction(string idConstruction)
        {
            return dbConstructions.closeConstruction(idConstruction);

        }

        /// <summary>
        /// Stores a movement log with the date and its day, month and year as separate ints.
        /// Nothing here checks that they agree.
        /// </summary>
        public int AddMovimentsLogs(string idEmployee, DateTime date, int day, int month, int year, int accessMethod, string idDevice)
        {
            return dbMoviments.AddMovimentsLogs(idEmployee, date, day, month, year, accessMethod, idDevice);
        }

        /// <summary>
        /// Returns the employee's movement log for the date as the first table.
        /// </summary>
        public DataTable GetMovimentLog(string idEmployee, DateTime date)
        {
            return dbMoviments.GetMovimentLog(idEmployee, date)?.Tables[0];

        }
        /// <summary>
        /// Forwards to dbMoviments.GetMovimentsTypeToMobile, so the types returned are those of
        /// that query.
        /// </summary>
        public DataTable GetMovimentsType()
        {
            return dbMoviments.GetMovimentsTypeToMobile()?.Tables[0];

        }

        /// <summary>
        /// Returns the last movement log row of one device.
        /// </summary>
        public DataTable GetDeviceLastMovimentLog(string idDevice)
        {
            return dbMoviments.GetDeviceLastMovimentLog(idDevice)?.Tables[0];

        }

        /// <summary>
        /// Returns the last movement of one device, as opposed to its log row in
        /// GetDeviceLastMovimentLog.
        /// </summary>
        public DataTable GetDeviceLastMoviment(string idDevice)
        {
            return dbMoviments.GetDeviceLastMoviment(idDevice)?.Tables[0];

        }

        /// <summary>
        /// Forwards to the callee spelled GetEmployeeALLMovimentsLogsFrominterval and unwraps the
        /// first table.
        /// </summary>
        public DataTable GetEmployeeAllMovimentsLogsFrominterval(string idEmployee, DateTime start, DateTime end)
        {
            return dbMoviments.GetEmployeeALLMovimentsLogsFrominterval(idEmployee, start, end)?.Tables[0];

        }

        //serviço de escala
        public DataTable GetScaleServiceSkills(string idScaleServices)
        {
            // Returns the skills of a scale service straight from dbEmployees as a DataTable.
            return dbEmployees.GetScaleServiceSkills(idScaleServices);
        }
        /// <summary>
        /// Removes every skill of a scale service. Combined with AddScaleServiceSkills, this lets a
        /// caller clear and then re-add the full set.
        /// </summary>
        public int DelAllScaleServiceSkills(string idScaleServices)
        {
            return dbEmployees.DelAllScaleServiceSkills(idScaleServices);
        }
        /// <summary>
        /// Adds one skill per call, so a list of skills needs one call per item.
        /// </summary>
        public int AddScaleServiceSkills(string idScaleServices, string skill)
        {
            return dbEmployees.AddScaleServiceSkills(idScaleServices, skill);
        }
        /// <summary>
        /// Removes every schedule linked to the scale service through dbEmployees.
        /// </summary>
        public int DelAllScaleServiceSchedules(string idScaleServices)
        {
            return dbEmployees.DelAllScaleServiceSchedules(idScaleServices);
        }
    }
}
