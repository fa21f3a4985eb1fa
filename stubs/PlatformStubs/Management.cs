// Stand-in for WMI's System.Management: a query answers with the one stand-in camera of
// stubs/native (DeviceID = CAMDRV_DEVICE_ID) while it is attached, and with nothing otherwise.
using System;
using System.Collections.Generic;
using Windows.Devices.Enumeration;

namespace System.Management
{
    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> values)
        {
            properties = values;
        }

        public object this[string name]
        {
            get { return GetPropertyValue(name); }
        }

        public object GetPropertyValue(string name)
        {
            object value;
            properties.TryGetValue(name, out value);
            return value;
        }
    }

    public class ManagementObjectSearcher
    {
        /// <summary>The query is taken as it is; the stand-in knows only the camera.</summary>
        public ManagementObjectSearcher(string queryString)
        {
        }

        public List<ManagementObject> Get()
        {
            var found = new List<ManagementObject>();
            if (DeviceInformation.IsCameraAttached())
            {
                found.Add(new ManagementObject(new Dictionary<string, object>
                {
                    { "DeviceID", DeviceInformation.CameraDeviceId() },
                    { "DeviceClass", "Camera" },
                    { "PDO", "\\Device\\CAMDRV0" },
                }));
            }
            return found;
        }
    }
}
