/*
 * Reads and writes the task tables: terminal records, tasks looked up by code, barcode or id,
 * per-employee indexes, production averages and running employee or machine movements. Each method
 * runs one parameterized statement through GetFromDB or ExecuteNonQuery. Two reads pair with
 * updates that write the field they filter on: GetTaskMoviments with
 * UpdateTaskManagementMoviments, and GetEmployeesOrMachinesRunningByEmployeeToClose with
 * UpdateTaskManagementEmployeesOrMachinesMovementsDone.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Data
{
    // Tasks (work codes), the records of the task terminals, the production indexes and the running employees or machines.
    public class TaskManagement : MainObject
    {
        // The terminal records not at the processed state yet (state 2, unknown card, is tried again); with an ip, only that terminal's.
        public DataSet GetTaskMoviments(int processedState, string ip)
        {
            // A NULL state counts as 0. With processedState 1, rows in state NULL, 0 and 2 are
            // returned and only state 1 is skipped. An ip that reaches SQL as NULL or empty
            // matches every terminal, and rows come oldest first.
            return GetFromDB("SELECT idTaskManagementMoviments, cardNumber, taskNumber, date, ip FROM TaskManagementMoviments WHERE COALESCE(state, 0) <> @state AND (COALESCE(@ip, '') = '' OR ip = @ip) ORDER BY date",
                new SqlParameter("@state", processedState), Parameter("@ip", ip));
        }

        public int UpdateTaskManagementMoviments(string idTaskManagementMoviments, int state)
        {
            // Writing the processedState value given to GetTaskMoviments takes the row out of that
            // read; updatedAt takes the local clock.
            return ExecuteNonQuery("UPDATE TaskManagementMoviments SET state = @state, updatedAt = @now WHERE idTaskManagementMoviments = @id",
                new SqlParameter("@state", state), new SqlParameter("@now", DateTime.Now), Parameter("@id", idTaskManagementMoviments));
        }

        public DataSet getTaskManagementByCode(string code)
        {
            return GetFromDB("SELECT * FROM TaskManagement WHERE code = @value", Parameter("@value", code));
        }

        public DataSet getTaskManagementByBarcodeNumber(string barcodeNumber)
        {
            return GetFromDB("SELECT * FROM TaskManagement WHERE barcodeNumber = @value", Parameter("@value", barcodeNumber));
        }

        // A task without an index of its own has index type 0 and value 0.
        public DataSet getTaskManagementById(string idTaskManagement)
        {
            return GetFromDB("SELECT idTaskManagement, code, name, barcodeNumber, idCostCenter, COALESCE(taskManagementIndexType, 0) AS taskManagementIndexType, COALESCE(taskManagementIndexValue, 0) AS taskManagementIndexValue FROM TaskManagement WHERE idTaskManagement = @id",
                Parameter("@id", idTaskManagement));
        }

        // Adds the task when idTaskManagement is "-1", else changes it; the task's id, or "-1" when nothing was written.
        public string AddOrUpdateTaskManagement(string idTaskManagement, string code, string name, string idCostCenter)
        {
            bool add = idTaskManagement == "-1";
            string id = add ? Guid.NewGuid().ToString() : idTaskManagement;
            // The insert stamps createdAt and the update updatedAt, both from the one @now
            // parameter. Neither writes barcodeNumber or the index columns.
            string sql = add
                ? "INSERT INTO TaskManagement (idTaskManagement, code, name, idCostCenter, createdAt) VALUES (@id, @code, @name, @idCostCenter, @now)"
                : "UPDATE TaskManagement SET code = @code, name = @name, idCostCenter = @idCostCenter, updatedAt = @now WHERE idTaskManagement = @id";
            int result = ExecuteNonQuery(sql, Parameter("@id", id), Parameter("@code", code), Parameter("@name", name),
                Parameter("@idCostCenter", idCostCenter), new SqlParameter("@now", DateTime.Now));
            // Only a count above zero returns the id, so an update whose id matches no row,
            // reporting 0 rows, also gives "-1".
            return result > 0 ? id : "-1";
        }

        public DataSet getEmployeesTaskManagementIndexByTaskManagement(string idEmployees, string idTaskManagement)
        {
            return GetFromDB("SELECT taskManagementIndexType, taskManagementIndexValue FROM EmployeesTaskManagementIndex WHERE deletedAt IS NULL AND idEmployees = @idEmployees AND idTaskManagement = @idTaskManagement",
                Parameter("@idEmployees", idEmployees), Parameter("@idTaskManagement", idTaskManagement));
        }

        public DataSet getTaskManagementProductionByDateAndIdEmployees(DateTime startDate, DateTime endDate, string idEmployees)
        {
            // BETWEEN keeps both ends, so a row dated exactly endDate is included; rows come in
            // date order.
            return GetFromDB("SELECT date, average FROM TaskManagementProduction WHERE idEmployees = @id AND date BETWEEN @start AND @end ORDER BY date",
                Parameter("@id", idEmployees), new SqlParameter("@start", startDate), new SqlParameter("@end", endDate));
        }

        public DataSet GetEmployeesOrMachinesRunningByEmployeeToClose(string idEmployees)
        {
            // Only movements still marked running for this employee, oldest first, each carrying
            // the id and idEmployees that the closing update matches on.
            return GetFromDB("SELECT idTaskManagementEmployeesOrMachinesMovements, idEmployees, startDate FROM TaskManagementEmployeesOrMachinesMovements WHERE deletedAt IS NULL AND running = @running AND idEmployees = @id ORDER BY startDate",
                new SqlParameter("@running", true), Parameter("@id", idEmployees));
        }

        public int UpdateTaskManagementEmployeesOrMachinesMovementsDone(string idTaskManagementEmployeesOrMachinesMovements, string idEmployees, DateTime endDate, bool running)
        {
            // Matching on idEmployees and deletedAt as well as the id leaves another employee's
            // movement or a deleted one untouched. Passing running false is what drops the row
            // from GetEmployeesOrMachinesRunningByEmployeeToClose.
            return ExecuteNonQuery("UPDATE TaskManagementEmployeesOrMachinesMovements SET endDate = @endDate, running = @running, updatedAt = @now WHERE idTaskManagementEmployeesOrMachinesMovements = @id AND idEmployees = @idEmployees AND deletedAt IS NULL",
                new SqlParameter("@endDate", endDate), new SqlParameter("@running", running), new SqlParameter("@now", DateTime.Now),
                Parameter("@id", idTaskManagementEmployeesOrMachinesMovements), Parameter("@idEmployees", idEmployees));
        }
    }
}
