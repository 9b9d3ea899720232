// Stand-in for the Windows Phone 7 host: the store's licence and the device's properties.
// LicenseInformation answers trial (unpaid); only a test's own call may set it otherwise.
// The device id and manufacturer are computed from this machine; the Windows Live ANID (a sign-in
// service) is absent unless a test sets it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.Phone.Marketplace
{
    public sealed class LicenseInformation
    {
        private static bool isTrial = true;

        public bool IsTrial() { return isTrial; }

        /// <summary>Test side only: the store's answer for the following checks.</summary>
        public static void SetTrialForTest(bool trial) { isTrial = trial; }
    }
}

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        public static bool TryGetValue(string propertyName, out object propertyValue)
        {
            switch (propertyName)
            {
                case "DeviceUniqueId":
                    var machineId = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
                    propertyValue = SHA1.HashData(Encoding.UTF8.GetBytes(machineId));
                    return true;
                case "DeviceManufacturer":
                    var vendor = "/sys/class/dmi/id/sys_vendor";
                    propertyValue = File.Exists(vendor) ? File.ReadAllText(vendor).Trim() : Environment.OSVersion.Platform.ToString();
                    return true;
            }
            propertyValue = null;
            return false;
        }
    }

    public static class UserExtendedProperties
    {
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static bool TryGetValue(string propertyName, out object propertyValue)
        {
            lock (values) return values.TryGetValue(propertyName, out propertyValue);
        }

        /// <summary>Test side only: a value the signed-in user would have (such as the ANID).</summary>
        public static void SetValueForTest(string propertyName, object propertyValue)
        {
            lock (values) values[propertyName] = propertyValue;
        }
    }
}
