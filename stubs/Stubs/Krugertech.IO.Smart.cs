// Stand-in for Krugertech.IO.Smart, the S.M.A.R.T. disk reader (a device): plain stand-in. It finds
// no drive that reports S.M.A.R.T. data.
using System.Collections.Generic;

namespace Krugertech.IO.Smart
{
    public class SmartAttribute
    {
        public string Name { get; set; }
        public bool HasData { get; set; }
        public int Current { get; set; }
    }

    public class Drive
    {
        public string Model { get; set; }
        public string Serial { get; set; }
        public string DeviceID { get; set; }
        public bool IsOK { get; set; }
        public List<SmartAttribute> SmartAttributes { get; } = new List<SmartAttribute>();
    }

    public class DriveCollection : List<Drive>
    {
    }

    public static class SmartDrive
    {
        public static DriveCollection GetDrives()
        {
            return new DriveCollection();
        }
    }
}
