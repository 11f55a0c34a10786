/*
 * Writes and reads rows tied to employees: vacation blackout periods, per-employee parameters,
 * visitor notifications and telework pictures. It also covers single fields on Employees, vacation
 * summaries, zone and task links, biometric cleanup, access details and extra-hour reports. Most
 * methods build SQL with String.Format, pass ids through EscapeSql or ToSqlInList, write dates as
 * 'yyyy-MM-dd HH:mm:ss' behind SET DATEFORMAT ymd, and delete by stamping deletedAt. Adders return
 * the new GUID or "-1", most updaters return 0 or -1, and readers return the first table, or log
 * and return null.
 */
namespace Data;

using Microsoft.ApplicationBlocks.Data;
using System;
using System.Data;
using System.Data.SqlClient;
using static time.track.utils.Shared;

public partial class Employees : MainObject
{
    /// <summary>
    /// The GUID is made before the insert so it can be returned. A negative ExecuteScalar result
    /// gives the string "-1" instead, so callers compare against that text rather than a number.
    /// </summary>
    public String AddEmployeesNotAllowVacations(String idEmployees, DateTime startDate, DateTime endDate)
    {
        String idEmployeesNotAllowVacations = Guid.NewGuid().ToString();
        String strQuery = String.Format("SET DATEFORMAT ymd INSERT INTO EmployeesNotAllowVacations (idEmployeesNotAllowVacations, idEmployees, startDate, endDate, createdAt) VALUES ('{0}', '{1}', '{2}', '{3}', '{4}') ", idEmployeesNotAllowVacations, EscapeSql(idEmployees), SharedUtils.DateTimeToString(startDate, "yyyy-MM-dd HH:mm:ss"), SharedUtils.DateTimeToString(endDate, "yyyy-MM-dd HH:mm:ss"), SharedUtils.DateTimeNowToString("yyyy-MM-dd HH:mm:ss"));


        // Only a negative result counts as failure; any other value, including zero, is treated as
        // success.
        if (ExecuteScalar(strQuery) < 0)
        {
            return "-1";
        }

        return idEmployeesNotAllowVacations;
    }


    /// <summary>
    /// Stamps the one blackout row with this id and returns ExecuteScalar's result unchanged.
    /// </summary>
    public int DeleteEmployeesNotAllowVacations(String idEmployeesNotAllowVacations)
    {
        String strQuery = String.Format("SET DATEFORMAT ymd UPDATE [EmployeesNotAllowVacations] SET deletedAt = '{0}' WHERE deletedAt IS NULL AND idEmployeesNotAllowVacations = '{1}'", SharedUtils.DateTimeNowToString("yyyy-MM-dd HH:mm:ss"), EscapeSql(idEmployeesNotAllowVacations));

        return ExecuteScalar(strQuery);
    }

    public DataTable GetEmployeesNotAllowVacations(String idEmployees)
    {
        String strQuery = String.Format("SET DATEFORMAT ymd SELECT * FROM EmployeesNotAllowVacations WHERE deletedAt IS NULL AND idEmployees = '{0}' ORDER BY startDate ", EscapeSql(idEmployees));

        DataSet ds = GetFromDB(strQuery);

        // Null comes back only when the DataSet is missing or has no tables; a query with no
        // matching rows still returns an empty table.
        if (ds != null)
        {
            if (ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
        }

        // The failure is logged at Error level. The same table-or-null shape recurs in the other
        // readers of this file.
        Shared.Log.Error("Error getting GetEmployeesNotAllowVacations");
        return null;
    }

    public DataTable GetEmployeesParameters(string idEmployee)
    {
        // Compose query
        string strQuery = @"
                SELECT *
                FROM EmployeesParameters
                WHERE deletedAt IS NULL 
                    AND idEmployees = '" + EscapeSql(idEmployee) + @"'
            ";

        // Each parameter is its own row with a name and a value, as written by
        // AddEmployeesParameters, so callers look values up by name rather than by column.
        return GetFromDBDataTable(strQuery);
    }

    public int AddEmployeesParameters(
        String idEmployees
        , String initHourNightShift
        , String endHourNightShift
        , String minExtraHoursToExport
        , Boolean allowMobileMovement
        , Boolean allowPortalMovement
        , Boolean allowTeleworkMovement
        , Boolean allowDrag
        , Boolean notAllowRemoveSendPosition
        , Boolean needToSendDetails
        , String gmtTime
        , Boolean requiredApprovalMovementsOutsideSchedule
        , Boolean rejectedMovementsOutsideScheduleCreateMovementOnSchedule
        , Boolean allowOfflineMovements
        , Boolean mandatoryToMake2Movements
        , Boolean mandatoryToMake4Movements
        , Boolean sendDriveStatus
        , Boolean mandatoryChooseTask)
    {
        // Seventeen inserts in one batch share {0} as createdAt and {1} as the employee id.
        // Parameter k, counted from 0, uses {2+3k} for a fresh GUID, {3+3k} for its name and
        // {4+3k} for its value, so gmtTime (k = 9) is {29}, {30}, {31} and mandatoryChooseTask
        // ends at {52}. Adding a parameter means one more INSERT line and one more triple at the
        // same position; booleans go in through BoolToInt, strings through EscapeSql.
        String strQuery = String.Format(@"SET DATEFORMAT ymd
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{2}', '{1}', '{3}', '{4}', '{0}');
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{5}', '{1}', '{6}', '{7}', '{0}');
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{8}', '{1}', '{9}', '{10}', '{0}');
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{11}', '{1}', '{12}', '{13}', '{0}');
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{14}', '{1}', '{15}', '{16}', '{0}');
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{17}', '{1}', '{18}', '{19}', '{0}');
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{20}', '{1}', '{21}', '{22}', '{0}');
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{23}', '{1}', '{24}', '{25}', '{0}');
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{26}', '{1}', '{27}', '{28}', '{0}');
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{29}', '{1}', '{30}', '{31}', '{0}');
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{32}', '{1}', '{33}', '{34}', '{0}');
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{35}', '{1}', '{36}', '{37}', '{0}');
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{38}', '{1}', '{39}', '{40}', '{0}');
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{41}', '{1}', '{42}', '{43}', '{0}');
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{44}', '{1}', '{45}', '{46}', '{0}');
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{47}', '{1}', '{48}', '{49}', '{0}');
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{50}', '{1}', '{51}', '{52}', '{0}');
            ",
            SharedUtils.DateTimeNowToString("yyyy-MM-dd HH:mm:ss"),
            EscapeSql(idEmployees),
            Guid.NewGuid().ToString(), "initHourNightShift", EscapeSql(initHourNightShift),
            Guid.NewGuid().ToString(), "endHourNightShift", EscapeSql(endHourNightShift),
            Guid.NewGuid().ToString(), "minExtraHoursToExport", EscapeSql(minExtraHoursToExport),
            Guid.NewGuid().ToString(), "allowMobileMovement", SharedUtils.BoolToInt(allowMobileMovement),
            Guid.NewGuid().ToString(), "allowPortalMovement", SharedUtils.BoolToInt(allowPortalMovement),
            Guid.NewGuid().ToString(), "allowTeleworkMovement", SharedUtils.BoolToInt(allowTeleworkMovement),
            Guid.NewGuid().ToString(), "allowDrag", SharedUtils.BoolToInt(allowDrag),
            Guid.NewGuid().ToString(), "notAllowRemoveSendPosition", SharedUtils.BoolToInt(notAllowRemoveSendPosition),
            Guid.NewGuid().ToString(), "needToSendDetails", SharedUtils.BoolToInt(needToSendDetails),
            Guid.NewGuid().ToString(), "gmtTime", EscapeSql(gmtTime),
            Guid.NewGuid().ToString(), "requiredApprovalMovementsOutsideSchedule", SharedUtils.BoolToInt(requiredApprovalMovementsOutsideSchedule),
            Guid.NewGuid().ToString(), "rejectedMovementsOutsideScheduleCreateMovementOnSchedule", SharedUtils.BoolToInt(rejectedMovementsOutsideScheduleCreateMovementOnSchedule),
            Guid.NewGuid().ToString(), "allowOfflineMovements", SharedUtils.BoolToInt(allowOfflineMovements),
            Guid.NewGuid().ToString(), "mandatoryToMake2Movements", SharedUtils.BoolToInt(mandatoryToMake2Movements),
            Guid.NewGuid().ToString(), "mandatoryToMake4Movements", SharedUtils.BoolToInt(mandatoryToMake4Movements),
            Guid.NewGuid().ToString(), "sendDriveStatus", SharedUtils.BoolToInt(sendDriveStatus),
            Guid.NewGuid().ToString(), "mandatoryChooseTask", SharedUtils.BoolToInt(mandatoryChooseTask)
        );

        // Nothing here removes the employee's earlier rows, so writing a new set without calling
        // DeleteEmployeesParameters first leaves both sets active.
        return ExecuteScalar(strQuery);
    }

    public int DeleteEmployeesParameters(String idEmployees)
    {
        String strQuery = String.Format("SET DATEFORMAT ymd UPDATE EmployeesParameters SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idEmployees = '{0}' ", EscapeSql(idEmployees), SharedUtils.DateTimeNowToString("yyyy-MM-dd HH:mm:ss"));

        // The result is ignored and 0 is returned whatever happened.
        ExecuteScalar(strQuery);

        return 0;
    }

    public DataTable GetVisitorsToNotify()
    {
        // Lists notifications flagged notify = '1' that have no dateNotify yet.
        // UpdateVisitorsNotification sets that date, which drops the row from later runs.
        String strQuery = String.Format(" SELECT vn.idVisitorsNotification, v.idVisitors, v.number, v.name, e.number as employeeNumber, e.name as employeeName, e.personalEmail, e.companyEmail, v.email, v.phone, v.cellphone FROM VisitorsNotification vn, Visitors v, Employees e WHERE vn.idVisitors = v.idVisitors AND e.idEmployees = vn.idEmployees AND notify = '1' AND dateNotify IS NULL ");

        DataSet ds = GetFromDB(strQuery);

        if (ds != null)
        {
            if (ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
        }

        Shared.Log.Error("Error getting visitors by createdAt!");
        return null;
    }

    public int UpdateVisitorsNotification(String idVisitorsNotification)
    {
        // {1} fills both dateNotify and updatedAt, so the two carry the same timestamp.
        String strQuery = String.Format("SET DATEFORMAT ymd UPDATE [VisitorsNotification] SET dateNotify = '{1}', updatedAt = '{1}' WHERE idVisitorsNotification = '{0}'", EscapeSql(idVisitorsNotification), SharedUtils.DateTimeNowToString("yyyy-MM-dd HH:mm:ss"));

        if (ExecuteScalar(strQuery) < 0)
        {
            return -1;
        }
        return 0;
    }

    public int SaveTeleworkPictures(String filename, Byte[] picture, String idEmployees, DateTime date, int type, String idMoviments)
    {
        // nResult stays 0 only if nothing overwrites it; the command's return or the catch
        // replaces it.
        int nResult = 0;
        String id = Guid.NewGuid().ToString();
        // {3} and {4} are filled with the unquoted names @imageName and @imageBytes, so the file
        // name and image travel as command parameters while every other value is written into the
        // text.
        String strQuery = String.Format("SET DATEFORMAT ymd INSERT INTO TeleworkPictures (idTeleworkPictures, [idEmployees], [date], [imageName], [imageBytes], type, idMoviments, createdAt) VALUES ('{0}', '{1}', '{2}', {3}, {4}, '{5}', '{6}', '{7}')", id, EscapeSql(idEmployees), SharedUtils.DateTimeToString(date, "yyyy-MM-dd HH:mm:ss"), "@imageName", "@imageBytes", type, EscapeSql(idMoviments), SharedUtils.DateTimeNowToString("yyyy-MM-dd HH:mm:ss"));
      
        try
        {
            // The VarBinary parameter is sized to the array length; a null picture throws here and
            // lands in the catch, giving -1.
            var imageParam = new SqlParameter("@imageBytes", SqlDbType.VarBinary, picture.Length) { Value = picture };
            // A null file name is stored as an empty string.
            var nameParam = new SqlParameter("@imageName", SqlDbType.NVarChar) { Value = filename ?? "" };
            // The command is built here without a connection and disposed once ExecuteNonQuery
            // returns.
            using (var command = new SqlCommand(strQuery))
            {
                command.Parameters.Add(imageParam);
                command.Parameters.Add(nameParam);
                // The method returns whatever ExecuteNonQuery gives, not the generated id.
                nResult = ExecuteNonQuery(command);
            }
        } catch (Exception ex)
        {
            // On failure the full SQL text is logged at Info level before the error and its
            // exception.
            Shared.Log.Info(strQuery);
            Shared.Log.Error("Error SaveTeleworkPictures!", ex);
            nResult = -1;
        }
        
        return nResult;
    }

    public DataTable GetTeleworkPictures(string listEmployees, DateTime startDate, DateTime endDate)
    {
        // listEmployees goes through ToSqlInList, so plain or quoted ids separated by commas both
        // work. BETWEEN includes both bounds, and url is an empty column in every row.
        String strQuery = String.Format(@" SET DATEFORMAT ymd
            SELECT tp.idTeleworkPictures, e.idEmployees, e.number, e.name, d.name as department, tp.date, tp.imageName, tp.imageBytes, tp.type, '' as url 
            FROM TeleworkPictures tp, Employees e, Department d
            WHERE tp.deletedAt IS NULL AND e.deletedAt IS NULL 
            AND tp.idEmployees = e.idEmployees AND e.idDepartment = d.idDepartment 
            AND tp.idEmployees in ({0}) AND tp.date BETWEEN '{1}' AND '{2}' 
            ORDER BY e.number, tp.date"
        , ToSqlInList(listEmployees), SharedUtils.DateTimeToString(startDate, "yyyy-MM-dd HH:mm:ss"), SharedUtils.DateTimeToString(endDate, "yyyy-MM-dd HH:mm:ss"));

        DataSet ds = GetFromDB(strQuery);

        if (ds != null)
        {
            if (ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
        }

        Shared.Log.Error("Error getting visitors by createdAt!");
        return null;
    }

    public DataTable GetTeleworkPicturesByMovement(string idMoviments, int option)
    {
        string strOption = "";

        // option 1 keeps type 1 pictures and option 2 keeps type 0; any other value applies no
        // type filter.
        if (option == 1)
        {
            strOption = " AND type = 1 ";
        }
        else if (option == 2)
        {
            strOption = " AND type = 0 ";
        }

        // {1} is either empty or one of the type filters, placed right after the movement test;
        // results are ordered by employee number, then date.
        String strQuery = String.Format(@" SET DATEFORMAT ymd
            SELECT tp.idTeleworkPictures, e.idEmployees, e.number, e.name, d.name as department, tp.date, tp.imageName, tp.imageBytes, tp.type, '' as url, '' as portalURL
            FROM TeleworkPictures tp, Employees e, Department d
            WHERE tp.deletedAt IS NULL AND e.deletedAt IS NULL 
            AND tp.idEmployees = e.idEmployees AND e.idDepartment = d.idDepartment 
            AND tp.idMoviments = '{0}' {1}
            ORDER BY e.number, tp.date"
        ,EscapeSql(idMoviments), strOption);

        DataSet ds = GetFromDB(strQuery);

        if (ds != null)
        {
            if (ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
        }

        Shared.Log.Error("Error getting visitors by createdAt!");
        return null;
    }
    public int UpdateEmployeeDepartment(String idEmployees, String idDepartment)
    {
        // Updates by id alone and returns -1 only when ExecuteScalar reports a negative value, so
        // an id that matches no row still returns 0.
        String strQuery = String.Format("SET DATEFORMAT ymd UPDATE [Employees] SET idDepartment = '{1}', updatedAt = '{2}' WHERE idEmployees = '{0}'", EscapeSql(idEmployees), EscapeSql(idDepartment), SharedUtils.DateTimeNowToString("yyyy-MM-dd HH:mm:ss"));

        if (ExecuteScalar(strQuery) < 0)
        {
            return -1;
        }
        return 0;
    }

    public int UpdateEmployeeMaritalStatus(String idEmployees, int maritalStatus)
    {
        // maritalStatus here, and gender in the next method, are written as quoted integers
        // exactly as passed.
        String strQuery = String.Format("SET DATEFORMAT ymd UPDATE [Employees] SET maritalStatus = '{1}', updatedAt = '{2}' WHERE idEmployees = '{0}'", EscapeSql(idEmployees), maritalStatus, SharedUtils.DateTimeNowToString("yyyy-MM-dd HH:mm:ss"));

        if (ExecuteScalar(strQuery) < 0)
        {
            return -1;
        }
        return 0;
    }

    public int UpdateEmployeeGender(String idEmployees, int gender)
    {
        String strQuery = String.Format("SET DATEFORMAT ymd UPDATE [Employees] SET gender = '{1}', updatedAt = '{2}' WHERE idEmployees = '{0}'", EscapeSql(idEmployees), gender, SharedUtils.DateTimeNowToString("yyyy-MM-dd HH:mm:ss"));

        if (ExecuteScalar(strQuery) < 0)
        {
            return -1;
        }
        return 0;
    }

    public int UpdateEmployeeInfo(String idEmployees, int removeLunchHour, int removeLunchHourWithoutMoviments, Boolean ignoreHolidays, Boolean ignoreExtraHours, Boolean differentParameters, Boolean hoursPackage)
    {
        // The two lunch-hour values go in as given and the four booleans through BoolToInt; {6} is
        // updatedAt and {7} is hoursPackage, out of SET order.
        String strQuery = String.Format("SET DATEFORMAT ymd UPDATE [Employees] SET removeLunchHour = '{1}', removeLunchHourWithoutMoviments = '{2}', ignoreHolidays = '{3}', ignoreExtraHours = '{4}', differentParameters = '{5}', updatedAt = '{6}', hoursPackage = '{7}' WHERE idEmployees = '{0}'", EscapeSql(idEmployees), removeLunchHour, removeLunchHourWithoutMoviments, SharedUtils.BoolToInt(ignoreHolidays), SharedUtils.BoolToInt(ignoreExtraHours), SharedUtils.BoolToInt(differentParameters), SharedUtils.DateTimeNowToString("yyyy-MM-dd HH:mm:ss"), SharedUtils.BoolToInt(hoursPackage));

        if (ExecuteScalar(strQuery) < 0)
        {
            return -1;
        }
        return 0;
    }


    public int UpdateEmployeePackageHoursDifferentConfigurations(String idEmployees, Boolean differentPackageHoursConfigurations)
    {
        // Same shape as UpdateEmployeeDepartment, with a single flag passed through BoolToInt.
        String strQuery = String.Format("SET DATEFORMAT ymd UPDATE [Employees] SET differentPackageHoursConfigurations = '{1}', updatedAt = '{2}' WHERE idEmployees = '{0}'", EscapeSql(idEmployees), SharedUtils.BoolToInt(differentPackageHoursConfigurations), SharedUtils.DateTimeNowToString("yyyy-MM-dd HH:mm:ss"));

        if (ExecuteScalar(strQuery) < 0)
        {
            return -1;
        }
        return 0;
    }

    public int UpdateEmployee(String idEmployees, int number, String name, DateTime dateBirth, Boolean enable, String rhEmployeeNumber, int gender)
    {
        // The id comes last, at {7}, after updatedAt at {6}.
        String str = @"SET DATEFORMAT ymd 
                UPDATE [Employees] SET number = '{0}', name = '{1}', dateBirth = '{2}', enable = '{3}', rhEmployeeNumber = '{4}', gender = '{5}', updatedAt = '{6}'
                WHERE idEmployees = '{7}'";

        // name and rhEmployeeNumber have their quotes doubled inline, and dateBirth is stored as
        // CryptorEngine.Encrypt of its formatted text rather than as a date.
        String strQuery = String.Format(str, number, name?.Replace("'", "''"), CryptorEngine.Encrypt(SharedUtils.DateTimeToString(dateBirth, "yyyy-MM-dd HH:mm:ss")), SharedUtils.BoolToInt(enable), rhEmployeeNumber?.Replace("'", "''"), gender, SharedUtils.DateTimeNowToString("yyyy-MM-dd HH:mm:ss"), EscapeSql(idEmployees));

        // The outcome is ignored and 0 comes back in every case.
        ExecuteScalar(strQuery);

        return 0;
    }

    public DataTable GetVacationsByDepartment(String idDepartment, DateTime startDate, DateTime endDate)
    {
        // Only startDate is tested against the range, so a vacation that starts before startDate
        // but runs into the range is left out; rows come newest first.
        String strQuery = String.Format(@"SET DATEFORMAT ymd 
            SELECT v.idVacations, v.startDate, v.endDate, v.observations, v.approved, v.approvedBySuperior, v.numberDays, e.idEmployees, e.number, e.name, e.idDepartment, d.name AS Department
            FROM Vacations v, EmployeeVacations ev, Employees e, Department d
            
            WHERE v.deletedAt IS NULL AND ev.deletedAt IS NULL AND e.deletedAt IS NULL AND d.deletedAt IS NULL 
            AND v.idVacations = ev.idVacations AND ev.idEmployees = e.idEmployees AND e.idDepartment = d.idDepartment
            AND v.startDate BETWEEN '{0}' AND '{1}'  AND d.idDepartment = '{2}'
            ORDER BY v.startDate DESC", SharedUtils.DateTimeToString(startDate, "yyyy-MM-dd HH:mm:ss"), SharedUtils.DateTimeToString(endDate, "yyyy-MM-dd HH:mm:ss"), EscapeSql(idDepartment));

        DataSet ds = GetFromDB(strQuery);

        if (ds != null)
        {
            if (ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
        }

        // On failure the query text is logged at Info level, then an error, and null is returned.
        Shared.Log.Info(strQuery);
        Shared.Log.Error("Error select !");
        return null;
    }

    public DataSet GetOlderVacationsToApprove(String idEmployees, int year)
    {
        // Returns the whole DataSet, not its first table. It holds the employee's VacationsResume
        // rows for one year that are not yet older-approved.
        String strQuery = String.Format(@"SET DATEFORMAT ymd 
                SELECT vr.idVacationsResume, vr.idEmployee, vr.year, vr.total, vr.used, vr.older, vr.manualyClassified, vr.olderApproved, e.number, e.name, e.idDepartment, d.name as department
                FROM VacationsResume vr, Employees as e, Department d
                WHERE vr.deletedAt IS NULL AND e.deletedAt IS NULL AND d.deletedAt IS NULL 
                AND e.idEmployees = vr.idEmployee AND d.idDepartment = e.idDepartment AND e.idEmployees = '{0}' 
                AND vr.olderApproved = 0 AND vr.year = '{1}'
                ORDER BY vr.year ", EscapeSql(idEmployees), year);

        DataSet ds = GetFromDB(strQuery);

        if (ds != null)
        {
            if (ds.Tables.Count > 0)
            {
                return ds;
            }
        }

        Shared.Log.Info(strQuery);
        Shared.Log.Error("Error getting GetOlderVacationsToApprove!");
        return null;
    }

    public int UpdateVacationsResumeOlderApproved(string idVacationsResume, Boolean olderApproved)
    {
        // Always returns 0; ExecuteScalar's result is dropped.
        string strQuery = String.Format(@"SET DATEFORMAT ymd UPDATE [VacationsResume] SET [olderApproved] = '{0}', updatedAt = '{1}' WHERE idVacationsResume = '{2}'", SharedUtils.BoolToInt(olderApproved), SharedUtils.DateTimeNowToString("yyyy-MM-dd HH:mm:ss"), EscapeSql(idVacationsResume));

        ExecuteScalar(strQuery);

        return 0;
    }

    public DataSet GetEmployeesVacationsOverall(String listIdEmployees, int year)
    {
        // The year is taken from startDate, so a vacation starting in the prior December counts
        // for that prior year even if it runs into this one. Rows are ordered by start, oldest
        // first.
        String strQuery = String.Format(@"SET DATEFORMAT ymd 
            SELECT v.idVacations, v.startDate, v.endDate, v.approved, v.approvedBySuperior, [numberDays], ev.idEmployees
            FROM Vacations as v, EmployeeVacations as ev  
            WHERE v.deletedAt IS NULL AND ev.deletedAt IS NULL 
            AND ev.idEmployees in ({0}) AND ev.idVacations = v.idVacations 
            AND DATEPART(year,v.startdate) = '{1}'
            ORDER BY v.startDate ASC", ToSqlInList(listIdEmployees), year);

        DataSet ds = GetFromDB(strQuery);

        if (ds != null)
        {
            if (ds.Tables.Count > 0)
            {
                return ds;
            }
        }

        Shared.Log.Info(strQuery);
        Shared.Log.Error("Error getting vacation detail!");
        return null;
    }

    public String AddEmployeesZones(String idEmployees, String idZones)
    {
        String id = Guid.NewGuid().ToString();
        // Same pattern as AddEmployeesNotAllowVacations: the GUID is returned on success and "-1"
        // on a negative result.
        String strQuery = String.Format("SET DATEFORMAT ymd INSERT INTO EmployeesZones (idEmployeesZones, idEmployees, idZones, createdAt) VALUES ('{0}', '{1}', '{2}', '{3}') ", id, EscapeSql(idEmployees), EscapeSql(idZones), SharedUtils.DateTimeNowToString("yyyy-MM-dd HH:mm:ss"));

        if (ExecuteScalar(strQuery) < 0)
        {
            return "-1";
        }

        return id;
    }

    public int DeleteEmployeesZones(String idEmployeesZones)
    {
        // Stamps a single link row by its own id, not by employee and zone, and returns
        // ExecuteScalar's result.
        String strQuery = String.Format("SET DATEFORMAT ymd UPDATE [EmployeesZones] SET deletedAt = '{0}' WHERE deletedAt IS NULL AND idEmployeesZones = '{1}'", SharedUtils.DateTimeNowToString("yyyy-MM-dd HH:mm:ss"), EscapeSql(idEmployeesZones));

        return ExecuteScalar(strQuery);
    }

    public DataTable GetEmployeesZones(string idEmployees)
    {
        // SELECT * over the join returns the columns of both EmployeesZones and Zones, and each of
        // those tables has its own idZones column.
        String strQuery = String.Format("SET DATEFORMAT ymd SELECT * FROM EmployeesZones ez, Zones z WHERE ez.deletedAt IS NULL AND z.deletedAt IS NULL AND ez.idZones = z.idZones AND ez.idEmployees = '{0}' ORDER BY z.name ", EscapeSql(idEmployees));

        return GetFromDBDataTable(strQuery);
    }

    // TaskManagement

    public String AddEmployeesTaskManagement(String idEmployees, String idTaskManagement)
    {
        // Link rows follow the zone pattern: a fresh GUID, returned unless ExecuteScalar reports a
        // negative value.
        String id = Guid.NewGuid().ToString();
        String strQuery = String.Format("SET DATEFORMAT ymd INSERT INTO EmployeesTaskManagement (idEmployeesTaskManagement, idEmployees, idTaskManagement, createdAt) VALUES ('{0}', '{1}', '{2}', '{3}') ", id, EscapeSql(idEmployees), EscapeSql(idTaskManagement), SharedUtils.DateTimeNowToString("yyyy-MM-dd HH:mm:ss"));

        if (ExecuteScalar(strQuery) < 0)
        {
            return "-1";
        }

        return id;
    }

    public int DeleteEmployeesTaskManagement(String idEmployeesTaskManagement)
    {
        String strQuery = String.Format("SET DATEFORMAT ymd UPDATE [EmployeesTaskManagement] SET deletedAt = '{0}' WHERE deletedAt IS NULL AND idEmployeesTaskManagement = '{1}'", SharedUtils.DateTimeNowToString("yyyy-MM-dd HH:mm:ss"), EscapeSql(idEmployeesTaskManagement));

        return ExecuteScalar(strQuery);
    }

    public DataTable GetEmployeesTaskManagement(string idEmployees)
    {
        // codeName joins code and name with ' - '. Under SQL Server's default setting, a NULL code
        // or name makes codeName NULL.
        String strQuery = String.Format("SET DATEFORMAT ymd SELECT *, (tm.[code] + ' - ' + tm.[name]) as codeName FROM EmployeesTaskManagement ez, TaskManagement tm WHERE ez.deletedAt IS NULL AND ez.idTaskManagement = tm.idTaskManagement AND ez.idEmployees = '{0}' ORDER BY tm.name ", EscapeSql(idEmployees));

        DataSet ds = GetFromDB(strQuery);

        if (ds != null)
        {
            if (ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
        }

        Shared.Log.Error("Error getting GetEmployeesTaskManagement");
        return null;
    }

    public int DeleteEmployeeFaceVisibleLightAll(string idEmployee)
    {
        // This one returns 0 whatever happened, while the bio photo and palm versions return
        // ExecuteScalar's result.
        String strQuery = string.Format("SET DATEFORMAT ymd UPDATE EmployeesFaceVisibleLight SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idEmployees = '{0}' ", EscapeSql(idEmployee), SharedUtils.DateTimeNowToString("yyyy-MM-dd HH:mm:ss"));

        ExecuteScalar(strQuery);

        return 0;
    }

    public int DeleteEmployeeBioPhotoAll(string idEmployee)
    {
        String strQuery = string.Format("SET DATEFORMAT ymd UPDATE EmployeesBioPhoto SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idEmployees = '{0}' ", EscapeSql(idEmployee), SharedUtils.DateTimeNowToString("yyyy-MM-dd HH:mm:ss"));

        return ExecuteScalar(strQuery);
    }

    public int DeleteEmployeePalmAll(string idEmployee)
    {
        // Palm rows hold the employee id directly, with no separate link table.
        String strQuery = string.Format("SET DATEFORMAT ymd UPDATE Palm SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idEmployees = '{0}' ", EscapeSql(idEmployee), SharedUtils.DateTimeNowToString("yyyy-MM-dd HH:mm:ss"));

        return ExecuteScalar(strQuery);
    }

    public DataTable GetEmployeesDetailAccess()
    {
        // Each flag is a bit computed from the existence of an active row in its own table.
        // password is 0 when the stored value is '0', empty or NULL, while passwordData carries
        // the raw column. Employees must be enabled, have typeOfApproval 0, 3 or 4, and not be the
        // one fixed id excluded in the WHERE.
        String strQuery = @"SET DATEFORMAT ymd 
            SELECT e.idEmployees, e.number, e.name, e.deviceName, e.idDepartment,  e.devicePrivilege as [privilege], e.password as passwordData,
            password = case when e.password = '0' or e.password = '' or e.password is null then cast(0 as bit) else cast(1 as bit) end, 
            card = case when exists (select * from EmployeesRfidCards where deletedAt IS NULL AND idEmployees = e.idEmployees) then Cast(1 as bit) else Cast(0 as bit) end, 
            fingerPrint = case when exists (select * from EmployeesFingerPrint where deletedAt IS NULL AND idEmployees = e.idEmployees) then Cast(1 as bit) else Cast(0 as bit) end, 
            e.hasAccess, 
            face = case when exists (select * from EmployeesFace where deletedAt IS NULL AND idEmployees = e.idEmployees) then Cast(1 as bit) else Cast(0 as bit) end, 
            faceVisibleLight = case when exists (select * from EmployeesFaceVisibleLight where deletedAt IS NULL AND idEmployees = e.idEmployees) then Cast(1 as bit) else Cast(0 as bit) end, 
            bioPhoto = case when exists (select * from EmployeesBioPhoto where deletedAt IS NULL AND idEmployees = e.idEmployees) then Cast(1 as bit) else Cast(0 as bit) end, 
            hasPalm = case when exists (select * from Palm where deletedAt IS NULL AND idEmployees = e.idEmployees) then Cast(1 as bit) else Cast(0 as bit) end 

            FROM Employees e 

            WHERE e.enable = 1 AND e.idEmployees != '2f890c23-f934-4b95-ad6d-8a7cbda52b22' AND (typeOfApproval = 0 OR typeOfApproval = 3 OR typeOfApproval = 4) 

            ORDER BY e.number";


        DataSet ds = GetFromDB(strQuery);

        if (ds != null)
        {
            if (ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
        }

        // On failure only the query text is logged, at Info level, before null is returned.
        Shared.Log.Info(strQuery);
        return null;
    }

    public DataTable GetWorkResumeExtraHoursDetails(string listIdEmployees, DateTime startDate, DateTime endDate, Boolean onlyApproved)
    {
        String onlyApprovedString = "";

        if (onlyApproved)
        {
            // When true, this test fills slot {3}; when false the slot stays empty and every
            // extra-hour row in the range is returned.
            onlyApprovedString = " AND wreh.extraHoursApproved = 1 ";
        }

        // The list passes through CheckGuidStartAndEndChars and then ToSqlInList, so the IN clause
        // receives quoted ids with their quotes doubled.
        listIdEmployees = ToSqlInList(SharedUtils.CheckGuidStartAndEndChars(listIdEmployees));

        // HoursExtra turns the time of day in extraHours into minutes as a float, so 02:30 gives 2
        // × 60 + 30 = 150; seconds are dropped.
        String strQuery = String.Format(@"SET DATEFORMAT ymd 
            SELECT wreh.idWorkResumeExtraHours, wr.idWorkResume, wr.idEmployee, date, [day], [month], [year], wr.idWorkInformation, e.Name as emplName, e.Number as number, dep.name as depName, [expectedBreakHours], [breakHours], wr.absenceHours,  wr.absenceMinutes, wr.removeBreakHour, [closed], e.rhEmployeeNumber, wreh.extraHours, wreh.extraStart, wreh.extraEnd, wreh.extraHoursApproved, wreh.compensation, wreh.fundament, wreh.validationObs, e.professionalSituation, e.numberProfessionalSituation, e.idEmployees, CAST(DATEPART(hour, wreh.[extraHours]) as float) * 60 + CAST(DATEPART(minute, wreh.[extraHours]) as float) as HoursExtra, wr.closedToEmployees

            FROM WorkResumeExtraHours wreh, WorkResume as wr, Employees as e, Department as dep

            WHERE wr.deletedAt IS NULL AND wreh.deletedAt IS NULL 
            AND wr.idEmployee in ({0}) AND e.idEmployees = wr.idEmployee AND dep.idDepartment = e.idDepartment AND date BETWEEN '{1}' AND '{2}' 
            AND wreh.idWorkResume = wr.idWorkResume 
            {3}

            ORDER BY wr.idEmployee, date ASC",
        listIdEmployees, SharedUtils.DateTimeToString(startDate, "yyyy-MM-dd HH:mm:ss"), SharedUtils.DateTimeToString(endDate, "yyyy-MM-dd HH:mm:ss"), onlyApprovedString);

        DataSet ds = GetFromDB(strQuery);

        if (ds != null)
        {
            if (ds.Tables.Count > 0)
            {
                // The table goes through decryptEmployees before it is returned.
                return decryptEmployees(ds.Tables[0]);
            }
        }

        Shared.Log.Info(strQuery);
        Shared.Log.Error("Error getting employee date period resume.");
        return null;
    }

    /// <summary>
    /// Doubles each single quote, so a value like o'k stays inside its quoted literal. Null stays
    /// null, and String.Format renders a null argument as empty, which gives ''.
    /// </summary>
    private static String EscapeSql(String value)
    {
        return value?.Replace("'", "''");
    }
}
