using Data;

namespace DataLayer
{
    public partial class DataLayer
    {
        private readonly Employees dbEmployees;
        private readonly Schedules dbSchedules;
        private readonly Moviments dbMoviments;
        private readonly HoursPackage dbHoursPackage;
        private readonly Devices dbDevices;
        private readonly Constructions dbConstructions;
        private readonly Settings dbSettings;
        private readonly Zones dbZones;
        private readonly TaskManagement dbTaskManagement;
        private readonly Statistics dbStatistics;
        private readonly EmployeeAbsences dbEmployeeAbsences;
        private readonly Vacations dbVacations;
        private readonly Reasons dbReasons;
        private readonly Contingents dbContingents;
        private readonly Approvals dbApprovals;
        private readonly Alerts dbAlerts;

        public DataLayer(string connectionString)
        {
            dbEmployees = new Employees { ConnectionString = connectionString };
            dbSchedules = new Schedules { ConnectionString = connectionString };
            dbMoviments = new Moviments { ConnectionString = connectionString };
            dbHoursPackage = new HoursPackage { ConnectionString = connectionString };
            dbDevices = new Devices { ConnectionString = connectionString };
            dbConstructions = new Constructions { ConnectionString = connectionString };
            dbSettings = new Settings { ConnectionString = connectionString };
            dbZones = new Zones { ConnectionString = connectionString };
            dbTaskManagement = new TaskManagement { ConnectionString = connectionString };
            dbStatistics = new Statistics { ConnectionString = connectionString };
            dbEmployeeAbsences = new EmployeeAbsences { ConnectionString = connectionString };
            dbVacations = new Vacations { ConnectionString = connectionString };
            dbReasons = new Reasons { ConnectionString = connectionString };
            dbContingents = new Contingents { ConnectionString = connectionString };
            dbApprovals = new Approvals { ConnectionString = connectionString };
            dbAlerts = new Alerts { ConnectionString = connectionString };
        }

        // Whether the database serves several accounts (the cloud); AccountID names the account in the log lines.
        public bool UseCloud { get; set; }

        public string AccountID { get; set; }
    }
}
