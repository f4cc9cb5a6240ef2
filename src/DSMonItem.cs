/*
 * Holds one monitored drive's settings and the sizes last read from it, and turns them into
 * display strings, a percent-used figure and an alert flag. The reading constructor and Update
 * fill the name, type, total size and free space from DriveInfo. The size properties format those
 * cached figures, so they change only after another Update. ToString and Parse convert the stored
 * settings to and from one pipe-separated line, and Parse goes through the reading constructor, so
 * parsing also reads the drive.
 */
using System;
using System.IO;

namespace DSMon
{
    /// <summary>
    /// A monitored drive: its threshold, display unit and the figures last read from it.
    /// </summary>
    public class DSMonItem
    {
        /// <summary>
        /// Byte counts used both for thresholds and for display; for example, a 500 MB threshold
        /// becomes 524288000 bytes in long arithmetic.
        /// </summary>
        private const long MB = 1024 * 1024;
        private const long GB = 1024 * 1024 * 1024;

        private string _DriveValue;
        private long _ThresholdValue;
        private ThresholdUnit _ThresholdUnit;
        private DiskSpaceUnit _DisplayUnit;
        private string _Description;
        /// <summary>
        /// Set only by Update; on an item made with the parameterless constructor these stay null
        /// or zero.
        /// </summary>
        private string _Drive;
        private string _Type;
        private long _TotalSize;
        private long _FreeSpace;

        public string DriveValue
        {
            get { return _DriveValue; }
            set { _DriveValue = value; }
        }

        public long ThresholdValue
        {
            get { return _ThresholdValue; }
            set { _ThresholdValue = value; }
        }

        public ThresholdUnit ThresholdUnit
        {
            get { return _ThresholdUnit; }
            set { _ThresholdUnit = value; }
        }

        public DiskSpaceUnit DisplayUnit
        {
            get { return _DisplayUnit; }
            set { _DisplayUnit = value; }
        }

        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }

        public string Drive
        {
            get { return _Drive; }
        }

        public string Type
        {
            get { return _Type; }
        }

        public string TotalSpace
        {
            get { return FormatSize(_TotalSize); }
        }

        /// <summary>
        /// Everything the current user cannot take counts as used, since _FreeSpace comes from
        /// AvailableFreeSpace.
        /// </summary>
        public string UsedSpace
        {
            get { return FormatSize(_TotalSize - _FreeSpace); }
        }

        public string FreeSpace
        {
            get { return FormatSize(_FreeSpace); }
        }

        public string Threshold
        {
            get { return string.Format("{0} {1}", _ThresholdValue, EnumHelper.GetDescription(_ThresholdUnit)); }
        }

        /// <summary>
        /// The percent of the drive in use.
        /// </summary>
        public int UsageGraph
        {
            // Integer percent, truncated: 375 GB used of 500 GB gives 37500 / 500 = 75. A drive
            // never read has size 0 and gives 0 instead of dividing by zero.
            get { return _TotalSize == 0 ? 0 : (int)((_TotalSize - _FreeSpace) * 100 / _TotalSize); }
        }

        /// <summary>
        /// True when the free space is below the threshold, read in the threshold's unit.
        /// </summary>
        public bool AlertTriggered
        {
            get
            {
                switch (_ThresholdUnit)
                {
                    case ThresholdUnit.Percentage:
                        // Cross-multiplies to stay in whole numbers: 40 GB free of 500 GB against
                        // 10 % gives 4000 < 5000, so it fires. A threshold of 0 never fires, and
                        // 100 fires unless the drive is entirely free.
                        return _FreeSpace * 100 < _ThresholdValue * _TotalSize;
                    case ThresholdUnit.MB:
                        return _FreeSpace < _ThresholdValue * MB;
                    // Any unit other than Percentage and MB is read as GB.
                    default:
                        return _FreeSpace < _ThresholdValue * GB;
                }
            }
        }

        public DSMonItem()
        {
        }

        /// <summary>
        /// Reads the drive at once; a drive that does not exist throws ArgumentException.
        /// </summary>
        public DSMonItem(string driveValue, DiskSpaceUnit displayUnit, long thresholdValue, ThresholdUnit thresholdUnit)
        {
            _DriveValue = driveValue;
            _DisplayUnit = displayUnit;
            _ThresholdValue = thresholdValue;
            _ThresholdUnit = thresholdUnit;
            // Runs last, after _DriveValue is set, because Update builds its DriveInfo from it.
            Update();
        }

        /// <summary>
        /// Re-reads the drive's size and free space.
        /// </summary>
        public void Update()
        {
            // A path that is not a drive throws here, before any field is changed.
            DriveInfo info = new DriveInfo(_DriveValue);
            _Drive = info.Name;
            _Type = info.DriveType.ToString();
            _TotalSize = info.TotalSize;
            _FreeSpace = info.AvailableFreeSpace;
        }

        private string FormatSize(long bytes)
        {
            // Any display unit other than MB divides by GB; 1610612736 bytes shown in GB gives
            // 1.50.
            double size = (double)bytes / (_DisplayUnit == DiskSpaceUnit.MB ? MB : GB);
            return string.Format("{0:0.00} {1}", size, EnumHelper.GetDescription(_DisplayUnit));
        }

        /// <summary>
        /// The registry form: DriveValue|ThresholdValue|ThresholdUnit|DisplayUnit|Description, the
        /// Description last so that it may hold any text.
        /// </summary>
        public override string ToString()
        {
            return string.Join("|", _DriveValue, _ThresholdValue, _ThresholdUnit, _DisplayUnit, _Description);
        }

        public static DSMonItem Parse(string value)
        {
            // With a limit of five, splitting stops at the fourth pipe, so a Description holding
            // pipes stays whole; an empty Description still yields an empty fifth part.
            string[] parts = value.Split(new char[] { '|' }, 5);
            // The line order is drive, threshold, threshold unit, display unit, while the
            // constructor takes the display unit second, hence the index order 0, 3, 1, 2. A line
            // naming a drive that does not exist throws ArgumentException here.
            DSMonItem item = new DSMonItem(parts[0], (DiskSpaceUnit)Enum.Parse(typeof(DiskSpaceUnit), parts[3]), long.Parse(parts[1]), (ThresholdUnit)Enum.Parse(typeof(ThresholdUnit), parts[2]));
            item.Description = parts[4];
            return item;
        }
    }
}
