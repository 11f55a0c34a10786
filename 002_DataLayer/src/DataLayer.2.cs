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

        public DataLayer(string connectionString)
        {
            dbEmployees = new Employees { ConnectionString = connectionString };
            dbSchedules = new Schedules { ConnectionString = connectionString };
            dbMoviments = new Moviments { ConnectionString = connectionString };
            dbHoursPackage = new HoursPackage { ConnectionString = connectionString };
            dbDevices = new Devices { ConnectionString = connectionString };
            dbConstructions = new Constructions { ConnectionString = connectionString };
            dbSettings = new Settings { ConnectionString = connectionString };
        }

        // Whether the database serves several accounts (the cloud); AccountID names the account in the log lines.
        public bool UseCloud { get; set; }

        public string AccountID { get; set; }
    }
}
