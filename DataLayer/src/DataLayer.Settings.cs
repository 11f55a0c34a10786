using System.Data;

namespace DataLayer
{
    public partial class DataLayer
    {
        public DataTable getParameters()
        {
            return dbSettings.GetParameters()?.Tables[0];
        }

        public DataTable getAllHolidays()
        {
            return dbSettings.GetAllHolidays()?.Tables[0];
        }

        public DataTable getAllReasons()
        {
            return dbSettings.GetAllReasons()?.Tables[0];
        }

        public DataTable getAllSystemAuditType()
        {
            return dbSettings.GetAllSystemAuditType()?.Tables[0];
        }

        public DataTable getAllDepartments()
        {
            return dbSettings.GetAllDepartments()?.Tables[0];
        }
    }
}
