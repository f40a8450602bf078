namespace SQLiteSamples
{
    class Program
    {
        /// <summary>
        /// Main Function
        /// This function will get the snap on database path from the command line argument
        /// and migrate the data from the MS access database to the new database.
        /// </summary>
        /// <param name="args"></param>
        static void Main(string[] args)
        {
            // With no argument there is no path to work on, so the program exits without creating
            // a log file or touching any database.
            if (args == null || args.Length == 0)
            {
                return;
            }

            // Only the first argument is used, and it must be the full path of the new SQLite
            // database.
            SnapONDBtoDPIDB snapDB = new SnapONDBtoDPIDB(args[0]);
            snapDB.Initialize();
        }
    }
}
