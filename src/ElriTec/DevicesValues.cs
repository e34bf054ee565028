/*
 * Keeps a device's handle, type and serial number together as one record; every property keeps a
 * public setter.
 */
using System;

namespace ElriTec
{
    public class DevicesValues
    {
        public int handle { get; set; }
        public int deviceType { get; set; }
        public UInt32 serialNumber { get; set; }

        /// <summary>
        /// The values are copied in as given, with no checks.
        /// </summary>
        public DevicesValues(int pHandle, int pDeviceType, uint pSerialNumber)
        {
            handle = pHandle;
            deviceType = pDeviceType;
            serialNumber = pSerialNumber;
        }
    }
}
