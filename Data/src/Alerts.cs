using System;
using System.Data;
using System.Data.SqlClient;

namespace Data
{
    // The alerts set for the employees, the e-mails and SMS queued for sending, the in-app mailbox and the system audit.
    public class Alerts : MainObject
    {
        public DataTable getEmployeesAlertsByEmployeeAndType(string idEmployee, string idAlertsType)
        {
            return GetFromDBDataTable("SELECT idEmployeesAlerts, idEmployees, idAlertsType, sendToEmployees, sendToEmployeesSMS, sendToSuperior, sendToSuperiorSMS, sendToSpecificEmail, "
                + "sendToSpecificSMS, employeesSubjectTemplate, employeesBodyTemplate, superiorSubjectTemplate, superiorBodyTemplate, mergeEmailsIntoOne FROM EmployeesAlerts "
                + "WHERE deletedAt IS NULL AND idEmployees = @id AND idAlertsType = @type", new SqlParameter("@id", idEmployee), new SqlParameter("@type", idAlertsType));
        }

        // arg4, arg5 and arg6: every caller passes "", false and false, and nothing shows what they stand for; they are not stored.
        public string AddAlertsEmail(string idEmployeesAlerts, string emailTo, string subject, string body, string arg4, bool arg5, bool arg6, bool mergeEmailsIntoOne)
        {
            return Insert("INSERT INTO AlertsEmail (idAlertsEmail, idEmployeesAlerts, emailTo, subject, body, mergeEmailsIntoOne, createdAt) "
                + "VALUES (@id, @idEmployeesAlerts, @emailTo, @subject, @body, @merge, @now)",
                new SqlParameter("@idEmployeesAlerts", idEmployeesAlerts), new SqlParameter("@emailTo", emailTo), new SqlParameter("@subject", subject), new SqlParameter("@body", body),
                new SqlParameter("@merge", mergeEmailsIntoOne));
        }

        // arg3: every caller passes false, and nothing shows what it stands for; it is not stored.
        public string AddAlertsSMS(string idEmployeesAlerts, string phone, string message, bool arg3)
        {
            return Insert("INSERT INTO AlertsSMS (idAlertsSMS, idEmployeesAlerts, phone, message, createdAt) VALUES (@id, @idEmployeesAlerts, @phone, @message, @now)",
                new SqlParameter("@idEmployeesAlerts", idEmployeesAlerts), new SqlParameter("@phone", phone), new SqlParameter("@message", message));
        }

        // toSuperiors: false for the notice to the employee of the outcome of a request, true for the notice of a request the employee made.
        public string AddMailBox(string idEmployee, string idAlertsType, DateTime occurrenceDate, string message, bool toSuperiors)
        {
            return Insert("INSERT INTO MailBox (idMailBox, idEmployees, idAlertsType, occurrenceDate, message, toSuperiors, createdAt) "
                + "VALUES (@id, @idEmployee, @idAlertsType, @occurrenceDate, @message, @toSuperiors, @now)",
                new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@idAlertsType", idAlertsType), new SqlParameter("@occurrenceDate", occurrenceDate),
                new SqlParameter("@message", message), new SqlParameter("@toSuperiors", toSuperiors));
        }

        public string insertSystemAudit(string idUser, string idSystemAuditType, DateTime date, string descriptionPT, string descriptionEN, string descriptionFR, string descriptionES, string app)
        {
            return Insert("INSERT INTO SystemAudit (idSystemAudit, idUser, idSystemAuditType, date, descriptionPT, descriptionEN, descriptionFR, descriptionES, app) "
                + "VALUES (@id, @idUser, @idSystemAuditType, @date, @descriptionPT, @descriptionEN, @descriptionFR, @descriptionES, @app)",
                new SqlParameter("@idUser", idUser), new SqlParameter("@idSystemAuditType", idSystemAuditType), new SqlParameter("@date", date),
                new SqlParameter("@descriptionPT", descriptionPT), new SqlParameter("@descriptionEN", descriptionEN), new SqlParameter("@descriptionFR", descriptionFR),
                new SqlParameter("@descriptionES", descriptionES), new SqlParameter("@app", app));
        }

        // Runs an INSERT whose @id is a new id (and @now the time when it names it); returns the id, or "-1" on failure.
        private string Insert(string sql, params SqlParameter[] parameters)
        {
            string id = Guid.NewGuid().ToString();
            var all = new SqlParameter[parameters.Length + 2];
            parameters.CopyTo(all, 0);
            all[parameters.Length] = new SqlParameter("@id", id);
            all[parameters.Length + 1] = new SqlParameter("@now", DateTime.Now);
            return ExecuteNonQuery(sql, all) < 0 ? "-1" : id;
        }
    }
}
