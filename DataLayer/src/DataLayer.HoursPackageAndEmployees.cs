using System;
using System.Data;

namespace DataLayer
{
    public partial class DataLayer
    {
        #region hoursPackage
        public DataTable GetHoursPackageResumeDay(string idEmployee, DateTime date)
        {
            return dbHoursPackage.GetHoursPackageResumeDay(idEmployee, date);
        }

        public string InsertHoursPackageResume(string idEmployee, int minutes, DateTime date, bool approved, string idType, bool justified)
        {
            return dbHoursPackage.InsertHoursPackageResume(idEmployee, minutes, date, approved, idType, justified);
        }

        public int UpdateHoursPackageResume(string idHoursPackageResume, int minutes)
        {
            return dbHoursPackage.UpdateHoursPackageResume(idHoursPackageResume, minutes);
        }

        public int DeleteHoursPackageResumeById(string idHoursPackageResume)
        {
            return dbHoursPackage.DeleteHoursPackageResumeById(idHoursPackageResume);
        }

        public DataTable GetAllHoursPackageFiltrerByIdEmployeeAndDate(string idEmployee, int month, int year)
        {
            return dbHoursPackage.GetAllHoursPackageFiltrerByIdEmployeeAndDate(idEmployee, month, year);
        }

        public DataTable GetAllHoursPackageFiltrerByIdEmployeeAndBeforeDate(string idEmployee, DateTime date)
        {
            return dbHoursPackage.GetAllHoursPackageFiltrerByIdEmployeeAndBeforeDate(idEmployee, date);
        }

        public DataTable GetTotalHoursPackageFromMonthOfEmployee(string idEmployee, int month, int year, int day)
        {
            return dbHoursPackage.GetTotalHoursPackageFromMonthOfEmployee(idEmployee, month, year, day);
        }

        public DataTable GetHoursPackageManualFromMonthOfEmployee(string idEmployee, int month, int year)
        {
            return dbHoursPackage.GetHoursPackageManualFromMonthOfEmployee(idEmployee, month, year);
        }

        public DataTable GetHoursPackageManualAdjustmentsByDate(string idEmployee, int month, int year)
        {
            return dbHoursPackage.GetHoursPackageManualAdjustmentsByDate(idEmployee, month, year);
        }

        public string InsertHoursPackage(string idEmployee, DateTime date, int totalMinutes)
        {
            return dbHoursPackage.InsertHoursPackage(idEmployee, date, totalMinutes);
        }

        public int UpdateHoursPackage(string idEmployee, DateTime date, int totalMinutes)
        {
            return dbHoursPackage.UpdateHoursPackage(idEmployee, date, totalMinutes);
        }

        public DataTable GetAllHoursPackageReasonsConfigurations()
        {
            return dbHoursPackage.GetAllHoursPackageReasonsConfigurations();
        }

        public DataTable GetHoursPackageToApprove(string idEmployee, DateTime startDate, DateTime endDate)
        {
            return dbHoursPackage.GetHoursPackageToApprove(idEmployee, startDate, endDate);
        }

        public DataTable getEmployeesPackageHours(string idEmployee)
        {
            return dbHoursPackage.getEmployeesPackageHours(idEmployee);
        }
        #endregion

        #region employees
        public DataTable getEmployee(string idEmployee, bool decrypt)
        {
            return dbEmployees.getEmployee(idEmployee, decrypt);
        }

        // Nothing in the code tells how a user's scope is kept or what the two flags choose: every enabled employee.
        public DataTable getAllEmployeesDetails(string idUser, bool flag1, bool flag2)
        {
            return dbEmployees.getAllEmployeesDetails();
        }

        public DataTable GetEmployeeFromNumber(int number)
        {
            return dbEmployees.GetEmployeeFromNumber(number);
        }

        public DataTable GetEmployeeFromDeviceNumber(int enrollNumber)
        {
            return dbEmployees.GetEmployeeFromDeviceNumber(enrollNumber);
        }

        public DataTable GetEmployeeFromCardNumberWithoutUser(string cardNumber)
        {
            return dbEmployees.GetEmployeeFromCardNumberWithoutUser(cardNumber);
        }

        public DataTable GetEmployeesParameters(string idEmployee)
        {
            return dbEmployees.GetEmployeesParameters(idEmployee);
        }

        public DataTable GetEmployeesAutomaticInsOutsToProcess(string idEmployee)
        {
            return dbEmployees.GetEmployeesAutomaticInsOutsToProcess(idEmployee);
        }

        public int UpdateEmployeesAutomaticInsOutsLastRun(string idEmployeesAutomaticInsOuts, DateTime lastRun)
        {
            return dbEmployees.UpdateEmployeesAutomaticInsOutsLastRun(idEmployeesAutomaticInsOuts, lastRun);
        }
        #endregion
    }
}
