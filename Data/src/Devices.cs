/*
 * Stores terminal devices in a Devices table whose 45 editable columns are listed once in
 * DeviceColumns. That list drives the column list, the placeholders and the parameter names of
 * both the insert and the update, so the SQL and the values stay in step. Lookups skip
 * soft-deleted devices and return a DataSet, or a single text through FirstValue. PC movements go
 * into PcMovementsTemp with imported false, are read back per device in time order, and are marked
 * imported one by one, so a caller reads them, processes them and then calls SetImportedPcMov on
 * each.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Data
{
    public partial class Devices : MainObject
    {
        /// <summary>
        /// The order here must match the order of the values that addDevices and changeDevices pass
        /// to DeviceParameters, since values are paired by position. A new column needs its
        /// argument added at the same place in both calls.
        /// </summary>
        private static readonly string[] DeviceColumns =
        {
            "name", "location", "ethernet", "password", "ipAddress", "port", "portNumber", "baundRate", "type", "enable", "number", "isGPRS", "gprsPort",
            "importFingerPrints", "timerInterval", "serialNumber", "code", "enrollNumber", "versionFingerPrint", "deviceTimeZone", "communicationLogin",
            "communicationPassword", "importFaces", "anvizMode", "supremaMode", "isTimeDevice", "isAccessDevice", "isAdms", "importPalm",
            "deleteMovimentsAfterImport", "idCostCenter", "idDevicesTypeBrand", "idDevicesTypeModel", "allMovsTimeAndAccess", "valueAddInSummerTime",
            "timeAndAccessMovementDefinedInDevice", "exclusiveTaskDevice", "timezonePushDevices", "fleetActive", "fleetURL", "fleetUsername",
            "fleetPassword", "fleetImei", "supremaTimezone", "supremaSyncTime",
        };

        /// <summary>
        /// Creates the device with a new GUID id and returns that id, or "-1" when ExecuteNonQuery
        /// reports failure.
        /// </summary>
        public string addDevices(string name, string location, bool ethernet, int password, string ipAddress, int port, int portNumber, int baundRate, string type, bool enable, int number, bool isGPRS, int gprsPort, bool importFingerPrints, int timerInterval, string serialNumber, string code, int enrollNumber, int versionFingerPrint, int deviceTimeZone, string communicationLogin, string communicationPassword, bool importFaces, int anvizMode, int supremaMode, bool isTimeDevice, bool isAccessDevice, bool isAdms, bool importPalm, bool deleteMovimentsAfterImport, string idCostCenter, string idDevicesTypeBrand, string idDevicesTypeModel, bool allMovsTimeAndAccess, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice, int timezonePushDevices, bool fleetActive, string fleetURL, string fleetUsername, string fleetPassword, string fleetImei, int supremaTimezone, bool supremaSyncTime)
        {
            string idDevices = Guid.NewGuid().ToString();
            // This yields "INSERT INTO Devices (idDevices, name, location, ..., createdAt) VALUES
            // (@idDevices, @name, @location, ..., @now)", so each column name is also its
            // parameter name.
            string sql = "INSERT INTO Devices (idDevices, " + string.Join(", ", DeviceColumns) + ", createdAt) VALUES (@idDevices, @" + string.Join(", @", DeviceColumns) + ", @now)";
            // The arguments after the id follow the order of DeviceColumns exactly.
            int result = ExecuteNonQuery(sql, DeviceParameters(idDevices, name, location, ethernet, password, ipAddress, port, portNumber, baundRate, type, enable, number, isGPRS,
                gprsPort, importFingerPrints, timerInterval, serialNumber, code, enrollNumber, versionFingerPrint, deviceTimeZone, communicationLogin, communicationPassword,
                importFaces, anvizMode, supremaMode, isTimeDevice, isAccessDevice, isAdms, importPalm, deleteMovimentsAfterImport, idCostCenter, idDevicesTypeBrand,
                idDevicesTypeModel, allMovsTimeAndAccess, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice, timezonePushDevices, fleetActive,
                fleetURL, fleetUsername, fleetPassword, fleetImei, supremaTimezone, supremaSyncTime));
            return result < 0 ? "-1" : idDevices;
        }

        /// <summary>
        /// Overwrites all 45 columns at once, so the caller must pass the current values of any
        /// fields it does not mean to change.
        /// </summary>
        public int changeDevices(string idDevice, string name, string location, bool ethernet, int password, string ipAddress, int port, int portNumber, int baundRate, string type, bool enable, int number, bool isGPRS, int gprsPort, bool importFingerPrints, int timerInterval, string serialNumber, string code, int enrollNumber, int versionFingerPrint, int deviceTimeZone, string communicationLogin, string communicationPassword, bool importFaces, int anvizMode, int supremaMode, bool isTimeDevice, bool isAccessDevice, bool isAdms, bool importPalm, bool deleteMovimentsAfterImport, string idCostCenter, string idDevicesTypeBrand, string idDevicesTypeModel, bool allMovsTimeAndAccess, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice, int timezonePushDevices, bool fleetActive, string fleetURL, string fleetUsername, string fleetPassword, string fleetImei, int supremaTimezone, bool supremaSyncTime)
        {
            // This yields "name = @name, location = @location, ..." followed by updatedAt; a
            // soft-deleted device is not changed.
            string sql = "UPDATE Devices SET " + string.Join(", ", DeviceColumns.Select(c => c + " = @" + c)) + ", updatedAt = @now WHERE idDevices = @idDevices AND deletedAt IS NULL";
            // Unlike addDevices, this returns the raw ExecuteNonQuery result.
            return ExecuteNonQuery(sql, DeviceParameters(idDevice, name, location, ethernet, password, ipAddress, port, portNumber, baundRate, type, enable, number, isGPRS,
                gprsPort, importFingerPrints, timerInterval, serialNumber, code, enrollNumber, versionFingerPrint, deviceTimeZone, communicationLogin, communicationPassword,
                importFaces, anvizMode, supremaMode, isTimeDevice, isAccessDevice, isAdms, importPalm, deleteMovimentsAfterImport, idCostCenter, idDevicesTypeBrand,
                idDevicesTypeModel, allMovsTimeAndAccess, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice, timezonePushDevices, fleetActive,
                fleetURL, fleetUsername, fleetPassword, fleetImei, supremaTimezone, supremaSyncTime));
        }

        // @name ... in the order of DeviceColumns, then @idDevices and @now.
        private static SqlParameter[] DeviceParameters(string idDevices, params object[] values)
        {
            // Column i takes values[i]; fewer values than columns makes the indexer throw, and
            // extra values are ignored. @idDevices and @now are appended so both the insert and
            // the update find them.
            return DeviceColumns.Select((c, i) => Parameter("@" + c, values[i]))
                .Append(Parameter("@idDevices", idDevices)).Append(new SqlParameter("@now", DateTime.Now)).ToArray();
        }

        public int delDevices(string idDevice)
        {
            // Soft delete: the row stays, and every lookup in this class filters on deletedAt.
            return ExecuteNonQuery("UPDATE Devices SET deletedAt = @now WHERE idDevices = @id AND deletedAt IS NULL", new SqlParameter("@now", DateTime.Now), Parameter("@id", idDevice));
        }

        public DataSet GetAllDevices()
        {
            return GetFromDB("SELECT * FROM Devices WHERE deletedAt IS NULL ORDER BY name");
        }

        public DataSet GetDevicesByUser(string idUser)
        {
            // Both the device and the user's link to it must not be soft-deleted.
            return GetFromDB("SELECT d.* FROM Devices d INNER JOIN UsersDevices ud ON ud.idDevices = d.idDevices WHERE d.deletedAt IS NULL AND ud.deletedAt IS NULL AND ud.idUsers = @idUser ORDER BY d.name",
                Parameter("@idUser", idUser));
        }

        public DataSet getDevicesById(string idDevices)
        {
            return GetFromDB("SELECT * FROM Devices WHERE idDevices = @id AND deletedAt IS NULL", Parameter("@id", idDevices));
        }

        public DataSet GetDeviceByIp(string ip)
        {
            // Only the id and the cost centre are returned; more than one live device with the
            // same IP gives more than one row.
            return GetFromDB("SELECT idDevices, idCostCenter FROM Devices WHERE ipAddress = @ip AND deletedAt IS NULL", Parameter("@ip", ip));
        }

        public string GetIdDeviceByCode(string pcId)
        {
            // Returns "" when no live device has this code and null when the query fails, as
            // FirstValue does.
            return FirstValue("SELECT idDevices FROM Devices WHERE code = @value AND deletedAt IS NULL", pcId);
        }

        public string getIdDeviceFromMachineNumber(int machineNumber)
        {
            // The int is boxed to object and bound to @value like the text ids are.
            return FirstValue("SELECT idDevices FROM Devices WHERE number = @value AND deletedAt IS NULL", machineNumber);
        }

        public string GetIpDeviceFromIdDevice(string idDevice)
        {
            return FirstValue("SELECT ipAddress FROM Devices WHERE idDevices = @value AND deletedAt IS NULL", idDevice);
        }

        // The first value of the first row as text: "" when there is no row, null on error.
        private string FirstValue(string sql, object value)
        {
            DataTable dt = GetFromDBDataTable(sql, Parameter("@value", value));
            // When several rows match, only the first row's first column is used.
            return dt == null ? null : dt.Rows.Count == 0 ? "" : dt.Rows[0][0].ToString();
        }

        // The employee's movements between start and end with the location of their device, the earliest first.
        public DataSet GetDeviceMovementsLocation(string idEmployee, DateTime start, DateTime end)
        {
            // The device is joined through the movement's device column, and BETWEEN includes both
            // start and end.
            return GetFromDB("SELECT m.date, d.location FROM Moviments m INNER JOIN Devices d ON d.idDevices = m.device WHERE m.deletedAt IS NULL AND m.idEmployees = @id AND m.date BETWEEN @start AND @end ORDER BY m.date",
                Parameter("@id", idEmployee), new SqlParameter("@start", start), new SqlParameter("@end", end));
        }

        public int AddPcMovimentLog(DateTime hora, int movementType, string idDevice, int enrollNumber, string obs, string activeDirName)
        {
            // Each log row starts with imported false, which is what GetPcMovementsLogs selects
            // on.
            return ExecuteNonQuery("INSERT INTO PcMovementsTemp (idPcMovementsTemp, hora, movementType, idDevice, enrollNumber, obs, activeDirName, imported, createdAt) VALUES (@id, @hora, @movementType, @idDevice, @enrollNumber, @obs, @activeDirName, @imported, @now)",
                new SqlParameter("@id", Guid.NewGuid().ToString()), new SqlParameter("@hora", hora), new SqlParameter("@movementType", movementType), Parameter("@idDevice", idDevice),
                new SqlParameter("@enrollNumber", enrollNumber), Parameter("@obs", obs), Parameter("@activeDirName", activeDirName), new SqlParameter("@imported", false), new SqlParameter("@now", DateTime.Now));
        }

        // The device's PC movements not imported yet, in the order they were made.
        public DataSet GetPcMovementsLogs(string idDevice)
        {
            // Rows stay in this result until SetImportedPcMov marks them, so a caller that fails
            // partway sees the remaining rows again on its next read.
            return GetFromDB("SELECT * FROM PcMovementsTemp WHERE idDevice = @idDevice AND imported = @imported ORDER BY hora", Parameter("@idDevice", idDevice), new SqlParameter("@imported", false));
        }

        public int SetImportedPcMov(string idPcMovementsTemp)
        {
            // Marks one row by its own id; rows are never deleted here.
            return ExecuteNonQuery("UPDATE PcMovementsTemp SET imported = @imported WHERE idPcMovementsTemp = @id", new SqlParameter("@imported", true), Parameter("@id", idPcMovementsTemp));
        }
    }
}
