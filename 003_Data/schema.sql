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
    numberProfessionalSituation nvarchar(50), updatedAt datetime, deletedAt datetime, companyMobilePhone nvarchar(50));

CREATE TABLE EmployeesParameters (idEmployeesParameters nvarchar(50) NOT NULL PRIMARY KEY, idEmployees nvarchar(50), name nvarchar(100),
    value nvarchar(500), createdAt datetime, deletedAt datetime);

-- (end of: Employees, departments, hours bank)


-- ==================== Schedules and work resume ====================

CREATE TABLE WorkResume (idWorkResume nvarchar(50) NOT NULL PRIMARY KEY, idEmployee nvarchar(50), idWorkInformation nvarchar(50), date datetime,
    day int, month int, year int, expectedBreakHours datetime, breakHours datetime, absenceHours int, absenceMinutes int, removeBreakHour bit,
    closed bit, closedToEmployees bit, deletedAt datetime);

CREATE TABLE WorkResumeExtraHours (idWorkResumeExtraHours nvarchar(50) NOT NULL PRIMARY KEY, idWorkResume nvarchar(50), extraHours datetime,
    extraStart datetime, extraEnd datetime, extraHoursApproved bit, compensation bit, fundament nvarchar(1000), validationObs nvarchar(1000), deletedAt datetime);

-- (end of: Schedules and work resume)


-- ==================== Movements, devices, constructions, zones, tasks, statistics ====================

CREATE TABLE Moviments (idMoviments nvarchar(50) NOT NULL PRIMARY KEY, date datetime, justification nvarchar(1000));

CREATE TABLE Zones (idZones nvarchar(50) NOT NULL PRIMARY KEY, name nvarchar(200), deletedAt datetime);

CREATE TABLE EmployeesZones (idEmployeesZones nvarchar(50) NOT NULL PRIMARY KEY, idEmployees nvarchar(50), idZones nvarchar(50), createdAt datetime, deletedAt datetime);

CREATE TABLE TaskManagement (idTaskManagement nvarchar(50) NOT NULL PRIMARY KEY, code nvarchar(50), name nvarchar(200));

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

-- (end of: Movements, devices, constructions, zones, tasks, statistics)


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

-- (end of: Absences, vacations, reasons, contingents, approvals, tracking, alerts, mailbox, audit)


-- ==================== Settings ====================

-- (end of: Settings)
