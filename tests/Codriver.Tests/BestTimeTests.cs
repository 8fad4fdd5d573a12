using System;
using System.IO;
using Xunit;

namespace Codriver.Tests
{
    public class BestTimeTests
    {
        /// <summary>
        /// The first run of a track and car is its best, a slower one isn't, a faster one is;
        /// other tracks and cars keep their own; none stored gives "none".
        /// </summary>
        [Fact]
        public void InsertAndSelectKeepTheFastestPerTrackAndCar()
        {
            var folder = Path.Combine(Path.GetTempPath(), "besttime-" + Guid.NewGuid()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            try
            {
                BestTime.Open(folder, "BestTimes.db");
                Assert.Equal("none", BestTime.SelectBestTime("stage conf", "car").Track);

                Assert.True(BestTime.InsertTime(DateTime.UtcNow, "stage conf", "car", 0, 2, 10, 500));
                Assert.False(BestTime.InsertTime(DateTime.UtcNow, "stage conf", "car", 0, 2, 10, 600));
                Assert.True(BestTime.InsertTime(DateTime.UtcNow, "stage conf", "car", 0, 1, 59, 900));
                Assert.True(BestTime.InsertTime(DateTime.UtcNow, "stage conf", "other car", 0, 3, 0, 0));
                Assert.True(BestTime.InsertTime(DateTime.UtcNow, "other stage", "car", 0, 3, 0, 0));

                var best = BestTime.SelectBestTime("stage conf", "car");
                Assert.Equal(new[] { "stage conf", "car" }, new[] { best.Track, best.Car });
                Assert.Equal(new[] { 0, 1, 59, 900 }, new[] { best.Hh, best.Mn, best.Ss, best.Ms });
                Assert.Equal(3, BestTime.SelectBestTime("stage conf", "other car").Mn);

                // Reopened, the file still holds the runs
                BestTime.Close();
                BestTime.Open(folder, "BestTimes.db");
                Assert.Equal(59, BestTime.SelectBestTime("stage conf", "car").Ss);
            }
            finally
            {
                BestTime.Close();
                Directory.Delete(folder, true);
            }
        }
    }
}
