/*
 * Every method here runs one SQL statement through the MainObject helpers and shares no state of
 * its own. Inserts make a GUID id in code and return it, or "-1" when ExecuteNonQuery gives a
 * negative result, while updates reduce that result to 0 or -1. An approval row is found by the
 * request's idGeneral, created once with AddApprovals and then rewritten whole by UpdateApprovals
 * as superiors act. A tracking row is added when the request is made, and later filled in either
 * with the decision or with the deletion, each by its own update.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Data
{
    // The approvals of the requests (absences, vacations, movements, extra hours), the superiors who approve them and the log of each request.
    public class Approvals : MainObject
    {
        // idGeneral is one id, or several joined as "a','b" for an IN-list.
        public DataTable GetApprovalsById(string idGeneral)
        {
            // InParameters adds its parameters to this list, and C# evaluates the arguments left
            // to right, so ToArray below runs only after the list is filled.
            List<SqlParameter> parameters = new List<SqlParameter>();
            // Wrapping the input in quotes turns "a','b" into "'a','b'" and a single id into "'a'"
            // before InParameters builds the IN-list text from it.
            return GetFromDBDataTable("SELECT idApprovals, typeOfApproval, idGeneral, idEmployeesWhoApproved, numberOfApprovals, levelOfApproval, approved FROM Approvals "
                + "WHERE idGeneral IN (" + InParameters("idGeneral", "'" + idGeneral + "'", parameters) + ")", parameters.ToArray());
        }

        /// <summary>
        /// idEmployeesWhoApproved is stored as given, in the same column that UpdateApprovals later
        /// overwrites.
        /// </summary>
        public string AddApprovals(string typeOfApproval, string idGeneral, string idEmployeesWhoApproved, int numberOfApprovals, int levelOfApproval, bool approved)
        {
            string idApprovals = Guid.NewGuid().ToString();
            // updatedAt is set on insert as well, so it always holds a value even before the first
            // update.
            int result = ExecuteNonQuery("INSERT INTO Approvals (idApprovals, typeOfApproval, idGeneral, idEmployeesWhoApproved, numberOfApprovals, levelOfApproval, approved, updatedAt) "
                + "VALUES (@id, @type, @idGeneral, @list, @numberOfApprovals, @levelOfApproval, @approved, @now)",
                new SqlParameter("@id", idApprovals), new SqlParameter("@type", typeOfApproval), new SqlParameter("@idGeneral", idGeneral), new SqlParameter("@list", idEmployeesWhoApproved),
                new SqlParameter("@numberOfApprovals", numberOfApprovals), new SqlParameter("@levelOfApproval", levelOfApproval), new SqlParameter("@approved", approved),
                new SqlParameter("@now", DateTime.Now));
            // A negative result from ExecuteNonQuery is the only sign of failure; any other value
            // returns the id created above.
            return result < 0 ? "-1" : idApprovals;
        }

        public int UpdateApprovals(string idApprovals, string idEmployeesWhoApproved, int numberOfApprovals, int levelOfApproval, bool approved)
        {
            // All four approval fields are replaced, not merged, so the caller must pass the
            // complete list and counters each time.
            int result = ExecuteNonQuery("UPDATE Approvals SET idEmployeesWhoApproved = @list, numberOfApprovals = @numberOfApprovals, levelOfApproval = @levelOfApproval, "
                + "approved = @approved, updatedAt = @now WHERE idApprovals = @id",
                new SqlParameter("@id", idApprovals), new SqlParameter("@list", idEmployeesWhoApproved), new SqlParameter("@numberOfApprovals", numberOfApprovals),
                new SqlParameter("@levelOfApproval", levelOfApproval), new SqlParameter("@approved", approved), new SqlParameter("@now", DateTime.Now));
            // Any non-negative result becomes 0, so the return value does not say how many rows
            // changed.
            return result < 0 ? -1 : 0;
        }

        // The superiors of the employee with their contacts, lowest level first.
        public DataTable GetEmployeeSuperior(string idEmployee)
        {
            // The inner join drops superiors whose employee row is missing or soft-deleted, so
            // fewer rows may come back than there are EmployeeSuperior links.
            return GetFromDBDataTable("SELECT es.idEmployeesSuperior, es.level, es.typeOfLevel, e.number, e.name, e.companyEmail, e.personalEmail, e.companyMobilePhone, e.personalMobilePhone "
                + "FROM EmployeeSuperior es INNER JOIN Employees e ON e.idEmployees = es.idEmployeesSuperior "
                + "WHERE es.deletedAt IS NULL AND e.deletedAt IS NULL AND es.idEmployees = @id ORDER BY es.level", new SqlParameter("@id", idEmployee));
        }

        public DataTable getTrackingRequestsByIdGeneral(string idGeneral)
        {
            // Deleted tracking rows are returned as well; the deleted column tells them apart, and
            // the oldest request comes first.
            return GetFromDBDataTable("SELECT idTrackingRequests, typeOfTracking, idGeneral, idEmployeesRequest, idEmployeesWhoMadeTheRequest, dateRequest, approvedRejected, "
                + "idEmployeesApprovedRejected, dateApprovedRejected, deleted, idEmployeesDeleted, dateDeleted FROM TrackingRequests WHERE idGeneral = @id ORDER BY dateRequest",
                new SqlParameter("@id", idGeneral));
        }

        public string addTrackingRequests(string typeOfTracking, string idGeneral, string idEmployeesRequest, DateTime dateRequest, string idEmployeesWhoMadeTheRequest)
        {
            // The id is made here so the caller gets it back without reading the row.
            string idTrackingRequests = Guid.NewGuid().ToString();
            // Only the request fields are written; the approval and deletion columns are left for
            // the two update methods.
            int result = ExecuteNonQuery("INSERT INTO TrackingRequests (idTrackingRequests, typeOfTracking, idGeneral, idEmployeesRequest, idEmployeesWhoMadeTheRequest, dateRequest) "
                + "VALUES (@id, @type, @idGeneral, @idEmployeesRequest, @idEmployeesWhoMadeTheRequest, @dateRequest)",
                new SqlParameter("@id", idTrackingRequests), new SqlParameter("@type", typeOfTracking), new SqlParameter("@idGeneral", idGeneral),
                new SqlParameter("@idEmployeesRequest", idEmployeesRequest), new SqlParameter("@idEmployeesWhoMadeTheRequest", idEmployeesWhoMadeTheRequest),
                new SqlParameter("@dateRequest", dateRequest));
            return result < 0 ? "-1" : idTrackingRequests;
        }

        // approvedRejected is "true" or "false"; idEmployeesApprovedRejected is one id or the ';'-list of them.
        public int updateTrackingRequestsApproved(string idTrackingRequests, string approvedRejected, string idEmployeesApprovedRejected, DateTime dateApprovedRejected)
        {
            // The status is bound as text, so the caller's "true" or "false" is stored exactly as
            // passed.
            int result = ExecuteNonQuery("UPDATE TrackingRequests SET approvedRejected = @status, idEmployeesApprovedRejected = @list, dateApprovedRejected = @date WHERE idTrackingRequests = @id",
                new SqlParameter("@id", idTrackingRequests), new SqlParameter("@status", approvedRejected), new SqlParameter("@list", idEmployeesApprovedRejected),
                new SqlParameter("@date", dateApprovedRejected));
            // Same mapping as UpdateApprovals: 0 unless ExecuteNonQuery reports failure.
            return result < 0 ? -1 : 0;
        }

        public int updateTrackingRequestsDeleted(string idTrackingRequests, string deleted, string idEmployeesDeleted, DateTime dateDeleted)
        {
            // Marks the request deleted without removing the row, so
            // getTrackingRequestsByIdGeneral still returns it.
            int result = ExecuteNonQuery("UPDATE TrackingRequests SET deleted = @status, idEmployeesDeleted = @list, dateDeleted = @date WHERE idTrackingRequests = @id",
                new SqlParameter("@id", idTrackingRequests), new SqlParameter("@status", deleted), new SqlParameter("@list", idEmployeesDeleted), new SqlParameter("@date", dateDeleted));
            return result < 0 ? -1 : 0;
        }
    }
}
