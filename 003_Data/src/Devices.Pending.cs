// Scaffolding: the methods the facade calls that are not written yet. Each is replaced by its real code; this file goes.
using System;
using System.Collections.Generic;
using System.Data;

namespace Data
{
    public partial class Devices
    {
        public DataSet GetPcMovementsLogs(string idDevice)
        {
            throw new NotImplementedException();
        }

        public int AddPcMovimentLog(DateTime hora, int movementType, string idDevice, int enrollNumber, string obs, string activeDirName)
        {
            throw new NotImplementedException();
        }

        public int SetImportedPcMov(string idPcMovementsTemp)
        {
            throw new NotImplementedException();
        }

        public string GetIdDeviceByCode(string pcId)
        {
            throw new NotImplementedException();
        }

        public DataSet GetAllDevices()
        {
            throw new NotImplementedException();
        }

        public DataSet GetDevicesByUser(string idUser)
        {
            throw new NotImplementedException();
        }

        public string addDevices(string name, string location, bool ethernet, int password, string ipAddress, int port, int portNumber, int baundRate, string type, bool enable, int number, bool isGPRS, int gprsPort, bool importFingerPrints, int timerInterval, string serialNumber, string code, int enrollNumber, int versionFingerPrint, int deviceTimeZone, string communicationLogin, string communicationPassword, bool importFaces, int anvizMode, int supremaMode, bool isTimeDevice, bool isAccessDevice, bool isAdms, bool importPalm, bool deleteMovimentsAfterImport, string idCostCenter, string idDevicesTypeBrand, string idDevicesTypeModel, bool allMovsTimeAndAccess, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice, int timezonePushDevices, bool fleetActive, string fleetURL, string fleetUsername, string fleetPassword, string fleetImei, int supremaTimezone, bool supremaSyncTime)
        {
            throw new NotImplementedException();
        }

        public int changeDevices(string idDevice, string name, string location, bool ethernet, int password, string ipAddress, int port, int portNumber, int baundRate, string type, bool enable, int number, bool isGPRS, int gprsPort, bool importFingerPrints, int timerInterval, string serialNumber, string code, int enrollNumber, int versionFingerPrint, int deviceTimeZone, string communicationLogin, string communicationPassword, bool importFaces, int anvizMode, int supremaMode, bool isTimeDevice, bool isAccessDevice, bool isAdms, bool importPalm, bool deleteMovimentsAfterImport, string idCostCenter, string idDevicesTypeBrand, string idDevicesTypeModel, bool allMovsTimeAndAccess, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice, int timezonePushDevices, bool fleetActive, string fleetURL, string fleetUsername, string fleetPassword, string fleetImei, int supremaTimezone, bool supremaSyncTime)
        {
            throw new NotImplementedException();
        }

        public string getIdDeviceFromMachineNumber(int machineNumber)
        {
            throw new NotImplementedException();
        }

        public string GetIpDeviceFromIdDevice(string idDevice)
        {
            throw new NotImplementedException();
        }

        public int delDevices(string idDevice)
        {
            throw new NotImplementedException();
        }
    }
}
