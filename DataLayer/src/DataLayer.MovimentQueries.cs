using System;
using System.Data;

namespace DataLayer
{
    public partial class DataLayer
    {
        public DataTable GetAllEmployeesMovements(string listIdEmployees, DateTime start, DateTime end)
        {
            return dbMoviments.GetAllEmployeesMovements(listIdEmployees, start, end)?.Tables[0];
        }

        public DataTable GetAllEmployeeMovimentsWithoutWorkCodeFrominterval(string idEmployee, DateTime start, DateTime end, bool accessMoviments = false)
        {
            return dbMoviments.GetAllEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployee, start, end, accessMoviments)?.Tables[0];
        }

        public DataTable GetLastEmployeeMovimentsFromintervalAll(string idEmployee, DateTime start, DateTime end, bool onlyApproved, DateTime date)
        {
            return dbMoviments.GetLastEmployeeMovimentsFromintervalAll(idEmployee, start, end, onlyApproved, date)?.Tables[0];
        }

        public DataTable GetLastEmployeeMovimentsFromintervalToApproveAdmin(string idEmployee, DateTime start, DateTime end, string listIdEmployees = "")
        {
            return dbMoviments.GetLastEmployeeMovimentsFromintervalToApproveAdmin(idEmployee, start, end, listIdEmployees)?.Tables[0];
        }

        public DataTable GetLastMovimentsExclusiveOfTaskdevices(int numberOfMovs, DateTime start, DateTime end)
        {
            return dbMoviments.GetLastMovimentsExclusiveOfTaskdevices(numberOfMovs, start, end)?.Tables[0];
        }

        public int DeleteExceptions(string listIdEmployees, DateTime start, DateTime end)
        {
            return dbMoviments.DeleteExceptions(listIdEmployees, start, end);
        }
    }
}
