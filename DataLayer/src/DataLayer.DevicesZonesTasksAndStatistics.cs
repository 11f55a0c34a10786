using System;
using System.Data;

namespace DataLayer
{
    public partial class DataLayer
    {
        //******************** DISPOSITIVOS E ZONAS
        public DataTable GetDeviceByIp(string ip)
        {
            return dbDevices.GetDeviceByIp(ip)?.Tables[0];
        }

        public DataTable getDevicesById(string idDevices)
        {
            return dbDevices.getDevicesById(idDevices)?.Tables[0];
        }

        public DataTable GetDeviceMovementsLocation(string idEmployee, DateTime start, DateTime end)
        {
            return dbDevices.GetDeviceMovementsLocation(idEmployee, start, end)?.Tables[0];
        }

        public DataTable GetZones(string name, bool active)
        {
            return dbZones.GetZones(name, active)?.Tables[0];
        }

        public DataTable GetEmployeesZones(string idEmployee)
        {
            return dbEmployees.GetEmployeesZones(idEmployee);
        }

        public DataTable GetPolygons(string idZones)
        {
            return dbZones.GetPolygons(idZones)?.Tables[0];
        }

        //******************** TAREFAS
        public DataTable GetTaskMoviments(int processedState, string ip)
        {
            return dbTaskManagement.GetTaskMoviments(processedState, ip)?.Tables[0];
        }

        public int UpdateTaskManagementMoviments(string idTaskManagementMoviments, int state)
        {
            return dbTaskManagement.UpdateTaskManagementMoviments(idTaskManagementMoviments, state);
        }

        public DataTable getTaskManagementByCode(string code)
        {
            return dbTaskManagement.getTaskManagementByCode(code)?.Tables[0];
        }

        public DataTable getTaskManagementByBarcodeNumber(string barcodeNumber)
        {
            return dbTaskManagement.getTaskManagementByBarcodeNumber(barcodeNumber)?.Tables[0];
        }

        public DataTable getTaskManagementById(string idTaskManagement)
        {
            return dbTaskManagement.getTaskManagementById(idTaskManagement)?.Tables[0];
        }

        // The one caller (a task read at a terminal and not known) shows the meaning of the id ("-1" adds), the code, the name
        // and the cost centre only: the other values are taken and not stored.
        public string AddOrUpdateTaskManagement(string idTaskManagement, string code, string name, string arg4, int arg5, string arg6, string arg7,
            string arg8, string arg9, int arg10, int arg11, int arg12, int arg13, string idCostCenter, string arg15, string arg16, DateTime arg17,
            string arg18, string arg19, string arg20, string arg21, string arg22, string arg23, string arg24, string arg25, string arg26, string arg27,
            string arg28, string arg29, string arg30, bool arg31)
        {
            return dbTaskManagement.AddOrUpdateTaskManagement(idTaskManagement, code, name, idCostCenter);
        }

        public DataTable getEmployeesTaskManagementIndexByTaskManagement(string idEmployees, string idTaskManagement)
        {
            return dbTaskManagement.getEmployeesTaskManagementIndexByTaskManagement(idEmployees, idTaskManagement)?.Tables[0];
        }

        public DataTable getTaskManagementProductionByDateAndIdEmployees(DateTime startDate, DateTime endDate, string idEmployees)
        {
            return dbTaskManagement.getTaskManagementProductionByDateAndIdEmployees(startDate, endDate, idEmployees)?.Tables[0];
        }

        public DataTable GetEmployeesOrMachinesRunningByEmployeeToClose(string idEmployees)
        {
            return dbTaskManagement.GetEmployeesOrMachinesRunningByEmployeeToClose(idEmployees)?.Tables[0];
        }

        public int UpdateTaskManagementEmployeesOrMachinesMovementsDone(string idTaskManagementEmployeesOrMachinesMovements, string idEmployees, DateTime endDate, bool running)
        {
            return dbTaskManagement.UpdateTaskManagementEmployeesOrMachinesMovementsDone(idTaskManagementEmployeesOrMachinesMovements, idEmployees, endDate, running);
        }

        //******************** ESTATÍSTICAS
        public DataTable GetStatisticsFromDate(DateTime date)
        {
            return dbStatistics.GetStatisticsFromDate(date)?.Tables[0];
        }

        public string addStatistic(DateTime date, string employeesIn, string employeesLate, string employeesLateOut, string employeesOnBreak, string employeesFaults,
            string employeesVacancies, string employeesAbsences, string employeesExtraHours, string connectedDevices, string employeesOthers)
        {
            return dbStatistics.addStatistic(date, employeesIn, employeesLate, employeesLateOut, employeesOnBreak, employeesFaults, employeesVacancies, employeesAbsences, employeesExtraHours, connectedDevices, employeesOthers);
        }

        public int changeStatistics(string idStatistics, DateTime date, string employeesIn, string employeesLate, string employeesLateOut, string employeesOnBreak, string employeesFaults,
            string employeesVacancies, string employeesAbsences, string employeesExtraHours, string connectedDevices, string employeesOthers)
        {
            return dbStatistics.changeStatistics(idStatistics, date, employeesIn, employeesLate, employeesLateOut, employeesOnBreak, employeesFaults, employeesVacancies, employeesAbsences, employeesExtraHours, connectedDevices, employeesOthers);
        }
    }
}
