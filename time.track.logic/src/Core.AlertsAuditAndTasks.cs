/*
 * Holds Core operations that all read settings from _logic.Parameters and read or write data
 * through _logic.DbMethods. The alert method loads the employee's alert models and queues email
 * and SMS messages for the employee, for the superiors that pass approval-level and level-type
 * filters, and for fixed recipients. Other methods write a multilingual system audit record, map
 * calendar cell text to colors, recount used vacation days, flag odd movement counts, recalculate
 * data for a report, and turn pending task readings into movements. The last method adds a
 * scheduled entry, exit or break movement when a movement outside the schedule is rejected. Most
 * methods catch and log exceptions instead of throwing.
 */
using DataLayer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace time.track.logic {
    public partial class Core {

        /// <summary>
        /// Messages are only queued through AddAlertsEmail and AddAlertsSMS and are not sent here.
        /// Each alert model row for this employee and alert type is handled on its own, and its
        /// flags choose the recipients. Any exception stops the remaining rows and is logged.
        /// </summary>
        public void needToSendAlert(string idEmployee, string idAlertsType, DateTime occurrenceDate, string movimentFailure, string alertLimit, string hoursTotal, string daysTotal, string documentType, string idGeneral, string strApprovedDeleted, string urlPath, string listOfDates, string timetrackPortalURL, string absencesVacationsMovements = "") {
            try {
                // Runs before the alert models are loaded, so it runs even when the employee has
                // no alert model of this type.
                MailBox(idEmployee, idAlertsType, occurrenceDate, strApprovedDeleted);
                DataTable dtAlerts = _logic.DbMethods.getEmployeesAlertsByEmployeeAndType(idEmployee, idAlertsType);// get models
                if (dtAlerts != null && dtAlerts.Rows.Count > 0) {
                    // Only Rows[0] of this table is used, both for the template fields and for the
                    // employee's contact details.
                    DataTable dtEmployee = _logic.DbMethods.getEmployee(idEmployee, true);
                    if (dtEmployee != null && dtEmployee.Rows.Count > 0) {
                        for (int i = 0; i < dtAlerts.Rows.Count; i++) {
                            //enviar para os colaboradores
                            if (Convert.ToBoolean(dtAlerts.Rows[i]["sendToEmployees"]) || Convert.ToBoolean(dtAlerts.Rows[i]["sendToEmployeesSMS"])) {
                                // The employee subject and body are filled from the model's
                                // templates. The same body is later reused as the SMS text.
                                string emailEmployeesSubject = Utils.replaceStringTemplates(dtEmployee, dtAlerts.Rows[i]["employeesSubjectTemplate"].ToString(), occurrenceDate, movimentFailure, alertLimit, hoursTotal, daysTotal, documentType, null, strApprovedDeleted, urlPath, "", listOfDates, timetrackPortalURL, string.Empty, absencesVacationsMovements
                                    , "", "", "", "", "", "");
                                string emailEmployeesBody = Utils.replaceStringTemplates(dtEmployee, dtAlerts.Rows[i]["employeesBodyTemplate"].ToString(), occurrenceDate, movimentFailure, alertLimit, hoursTotal, daysTotal, documentType, null, strApprovedDeleted, urlPath, "", listOfDates, timetrackPortalURL, string.Empty, absencesVacationsMovements
                                    , "", "", "", "", "", "");


                                if (Convert.ToBoolean(dtAlerts.Rows[i]["sendToEmployees"])) {
                                    // The company address is preferred. The personal address is
                                    // used when the company one is empty or shorter than 6
                                    // characters, and no email is queued if that one also fails
                                    // the length check.
                                    string emailTo = dtEmployee.Rows[0]["companyEmail"].ToString();
                                    if (emailTo == "" || emailTo.Length < 6) {
                                        emailTo = dtEmployee.Rows[0]["personalEmail"].ToString();
                                    }
                                    if (emailTo != "" && emailTo.Length >= 6) {
                                        _logic.DbMethods.AddAlertsEmail(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), emailTo, emailEmployeesSubject, emailEmployeesBody, "", false, false, Convert.ToBoolean(dtAlerts.Rows[i]["mergeEmailsIntoOne"]));
                                    }
                                }
                                // The phone number is chosen the same way as the email address,
                                // company first and then personal. The SMS text is the employee
                                // email body.
                                if (Convert.ToBoolean(dtAlerts.Rows[i]["sendToEmployeesSMS"])) {
                                    string smsTo = dtEmployee.Rows[0]["companyMobilePhone"].ToString();
                                    if (smsTo == "" || smsTo.Length < 6) {
                                        smsTo = dtEmployee.Rows[0]["personalMobilePhone"].ToString();
                                    }
                                    if (smsTo != "" && smsTo.Length >= 6) {
                                        _logic.DbMethods.AddAlertsSMS(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), smsTo, emailEmployeesBody, false);
                                    }
                                }
                            }
                            // enviar para os superiores
                            if (Convert.ToBoolean(dtAlerts.Rows[i]["sendToSuperior"]) || Convert.ToBoolean(dtAlerts.Rows[i]["sendToSuperiorSMS"])) {
                                // Turns a semicolon list into the form used for GetApprovalsById.
                                // For example, "a;b;" loses its trailing semicolon and becomes
                                // "a','b". The parameter itself is changed, so later alert rows
                                // see the converted value.
                                if (idGeneral.Contains(";")) {
                                    if (idGeneral.EndsWith(";")) {
                                        idGeneral = idGeneral.Remove(idGeneral.Length - 1);
                                    }
                                    idGeneral = idGeneral.Replace(";", "','");
                                }
                                DataTable dtOriginalSuperior = _logic.DbMethods.GetEmployeeSuperior(idEmployee);
                                if (dtOriginalSuperior != null && dtOriginalSuperior.Rows.Count > 0) {
                                    DataTable dtApprovalsRegyster = null;

                                    // The approval register is used only when both level-approval
                                    // parameters are on and idGeneral is not empty. Otherwise it
                                    // stays null and no superior is filtered by level.
                                    if (_logic.Parameters.ApprovalByLevels && _logic.Parameters.ApprovalLevelUp && idGeneral != "") {
                                        dtApprovalsRegyster = _logic.DbMethods.GetApprovalsById(idGeneral);
                                        if (dtApprovalsRegyster != null && dtApprovalsRegyster.Rows.Count > 0) {
                                            // Only the first row's typeOfApproval is checked. If
                                            // level approval is switched off for that type, the
                                            // register is dropped, and every superior passes the
                                            // level check.
                                            string type = dtApprovalsRegyster.Rows[0]["typeOfApproval"].ToString();
                                            if (type == "vacations" && !_logic.Parameters.ApprovalByLevelsVacations ||
                                                type == "absences" && !_logic.Parameters.ApprovalByLevelsAbsences ||
                                                type == "moviments" && !_logic.Parameters.ApprovalByLevelsMoviments ||
                                                type == "extraHours" && !_logic.Parameters.ApprovalExtraHoursRequired) {

                                                dtApprovalsRegyster = null;
                                            }
                                        }
                                    }

                                    string emailSuperiorSubject = Utils.replaceStringTemplates(dtEmployee, dtAlerts.Rows[i]["superiorSubjectTemplate"].ToString(), occurrenceDate, movimentFailure, alertLimit, hoursTotal, daysTotal, documentType, null, strApprovedDeleted, urlPath, "", listOfDates, timetrackPortalURL, string.Empty, absencesVacationsMovements
                                        , "", "", "", "", "", "");
                                    string emailSuperiorBody = Utils.replaceStringTemplates(dtEmployee, dtAlerts.Rows[i]["superiorBodyTemplate"].ToString(), occurrenceDate, movimentFailure, alertLimit,
                                        hoursTotal, daysTotal, documentType, null, strApprovedDeleted, urlPath, "", listOfDates, timetrackPortalURL, string.Empty, absencesVacationsMovements
                                    , "", "", "", "", "", "");
                                    string emailsTo = "";
                                    for (int j = 0; j < dtOriginalSuperior.Rows.Count; j++) {
                                        bool sendAlert = true;
                                        // With a register, a superior passes only when its level
                                        // is one above some recorded levelOfApproval. For example,
                                        // approvals at level 1 let only level-2 superiors through.
                                        if (dtApprovalsRegyster != null) {
                                            sendAlert = false;
                                            foreach (DataRow dr in dtApprovalsRegyster.Rows) {
                                                if (Convert.ToInt32(dtOriginalSuperior.Rows[j]["level"]) == Convert.ToInt32(dr["levelOfApproval"]) + 1) {
                                                    sendAlert = true;
                                                    break;
                                                }
                                            }
                                        }

                                        if (sendAlert) {
                                            string typeOfLevel = dtOriginalSuperior.Rows[j]["typeOfLevel"].ToString();
                                            // This filter applies unless typeOfLevel contains all
                                            // three digits "0", "1" and "2". For the seven listed
                                            // alert types, the superior passes only if typeOfLevel
                                            // contains the digit mapped to that type. For example,
                                            // typeOfLevel "01" blocks an alert type mapped to "2".
                                            if (!typeOfLevel.Contains("0") || !typeOfLevel.Contains("1") || !typeOfLevel.Contains("2")) {
                                                if (idAlertsType == "b73c72d0-0f94-44cd-8a1c-74c43cf1f3fc" || idAlertsType == "9b2888f4-b719-4c9c-9201-3964eab4e3e6" || idAlertsType == "48dedf33-5a46-4842-a112-01c15a3f46bb" || idAlertsType == "c843159b-7162-46b3-93fa-6620b5e95190" || idAlertsType == "6534b33a-e945-432a-90fa-645669c3eb03" || idAlertsType == "520c60be-a294-4a5d-a37a-e2b20fafb567" || idAlertsType == "08d8268f-7d1f-4cc5-9380-0238302a9f21") {
                                                    sendAlert = false;
                                                    string needToContainLevel = "";
                                                    if (idAlertsType == "b73c72d0-0f94-44cd-8a1c-74c43cf1f3fc" || idAlertsType == "c843159b-7162-46b3-93fa-6620b5e95190") {
                                                        needToContainLevel = "0";
                                                    } else if (idAlertsType == "48dedf33-5a46-4842-a112-01c15a3f46bb" || idAlertsType == "520c60be-a294-4a5d-a37a-e2b20fafb567" || idAlertsType == "08d8268f-7d1f-4cc5-9380-0238302a9f21") {
                                                        needToContainLevel = "1";
                                                    } else if (idAlertsType == "9b2888f4-b719-4c9c-9201-3964eab4e3e6" || idAlertsType == "6534b33a-e945-432a-90fa-645669c3eb03") {
                                                        needToContainLevel = "2";
                                                    }
                                                    // Each of the seven listed alert types maps to one
                                                    // of the three digits, so this check decides the
                                                    // result whenever the outer condition holds.
                                                    if (needToContainLevel != "") {
                                                        if (typeOfLevel.Contains(needToContainLevel)) {
                                                            sendAlert = true;
                                                        } else {
                                                            sendAlert = false;
                                                        }
                                                    }
                                                }
                                            }
                                        }


                                        // Email addresses of superiors are collected into one
                                        // string, while each superior's SMS is queued right away
                                        // with the superior body.
                                        if (sendAlert) {
                                            //enviar alertas para os superiores dos lvls
                                            if (Convert.ToBoolean(dtAlerts.Rows[i]["sendToSuperior"])) {
                                                string emailTo = dtOriginalSuperior.Rows[j]["companyEmail"].ToString();
                                                if (emailTo == "" || emailTo.Length < 6) {
                                                    emailTo = dtOriginalSuperior.Rows[j]["personalEmail"].ToString();
                                                }
                                                if (emailTo != "" && emailTo.Length >= 6) {
                                                    emailsTo += emailTo + ";";
                                                }
                                            }
                                            if (Convert.ToBoolean(dtAlerts.Rows[i]["sendToSuperiorSMS"])) {
                                                string smsTo = dtOriginalSuperior.Rows[j]["companyMobilePhone"].ToString();
                                                if (smsTo == "" || smsTo.Length < 6) {
                                                    smsTo = dtOriginalSuperior.Rows[j]["personalMobilePhone"].ToString();
                                                }
                                                if (smsTo != "" && smsTo.Length >= 6) {
                                                    _logic.DbMethods.AddAlertsSMS(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), smsTo, emailSuperiorBody, false);
                                                }
                                            }
                                        }
                                    }
                                    if (emailsTo != "") {
                                        _logic.DbMethods.AddAlertsEmail(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), emailsTo, emailSuperiorSubject, emailSuperiorBody, "", false, false, Convert.ToBoolean(dtAlerts.Rows[i]["mergeEmailsIntoOne"]));

                                    }
                                }
                            }

                            //alert to specific email and/or sms
                            if (dtAlerts.Rows[i]["sendToSpecificEmail"].ToString() != "" || dtAlerts.Rows[i]["sendToSpecificSMS"].ToString() != "") {
                                // Fixed recipients get the superior templates, rebuilt here
                                // because this block does not depend on the superior block having
                                // run.
                                string emailSuperiorSubject = Utils.replaceStringTemplates(dtEmployee, dtAlerts.Rows[i]["superiorSubjectTemplate"].ToString(), occurrenceDate, movimentFailure, alertLimit, hoursTotal, daysTotal, documentType, null, strApprovedDeleted, urlPath, "", listOfDates, timetrackPortalURL, string.Empty, absencesVacationsMovements
                                    , "", "", "", "", "", "");
                                string emailSuperiorBody = Utils.replaceStringTemplates(dtEmployee, dtAlerts.Rows[i]["superiorBodyTemplate"].ToString(), occurrenceDate, movimentFailure, alertLimit, hoursTotal, daysTotal, documentType, null, strApprovedDeleted, urlPath, "", listOfDates, timetrackPortalURL, string.Empty, absencesVacationsMovements
                                    , "", "", "", "", "", "");

                                if (dtAlerts.Rows[i]["sendToSpecificEmail"].ToString() != "") {
                                    // The specific email value is passed on unchanged as the
                                    // recipient string.
                                    _logic.DbMethods.AddAlertsEmail(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), dtAlerts.Rows[i]["sendToSpecificEmail"].ToString(), emailSuperiorSubject, emailSuperiorBody, "", false, false, Convert.ToBoolean(dtAlerts.Rows[i]["mergeEmailsIntoOne"]));
                                }

                                if (dtAlerts.Rows[i]["sendToSpecificSMS"].ToString() != "") {
                                    // The SMS list is split on semicolons and empty parts are
                                    // skipped. For example, "911;;922" queues two messages.
                                    string[] smss = dtAlerts.Rows[i]["sendToSpecificSMS"].ToString().Split(';');
                                    foreach (string smsTo in smss) {
                                        if (smsTo != "") {
                                            _logic.DbMethods.AddAlertsSMS(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), smsTo, emailSuperiorBody, false);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                // In cloud mode the log line starts with the account ID, so errors can be told
                // apart per account.
                time.track.utils.Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Error process alert: ", ex);
            }
        }

        /// <summary>
        /// Returns at once for one fixed user id, so nothing is audited for that user. Otherwise it
        /// looks up the resource key of the audit type and writes one record stamped with
        /// DateTime.Now. Failures are logged, not thrown.
        /// </summary>
        public void addSystemAudit(string oid, string descriptionPT, string descriptionEN, string descriptionFR, string descriptionES, string user, string app) {
            try {
                if (user == "4a4ba34f-3395-4544-843c-db227dd9c1fc") {
                    return;
                }
                string resource = "";
                // Single quotes in oid are doubled so the DataTable filter stays valid. When no
                // row matches, resource stays unset.
                DataRow[] drs = _logic.Parameters.AllAuxTab.SystemAuditType.Select($"idSystemAuditType = '{oid?.Replace("'", "''")}'");
                if (drs != null && drs.Length > 0) {
                    resource = drs[0]["resources"].ToString();
                }
                // Each language's resource text is used as a format string, with the matching
                // description as argument {0}.
                _logic.DbMethods.insertSystemAudit(user, oid, DateTime.Now, string.Format(Shared.Rm_GetString(resource, "PT"), descriptionPT), string.Format(Shared.Rm_GetString(resource, "EN"), descriptionEN), string.Format(Shared.Rm_GetString(resource, "FR"), descriptionFR), string.Format(Shared.Rm_GetString(resource, "ES"), descriptionES), app);
            } catch (Exception ex) {
                time.track.utils.Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Error add system audit: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Matching ignores case and spaces, so "J - 3" becomes "j-3" and gives a white background
        /// with blue text. The order of checks matters, because "f." is tested before "f-". The
        /// "h-", "f-", "a-" and "e" cases return the same color for background and text, and any
        /// unmatched text gets a white background with black text. There is no try block, so a null
        /// cellText throws.
        /// </summary>
        public System.Drawing.Color GetColorForCell(string cellText, bool backColor) {
            string cellTextLC = cellText.ToLower();
            cellTextLC = cellTextLC.Replace(" ", "");
            // Vacation cells take both colors from parameters as HTML color strings, which
            // ColorTranslator.FromHtml converts.
            if (cellTextLC.StartsWith("f.")) {
                if (backColor) {
                    return System.Drawing.ColorTranslator.FromHtml(_logic.Parameters.VacationsBackColor);
                }
                return System.Drawing.ColorTranslator.FromHtml(_logic.Parameters.VacationsTextColor);
            }
            if (cellTextLC.StartsWith("j-")) {
                if (backColor) {
                    return System.Drawing.Color.FromArgb(255, 255, 255);
                }
                return System.Drawing.Color.FromArgb(124, 146, 202); //azul
            }
            if (cellTextLC.StartsWith("i-")) {
                if (backColor) {
                    return System.Drawing.Color.FromArgb(255, 255, 255);
                }
                return System.Drawing.Color.FromArgb(231, 78, 52); //vermelho
            }
            if (cellTextLC.StartsWith("h-")) {
                return System.Drawing.Color.FromArgb(234, 132, 62); //laranja
            }
            if (cellTextLC.StartsWith("f-")) {
                return System.Drawing.Color.FromArgb(234, 216, 79); //amarelo
            }
            if (cellTextLC.StartsWith("a-")) {
                return System.Drawing.Color.FromArgb(124, 146, 202); //azul
            }
            if (cellTextLC == "e") {
                return System.Drawing.Color.FromArgb(176, 99, 168); //roxo
            }
            if (backColor) {
                return System.Drawing.Color.White;
            }
            return System.Drawing.Color.Black;
        }

        /// <summary>
        /// Recounts the used days as the sum of numberDays of the year's vacations, plus the
        /// absences that discount vacations. It then stores that count in the year's resume while
        /// keeping the stored total, older and code values.
        /// </summary>
        public void RefreshVacationsResume(string idEmployee, int year, string notes) {
            try {
                double Utilized = 0;
                DataTable dt = _logic.DbMethods.GetEmployeeAllVacationsYear(idEmployee, year);
                // The vacations table is not null-checked, so a null result throws and ends in the
                // log.
                for (int i = 0; i < dt.Rows.Count; i++) {
                    Utilized += Convert.ToDouble(dt.Rows[i]["numberDays"]);
                }
                DataTable dtAbsences = _logic.DbMethods.GetEmployeeAbsencesDiscountVacations(idEmployee, year, -1);
                if (dtAbsences != null) {
                    foreach (DataRow dr in dtAbsences.Rows) {
                        TimeSpan ts = new TimeSpan(Convert.ToInt32(dr["hours"]), Convert.ToInt32(dr["minutes"]), 0);

                        // An absence over 300 minutes counts as a full day and anything shorter as
                        // half a day. For example, 6h00 is 360 minutes and adds 1, while 4h30 is
                        // 270 minutes and adds 0.5.
                        if (ts.TotalMinutes > 300) {
                            Utilized = Utilized + 1;
                        } else {
                            Utilized = Utilized + 0.5;
                        }
                    }
                }

                DataTable dtResume = _logic.DbMethods.GetEmployeeYearVacationsResume(idEmployee, year);
                // When no resume exists yet, CalcVacationsResume creates one and it is read again.
                // If it is still missing, nothing is updated.
                if (dtResume == null || dtResume.Rows.Count == 0) {
                    CalcVacationsResume(idEmployee, year);
                    dtResume = _logic.DbMethods.GetEmployeeYearVacationsResume(idEmployee, year);
                }
                if (dtResume != null && dtResume.Rows.Count > 0) {
                    // A notes value of "-1" keeps the stored notes, and any other value replaces
                    // them.
                    _logic.DbMethods.UpdateVacationsResume(dtResume.Rows[0]["idVacationsResume"].ToString(), idEmployee, year, Convert.ToDouble(dtResume.Rows[0]["total"]), Utilized, Convert.ToDouble(dtResume.Rows[0]["older"]), dtResume.Rows[0]["code"].ToString(), notes == "-1" ? dtResume.Rows[0]["notes"].ToString() : notes);
                }
            } catch (Exception ex) {
                time.track.utils.Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Error refresh vacations resume" + ex.Message, ex);
            }
        }

        /// <summary>
        /// An odd number of movements on a day cannot be paired into entries and exits. In that
        /// case one exception is recorded against the first movement and true is returned. For
        /// example, 3 movements return true, while 0 or 2 return false. An error also returns
        /// false.
        /// </summary>
        public bool CheckExceptions(string idEmployee, DateTime date, DataTable todayMoviments) {
            try {
                if (todayMoviments.Rows.Count % 2 != 0) {
                    time.track.utils.Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "ApplicationCore (resumeWorkHours) - unable to calculate work hours because exist exceptions not trated.");
                    _logic.DbMethods.addException(date, idEmployee, todayMoviments.Rows[0]["idMoviments"].ToString(), "24c92363-f52f-44f1-b8c0-c10a09961cd8", 1, "O funcionário tem movimentos ímpares!");
                    return true;
                }
            } catch (Exception ex) {
                time.track.utils.Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : ""), ex);
            }
            return false;
        }

        /// <summary>
        /// Delegates to RecalcData for the selected employees over the period. The employee
        /// argument is passed as null with an empty id, and both flags are set to true.
        /// </summary>
        public void ReportRecalData(ArrayList selectedIdEmployees, DateTime startDate, DateTime endDate) {
            try {                
                RecalcData(null, "", startDate, endDate, true, true, selectedIdEmployees);
            } catch (Exception ex) {
                time.track.utils.Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : ""), ex);
            }
        }

        /// <summary>
        /// Loads the task movement rows and passes each one to the overload. The overload catches
        /// its own errors, so one bad row does not stop the rest.
        /// </summary>
        public void processTaskMoviments() {
            try {
                DataTable dt = _logic.DbMethods.GetTaskMoviments(1, "");
                if (dt != null && dt.Rows.Count > 0) {
                    time.track.utils.Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Task moviments not trated: " + dt.Rows.Count.ToString());
                    for (int i = 0; i < dt.Rows.Count; i++) {

                        processTaskMoviments(dt.Rows[i]["idTaskManagementMoviments"].ToString(), dt.Rows[i]["cardNumber"].ToString(), dt.Rows[i]["taskNumber"].ToString(), Convert.ToDateTime(dt.Rows[i]["date"]), dt.Rows[i]["ip"].ToString());
                    }
                }
            } catch (Exception ex) {
                time.track.utils.Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : ""), ex);
            }
        }

        /// <summary>
        /// Resolves a card reading plus task number into a time movement for the employee. The
        /// device and cost center come from the reader's IP, with fixed default ids when no device
        /// matches.
        /// </summary>
        public void processTaskMoviments(string idTaskManagementMoviments, string cardNumber, string taskNumber, DateTime date, string ip) {
            try {
                time.track.utils.Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "taskNumber before: " + taskNumber);
                // Keeps only what GetNumbers returns and removes any '%' characters, and the value
                // is logged before and after.
                taskNumber = Utils.GetNumbers(taskNumber).Replace("%", "");
                time.track.utils.Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "taskNumber after: " + taskNumber);

                string idDevices = "1b427d1e-48e0-43b4-b960-30020af78eaa";
                string idCostCenter = "623e6c22-5f51-469d-851e-818b95d5bf32";
                DataTable dtDev = _logic.DbMethods.GetDeviceByIp(ip);
                if (dtDev != null && dtDev.Rows.Count > 0) {
                    idDevices = dtDev.Rows[0]["idDevices"].ToString();
                    idCostCenter = dtDev.Rows[0]["idCostCenter"].ToString();
                }

                DataTable dt = _logic.DbMethods.GetEmployeeFromCardNumberWithoutUser(cardNumber);
                if (dt != null && dt.Rows.Count > 0) {
                    string newTaskNumber = "";
                    // The task is resolved first by code, then by barcode, using the found task's
                    // code. As a last step a new task is created whose code is the number itself.
                    DataTable dtTask = _logic.DbMethods.getTaskManagementByCode(taskNumber);
                    if (dtTask != null && dtTask.Rows.Count > 0) {
                        newTaskNumber = taskNumber;
                    } else {
                        dtTask = _logic.DbMethods.getTaskManagementByBarcodeNumber(taskNumber);
                        if (dtTask != null && dtTask.Rows.Count > 0) {
                            newTaskNumber = dtTask.Rows[0]["code"].ToString();
                        } else {
                            // An id of "-1" asks for a new task, and a return of "-1" is taken as
                            // failure. On failure newTaskNumber stays empty and no movement is
                            // made.
                            if (_logic.DbMethods.AddOrUpdateTaskManagement("-1", taskNumber, taskNumber, "0c478f84-30b1-4ee7-a636-295799c9be24", 1, taskNumber, "", "", "00000000-0000-0000-0000-000000000000", 0, 0, 0, 0, idCostCenter, taskNumber, "", DateTime.Now.Date, "", "", null, "", "", "", "", "", "", "", "", "", "", false) != "-1") {
                                newTaskNumber = taskNumber;
                            }
                        }
                    }
                    if (newTaskNumber != "") {
                        // The row's status is set to 1 only when NewMoviment returns true.
                        // Otherwise, as when the task could not be resolved, the row is left
                        // unchanged.
                        if (_logic.Core.NewMoviment(idDevices, 0, date, Convert.ToInt32(dt.Rows[0]["number"]), 0, false, newTaskNumber, false, -1, dt.Rows[0]["idEmployees"].ToString(), dt.Rows[0]["name"].ToString())) {
                            _logic.DbMethods.UpdateTaskManagementMoviments(idTaskManagementMoviments, 1);
                        }
                    }
                } else {
                    // An unknown card number sets status 2, without trying to resolve the task.
                    _logic.DbMethods.UpdateTaskManagementMoviments(idTaskManagementMoviments, 2);
                }
            } catch (Exception ex) {
                time.track.utils.Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "", ex);
            }
        }

        /// <summary>
        /// When the parameter is on, it adds the scheduled entry or exit, or a break movement, at
        /// its planned hour. This happens for a rejected movement that falls outside the matching
        /// window, and only if that window has no movements yet.
        /// </summary>
        public void CheckRejectedMovementsOutsideScheduleCreateMovementOnSchedule(string idEmployees, string idMoviments, DataTable dtMovements) {
            try {
                //caso o parâmetro esteja a true
                bool rejectedMovementsOutsideScheduleCreateMovementOnSchedule = _logic.Parameters.RejectedMovementsOutsideScheduleCreateMovementOnSchedule;
                // The global parameter is used unless the employee has differentParameters. In
                // that case a per-employee row with the same name overrides it.
                DataTable dtEmployee = _logic.DbMethods.getEmployee(idEmployees, false);
                if (dtEmployee != null && dtEmployee.Rows.Count > 0 && Convert.ToBoolean(dtEmployee.Rows[0]["differentParameters"])) {
                    DataTable dt = _logic.DbMethods.GetEmployeesParameters(idEmployees);
                    if (dt != null && dt.Rows.Count > 0) {
                        for (int i = 0; i < dt.Rows.Count; i++) {
                            if (dt.Rows[i]["name"].ToString() == "rejectedMovementsOutsideScheduleCreateMovementOnSchedule") {
                                rejectedMovementsOutsideScheduleCreateMovementOnSchedule = _logic.Parameters.ConvertToBolean(dt.Rows[i]);
                            }
                        }
                    }
                }
                if (rejectedMovementsOutsideScheduleCreateMovementOnSchedule) {
                    //caso exista um movimento rejeitado/atualizado
                    DataRow[] drs = dtMovements.Select($"idMoviments = '{idMoviments?.Replace("'", "''")}'");
                    if (drs.Length > 0) {
                        DateTime date = Convert.ToDateTime(drs[0]["date"]);// posso utilizar este pois o colaborador pode ter alterado o timezone na marcação
                        string movimentType = drs[0]["movimentType"].ToString();
                        //caso o colaborador tenha horário no dia de marcação e caso ele tenha folga este código não processa pois está caso contrário o colaborador pode não ter as pausas padrão
                        if (_logic.Core.HasEmployeeSchedule(idEmployees, date, out DataTable dtSchedule, out bool isHoliday, out bool isVacation) && dtSchedule != null && dtSchedule.Rows.Count > 0 && dtSchedule.Rows[0]["idSchedules"].ToString() != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af") {
                            //processar o movimento no horário
                            Schedules schedule = new Schedules(_logic, dtSchedule.Rows[0]["idSchedules"].ToString());

                            DateTime startDate = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0); //considerar as 00:00
                            startDate = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                            // The working day starts at midnight plus HourToChangeDay, one day
                            // earlier if StartPreviousDay is set, and lasts 24 hours minus one
                            // second. For example, a change hour of 17:00 gives 17:00 to 16:59:59
                            // of the next day.
                            startDate = startDate.AddHours(schedule.HourToChangeDay.Hour).AddMinutes(schedule.HourToChangeDay.Minute);
                            if (schedule.StartPreviousDay) {
                                startDate = startDate.AddDays(-1);
                            }
                            DateTime stopDate = startDate.AddDays(1).AddSeconds(-1);
                            //calcular as entradas e saídas do dia
                            DateTime entryHour = new DateTime(date.Year, date.Month, date.Day, schedule.EntryHour.Hour, schedule.EntryHour.Minute, schedule.EntryHour.Second);
                            // The schedule hour is moved by a day to fall inside that window. With
                            // a window of 17:00 to 16:59:59 and an entry at 08:00 on the same
                            // date, the entry moves to 08:00 the next day.
                            if (entryHour < startDate) {
                                entryHour = entryHour.AddDays(1);
                            }
                            if (entryHour > stopDate) {
                                entryHour = entryHour.AddDays(-1); //tratar o cenário em que o colaborador tem o dia a começar as 17:00 e o horário da entrada é as 18:00
                            }
                            // The window is widened by the time-of-day of StartEntryHour before
                            // the entry and StopEntryHour after it. For example, entry 09:00 with
                            // 00:30 and 01:00 gives 08:30 to 10:00.
                            DateTime startEntryHour = entryHour.AddHours(-schedule.StartEntryHour.Hour).AddMinutes(-schedule.StartEntryHour.Minute).AddSeconds(-schedule.StartEntryHour.Second);
                            DateTime stopEntryHour = entryHour.AddHours(schedule.StopEntryHour.Hour).AddMinutes(schedule.StopEntryHour.Minute).AddSeconds(schedule.StopEntryHour.Second);
                            DateTime exitHour = new DateTime(date.Year, date.Month, date.Day, schedule.ExitHour.Hour, schedule.ExitHour.Minute, schedule.ExitHour.Second);
                            if (exitHour < startDate) {
                                exitHour = exitHour.AddDays(1);
                            }
                            if (exitHour > stopDate) {
                                exitHour = exitHour.AddDays(-1); //tratar o cenário em que o colaborador tem o dia a começar as 17:00 e o horário da saída é as 18:00
                            }
                            // The exit window is built the same way around the adjusted exit hour.
                            DateTime startExitHour = exitHour.AddHours(-schedule.StartExitHour.Hour).AddMinutes(-schedule.StartExitHour.Minute).AddSeconds(-schedule.StartExitHour.Second);
                            DateTime stopExitHour = exitHour.AddHours(schedule.StopExitHour.Hour).AddMinutes(schedule.StopExitHour.Minute).AddSeconds(schedule.StopExitHour.Second);

                            // Only one branch runs. A movement before the entry window adds a
                            // ScheduleIN at the entry hour, and one after the exit window adds a
                            // ScheduleOUT at the exit hour.
                            if (date < startEntryHour) { // o dia começa as 10:00 e a entrada é as 11:00, caso o movimento seja as 09:00, entao fora dos limites
                                DataTable dt = _logic.DbMethods.GetAllEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployees, startEntryHour, stopEntryHour, false);
                                // A null query result creates nothing, just like a window that
                                // already has movements.
                                if (dt != null && dt.Rows.Count == 0) {
                                    _logic.DbMethods.addMoviment(entryHour, idEmployees, MovimentTypes.ScheduleIN.Identifier, "1b427d1e-48e0-43b4-b960-30020af78eaa", "", _logic.Parameters.UserAutentication.IdUser, "Movimento criado com a rejeição de um movimento fora do horário", "0", "", "", true, true, false);
                                }

                            } else if (date > stopExitHour) {// o dia termina as 20:00 e a saída é as 19:00, caso o movimento seja as 21:00, entao fora dos limites
                                DataTable dt = _logic.DbMethods.GetAllEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployees, startExitHour, stopExitHour, false);
                                if (dt != null && dt.Rows.Count == 0) {
                                    _logic.DbMethods.addMoviment(exitHour, idEmployees, MovimentTypes.ScheduleOUT.Identifier, "1b427d1e-48e0-43b4-b960-30020af78eaa", "", _logic.Parameters.UserAutentication.IdUser, "Movimento criado com a rejeição de um movimento fora do horário", "0", "", "", true, true, false);
                                }
                            } else if (movimentType == MovimentTypes.BreakIN.Identifier || movimentType == MovimentTypes.BreakOUT.Identifier) {
                                // ver pausas
                                schedule.LoadScheduleBreaks(startDate, stopDate, true);

                                foreach (Breaks breaks in schedule.BreaksList) {
                                    // Every break is checked on its own. A movement before a
                                    // break's entry window adds a BreakOUT at its EntryHour, and
                                    // one after its exit window adds a BreakIN at its ExitHour, so
                                    // several breaks can each get a movement.
                                    if (date < breaks.StartEntryHour) {
                                        DataTable dt = _logic.DbMethods.GetAllEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployees, breaks.StartEntryHour, breaks.StopEntryHour, false);
                                        if (dt != null && dt.Rows.Count == 0) {
                                            _logic.DbMethods.addMoviment(breaks.EntryHour, idEmployees, MovimentTypes.BreakOUT.Identifier, "1b427d1e-48e0-43b4-b960-30020af78eaa", "", _logic.Parameters.UserAutentication.IdUser, "Movimento criado com a rejeição de um movimento fora do horário", "0", "", "", true, true, false);
                                        }
                                    } else if (date > breaks.StopExitHour) {
                                        DataTable dt = _logic.DbMethods.GetAllEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployees, breaks.StartExitHour, breaks.StopExitHour, false);
                                        if (dt != null && dt.Rows.Count == 0) {
                                            _logic.DbMethods.addMoviment(breaks.ExitHour, idEmployees, MovimentTypes.BreakIN.Identifier, "1b427d1e-48e0-43b4-b960-30020af78eaa", "", _logic.Parameters.UserAutentication.IdUser, "Movimento criado com a rejeição de um movimento fora do horário", "0", "", "", true, true, false);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }



            } catch (Exception ex) {
                // Errors are logged with the account prefix and are not thrown, so the caller
                // cannot tell whether a movement was added.
                time.track.utils.Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : ""), ex);
            }
        }
    }
}
