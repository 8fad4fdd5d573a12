using System;
using Mono.Data.Sqlite;

namespace Codriver
{
    /// <summary>
    /// Run times kept in an SQLite file, one row a finished run, keyed by track and car.
    /// </summary>
    public class BestTime
    {
        public string Track = "none";
        public string Car = "";
        public int Hh;
        public int Mn;
        public int Ss;
        public int Ms;

        /// <summary>
        /// Open database
        /// </summary>
        private static SqliteConnection _connection;

        public static bool IsOpened
        {
            get { return _connection != null; }
        }

        /// <summary>
        /// Opens the database file in the folder, making the table when missing
        /// </summary>
        public static void Open(string folder, string fileName)
        {
            Close();
            _connection = new SqliteConnection("Data Source=" + folder + fileName + ";Version=3");
            _connection.Open();
            using (var command = new SqliteCommand("CREATE TABLE IF NOT EXISTS BestTimes (RunDate TEXT, Track TEXT, Car TEXT, Hh INTEGER, Mn INTEGER, Ss INTEGER, Ms INTEGER)", _connection))
            {
                command.ExecuteNonQuery();
            }
        }

        public static void Close()
        {
            if (_connection == null) return;
            _connection.Close();
            _connection = null;
        }

        /// <summary>
        /// Stores the run; true when no earlier run of this track and car was as fast
        /// </summary>
        public static bool InsertTime(DateTime date, string track, string car, int hh, int mn, int ss, int ms)
        {
            var best = SelectBestTime(track, car);
            using (var command = new SqliteCommand("INSERT INTO BestTimes (RunDate, Track, Car, Hh, Mn, Ss, Ms) VALUES (@date, @track, @car, @hh, @mn, @ss, @ms)", _connection))
            {
                command.Parameters.AddWithValue("@date", date.ToString("s"));
                command.Parameters.AddWithValue("@track", track);
                command.Parameters.AddWithValue("@car", car);
                command.Parameters.AddWithValue("@hh", hh);
                command.Parameters.AddWithValue("@mn", mn);
                command.Parameters.AddWithValue("@ss", ss);
                command.Parameters.AddWithValue("@ms", ms);
                command.ExecuteNonQuery();
            }
            return best.Track == "none" || new TimeSpan(0, hh, mn, ss, ms) < new TimeSpan(0, best.Hh, best.Mn, best.Ss, best.Ms);
        }

        /// <summary>
        /// Fastest run of this track and car, or a BestTime whose Track is "none"
        /// </summary>
        public static BestTime SelectBestTime(string track, string car)
        {
            var bestTime = new BestTime();
            using (var command = new SqliteCommand("SELECT Track, Car, Hh, Mn, Ss, Ms FROM BestTimes WHERE Track = @track AND Car = @car ORDER BY Hh * 3600000 + Mn * 60000 + Ss * 1000 + Ms LIMIT 1", _connection))
            {
                command.Parameters.AddWithValue("@track", track);
                command.Parameters.AddWithValue("@car", car);
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        bestTime.Track = reader.GetString(0);
                        bestTime.Car = reader.GetString(1);
                        bestTime.Hh = reader.GetInt32(2);
                        bestTime.Mn = reader.GetInt32(3);
                        bestTime.Ss = reader.GetInt32(4);
                        bestTime.Ms = reader.GetInt32(5);
                    }
                }
            }
            return bestTime;
        }
    }
}
