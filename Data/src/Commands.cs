/*
 * Queues a terminal command by inserting a row with a new GUID id, the user who asked for it and
 * state 0. The device service picks rows up from that table.
 */
using System;
using System.Data.SqlClient;

namespace Data
{
    // The queue of commands for the terminals (send a user, ...), which the device service carries out.
    public class Commands : MainObject
    {
        public string CreateCommand(string idDevice, string idTypeCommand, string parameters, string idUser, string description)
        {
            string idCommands = Guid.NewGuid().ToString();
            // state starts at 0 for every new command, and createdAt is taken from the local clock
            // at the moment of insert.
            int result = ExecuteNonQuery("INSERT INTO Commands (idCommands, idDevice, idTypeCommand, parameters, idUser, description, state, createdAt) VALUES (@id, @idDevice, @idTypeCommand, @parameters, @idUser, @description, 0, @createdAt)",
                new SqlParameter("@id", idCommands), new SqlParameter("@idDevice", idDevice), new SqlParameter("@idTypeCommand", idTypeCommand), new SqlParameter("@parameters", parameters),
                new SqlParameter("@idUser", idUser), new SqlParameter("@description", description), new SqlParameter("@createdAt", DateTime.Now));
            // Returns the new command's id, or "-1" when ExecuteNonQuery reports failure.
            return result < 0 ? "-1" : idCommands;
        }
    }
}
