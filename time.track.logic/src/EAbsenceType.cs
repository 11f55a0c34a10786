namespace time.track.logic
{
    // The reasons of the absences the system adds for a late entry or an early exit.
    public static class EAbsenceType
    {
        public const string LateEntry = "de0032ab-357b-42e9-9188-d61592dbe2c5";
        public const string EarlyExit = "64696ecc-4ffd-4e76-b646-67b947444cbe";
    }
}
