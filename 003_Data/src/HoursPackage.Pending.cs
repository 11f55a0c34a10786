// Scaffolding: the methods the facade calls that are not written yet. Each is replaced by its real code; this file goes.
using System;
using System.Collections.Generic;
using System.Data;

namespace Data
{
    public partial class HoursPackage
    {
        public int InsertHourBalanceDate(string idEmployee, string idType, DateTime date, int nMinutes)
        {
            throw new NotImplementedException();
        }

        public DataTable GetRealHourBalanceByEmployeeBetweenDate(string idEmployee, DateTime startDate, DateTime endDate)
        {
            throw new NotImplementedException();
        }

        public DataTable GetRealHourBalanceByEmployeeDate(string idEmployee, DateTime date)
        {
            throw new NotImplementedException();
        }

        public DataTable GetRealHourBalanceByEmployeeDateType(string idEmployee, DateTime date, string idType)
        {
            throw new NotImplementedException();
        }

        public string InsertHourPackageRealTimeDB(string idEmployee, string idType, DateTime date, int nMinutes)
        {
            throw new NotImplementedException();
        }

        public int UpdateHourPackageRealDB(string id, string idEmployee, string idType, DateTime date, int nMinutes)
        {
            throw new NotImplementedException();
        }

        public int DeleteHourPackageRealDB(string id)
        {
            throw new NotImplementedException();
        }

        public DataTable GetRealHourBalanceByEmployeeTotalByTypeDT(string idEmployee, string type, DateTime date)
        {
            throw new NotImplementedException();
        }

        public int GetRealHourBalanceByEmployeeTotalByType(string idEmployee, int type)
        {
            throw new NotImplementedException();
        }

        public DataTable GetRealHourBalanceByEmployeeTotal(string idEmployee)
        {
            throw new NotImplementedException();
        }

        public string InsertHourPackageRealTimeResumeDB(string idEmployee, string idType, int nMinutes, DateTime date)
        {
            throw new NotImplementedException();
        }

        public string UpdateHourPackageRealResumeDB(string id, string idEmployee, string idType, int nMinutes)
        {
            throw new NotImplementedException();
        }

        public string UpdateHourPackageRealResumeOfEmpAndTypeDB(string idEmployee, string idType, int nMinutes, DateTime date)
        {
            throw new NotImplementedException();
        }

        public int DeleteHourPackageRealResumeDB(string id)
        {
            throw new NotImplementedException();
        }
    }
}
