// Scaffolding: the methods the facade calls that are not written yet. Each is replaced by its real code; this file goes.
using System;
using System.Collections.Generic;
using System.Data;

namespace Data
{
    public partial class Employees
    {
        public int DelAbsencesFromDate(string idEmployee, DateTime date)
        {
            throw new NotImplementedException();
        }

        public int DelEmployeeAbsencesRelationFromDate(string idEmployee, DateTime date)
        {
            throw new NotImplementedException();
        }

        public DataTable GetScaleServiceSkills(string idScaleServices)
        {
            throw new NotImplementedException();
        }

        public int DelAllScaleServiceSkills(string idScaleServices)
        {
            throw new NotImplementedException();
        }

        public int AddScaleServiceSkills(string idScaleServices, string skill)
        {
            throw new NotImplementedException();
        }

        public int DelAllScaleServiceSchedules(string idScaleServices)
        {
            throw new NotImplementedException();
        }
    }
}
