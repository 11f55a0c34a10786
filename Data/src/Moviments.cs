/*
 * Writes and updates rows of the Moviments table and holds the pieces the query half of the class
 * builds on: the shared column list, the task-type list, and the Select and First helpers. Inserts
 * go through InsertMoviment, which creates the id. Each public update names its columns and hands
 * them to Update, which limits the change to one non-deleted movement. The addMoviment overloads
 * differ only in which values they fill with fixed defaults before calling InsertMoviment.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Data
{
    // The movements (clock punches) of the employees: records, classification updates and queries.
    public partial class Moviments : MainObject
    {
        /// <summary>
        /// Shared by Select and WithoutWorkCode, so a column added here appears in every movement
        /// query; with the Employees join, the three employee columns follow it.
        /// </summary>
        private const string MovimentColumns = "m.idMoviments, m.idEmployees, m.date, m.movimentType, m.device, m.idUser, m.justification, m.workCode, m.latitude, m.longitude, " +
            "m.approved, m.approvedBySuperior, m.isTimeMoviment, m.isAccessMoviment, m.insertType, m.manualyClassified, m.ignored, m.ignoreToBreakTime, m.idZones, m.aprovmentLevel, m.createdAt";

        // The task (exterior work) movement types: task start, task stop and the other task-open type.
        private const string TaskTypes = "('84d060d0-e5a8-45f9-b867-5f3553d9418c', '414bd01e-d4f4-4873-a2f2-30b748b36440', '9143b070-d77b-4109-9998-0f3fa0d3e3f6')";

        // Time movements: attendance movements (no task type) flagged as time.
        private const string TimeMoviment = "m.isTimeMoviment = 1 AND m.movimentType NOT IN " + TaskTypes;


        // The movements that are not deleted and match the condition, with the employee's number and name when asked, ordered by date.
        private DataSet Select(string where, bool withEmployee, bool descending, params SqlParameter[] parameters)
        {
            // The alias e exists only in the joined form, so conditions that read e.* need
            // withEmployee true; the inner join leaves out movements with no matching Employees
            // row.
            string from = withEmployee ? ", e.number, e.name, e.differentParameters FROM Moviments m INNER JOIN Employees e ON e.idEmployees = m.idEmployees" : " FROM Moviments m";
            // where is pasted in after the deletedAt test, so every caller has deleted rows
            // filtered without writing that test.
            return GetFromDB("SELECT " + MovimentColumns + from + " WHERE m.deletedAt IS NULL AND " + where + " ORDER BY m.date" + (descending ? " DESC" : ""), parameters);
        }

        // Keeps the first rows of the result (SQL Server's TOP, which SQLite lacks).
        private static DataSet First(DataSet ds, int count)
        {
            // A null DataSet, or one with no tables, is returned as it is.
            if (ds != null && ds.Tables.Count > 0)
            {
                DataTable table = ds.Tables[0];
                // Rows are removed from the end, so what stays is the head of the query's order:
                // the newest rows after a descending Select, the oldest after an ascending one.
                // With count 3 and 5 rows, rows 5 and 4 go; a count of 0 or below empties the
                // table.
                while (table.Rows.Count > Math.Max(count, 0))
                {
                    table.Rows.RemoveAt(table.Rows.Count - 1);
                }
            }
            // The same DataSet object is trimmed in place and returned.
            return ds;
        }


        private string InsertMoviment(DateTime date, string idEmp, string movimentType, string device, string idUser, string just, string workCode, string latitude, string longitude,
            bool approved, bool isTimeMoviment, bool isAccessMoviment, bool approvedBySuperior, int insertType, bool manualyClassified, string idZones, bool ignoreToBreakTime)
        {
            // The id is a new GUID string made here, not by the database, so it can be returned
            // without reading the row back.
            string idMoviments = Guid.NewGuid().ToString();
            // ignored and aprovmentLevel start at 0 for every new movement; createdAt takes the
            // local clock time of the insert, which GetLastEmployeeMovimentsFromCreatedAt later
            // filters on.
            int result = ExecuteNonQuery("INSERT INTO Moviments (idMoviments, idEmployees, date, movimentType, device, idUser, justification, workCode, latitude, longitude, approved, " +
                "isTimeMoviment, isAccessMoviment, approvedBySuperior, insertType, manualyClassified, idZones, ignoreToBreakTime, ignored, aprovmentLevel, createdAt) VALUES (@id, @idEmployees, " +
                "@date, @movimentType, @device, @idUser, @justification, @workCode, @latitude, @longitude, @approved, @isTimeMoviment, @isAccessMoviment, @approvedBySuperior, @insertType, " +
                "@manualyClassified, @idZones, @ignoreToBreakTime, 0, 0, @createdAt)",
                Parameter("@id", idMoviments), Parameter("@idEmployees", idEmp), Parameter("@date", date), Parameter("@movimentType", movimentType), Parameter("@device", device), Parameter("@idUser", idUser), Parameter("@justification", just),
                Parameter("@workCode", workCode), Parameter("@latitude", latitude), Parameter("@longitude", longitude), Parameter("@approved", approved), Parameter("@isTimeMoviment", isTimeMoviment),
                Parameter("@isAccessMoviment", isAccessMoviment), Parameter("@approvedBySuperior", approvedBySuperior), Parameter("@insertType", insertType), Parameter("@manualyClassified", manualyClassified),
                Parameter("@idZones", idZones), Parameter("@ignoreToBreakTime", ignoreToBreakTime), Parameter("@createdAt", DateTime.Now));
            // Only a negative result gives "-1"; a result of 0 still returns the new id.
            return result < 0 ? "-1" : idMoviments;
        }

        /// <summary>
        /// Stores empty strings for the coordinates and false for manualyClassified.
        /// </summary>
        public string addMoviment(DateTime date, string idEmp, string movType, string device, string photo, string idUser, string just, string workCode, bool approved, bool isTimeMoviment,
            bool isAccessMoviment, bool approvedBySuperior, int insertType, string idZones, bool ignoreToBreakTime)
        {
            return InsertMoviment(date, idEmp, movType, device, idUser, just, workCode, "", "", approved, isTimeMoviment, isAccessMoviment, approvedBySuperior, insertType, false, idZones, ignoreToBreakTime);
        }

        /// <summary>
        /// Passes every stored value through to InsertMoviment.
        /// </summary>
        public string addMoviment(DateTime date, string idEmp, string movimentType, string device, string photo, string idUser, string just, string workCode, string latitude, string longitude,
            bool approved, bool isTimeMoviment, bool isAccessMoviment, bool approvedBySuperior, int insertType, bool manualyClassified, string idZones, bool ignoreToBreakTime)
        {
            return InsertMoviment(date, idEmp, movimentType, device, idUser, just, workCode, latitude, longitude, approved, isTimeMoviment, isAccessMoviment, approvedBySuperior, insertType,
                manualyClassified, idZones, ignoreToBreakTime);
        }

        /// <summary>
        /// insertType is fixed at 0, manualyClassified at false and idZones at an empty string.
        /// </summary>
        public string addMovimentFromTimeTrackMobile(DateTime date, string idEmp, string movimentType, string device, string photo, string idUser, string just, string workCode, string latitude,
            string longitude, bool approved, bool isTimeMoviment, bool isAccessMoviment, bool approvedBySuperior, string arg14, string arg15, string arg16, string arg17, string arg18, string arg19,
            bool ignoreToBreakTime)
        {
            return InsertMoviment(date, idEmp, movimentType, device, idUser, just, workCode, latitude, longitude, approved, isTimeMoviment, isAccessMoviment, approvedBySuperior, 0, false, "",
                ignoreToBreakTime);
        }

        public int getMovimentsCount()
        {
            // Counts every non-deleted movement, ignored ones included.
            return ExecuteScalar("SELECT COUNT(*) FROM Moviments WHERE deletedAt IS NULL");
        }

        // Sets columns of one movement that is not deleted: the rows written (0 for an unknown id), or -1 on error.
        private int Update(string idMoviment, string set, params SqlParameter[] parameters)
        {
            // LINQ Append returns a new sequence, so the caller's array is unchanged and @id
            // always comes last; this method takes the name @id, so set must not use it.
            return ExecuteNonQuery("UPDATE Moviments SET " + set + " WHERE idMoviments = @id AND deletedAt IS NULL", parameters.Append(Parameter("@id", idMoviment)).ToArray());
        }

        public int setMovimentIgnored(string idMoviment, bool ignored)
        {
            // An ignored movement drops out of every query that tests m.ignored = 0 but is still
            // seen by GetMovimentInDB and the interval queries without that test.
            return Update(idMoviment, "ignored = @ignored", Parameter("@ignored", ignored));
        }

        public int updateMovimentType(string idMoviment, string idMovimentType)
        {
            return Update(idMoviment, "movimentType = @movimentType", Parameter("@movimentType", idMovimentType));
        }

        public int updateMovimentTypeAndManualyClassified(string idMoviment, string idMovimentType, bool manualyClassified)
        {
            return Update(idMoviment, "movimentType = @movimentType, manualyClassified = @manualyClassified", Parameter("@movimentType", idMovimentType), Parameter("@manualyClassified", manualyClassified));
        }

        public int updateMovimentTypeAndWorkCode(string idMoviment, string idMovimentType, string workCode)
        {
            return Update(idMoviment, "movimentType = @movimentType, workCode = @workCode", Parameter("@movimentType", idMovimentType), Parameter("@workCode", workCode));
        }

        public int updateMovimentType(string idMoviment, string idMovimentType, bool isTimeMoviment, bool isAccessMoviment, bool ignoreToBreakTime, string idZones)
        {
            // Writes the type and all four classification fields in one statement, so they change
            // together.
            return Update(idMoviment, "movimentType = @movimentType, isTimeMoviment = @isTimeMoviment, isAccessMoviment = @isAccessMoviment, ignoreToBreakTime = @ignoreToBreakTime, idZones = @idZones",
                Parameter("@movimentType", idMovimentType), Parameter("@isTimeMoviment", isTimeMoviment), Parameter("@isAccessMoviment", isAccessMoviment), Parameter("@ignoreToBreakTime", ignoreToBreakTime), Parameter("@idZones", idZones));
        }

        public int updateTimeAccessMoviment(string idMoviment, bool isTimeMoviment, bool isAccessMoviment, bool ignoreToBreakTime, string idZones)
        {
            return Update(idMoviment, "isTimeMoviment = @isTimeMoviment, isAccessMoviment = @isAccessMoviment, ignoreToBreakTime = @ignoreToBreakTime, idZones = @idZones",
                Parameter("@isTimeMoviment", isTimeMoviment), Parameter("@isAccessMoviment", isAccessMoviment), Parameter("@ignoreToBreakTime", ignoreToBreakTime), Parameter("@idZones", idZones));
        }

        public int updateMovimentApproved(string idMoviment, bool approved)
        {
            return Update(idMoviment, "approved = @approved", Parameter("@approved", approved));
        }

        public int updateMovimentTypeAndDate(string idMoviment, string idMovimentType, DateTime date)
        {
            // Changing the date moves the movement between the day and interval queries, which all
            // filter on m.date.
            return Update(idMoviment, "movimentType = @movimentType, date = @date", Parameter("@movimentType", idMovimentType), Parameter("@date", date));
        }

        public int updateManualyClassified(string idMoviment)
        {
            // Always writes true.
            return updateManualyClassifiedValue(idMoviment, true);
        }

        public int updateMovimentInsertType(string idMoviment, int insertType, bool isTimeMoviment, bool isAccessMoviment, string movimentType)
        {
            // Sets insertType and both type flags together with the movement type.
            return Update(idMoviment, "insertType = @insertType, isTimeMoviment = @isTimeMoviment, isAccessMoviment = @isAccessMoviment, movimentType = @movimentType",
                Parameter("@insertType", insertType), Parameter("@isTimeMoviment", isTimeMoviment), Parameter("@isAccessMoviment", isAccessMoviment), Parameter("@movimentType", movimentType));
        }

        public int updateManualyClassifiedValue(string idMoviment, bool value)
        {
            return Update(idMoviment, "manualyClassified = @manualyClassified", Parameter("@manualyClassified", value));
        }

        public int updateMovimentWorkCode(string idMoviment, string workCode)
        {
            return Update(idMoviment, "workCode = @workCode", Parameter("@workCode", workCode));
        }
    }
}
