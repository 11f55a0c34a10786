/*
 * Exercises the DataLayer facade against a fresh TestDb: work-resume edits and day locking, extra
 * hours, schedule sequences and their elements, month-schedule days, absences from a date, and
 * scale-service skills and schedules. xUnit builds a new instance for each test, so each test gets
 * its own database file with employee E1 already seeded. Each test writes through the facade and
 * checks the status code, where 0 is success. It then reads the rows back through the facade's
 * getters, or through raw SQL with TestDb.Scalar where only the database shows the effect, such as
 * soft-deleted rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace TimeTrack.Tests
{
    // Jobs D1, D2 and D8 through DataLayer.DataLayer on a fresh database.
    public class SchedulesTests
    {
        /// <summary>
        /// 10 May 2024. Reads span Day to one second before the next midnight, so only rows dated
        /// that day match.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2024, 5, 10);
        /// <summary>
        /// Field initialisers run before the constructor, so the database and its schema exist
        /// before dl is built on its connection string.
        /// </summary>
        private readonly TestDb db = new TestDb();
        private readonly DataLayer.DataLayer dl;

        public SchedulesTests()
        {
            dl = new DataLayer.DataLayer(db.ConnectionString);
            // E1 is seeded because the work-resume read returns the employee's name as emplName,
            // which D1 expects to be "Ana".
            db.Insert("Employees", "idEmployees", "E1", "number", 1, "name", "Ana");
        }

        /// <summary>
        /// Time-only values are carried on 1 January 2000. This is the form the expected time
        /// columns take when read back.
        /// </summary>
        private static DateTime Time(int hours, int minutes) => new DateTime(2000, 1, 1, hours, minutes, 0);

        // Calls a facade method with the values given by parameter name, and empty values for the others.
        private object Call(string method, Dictionary<string, object> values)
        {
            // Single throws if the facade has several overloads with this name, so Call only works
            // for method names that are unique.
            var info = typeof(DataLayer.DataLayer).GetMethods().Single(m => m.Name == method);
            // Each parameter is filled in declaration order. It takes the value keyed by its
            // parameter name if there is one, otherwise "" for a string, 00:00 for a DateTime, or
            // the type's default instance, which is false for a bool. For example,
            // changeWorkResume gets every unnamed flag as false.
            return info.Invoke(dl, info.GetParameters().Select(p => values.TryGetValue(p.Name, out object v) ? v
                : p.ParameterType == typeof(string) ? "" : p.ParameterType == typeof(DateTime) ? Time(0, 0) : Activator.CreateInstance(p.ParameterType)).ToArray());
        }

        [Fact]
        public void D1_WorkResumeEditsAreReadBack()
        {
            // The row must already exist, because changeWorkResume edits W1 rather than creating
            // it.
            db.Insert("WorkResume", "idWorkResume", "W1", "idEmployee", "E1", "date", Day);
            Assert.Equal(0, Call("changeWorkResume", new Dictionary<string, object> { ["idWorkResume"] = "W1", ["idEmployee"] = "E1", ["date"] = Day, ["isento"] = true,
                ["expectedWorkHours"] = Time(8, 0), ["efectiveWorkHours"] = Time(7, 45), ["extraHours"] = Time(1, 30), ["backColor"] = "Red", ["m1"] = Day.AddHours(9) }));

            DataRow row = Assert.Single(dl.GetWorkResume(Day, Day.AddDays(1).AddSeconds(-1), "E1").Rows.Cast<DataRow>());
            // Durations come back as minutes: 1:30 extra gives HoursExtra 90, 8:00 expected gives
            // 480, and 7:45 effective gives 465. minWorkHours repeats the expected time, and day
            // is the day of the month, 10.
            Assert.Equal(new object[] { "E1", "Ana", true, Time(8, 0), 90, 480, 465, "Red", Day.AddHours(9), 10 },
                new[] { "idEmployees", "emplName", "isento", "minWorkHours", "HoursExtra", "HoursExpectedWork", "HoursEfectiveWork", "backColor", "m1", "day" }.Select(c => row[c]).ToArray());

            // The day is not locked until its resume is closed.
            Assert.False(dl.CheckIfDayIsLocked("E1", Day.AddHours(12)));
            Assert.Equal(0, dl.changeWorkResumeClosedState("W1", true));
            Assert.Equal(0, dl.changeWorkResumeExtraHoursManual("W1", true, Time(2, 0)));
            Assert.Equal(0, dl.changeWorkResumeExtraHoursToDisplay("W1", Time(0, 45), "00:45"));
            Assert.Equal(0, dl.changeWorkResumeIsPackageHoursDay("W1", true));
            row = dl.GetWorkResume(Day, Day.AddDays(1).AddSeconds(-1), "E1").Rows[0];
            // HoursExtra now reads 45. It follows the displayed 00:45, not the stored 1:30 or the
            // manual 2:00.
            Assert.Equal(new object[] { true, true, Time(2, 0), 45, "00:45", true },
                new[] { "closed", "extraHoursManual", "extraHoursManualValue", "HoursExtra", "extraHoursToDisplay", "isPackageHoursDay" }.Select(c => row[c]).ToArray());
            // Closing W1 locks any time on 10 May. Midnight of 11 May falls outside that day and
            // stays unlocked.
            Assert.True(dl.CheckIfDayIsLocked("E1", Day.AddHours(12)));
            Assert.False(dl.CheckIfDayIsLocked("E1", Day.AddDays(1)));

            Assert.Equal(0, dl.delWorkResume("W1"));
            Assert.Empty(dl.GetWorkResume(Day, Day.AddDays(1), "E1").Rows);
            // Once the resume is deleted, nothing locks the day.
            Assert.False(dl.CheckIfDayIsLocked("E1", Day));
        }

        [Fact]
        public void D1_ExtraHoursByDayAndPeriod()
        {
            // The literal "NULL" passed as the country type is stored as a database null, as the
            // check below shows.
            Assert.Equal(0, dl.AddExtraHours(Day, 1.5.ToString(), "T1", "E1", "NULL", Day));
            dl.AddExtraHours(Day.AddDays(1), 2.ToString(), "T2", "E1", "TC2", Day.AddDays(1));

            // The period from 1 May to Day holds only the first row. The second is dated a day
            // later.
            DataRow extra = Assert.Single(dl.GetEmployeeDatePeriodExtraHours("E1", new DateTime(2024, 5, 1), Day).Rows.Cast<DataRow>());
            Assert.Equal(1.5, extra["quantity"]);
            Assert.Equal(DBNull.Value, extra["idTypeExtraHoursByCountry"]);
            DataRow next = Assert.Single(dl.GetEmployeeExtraHours("E1", Day.AddDays(1)).Tables[0].Rows.Cast<DataRow>());
            Assert.Equal("TC2", next["idTypeExtraHoursByCountry"]);

            // Deleting by date removes only Day's row, so the next day's row still shows in the
            // wider period.
            Assert.Equal(0, dl.DelExtraHoursFromEmployeeOnDate("E1", Day));
            Assert.Single(dl.GetEmployeeDatePeriodExtraHours("E1", Day, Day.AddDays(2)).Rows);
            Assert.Equal(0, dl.DelExtraHours(next["idExtraHours"].ToString()));
            Assert.Empty(dl.GetEmployeeDatePeriodExtraHours("E1", Day, Day.AddDays(2)).Rows);

            dl.AddExtraHours(Day, "1", "T1", "E1", "NULL", Day);
            dl.AddExtraHours(Day, "1", "T1", "E1", "NULL", Day.AddDays(3));
            // Both rows are dated Day but processed on Day and Day+3. Deleting the period
            // Day..Day+1 removes only the first, so this delete matches on the processing date.
            // The employee is passed as a quoted SQL list.
            Assert.Equal(0, dl.DeleteExtraHoursFromEmployeeOnPeriod("'E1'", Day, Day.AddDays(1)));
            Assert.Equal(Day.AddDays(3), Assert.Single(dl.GetEmployeeExtraHours("E1", Day).Tables[0].Rows.Cast<DataRow>())["dateOfProccess"]);

            // A quantity that is not a number makes the insert return -1.
            Assert.Equal(-1, dl.AddExtraHours(Day, "one", "T1", "E1", "NULL", Day));
        }

        [Fact]
        public void D2_ScheduleSequencesAndTheirElements()
        {
            // AddScheduleSequence returns the new row's id, which later calls use as the key.
            string id = dl.AddScheduleSequence("S1", "Shifts", 3, true);
            Assert.Equal(0, dl.UpdateScheduleSequence(id, "S1", "Rotating shifts", 2, false));
            DataRow sequence = Assert.Single(dl.GetScheduleSequence(id).Rows.Cast<DataRow>());
            // numberDays is read back as a double, so 2 is compared as 2.0.
            Assert.Equal(new object[] { "Rotating shifts", 2.0, false }, new[] { "name", "numberDays", "enable" }.Select(c => sequence[c]).ToArray());

            string second = dl.AddSSElement(id, 2, "SCH2");
            // The elements are added out of order. The read returns them by position, first then
            // second.
            string first = dl.AddSSElement(id, 1, "SCH1");
            Assert.Equal(new[] { first, second }, dl.GetAllSSElementFromScheduleSequence(id).Rows.Cast<DataRow>().Select(r => r["idSSElement"]).ToArray());
            Assert.Equal(0, dl.UpdateSSElement(second, id, 2, "SCH3"));
            // Rows[1] is the position-2 element. Its schedule changed from SCH2 to SCH3.
            Assert.Equal("SCH3", dl.GetAllSSElementFromScheduleSequence(id).Rows[1]["idSchedule"]);
            Assert.Equal(0, dl.DelSSElement(first));
            Assert.Single(dl.GetAllSSElementFromScheduleSequence(id).Rows);

            string other = dl.AddScheduleSequence("S2", "Nights", 1, true);
            // Deleting the sequence also removes its remaining element. The other sequence, S2, is
            // then the only one listed.
            Assert.Equal(0, dl.DelScheduleSequence(id));
            Assert.Empty(dl.GetScheduleSequence(id).Rows);
            Assert.Empty(dl.GetAllSSElementFromScheduleSequence(id).Rows);
            Assert.Equal(other, Assert.Single(dl.GetAllScheduleSequence().Rows.Cast<DataRow>())["idScheduleSequence"]);
        }

        [Fact]
        public void D2_MonthScheduleDays()
        {
            // A month schedule for profile P1 in May 2024, with no days set yet.
            db.Insert("MonthSchedule", "idMonthSchedule", "M1", "idProfile", "P1", "year", 2024, "month", 5);
            Assert.Equal(0, dl.SetMonthScheduleIdScheduleInDay("M1", 10, "SCH1"));
            // Setting day 10 a second time replaces its schedule instead of adding a row. The
            // count of 1 below confirms this.
            Assert.Equal(0, dl.SetMonthScheduleIdScheduleInDay("M1", 10, "SCH2"));
            DataRow day = Assert.Single(dl.GetProfileIdScheduleAndIdMonthScheduleFromDate("P1", Day).Rows.Cast<DataRow>());
            Assert.Equal(new object[] { "M1", "SCH2" }, new[] { "idMonthSchedule", "idSchedule" }.Select(c => day[c]).ToArray());
            // A day of the month with no day row still returns the month row, with a null
            // idSchedule.
            Assert.Equal(DBNull.Value, dl.GetProfileIdScheduleAndIdMonthScheduleFromDate("P1", Day.AddDays(1)).Rows[0]["idSchedule"]);
            // A month without a MonthSchedule returns no rows.
            Assert.Empty(dl.GetProfileIdScheduleAndIdMonthScheduleFromDate("P1", Day.AddMonths(1)).Rows);

            // An unknown month-schedule id adds no day row, so the table still holds one.
            dl.SetMonthScheduleIdScheduleInDay("M9", 10, "SCH1");
            Assert.Equal(1, db.Scalar("SELECT COUNT(*) FROM MonthScheduleDays"));
        }

        [Fact]
        public void D8_AbsencesFromADateAndServiceScaleSkills()
        {
            db.Insert("Employees", "idEmployees", "E2", "number", 2, "name", "Rui");
            // A1 is E1's absence the day before, A2 is E1's on Day, and A3 is E2's the day after.
            // Only A2 is both E1's and on or after Day.
            foreach (var (id, employee, start) in new[] { ("A1", "E1", Day.AddDays(-1)), ("A2", "E1", Day), ("A3", "E2", Day.AddDays(1)) })
            {
                db.Insert("Absences", "idAbsences", id, "startDate", start, "endDate", start.AddHours(8));
                db.Insert("EmployeeAbsences", "idEmployee", employee, "idAbsences", id);
            }
            // Both calls soft-delete by setting deletedAt, one on Absences and one on the
            // relation. The rows stay in the tables, which is why the checks filter on deletedAt.
            Assert.Equal(0, dl.delEmployeeAbsencesFromDate("E1", Day));
            Assert.Equal(0, dl.DelEmployeeAbsencesRelationFromDate("E1", Day));
            Assert.Equal("A2", db.Scalar("SELECT idAbsences FROM Absences WHERE deletedAt IS NOT NULL"));
            Assert.Equal("A2", db.Scalar("SELECT idAbsences FROM EmployeeAbsences WHERE deletedAt IS NOT NULL"));
            Assert.Equal(2, db.Scalar("SELECT COUNT(*) FROM EmployeeAbsences WHERE deletedAt IS NULL"));

            Assert.Equal(0, dl.AddScaleServiceSkills("SS1", "Nurse"));
            dl.AddScaleServiceSkills("SS1", "Driver");
            dl.AddScaleServiceSkills("SS2", "Cook");
            // Skills come back sorted by name: Driver before Nurse, although Driver was added
            // later.
            Assert.Equal(new[] { "Driver", "Nurse" }, dl.GetScaleServiceSkills("SS1").Rows.Cast<DataRow>().Select(r => r["skill"]).ToArray());
            Assert.Equal(0, dl.DelAllScaleServiceSkills("SS1"));
            Assert.Empty(dl.GetScaleServiceSkills("SS1").Rows);
            // Deleting all of SS1's skills leaves SS2's skill alone.
            Assert.Single(dl.GetScaleServiceSkills("SS2").Rows);

            db.Insert("ScaleServiceSchedules", "idScaleServiceSchedules", "X1", "idScaleServices", "SS1", "idEmployees", "E1", "date", Day, "idSchedules", "SCH1");
            // The employee is passed as a quoted list. The SS1 row on Day falls in the range
            // Day..Day+1.
            Assert.Single(dl.GetEmployeesServiceScale("'E1'", Day, Day.AddDays(1)).Rows);
            Assert.Equal(0, dl.DelAllScaleServiceSchedules("SS1"));
            // Deleting SS1's scale schedules removes E1's only scale row.
            Assert.Empty(dl.GetEmployeesServiceScale("'E1'", Day, Day.AddDays(1)).Rows);
        }
    }
}
