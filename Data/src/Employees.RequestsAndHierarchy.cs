/*
 * Builds SQL text with string.Format, runs reads through GetFromDB and writes through
 * ExecuteScalar, and hands the raw results back as DataTable or DataSet objects. It covers several
 * areas: pending and decided vacation, absence and movement requests for a set of departments;
 * queuing user and fingerprint updates for a device into CommandsGRPS; listing superior links; a
 * birthday list; pending absences and vacations for one employee; and changing an absence's
 * reason. Single ids and device text go through EscapeSqlLiteral before they are placed between
 * quotes. Id lists and date strings are inserted exactly as the caller gives them. Every read
 * method follows the same pattern: it returns the first result table, or the whole DataSet, when
 * the database returns one; otherwise it logs the statement and returns null.
 */
using System;
using System.Data;
using time.track.utils;
using static time.track.utils.Shared;

namespace Data
{
    public partial class Employees : MainObject
    {
        #region "Select SQL"
        #endregion

        #region "Methods Other"

        #region Mapa de Faltas

        /// <summary>
        /// Returns one table of tracking requests from the given departments whose filter date lies
        /// between startDate and endDate. The query is nine SELECTs joined by UNION, three for each
        /// request type (vacations, absences, moviments). For each type, one branch covers requests
        /// with no approver and no deleter, one covers requests that were approved or rejected but
        /// not deleted, and one covers requests that were both approved or rejected and deleted.
        /// All nine branches emit the same column list, so a missing approver or deleter appears as
        /// the all-zero GUID with an empty name. queryDepartments goes straight into an IN (...)
        /// clause, so it must already be a valid SQL list of department ids.
        /// </summary>
        public System.Data.DataTable getTrackingRequestsCompleteByDepartmentsAndDate(string queryDepartments, DateTime startDate, DateTime endDate, bool searchByOccurenceDate)
        {
            // By default all three request types are filtered on the date the request was made.
            string dateAbsence = "tr.dateRequest";
            string dateVacation = "tr.dateRequest";
            string dateMoviment = "tr.dateRequest";

            // When searching by occurrence date, each type is filtered on its own event column
            // instead. Absences use a.startDate, vacations use v.startDate, and movements use
            // m.date. As a result, a vacation requested before the range but starting inside it is
            // returned only when this flag is true.
            if(searchByOccurenceDate)
            {
                dateAbsence = "a.startDate";
                dateVacation = "v.startDate";
                dateMoviment = "m.date";
            }

            // Placeholders: {0} is the department list, {1} and {2} are the inclusive BETWEEN
            // bounds, and {3}, {4} and {5} are the date columns for absences, vacations and
            // movements. SET DATEFORMAT ymd makes SQL Server read the 'yyyy-MM-dd HH:mm:ss'
            // literals as year-month-day. Because the bounds carry a time, an endDate at 00:00:00
            // excludes anything later on that final day. UNION also drops rows that are identical
            // across branches. The final ORDER BY sorts the combined result by request date,
            // oldest first.
            string query = @"SET DATEFORMAT ymd 
                        SELECT tr.idTrackingRequests, tr.typeOfTracking, tr.idGeneral, tr.idEmployeesRequest, tr.idEmployeesWhoMadeTheRequest, tr.dateRequest, ISNULL(tr.approvedRejected, '') as approvedRejected, 
                        ISNULL(tr.idEmployeesApprovedRejected, '') as idEmployeesApprovedRejected, ISNULL(tr.dateApprovedRejected, '') as dateApprovedRejected, 
                        ISNULL(tr.deleted, '') as deleted, ISNULL(tr.idEmployeesDeleted, '') as idEmployeesDeleted, ISNULL(tr.dateDeleted, '') as dateDeleted, 
                        e1.idEmployees as idEmployeesRequest, e1.number as number, e1.name as name, e4.number as numberEmployeesWhoMadeTheRequest, e4.name as nameEmployeesWhoMadeTheRequest,
                        '00000000-0000-0000-0000-000000000000' as idEmployeesApprovedRejected, '' as nameEmployeeApprove, 
                        '00000000-0000-0000-0000-000000000000' as idEmployeesDeleted,'' as nameEmployeeDeleted, 
                        v.startDate as dateType, '' as notes
                        FROM TrackingRequests tr, Employees e1, Employees e4, Vacations v
                        WHERE tr.idEmployeesRequest = e1.idEmployees AND tr.idEmployeesWhoMadeTheRequest = e4.idEmployees
                        AND tr.idEmployeesApprovedRejected IS NULL
                        AND tr.idEmployeesDeleted IS NULL
                        AND tr.typeOfTracking = 'vacations'
                        AND tr.idGeneral = v.idVacations
                        AND e1.idDepartment in ({0})
                        AND {4} BETWEEN '{1}' AND '{2}'

                        UNION 

                        SELECT tr.idTrackingRequests, tr.typeOfTracking, tr.idGeneral, tr.idEmployeesRequest, tr.idEmployeesWhoMadeTheRequest, tr.dateRequest, ISNULL(tr.approvedRejected, '') as approvedRejected, 
                        ISNULL(tr.idEmployeesApprovedRejected, '') as idEmployeesApprovedRejected, ISNULL(tr.dateApprovedRejected, '') as dateApprovedRejected, 
                        ISNULL(tr.deleted, '') as deleted, ISNULL(tr.idEmployeesDeleted, '') as idEmployeesDeleted, ISNULL(tr.dateDeleted, '') as dateDeleted, 
                        e1.idEmployees as idEmployeesRequest, e1.number as number, e1.name as name, e4.number as numberEmployeesWhoMadeTheRequest, e4.name as nameEmployeesWhoMadeTheRequest,
                        e2.idEmployees as idEmployeesApprovedRejected, e2.name as nameEmployeeApprove, 
                        '00000000-0000-0000-0000-000000000000' as idEmployeesDeleted,'' as nameEmployeeDeleted, 
                        v.startDate as dateType, '' as notes
                        FROM TrackingRequests tr, Employees e1, Employees e2, Vacations v, Employees e4
                        WHERE tr.idEmployeesRequest = e1.idEmployees AND tr.idEmployeesWhoMadeTheRequest = e4.idEmployees
                        AND tr.idEmployeesApprovedRejected = e2.idEmployees
                        AND tr.idEmployeesDeleted IS NULL
                        AND tr.typeOfTracking = 'vacations'
                        AND tr.idGeneral = v.idVacations
                        AND e1.idDepartment in ({0})
                        AND {4} BETWEEN '{1}' AND '{2}'

                        UNION 

                        SELECT tr.idTrackingRequests, tr.typeOfTracking, tr.idGeneral, tr.idEmployeesRequest, tr.idEmployeesWhoMadeTheRequest, tr.dateRequest, ISNULL(tr.approvedRejected, '') as approvedRejected, 
                        ISNULL(tr.idEmployeesApprovedRejected, '') as idEmployeesApprovedRejected, ISNULL(tr.dateApprovedRejected, '') as dateApprovedRejected, 
                        ISNULL(tr.deleted, '') as deleted, ISNULL(tr.idEmployeesDeleted, '') as idEmployeesDeleted, ISNULL(tr.dateDeleted, '') as dateDeleted, 
                        e1.idEmployees as idEmployeesRequest, e1.number as number, e1.name as name, e4.number as numberEmployeesWhoMadeTheRequest, e4.name as nameEmployeesWhoMadeTheRequest,
                        e2.idEmployees as idEmployeesApprovedRejected, e2.name as nameEmployeeApprove, 
                        e3.idEmployees as idEmployeesDeleted, e3.name as nameEmployeeDeleted, 
                        v.startDate as dateType, '' as notes
                        FROM TrackingRequests tr, Employees e1, Employees e2, Employees e3, Vacations v, Employees e4
                        WHERE tr.idEmployeesRequest = e1.idEmployees AND tr.idEmployeesWhoMadeTheRequest = e4.idEmployees
                        AND tr.idEmployeesApprovedRejected = e2.idEmployees
                        AND tr.idEmployeesDeleted = e3.idEmployees
                        AND tr.typeOfTracking = 'vacations'
                        AND tr.idGeneral = v.idVacations
                        AND e1.idDepartment in ({0})
                        AND {4} BETWEEN '{1}' AND '{2}'

                        UNION

                        SELECT tr.idTrackingRequests, tr.typeOfTracking, tr.idGeneral, tr.idEmployeesRequest, tr.idEmployeesWhoMadeTheRequest, tr.dateRequest, ISNULL(tr.approvedRejected, '') as approvedRejected, 
                        ISNULL(tr.idEmployeesApprovedRejected, '') as idEmployeesApprovedRejected, ISNULL(tr.dateApprovedRejected, '') as dateApprovedRejected, 
                        ISNULL(tr.deleted, '') as deleted, ISNULL(tr.idEmployeesDeleted, '') as idEmployeesDeleted, ISNULL(tr.dateDeleted, '') as dateDeleted, 
                        e1.idEmployees as idEmployeesRequest, e1.number as number, e1.name as name, e4.number as numberEmployeesWhoMadeTheRequest, e4.name as nameEmployeesWhoMadeTheRequest,
                        '00000000-0000-0000-0000-000000000000' as idEmployeesApprovedRejected, '' as nameEmployeeApprove, 
                        '00000000-0000-0000-0000-000000000000' as idEmployeesDeleted,'' as nameEmployeeDeleted, 
                        a.startDate as dateType, r.name as notes
                        FROM TrackingRequests tr, Employees e1, Absences a, Reasons r, Employees e4
                        WHERE tr.idEmployeesRequest = e1.idEmployees AND tr.idEmployeesWhoMadeTheRequest = e4.idEmployees
                        AND tr.idEmployeesApprovedRejected IS NULL
                        AND tr.idEmployeesDeleted IS NULL
                        AND tr.typeOfTracking = 'absences'
                        AND tr.idGeneral = a.idAbsences
                        AND r.idReasons = a.reason
                        AND e1.idDepartment in ({0})
                        AND {3} BETWEEN '{1}' AND '{2}'

                        UNION 

                        SELECT tr.idTrackingRequests, tr.typeOfTracking, tr.idGeneral, tr.idEmployeesRequest, tr.idEmployeesWhoMadeTheRequest, tr.dateRequest, ISNULL(tr.approvedRejected, '') as approvedRejected, 
                        ISNULL(tr.idEmployeesApprovedRejected, '') as idEmployeesApprovedRejected, ISNULL(tr.dateApprovedRejected, '') as dateApprovedRejected, 
                        ISNULL(tr.deleted, '') as deleted, ISNULL(tr.idEmployeesDeleted, '') as idEmployeesDeleted, ISNULL(tr.dateDeleted, '') as dateDeleted, 
                        e1.idEmployees as idEmployeesRequest, e1.number as number, e1.name as name, e4.number as numberEmployeesWhoMadeTheRequest, e4.name as nameEmployeesWhoMadeTheRequest,
                        e2.idEmployees as idEmployeesApprovedRejected, e2.name as nameEmployeeApprove, 
                        '00000000-0000-0000-0000-000000000000' as idEmployeesDeleted,'' as nameEmployeeDeleted, 
                        a.startDate as dateType, r.name as notes
                        FROM TrackingRequests tr, Employees e1, Employees e2, Absences a, Reasons r, Employees e4
                        WHERE tr.idEmployeesRequest = e1.idEmployees AND tr.idEmployeesWhoMadeTheRequest = e4.idEmployees
                        AND tr.idEmployeesApprovedRejected = e2.idEmployees
                        AND tr.idEmployeesDeleted IS NULL
                        AND tr.typeOfTracking = 'absences'
                        AND tr.idGeneral = a.idAbsences
                        AND r.idReasons = a.reason
                        AND e1.idDepartment in ({0})
                        AND {3} BETWEEN '{1}' AND '{2}'

                        UNION 

                        SELECT tr.idTrackingRequests, tr.typeOfTracking, tr.idGeneral, tr.idEmployeesRequest, tr.idEmployeesWhoMadeTheRequest, tr.dateRequest, ISNULL(tr.approvedRejected, '') as approvedRejected, 
                        ISNULL(tr.idEmployeesApprovedRejected, '') as idEmployeesApprovedRejected, ISNULL(tr.dateApprovedRejected, '') as dateApprovedRejected, 
                        ISNULL(tr.deleted, '') as deleted, ISNULL(tr.idEmployeesDeleted, '') as idEmployeesDeleted, ISNULL(tr.dateDeleted, '') as dateDeleted, 
                        e1.idEmployees as idEmployeesRequest, e1.number as number, e1.name as name, e4.number as numberEmployeesWhoMadeTheRequest, e4.name as nameEmployeesWhoMadeTheRequest,
                        e2.idEmployees as idEmployeesApprovedRejected, e2.name as nameEmployeeApprove, 
                        e3.idEmployees as idEmployeesDeleted, e3.name as nameEmployeeDeleted, 
                        a.startDate as dateType, r.name as notes
                        FROM TrackingRequests tr, Employees e1, Employees e2, Employees e3, Absences a, Reasons r, Employees e4
                        WHERE tr.idEmployeesRequest = e1.idEmployees AND tr.idEmployeesWhoMadeTheRequest = e4.idEmployees
                        AND tr.idEmployeesApprovedRejected = e2.idEmployees
                        AND tr.idEmployeesDeleted = e3.idEmployees
                        AND tr.typeOfTracking = 'absences'
                        AND tr.idGeneral = a.idAbsences
                        AND r.idReasons = a.reason
                        AND e1.idDepartment in ({0})
                        AND {3} BETWEEN '{1}' AND '{2}'

                        UNION

                        SELECT tr.idTrackingRequests, tr.typeOfTracking, tr.idGeneral, tr.idEmployeesRequest, tr.idEmployeesWhoMadeTheRequest, tr.dateRequest, ISNULL(tr.approvedRejected, '') as approvedRejected, 
                        ISNULL(tr.idEmployeesApprovedRejected, '') as idEmployeesApprovedRejected, ISNULL(tr.dateApprovedRejected, '') as dateApprovedRejected, 
                        ISNULL(tr.deleted, '') as deleted, ISNULL(tr.idEmployeesDeleted, '') as idEmployeesDeleted, ISNULL(tr.dateDeleted, '') as dateDeleted, 
                        e1.idEmployees as idEmployeesRequest, e1.number as number, e1.name as name, e4.number as numberEmployeesWhoMadeTheRequest, e4.name as nameEmployeesWhoMadeTheRequest,
                        '00000000-0000-0000-0000-000000000000' as idEmployeesApprovedRejected, '' as nameEmployeeApprove, 
                        '00000000-0000-0000-0000-000000000000' as idEmployeesDeleted,'' as nameEmployeeDeleted, 
                        m.date as dateType, m.justification as notes
                        FROM TrackingRequests tr, Employees e1, Moviments m, Employees e4
                        WHERE tr.idEmployeesRequest = e1.idEmployees AND tr.idEmployeesWhoMadeTheRequest = e4.idEmployees
                        AND tr.idEmployeesApprovedRejected IS NULL
                        AND tr.idEmployeesDeleted IS NULL
                        AND tr.typeOfTracking = 'moviments'
                        AND tr.idGeneral = m.idMoviments
                        AND e1.idDepartment in ({0})
                        AND {5} BETWEEN '{1}' AND '{2}'

                        UNION 

                        SELECT tr.idTrackingRequests, tr.typeOfTracking, tr.idGeneral, tr.idEmployeesRequest, tr.idEmployeesWhoMadeTheRequest, tr.dateRequest, ISNULL(tr.approvedRejected, '') as approvedRejected, 
                        ISNULL(tr.idEmployeesApprovedRejected, '') as idEmployeesApprovedRejected, ISNULL(tr.dateApprovedRejected, '') as dateApprovedRejected, 
                        ISNULL(tr.deleted, '') as deleted, ISNULL(tr.idEmployeesDeleted, '') as idEmployeesDeleted, ISNULL(tr.dateDeleted, '') as dateDeleted, 
                        e1.idEmployees as idEmployeesRequest, e1.number as number, e1.name as name, e4.number as numberEmployeesWhoMadeTheRequest, e4.name as nameEmployeesWhoMadeTheRequest,
                        e2.idEmployees as idEmployeesApprovedRejected, e2.name as nameEmployeeApprove, 
                        '00000000-0000-0000-0000-000000000000' as idEmployeesDeleted,'' as nameEmployeeDeleted, 
                        m.date as dateType, m.justification as notes
                        FROM TrackingRequests tr, Employees e1, Employees e2, Moviments m, Employees e4
                        WHERE tr.idEmployeesRequest = e1.idEmployees AND tr.idEmployeesWhoMadeTheRequest = e4.idEmployees
                        AND tr.idEmployeesApprovedRejected = e2.idEmployees
                        AND tr.idEmployeesDeleted IS NULL
                        AND tr.typeOfTracking = 'moviments'
                        AND tr.idGeneral = m.idMoviments
                        AND e1.idDepartment in ({0})
                        AND {5} BETWEEN '{1}' AND '{2}'

                        UNION 

                        SELECT tr.idTrackingRequests, tr.typeOfTracking, tr.idGeneral, tr.idEmployeesRequest, tr.idEmployeesWhoMadeTheRequest, tr.dateRequest, ISNULL(tr.approvedRejected, '') as approvedRejected, 
                        ISNULL(tr.idEmployeesApprovedRejected, '') as idEmployeesApprovedRejected, ISNULL(tr.dateApprovedRejected, '') as dateApprovedRejected, 
                        ISNULL(tr.deleted, '') as deleted, ISNULL(tr.idEmployeesDeleted, '') as idEmployeesDeleted, ISNULL(tr.dateDeleted, '') as dateDeleted, 
                        e1.idEmployees as idEmployeesRequest, e1.number as number, e1.name as name, e4.number as numberEmployeesWhoMadeTheRequest, e4.name as nameEmployeesWhoMadeTheRequest,
                        e2.idEmployees as idEmployeesApprovedRejected, e2.name as nameEmployeeApprove, 
                        e3.idEmployees as idEmployeesDeleted, e3.name as nameEmployeeDeleted, 
                        m.date as dateType, m.justification as notes
                        FROM TrackingRequests tr, Employees e1, Employees e2, Employees e3, Moviments m, Employees e4
                        WHERE tr.idEmployeesRequest = e1.idEmployees AND tr.idEmployeesWhoMadeTheRequest = e4.idEmployees
                        AND tr.idEmployeesApprovedRejected = e2.idEmployees
                        AND tr.idEmployeesDeleted = e3.idEmployees
                        AND tr.typeOfTracking = 'moviments'
                        AND tr.idGeneral = m.idMoviments
                        AND e1.idDepartment in ({0})
                        AND {5} BETWEEN '{1}' AND '{2}'

                        ORDER BY tr.dateRequest ASC
                        ";

            // The argument order must match the placeholder indices: dateAbsence is {3},
            // dateVacation is {4} and dateMoviment is {5}. Both dates are rendered to the second,
            // so milliseconds are dropped.
            query = string.Format(query, queryDepartments, 
                SharedUtils.DateTimeToString(startDate, "yyyy-MM-dd HH:mm:ss"), 
                SharedUtils.DateTimeToString(endDate, "yyyy-MM-dd HH:mm:ss"),
                dateAbsence,
                dateVacation,
                dateMoviment);

            // An empty match still yields a table with zero rows. Null is returned only when no
            // DataSet or no table comes back.
            System.Data.DataSet ds = GetFromDB(query);
            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
            }

            // The failing statement is logged at Info level before the error line, so the exact
            // SQL sent can be found next to the error.
            Log.Info(query);
            Log.Error("Error select !");
            return null;
        }

        #endregion

        #region Terminais

        /// <summary>
        /// Queues a user-info update for a device and returns the id of the queued command. The
        /// method first records the action through aux.CreateCommand, passing the device, a fixed
        /// identifier, a pipe-separated settings string, the acting user and a Portuguese
        /// description. It then inserts one CommandsGRPS row holding the tab-separated "DATA UPDATE
        /// USERINFO" text, with STATE "0", addressed by serialNumber. Nothing is sent to the device
        /// from here. The method only writes the row.
        /// </summary>
        public string addUserToDevice(string PIN, string Name, string Pri, string Password, string Card, string Grp, string Tz, string serialNumber, string cardNumber, string idDevice, string idUser)
        {
            // bool values concatenate as "True". For PIN "12" and Pri "0" the settings string is
            // "12|True|True|True|True|True|0|15|True".
            aux.CreateCommand(idDevice, "add7ddcc-15c5-44a1-a766-b4a42aefc29a", PIN+"|"+ true + "|" + true + "|" + true + "|" + true + "|" + true + "|" + 
                Pri + "|" + 15 + "|" + true, idUser, "Enviar utilizador número "+PIN+" para o terminal");

            // Blocks the calling thread for 100 ms between the CreateCommand call and building the
            // device command.
            System.Threading.Thread.Sleep(100);

            // Fields are separated by tab characters, and those tabs are stored in the COMMAND
            // column unchanged.
            string command = "DATA UPDATE USERINFO PIN={0}\tName={1}\tPri={2}\tPasswd={3}\tCard={4}\tGrp={5}\tTZ={6}";

            // A cardNumber of "-1" selects the other format. Any other value is written bare as
            // Card and the Card parameter is ignored. For cardNumber "5501" the text contains
            // "Card=5501".
            if (cardNumber != "-1")
            {
                command = string.Format(command, PIN, Name, Pri, Password, cardNumber, Grp, Tz);
            }
            else
            {
                // With cardNumber "-1", the Card parameter is written inside square brackets
                // instead. For Card "ABC" the text contains "Card=[ABC]".
                command = "DATA UPDATE USERINFO PIN={0}\tName={1}\tPri={2}\tPasswd={3}\tCard=[{4}]\tGrp={5}\tTZ={6}";
                command = string.Format(command, PIN, Name, Pri, Password, Card, Grp, Tz);
            }
            
            // A fresh GUID is both the row key and the return value, so the caller can look up
            // this queued command later.
            Guid idCommand = Guid.NewGuid();
            string query = "INSERT INTO CommandsGRPS (idCommandsGRPS, COMMAND, STATE, serialNumber, createdAt) VALUES ('{0}', '{1}', '{2}', '{3}', '{4}')";
            // Only the command text and the serial number are escaped. createdAt uses local time
            // with milliseconds, and STATE starts at "0".
            query = string.Format(query, idCommand, EscapeSqlLiteral(command), "0", EscapeSqlLiteral(serialNumber), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));

            // The value ExecuteScalar returns is discarded, and the method returns the id whatever
            // the insert did.
            this.ExecuteScalar(query, false, false);

            return idCommand.ToString();
        }

        /// <summary>
        /// Queues a fingerprint-template update for a device as a "DATA UPDATE FINGERTMP" row in
        /// CommandsGRPS, using the same STATE "0", serial number and timestamp scheme as
        /// addUserToDevice. It returns the new command id. Unlike the user variant, it makes no
        /// aux.CreateCommand call.
        /// </summary>
        public string addUserFPToDevice(string PIN, string FPID, string Valid, string TMP, string serialNumber, string idDevice, string idUser)
        {
            System.Threading.Thread.Sleep(100);

            // Fields are tab-separated, with FID taking FPID, and Size is derived from the
            // template rather than passed in.
            string command = "DATA UPDATE FINGERTMP PIN={0}\tFID={1}\tSize={2}\tValid={3}\tTMP={4}";
            
            // Size is the character count of TMP. A 1,024-character template gives "Size=1024". A
            // null TMP throws a NullReferenceException here, before anything is written.
            command = string.Format(command, PIN, FPID, TMP.Length, Valid, TMP);

            // As in addUserToDevice, the GUID both keys the row and is what the caller receives
            // back.
            Guid idCommand = Guid.NewGuid();
            string query = "INSERT INTO CommandsGRPS (idCommandsGRPS, COMMAND, STATE, serialNumber, createdAt) VALUES ('{0}', '{1}', '{2}', '{3}', '{4}')";
            // The whole command, template included, is escaped as one SQL string literal.
            query = string.Format(query, idCommand, EscapeSqlLiteral(command), "0", EscapeSqlLiteral(serialNumber), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));


            this.ExecuteScalar(query, false, false);

            return idCommand.ToString();
        }

        /// <summary>
        /// Doubles every single quote so the value stays inside a '...' literal. For example,
        /// "O'Neil" becomes "O''Neil". Null is returned unchanged, and string.Format then renders
        /// it as an empty string.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #endregion

        #region Menu Gestão de Superiores

        /// <summary>
        /// Lists the active superior links of the given employees, one row per link, with the
        /// employee's department and the superior's number and name. Links with deletedAt set are
        /// ignored. Only enabled employees whose typeOfApproval is 0, 3 or 4 are included, and the
        /// rows are ordered by employee number. Employees with no active link produce no rows here.
        /// listIdEmployees is inserted into IN (...) as given and must already be a quoted,
        /// comma-separated id list.
        /// </summary>
        public System.Data.DataTable GetAllEmployeeSuperior(string listIdEmployees)
        {
             string sql = string.Format("SELECT e1.number, e1.name, d.name as department, e2.number as numberSup, e2.name as nameSup, es.level, es.typeOfLevel\r\n\r\n" +
                "                                        FROM Employees e1, Department d, Employees e2, EmployeeSuperior es\r\n\r\n" +
                "                                        WHERE e1.idDepartment = d.idDepartment \r\n" +
                "                                        AND e1.idEmployees = es.idEmployees \r\n" +
                "                                        AND e2.idEmployees = es.idEmployeesSuperior\r\n" +
                "                                        AND e1.enable = 'True' AND (e1.typeOfApproval = 0 OR e1.typeOfApproval = 3 OR e1.typeOfApproval = 4) \r\n" +
                                        "                                        AND es.deletedAt IS NULL\r\n"+
                "                                        AND e1.idEmployees in ({0})\r\n\r\n" +
                "                                        ORDER BY e1.number ", listIdEmployees);

            // The caller gets the first table, which may be empty, or null after the logging
            // below.
            DataSet ds = GetFromDB(sql);

            

            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
            }

           

            Log.Info(sql);
            Log.Error("Error select !");
            return null;
        }

        /// <summary>
        /// Lists the people below the given superiors, using the same columns and link rules as
        /// GetAllEmployeeSuperior. Here the id list, the enable check and the typeOfApproval 0/3/4
        /// check apply to the superior (e2), not to the subordinate. Rows are ordered by the
        /// superior's number.
        /// </summary>
        public System.Data.DataTable GetAllEmployeeSubordinate(string listIdEmployees)
        {
            string sql = string.Format("SELECT e1.number, e1.name, d.name as department, e2.number as numberSup, e2.name as nameSup, es.level, es.typeOfLevel\r\n\r\n" +
               "                                        FROM Employees e1, Department d, Employees e2, EmployeeSuperior es\r\n\r\n" +
               "                                        WHERE e1.idDepartment = d.idDepartment \r\n" +
               "                                        AND e1.idEmployees = es.idEmployees \r\n" +
               "                                        AND e2.idEmployees = es.idEmployeesSuperior\r\n" +
               "                                        AND e2.enable = 'True' AND (e2.typeOfApproval = 0 OR e2.typeOfApproval = 3 OR e2.typeOfApproval = 4) \r\n" +
                "                                        AND es.deletedAt IS NULL\r\n"+
               "                                        AND e2.idEmployees in ({0})\r\n\r\n" +
               "                                        ORDER BY e2.number ", listIdEmployees);

            // Returns the first table, or null after logging, following the same pattern as the
            // other reads.
            DataSet ds = GetFromDB(sql);



            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
            }



            Log.Info(sql);
            Log.Error("Error select !");
            return null;
        }

        /// <summary>
        /// Lists enabled employees from the given id list that have no active EmployeeSuperior row,
        /// restricted to typeOfApproval 0, 3 or 4. Constant placeholders fill the superior columns:
        /// empty numberSup and nameSup, level 0 and an empty typeOfLevel. This keeps the column
        /// names identical to the two methods above.
        /// </summary>
        public System.Data.DataTable GetAllEmployeeWithoutSuperior(string listIdEmployees)
        {
            string sql = string.Format("SELECT e1.number, e1.name, d.name as department, '' as numberSup, '' as nameSup, 0 as level, '' as typeOfLevel\r\n\r\n" +
                "                                        FROM Employees e1, Department d\r\n\r\n" +
                "                                        WHERE e1.idDepartment = d.idDepartment \r\n" +
                "                                        AND e1.idEmployees NOT IN " +
                "(SELECT es.idEmployees FROM EmployeeSuperior es WHERE es.deletedAt IS NULL)\r\n" +
                "                                        AND e1.enable = 'True' "+
                                                      "AND (e1.typeOfApproval = 0 OR e1.typeOfApproval = 3 OR e1.typeOfApproval = 4)\r\n"+
                "                                        AND e1.idEmployees in ({0})\r\n\r\n" +
                "                                        ORDER BY e1.number ", listIdEmployees);

            // Returns the first table, or null after logging.
            DataSet ds = GetFromDB(sql);



            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
            }



            Log.Info(sql);
            Log.Error("Error select !");
            return null;
        }

        #endregion

        #region Enviar Notificações

        /// <summary>
        /// Returns enabled employees with typeOfApproval 0, 3 or 4 whose auxiliar column equals the
        /// month and day of date, or equals '-1'. The rows are ordered by number and passed through
        /// decryptEmployees before being returned. For a date on 7 March, the filter value is
        /// "0307".
        /// </summary>
        public System.Data.DataTable GetEmployeesListOfBirthday(DateTime date)
        {
            // Only {0} appears in the format string, so only the "MMdd" text reaches the SQL.
            string sql = string.Format("SELECT e1.idEmployees, e1.name, e1.number, e1.dateBirth, d.name as depName, e1.photo, e1.auxiliar\r\n\r\n" +
                "                                        FROM Employees e1, Department d\r\n\r\n" +
                "                                        WHERE e1.idDepartment = d.idDepartment \r\n" +
                "                                        AND e1.enable = 'True' AND (e1.typeOfApproval = 0 OR e1.typeOfApproval = 3 OR e1.typeOfApproval = 4)\r\n" +   
                "                                        AND (auxiliar = '{0}' OR auxiliar = '-1')\r\n\r\n" +
                "                                        ORDER BY e1.number ", date.ToString("MMdd"), date.Day, date.Month);

            // Unlike the other reads, the table is not returned directly. On success it goes to
            // decryptEmployees first.
            DataSet ds = GetFromDB(sql);



            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    return decryptEmployees(ds.Tables[0]);
                }
            }



            Log.Info(sql);
            Log.Error("Error select !");
            return null;
        }


        #endregion

        #region Gestão de Aprovações

        /// <summary>
        /// Returns a table with the idDepartment of one employee. The table has no rows when the id
        /// matches no employee. The id is escaped before it is quoted.
        /// </summary>
        public System.Data.DataTable GetEmployeeDepartment(string idEmployees)
        {
            string sql = string.Format("SELECT idDepartment FROM Employees WHERE idEmployees =  '{0}' ", EscapeSqlLiteral(idEmployees));

            DataSet ds = GetFromDB(sql);



            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
            }



            Log.Info(sql);
            Log.Error("Error select !");
            return null;
        }

        /// <summary>
        /// Returns the whole DataSet of one employee's absences in which either approved or
        /// approvedBySuperior is 'False'. Absences are joined to their reason, their employee link
        /// and the department, and ordered by start date. Both the absence and the employee-absence
        /// link must have a NULL deletedAt. The reason columns (colours, counting and export flags)
        /// come back with each row.
        /// </summary>
        public DataSet GetAbsencesToApproveAdmin(string idEmployees)
        {
            string sqlgetabsences = string.Format("SET DATEFORMAT ymd SELECT Absences.idAbsences, startDate, endDate, numberDays, r.name as 'nameReason', Absences.approved, Absences.comments, e.name as 'nameEmployee', e.number as 'number', e.idEmployees as 'idEmployee', dp.idDepartment, dp.name as 'department', Absences.hours, Absences.minutes, Absences.justify, r.backColor, r.textColor, Absences.approvedBySuperior, r.idReasons, r.countAbsenteeism, r.discountFromExpectedHours, e.idEmployees, r.countToEffectiveHours, r.discountFromCompensatoryBreak, r.isExported, r.backColorYellowExportGerhup, r.differentColorsWhenMovements, r.backColorWhenMovements, r.textColorWhenMovements, r.alertsWhenMovements, r.abbreviation, r.mandatoryAddJustificationDocument, r.absenceTimeIsAddedToTheEffectiveHoursColumn, r.addAbsencesOnHolidaysIfHaveSchedule, r.countAsDayOff\r\n" +
                "                FROM Absences, reasons r, EmployeeAbsences as ea, Employees as e, Department as dp \r\n" +
                "                WHERE Absences.deletedAt IS NULL AND ea.deletedAt IS NULL AND Absences.idAbsences = ea.idAbsences AND Absences.reason = r.idReasons AND ea.idEmployee = e.idEmployees \r\n" +
                "                AND dp.idDepartment = e.idDepartment AND e.idEmployees = '{0}' AND (Absences.approved = 'False' OR Absences.approvedBySuperior = 'False' ) ORDER BY startdate ASC", EscapeSqlLiteral(idEmployees));

            // The check below only looks at the table count. The DataSet is then returned as it
            // is, so callers read Tables[0].
            DataSet ds = GetFromDB(sqlgetabsences);

            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    return ds;
                }
            }

            Log.Info(sqlgetabsences);
            Log.Error("Error getting GetAbsencesToApproveAdmin!");
            return null;
        }

        /// <summary>
        /// Same selection and columns as GetAbsencesToApproveAdmin, further limited to absences
        /// whose startDate lies between startTime and endTime, both ends inclusive. The bounds are
        /// rendered to the second, and SET DATEFORMAT ymd makes SQL Server read them as
        /// year-month-day.
        /// </summary>
        public DataSet GetAbsencesToApproveAdminByDate(string idEmployees, DateTime startTime, DateTime endTime)
        {
            string sqlgetabsences = string.Format("SET DATEFORMAT ymd SELECT Absences.idAbsences, startDate, endDate, numberDays, r.name as 'nameReason', Absences.approved, Absences.comments, e.name as 'nameEmployee', e.number as 'number', e.idEmployees as 'idEmployee', dp.idDepartment, dp.name as 'department', Absences.hours, Absences.minutes, Absences.justify, r.backColor, r.textColor, Absences.approvedBySuperior, r.idReasons, r.countAbsenteeism, r.discountFromExpectedHours, e.idEmployees, r.countToEffectiveHours, r.discountFromCompensatoryBreak, r.isExported, r.backColorYellowExportGerhup, r.differentColorsWhenMovements, r.backColorWhenMovements, r.textColorWhenMovements, r.alertsWhenMovements, r.abbreviation, r.mandatoryAddJustificationDocument, r.absenceTimeIsAddedToTheEffectiveHoursColumn, r.addAbsencesOnHolidaysIfHaveSchedule, r.countAsDayOff\r\n" +
                "                FROM Absences, reasons r, EmployeeAbsences as ea, Employees as e, Department as dp \r\n" +
                "                WHERE Absences.deletedAt IS NULL AND ea.deletedAt IS NULL AND Absences.idAbsences = ea.idAbsences AND Absences.reason = r.idReasons AND ea.idEmployee = e.idEmployees \r\n" +
                "                AND dp.idDepartment = e.idDepartment AND e.idEmployees = '{0}' AND (Absences.approved = 'False' OR Absences.approvedBySuperior = 'False' ) AND startDate BETWEEN '{1}' AND '{2}' \r\n" +
                "                ORDER BY startdate ASC", EscapeSqlLiteral(idEmployees), SharedUtils.DateTimeToString(startTime, "yyyy-MM-dd HH:mm:ss"),
                SharedUtils.DateTimeToString(endTime, "yyyy-MM-dd HH:mm:ss"));

            // Returns the full DataSet when it holds a table, and null otherwise.
            DataSet ds = GetFromDB(sqlgetabsences);

            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    return ds;
                }
            }

            Log.Info(sqlgetabsences);
            Log.Error("Error getting GetAbsencesToApproveAdmin!");
            return null;
        }

        /// <summary>
        /// Returns the DataSet of one employee's non-deleted vacations in which approved or
        /// approvedBySuperior is 'False', with department name and approval flags, ordered by start
        /// date. The escaped id fills {0} twice: once to select the EmployeeVacations links and
        /// once to select the employee row.
        /// </summary>
        public DataSet GetVacationsToApproveAdmin(string idEmployees)
        {
            string sqlgetvacations = string.Format("SET DATEFORMAT ymd SELECT Vacations.idVacations, startDate, endDate, observations, approved, e.number, e.name, e.idEmployees, [numberDays], \r\n" +
                "                old, approvedByAdmin, approvedBySuperior, d.name as depName\r\n" +
                "                FROM Vacations, EmployeeVacations as ev, Employees as e, Department d\r\n" +
                "                WHERE Vacations.deletedAt IS NULL AND ev.idEmployees = '{0}' AND ev.idVacations = Vacations.idVacations AND e.idEmployees = '{0}' AND d.idDepartment = e.idDepartment\r\n" +
                "                AND (approved = 'False' OR approvedBySuperior = 'False') \r\n" +
                "                ORDER BY startDate ", EscapeSqlLiteral(idEmployees));

            // Only Vacations.deletedAt is tested, and the checks below follow the same
            // null-on-failure pattern.
            DataSet ds = GetFromDB(sqlgetvacations);

            if (ds != null)
            {
                if(ds.Tables.Count>0)
                {
                    return ds;
                }
            }

            Log.Info(sqlgetvacations);
            Log.Error("Error getting GetVacationsToApproveAdmin!");
            return null;
        }

        #endregion
        #endregion

        #region Updates

        /// <summary>
        /// Sets a new reason on one absence. The method formats SQL_UPDATE_AbsencesReason with the
        /// escaped reason id as {0}, the escaped absence id as {1} and the current time as {2},
        /// then executes it. It always returns 0, whether or not any row was changed.
        /// </summary>
        public int UpdateAbsencesReason(string idAbsences, string idReason)
        {
            // The timestamp comes from SharedUtils.DateTimeNowToString, in "yyyy-MM-dd HH:mm:ss"
            // form, so it carries no milliseconds.
            string query = string.Format(SQL_UPDATE_AbsencesReason, EscapeSqlLiteral(idReason), EscapeSqlLiteral(idAbsences), SharedUtils.DateTimeNowToString("yyyy-MM-dd HH:mm:ss", false));

            this.ExecuteScalar(query, false, false);

            return 0;
        }

        #endregion
    }
}
