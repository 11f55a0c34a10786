/*
 * Soft-deletes an employee's absences, and the links to them, from a date on. It also reads, adds
 * and soft-deletes the skills and schedules of a scale service. Every command here uses
 * SqlParameters, and each writer folds the ExecuteNonQuery result into 0, or into -1 when that
 * result is negative.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Data
{
    // Absences of an employee from a date on, and the skills and schedules of a service scale.
    public partial class Employees
    {
        // The employee's absences that start on or after the date.
        public int DelAbsencesFromDate(string idEmployee, DateTime date)
        {
            // This subquery reads EmployeeAbsences with no deletedAt test, and the subquery in
            // DelEmployeeAbsencesRelationFromDate reads Absences the same way. Because of that,
            // the two deletions from a date pick the same rows whichever of them runs first.
            int result = ExecuteNonQuery("UPDATE Absences SET deletedAt = @now WHERE deletedAt IS NULL AND startDate >= @date " +
                "AND idAbsences IN (SELECT idAbsences FROM EmployeeAbsences WHERE idEmployee = @idEmployee)",
                new SqlParameter("@now", DateTime.Now), new SqlParameter("@date", date), new SqlParameter("@idEmployee", idEmployee));
            return result < 0 ? -1 : 0;
        }

        // The employee's links to the absences that start on or after the date.
        public int DelEmployeeAbsencesRelationFromDate(string idEmployee, DateTime date)
        {
            int result = ExecuteNonQuery("UPDATE EmployeeAbsences SET deletedAt = @now WHERE deletedAt IS NULL AND idEmployee = @idEmployee " +
                "AND idAbsences IN (SELECT idAbsences FROM Absences WHERE startDate >= @date)",
                new SqlParameter("@now", DateTime.Now), new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@date", date));
            return result < 0 ? -1 : 0;
        }

        public DataTable GetScaleServiceSkills(string idScaleServices)
        {
            return GetFromDBDataTable("SELECT idScaleServiceSkills, idScaleServices, skill FROM ScaleServiceSkills WHERE deletedAt IS NULL AND idScaleServices = @id ORDER BY skill",
                new SqlParameter("@id", idScaleServices));
        }

        public int AddScaleServiceSkills(string idScaleServices, string skill)
        {
            // Each skill gets a fresh GUID as its key, but the method returns 0, not that id. A
            // null skill is sent as DBNull, because a parameter whose Value is null is not sent at
            // all.
            int result = ExecuteNonQuery("INSERT INTO ScaleServiceSkills (idScaleServiceSkills, idScaleServices, skill) VALUES (@idSkill, @id, @skill)",
                new SqlParameter("@idSkill", Guid.NewGuid().ToString()), new SqlParameter("@id", idScaleServices), new SqlParameter("@skill", (object)skill ?? DBNull.Value));
            return result < 0 ? -1 : 0;
        }

        public int DelAllScaleServiceSkills(string idScaleServices)
        {
            // Every active skill of the scale service is stamped at once. Replacing the list
            // therefore means calling this first and then AddScaleServiceSkills once per skill;
            // the schedules method below stamps ScaleServiceSchedules the same way.
            int result = ExecuteNonQuery("UPDATE ScaleServiceSkills SET deletedAt = @now WHERE deletedAt IS NULL AND idScaleServices = @id",
                new SqlParameter("@now", DateTime.Now), new SqlParameter("@id", idScaleServices));
            return result < 0 ? -1 : 0;
        }

        public int DelAllScaleServiceSchedules(string idScaleServices)
        {
            int result = ExecuteNonQuery("UPDATE ScaleServiceSchedules SET deletedAt = @now WHERE deletedAt IS NULL AND idScaleServices = @id",
                new SqlParameter("@now", DateTime.Now), new SqlParameter("@id", idScaleServices));
            return result < 0 ? -1 : 0;
        }
    }
}
