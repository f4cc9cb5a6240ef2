/*
 * Checks DSMonItem against the real drive holding the temp folder. The alert test reads the same
 * figures through DriveInfo and sets thresholds just above and just below them in each unit. The
 * round-trip test sends items through ToString and Parse, and the last test expects the
 * constructor to reject an unknown drive.
 */
using System;
using System.IO;
using Xunit;

namespace DSMon.Tests
{
    public class DSMonItemTests
    {
        /// <summary>
        /// The root of the temp folder's drive, so the drive is known to exist.
        /// </summary>
        private static readonly string TempDrive = Path.GetPathRoot(Path.GetTempPath());

        private static bool Triggered(long thresholdValue, ThresholdUnit unit)
        {
            return new DSMonItem(TempDrive, DiskSpaceUnit.GB, thresholdValue, unit).AlertTriggered;
        }

        [Fact]
        public void AlertTriggeredComparesFreeSpaceInEachThresholdUnit()
        {
            DriveInfo info = new DriveInfo(TempDrive);
            long free = info.AvailableFreeSpace;
            // Truncated: 123 GB free of 500 GB gives 24, so 26 lies above the true 24.6 and 23
            // lies below it. The margins also leave room for free space to move between reads.
            long percent = free * 100 / info.TotalSize;
            Assert.True(Triggered(percent + 2, ThresholdUnit.Percentage));
            Assert.False(Triggered(percent - 1, ThresholdUnit.Percentage));
            Assert.True(Triggered(free / (1024 * 1024) + 100, ThresholdUnit.MB));
            Assert.False(Triggered(free / (1024 * 1024) - 100, ThresholdUnit.MB));
            // If less than 1 GB is free, the threshold below is negative and still cannot fire.
            Assert.True(Triggered(free / (1024 * 1024 * 1024) + 1, ThresholdUnit.GB));
            Assert.False(Triggered(free / (1024 * 1024 * 1024) - 1, ThresholdUnit.GB));
        }

        [Fact]
        public void ParseOfToStringKeepsEveryStoredField()
        {
            // An empty description and one holding a pipe must both survive the five-part split.
            foreach (string description in new[] { "", "Data | backups, 50%" })
            {
                // Threshold and display units differ, so swapped fields in Parse would show up as
                // failures.
                DSMonItem item = new DSMonItem(TempDrive, DiskSpaceUnit.MB, 42, ThresholdUnit.GB);
                item.Description = description;
                DSMonItem back = DSMonItem.Parse(item.ToString());
                Assert.Equal(TempDrive, back.DriveValue);
                Assert.Equal(42, back.ThresholdValue);
                Assert.Equal(ThresholdUnit.GB, back.ThresholdUnit);
                Assert.Equal(DiskSpaceUnit.MB, back.DisplayUnit);
                Assert.Equal(description, back.Description);
            }
        }

        [Fact]
        public void DriveThatDoesNotExistIsRejected()
        {
            Assert.Throws<ArgumentException>(() => new DSMonItem("no-such-drive", DiskSpaceUnit.GB, 10, ThresholdUnit.Percentage));
        }
    }
}
