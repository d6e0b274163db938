// Stand-in for System.Management (WMI) on machines without Windows, with only what
// EZ_TLCom.IsConnected uses. It answers "SELECT * FROM Win32_PnPEntity WHERE DeviceID LIKE ..." in
// root\CIMV2 from the instance IDs of the present devices that SetupAPI lists.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message) { }
    }

    // Nothing here holds a WMI handle, so disposing releases nothing.
    public class ManagementObject : Component
    {
    }

    public class ManagementObjectCollection : List<ManagementObject>, IDisposable
    {
        /// <summary>
        /// Does nothing, whereas the real ManagementObjectCollection releases the WMI objects it
        /// holds.
        /// </summary>
        public void Dispose() { }
    }

    public class ManagementObjectSearcher : Component
    {
        const uint DIGCF_PRESENT = 0x02;
        const uint DIGCF_ALLCLASSES = 0x04;

        [StructLayout(LayoutKind.Sequential)]
        struct SP_DEVINFO_DATA
        {
            public uint cbSize;
            public Guid ClassGuid;
            public uint DevInst;
            public IntPtr Reserved;
        }

        [DllImport("setupapi.dll", SetLastError = true)]
        static extern IntPtr SetupDiGetClassDevsW(IntPtr ClassGuid, IntPtr Enumerator, IntPtr hwndParent, uint Flags);
        [DllImport("setupapi.dll", SetLastError = true)]
        static extern bool SetupDiEnumDeviceInfo(IntPtr DeviceInfoSet, uint MemberIndex, ref SP_DEVINFO_DATA DeviceInfoData);
        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool SetupDiGetDeviceInstanceIdW(IntPtr DeviceInfoSet, ref SP_DEVINFO_DATA DeviceInfoData, StringBuilder DeviceInstanceId, uint DeviceInstanceIdSize, out uint RequiredSize);
        [DllImport("setupapi.dll", SetLastError = true)]
        static extern bool SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);

        static readonly Regex Query = new Regex(@"^\s*SELECT\s+\*\s+FROM\s+Win32_PnPEntity\s+WHERE\s+DeviceID\s+LIKE\s+(""(?<pattern>(?:[^""\\]|\\.)*)""|'(?<pattern>(?:[^'\\]|\\.)*)')\s*$", RegexOptions.IgnoreCase);

        readonly string scope;
        readonly string queryString;

        public ManagementObjectSearcher(string scope, string queryString)
        {
            this.scope = scope;
            this.queryString = queryString;
        }

        public ManagementObjectCollection Get()
        {
            Match match = Query.Match(queryString);
            // Any other scope or query throws here, whereas the real ManagementObjectSearcher runs
            // any WQL query in any WMI namespace.
            if (!string.Equals(scope, @"root\CIMV2", StringComparison.OrdinalIgnoreCase) || !match.Success)
            {
                throw new ManagementException("Not supported");
            }
            // WQL string escapes first, then LIKE's wildcards: % any run of characters, _ any one.
            string pattern = Regex.Replace(match.Groups["pattern"].Value, @"\\(.)", "$1");
            Regex deviceId = new Regex("^" + Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

            ManagementObjectCollection found = new ManagementObjectCollection();
            IntPtr devices = SetupDiGetClassDevsW(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, DIGCF_ALLCLASSES | DIGCF_PRESENT);
            SP_DEVINFO_DATA device = new SP_DEVINFO_DATA();
            device.cbSize = (uint)Marshal.SizeOf(device);
            for (uint index = 0; SetupDiEnumDeviceInfo(devices, index, ref device); index++)
            {
                StringBuilder id = new StringBuilder(200);
                uint required;
                if (SetupDiGetDeviceInstanceIdW(devices, ref device, id, (uint)id.Capacity, out required) && deviceId.IsMatch(id.ToString()))
                {
                    // Each matching device adds an object with no properties, unlike the real
                    // searcher, whose results carry the Win32_PnPEntity properties; only the count
                    // of results means anything here.
                    found.Add(new ManagementObject());
                }
            }
            SetupDiDestroyDeviceInfoList(devices);
            return found;
        }
    }
}
