using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Linq;

namespace time.track.utils
{
    public static partial class Shared
    {
        public static partial class SharedUtils
        {
            // The reasons of the absences that the system adds by itself (faults, monthly absence, late).
            public static readonly string[] SystemFaultReasons =
            {
                "64696ecc-4ffd-4e76-b646-67b947444cbb", "64696ecc-4ffd-4e76-b646-67b947444cbc", "64696ecc-4ffd-4e76-b646-67b947444cbd",
                "64696ecc-4ffd-4e76-b646-67b947444cbe", "de0032ab-357b-42e9-9188-d61592dbe2c5",
            };

            public static string DateTimeToString(DateTime date, string format = "yyyy-MM-dd HH:mm:ss")
            {
                return date.ToString(format, CultureInfo.InvariantCulture);
            }

            public static string DateTimeNowToString(string format)
            {
                return DateTimeNowToString(format, false);
            }

            public static string DateTimeNowToString(string format, bool utc)
            {
                return DateTimeToString(utc ? DateTime.UtcNow : DateTime.Now, format);
            }

            public static int BoolToInt(bool value)
            {
                return value ? 1 : 0;
            }

            public static string GetQuerySystemFault()
            {
                return string.Join(", ", SystemFaultReasons.Select(id => "'" + id + "'"));
            }

            // A list of ids with each id between single quotes: "a, 'b'" gives "'a', 'b'".
            public static string CheckGuidStartAndEndChars(string listIds)
            {
                return string.Join(", ", (listIds ?? "").Split(',').Select(id => id.Trim().Trim('\'')).Where(id => id.Length > 0).Select(id => "'" + id + "'"));
            }

            // Durations are kept as a DateTime on this day plus the duration.
            public static DateTime GetMinimunDate()
            {
                return new DateTime(2000, 1, 1);
            }

            public static DateTime GetEndDay(DateTime date)
            {
                return date.Date.AddDays(1).AddSeconds(-1);
            }

            public static DateTime IgnoreSeconds(DateTime date)
            {
                return new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0);
            }

            // A time of day put on the day that runs from startOfDay to endOfDay.
            public static DateTime CorrectDate(DateTime time, DateTime startOfDay, DateTime endOfDay)
            {
                DateTime date = startOfDay.Date.Add(time.TimeOfDay);
                return date < startOfDay ? date.AddDays(1) : date;
            }

            public static bool GetBool(object value, bool defaultValue)
            {
                if (value is bool b)
                {
                    return b;
                }
                string text = Convert.ToString(value, CultureInfo.InvariantCulture)?.Trim().ToLowerInvariant();
                return text == "1" || text == "true" || (text != "0" && text != "false" && defaultValue);
            }

            public static bool GetBoolFromString(string value, bool defaultValue)
            {
                return GetBool(value, defaultValue);
            }

            public static int GetInt(object value, int defaultValue)
            {
                return double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out double number) ? (int)number : defaultValue;
            }

            // An empty value is the minimum date (a duration of 0).
            public static DateTime GetDateTime(object value, bool ignoreSeconds = false)
            {
                DateTime date = value == null || value == DBNull.Value ? GetMinimunDate() : Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                return ignoreSeconds ? IgnoreSeconds(date) : date;
            }

            public static DateTime GetDateTime(object value, DateTime defaultValue, bool ignoreSeconds)
            {
                try
                {
                    return value == null || value == DBNull.Value || value.ToString() == "" ? defaultValue : GetDateTime(value, ignoreSeconds);
                }
                catch (FormatException)
                {
                    return defaultValue;
                }
            }

            public static DateTime GetDateTimeFromString(string value, bool ignoreSeconds)
            {
                return GetDateTime(value, GetMinimunDate(), ignoreSeconds);
            }

            // The day of the week as the hours-bank settings write it: "1" Sunday ... "7" Saturday, "8" a holiday.
            public static string GetDayOhWeek(bool isHoliday, DateTime date)
            {
                return isHoliday ? "8" : ((int)date.DayOfWeek + 1).ToString(CultureInfo.InvariantCulture);
            }

            public static bool IsSystemFault(string idReason, bool includeLate = true)
            {
                return SystemFaultReasons.Contains(idReason) && (includeLate || idReason != "de0032ab-357b-42e9-9188-d61592dbe2c5");
            }

            // Movements that open work (schedule, back from break, extra hours) and those that close it; task starts and stops on request.
            public static bool IsEntryMovement(string movementType, bool includeTaskMovements = false)
            {
                return movementType is "47dbbf47-5a16-4c7b-85eb-f85f88e83cce" or "e1129b5a-e175-4e50-8a4c-01a4f89d5a53" or "efbee471-0088-4938-b963-2d3ef7b63a55"
                    || (includeTaskMovements && movementType == "84d060d0-e5a8-45f9-b867-5f3553d9418c");
            }

            public static bool IsExitMovement(string movementType, bool includeTaskMovements = false)
            {
                return movementType is "15fdeb65-f005-4af2-bce3-b65007b2044a" or "0570cc01-35b1-4060-a64b-dc047fcb5276" or "537680e4-965b-4464-a75d-9571fca36bb5"
                    || (includeTaskMovements && movementType == "414bd01e-d4f4-4873-a2f2-30b748b36440");
            }

            // A work code (task or reason code) from the terminal; the single digits 0 to 9 are the terminal's in/out keys, -1 is none.
            public static bool IsWorkCodeMovement(string workCode)
            {
                return int.TryParse(workCode, out int code) ? code > 9 : !string.IsNullOrWhiteSpace(workCode);
            }

            // "HH:mm", the hours going past 24.
            public static string TimeSpanToHourFormat(TimeSpan ts)
            {
                return (ts < TimeSpan.Zero ? "-" : "") + ((int)Math.Abs(ts.TotalHours)).ToString("00") + ":" + Math.Abs(ts.Minutes).ToString("00");
            }

            // Down to a multiple of the given minutes, or to the nearest one when roundUp.
            public static TimeSpan RoundTimeSpan(TimeSpan ts, int minutes, bool roundUp)
            {
                if (minutes <= 0)
                {
                    return ts;
                }
                double rest = ts.TotalMinutes % minutes;
                return ts.Add(TimeSpan.FromMinutes(roundUp && rest >= minutes / 2.0 ? minutes - rest : -rest));
            }

            // The values of a column as a quoted list: "'a', 'b'".
            public static string ConvertDataTableToListString(DataTable dt, string column)
            {
                return string.Join(", ", dt.Rows.Cast<DataRow>().Select(r => "'" + r[column] + "'"));
            }

            public static string ConvertArrayListToString(ArrayList list)
            {
                return string.Join(", ", list.Cast<object>().Select(item => "'" + item + "'"));
            }
        }
    }
}
