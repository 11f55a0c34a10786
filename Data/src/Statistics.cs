/*
 * Writes one presence-statistics row per addStatistic call, changes it by key and reads back one
 * day's rows. addStatistic and changeStatistics both build their parameters through Parameters,
 * which names them from Columns. The SQL text, the Columns constant and the order of the ten list
 * arguments must therefore stay in step.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Data
{
    // The presence statistics: one row per day with the lists of employees in each state.
    public class Statistics : MainObject
    {
        private const string Columns = "employeesIn, employeesLate, employeesLateOut, employeesOnBreak, employeesFaults, employeesVacancies, employeesAbsences, employeesExtraHours, connectedDevices, employeesOthers";

        public DataSet GetStatisticsFromDate(DateTime date)
        {
            // The range is half-open. For a date at 15:20, @start is that day at 00:00 and @end
            // the next day at 00:00, so a row stamped exactly at the next midnight counts for the
            // next day.
            return GetFromDB("SELECT idStatistics, date, " + Columns + " FROM [Statistics] WHERE date >= @start AND date < @end",
                new SqlParameter("@start", date.Date), new SqlParameter("@end", date.Date.AddDays(1)));
        }

        public string addStatistic(DateTime date, string employeesIn, string employeesLate, string employeesLateOut, string employeesOnBreak, string employeesFaults,
            string employeesVacancies, string employeesAbsences, string employeesExtraHours, string connectedDevices, string employeesOthers)
        {
            string idStatistics = Guid.NewGuid().ToString();
            int result = ExecuteNonQuery("INSERT INTO [Statistics] (idStatistics, date, " + Columns + ") VALUES (@id, @date, @employeesIn, @employeesLate, @employeesLateOut, @employeesOnBreak, @employeesFaults, @employeesVacancies, @employeesAbsences, @employeesExtraHours, @connectedDevices, @employeesOthers)",
                Parameters(idStatistics, date, employeesIn, employeesLate, employeesLateOut, employeesOnBreak, employeesFaults, employeesVacancies, employeesAbsences, employeesExtraHours, connectedDevices, employeesOthers));
            // A negative ExecuteNonQuery result becomes "-1"; any other value, zero included,
            // returns the GUID made above.
            return result < 0 ? "-1" : idStatistics;
        }

        public int changeStatistics(string idStatistics, DateTime date, string employeesIn, string employeesLate, string employeesLateOut, string employeesOnBreak, string employeesFaults,
            string employeesVacancies, string employeesAbsences, string employeesExtraHours, string connectedDevices, string employeesOthers)
        {
            // Every column except the key is overwritten from the arguments, and ExecuteNonQuery's
            // value is returned unchanged.
            return ExecuteNonQuery("UPDATE [Statistics] SET date = @date, employeesIn = @employeesIn, employeesLate = @employeesLate, employeesLateOut = @employeesLateOut, employeesOnBreak = @employeesOnBreak, employeesFaults = @employeesFaults, employeesVacancies = @employeesVacancies, employeesAbsences = @employeesAbsences, employeesExtraHours = @employeesExtraHours, connectedDevices = @connectedDevices, employeesOthers = @employeesOthers WHERE idStatistics = @id",
                Parameters(idStatistics, date, employeesIn, employeesLate, employeesLateOut, employeesOnBreak, employeesFaults, employeesVacancies, employeesAbsences, employeesExtraHours, connectedDevices, employeesOthers));
        }

        private static SqlParameter[] Parameters(string idStatistics, DateTime date, params string[] lists)
        {
            // lists is read in step with these names, so it may hold at most the ten names Columns
            // has.
            string[] names = Columns.Split(", ");
            var parameters = new SqlParameter[lists.Length + 2];
            parameters[0] = Parameter("@id", idStatistics);
            parameters[1] = new SqlParameter("@date", date);
            for (int i = 0; i < lists.Length; i++)
            {
                // The offset of two skips @id and @date, so lists[0] lands at parameters[2] as
                // @employeesIn.
                parameters[i + 2] = Parameter("@" + names[i], lists[i]);
            }
            return parameters;
        }
    }
}
