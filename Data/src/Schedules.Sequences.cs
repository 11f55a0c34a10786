/*
 * Stores and reads schedule sequences, their per-day elements and the day entries of month
 * schedules, using the class's Write and GetFromDB helpers with named parameters. New rows get a
 * GUID string id made here, and the Add methods return that id, or "-1" when Write reports
 * failure. Deletes only stamp deletedAt with the local time, and the sequence and element queries
 * skip stamped rows, so a deleted row stays in its table but leaves every later read and update.
 * Elements point to their sequence through idScheduleSequence and are read back ordered by number.
 */
using System;
using System.Data;

namespace Data
{
    // Schedule sequences (a cycle of schedules over a number of days, one element per day) and the days of the month schedules.
    public partial class Schedules
    {
        public string AddScheduleSequence(string code, string name, int numberDays, bool enable)
        {
            // The id is made before the insert so it can be returned without reading the row back;
            // if the write fails, the id is dropped and "-1" is returned instead.
            string idScheduleSequence = Guid.NewGuid().ToString();
            int result = Write("INSERT INTO ScheduleSequence (idScheduleSequence, code, name, numberDays, enable) VALUES (@id, @code, @name, @numberDays, @enable)",
                Parameter("@id", idScheduleSequence), Parameter("@code", code), Parameter("@name", name), Parameter("@numberDays", numberDays), Parameter("@enable", enable));
            return result < 0 ? "-1" : idScheduleSequence;
        }

        public int UpdateScheduleSequence(string idScheduleSequence, string code, string name, int numberDays, bool enable)
        {
            // Returns 0 even when no row matches, such as an unknown or deleted id, because Write
            // only tells failure (-1) from success (0).
            return Write("UPDATE ScheduleSequence SET code = @code, name = @name, numberDays = @numberDays, enable = @enable WHERE deletedAt IS NULL AND idScheduleSequence = @id",
                Parameter("@code", code), Parameter("@name", name), Parameter("@numberDays", numberDays), Parameter("@enable", enable), Parameter("@id", idScheduleSequence));
        }

        public int DelScheduleSequence(string idScheduleSequence)
        {
            // The row keeps its data. The deletedAt IS NULL guard keeps the first deletion time if
            // this is called again.
            return Write("UPDATE ScheduleSequence SET deletedAt = @now WHERE deletedAt IS NULL AND idScheduleSequence = @id", Parameter("@now", DateTime.Now), Parameter("@id", idScheduleSequence));
        }

        public DataSet GetAllScheduleSequence()
        {
            return GetFromDB("SELECT idScheduleSequence, code, name, numberDays, enable FROM ScheduleSequence WHERE deletedAt IS NULL ORDER BY code");
        }

        public DataSet GetScheduleSequence(string idScheduleSequence)
        {
            return GetFromDB("SELECT idScheduleSequence, code, name, numberDays, enable FROM ScheduleSequence WHERE deletedAt IS NULL AND idScheduleSequence = @id", Parameter("@id", idScheduleSequence));
        }

        public string AddSSElement(string idScheduleSequence, int number, string idSchedule)
        {
            string idSSElement = Guid.NewGuid().ToString();
            // number is stored as given and is not tested here against the sequence's numberDays.
            int result = Write("INSERT INTO SSElement (idSSElement, idScheduleSequence, number, idSchedule) VALUES (@id, @idScheduleSequence, @number, @idSchedule)",
                Parameter("@id", idSSElement), Parameter("@idScheduleSequence", idScheduleSequence), Parameter("@number", number), Parameter("@idSchedule", idSchedule));
            return result < 0 ? "-1" : idSSElement;
        }

        public int UpdateSSElement(string idSSElement, string idScheduleSequence, int number, string idSchedule)
        {
            // idScheduleSequence is rewritten too, so this can move an element to another
            // sequence.
            return Write("UPDATE SSElement SET idScheduleSequence = @idScheduleSequence, number = @number, idSchedule = @idSchedule WHERE deletedAt IS NULL AND idSSElement = @id",
                Parameter("@idScheduleSequence", idScheduleSequence), Parameter("@number", number), Parameter("@idSchedule", idSchedule), Parameter("@id", idSSElement));
        }

        public int DelSSElement(string idSSElement)
        {
            return Write("UPDATE SSElement SET deletedAt = @now WHERE deletedAt IS NULL AND idSSElement = @id", Parameter("@now", DateTime.Now), Parameter("@id", idSSElement));
        }

        public int DelAllSSElementFromScheduleSequence(string idScheduleSequence)
        {
            // Stamps all live elements of the sequence in one statement; the sequence row itself
            // is left live.
            return Write("UPDATE SSElement SET deletedAt = @now WHERE deletedAt IS NULL AND idScheduleSequence = @id", Parameter("@now", DateTime.Now), Parameter("@id", idScheduleSequence));
        }

        public DataSet GetAllSSElementFromScheduleSequence(string idScheduleSequence)
        {
            // Rows come back in ascending number.
            return GetFromDB("SELECT idSSElement, idScheduleSequence, number, idSchedule FROM SSElement WHERE deletedAt IS NULL AND idScheduleSequence = @id ORDER BY number",
                Parameter("@id", idScheduleSequence));
        }

        // Sets the schedule of one day of a month schedule: updates the day, or adds it when the month schedule has none for that day.
        public int SetMonthScheduleIdScheduleInDay(string idMonthSchedule, int day, string idSchedule)
        {
            // Both statements run in one call. The UPDATE changes the row for that day if one
            // exists. The INSERT then adds a row only when the month schedule is live and has no
            // row for the day, so this method never adds a day twice and adds nothing for an
            // unknown or deleted month schedule. Example: day 5 has no row, so the UPDATE touches
            // 0 rows and the INSERT adds (idMonthSchedule, 5, idSchedule).
            return Write("UPDATE MonthScheduleDays SET idSchedule = @idSchedule WHERE idMonthSchedule = @id AND day = @day; " +
                "INSERT INTO MonthScheduleDays (idMonthSchedule, day, idSchedule) SELECT idMonthSchedule, @day, @idSchedule FROM MonthSchedule " +
                "WHERE deletedAt IS NULL AND idMonthSchedule = @id AND NOT EXISTS (SELECT 1 FROM MonthScheduleDays WHERE idMonthSchedule = @id AND day = @day)",
                Parameter("@idSchedule", idSchedule), Parameter("@id", idMonthSchedule), Parameter("@day", day));
        }

        // The month schedule of the profile for the month of the date, and the schedule it sets on that day (NULL when none).
        public DataSet GetProfileIdScheduleAndIdMonthScheduleFromDate(string idProfile, DateTime date)
        {
            // The day test sits in the ON clause of the LEFT JOIN, so the month schedule row is
            // still returned when it has no row for that day, with idSchedule NULL. Example: day
            // 15 of month 3 with no day row gives one row with a NULL idSchedule. If there is no
            // live month schedule for that year and month, the result has no rows.
            return GetFromDB("SELECT ms.idProfile, ms.idMonthSchedule, msd.idSchedule FROM MonthSchedule ms LEFT JOIN MonthScheduleDays msd ON msd.idMonthSchedule = ms.idMonthSchedule AND msd.day = @day " +
                "WHERE ms.deletedAt IS NULL AND ms.idProfile = @idProfile AND ms.year = @year AND ms.month = @month",
                Parameter("@day", date.Day), Parameter("@idProfile", idProfile), Parameter("@year", date.Year), Parameter("@month", date.Month));
        }
    }
}
