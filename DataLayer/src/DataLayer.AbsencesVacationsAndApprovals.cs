/*
 * Gives the rest of the program one entry point for absences, vacations, reasons and contingents,
 * approvals, tracking requests, alerts, mailbox and audit. Each method hands its arguments
 * unchanged to one data object and returns that object's result as it comes, adding no checks of
 * its own. The target is not always the object the region suggests: some absence and vacation
 * calls go to dbEmployees rather than dbEmployeeAbsences or dbVacations. A change to one of those
 * queries has to be made where the call actually lands.
 */
using System;
using System.Data;

namespace DataLayer
{
    // Absences, vacations, reasons, contingents, approvals, tracking requests, alerts, mailbox and audit.
    public partial class DataLayer
    {
        #region absences
        /// <summary>
        /// idAbsences is an out parameter filled by dbEmployeeAbsences, so the caller gets the new
        /// absence's key along with the int result.
        /// </summary>
        public int addEmployeeAbsences(string idEmployee, DateTime startDate, DateTime endDate, int numberDays, string idReason, string justification, bool approved, int hours,
            int minutes, string justificationPath, out string idAbsences, bool approvedBySuperior)
        {
            return dbEmployeeAbsences.addEmployeeAbsences(idEmployee, startDate, endDate, numberDays, idReason, justification, approved, hours, minutes, justificationPath,
                out idAbsences, approvedBySuperior);
        }
        /// <summary>
        /// This takes the same values as addEmployeeAbsences in another order: the key to change
        /// comes first, and idEmployee and justificationPath come after minutes.
        /// </summary>
        public int updateAbsences(string idAbsences, DateTime startDate, DateTime endDate, int numberDays, string idReason, string justification, bool approved, int hours,
            int minutes, string idEmployee, string justificationPath, bool approvedBySuperior)
        {
            return dbEmployeeAbsences.updateAbsences(idAbsences, startDate, endDate, numberDays, idReason, justification, approved, hours, minutes, idEmployee, justificationPath,
                approvedBySuperior);
        }
        /// <summary>
        /// This goes to dbEmployees and its method UpdateAbsencesReason, not to dbEmployeeAbsences
        /// like addEmployeeAbsences and updateAbsences.
        /// </summary>
        public int updateAbsencesReason(string idAbsences, string idReason)
        {
            return dbEmployees.UpdateAbsencesReason(idAbsences, idReason);
        }
        /// <summary>
        /// Deletion also goes through dbEmployees, taking the employee's key alongside the
        /// absence's.
        /// </summary>
        public int delEmployeeAbsences(string idEmployee, string idAbsences)
        {
            return dbEmployees.delEmployeeAbsences(idEmployee, idAbsences);
        }
        /// <summary>
        /// listIdEmployees is one string holding several employee keys and is passed on without
        /// being split or quoted here.
        /// </summary>
        public int DeleteAllEmployeesSystemFaults(string listIdEmployees, DateTime startDate, DateTime endDate)
        {
            return dbEmployees.DeleteAllEmployeesSystemFaults(listIdEmployees, startDate, endDate);
        }
        public DataTable GetAbsence(string idAbsences)
        {
            return dbEmployeeAbsences.GetAbsence(idAbsences);
        }
        public DataTable GetAllEmployeesAbsences(string listIdEmployees, DateTime startDate, DateTime endDate)
        {
            return dbEmployeeAbsences.GetAllEmployeesAbsences(listIdEmployees, startDate, endDate);
        }
        public DataTable GetEmployeeAbsencesFromDate(string idEmployee, DateTime start, DateTime stop, DateTime date, bool isento, bool allAbsences, bool onlyApproved)
        {
            return dbEmployeeAbsences.GetEmployeeAbsencesFromDate(idEmployee, start, stop, date, isento, allAbsences, onlyApproved);
        }
        /// <summary>
        /// This takes an int approvedOption in place of the allAbsences and onlyApproved flags of
        /// the method above; each forwards to its own dbEmployeeAbsences method.
        /// </summary>
        public DataTable GetEmployeeAbsencesFromDateWithOptions(string idEmployee, DateTime start, DateTime stop, DateTime date, bool isento, int approvedOption)
        {
            return dbEmployeeAbsences.GetEmployeeAbsencesFromDateWithOptions(idEmployee, start, stop, date, isento, approvedOption);
        }
        public DataTable GetEmployeeAbsencesToRemove(string idEmployee, DateTime start, DateTime end, DateTime date, bool isento)
        {
            return dbEmployeeAbsences.GetEmployeeAbsencesToRemove(idEmployee, start, end, date, isento);
        }
        public DataTable GetEmployeeDatePeriodAbsencesByReason(string idEmployee, DateTime start, DateTime end, string idReason)
        {
            return dbEmployeeAbsences.GetEmployeeDatePeriodAbsencesByReason(idEmployee, start, end, idReason);
        }
        public DataTable GetEmployeeDatePeriodAbsencesWithInclude(string idEmployee, DateTime start, DateTime end)
        {
            return dbEmployeeAbsences.GetEmployeeDatePeriodAbsencesWithInclude(idEmployee, start, end);
        }
        /// <summary>
        /// arg2 is forwarded unchanged, and the NextYear variant below takes the same three
        /// arguments.
        /// </summary>
        public DataTable GetEmployeeAbsencesDiscountVacations(string idEmployee, int year, int arg2)
        {
            return dbEmployeeAbsences.GetEmployeeAbsencesDiscountVacations(idEmployee, year, arg2);
        }
        public DataTable GetEmployeeAbsencesDiscountVacationsNextYear(string idEmployee, int year, int arg2)
        {
            return dbEmployeeAbsences.GetEmployeeAbsencesDiscountVacationsNextYear(idEmployee, year, arg2);
        }
        /// <summary>
        /// idUser goes on with the date, as in GetEmployeesOnVacationsFromDate.
        /// </summary>
        public DataTable GetEmployeesOnAbsencesFromDate(DateTime date, string idUser)
        {
            return dbEmployeeAbsences.GetEmployeesOnAbsencesFromDate(date, idUser);
        }
        public DataTable GetAbsencesToApproveAdminByDate(string idEmployees, DateTime startTime, DateTime endTime)
        {
            // dbEmployees returns a DataSet here and its first table is handed back; a null
            // DataSet gives null through ?. instead of an exception.
            return dbEmployees.GetAbsencesToApproveAdminByDate(idEmployees, startTime, endTime)?.Tables[0];
        }
        #endregion

        #region vacations
        /// <summary>
        /// In Vacations, the method of this name matches vacations whose startDate lies between the
        /// two dates, both included.
        /// </summary>
        public DataTable GetAllEmployeesVacations(string listIdEmployees, DateTime startDate, DateTime endDate)
        {
            return dbVacations.GetAllEmployeesVacations(listIdEmployees, startDate, endDate);
        }
        /// <summary>
        /// In Vacations, the same-named method widens date to 00:00:00 through 23:59:59 of its day.
        /// </summary>
        public DataTable GetEmployeeVacationFromDate(string idEmployee, DateTime date)
        {
            return dbVacations.GetEmployeeVacationFromDate(idEmployee, date);
        }
        public DataTable getEmployeeVacationsByPeriod(string idEmployee, DateTime startDate, DateTime endDate)
        {
            return dbVacations.getEmployeeVacationsByPeriod(idEmployee, startDate, endDate);
        }
        /// <summary>
        /// In Vacations, this covers 1 January 00:00:00 to 31 December 23:59:59 of the year.
        /// </summary>
        public DataTable GetEmployeeAllVacationsYear(string idEmployee, int year)
        {
            return dbVacations.GetEmployeeAllVacationsYear(idEmployee, year);
        }
        public DataTable GetEmployeesOnVacationsFromDate(DateTime date, string idUser)
        {
            return dbVacations.GetEmployeesOnVacationsFromDate(date, idUser);
        }
        /// <summary>
        /// The approval list and delEmployeeVacations go to dbEmployees, not dbVacations.
        /// </summary>
        public DataTable GetVacationsToApproveAdminByDate(string idEmployees, DateTime date)
        {
            return dbEmployees.GetVacationsToApproveAdminByDate(idEmployees, date);
        }
        /// <summary>
        /// This takes both the employee's and the vacation's keys, like delEmployeeAbsences.
        /// </summary>
        public int delEmployeeVacations(string idEmployee, string idVacations)
        {
            return dbEmployees.delEmployeeVacations(idEmployee, idVacations);
        }
        public DataTable GetEmployeeYearVacationsResume(string idEmployee, int year)
        {
            return dbVacations.GetEmployeeYearVacationsResume(idEmployee, year);
        }
        /// <summary>
        /// In Vacations, the add returns the new row's GUID, or "-1" on a negative count, and it is
        /// the only call that sets olderApproved.
        /// </summary>
        public string AddVacationsResume(string idEmployee, int year, double total, double used, double older, string code, string notes, bool olderApproved)
        {
            return dbVacations.AddVacationsResume(idEmployee, year, total, used, older, code, notes, olderApproved);
        }
        /// <summary>
        /// In Vacations, the update returns 0 even when no row matched and -1 only on a negative
        /// count; olderApproved is not among its arguments.
        /// </summary>
        public int UpdateVacationsResume(string idVacationsResume, string idEmployee, int year, double total, double used, double older, string code, string notes)
        {
            return dbVacations.UpdateVacationsResume(idVacationsResume, idEmployee, year, total, used, older, code, notes);
        }
        /// <summary>
        /// In Vacations, the rows are ordered by firstYear.
        /// </summary>
        public DataTable GetAllVacationsConfiguration()
        {
            return dbVacations.GetAllVacationsConfiguration();
        }
        #endregion

        #region reasons and contingents
        public DataTable getReasonsById(string idReasons)
        {
            return dbReasons.getReasonsById(idReasons);
        }
        public DataTable getReasonsByCode(string code)
        {
            return dbReasons.getReasonsByCode(code);
        }
        /// <summary>
        /// getReasonsContingent takes a reason key and getReasonsContingentByContigent a contingent
        /// key. Both go to dbReasons, while the employee contingent calls go to dbContingents.
        /// </summary>
        public DataTable getReasonsContingent(string idReasons)
        {
            return dbReasons.getReasonsContingent(idReasons);
        }
        public DataTable getReasonsContingentByContigent(string idContingent)
        {
            return dbReasons.getReasonsContingentByContigent(idContingent);
        }
        public DataTable getEmployeeContingent(string idEmployee)
        {
            return dbContingents.getEmployeeContingent(idEmployee);
        }
        public DataTable getEmployeeContingentValuesByDate(string idEmployee, DateTime date)
        {
            return dbContingents.getEmployeeContingentValuesByDate(idEmployee, date);
        }
        public DataTable getEmployeeContingentValuesByIdEmployeesContingent(string idEmployeesContingent)
        {
            return dbContingents.getEmployeeContingentValuesByIdEmployeesContingent(idEmployeesContingent);
        }
        /// <summary>
        /// idEmployeesContingent and arg9 are forwarded unchanged with the balances and used
        /// amounts. The result is a string, unlike the int of the update and delete calls below.
        /// </summary>
        public string addEmployeeContingentValues(string idEmployeesContingent, string idEmployee, string idContingent, DateTime startDate, DateTime endDate, int balanceDays,
            double balanceHours, double usedDays, double usedHours, int arg9)
        {
            return dbContingents.addEmployeeContingentValues(idEmployeesContingent, idEmployee, idContingent, startDate, endDate, balanceDays, balanceHours, usedDays, usedHours, arg9);
        }
        /// <summary>
        /// This call passes a used amount, and updateEmployeeContingentValuesBalance passes a
        /// balance, each for one contingent-values key.
        /// </summary>
        public int updateEmployeeContingentValues(string idEmployeesContingentValues, double used)
        {
            return dbContingents.updateEmployeeContingentValues(idEmployeesContingentValues, used);
        }
        public int updateEmployeeContingentValuesBalance(string idEmployeesContingentValues, double balance)
        {
            return dbContingents.updateEmployeeContingentValuesBalance(idEmployeesContingentValues, balance);
        }
        public int deleteEmployeeContingentValues(string idEmployeesContingentValues)
        {
            return dbContingents.deleteEmployeeContingentValues(idEmployeesContingentValues);
        }
        #endregion

        #region approvals and tracking requests
        public DataTable GetApprovalsById(string idGeneral)
        {
            return dbApprovals.GetApprovalsById(idGeneral);
        }
        /// <summary>
        /// AddApprovals returns a string and UpdateApprovals an int. The update takes the approval
        /// row's key, not idGeneral, and has no typeOfApproval argument.
        /// </summary>
        public string AddApprovals(string typeOfApproval, string idGeneral, string idEmployeesWhoApproved, int numberOfApprovals, int levelOfApproval, bool approved)
        {
            return dbApprovals.AddApprovals(typeOfApproval, idGeneral, idEmployeesWhoApproved, numberOfApprovals, levelOfApproval, approved);
        }
        public int UpdateApprovals(string idApprovals, string idEmployeesWhoApproved, int numberOfApprovals, int levelOfApproval, bool approved)
        {
            return dbApprovals.UpdateApprovals(idApprovals, idEmployeesWhoApproved, numberOfApprovals, levelOfApproval, approved);
        }
        public DataTable GetEmployeeSuperior(string idEmployee)
        {
            return dbApprovals.GetEmployeeSuperior(idEmployee);
        }
        public DataTable getTrackingRequestsByIdGeneral(string idGeneral)
        {
            return dbApprovals.getTrackingRequestsByIdGeneral(idGeneral);
        }
        /// <summary>
        /// A tracking request is created with who asked and when. The two updates below record
        /// approval or rejection and deletion separately, each with its own who and when.
        /// </summary>
        public string addTrackingRequests(string typeOfTracking, string idGeneral, string idEmployeesRequest, DateTime dateRequest, string idEmployeesWhoMadeTheRequest)
        {
            return dbApprovals.addTrackingRequests(typeOfTracking, idGeneral, idEmployeesRequest, dateRequest, idEmployeesWhoMadeTheRequest);
        }
        /// <summary>
        /// approvedRejected and deleted are strings, passed on as given.
        /// </summary>
        public int updateTrackingRequestsApproved(string idTrackingRequests, string approvedRejected, string idEmployeesApprovedRejected, DateTime dateApprovedRejected)
        {
            return dbApprovals.updateTrackingRequestsApproved(idTrackingRequests, approvedRejected, idEmployeesApprovedRejected, dateApprovedRejected);
        }
        public int updateTrackingRequestsDeleted(string idTrackingRequests, string deleted, string idEmployeesDeleted, DateTime dateDeleted)
        {
            return dbApprovals.updateTrackingRequestsDeleted(idTrackingRequests, deleted, idEmployeesDeleted, dateDeleted);
        }
        #endregion

        #region alerts, mailbox and audit
        public DataTable getEmployeesAlertsByEmployeeAndType(string idEmployee, string idAlertsType)
        {
            return dbAlerts.getEmployeesAlertsByEmployeeAndType(idEmployee, idAlertsType);
        }
        /// <summary>
        /// arg4, arg5 and arg6 sit between body and mergeEmailsIntoOne and are forwarded by
        /// position, so their order must match dbAlerts.AddAlertsEmail.
        /// </summary>
        public string AddAlertsEmail(string idEmployeesAlerts, string emailTo, string subject, string body, string arg4, bool arg5, bool arg6, bool mergeEmailsIntoOne)
        {
            return dbAlerts.AddAlertsEmail(idEmployeesAlerts, emailTo, subject, body, arg4, arg5, arg6, mergeEmailsIntoOne);
        }
        public string AddAlertsSMS(string idEmployeesAlerts, string phone, string message, bool arg3)
        {
            return dbAlerts.AddAlertsSMS(idEmployeesAlerts, phone, message, arg3);
        }
        public string AddMailBox(string idEmployee, string idAlertsType, DateTime occurrenceDate, string message, bool toSuperiors)
        {
            return dbAlerts.AddMailBox(idEmployee, idAlertsType, occurrenceDate, message, toSuperiors);
        }
        /// <summary>
        /// The description comes in four languages, PT, EN, FR and ES, the same set
        /// Shared.Rm_GetString serves. All four go to dbAlerts together with app.
        /// </summary>
        public string insertSystemAudit(string idUser, string idSystemAuditType, DateTime date, string descriptionPT, string descriptionEN, string descriptionFR,
            string descriptionES, string app)
        {
            return dbAlerts.insertSystemAudit(idUser, idSystemAuditType, date, descriptionPT, descriptionEN, descriptionFR, descriptionES, app);
        }
        #endregion
    }
}
