namespace time.track.logic
{
    // The composition root of the logic: callers build it from the database's connection string.
    public class Logic
    {
        public DataLayer.DataLayer DbMethods { get; }

        public Parameters Parameters { get; }

        public Core Core { get; }

        public Logic(string connectionString)
        {
            DbMethods = new DataLayer.DataLayer(connectionString);
            Parameters = new Parameters(this);
            Core = new Core(this);
            Parameters.LoadParameters();
        }
    }
}
