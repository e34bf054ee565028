// Stand-in for the ElriTec device SDK (BSSDK) and for the devices behind it: the real SDK is a native
// library that talks to the readers over the network, and neither can be had here. This stand-in keeps
// the devices in memory, does each call's work on them and writes the results into the caller's memory.
// ConnectDevice and the members of Device let the example and the tests play the devices.
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace ElriTec
{
    /// <summary>
    /// Every BS_ call looks up its device by handle in one static dictionary and gets
    /// BS_ERR_NOT_FOUND for an unknown handle. Handles are only valid from ConnectDevice, which
    /// numbers them from 1, until BS_StopServerApp or Device.Disconnect removes them.
    /// ConnectDevice, Disconnect, SendLog, SendImageLog and BS_StartRequest call the stored
    /// callbacks directly, so the BS_Set callback methods must run first. BS_StopServerApp clears
    /// the devices without calling the disconnected callback. BS_ReadLog rewinds LogPosition to 0.
    /// Each BS_ReadNextLog then copies up to 0x8000 records for a BioStation, or 0x2000 for other
    /// types, and moves LogPosition forward.
    /// </summary>
    public class BSSDK
    {
        public const int BS_SUCCESS = 0;
        public const int BS_ERR_NOT_FOUND = -306;

        public const int BS_DEVICE_TYPE_BIOSTATION = 0;
        public const int BS_DEVICE_TYPE_BIOENTRY_PLUS = 1;
        public const int BS_DEVICE_TYPE_BIOLITE = 2;
        public const int BS_DEVICE_TYPE_XPASS = 3;
        public const int BS_DEVICE_TYPE_XPASS_SLIM = 4;
        public const int BS_DEVICE_TYPE_XPASS2 = 5;
        public const int BS_DEVICE_TYPE_XPASS_LITE = 6;
        public const int BS_DEVICE_TYPE_XSTATION = 7;
        public const int BS_DEVICE_TYPE_XSTATION_2 = 8;
        public const int BS_DEVICE_TYPE_XTOUCH = 9;
        public const int BS_DEVICE_TYPE_XTOUCH_NAVIGATOR = 10;

        public const int CFG_IP_BLN = 96;
        public const int CFG_SYSTEM_INFO_BLN = 97;
        public const int MAC_ADDR_SIZE = 6;

        private const int CFG_BEPLUS = 80;
        private const int CFG_SYSTEM_INFO_BEPLUS = 81;
        private const int CFG_IP_BST = 16;
        private const int CFG_SYSTEM_INFO_BST = 65;

        public delegate int BS_ConnectionProc(int handle, UInt32 deviceID, int deviceType, int connectionType, int functionType, string ipAddress);
        public delegate int BS_DisconnectedProc(int handle, UInt32 deviceID, int deviceType, int connectionType, int functionType, string ipAddress);
        public delegate int BS_RequestStartProc(int handle, UInt32 deviceID, int deviceType, int connectionType, int functionType, string ipAddress);
        public delegate int BS_LogProc(int handle, UInt32 deviceID, int deviceType, int connectionType, IntPtr data);
        public delegate int BS_ImageLogProc(int handle, UInt32 deviceID, int deviceType, int connectionType, IntPtr data, int dataLen);
        public delegate int BS_RequestUserInfoProc(int handle, UInt32 deviceID, int deviceType, int connectionType, int idType, UInt32 ID, UInt32 customID, IntPtr userHdr);
        public delegate int BS_RequestMatchingProc(int handle, UInt32 deviceID, int deviceType, int connectionType, int matchingType, UInt32 ID, IntPtr templateData, IntPtr userHdr, ref int isDuress);

        [StructLayout(LayoutKind.Sequential)]
        public struct BEConfigData
        {
            public bool useDHCP;
            public bool useServer;
            public bool synchTime;
            public UInt32 ipAddr;
            public UInt32 gateway;
            public UInt32 subnetMask;
            public UInt32 serverIpAddr;
            public int port;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BEConfigDataBLN
        {
            public bool useDHCP;
            public bool useServer;
            public bool synchTime;
            public UInt32 ipAddr;
            public UInt32 gateway;
            public UInt32 subnetMask;
            public UInt32 serverIpAddr;
            public int port;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BSIPConfig
        {
            public bool useDHCP;
            public bool useServer;
            public bool syncTimeWithServer;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] ipAddr;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] gateway;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] subnetMask;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] serverIP;
            public UInt32 port;
            public UInt32 serverPort;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BESysInfoData
        {
            public UInt32 ID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAC_ADDR_SIZE)]
            public byte[] macAddr;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] firmwareVer;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BESysInfoDataBLN
        {
            public UInt32 ID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAC_ADDR_SIZE)]
            public byte[] macAddr;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] firmwareVer;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BSSysInfoConfig
        {
            public UInt32 ID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] macAddr;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] firmwareVer;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BEUserHdr
        {
            public UInt32 userID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
            public byte[] password;
            public ushort adminLevel;
            public ushort securityLevel;
            public UInt32 accessGroupMask;
            public ushort numOfFinger;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public ushort[] fingerChecksum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] isDuress;
            public byte disabled;
            public byte opMode;
            public byte dualMode;
            public byte cardFlag;
            public UInt32 cardID;
            public byte cardCustomID;
            public byte cardVersion;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BSUserHdrEx
        {
            public UInt32 ID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] name;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] department;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
            public byte[] password;
            public ushort adminLevel;
            public ushort securityLevel;
            public UInt32 accessGroupMask;
            public ushort numOfFinger;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public ushort[] checksum;
            public ushort authMode;
            public ushort authLimitCount;
            public ushort timedAntiPassback;
            public byte disabled;
            public byte bypassCard;
            public byte duressMask;
            public UInt32 cardID;
            public byte customID;
            public byte version;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BSLogRecord
        {
            public byte eventType;
            public byte subEvent;
            public ushort tnaEvent;
            public int eventTime;
            public UInt32 userID;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BSLogRecordEx
        {
            public byte eventType;
            public ushort tnaEvent;
            public int eventTime;
            public UInt32 userID;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BSImageLogHdr
        {
            public UInt32 deviceID;
            public byte eventType;
            public int eventTime;
            public UInt32 imageSize;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BSTimeCodeElemEx
        {
            public ushort startTime;
            public ushort endTime;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BSTimeCodeEx
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public BSTimeCodeElemEx[] codeElement;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BSTimeScheduleEx
        {
            public int scheduleID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] name;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public int[] holiday;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
            public BSTimeCodeEx[] timeCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public int[] reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BSAccessGroupEx
        {
            public int groupID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] name;
            public int numOfReader;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public UInt32[] readerID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public int[] scheduleID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public int[] reserved;
        }

        /// <summary>
        /// A user kept on a device: its header (BEUserHdr or BSUserHdrEx) and its template bytes.
        /// </summary>
        public class User
        {
            public object Header;
            public int NumOfFinger;
            public byte[] Templates;
        }

        /// <summary>
        /// A device connected to the server, with what it keeps.
        /// </summary>
        public class Device
        {
            public int Handle;
            public UInt32 ID;
            public int Type;
            public string IP;
            public int Clock;
            public Dictionary<UInt32, User> Users = new Dictionary<UInt32, User>();
            public List<BSLogRecord> Log = new List<BSLogRecord>();
            public int LogPosition;
            public Dictionary<int, byte[]> Config = new Dictionary<int, byte[]>();
            public Dictionary<int, BSTimeScheduleEx> Schedules = new Dictionary<int, BSTimeScheduleEx>();
            public Dictionary<int, BSAccessGroupEx> AccessGroups = new Dictionary<int, BSAccessGroupEx>();
            public bool DoorRelay;
            public UInt32? Card;
            public int CardCustomID;
            public byte[] Finger;
            public int Resets;

            public void Disconnect()
            {
                devices.Remove(Handle);
                disconnectedCallback(Handle, ID, Type, 0, 0, IP);
            }

            /// <summary>
            /// The device records an event: it keeps the record in its log and hands it to the log callback.
            /// </summary>
            public void SendLog(UInt32 userID, byte eventType, int eventTime, ushort tnaEvent)
            {
                BSLogRecord record = new BSLogRecord { eventType = eventType, tnaEvent = tnaEvent, eventTime = eventTime, userID = userID };
                Log.Add(record);
                object data = record;
                switch (Type)
                {
                    case BS_DEVICE_TYPE_XSTATION:
                    case BS_DEVICE_TYPE_XSTATION_2:
                    case BS_DEVICE_TYPE_XTOUCH:
                    case BS_DEVICE_TYPE_XTOUCH_NAVIGATOR:
                        data = new BSLogRecordEx { eventType = eventType, tnaEvent = tnaEvent, eventTime = eventTime, userID = userID };
                        break;
                }
                IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(data));
                Marshal.StructureToPtr(data, ptr, false);
                logCallback(Handle, ID, Type, 0, ptr);
                Marshal.FreeHGlobal(ptr);
            }

            /// <summary>
            /// The device sends an image log: a BSImageLogHdr followed by the image bytes.
            /// </summary>
            public void SendImageLog(byte eventType, int eventTime, byte[] image)
            {
                byte[] header = ToBytes(new BSImageLogHdr { deviceID = ID, eventType = eventType, eventTime = eventTime, imageSize = (UInt32)image.Length });
                IntPtr ptr = Marshal.AllocHGlobal(header.Length + image.Length);
                Marshal.Copy(header, 0, ptr, header.Length);
                Marshal.Copy(image, 0, ptr + header.Length, image.Length);
                imageLogCallback(Handle, ID, Type, 0, ptr, header.Length + image.Length);
                Marshal.FreeHGlobal(ptr);
            }
        }

        private static Dictionary<int, Device> devices = new Dictionary<int, Device>();
        private static int lastHandle = 0;
        private static bool serverStarted = false;
        private static BS_ConnectionProc connectedCallback;
        private static BS_DisconnectedProc disconnectedCallback;
        private static BS_RequestStartProc requestStartedCallback;
        private static BS_LogProc logCallback;
        private static BS_ImageLogProc imageLogCallback;

        private static byte[] ToBytes(object structure)
        {
            byte[] bytes = new byte[Marshal.SizeOf(structure)];
            IntPtr ptr = Marshal.AllocHGlobal(bytes.Length);
            Marshal.StructureToPtr(structure, ptr, false);
            Marshal.Copy(ptr, bytes, 0, bytes.Length);
            Marshal.FreeHGlobal(ptr);
            return bytes;
        }

        private static byte[] Text(string text, int size)
        {
            byte[] bytes = new byte[size];
            Encoding.ASCII.GetBytes(text, 0, text.Length, bytes, 0);
            return bytes;
        }

        /// <summary>
        /// A device connects to the started server: it gets a handle, its system information and its network
        /// settings, and the connected callback runs. Returns null when the server is not started.
        /// </summary>
        public static Device ConnectDevice(string ip, UInt32 deviceID, int deviceType, string firmware)
        {
            if (!serverStarted)
            {
                return null;
            }
            Device device = new Device { Handle = ++lastHandle, ID = deviceID, Type = deviceType, IP = ip };
            byte[] mac = new byte[MAC_ADDR_SIZE];
            Buffer.BlockCopy(BitConverter.GetBytes(deviceID), 0, mac, MAC_ADDR_SIZE - 4, 4);
            UInt32 address = BitConverter.ToUInt32(IPAddress.Parse(ip).GetAddressBytes(), 0);
            switch (deviceType)
            {
                case BS_DEVICE_TYPE_BIOLITE:
                    device.Config[CFG_IP_BLN] = ToBytes(new BEConfigDataBLN { ipAddr = address });
                    device.Config[CFG_SYSTEM_INFO_BLN] = ToBytes(new BESysInfoDataBLN { ID = deviceID, macAddr = mac, firmwareVer = Text(firmware, 16) });
                    break;
                case BS_DEVICE_TYPE_BIOSTATION:
                case BS_DEVICE_TYPE_XSTATION:
                case BS_DEVICE_TYPE_XSTATION_2:
                case BS_DEVICE_TYPE_XTOUCH:
                case BS_DEVICE_TYPE_XTOUCH_NAVIGATOR:
                    device.Config[CFG_IP_BST] = ToBytes(new BSIPConfig { ipAddr = Text(ip, 16) });
                    device.Config[CFG_SYSTEM_INFO_BST] = ToBytes(new BSSysInfoConfig { ID = deviceID, macAddr = Text(BitConverter.ToString(mac).Replace('-', ':'), 32), firmwareVer = Text(firmware, 32) });
                    break;
                default:
                    device.Config[CFG_BEPLUS] = ToBytes(new BEConfigData { ipAddr = address });
                    device.Config[CFG_SYSTEM_INFO_BEPLUS] = ToBytes(new BESysInfoData { ID = deviceID, macAddr = mac, firmwareVer = Text(firmware, 16) });
                    break;
            }
            devices[device.Handle] = device;
            connectedCallback(device.Handle, deviceID, deviceType, 0, 0, ip);
            return device;
        }

        public static int BS_SetConnectedCallback(BS_ConnectionProc callback, bool useFunctionLock, bool autoResponse)
        {
            connectedCallback = callback;
            return BS_SUCCESS;
        }

        public static int BS_SetDisconnectedCallback(BS_DisconnectedProc callback, bool useFunctionLock)
        {
            disconnectedCallback = callback;
            return BS_SUCCESS;
        }

        public static int BS_SetRequestStartedCallback(BS_RequestStartProc callback, bool useFunctionLock, bool autoResponse)
        {
            requestStartedCallback = callback;
            return BS_SUCCESS;
        }

        public static int BS_SetLogCallback(BS_LogProc callback, bool useFunctionLock, bool autoResponse)
        {
            logCallback = callback;
            return BS_SUCCESS;
        }

        public static int BS_SetImageLogCallback(BS_ImageLogProc callback, bool useFunctionLock, bool autoResponse)
        {
            imageLogCallback = callback;
            return BS_SUCCESS;
        }

        /// <summary>
        /// The stand-in's devices match on their own and never ask the server for users or matching.
        /// </summary>
        public static int BS_SetRequestUserInfoCallback(BS_RequestUserInfoProc callback, bool useFunctionLock)
        {
            return BS_SUCCESS;
        }

        public static int BS_SetRequestMatchingCallback(BS_RequestMatchingProc callback, bool useFunctionLock)
        {
            return BS_SUCCESS;
        }

        public static int BS_SetSynchronousOperation(bool synchronous)
        {
            return BS_SUCCESS;
        }

        /// <summary>
        /// Marks the server started; no socket is opened and the SSL arguments are not used.
        /// </summary>
        public static int BS_StartServerApp(int port, int maxConnection, string sslPath, string sslPassword, int timeout)
        {
            serverStarted = true;
            return BS_SUCCESS;
        }

        /// <summary>
        /// Stops the server: the connections of all devices close.
        /// </summary>
        public static int BS_StopServerApp()
        {
            serverStarted = false;
            devices.Clear();
            return BS_SUCCESS;
        }

        public static int BS_StartRequest(int handle, int deviceType, int port)
        {
            Device device;
            if (!devices.TryGetValue(handle, out device))
            {
                return BS_ERR_NOT_FOUND;
            }
            return requestStartedCallback(handle, device.ID, device.Type, 0, 0, device.IP);
        }

        public static int BS_ReadConfig(int handle, int configType, ref int size, IntPtr data)
        {
            Device device;
            byte[] block;
            if (!devices.TryGetValue(handle, out device) || !device.Config.TryGetValue(configType, out block))
            {
                return BS_ERR_NOT_FOUND;
            }
            Marshal.Copy(block, 0, data, block.Length);
            size = block.Length;
            return BS_SUCCESS;
        }

        public static int BS_WriteConfig(int handle, int configType, int size, IntPtr data)
        {
            Device device;
            if (!devices.TryGetValue(handle, out device) || !device.Config.ContainsKey(configType))
            {
                return BS_ERR_NOT_FOUND;
            }
            byte[] block = new byte[size];
            Marshal.Copy(data, block, 0, size);
            device.Config[configType] = block;
            return BS_SUCCESS;
        }

        public static int BS_SetTime(int handle, int timeVal)
        {
            Device device;
            if (!devices.TryGetValue(handle, out device))
            {
                return BS_ERR_NOT_FOUND;
            }
            device.Clock = timeVal;
            return BS_SUCCESS;
        }

        public static int BS_DoorControl(int handle, int door, bool open)
        {
            Device device;
            if (!devices.TryGetValue(handle, out device))
            {
                return BS_ERR_NOT_FOUND;
            }
            device.DoorRelay = open;
            return BS_SUCCESS;
        }

        public static int BS_GetLogCount(int handle, ref int numOfLog)
        {
            Device device;
            if (!devices.TryGetValue(handle, out device))
            {
                return BS_ERR_NOT_FOUND;
            }
            numOfLog = device.Log.Count;
            return BS_SUCCESS;
        }

        /// <summary>
        /// Reads the first chunk of the log; BS_ReadNextLog reads the chunks after it.
        /// </summary>
        public static int BS_ReadLog(int handle, int startTime, int endTime, ref int numOfLog, IntPtr logRecord)
        {
            Device device;
            if (!devices.TryGetValue(handle, out device))
            {
                return BS_ERR_NOT_FOUND;
            }
            device.LogPosition = 0;
            return BS_ReadNextLog(handle, startTime, endTime, ref numOfLog, logRecord);
        }

        public static int BS_ReadNextLog(int handle, int startTime, int endTime, ref int numOfLog, IntPtr logRecord)
        {
            Device device;
            if (!devices.TryGetValue(handle, out device))
            {
                return BS_ERR_NOT_FOUND;
            }
            int chunk = device.Type == BS_DEVICE_TYPE_BIOSTATION ? 0x8000 : 0x2000;
            numOfLog = Math.Min(chunk, device.Log.Count - device.LogPosition);
            for (int i = 0; i < numOfLog; i++)
            {
                Marshal.StructureToPtr(device.Log[device.LogPosition + i], logRecord + i * Marshal.SizeOf(typeof(BSLogRecord)), false);
            }
            device.LogPosition += numOfLog;
            return BS_SUCCESS;
        }

        /// <summary>
        /// Deletes the oldest numOfLog records, or all of them when numOfLog is 0.
        /// </summary>
        public static int BS_DeleteLog(int handle, int numOfLog, ref int numOfDeletedLog)
        {
            Device device;
            if (!devices.TryGetValue(handle, out device))
            {
                return BS_ERR_NOT_FOUND;
            }
            numOfDeletedLog = numOfLog == 0 ? device.Log.Count : Math.Min(numOfLog, device.Log.Count);
            device.Log.RemoveRange(0, numOfDeletedLog);
            return BS_SUCCESS;
        }

        public static int BS_GetUserDBInfo(int handle, ref int numOfUser, ref int numOfTemplate)
        {
            Device device;
            if (!devices.TryGetValue(handle, out device))
            {
                return BS_ERR_NOT_FOUND;
            }
            numOfUser = device.Users.Count;
            numOfTemplate = 0;
            foreach (User user in device.Users.Values)
            {
                numOfTemplate += user.NumOfFinger;
            }
            return BS_SUCCESS;
        }

        public static int BS_GetAllUserInfoBEPlus(int handle, IntPtr userHdr, ref int numOfUser)
        {
            Device device;
            if (!devices.TryGetValue(handle, out device))
            {
                return BS_ERR_NOT_FOUND;
            }
            numOfUser = 0;
            foreach (User user in device.Users.Values)
            {
                Marshal.StructureToPtr(user.Header, userHdr + numOfUser * Marshal.SizeOf(typeof(BEUserHdr)), false);
                numOfUser++;
            }
            return numOfUser == 0 ? BS_ERR_NOT_FOUND : BS_SUCCESS;
        }

        public static int BS_GetUserBEPlus(int handle, UInt32 ID, IntPtr userHdr, byte[] templateData)
        {
            Device device;
            User user;
            if (!devices.TryGetValue(handle, out device) || !device.Users.TryGetValue(ID, out user))
            {
                return BS_ERR_NOT_FOUND;
            }
            Marshal.StructureToPtr(user.Header, userHdr, false);
            Array.Copy(user.Templates, templateData, Math.Min(user.Templates.Length, templateData.Length));
            return BS_SUCCESS;
        }

        public static int BS_EnrollUserBEPlus(int handle, IntPtr userHdr, byte[] templateData)
        {
            Device device;
            if (!devices.TryGetValue(handle, out device))
            {
                return BS_ERR_NOT_FOUND;
            }
            BEUserHdr hdr = (BEUserHdr)Marshal.PtrToStructure(userHdr, typeof(BEUserHdr));
            device.Users[hdr.userID] = new User { Header = hdr, NumOfFinger = hdr.numOfFinger, Templates = (byte[])templateData.Clone() };
            return BS_SUCCESS;
        }

        public static int BS_EnrollUserEx(int handle, IntPtr userHdr, byte[] templateData)
        {
            Device device;
            if (!devices.TryGetValue(handle, out device))
            {
                return BS_ERR_NOT_FOUND;
            }
            BSUserHdrEx hdr = (BSUserHdrEx)Marshal.PtrToStructure(userHdr, typeof(BSUserHdrEx));
            device.Users[hdr.ID] = new User { Header = hdr, NumOfFinger = hdr.numOfFinger, Templates = (byte[])templateData.Clone() };
            return BS_SUCCESS;
        }

        public static int BS_DeleteUser(int handle, UInt32 ID)
        {
            Device device;
            if (!devices.TryGetValue(handle, out device) || !device.Users.Remove(ID))
            {
                return BS_ERR_NOT_FOUND;
            }
            return BS_SUCCESS;
        }

        public static int BS_DeleteAllUser(int handle)
        {
            Device device;
            if (!devices.TryGetValue(handle, out device))
            {
                return BS_ERR_NOT_FOUND;
            }
            device.Users.Clear();
            return BS_SUCCESS;
        }

        public static int BS_AddTimeScheduleEx(int handle, IntPtr schedule)
        {
            Device device;
            if (!devices.TryGetValue(handle, out device))
            {
                return BS_ERR_NOT_FOUND;
            }
            BSTimeScheduleEx timeSchedule = (BSTimeScheduleEx)Marshal.PtrToStructure(schedule, typeof(BSTimeScheduleEx));
            device.Schedules[timeSchedule.scheduleID] = timeSchedule;
            return BS_SUCCESS;
        }

        public static int BS_DeleteTimeScheduleEx(int handle, int ID)
        {
            Device device;
            if (!devices.TryGetValue(handle, out device) || !device.Schedules.Remove(ID))
            {
                return BS_ERR_NOT_FOUND;
            }
            return BS_SUCCESS;
        }

        public static int BS_AddAccessGroupEx(int handle, IntPtr group)
        {
            Device device;
            if (!devices.TryGetValue(handle, out device))
            {
                return BS_ERR_NOT_FOUND;
            }
            BSAccessGroupEx accessGroup = (BSAccessGroupEx)Marshal.PtrToStructure(group, typeof(BSAccessGroupEx));
            device.AccessGroups[accessGroup.groupID] = accessGroup;
            return BS_SUCCESS;
        }

        public static int BS_DeleteAccessGroupEx(int handle, int groupID)
        {
            Device device;
            if (!devices.TryGetValue(handle, out device) || !device.AccessGroups.Remove(groupID))
            {
                return BS_ERR_NOT_FOUND;
            }
            return BS_SUCCESS;
        }

        /// <summary>
        /// Reads the card held to the device; BS_ERR_NOT_FOUND when none is held.
        /// </summary>
        public static int BS_ReadCardIDEx(int handle, ref UInt32 cardID, ref int customID)
        {
            Device device;
            if (!devices.TryGetValue(handle, out device) || device.Card == null)
            {
                return BS_ERR_NOT_FOUND;
            }
            cardID = device.Card.Value;
            customID = device.CardCustomID;
            return BS_SUCCESS;
        }

        /// <summary>
        /// Scans the finger placed on the device into templateData; BS_ERR_NOT_FOUND when none is placed.
        /// </summary>
        public static int BS_ScanTemplate(int handle, byte[] templateData)
        {
            Device device;
            if (!devices.TryGetValue(handle, out device) || device.Finger == null)
            {
                return BS_ERR_NOT_FOUND;
            }
            Array.Copy(device.Finger, templateData, Math.Min(device.Finger.Length, templateData.Length));
            return BS_SUCCESS;
        }

        public static int BS_Reset(int handle)
        {
            Device device;
            if (!devices.TryGetValue(handle, out device))
            {
                return BS_ERR_NOT_FOUND;
            }
            device.Resets++;
            return BS_SUCCESS;
        }
    }
}
