-- The database of the time-and-attendance system: the tables and columns that its data access uses.
-- Plain DDL that SQL Server and the SQLite stand-in both take. Ids are GUID text, dates are datetime, flags are bit;
-- rows are deleted softly by setting deletedAt.

-- ==================== Employees, departments, hours bank ====================

CREATE TABLE Department (idDepartment nvarchar(50) NOT NULL PRIMARY KEY, name nvarchar(200), deletedAt datetime);

CREATE TABLE Employees (idEmployees nvarchar(50) NOT NULL PRIMARY KEY, number int, name nvarchar(200), gender int, dateBirth nvarchar(200),
    auxiliar nvarchar(10), idDepartment nvarchar(50), idProfile nvarchar(50), idSuperior nvarchar(50), idAcademicDegree nvarchar(50),
    fiscalNumber nvarchar(50), identityTicket nvarchar(50), identityTicketDate nvarchar(200), identityTicketCity nvarchar(100), nationality nvarchar(100),
    address nvarchar(300), postalCode nvarchar(20), city nvarchar(100), personalHousePhone nvarchar(50), personalMobilePhone nvarchar(50),
    personalEmail nvarchar(200), companyEmail nvarchar(200), photo image, enable bit, socialSecurity nvarchar(50), minWeekHours datetime,
    rhEmployeeNumber nvarchar(50), maritalStatus int, removeLunchHour int, removeLunchHourWithoutMoviments int, ignoreHolidays bit,
    ignoreExtraHours bit, differentParameters bit, hoursPackage bit, differentPackageHoursConfigurations bit, typeOfApproval int,
    password nvarchar(100), deviceName nvarchar(100), devicePrivilege int, hasAccess bit, professionalSituation nvarchar(100),
    numberProfessionalSituation nvarchar(50), joinDate nvarchar(200), publicFunctionJoinDate nvarchar(200), humanResourcesArea nvarchar(100),
    companyMobilePhone nvarchar(50), differentTypeExtraHours bit, allowAllZones bit, idCountry nvarchar(50), workCity nvarchar(50), deviceNumber int,
    updatedAt datetime, deletedAt datetime);

CREATE TABLE EmployeesParameters (idEmployeesParameters nvarchar(50) NOT NULL PRIMARY KEY, idEmployees nvarchar(50), name nvarchar(100),
    value nvarchar(500), createdAt datetime, deletedAt datetime);

CREATE TABLE EmployeesPackageHours (idEmployeesPackageHours nvarchar(50) NOT NULL PRIMARY KEY, idEmployees nvarchar(50), name nvarchar(100),
    value nvarchar(500), createdAt datetime, deletedAt datetime);

CREATE TABLE EmployeesAutomaticInsOuts (idEmployeesAutomaticInsOuts nvarchar(50) NOT NULL PRIMARY KEY, idEmployee nvarchar(50), beginDate datetime,
    endDate datetime, lastRun datetime, daysToRepeat nvarchar(20), onlyAddIfHaveMovements bit, accordingToSchedule bit, time nvarchar(20),
    movimentType nvarchar(50), updatedAt datetime, deletedAt datetime);

CREATE TABLE RfidCards (idRfidCards nvarchar(50) NOT NULL PRIMARY KEY, number int, active bit, deletedAt datetime);

CREATE TABLE HoursPackageResume (idHoursPackageResume nvarchar(50) NOT NULL PRIMARY KEY, idEmployees nvarchar(50), date datetime, minutes int,
    minutesManual int, approved bit, idType nvarchar(50), justified bit, locked bit, createdAt datetime, updatedAt datetime, deletedAt datetime);

CREATE TABLE HoursPackage (idHoursPackage nvarchar(50) NOT NULL PRIMARY KEY, idEmployees nvarchar(50), month int, year int, balance int,
    createdAt datetime, updatedAt datetime, deletedAt datetime);

CREATE TABLE HoursPackageManualAdjustments (idHoursPackageManualAdjustments nvarchar(50) NOT NULL PRIMARY KEY, idEmployees nvarchar(50), date datetime,
    balance int, deletedAt datetime);

CREATE TABLE HoursPackageReasonsConfigurations (idHoursPackageReasonsConfigurations nvarchar(50) NOT NULL PRIMARY KEY, idReasons nvarchar(50),
    numberMinutes int, deletedAt datetime);

CREATE TABLE HoursPackageRealTime (idHoursPackageRealTime nvarchar(50) NOT NULL PRIMARY KEY, idEmployees nvarchar(50), idType nvarchar(50), date datetime,
    minutes int, createdAt datetime, updatedAt datetime, deletedAt datetime);

CREATE TABLE HoursPackageRealTimeResume (idHoursPackageRealTimeResume nvarchar(50) NOT NULL PRIMARY KEY, idEmployees nvarchar(50), idType nvarchar(50),
    minutes int, date datetime, createdAt datetime, updatedAt datetime, deletedAt datetime);


-- ==================== Schedules and work resume ====================

CREATE TABLE WorkResume (idWorkResume nvarchar(50) NOT NULL PRIMARY KEY, idEmployee nvarchar(50), idWorkInformation nvarchar(50), date datetime,
    day int, month int, year int, expectedBreakHours datetime, breakHours datetime, absenceHours int, absenceMinutes int, removeBreakHour bit,
    closed bit, closedToEmployees bit, deletedAt datetime, idSchedule nvarchar(50), onAbsences bit, onVacancies bit, changedSchedule bit, isento bit,
    expectedWorkHours datetime, efectiveWorkHours datetime, extraHours datetime, comments nvarchar(1000), resumeInfo nvarchar(4000), late bit, fault bit,
    lateTime datetime, existExceptions bit, extraHoursAproved bit, fundament nvarchar(1000), validationObs nvarchar(1000), fullEfectiveWorkHours datetime,
    hoursPackageTime datetime, m1 datetime, m2 datetime, m3 datetime, m4 datetime, m5 datetime, m6 datetime, m7 datetime, m8 datetime, m9 datetime,
    m10 datetime, extraDiurnal datetime, extraStart datetime, extraEnd datetime, extraNight datetime, extraNightStart datetime, extraNightEnd datetime,
    weeklyComplementaryBreakUntil8h datetime, weeklyComplementaryBreakAfter8h datetime, holidayUntil8h datetime, holidayAfter8h datetime,
    compensatoryBreak datetime, weeklyRequiredBreakUntil8h datetime, weeklyRequiredBreakAfter8h datetime, meal int, compensatoryBreakSeconds int,
    isPackageHoursDay bit, hasExceptions bit, extraHoursToDisplay nvarchar(50), textColor nvarchar(50), backColor nvarchar(50),
    absenceDescription nvarchar(4000), absenceDescriptionDetails nvarchar(4000), absenceDescriptionCode nvarchar(4000), absenceDescriptionOnlyName nvarchar(4000),
    startOfDay datetime, endOfDay datetime, nightWork datetime, extraHoursManual bit, extraHoursManualValue datetime, hasMovementsToApprove bit,
    hasAbsencesToApprove bit, hasVacationsToApprove bit, hasHoursPackageToApprove bit, isHoliday bit, driveHour bit);

CREATE TABLE WorkResumeExtraHours (idWorkResumeExtraHours nvarchar(50) NOT NULL PRIMARY KEY, idWorkResume nvarchar(50), extraHours datetime,
    extraStart datetime, extraEnd datetime, extraHoursApproved bit, compensation bit, fundament nvarchar(1000), validationObs nvarchar(1000), deletedAt datetime);

CREATE TABLE ExtraHours (idExtraHours nvarchar(50) NOT NULL PRIMARY KEY, idEmployees nvarchar(50), date datetime, quantity float, idTypeExtraHours nvarchar(50),
    idTypeExtraHoursByCountry nvarchar(50), dateOfProccess datetime, deletedAt datetime);

CREATE TABLE TypeExtraHours (idTypeExtraHours nvarchar(50) NOT NULL PRIMARY KEY, factor float, numberHours int, deletedAt datetime);

CREATE TABLE TypeExtraHoursByCountry (idTypeExtraHoursByCountry nvarchar(50) NOT NULL PRIMARY KEY, idTypeExtraHours nvarchar(50), idCountry nvarchar(50),
    factor float, numberHours int, deletedAt datetime);

CREATE TABLE EmployeesTypeExtraHours (idEmployeesTypeExtraHours nvarchar(50) NOT NULL PRIMARY KEY, idEmployees nvarchar(50), idTypeExtraHours nvarchar(50),
    factor float, numberHours int, deletedAt datetime);

CREATE TABLE Schedules (idSchedules nvarchar(50) NOT NULL PRIMARY KEY, name nvarchar(200), code nvarchar(50), abbreviation nvarchar(20), color nvarchar(50),
    textColor nvarchar(50), minWorkHours datetime, entryHour datetime, exitHour datetime, startEntryHour datetime, stopEntryHour datetime,
    startExitHour datetime, stopExitHour datetime, isento bit, weekSchedule bit, ignoreBreakHours bit, minWeekWorkHours datetime, hourToChangeDay datetime,
    startPreviousDay bit, isentoBreakTime datetime, fixed1 bit, fixedStart1 datetime, fixedStop1 datetime, fixed2 bit, fixedStart2 datetime,
    fixedStop2 datetime, notDiscountBreakIfWorkLessThan datetime, availableToAllDepartments bit, enabled bit, weeklyComplementaryBreak bit,
    weeklyRequiredBreak bit, toleranceWeekIsento datetime, monthIsento bit, minMonthWorkHours datetime, toleranceMonthIsento datetime,
    countAsNightHours bit, deletedAt datetime);

CREATE TABLE Breaks (idBreaks nvarchar(50) NOT NULL PRIMARY KEY, idSchedules nvarchar(50), duration datetime, exitHour datetime, entryHour datetime,
    startEntryHour datetime, stopEntryHour datetime, startExitHour datetime, stopExitHour datetime, countToRemoveLunchHour bit, proccessTimeAndMovs bit,
    deletedAt datetime);

CREATE TABLE MonthSchedule (idMonthSchedule nvarchar(50) NOT NULL PRIMARY KEY, idProfile nvarchar(50), year int, month int, deletedAt datetime);

CREATE TABLE MonthScheduleDays (idMonthSchedule nvarchar(50) NOT NULL, day int NOT NULL, idSchedule nvarchar(50), PRIMARY KEY (idMonthSchedule, day));

CREATE TABLE SchedulesChanges (idSchedulesChanges nvarchar(50) NOT NULL PRIMARY KEY, idEmployee nvarchar(50), day int, month int, year int,
    idScheduleBefore nvarchar(50), idScheduleAfter nvarchar(50), deletedAt datetime);

CREATE TABLE ScheduleSequence (idScheduleSequence nvarchar(50) NOT NULL PRIMARY KEY, code nvarchar(50), name nvarchar(200), numberDays float, enable bit,
    deletedAt datetime);

CREATE TABLE SSElement (idSSElement nvarchar(50) NOT NULL PRIMARY KEY, idScheduleSequence nvarchar(50), number int, idSchedule nvarchar(50), deletedAt datetime);

CREATE TABLE ScaleServiceSchedules (idScaleServiceSchedules nvarchar(50) NOT NULL PRIMARY KEY, idScaleServices nvarchar(50), idEmployees nvarchar(50),
    date datetime, idSchedules nvarchar(50), deletedAt datetime);

CREATE TABLE ScaleServiceSkills (idScaleServiceSkills nvarchar(50) NOT NULL PRIMARY KEY, idScaleServices nvarchar(50), skill nvarchar(200), deletedAt datetime);

CREATE TABLE SchoolSchedules (idSchoolSchedules nvarchar(50) NOT NULL PRIMARY KEY, startTime nvarchar(8), endTime nvarchar(8), deletedAt datetime);

CREATE TABLE SchoolSchedulesScales (idSchoolSchedulesScales nvarchar(50) NOT NULL PRIMARY KEY, name nvarchar(200), mondaySchoolSchedules nvarchar(1000),
    tuesdaySchoolSchedules nvarchar(1000), wednesdaySchoolSchedules nvarchar(1000), thursdaySchoolSchedules nvarchar(1000),
    fridaySchoolSchedules nvarchar(1000), saturdaySchoolSchedules nvarchar(1000), sundaySchoolSchedules nvarchar(1000), deletedAt datetime);

CREATE TABLE EmployeesSchoolSchedulesScales (idEmployeesSchoolSchedulesScales nvarchar(50) NOT NULL PRIMARY KEY, idEmployees nvarchar(50),
    idSchoolSchedulesScales nvarchar(50), startDate datetime, endDate datetime, deletedAt datetime);


-- ==================== Movements, devices, constructions, zones, tasks, statistics ====================

CREATE TABLE Moviments (idMoviments nvarchar(50) NOT NULL PRIMARY KEY, date datetime, justification nvarchar(1000), idEmployees nvarchar(50),
    movimentType nvarchar(50), device nvarchar(50), idUser nvarchar(50), workCode nvarchar(50), latitude nvarchar(50), longitude nvarchar(50),
    approved bit, approvedBySuperior bit, isTimeMoviment bit, isAccessMoviment bit, insertType int, manualyClassified bit, ignored bit,
    ignoreToBreakTime bit, idZones nvarchar(50), aprovmentLevel int, createdAt datetime, deletedAt datetime);

CREATE TABLE MovimentsType (idMovimentsType nvarchar(50) NOT NULL PRIMARY KEY, name nvarchar(200));

CREATE TABLE MovimentsLogs (idMovimentsLogs nvarchar(50) NOT NULL PRIMARY KEY, idEmployees nvarchar(50), date datetime, day int, month int, year int,
    accessMethod int, idDevice nvarchar(50), createdAt datetime);

CREATE TABLE Exceptions (idExceptions nvarchar(50) NOT NULL PRIMARY KEY, date datetime, idEmployees nvarchar(50), idMoviments nvarchar(50),
    exceptionType nvarchar(50), priority int, description nvarchar(500), trated bit, ignored bit, createdAt datetime, deletedAt datetime);

CREATE TABLE Zones (idZones nvarchar(50) NOT NULL PRIMARY KEY, name nvarchar(200), deletedAt datetime, startHour datetime, endHour datetime, active bit);

CREATE TABLE EmployeesZones (idEmployeesZones nvarchar(50) NOT NULL PRIMARY KEY, idEmployees nvarchar(50), idZones nvarchar(50), createdAt datetime, deletedAt datetime);

CREATE TABLE TaskManagement (idTaskManagement nvarchar(50) NOT NULL PRIMARY KEY, code nvarchar(50), name nvarchar(200), barcodeNumber nvarchar(50),
    idCostCenter nvarchar(50), taskManagementIndexType int, taskManagementIndexValue float, createdAt datetime, updatedAt datetime);

CREATE TABLE EmployeesTaskManagement (idEmployeesTaskManagement nvarchar(50) NOT NULL PRIMARY KEY, idEmployees nvarchar(50), idTaskManagement nvarchar(50),
    createdAt datetime, deletedAt datetime);

CREATE TABLE TeleworkPictures (idTeleworkPictures nvarchar(50) NOT NULL PRIMARY KEY, idEmployees nvarchar(50), date datetime, imageName nvarchar(300),
    imageBytes image, type int, idMoviments nvarchar(50), createdAt datetime, deletedAt datetime);

CREATE TABLE CommandsGRPS (idCommandsGRPS nvarchar(50) NOT NULL PRIMARY KEY, COMMAND nvarchar(4000), STATE int, serialNumber nvarchar(100), createdAt datetime);

CREATE TABLE Commands (idCommands nvarchar(50) NOT NULL PRIMARY KEY, idDevice nvarchar(50), idTypeCommand nvarchar(50), parameters nvarchar(4000),
    idUser nvarchar(50), description nvarchar(500), state int, createdAt datetime);

CREATE TABLE Visitors (idVisitors nvarchar(50) NOT NULL PRIMARY KEY, number int, name nvarchar(200), email nvarchar(200), phone nvarchar(50), cellphone nvarchar(50));

CREATE TABLE VisitorsNotification (idVisitorsNotification nvarchar(50) NOT NULL PRIMARY KEY, idVisitors nvarchar(50), idEmployees nvarchar(50),
    notify bit, dateNotify datetime, updatedAt datetime);

CREATE TABLE EmployeesRfidCards (idEmployeesRfidCards nvarchar(50) NOT NULL PRIMARY KEY, idEmployees nvarchar(50), idRfidCards nvarchar(50), createdAt datetime, deletedAt datetime);

CREATE TABLE EmployeesFingerPrint (idEmployeesFingerPrint nvarchar(50) NOT NULL PRIMARY KEY, idEmployees nvarchar(50), idFingerPrint nvarchar(50), createdAt datetime, deletedAt datetime);

CREATE TABLE EmployeesFace (idEmployeesFace nvarchar(50) NOT NULL PRIMARY KEY, idEmployees nvarchar(50), idFace nvarchar(50), createdAt datetime, deletedAt datetime);

CREATE TABLE EmployeesFaceVisibleLight (idEmployees nvarchar(50), deletedAt datetime);

CREATE TABLE EmployeesBioPhoto (idEmployees nvarchar(50), deletedAt datetime);

CREATE TABLE Palm (idEmployees nvarchar(50), deletedAt datetime);

CREATE TABLE Devices (idDevices nvarchar(50) NOT NULL PRIMARY KEY, name nvarchar(200), location nvarchar(200), ethernet bit, password nvarchar(100),
    ipAddress nvarchar(50), port int, portNumber int, baundRate int, type nvarchar(50), enable bit, number int, isGPRS bit, gprsPort int,
    importFingerPrints bit, timerInterval int, serialNumber nvarchar(100), code nvarchar(50), enrollNumber int, versionFingerPrint int,
    deviceTimeZone int, communicationLogin nvarchar(100), communicationPassword nvarchar(100), importFaces bit, anvizMode int, supremaMode int,
    isTimeDevice bit, isAccessDevice bit, isAdms bit, importPalm bit, deleteMovimentsAfterImport bit, idCostCenter nvarchar(50),
    idDevicesTypeBrand nvarchar(50), idDevicesTypeModel nvarchar(50), allMovsTimeAndAccess bit, valueAddInSummerTime int,
    timeAndAccessMovementDefinedInDevice bit, exclusiveTaskDevice bit, timezonePushDevices int, fleetActive bit, fleetURL nvarchar(500),
    fleetUsername nvarchar(100), fleetPassword nvarchar(100), fleetImei nvarchar(50), supremaTimezone int, supremaSyncTime bit,
    createdAt datetime, updatedAt datetime, deletedAt datetime);

CREATE TABLE UsersDevices (idUsers nvarchar(50), idDevices nvarchar(50), deletedAt datetime);

CREATE TABLE PcMovementsTemp (idPcMovementsTemp nvarchar(50) NOT NULL PRIMARY KEY, hora datetime, movementType int, idDevice nvarchar(50), enrollNumber int,
    obs nvarchar(1000), activeDirName nvarchar(200), imported bit, createdAt datetime);

CREATE TABLE Constructions (idConstructions nvarchar(50) NOT NULL PRIMARY KEY, name nvarchar(200), active bit, updatedAt datetime, deletedAt datetime);

CREATE TABLE Polygons (idPolygons nvarchar(50) NOT NULL PRIMARY KEY, idZones nvarchar(50), type nvarchar(50), radius nvarchar(50), deletedAt datetime);

CREATE TABLE PolygonsCoordinates (idPolygonsCoordinates nvarchar(50) NOT NULL PRIMARY KEY, idPolygons nvarchar(50), coordinates nvarchar(100), orderNumber int);

CREATE TABLE TaskManagementMoviments (idTaskManagementMoviments nvarchar(50) NOT NULL PRIMARY KEY, cardNumber nvarchar(50), taskNumber nvarchar(50),
    date datetime, ip nvarchar(50), state int, updatedAt datetime);

CREATE TABLE EmployeesTaskManagementIndex (idEmployeesTaskManagementIndex nvarchar(50) NOT NULL PRIMARY KEY, idEmployees nvarchar(50),
    idTaskManagement nvarchar(50), taskManagementIndexType int, taskManagementIndexValue float, deletedAt datetime);

CREATE TABLE TaskManagementProduction (idTaskManagementProduction nvarchar(50) NOT NULL PRIMARY KEY, idEmployees nvarchar(50), date datetime, average float);

CREATE TABLE TaskManagementEmployeesOrMachinesMovements (idTaskManagementEmployeesOrMachinesMovements nvarchar(50) NOT NULL PRIMARY KEY,
    idEmployees nvarchar(50), startDate datetime, endDate datetime, running bit, updatedAt datetime, deletedAt datetime);

CREATE TABLE [Statistics] (idStatistics nvarchar(50) NOT NULL PRIMARY KEY, date datetime, employeesIn nvarchar(4000), employeesLate nvarchar(4000),
    employeesLateOut nvarchar(4000), employeesOnBreak nvarchar(4000), employeesFaults nvarchar(4000), employeesVacancies nvarchar(4000),
    employeesAbsences nvarchar(4000), employeesExtraHours nvarchar(4000), connectedDevices nvarchar(4000), employeesOthers nvarchar(4000));


-- ==================== Absences, vacations, reasons, contingents, approvals, tracking, alerts, mailbox, audit ====================

CREATE TABLE Reasons (idReasons nvarchar(50) NOT NULL PRIMARY KEY, name nvarchar(200), backColor nvarchar(50), textColor nvarchar(50),
    countAbsenteeism bit, discountFromExpectedHours bit, countToEffectiveHours bit, discountFromCompensatoryBreak bit, isExported bit,
    backColorYellowExportGerhup bit, differentColorsWhenMovements bit, backColorWhenMovements nvarchar(50), textColorWhenMovements nvarchar(50),
    alertsWhenMovements bit, abbreviation nvarchar(20), mandatoryAddJustificationDocument bit, absenceTimeIsAddedToTheEffectiveHoursColumn bit,
    addAbsencesOnHolidaysIfHaveSchedule bit, countAsDayOff bit, code nvarchar(50), adjustFixedPeriod bit, separateFixedPeriod bit,
    discountFromVacations bit, discountFromVacationsNextYear bit, minDuration int, maxDuration int, minDurationMinutes int, maxDurationMinutes int,
    deleteVacationDay bit, needContingent bit, addToEffectiveHours bit, discountFromPackageHours bit, allSuperiorLevels bit,
    customApprovalLevels nvarchar(100), numberOfApprovalsRequired int, deletedAt datetime);

CREATE TABLE Absences (idAbsences nvarchar(50) NOT NULL PRIMARY KEY, startDate datetime, endDate datetime, numberDays float, reason nvarchar(50),
    comments nvarchar(1000), justify nvarchar(1000), hours int, minutes int, approved bit, approvedBySuperior bit, justificationPath nvarchar(500),
    updatedAt datetime, deletedAt datetime);

CREATE TABLE EmployeeAbsences (idEmployee nvarchar(50), idAbsences nvarchar(50), deletedAt datetime);

CREATE TABLE Vacations (idVacations nvarchar(50) NOT NULL PRIMARY KEY, startDate datetime, endDate datetime, numberDays float, observations nvarchar(1000),
    approved bit, approvedBySuperior bit, approvedByAdmin bit, old bit, typeVacation int, updatedAt datetime, deletedAt datetime);

CREATE TABLE EmployeeVacations (idEmployees nvarchar(50), idVacations nvarchar(50), deletedAt datetime);

CREATE TABLE VacationsResume (idVacationsResume nvarchar(50) NOT NULL PRIMARY KEY, idEmployee nvarchar(50), year int, total float, used float,
    older float, manualyClassified bit, olderApproved bit, code nvarchar(50), notes nvarchar(1000), updatedAt datetime, deletedAt datetime);

CREATE TABLE VacationsConfiguration (idVacationsConfiguration nvarchar(50) NOT NULL PRIMARY KEY, firstYear int, lastYear int, numberDaysToAdd int,
    twoDayForEachMonthOfWork bit, oneDayForEachMonthOfWork bit, deletedAt datetime);

CREATE TABLE EmployeesNotAllowVacations (idEmployeesNotAllowVacations nvarchar(50) NOT NULL PRIMARY KEY, idEmployees nvarchar(50), startDate datetime,
    endDate datetime, createdAt datetime, deletedAt datetime);

CREATE TABLE TrackingRequests (idTrackingRequests nvarchar(50) NOT NULL PRIMARY KEY, typeOfTracking nvarchar(50), idGeneral nvarchar(50),
    idEmployeesRequest nvarchar(50), idEmployeesWhoMadeTheRequest nvarchar(50), dateRequest datetime, approvedRejected nvarchar(50),
    idEmployeesApprovedRejected nvarchar(1000), dateApprovedRejected datetime, deleted nvarchar(50), idEmployeesDeleted nvarchar(1000), dateDeleted datetime);

CREATE TABLE EmployeeSuperior (idEmployees nvarchar(50), idEmployeesSuperior nvarchar(50), level int, typeOfLevel nvarchar(50), deletedAt datetime);

CREATE TABLE Contingent (idContingent nvarchar(50) NOT NULL PRIMARY KEY, calcValues int, fixedValue float, period int, daysOrHours int, deletedAt datetime);

CREATE TABLE ReasonsContingent (idReasonsContingent nvarchar(50) NOT NULL PRIMARY KEY, idReasons nvarchar(50), idContingent nvarchar(50), deletedAt datetime);

CREATE TABLE EmployeesContingent (idEmployeesContingent nvarchar(50) NOT NULL PRIMARY KEY, idEmployees nvarchar(50), idContingent nvarchar(50),
    startDate datetime, endDate datetime, deletedAt datetime);

CREATE TABLE EmployeesContingentValues (idEmployeesContingentValues nvarchar(50) NOT NULL PRIMARY KEY, idEmployeesContingent nvarchar(50),
    idEmployees nvarchar(50), idContingent nvarchar(50), startDate datetime, endDate datetime, balanceDays int, balanceHours float, usedDays float,
    usedHours float, updatedAt datetime, deletedAt datetime);

CREATE TABLE Approvals (idApprovals nvarchar(50) NOT NULL PRIMARY KEY, typeOfApproval nvarchar(50), idGeneral nvarchar(50),
    idEmployeesWhoApproved nvarchar(1000), numberOfApprovals int, levelOfApproval int, approved bit, updatedAt datetime);

CREATE TABLE EmployeesAlerts (idEmployeesAlerts nvarchar(50) NOT NULL PRIMARY KEY, idEmployees nvarchar(50), idAlertsType nvarchar(50),
    sendToEmployees bit, sendToEmployeesSMS bit, sendToSuperior bit, sendToSuperiorSMS bit, sendToSpecificEmail nvarchar(1000),
    sendToSpecificSMS nvarchar(1000), employeesSubjectTemplate nvarchar(500), employeesBodyTemplate nvarchar(4000), superiorSubjectTemplate nvarchar(500),
    superiorBodyTemplate nvarchar(4000), mergeEmailsIntoOne bit, deletedAt datetime);

CREATE TABLE AlertsEmail (idAlertsEmail nvarchar(50) NOT NULL PRIMARY KEY, idEmployeesAlerts nvarchar(50), emailTo nvarchar(1000), subject nvarchar(500),
    body nvarchar(4000), mergeEmailsIntoOne bit, createdAt datetime);

CREATE TABLE AlertsSMS (idAlertsSMS nvarchar(50) NOT NULL PRIMARY KEY, idEmployeesAlerts nvarchar(50), phone nvarchar(50), message nvarchar(4000), createdAt datetime);

CREATE TABLE MailBox (idMailBox nvarchar(50) NOT NULL PRIMARY KEY, idEmployees nvarchar(50), idAlertsType nvarchar(50), occurrenceDate datetime,
    message nvarchar(4000), toSuperiors bit, createdAt datetime);

CREATE TABLE SystemAudit (idSystemAudit nvarchar(50) NOT NULL PRIMARY KEY, idUser nvarchar(50), idSystemAuditType nvarchar(50), date datetime,
    descriptionPT nvarchar(1000), descriptionEN nvarchar(1000), descriptionFR nvarchar(1000), descriptionES nvarchar(1000), app nvarchar(100));


-- ==================== Settings ====================

CREATE TABLE Parameters (idParameters nvarchar(50) NOT NULL PRIMARY KEY, name nvarchar(200), value nvarchar(1000));

CREATE TABLE Holidays (idHolidays nvarchar(50) NOT NULL PRIMARY KEY, name nvarchar(200), day int, month int, year int, fixed bit, halfDay bit,
    holidayCity nvarchar(50), deletedAt datetime);

CREATE TABLE SystemAuditType (idSystemAuditType nvarchar(50) NOT NULL PRIMARY KEY, name nvarchar(200), resources nvarchar(200));


-- ==================== Rows the code names by fixed id ====================

-- The audit types of addSystemAudit: `resources` is the key of the description's text in the shared resources.
INSERT INTO SystemAuditType (idSystemAuditType, name, resources) VALUES
    ('4a6e396f-1d89-4f5d-b315-097aa408b855', 'Add absence', 'AddAbsence'),
    ('4a6e396f-1d89-4f5d-b315-097aa408b857', 'Edit absence', 'EditAbsence');

-- The reasons of the absences the system adds by itself, and the one a fault takes once the hours bank compensates it.
INSERT INTO Reasons (idReasons, name, abbreviation, backColor, textColor, differentColorsWhenMovements, discountFromExpectedHours, countToEffectiveHours,
    discountFromCompensatoryBreak, absenceTimeIsAddedToTheEffectiveHoursColumn, addToEffectiveHours, discountFromPackageHours) VALUES
    ('64696ecc-4ffd-4e76-b646-67b947444cbb', 'System fault', 'SF', 'Red', 'White', 0, 0, 0, 0, 0, 0, 0),
    ('64696ecc-4ffd-4e76-b646-67b947444cbc', 'Fixed period fault', 'FP', 'Red', 'White', 0, 0, 0, 0, 0, 0, 0),
    ('64696ecc-4ffd-4e76-b646-67b947444cbd', 'Monthly absence', 'MA', 'Red', 'White', 0, 0, 0, 0, 0, 0, 0),
    ('64696ecc-4ffd-4e76-b646-67b947444cbe', 'Early exit', 'EE', 'Red', 'White', 0, 0, 0, 0, 0, 0, 0),
    ('de0032ab-357b-42e9-9188-d61592dbe2c5', 'Late entry', 'LE', 'Red', 'White', 0, 0, 0, 0, 0, 0, 0),
    ('ecc9338f-64ed-4ce0-84df-4be195cd4757', 'Compensated by the hours bank', 'HB', 'Green', 'White', 0, 0, 0, 0, 0, 0, 1);

-- The system device: automatic movements and task records from an unknown terminal are registered on it.
INSERT INTO Devices (idDevices, name, type, isTimeDevice, isAccessDevice, allMovsTimeAndAccess, exclusiveTaskDevice) VALUES
    ('1b427d1e-48e0-43b4-b960-30020af78eaa', 'System', 'ef7d0dac-8a14-409a-9ea6-55cbafc80aa2', 1, 0, 0, 0);

-- The extra-hour types; a type counts while its factor is above 0. The monthly allowance (ff211) and the type of the hours
-- beyond it (ff212) share the same number of hours a month.
INSERT INTO TypeExtraHours (idTypeExtraHours, factor, numberHours) VALUES
    ('053cca18-f573-4429-aef3-dec5258c3a5b', 1, NULL), -- extra hours
    ('195c9bcd-dd1d-4396-b276-58519eb3b540', 1, NULL), -- normal hours
    ('61ca2efd-80c3-4d0c-b8ad-7a56159e3e0d', 1, NULL), -- beyond 2 hours a day
    ('79435897-22bf-496a-a950-08b513743935', 1, NULL), -- beyond 1 hour a day
    ('a0e732e9-5ee6-47bf-92a3-b7db1920acea', 1, NULL), -- daytime
    ('ba0153ee-e7a4-462d-85c2-6fc198109114', 1, NULL), -- holiday
    ('b529c03c-e0a1-4eac-923b-180d5942bc6b', 1, NULL), -- saturday
    ('7e730a39-1a9b-45c7-bc05-a38dab4ccaad', 1, NULL), -- sunday
    ('20bc091b-dfce-43d9-b09d-d45a989ff29f', 1, NULL), -- night shift
    ('20bc091b-dfce-43d9-b09d-d45a989ff210', 1, NULL), -- night work
    ('20bc091b-dfce-43d9-b09d-d45a989ff211', 1, 8), -- within the monthly allowance
    ('20bc091b-dfce-43d9-b09d-d45a989ff212', 1, 8), -- beyond the monthly allowance
    ('20bc091b-dfce-43d9-b09d-d45a989ff213', 1, NULL), -- day off
    ('20bc091b-dfce-43d9-b09d-d45a989ff214', 1, NULL), -- work on a holiday
    ('20bc091b-dfce-43d9-b09d-d45a989ff215', 1, NULL), -- work on a sunday
    ('20bc091b-dfce-43d9-b09d-d45a989ff216', 1, NULL); -- work on a saturday
