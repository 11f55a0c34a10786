// Scaffolding: the methods the facade calls that are not written yet. Each is replaced by its real code; this file goes.
using System;
using System.Collections.Generic;
using System.Data;

namespace Data
{
    public partial class Moviments
    {
        public DataSet GetEmployeeExceptionFromDate(string idEmployee, DateTime date)
        {
            throw new NotImplementedException();
        }

        public DataSet GetEmployeeExceptionFromDateInterval(string idEmployee, DateTime start, DateTime stop)
        {
            throw new NotImplementedException();
        }

        public DataSet GetNotTratedExceptions(string idUser)
        {
            throw new NotImplementedException();
        }

        public DataSet GetNotTratedShowExceptions(string idUser, string emplName, string department, DateTime start, DateTime stop)
        {
            throw new NotImplementedException();
        }

        public string addException(DateTime date, string idEmployee, string idMoviment, string exceptionType, int priority, string description)
        {
            throw new NotImplementedException();
        }

        public int changeException(string idException, DateTime date, string idEmployee, string idMoviment, int exceptionType, int priority, string description, bool trated, bool ignored)
        {
            throw new NotImplementedException();
        }

        public int setExceptionTrated(string idException, bool trated)
        {
            throw new NotImplementedException();
        }

        public int setExceptionIgnored(string idException, bool ignored)
        {
            throw new NotImplementedException();
        }

        public DataSet GetNextMovimentFromDateTime(int numbMovs, string idEmployee, DateTime date)
        {
            throw new NotImplementedException();
        }

        public string addMoviment(DateTime date, string idEmp, string movType, string device, string photo, string idUser, string just, string workCode, bool approved, bool isTimeMoviment, bool isAccessMoviment, bool approvedBySuperior, int insertType, string arg13, bool arg14)
        {
            throw new NotImplementedException();
        }

        public string addMoviment(DateTime date, string idEmp, string movimentType, string device, string photo, string idUser, string just, string workCode, string latitude, string longitude, bool approved, bool isTimeMoviment, bool isAccessMoviment, bool approvedBySuperior, int insertType, bool manualyClassified, string idZones, bool arg17)
        {
            throw new NotImplementedException();
        }

        public int getMovimentsCount()
        {
            throw new NotImplementedException();
        }

        public string addMovimentFromTimeTrackMobile(DateTime date, string idEmp, string movimentType, string device, string photo, string idUser, string just, string workCode, string latitude, string longitude, bool approved, bool arg11, bool arg12, bool approvedBySuperior, string arg14, string arg15, string arg16, string arg17, string arg18, string arg19, bool arg20)
        {
            throw new NotImplementedException();
        }

        public int setMovimentIgnored(string idMoviment, bool ignored)
        {
            throw new NotImplementedException();
        }

        public int updateMovimentType(string idMoviment, string idMovimentType)
        {
            throw new NotImplementedException();
        }

        public int updateMovimentTypeAndManualyClassified(string idMoviment, string idMovimentType, bool manualyClassified)
        {
            throw new NotImplementedException();
        }

        public int updateMovimentTypeAndWorkCode(string idMoviment, string idMovimentType, string workCode)
        {
            throw new NotImplementedException();
        }

        public int updateMovimentType(string idMoviment, string idMovimentType, bool isTimeMoviment, bool isAccessMoviment, bool ignoreToBreakTime, string idZones)
        {
            throw new NotImplementedException();
        }

        public int updateTimeAccessMoviment(string idMoviment, bool isTimeMoviment, bool isAccessMoviment, bool ignoreToBreakTime, string idZones)
        {
            throw new NotImplementedException();
        }

        public int updateMovimentApproved(string idMoviment, bool approved)
        {
            throw new NotImplementedException();
        }

        public int updateMovimentTypeAndDate(string idMoviment, string idMovimentType, DateTime date)
        {
            throw new NotImplementedException();
        }

        public int updateManualyClassified(string idMoviment)
        {
            throw new NotImplementedException();
        }

        public int updateMovimentInsertType(string idMoviment, int insertType, bool isTimeMoviment, bool isAccessMoviment, string movimentType)
        {
            throw new NotImplementedException();
        }

        public int updateManualyClassifiedValue(string idMoviment, bool value)
        {
            throw new NotImplementedException();
        }

        public int updateMovimentWorkCode(string idMoviment, string workCode)
        {
            throw new NotImplementedException();
        }

        public DataSet GetMovimentFromDevice(string idEmployee, DateTime date, string device)
        {
            throw new NotImplementedException();
        }

        public DataTable GetMoviment(string idEmployee, DateTime date)
        {
            throw new NotImplementedException();
        }

        public DataSet GetMovimentInDB(string idEmployee, DateTime date)
        {
            throw new NotImplementedException();
        }

        public DataSet GetLastEmployeeMovimentsLogsFrominterval(string idEmployee, DateTime start, DateTime end)
        {
            throw new NotImplementedException();
        }

        public DataSet GetLastMovimentFromDate(string idEmployee, DateTime date)
        {
            throw new NotImplementedException();
        }

        public DataSet GetLastMovimentFromDateFiltredByMovimentType(string idEmployee, DateTime date, string idMovimentType)
        {
            throw new NotImplementedException();
        }

        public DataSet GetLastTimeMovimentFromDateTime(int numbMovs, string idEmployee, DateTime date)
        {
            throw new NotImplementedException();
        }

        public DataTable GetLastMovimentFromDateTime(int numbMovs, string idEmployee, DateTime date)
        {
            throw new NotImplementedException();
        }

        public DataTable GetLastTimeMovementFromInterval(int numbMovs, string idEmployee, DateTime startDate, DateTime endDate)
        {
            throw new NotImplementedException();
        }

        public DataSet GetLastMovimentFromDateTimeExteriorWork(int numbMovs, string idEmployee, DateTime date)
        {
            throw new NotImplementedException();
        }

        public DataSet GetLastMovimentLogFromDateTime(int numbMovs, string idEmployee, DateTime date)
        {
            throw new NotImplementedException();
        }

        public DataSet GetLastEmployeeMoviments(string idEmployee, int numberOfMovs)
        {
            throw new NotImplementedException();
        }

        public DataSet GetLastMovimentFromEachEmployee(DateTime date)
        {
            throw new NotImplementedException();
        }

        public DataSet GetLastMoviments(int numberOfMovs, string idUser, DateTime startDate, DateTime endDate, bool arg4, int arg5, string idDevices, string arg7)
        {
            throw new NotImplementedException();
        }

        public DataSet GetLastMovimentsTasks(int numberOfMovs, string idUser)
        {
            throw new NotImplementedException();
        }

        public DataSet GetLastEmployeeMovimentsFrominterval(string idEmployee, DateTime start, DateTime end, bool onlyApproved)
        {
            throw new NotImplementedException();
        }

        public DataSet GetLastEmployeeMovimentsFromCreatedAt(string idEmployee, DateTime date)
        {
            throw new NotImplementedException();
        }

        public DataSet GetAllLastEmployeeMovimentsFrominterval(string idEmployee, DateTime start, DateTime end)
        {
            throw new NotImplementedException();
        }

        public DataSet GetLastEmployeeMovimentsFromintervalToApprove(string idEmployee, DateTime start, DateTime end, string listIdEmployees)
        {
            throw new NotImplementedException();
        }

        public DataSet GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(string idEmployee, DateTime start, DateTime end, bool accessMoviments)
        {
            throw new NotImplementedException();
        }

        public DataSet GetLastEmployeeMovimentsWorkCodeFrominterval(string idEmployee, DateTime start, DateTime end)
        {
            throw new NotImplementedException();
        }

        public DataSet GetLastEmployeeMovimentsFromintervalWithWorkCode(string idEmployee, DateTime start, DateTime end, string code)
        {
            throw new NotImplementedException();
        }

        public DataSet GetEmployeeWithWorkCode(string code, DateTime start, DateTime end)
        {
            throw new NotImplementedException();
        }

        public DataSet GetEmployeeAllMovimentsFrominterval(string idEmployee, DateTime start, DateTime end)
        {
            throw new NotImplementedException();
        }

        public DataTable GetAccessMovimentsFrominterval(string listIdEmployees, DateTime start, DateTime end)
        {
            throw new NotImplementedException();
        }

        public DataTable GetEmployeeAllMovimentsByListIdEmployeesAndInterval(string listIdEmployees, DateTime start, DateTime end)
        {
            throw new NotImplementedException();
        }

        public DataSet GetMovimentsByIdDeviceAndDate(string idDevice, DateTime start, DateTime end)
        {
            throw new NotImplementedException();
        }

        public DataSet GetMovimentsFromIntervalByDep(string idDep, DateTime start, DateTime end)
        {
            throw new NotImplementedException();
        }

        public DataSet GetMovimentsFromIntervalByDepList(List<string> idDep, DateTime start, DateTime end)
        {
            throw new NotImplementedException();
        }

        public DataSet GetMovimentsFromIntervalByEmpl(List<string> idEmpl, DateTime start, DateTime end)
        {
            throw new NotImplementedException();
        }

        public int AddMovimentsLogs(string idEmployee, DateTime date, int day, int month, int year, int accessMethod, string idDevice)
        {
            throw new NotImplementedException();
        }

        public DataSet GetMovimentLog(string idEmployee, DateTime date)
        {
            throw new NotImplementedException();
        }

        public DataSet GetMovimentsTypeToMobile()
        {
            throw new NotImplementedException();
        }

        public DataSet GetDeviceLastMovimentLog(string idDevice)
        {
            throw new NotImplementedException();
        }

        public DataSet GetDeviceLastMoviment(string idDevice)
        {
            throw new NotImplementedException();
        }

        public DataSet GetEmployeeALLMovimentsLogsFrominterval(string idEmployee, DateTime start, DateTime end)
        {
            throw new NotImplementedException();
        }
    }
}
