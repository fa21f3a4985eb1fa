// Stand-in for WinRT's Windows.Devices.Enumeration device watcher and Windows.Foundation's
// TypedEventHandler: it follows the one stand-in camera of stubs/native, which counts as attached
// while the file named by CAMDRV_FRAME exists, and reports it under CAMDRV_DEVICE_ID.
using System;
using System.IO;
using System.Threading;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Devices.Enumeration
{
    using Windows.Foundation;

    public class DeviceInformation
    {
        public static DeviceWatcher CreateWatcher()
        {
            return new DeviceWatcher();
        }

        internal static bool IsCameraAttached()
        {
            string frame = Environment.GetEnvironmentVariable("CAMDRV_FRAME");
            return !string.IsNullOrEmpty(frame) && File.Exists(frame);
        }

        internal static string CameraDeviceId()
        {
            return Environment.GetEnvironmentVariable("CAMDRV_DEVICE_ID") ?? "";
        }
    }

    public class DeviceInformationUpdate
    {
        public string Id { get; internal set; }
    }

    /// <summary>
    /// After Start, checks about twice a second on a background thread whether the camera is
    /// attached, and raises Updated on each change.
    /// </summary>
    public class DeviceWatcher
    {
        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;
        public event TypedEventHandler<DeviceWatcher, object> EnumerationCompleted;
        public event TypedEventHandler<DeviceWatcher, object> Stopped;

        private Thread thread;
        private volatile bool running;

        public void Start()
        {
            running = true;
            bool attached = DeviceInformation.IsCameraAttached();
            thread = new Thread(() =>
            {
                while (running)
                {
                    Thread.Sleep(500);
                    bool now = DeviceInformation.IsCameraAttached();
                    if (running && now != attached)
                    {
                        attached = now;
                        Updated?.Invoke(this, new DeviceInformationUpdate { Id = DeviceInformation.CameraDeviceId() });
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            running = false;
            thread?.Join();
            Stopped?.Invoke(this, null);
        }
    }
}
