/*
 * Pairs an employee id string with that employee's list of Schedules.
 */
using System.Collections.Generic;

namespace time.track.logic
{
    public class EmployeesWorkResumeInformation
    {
        public string IdEmployees { get; set; }

        public List<Schedules> ListSchedules { get; set; }
    }
}
