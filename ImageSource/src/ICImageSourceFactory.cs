/*
 * Keeps a snapshot of the connected cameras, as a name list plus a name-to-serial map, read
 * through one shared imaging control. The snapshot is rebuilt at construction and on every
 * device-list change the control raises, after which subscribers get a copy of the names. Building
 * it selects each device in turn on the shared control to read its serial, and skips names that
 * contain an ignore-list entry. CreateSource accepts either "Name (Serial)" or a bare listed name.
 * Every reader and writer of the snapshot takes the same lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Util;

namespace ImageSource
{
    public class ICImageSourceFactory : ImageSourceFactory
    {
        private BRARERIX.Imaging.ICImagingControl _ic;
        /// <summary>
        /// Created lazily on first use. Only enumeration and serial lookup use it; each opened
        /// source creates its own control.
        /// </summary>
        private BRARERIX.Imaging.ICImagingControl IC { get { if (_ic == null) _ic = new BRARERIX.Imaging.ICImagingControl(); return _ic; } }
        private Dictionary<string, string> _serialDict;
        private object _deviceListLock = new object();
        private List<string> _devices;
        /// <summary>
        /// Matched case-insensitively as a substring, so any name containing "MC4" in any case is
        /// skipped.
        /// </summary>
        private List<string> IgnoreList = new List<string>() { "mc4" };

        public ICImageSourceFactory()
            : base()
        {
            UpdateDeviceList();

            // Subscribed after the first scan. Each change rescans, then notifies.
            IC.DeviceListChanged += (s, e) =>
                {
                    UpdateDeviceList();

                    OnDeviceListChanged();
                };
        }

        public event EventHandler<DeviceListChangedEventArgs> DeviceListChanged;

        /// <summary>
        /// Subscribers receive a copy, so changing it does not alter _devices.
        /// </summary>
        protected void OnDeviceListChanged()
        {
            if (DeviceListChanged != null)
            {
                DeviceListChanged(this, new DeviceListChangedEventArgs() { DeviceList = _devices.ToList() });
            }
        }

        /// <summary>
        /// Replaces both collections with new ones on each call. Devices that are not valid when
        /// selected are left out. A device whose handling throws, such as a second device with a
        /// name already added, is logged and skipped while the scan goes on.
        /// </summary>
        private void UpdateDeviceList()
        {
            lock (_deviceListLock)
            {
                _serialDict = new Dictionary<string, string>();
                _devices = new List<string>();

                foreach (var device in IC.Devices)
                {
                    try
                    {
                        if (IgnoreList.Any(s => device.Name.ToUpper().Contains(s.ToUpper())))
                            continue;
                        var serial = string.Empty;
                        // Leaves the shared control on the last device scanned.
                        IC.Device = device.Name;
                        if (IC.DeviceValid)
                        {
                            IC.DeviceCurrent.GetSerialNumber(out serial);
                            // The dictionary refuses a second device of the same name
                            // before the list takes it, so both stay in step.
                            _serialDict.Add(device.Name, serial);
                            _devices.Add(device.Name);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty string for names not in the snapshot.
        /// </summary>
        public string GetDeviceSerialNumber(string name)
        {
            lock (_deviceListLock)
            {
                if (_serialDict.ContainsKey(name))
                    return _serialDict[name];
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// First throws InvalidOperationException when no entry formats to the given name. For
        /// example, key "Cam" with serial "123" matches "Cam (123)" and opens "Cam". Failing that,
        /// a bare listed name is opened directly; anything else raises an Exception. The source is
        /// constructed while the lock is held.
        /// </summary>
        public ImageSource CreateSource(string name, ImageSourceEventContext context)
        {
            lock (_deviceListLock)
            {
                try
                {
                    var kv = _serialDict.First(d => d.Key + " (" + d.Value + ")" == name);

                    return new ICImageSource(kv.Key, context);
                }
                catch (InvalidOperationException)
                {
                    if (_devices.Contains(name))
                    {
                        return new ICImageSource(name, context);
                    }
                    else
                        throw new Exception("Device does not exist.");
                }
            }
        }

        /// <summary>
        /// The lock is taken when enumeration starts and held across each yield. A rescan on
        /// another thread therefore waits until the caller finishes or disposes the enumerator.
        /// </summary>
        public IEnumerable<string> Sources
        {
            get
            {
                lock (_deviceListLock)
                {
                    foreach (var device in _devices)
                    {
                        yield return device;
                    }
                }
            }
        }
    }
}
