// Scaffolding: the methods the facade calls that are not written yet. Each is replaced by its real code; this file goes.
using System;
using System.Collections.Generic;
using System.Data;

namespace Data
{
    public partial class Schedules
    {
        public int changeWorkResume(string idWorkResume, string idEmployee, DateTime date, string idSchedule, bool onAbsences, bool onVacancies, bool changedSchedule, bool isento, DateTime expectedWorkHours, DateTime efectiveWorkHours, DateTime extraHours, string comments, string resumeInfo, bool late, bool fault, DateTime lateTime, bool existExceptions, DateTime expectedBreakHours, DateTime breakHours, int absenceHours, int absenceMinutes, bool removeBreakHour, DateTime fullEfectiveWorkHours, DateTime hoursPackage, DateTime m1, DateTime m2, DateTime m3, DateTime m4, DateTime m5, DateTime m6, DateTime m7, DateTime m8, DateTime m9, DateTime m10, DateTime extraDiurnal, DateTime extraStart, DateTime extraEnd, DateTime extraNight, DateTime extraNightStart, DateTime extraNightEnd, DateTime weeklyComplementaryBreakUntil8h, DateTime weeklyComplementaryBreakAfter8h, DateTime holidayUntil8h, DateTime holidayAfter8h, DateTime compensatoryBreak, DateTime weeklyRequiredBreakUntil8h, DateTime weeklyRequiredBreakAfter8h, int meal, int compensatoryBreakSeconds, bool isPackageHoursDay, bool hasExceptions, string extraHoursToDisplay, string textColor, string backColor, string absenceDescription, string absenceDescriptionDetails, string absenceDescriptionCode, string absenceDescriptionOnlyName, DateTime startOfDay, DateTime endOfDay, DateTime nightWork, bool extraHoursManual, DateTime extraHoursManualValue, bool hasMovementsToApprove, bool hasAbsencesToApprove, bool hasVacationsToApprove, bool hasHoursPackageToApprove, bool isHoliday)
        {
            throw new NotImplementedException();
        }

        public int changeWorkResumeIsPackageHoursDay(string idWorkResume, bool isPackageHoursDay)
        {
            throw new NotImplementedException();
        }

        public int changeWorkResumeClosedState(string idWorkResume, bool closedState)
        {
            throw new NotImplementedException();
        }

        public int changeWorkResumeExtraHoursManual(string idWorkResume, bool extraHoursManual, DateTime extraHoursManualValue)
        {
            throw new NotImplementedException();
        }

        public int changeWorkResumeExtraHoursToDisplay(string idWorkResume, DateTime extraHours, string extraHoursToDisplay)
        {
            throw new NotImplementedException();
        }

        public int delWorkResume(string idWorkResume)
        {
            throw new NotImplementedException();
        }

        public int AddExtraHours(DateTime date, string quantity, string idTypeExtrahours, string idEmployees, string idTypeExtraHoursByCountry, DateTime dateOfProccess)
        {
            throw new NotImplementedException();
        }

        public int DelExtraHours(string idExtraHours)
        {
            throw new NotImplementedException();
        }

        public int DelExtraHoursFromEmployeeOnDate(string idEmployees, DateTime date)
        {
            throw new NotImplementedException();
        }

        public int DeleteExtraHoursFromEmployeeOnPeriod(string idEmployees, DateTime startDate, DateTime endDate)
        {
            throw new NotImplementedException();
        }

        public DataSet GetEmployeeExtraHours(string idEmployees, DateTime date)
        {
            throw new NotImplementedException();
        }

        public DataTable GetEmployeeDatePeriodExtraHours(string idEmployees, DateTime startDate, DateTime endDate, string arg3)
        {
            throw new NotImplementedException();
        }

        public string AddScheduleSequence(string code, string name, int numberDays, bool enable)
        {
            throw new NotImplementedException();
        }

        public int UpdateScheduleSequence(string idScheduleSequence, string code, string name, int numberDays, bool enable)
        {
            throw new NotImplementedException();
        }

        public int DelAllSSElementFromScheduleSequence(string idScheduleSequence)
        {
            throw new NotImplementedException();
        }

        public int DelScheduleSequence(string idScheduleSequence)
        {
            throw new NotImplementedException();
        }

        public DataSet GetAllScheduleSequence()
        {
            throw new NotImplementedException();
        }

        public DataSet GetScheduleSequence(string idScheduleSequence)
        {
            throw new NotImplementedException();
        }

        public string AddSSElement(string idScheduleSequence, int number, string idSchedule)
        {
            throw new NotImplementedException();
        }

        public int UpdateSSElement(string idSSElement, string idScheduleSequence, int number, string idSchedule)
        {
            throw new NotImplementedException();
        }

        public int DelSSElement(string idSSElement)
        {
            throw new NotImplementedException();
        }

        public DataSet GetAllSSElementFromScheduleSequence(string idScheduleSequence)
        {
            throw new NotImplementedException();
        }

        public int SetMonthScheduleIdScheduleInDay(string idMonthSchedule, int day, string idSchedule)
        {
            throw new NotImplementedException();
        }

        public DataSet GetProfileIdScheduleAndIdMonthScheduleFromDate(string idProfile, DateTime date)
        {
            throw new NotImplementedException();
        }
    }
}
