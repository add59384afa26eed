/*
 * Reads driver and device information from a camera through a kernel-streaming custom property set
 * identified by a fixed GUID. The constructor checks that the set answers a support query before
 * keeping the interface. Each public property then issues a fresh Get through KsPropertySet,
 * receives a whole DeviceInfo or DriverInfo struct and returns one field of it. Nothing is cached,
 * so every property read is a separate driver request, and two reads may reflect different device
 * states.
 */
using System;
using System.Runtime.InteropServices;
using ImageSource.COM;

namespace ImageSource
{
    class BRARERIXDriverInfoPropertySet
    {
        /// <summary>
        /// Enum for Get calls
        /// </summary>
        enum RequestID
        {
            /// <summary>
            /// Driver Info
            /// </summary>
            DriverInfo = 0,
            /// <summary>
            /// Device Info
            /// </summary>
            DeviceInfo = 1,
        }


        /// <summary>
        /// Identifies the custom property set; every support query and Get in this class passes it
        /// together with a RequestID.
        /// </summary>
        static Guid BRARERIXDriverInfoPropertySetID = new Guid(0x8E4DEEF8u, 0xB53B, 0x4A30, 0XB9, 0XB6, 0XAF, 0XBB, 0XCB, 0XD1, 0X82, 0XB4);
        /// <summary>
        /// Set only after the support check succeeds, so every getter can use it without a null
        /// check.
        /// </summary>
        IKSPropertySet _ksps;

        /// <summary>
        /// Support is probed with the DeviceInfo request only; the check passes whenever
        /// QuerySupported does not throw, otherwise construction fails and no object exists.
        /// </summary>
        public BRARERIXDriverInfoPropertySet(IKSPropertySet ksps)
        {
            //Check if BRARERIX USB2.0Camera custom property set for driver info is supported
            if (KsPropertySet.IsPropertySetSupported(ksps, BRARERIXDriverInfoPropertySetID, (int)RequestID.DeviceInfo) == false)
                throw new Exception("The specified interface does not support the DriverInfo custom property set.");

            _ksps = ksps;
        }

        public DeviceClass DeviceClass
        {
            get
            {
                // Fetches the full DeviceInfo struct just to return one field; the other getters
                // for this request do the same.
                return (KsPropertySet.Get<DeviceInfo>(_ksps, BRARERIXDriverInfoPropertySetID, (int)RequestID.DeviceInfo)).DeviceClass;
            }
        }

        public uint DeviceSubClass
        {
            get
            {
                return (KsPropertySet.Get<DeviceInfo>(_ksps, BRARERIXDriverInfoPropertySetID, (int)RequestID.DeviceInfo)).DeviceSubClass;

            }
        }

        public DeviceType DeviceType
        {
            get
            {
                return (KsPropertySet.Get<DeviceInfo>(_ksps, BRARERIXDriverInfoPropertySetID, (int)RequestID.DeviceInfo)).DeviceType;
            }
        }

        public string ModelName
        {
            get
            {
                return (KsPropertySet.Get<DeviceInfo>(_ksps, BRARERIXDriverInfoPropertySetID, (int)RequestID.DeviceInfo)).ModelName;
            }
        }

        public string VendorName
        {
            get
            {
                return (KsPropertySet.Get<DeviceInfo>(_ksps, BRARERIXDriverInfoPropertySetID, (int)RequestID.DeviceInfo)).VendorName;
            }
        }

        public Version DriverVersion
        {
            get
            {
                // Uses the DriverInfo request, which fills a different struct than the device
                // getters.
                return (KsPropertySet.Get<DriverInfo>(_ksps, BRARERIXDriverInfoPropertySetID, (int)RequestID.DriverInfo)).DriverVersion;
            }
        }

        /// <summary>
        /// Field order and fixed buffer sizes must mirror the bytes the driver writes for the
        /// DeviceInfo request; Marshal.SizeOf of this struct sets the buffer length, and moving or
        /// resizing any field shifts every field after it.
        /// </summary>
        unsafe struct DeviceInfo
        {
            uint _vendorId;
            /// <summary>
            /// 128 bytes hold at most 64 UTF-16 characters; the vendor and model getters read them
            /// as Unicode text.
            /// </summary>
            fixed byte _vendorNameBuffer[128];
            fixed byte _modelNameBuffer[128];
            long _serialNumber;

            DeviceClass _deviceClass;
            uint _deviceSubClass;
            DeviceType _deviceType;
            ulong _deviceVersion;
            fixed byte _deviceAddInfo[128];

            public DeviceClass DeviceClass
            {
                get
                {
                    return _deviceClass;
                }
            }

            public uint DeviceSubClass
            {
                get
                {
                    return _deviceSubClass;
                }
            }

            public DeviceType DeviceType
            {
                get
                {
                    return _deviceType;
                }
            }

            public string ModelName
            {
                get
                {
                    // fixed pins the buffer so the pointer stays valid while PtrToStringUni copies
                    // characters up to the first zero UTF-16 unit.
                    fixed (byte* buf = _modelNameBuffer)
                    {
                        return Marshal.PtrToStringUni((IntPtr)buf);
                    }
                }
            }

            public string VendorName
            {
                get
                {
                    fixed (byte* buf = _vendorNameBuffer)
                    {
                        return Marshal.PtrToStringUni((IntPtr)buf);
                    }
                }
            }
        }

        unsafe struct DriverInfo
        {
            DriverClass _driverClass;
            uint _driverSubClass;

            /// <summary>
            /// Version parts are laid out revision first and major last; DriverVersion reorders
            /// them, so revision 7, build 0, minor 2, major 1 becomes 1.2.0.7.
            /// </summary>
            ushort _driverVersionRevision;
            ushort _driverVersionBuild;
            ushort _driverVersionMinor;
            ushort _driverVersionMajor;
            /// <summary>
            /// 64 chars occupy 128 bytes and only size the struct to match the driver's data;
            /// nothing reads them.
            /// </summary>
            fixed char DriverAddInfo[64];

            public DriverClass DriverClass
            {
                get
                {
                    return _driverClass;
                }
            }

            public Version DriverVersion
            {
                get
                {
                    return (new Version(_driverVersionMajor, _driverVersionMinor, _driverVersionBuild, _driverVersionRevision));
                }
            }
        }

    }
}
