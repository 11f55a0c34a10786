using System;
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

            public static string DateTimeToString(DateTime date, string format)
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
        }
    }
}
