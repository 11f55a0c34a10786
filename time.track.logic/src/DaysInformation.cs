using System;
using System.Collections;
using System.Data;

namespace time.track.logic
{
    // What the presence statistics know of a day: holidays, who is away, and the schedules with their operations.
    public class DaysInformation
    {
        public DaysInformation(DateTime date)
        {
            Date = date;
        }

        public DateTime Date { get; }

        public DataRow[] Holidays { get; set; } = Array.Empty<DataRow>();

        public ArrayList EmployeesOnVacations { get; set; } = new ArrayList();

        public ArrayList EmployeesOnAbsences { get; set; } = new ArrayList();

        public ArrayList EmployeesFault { get; set; } = new ArrayList();

        public ArrayList CoreSchedules { get; set; } = new ArrayList();

        public ArrayList Employees { get; set; } = new ArrayList();
    }

    // A schedule of the day with the employees who follow it.
    public class CoreSchedules
    {
        public CoreSchedules(int id, DateTime date, string idSchedule, ArrayList employees)
        {
            Id = id;
            Date = date;
            IdSchedule = idSchedule;
            Employees = employees;
        }

        public int Id { get; }

        public DateTime Date { get; }

        public string IdSchedule { get; }

        public ArrayList Employees { get; set; }

        public DataTable Schedule { get; set; }

        public DataTable Breaks { get; set; }

        public ArrayList Operations { get; set; }
    }

    // A moment of a schedule when the statistics change (0 alarm, 1 entry window closed, 2 end, 3 not started).
    public class CoreOperations
    {
        public CoreOperations(DateTime operationTime, int operationType, int idCoreSchedule)
        {
            OperationTime = operationTime;
            OperationType = operationType;
            IdCoreSchedule = idCoreSchedule;
        }

        public DateTime OperationTime { get; }

        public int OperationType { get; }

        public int IdCoreSchedule { get; }

        public bool Alarm { get; set; }

        public ArrayList Employees { get; set; }
    }

    public enum SortDirection
    {
        Asc,
        Desc,
    }

    // Orders CoreOperations by their time.
    public class OperationComparer : IComparer
    {
        private readonly SortDirection direction;

        public OperationComparer(SortDirection direction)
        {
            this.direction = direction;
        }

        public int Compare(object x, object y)
        {
            int result = ((CoreOperations)x).OperationTime.CompareTo(((CoreOperations)y).OperationTime);
            return direction == SortDirection.Asc ? result : -result;
        }
    }
}
