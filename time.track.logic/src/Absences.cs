using System;
using System.Collections;
using System.Data;

namespace time.track.logic
{
    // An absence of an employee, as the late-time calculation sees it.
    public class Absences
    {
        private readonly Logic _logic;

        public Absences(Logic logic)
        {
            _logic = logic;
        }

        public string IdReason { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        // The absences of the employee in the period, in the order of their start.
        public ArrayList GetAbsencesArrayList(DateTime startDate, DateTime endDate, string idEmployee, bool isento)
        {
            var absences = new ArrayList();
            DataTable dt = _logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployee, startDate, endDate, startDate, isento, false, true);
            foreach (DataRow row in dt?.Select("", "startDate ASC") ?? Array.Empty<DataRow>())
            {
                absences.Add(new Absences(_logic) { IdReason = row["idReason"].ToString(), StartDate = Convert.ToDateTime(row["startDate"]), EndDate = Convert.ToDateTime(row["endDate"]) });
            }
            return absences;
        }
    }
}
