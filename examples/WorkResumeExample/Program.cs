// A caller's part: a database from the schema with one employee on a 09:00-18:00 schedule (break 13:00-14:00),
// four punches of one day sent as a terminal would, the day recalculated, and its work resume printed.
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Microsoft.ApplicationBlocks.Data;
using time.track.logic;

string database = Path.Combine(Path.GetTempPath(), "timetrack-example.db");
File.Delete(database);
string connectionString = "Data Source=" + database;
SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));

DateTime day = new DateTime(2024, 3, 5);
DateTime Time(int hours, int minutes = 0) => new DateTime(2000, 1, 1, hours, minutes, 0);
void Insert(string table, params object[] columnsAndValues)
{
    var columns = columnsAndValues.Where((_, i) => i % 2 == 0).Cast<string>().ToArray();
    var values = columnsAndValues.Where((_, i) => i % 2 == 1).Select((v, i) => new SqlParameter("@p" + i, v)).ToArray();
    SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, $"INSERT INTO {table} ({string.Join(", ", columns)}) VALUES ({string.Join(", ", values.Select(p => p.ParameterName))})", values);
}

string employee = "6f0e6b39-7f4c-4a3e-9a52-0d1b2c3d4e5f", schedule = "0b7d2f8e-1a2b-4c3d-8e9f-a0b1c2d3e4f5", profile = "profile-1", device = "device-1";
Insert("Department", "idDepartment", "department-1", "name", "Production");
Insert("Employees", "idEmployees", employee, "number", 12, "name", "Ana", "idDepartment", "department-1", "idProfile", profile, "enable", true,
    "typeOfApproval", 0, "removeLunchHour", 0, "removeLunchHourWithoutMoviments", 0, "ignoreHolidays", false, "ignoreExtraHours", false,
    "differentParameters", false, "hoursPackage", false, "differentPackageHoursConfigurations", false, "differentTypeExtraHours", false, "allowAllZones", true);
Insert("Schedules", "idSchedules", schedule, "name", "09:00-18:00", "minWorkHours", Time(8), "entryHour", Time(9), "exitHour", Time(18),
    "startEntryHour", Time(0, 30), "stopEntryHour", Time(0, 15), "startExitHour", Time(0, 30), "stopExitHour", Time(0, 30), "hourToChangeDay", Time(0), "startPreviousDay", false, "isento", false, "enabled", true);
Insert("Breaks", "idBreaks", "break-1", "idSchedules", schedule, "duration", Time(1), "entryHour", Time(13), "exitHour", Time(14),
    "startEntryHour", Time(0, 30), "stopEntryHour", Time(0, 30), "startExitHour", Time(0, 30), "stopExitHour", Time(0, 30));
Insert("MonthSchedule", "idMonthSchedule", "month-1", "idProfile", profile, "year", day.Year, "month", day.Month);
Insert("MonthScheduleDays", "idMonthSchedule", "month-1", "day", day.Day, "idSchedule", schedule);
Insert("Devices", "idDevices", device, "name", "Entrance", "number", 1, "enable", true, "type", "ef7d0dac-8a14-409a-9ea6-55cbafc80aa2",
    "isTimeDevice", true, "isAccessDevice", false, "allMovsTimeAndAccess", false, "exclusiveTaskDevice", false);
foreach (var (name, value) in new[] { ("AutomaticAnalyseMovs", "1"), ("TimeBetweenMovs", "60") })
{
    Insert("Parameters", "idParameters", name, "name", name, "value", value);
}

var logic = new Logic(connectionString);
foreach (DateTime punch in new[] { day.AddHours(9).AddMinutes(20), day.AddHours(13), day.AddHours(14), day.AddHours(18).AddMinutes(40) })
{
    logic.Core.NewMoviment(device, 1, punch, 12, 0, true, "0", false, -1);
}
logic.Core.RecalcData(null, employee, day, day, true, false, null);

DataRow resume = logic.DbMethods.GetWorkResume(day, day.AddDays(1).AddSeconds(-1), employee).Rows[0];
Console.WriteLine($"Work resume of {resume["emplName"]} on {day:yyyy-MM-dd}");
foreach (var (label, column) in new[] { ("expected", "minWorkHours"), ("effective", "efectiveWorkHours"), ("extra", "extraHours"), ("late time", "lateTime") })
{
    Console.WriteLine($"  {label,-10} {Convert.ToDateTime(resume[column]):HH:mm}");
}
Console.WriteLine($"  {"late",-10} {resume["late"]}");
Console.WriteLine($"  {"fault",-10} {resume["fault"]}");
