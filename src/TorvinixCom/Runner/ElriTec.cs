/*
 * Runs a server through the native BSSDK library that access-control devices connect to, and keeps
 * a table from each device's IP address to its current connection handle, device type and ID.
 * startService registers the callback delegates and then starts the server. From then on the SDK
 * calls ConnectedProc and RequestStartProc, which add or replace table entries, and
 * DisconnectedProc, which removes them; LogProc passes selected log events to subscribers of
 * OnLogEvent. The device operations look up the caller's IP through getHandle and, when no entry
 * exists, return false, "-1", an empty string, an empty table or null, depending on the method.
 * The cached m_Config* and m_SysInfo* structures are shared between ReadConfig, ReadSystemInfo and
 * SetConfigurations.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Timers;
using AccessUtils;

namespace ElriTec
{
    /// <summary>
    /// Each instance owns its own device table and cached configuration structures, but the
    /// callbacks registered with the SDK are process-wide, so a second started instance would
    /// re-register the handlers.
    /// </summary>
    public class ElriTec
    {
        /// <summary>
        /// Sets whether to use function based lock or not.
        /// </summary>
        private bool m_UseFunctionLock;
        /// <summary>
        /// Sets whether to use automatic response or not.<br />
        /// If TRUE, responses to events which need response are handled automatically by the SDK.<br />
        /// If FALSE, responses have to be sent explicitly.<br />
        /// </summary>
        private bool m_UseAutoResponse;
        /// <summary>
        /// Sets whether to process events synchronously or not.<br />
        /// If TRUE, events are processed one at a time. That is, subsequent event callback function will not be called before previous event processing is finished.<br />
        /// If FALSE, events are processed simultaneously in the order of arrival.<br />
        /// </summary>
        private bool m_UseLock;
        /// <summary>
        /// Size in bytes of a single scanned template.
        /// </summary>
        private const int TEMPLATE_SIZE = 384;
        /// <summary>
        /// Number of scans for each finger.
        /// </summary>
        private const int NUMBER_OF_SCANS = 2;

        /// <summary>
        /// Block IDs for BS_ReadConfig and BS_WriteConfig. The BEPLUS pair is used for the first
        /// group of device types and the BST pair for the station and touch group. The BIOLITE type
        /// uses the SDK's own CFG_ constants instead. FirmwareVersion always uses
        /// CONFIG_SYSTEM_INFO_BST, whatever the device type.
        /// </summary>
        private const int CONFIG_BEPLUS = 80;
        private const int CONFIG_SYSTEM_INFO_BEPLUS = 81;
        private const int CONFIG_IP_BST = 16;
        private const int CONFIG_SYSTEM_INFO_BST = 65;

        /// <summary>
        /// The delegates are kept in fields so they stay reachable while native code holds function
        /// pointers to them. If they were only locals, the garbage collector could reclaim them and
        /// a later callback would call freed memory.
        /// </summary>
        private BSSDK.BS_ConnectionProc fnCallbackConnected;
        private BSSDK.BS_DisconnectedProc fnCallbackDisconnected;
        private BSSDK.BS_RequestStartProc fnCallbackRequestStart;
        private BSSDK.BS_LogProc fnCallbackLog;
        private BSSDK.BS_ImageLogProc fnCallbackImageLog;
        private BSSDK.BS_RequestMatchingProc fnCallbackRequestMatching;
        private BSSDK.BS_RequestUserInfoProc fnCallbackRequestUserInfo;

        /// <summary>
        /// This event is raised directly, without a null check, from LogProc and UserVerify. A
        /// handler must therefore be attached before the server starts; otherwise the first
        /// matching log record throws NullReferenceException inside the SDK callback.
        /// </summary>
        public event LogEventHandler OnLogEvent;

        /// <summary>
        /// Listening port passed to BS_StartServerApp. ConnectedProc also passes it to
        /// BS_StartRequest for every device that connects.
        /// </summary>
        private int m_Port = 1471;
        /// <summary>
        /// Maximum number of connections passed to BS_StartServerApp.
        /// </summary>
        private int m_Connections = 128;
        /// <summary>
        /// SSL password given to BS_StartServerApp. It is read from the ELRITEC_SSL_PASSWORD
        /// environment variable once, when the instance is created, and the built-in literal is
        /// used only when that variable is unset.
        /// </summary>
        private string m_SslPassword = Environment.GetEnvironmentVariable("ELRITEC_SSL_PASSWORD") ?? "12345678";
        /// <summary>
        /// Name prefixes for records written to devices. SetGroupTZ and SetTZInfo append an
        /// underscore and the group or schedule number, so group 3 is named AccessGroup_3.
        /// </summary>
        private const string ACCESS_GROUP_NAME = "AccessGroup";
        private const string ACCESS_TZ_NAME = "AccessTZ";
        /// <summary>
        /// Keyed by IP address, so each address has at most one entry and a reconnect from the same
        /// address replaces the old handle. It is a concurrent dictionary because SDK callbacks and
        /// callers' threads read and write it, and with m_UseLock false the callbacks may overlap.
        /// </summary>
        private ConcurrentDictionary<string, DevicesValues> devicesConnected = new ConcurrentDictionary<string, DevicesValues>();
        /// <summary>
        /// Structures cached from the last ReadSystemInfo or ReadConfig on a device of the matching
        /// group. SetConfigurations changes only some fields of m_ConfigBEPlus, m_ConfigBLN or
        /// m_ConfigBST and writes the whole structure back. Any other fields therefore come from
        /// the last read, or keep their default values if nothing was read yet.
        /// </summary>
        private BSSDK.BESysInfoData m_SysInfoBEPlus;
        private BSSDK.BEConfigData m_ConfigBEPlus;
        private BSSDK.BESysInfoDataBLN m_SysInfoBLN;
        private BSSDK.BEConfigDataBLN m_ConfigBLN;
        private BSSDK.BSSysInfoConfig m_SysInfoBST;
        private BSSDK.BSIPConfig m_ConfigBST;
        /// <summary>
        /// Set to true only when BS_StartServerApp succeeds. It is cleared on a failed start and by
        /// stopService.
        /// </summary>
        public bool startServer = false;

        /// <summary>
        /// With these values the SDK answers events that need a reply by itself, does not take its
        /// per-function lock, and, through BS_SetSynchronousOperation(false) in startService, may
        /// run event callbacks at the same time.
        /// </summary>
        public ElriTec()
        {
            m_UseFunctionLock = false;
            m_UseAutoResponse = true;
            m_UseLock = false;
        }

        /// <summary>
        /// Forwards an event to OnLogEvent with the caller's sender unchanged. This gives derived
        /// classes a way to raise the event, which C# allows only inside the declaring class.
        /// </summary>
        protected void UserVerify(object sender, LogEventArgs events)
        {
            OnLogEvent(sender, events);
        }

        /// <summary>
        /// Each callback is registered before BS_StartServerApp, so connections accepted right
        /// after the server starts already find their handlers. Returns true and sets startServer
        /// only when the SDK reports BS_SUCCESS; any other code is logged and returned as false.
        /// </summary>
        public bool startService()
        {
            fnCallbackConnected = new BSSDK.BS_ConnectionProc(this.ConnectedProc);
            BSSDK.BS_SetConnectedCallback(this.fnCallbackConnected, m_UseFunctionLock, m_UseAutoResponse);
            fnCallbackDisconnected = new BSSDK.BS_DisconnectedProc(this.DisconnectedProc);
            BSSDK.BS_SetDisconnectedCallback(this.fnCallbackDisconnected, m_UseFunctionLock);
            fnCallbackRequestStart = new BSSDK.BS_RequestStartProc(this.RequestStartProc);
            BSSDK.BS_SetRequestStartedCallback(this.fnCallbackRequestStart, m_UseFunctionLock, m_UseAutoResponse);
            fnCallbackLog = new BSSDK.BS_LogProc(this.LogProc);
            BSSDK.BS_SetLogCallback(this.fnCallbackLog, m_UseFunctionLock, m_UseAutoResponse);
            fnCallbackImageLog = new BSSDK.BS_ImageLogProc(this.ImageLogProc);
            BSSDK.BS_SetImageLogCallback(this.fnCallbackImageLog, m_UseFunctionLock, m_UseAutoResponse);
            fnCallbackRequestUserInfo = new BSSDK.BS_RequestUserInfoProc(this.RequestUserInfoProc);
            BSSDK.BS_SetRequestUserInfoCallback(this.fnCallbackRequestUserInfo, m_UseFunctionLock);
            fnCallbackRequestMatching = new BSSDK.BS_RequestMatchingProc(this.RequestMatchingProc);
            BSSDK.BS_SetRequestMatchingCallback(this.fnCallbackRequestMatching, m_UseFunctionLock);

            // m_UseLock is passed straight through, so with the constructor's default of false the
            // SDK may deliver events on several threads at once.
            BSSDK.BS_SetSynchronousOperation(m_UseLock);

            LogMessage("Start service in port: " + m_Port);

            // The arguments are the port, the connection limit, the path of the OpenSSL
            // executable, the SSL password and the value 100, as given.
            int startAppResult = BSSDK.BS_StartServerApp(m_Port, m_Connections, "C:\\OpenSSL\\bin\\openssl.exe", m_SslPassword, 100);
            if (startAppResult == BSSDK.BS_SUCCESS)
            {
                LogMessage("Start service success");
                startServer = true;
                return true;
            }
            else
            {
                LogMessage("Start service error: " + startAppResult);
                startServer = false;
                return false;
            }
        }

        /// <summary>
        /// The flag is cleared before the SDK stops the server. devicesConnected is not cleared
        /// here; entries leave the table only through DisconnectedProc.
        /// </summary>
        public void stopService()
        {
            startServer = false;
            BSSDK.BS_StopServerApp();
        }

        /// <summary>
        /// Error-level log entry that carries the exception. The one-argument overload below logs
        /// at debug level.
        /// </summary>
        protected void LogMessage(string message, Exception ex)
        {
            AccessUtils.AccessUtils.Log.Error(message, ex);
        }

        protected void LogMessage(string message)
        {
            AccessUtils.AccessUtils.Log.Debug(message);
        }

        /// <summary>
        /// Stores the new handle, type and ID under the device's IP, replacing any earlier entry
        /// for the same address. It then asks the device to start its request cycle with
        /// BS_StartRequest on m_Port. The result of BS_StartRequest is not checked, and the
        /// callback always reports BS_SUCCESS to the SDK.
        /// </summary>
        public int ConnectedProc(
            int handle,
            UInt32 deviceID,
            int deviceType,
            int connectionType,
            int functionType,
            string ipAddress
            )
        {
            LogMessage("New device connected, ipAddress: " + ipAddress + ", deviceID: " + deviceID + ", deviceType: " + deviceType + ", handle: " + handle);

            // Assigning through the indexer overwrites an existing entry, so a device that
            // reconnects gets its new handle. TryAdd covers a first connection from that address.
            if (devicesConnected.ContainsKey(ipAddress))
            {
                devicesConnected[ipAddress] = new DevicesValues(handle, deviceType, deviceID);
            }
            else
            {
                devicesConnected.TryAdd(ipAddress, new DevicesValues(handle, deviceType, deviceID));
            }

            BSSDK.BS_StartRequest(handle, deviceType, m_Port);

            return BSSDK.BS_SUCCESS;
        }

        /// <summary>
        /// Removes the table entry only when the stored handle equals the handle being
        /// disconnected. If a device has already reconnected from the same IP with a new handle, a
        /// late disconnect of the old connection leaves the newer entry in place.
        /// </summary>
        public int DisconnectedProc(
            int handle,
            UInt32 deviceID,
            int deviceType,
            int connectionType,
            int functionType,
            string ipAddress
            )
        {
            LogMessage("Device disconnected, ipAddress: " + ipAddress + ", deviceID: " + deviceID + ", deviceType: " + deviceType + ", handle: " + handle);
            if (devicesConnected.ContainsKey(ipAddress))
            {
                if (devicesConnected[ipAddress].handle == handle)
                {
                    devicesConnected.TryRemove(ipAddress, out _);
                }
            }
            return BSSDK.BS_SUCCESS;
        }

        /// <summary>
        /// Refreshes the table entry in the same way as ConnectedProc, then sets the device clock.
        /// The value 99 is outside the -12..12 range that SetDeviceTime adjusts for, so the device
        /// receives the host's local wall-clock time unchanged.
        /// </summary>
        public int RequestStartProc(
            int handle,
            UInt32 deviceID,
            int deviceType,
            int connectionType,
            int functionType,
            string ipAddress
            )
        {
            LogMessage("Request start proc, ipAddress: " + ipAddress + ", deviceID: " + deviceID + ", deviceType: " + deviceType + ", handle: " + handle);

            if (devicesConnected.ContainsKey(ipAddress))
            {
                devicesConnected[ipAddress] = new DevicesValues(handle, deviceType, deviceID);
            }
            else
            {
                devicesConnected.TryAdd(ipAddress, new DevicesValues(handle, deviceType, deviceID));
            }
            SetDeviceTime(ipAddress, 99);
            return BSSDK.BS_SUCCESS;
        }

        /// <summary>
        /// Called by the SDK with a pointer to a single log record. The station and touch types
        /// send the extended BSLogRecordEx layout; every other type sends BSLogRecord. The device
        /// IP is recovered from the handle and type through getIp, which yields "-1" if no table
        /// entry matches. eventTime is read as seconds since 1970-01-01 and becomes a DateTime with
        /// unspecified Kind. The callback reports BS_SUCCESS whether or not an event was raised.
        /// </summary>
        public int LogProc(
            int handle,
            UInt32 deviceID,
            int deviceType,
            int connectionType,
            IntPtr data
            )
        {
            switch (deviceType)
            {
                case BSSDK.BS_DEVICE_TYPE_XSTATION:
                case BSSDK.BS_DEVICE_TYPE_XSTATION_2:
                case BSSDK.BS_DEVICE_TYPE_XTOUCH:
                case BSSDK.BS_DEVICE_TYPE_XTOUCH_NAVIGATOR:
                    {
                        BSSDK.BSLogRecordEx log = (BSSDK.BSLogRecordEx)Marshal.PtrToStructure(data, typeof(BSSDK.BSLogRecordEx));
                        string ip = getIp(new DevicesValues(handle, deviceType, deviceID));
                        DateTime origin = new DateTime(1970, 1, 1);
                        DateTime logTime = origin.AddSeconds(log.eventTime);

                        // For the extended record, only event type 55 is forwarded, and the user
                        // ID is not checked here.
                        if (log.eventType == 55)
                        {
                            OnLogEvent(this, new LogEventArgs(deviceID, ip, Convert.ToInt32(log.userID), log.eventType, logTime, log.tnaEvent));
                        }
                    }
                    break;
                default:
                    {
                        BSSDK.BSLogRecord log = (BSSDK.BSLogRecord)Marshal.PtrToStructure(data, typeof(BSSDK.BSLogRecord));
                        string ip = getIp(new DevicesValues(handle, deviceType, deviceID));
                        DateTime origin = new DateTime(1970, 1, 1);
                        DateTime logTime = origin.AddSeconds(log.eventTime);

                        // For the standard record, an event is both logged and forwarded only when
                        // userID is positive and the event type is one of the listed codes.
                        // Records with user ID 0, and all other types, are dropped silently.
                        if (log.userID > 0 && ((log.eventType == 55) || (log.eventType == 109) || (log.eventType == 99) || (log.eventType == 39) || (log.eventType == 110) || (log.eventType == 98) || (log.eventType == 120)))
                        {
                            LogMessage("Log event " + log.eventType + ": ip: " + ip + ", userID: " + log.userID + ", eventType: " + log.eventType + ", eventTime: " + logTime.ToString("yyyy-MM-dd HH:mm:ss") + ", tnaEvent:" + log.tnaEvent + ", subEvent:" + log.subEvent);

                            OnLogEvent(this, new LogEventArgs(deviceID, ip, Convert.ToInt32(log.userID), log.eventType, logTime, log.tnaEvent));
                        }
                    }
                    break;
            }

            return BSSDK.BS_SUCCESS;
        }

        /// <summary>
        /// Handles image log records only for the station and touch types; other types are
        /// acknowledged without any action. The dataLen bytes at data start with a BSImageLogHdr,
        /// followed by hdr.imageSize bytes of image. These bytes are written to c:\temp\ as
        /// deviceID_eventType_eventTime.jpg.
        /// </summary>
        public int ImageLogProc(
            int handle,
            UInt32 deviceID,
            int deviceType,
            int connectionType,
            IntPtr data,
            int dataLen
            )
        {
            LogMessage("Image Log proc, deviceID: " + deviceID + ", deviceType: " + deviceType + ", handle: " + handle);

            switch (deviceType)
            {
                case BSSDK.BS_DEVICE_TYPE_XSTATION:
                case BSSDK.BS_DEVICE_TYPE_XSTATION_2:
                case BSSDK.BS_DEVICE_TYPE_XTOUCH:
                case BSSDK.BS_DEVICE_TYPE_XTOUCH_NAVIGATOR:
                    {
                        try
                        {
                            // The whole record is first copied into managed memory. The header and
                            // image are then cut from this buffer by offset, the image starting
                            // right after Marshal.SizeOf(BSImageLogHdr) bytes.
                            byte[] buff = new byte[dataLen];

                            Marshal.Copy(data, buff, 0, dataLen);

                            IntPtr hdrPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BSImageLogHdr)));
                            Marshal.Copy(buff, 0, hdrPtr, Marshal.SizeOf(typeof(BSSDK.BSImageLogHdr)));
                            BSSDK.BSImageLogHdr hdr = (BSSDK.BSImageLogHdr)Marshal.PtrToStructure(hdrPtr, typeof(BSSDK.BSImageLogHdr));

                            IntPtr imagePtr = Marshal.AllocHGlobal((int)hdr.imageSize);
                            Marshal.Copy(buff, Marshal.SizeOf(typeof(BSSDK.BSImageLogHdr)), imagePtr, (int)hdr.imageSize);

                            String fileName = @"c:\temp\";
                            fileName += hdr.deviceID.ToString() + "_" + hdr.eventType.ToString() + "_" + hdr.eventTime.ToString() + ".jpg";

                            // FileMode.CreateNew throws IOException if the file already exists. A
                            // second image with the same device, event type and event time is
                            // therefore not written; the catch below swallows that exception and
                            // the callback still reports success.
                            FileStream fileStream = new FileStream(fileName, FileMode.CreateNew, FileAccess.Write, FileShare.None);
                            byte[] imageData = new byte[hdr.imageSize];
                            Marshal.Copy(imagePtr, imageData, 0, (int)hdr.imageSize);
                            fileStream.Write(imageData, 0, (int)hdr.imageSize);
                            fileStream.Close();

                            Marshal.FreeHGlobal(hdrPtr);
                            Marshal.FreeHGlobal(imagePtr);
                        }
                        catch (IOException ex)
                        {
                            ex.ToString();
                        }
                    }
                    break;
            }

            return BSSDK.BS_SUCCESS;
        }


        /// <summary>
        /// Only logs the request and returns BS_SUCCESS. The userHdr buffer supplied by the SDK is
        /// not filled.
        /// </summary>
        public int RequestUserInfoProc(
            int handle,
            UInt32 deviceID,
            int deviceType,
            int connectionType,
            int idType,
            UInt32 ID,
            UInt32 customID,
            IntPtr userHdr
            )
        {
            LogMessage("RequestUserInfoProc, deviceID: " + deviceID + ", deviceType: " + deviceType + ", handle: " + handle);
            return BSSDK.BS_SUCCESS;
        }



        /// <summary>
        /// Only logs the request and returns BS_SUCCESS. No template is compared, and isDuress is
        /// left as the SDK passed it.
        /// </summary>
        public int RequestMatchingProc(
            int handle,
            UInt32 deviceID,
            int deviceType,
            int connectionType,
            int matchingType,
            UInt32 ID,
            IntPtr templateData,
            IntPtr userHdr,
            ref int isDuress
            )
        {
            LogMessage("RequestMatchingProc, deviceID: " + deviceID + ", deviceType: " + deviceType + ", handle: " + handle);
            return BSSDK.BS_SUCCESS;
        }

        /// <summary>
        /// True while the device table has an entry for this IP, meaning a connect or request-start
        /// callback has arrived and no matching disconnect has removed it.
        /// </summary>
        public bool checkConnect(string ip)
        {
            if (devicesConnected.ContainsKey(ip))
            {
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Returns the stored entry, or the sentinel (-1, -1, 0). The operations below test handle
        /// == -1 (and some also deviceType == -1) to detect that the device is not connected.
        /// </summary>
        public DevicesValues getHandle(string ip)
        {
            if (devicesConnected.ContainsKey(ip))
            {
                return devicesConnected[ip];
            }
            else return new DevicesValues(-1, -1, 0);
        }

        /// <summary>
        /// Reverse lookup by linear scan over the device table. It matches handle and device type
        /// but not device ID, and returns the first matching key, or "-1" when nothing matches. The
        /// cost grows with the number of connected devices, and it runs once for every log record
        /// in LogProc.
        /// </summary>
        public String getIp(DevicesValues values)
        {
            foreach (KeyValuePair<string, DevicesValues> entry in devicesConnected)
            {
                string ipAddress = entry.Key;
                DevicesValues deviceValues = entry.Value;
                if (deviceValues.handle == values.handle && deviceValues.deviceType == values.deviceType)
                {
                    return ipAddress;
                }
            }
            return "-1";
        }

        /// <summary>
        /// Deletes the device's log through BS_DeleteLog with 0 as its second argument, as given.
        /// The number of deleted records is written into numOfDeletedLog but is not returned.
        /// Returns true only on BS_SUCCESS; exceptions are logged and reported as false.
        /// </summary>
        public bool ClearLog(string ip)
        {
            try
            {
                DevicesValues values = getHandle(ip);
                int handle = values.handle;

                if (handle == -1)
                {
                    return false;
                }

                int numOfDeletedLog = 0;
                int nResult = BSSDK.BS_DeleteLog(
                    handle,
                    0,
                    ref numOfDeletedLog
                    );

                if (nResult != BSSDK.BS_SUCCESS)
                {
                    LogMessage("Error BS_DeleteLog, result: " + nResult);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                LogMessage("Error clear log, ip: " + ip, ex);
                return false;
            }
        }

        /// <summary>
        /// Deletes the log first and then all users, stopping at the first failure. If
        /// BS_DeleteAllUser fails, the log has already been erased and the method still returns
        /// false.
        /// </summary>
        public bool ClearAllData(string ip)
        {
            try
            {
                DevicesValues values = getHandle(ip);
                int handle = values.handle;

                if (handle == -1)
                {
                    return false;
                }

                int numOfDeletedLog = 0;
                int nResult = BSSDK.BS_DeleteLog(
                    handle,
                    0,
                    ref numOfDeletedLog
                    );

                if (nResult != BSSDK.BS_SUCCESS)
                {
                    LogMessage("Error BS_DeleteLog, result: " + nResult);
                    return false;
                }

                nResult = BSSDK.BS_DeleteAllUser(
                    handle
                    );

                if (nResult != BSSDK.BS_SUCCESS)
                {
                    LogMessage("Error BS_DeleteAllUser, result: " + nResult);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                LogMessage("Error ClearAllData, ip:" + ip, ex);
                return false;
            }
        }

        /// <summary>
        /// Sends the device a clock value in seconds since 1970 counted from local wall-clock time,
        /// not UTC. For timeZoneGMT between -12 and 12, the host time is shifted by the difference
        /// between that offset and the host's base offset. Example: with a host base offset of +1
        /// and timeZoneGMT 3, two hours are added. Values outside that range send the host time
        /// unchanged.
        /// </summary>
        public bool SetDeviceTime(string ip, int timeZoneGMT)
        {
            try
            {
                DevicesValues values = getHandle(ip);
                int handle = values.handle;

                if (handle == -1)
                {
                    return false;
                }

                // Subtracting the ticks of 1970-01-01 from DateTime.Now and dividing by
                // TicksPerSecond gives whole seconds. The result is cast to int, so it fits only
                // up to Int32.MaxValue seconds after 1970.
                int timeValue = (int)((DateTime.Now.Ticks - new DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerSecond);
                if (timeZoneGMT > 12 || timeZoneGMT < -12)
                {
                    timeValue = (int)((DateTime.Now.Ticks - new DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerSecond);
                }
                else
                {
                    TimeZoneInfo localZone = TimeZoneInfo.Local;

                    // BaseUtcOffset excludes daylight saving, and only its Hours component is used
                    // below. A +5:30 zone therefore counts as +5, and during summer time the shift
                    // is based on the standard offset.
                    TimeSpan offSetTimeZone = localZone.BaseUtcOffset;

                    // Rebuilding the date from its parts drops the milliseconds, so the value sent
                    // is truncated to the second.
                    DateTime systemDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);

                    DateTime systemDateFixed = systemDate.AddHours(timeZoneGMT - offSetTimeZone.Hours);

                    timeValue = (int)((systemDateFixed.Ticks - new DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerSecond);
                }
                int nResult = BSSDK.BS_SetTime(
                    handle,
                    timeValue
                    );

                if (nResult != BSSDK.BS_SUCCESS)
                {
                    LogMessage("Error BS_SetTime, result: " + nResult);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                LogMessage("Error SetDeviceTime, ip: " + ip, ex);
                return false;
            }
        }

        /// <summary>
        /// Enrolls or overwrites a user on the device. The first group of device types uses a
        /// BEUserHdr with BS_EnrollUserBEPlus, and the BIOSTATION type uses a BSUserHdrEx with
        /// BS_EnrollUserEx. For the station and touch types nothing is sent, and nResult keeps its
        /// initial -1, which goes through the same BS_SUCCESS check as an SDK result. Any
        /// exception, including an index or length error caused by a short template or name array,
        /// is logged and returned as false.
        /// </summary>
        public bool PerformSetUserInfo(
            string ip,
            int enrollNumber,
            string name,
            int password,
            bool enabled,
            int privilege,
            uint RFIDCardnumber,
            int numberOfFingers,
            byte[] templates,
            int cardCustomID,
            int scheduleGroup
            )
        {
            try
            {
                DevicesValues values = getHandle(ip);
                int handle = values.handle;
                int deviceType = values.deviceType;

                if (handle == -1 || deviceType == -1)
                {
                    return false;
                }
                int nResult = -1;
                int checksum = 0;

                // At most NUMBER_OF_SCANS fingers are sent, so a request for 3 fingers is reduced
                // to 2. This matches the two-element fingerChecksum array of the BEUserHdr.
                if (numberOfFingers > NUMBER_OF_SCANS)
                {
                    numberOfFingers = NUMBER_OF_SCANS;
                }

                // An empty template array is replaced by zero bytes for one finger block (384 × 2
                // = 768 bytes). Only an empty array is replaced; a null array throws and is
                // reported as false.
                if (templates.Length == 0)
                {
                    templates = new byte[TEMPLATE_SIZE * NUMBER_OF_SCANS];
                }

                switch (deviceType)
                {
                    case BSSDK.BS_DEVICE_TYPE_BIOENTRY_PLUS:
                    case BSSDK.BS_DEVICE_TYPE_XPASS:
                    case BSSDK.BS_DEVICE_TYPE_XPASS_SLIM:
                    case BSSDK.BS_DEVICE_TYPE_XPASS2:
                    case BSSDK.BS_DEVICE_TYPE_BIOLITE:
                    case BSSDK.BS_DEVICE_TYPE_XPASS_LITE:
                        {
                            BSSDK.BEUserHdr userHdr = new BSSDK.BEUserHdr
                            {
                                fingerChecksum = new ushort[2],
                                isDuress = new byte[2],
                                numOfFinger = (ushort)numberOfFingers,
                            };
                            // Each finger occupies a 768-byte block made of its two 384-byte
                            // scans, the same layout StartEnroll produces. The checksum is the
                            // byte sum of the block, cut to 16 bits. Example: finger 1 sums bytes
                            // 768 to 1535. If the array is shorter than numberOfFingers × 768
                            // bytes, the loop throws IndexOutOfRangeException.
                            for (int i = 0; i < numberOfFingers; i++)
                            {
                                checksum = 0;
                                for (int j = i * TEMPLATE_SIZE * NUMBER_OF_SCANS; j < (i + 1) * TEMPLATE_SIZE * NUMBER_OF_SCANS; j++)
                                {
                                    checksum += templates[j];
                                }
                                userHdr.fingerChecksum[i] = (ushort)checksum;
                            }

                            try
                            {
                                // The numeric password is stored as its decimal text in a 17-byte
                                // field padded with zeros. Example: 1234 becomes the bytes of
                                // "1234" followed by 13 zero bytes.
                                userHdr.password = new byte[17];
                                byte[] passwordArray = Encoding.Default.GetBytes(password.ToString());
                                Buffer.BlockCopy(passwordArray, 0, userHdr.password, 0, passwordArray.Length);
                            }
                            catch (Exception exception)
                            {
                                LogMessage("Error converting password!", exception);
                                userHdr.password = new byte[0];
                            }
                            userHdr.userID = (uint)enrollNumber;
                            LogMessage("Privilege: " + privilege);
                            userHdr.adminLevel = (ushort)privilege;
                            userHdr.securityLevel = 260;
                            userHdr.cardFlag = 1;
                            userHdr.isDuress = new byte[2];
                            userHdr.opMode = 0;
                            try
                            {
                                userHdr.cardID = RFIDCardnumber;
                            }
                            catch (Exception)
                            {
                                userHdr.cardID = 0;
                            }
                            userHdr.cardCustomID = 0;
                            try
                            {
                                // Convert.ToByte throws OverflowException for values outside 0 to
                                // 255. In that case this branch stores 1, while the BIOSTATION
                                // branch below stores 0.
                                userHdr.cardCustomID = Convert.ToByte(cardCustomID);
                            }
                            catch (Exception exception)
                            {
                                LogMessage("Error converting cardCustomID!", exception);
                                userHdr.cardCustomID = 1;
                            }

                            userHdr.cardVersion = 19;
                            userHdr.disabled = 0;
                            userHdr.dualMode = 0;
                            // 4294967040 is 0xFFFFFF00, so adding scheduleGroup fills the low
                            // byte. Example: scheduleGroup 5 gives 0xFFFFFF05. Values above 255
                            // carry into the higher bytes. SetUserGroup builds the mask the same
                            // way.
                            userHdr.accessGroupMask = 4294967040;
                            userHdr.accessGroupMask += (uint)scheduleGroup; //AccessGroup

                            // The header is copied into unmanaged memory for the native call and
                            // freed right after it. The templates array is passed directly.
                            IntPtr hdrPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BEUserHdr)));
                            Marshal.StructureToPtr(userHdr, hdrPtr, true);
                            nResult = BSSDK.BS_EnrollUserBEPlus(
                                handle,
                                hdrPtr,
                                templates
                                );
                            Marshal.FreeHGlobal(hdrPtr);
                        }
                        break;
                    case BSSDK.BS_DEVICE_TYPE_BIOSTATION:
                        {
                            // The BIOSTATION header has five checksum slots and fixed-size name,
                            // department and password buffers, but numberOfFingers has already
                            // been limited to 2 above.
                            BSSDK.BSUserHdrEx userHdrEx = new BSSDK.BSUserHdrEx
                            {
                                checksum = new ushort[5],
                                name = new byte[33],
                                department = new byte[33],
                                password = new byte[17],
                                authLimitCount = 0,
                                timedAntiPassback = 0,
                                disabled = 0,
                                numOfFinger = (ushort)numberOfFingers,
                            };


                            for (int i = 0; i < numberOfFingers; i++)
                            {
                                checksum = 0;
                                for (int j = i * TEMPLATE_SIZE * NUMBER_OF_SCANS; j < (i + 1) * TEMPLATE_SIZE * NUMBER_OF_SCANS; j++)
                                {
                                    checksum += templates[j];
                                }
                                userHdrEx.checksum[i] = (ushort)checksum;
                            }

                            // The name is copied as ASCII into a 33-byte buffer. A name longer
                            // than 33 bytes makes BlockCopy throw, and a null name throws as well;
                            // both make the method return false. The first branch does not send
                            // the name at all.
                            byte[] nameBytes = Encoding.ASCII.GetBytes(name);
                            Buffer.BlockCopy(nameBytes, 0, userHdrEx.name, 0, nameBytes.Length);
                            userHdrEx.password = new byte[17];
                            byte[] passwordBytes = Encoding.ASCII.GetBytes(password.ToString());
                            Buffer.BlockCopy(passwordBytes, 0, userHdrEx.password, 0, passwordBytes.Length);
                            userHdrEx.ID = (uint)enrollNumber;
                            // Privilege 0 maps to adminLevel 241, and privileges 1, 2, 3 and 14
                            // map to 240. Any other value leaves adminLevel at its default of 0.
                            if (privilege == 0)
                            {
                                userHdrEx.adminLevel = 241;
                            }
                            else if (privilege == 1 || privilege == 2 || privilege == 3 || privilege == 14)
                            {
                                userHdrEx.adminLevel = 240;
                            }
                            userHdrEx.securityLevel = 260;
                            userHdrEx.bypassCard = 0;
                            userHdrEx.duressMask = 0;
                            userHdrEx.authMode = 0;
                            try
                            {
                                userHdrEx.cardID = RFIDCardnumber;
                            }
                            catch (Exception)
                            {
                                userHdrEx.cardID = 0;
                            }
                            try
                            {
                                userHdrEx.customID = Convert.ToByte(cardCustomID);
                            }
                            catch (Exception)
                            {
                                userHdrEx.customID = 0;
                            }
                            userHdrEx.version = 19;
                            try
                            {
                                userHdrEx.accessGroupMask = 4294967040;
                                userHdrEx.accessGroupMask += (uint)scheduleGroup; //AccessGroup
                            }
                            catch (Exception)
                            {
                                userHdrEx.accessGroupMask = 0xffffffff;
                            }
                            IntPtr hdrPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BSUserHdrEx)));
                            Marshal.StructureToPtr(userHdrEx, hdrPtr, true);
                            nResult = BSSDK.BS_EnrollUserEx(handle, hdrPtr, templates);
                            Marshal.FreeHGlobal(hdrPtr);

                            break;
                        }
                    case BSSDK.BS_DEVICE_TYPE_XSTATION:
                    case BSSDK.BS_DEVICE_TYPE_XSTATION_2:
                        {
                            break;
                        }
                    case BSSDK.BS_DEVICE_TYPE_XTOUCH:
                    case BSSDK.BS_DEVICE_TYPE_XTOUCH_NAVIGATOR:
                        {
                            break;
                        }
                }
                // A single check covers every branch, so the log text reads the same whichever
                // enroll function was called.
                if (nResult != BSSDK.BS_SUCCESS)
                {
                    LogMessage("Error BS_EnrollUserBEPlus, result: " + nResult);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                LogMessage("Error PerformSetUserInfo, ip: " + ip, ex);
                return false;
            }
        }

        /// <summary>
        /// Returns one row per user stored on the device; only the first group of device types is
        /// read, and other types give an empty table. An empty table also results when the device
        /// is absent or an SDK call fails; null is returned only when an exception escapes the
        /// outer try. With getFingerPrints true, the device is queried again for each user to fetch
        /// that user's templates.
        /// </summary>
        public DataTable BuildAllUserInfoTable(string ip, bool getFingerPrints)
        {
            try
            {
                DataTable dataTableUserInformation = AccessUtils.AccessUtils.GenerateUserInformationTable();
                DataTable dataTableFingerPrints = new DataTable();
                DevicesValues values = getHandle(ip);
                int handle = values.handle;
                int deviceType = values.deviceType;
                if (handle == -1 || deviceType == -1)
                {
                    return dataTableUserInformation;
                }
                int nResult = -1;

                switch (deviceType)
                {
                    case BSSDK.BS_DEVICE_TYPE_BIOENTRY_PLUS:
                    case BSSDK.BS_DEVICE_TYPE_XPASS:
                    case BSSDK.BS_DEVICE_TYPE_XPASS_SLIM:
                    case BSSDK.BS_DEVICE_TYPE_XPASS2:
                    case BSSDK.BS_DEVICE_TYPE_BIOLITE:
                    case BSSDK.BS_DEVICE_TYPE_XPASS_LITE:
                        {
                            int numUser = 0;
                            int numTemplate = 0;
                            // The first call only reports how many users exist. That count sizes
                            // both the managed array and the unmanaged buffer for the header-list
                            // call below.
                            nResult = BSSDK.BS_GetUserDBInfo(
                                handle,
                                ref numUser,
                                ref numTemplate
                                );

                            if (nResult != BSSDK.BS_SUCCESS)
                            {
                                LogMessage("Error BS_GetUserDBInfo, result: " + nResult);
                                return dataTableUserInformation;
                            }

                            LogMessage("Error BS_GetUserDBInfo, numUser: " + numUser + ", numTemplate: " + numTemplate);
                            BSSDK.BEUserHdr[] uHdr = new BSSDK.BEUserHdr[numUser];

                            IntPtr pUserHdr = Marshal.AllocHGlobal(numUser * Marshal.SizeOf(typeof(BSSDK.BEUserHdr)));
                            // BS_GetAllUserInfoBEPlus writes the headers back to back into the
                            // buffer and updates numUser. BS_ERR_NOT_FOUND is accepted like
                            // success, so a device with no users gives an empty table.
                            nResult = BSSDK.BS_GetAllUserInfoBEPlus(
                                handle,
                                pUserHdr,
                                ref numUser
                                );

                            if (nResult != BSSDK.BS_SUCCESS && nResult != BSSDK.BS_ERR_NOT_FOUND)
                            {
                                Marshal.FreeHGlobal(pUserHdr);
                                LogMessage("Error BS_GetAllUserInfoBEPlus, result: " + nResult);
                                return dataTableUserInformation;
                            }

                            try
                            {
                                for (int i = 0; i < numUser; i++)
                                {
                                    // Header i is read at offset i × Marshal.SizeOf(BEUserHdr)
                                    // from the start of the buffer.
                                    uHdr[i] = (BSSDK.BEUserHdr)Marshal.PtrToStructure(new IntPtr(pUserHdr.ToInt64() + i * Marshal.SizeOf(typeof(BSSDK.BEUserHdr))), typeof(BSSDK.BEUserHdr));
                                    if (getFingerPrints)
                                    {
                                        // GetUserTemplates returns null when the SDK read fails.
                                        // The Copy call in the row below then throws, and the
                                        // inner catch ends the loop, so only the users added
                                        // before that point are returned. With getFingerPrints
                                        // false, every row gets a copy of the same empty table.
                                        dataTableFingerPrints = GetUserTemplates(handle, deviceType, uHdr[i].userID, uHdr[i].numOfFinger);
                                    }

                                    int privilege = 0;
                                    // Reverse of the mapping in PerformSetUserInfo: adminLevel 241
                                    // becomes privilege 0, 240 becomes 1, and any other level is
                                    // reported as 0.
                                    if (uHdr[i].adminLevel == 241)
                                    {
                                        privilege = 0;
                                    }
                                    else if (uHdr[i].adminLevel == 240)
                                    {
                                        privilege = 1;
                                    }

                                    int customCardID = 1;
                                    try
                                    {
                                        customCardID = Convert.ToInt32(uHdr[i].cardCustomID);
                                    }
                                    catch
                                    {
                                        customCardID = 1;
                                    }

                                    // The 17-byte password field is decoded as UTF-8 and its zero
                                    // padding removed, so "1234" padded with zeros reads back as
                                    // "1234".
                                    string password = Encoding.UTF8.GetString(uHdr[i].password);
                                    password = password.Replace("\0", String.Empty);

                                    // The second value is an empty string because the BEUserHdr
                                    // carries no name. The enabled value is the negation of the
                                    // header's disabled flag.
                                    dataTableUserInformation.Rows.Add(new object[] { uHdr[i].userID, "", password, privilege, (!Convert.ToBoolean(uHdr[i].disabled)), uHdr[i].cardID.ToString(), dataTableFingerPrints.Copy(), true, customCardID, new DataTable() });
                                }
                            }
                            catch (Exception exception)
                            {
                                LogMessage("BuildAllUserInfoTable error: " + exception.Message, exception);
                            }
                            Marshal.FreeHGlobal(pUserHdr);
                            break;
                        }
                    case BSSDK.BS_DEVICE_TYPE_BIOSTATION:
                        {
                            break;
                        }
                    case BSSDK.BS_DEVICE_TYPE_XSTATION:
                    case BSSDK.BS_DEVICE_TYPE_XSTATION_2:
                        {
                            break;
                        }
                    case BSSDK.BS_DEVICE_TYPE_XTOUCH:
                    case BSSDK.BS_DEVICE_TYPE_XTOUCH_NAVIGATOR:
                        {
                            break;
                        }
                }

                return dataTableUserInformation;
            }
            catch (Exception ex)
            {
                LogMessage("Error BuildAllUserInfoTable, ip: " + ip, ex);
                return null;
            }
        }

        /// <summary>
        /// Reads one user's header and templates and returns one row per finger: the finger index,
        /// an empty string, the block length 768 and the block's bytes. The buffer is sized for
        /// numberOfFingers blocks, so a header reporting 2 fingers gives 1536 bytes. Returns null
        /// when BS_GetUserBEPlus fails, and an empty table for the other device types.
        /// </summary>
        private DataTable GetUserTemplates(int handle, int deviceType, uint ID, ushort numberOfFingers)
        {
            int nResult = -1;
            DataTable dtTable = AccessUtils.AccessUtils.GenerateFingerTable();

            byte[] tmpls = new byte[TEMPLATE_SIZE * NUMBER_OF_SCANS * numberOfFingers];
            byte[] template = new byte[TEMPLATE_SIZE * NUMBER_OF_SCANS];

            switch (deviceType)
            {
                case BSSDK.BS_DEVICE_TYPE_BIOENTRY_PLUS:
                case BSSDK.BS_DEVICE_TYPE_XPASS:
                case BSSDK.BS_DEVICE_TYPE_XPASS_SLIM:
                case BSSDK.BS_DEVICE_TYPE_XPASS2:
                case BSSDK.BS_DEVICE_TYPE_BIOLITE:
                case BSSDK.BS_DEVICE_TYPE_XPASS_LITE:
                    {
                        IntPtr pUserHdr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BEUserHdr)));
                        nResult = BSSDK.BS_GetUserBEPlus(
                            handle,
                            ID,
                            pUserHdr,
                            tmpls
                            );
                        if (nResult != BSSDK.BS_SUCCESS)
                        {
                            Marshal.FreeHGlobal(pUserHdr);
                            LogMessage("Error BS_GetUserBEPlus, result: " + nResult);
                            return null;
                        }


                        for (int i = 0; i < numberOfFingers; i++)
                        {
                            Buffer.BlockCopy(tmpls, i * TEMPLATE_SIZE * NUMBER_OF_SCANS, template, 0, TEMPLATE_SIZE * NUMBER_OF_SCANS);
                            // template is reused on every iteration, so each row stores a clone.
                            // Without Clone, every row would point to the last finger's bytes.
                            dtTable.Rows.Add(new object[] { i, string.Empty, TEMPLATE_SIZE * NUMBER_OF_SCANS, template.Clone() });
                        }
                        Marshal.FreeHGlobal(pUserHdr);
                        break;
                    }
                case BSSDK.BS_DEVICE_TYPE_BIOSTATION:
                    {
                        break;
                    }
                case BSSDK.BS_DEVICE_TYPE_XSTATION:
                case BSSDK.BS_DEVICE_TYPE_XSTATION_2:
                    {
                        break;
                    }
                case BSSDK.BS_DEVICE_TYPE_XTOUCH:
                case BSSDK.BS_DEVICE_TYPE_XTOUCH_NAVIGATOR:
                    {
                        break;
                    }
            }

            return dtTable;
        }

        /// <summary>
        /// Read information of a user from the device.
        /// </summary>
        /// <param name="ip">Device's IP address.</param>
        /// <param name="ID">ID of the user.</param>
        /// <returns>A user information table; empty if the device is not connected or an error occurs.</returns>
        public DataTable ReadUser(string ip, uint ID)
        {
            // The finger table is filled below from the header's numOfFinger, and a copy of it is
            // placed in the user row.
            DataTable dataTableUserInformation = AccessUtils.AccessUtils.GenerateUserInformationTable();
            DataTable fingerTable = AccessUtils.AccessUtils.GenerateFingerTable();

            DevicesValues values = getHandle(ip);
            int handle = values.handle;
            int deviceType = values.deviceType;

            if (handle == -1 || deviceType == -1)
            {
                return dataTableUserInformation;
            }

            switch (deviceType)
            {
                case BSSDK.BS_DEVICE_TYPE_BIOENTRY_PLUS:
                case BSSDK.BS_DEVICE_TYPE_XPASS:
                case BSSDK.BS_DEVICE_TYPE_XPASS_SLIM:
                case BSSDK.BS_DEVICE_TYPE_XPASS2:
                case BSSDK.BS_DEVICE_TYPE_BIOLITE:
                case BSSDK.BS_DEVICE_TYPE_XPASS_LITE:
                    {
                        // Room for five 768-byte finger blocks (3840 bytes), since the finger
                        // count is known only after the header is read.
                        byte[] templates = new byte[TEMPLATE_SIZE * NUMBER_OF_SCANS * 5];
                        IntPtr pUserHdr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BEUserHdr)));
                        int nResult = BSSDK.BS_GetUserBEPlus(
                            handle,
                            ID,
                            pUserHdr,
                            templates
                            );
                        if (nResult != BSSDK.BS_SUCCESS)
                        {
                            Marshal.FreeHGlobal(pUserHdr);
                            LogMessage("Error BS_GetUserBEPlus, result: " + nResult);
                            return dataTableUserInformation;
                        }

                        BSSDK.BEUserHdr uHdr = (BSSDK.BEUserHdr)Marshal.PtrToStructure(pUserHdr, typeof(BSSDK.BEUserHdr));
                        Marshal.FreeHGlobal(pUserHdr);

                        byte[] template = new byte[TEMPLATE_SIZE * NUMBER_OF_SCANS];

                        // The loop count comes from the returned header, and each 768-byte block
                        // becomes one row, cloned for the same reason as in GetUserTemplates.
                        for (int i = 0; i < uHdr.numOfFinger; i++)
                        {
                            Buffer.BlockCopy(templates, i * TEMPLATE_SIZE * NUMBER_OF_SCANS, template, 0, TEMPLATE_SIZE * NUMBER_OF_SCANS);
                            fingerTable.Rows.Add(new object[] { i, string.Empty, TEMPLATE_SIZE * NUMBER_OF_SCANS, template.Clone() });
                        }

                        int customCardID = 1;
                        try
                        {
                            customCardID = Convert.ToInt32(uHdr.cardCustomID);
                        }
                        catch
                        {
                            customCardID = 1;
                        }

                        // Unlike BuildAllUserInfoTable, this row stores the device's raw
                        // adminLevel rather than the mapped privilege, reports the user as enabled
                        // without checking the disabled flag, leaves the password empty, and has
                        // one more trailing empty table.
                        dataTableUserInformation.Rows.Add(new object[] { uHdr.userID, "", "", (int)uHdr.adminLevel, true, uHdr.cardID.ToString(), fingerTable.Copy(), true, customCardID, new DataTable(), new DataTable() });

                        break;
                    }
                case BSSDK.BS_DEVICE_TYPE_BIOSTATION:
                    {
                        break;
                    }
                case BSSDK.BS_DEVICE_TYPE_XSTATION:
                case BSSDK.BS_DEVICE_TYPE_XSTATION_2:
                    {
                        break;
                    }
                case BSSDK.BS_DEVICE_TYPE_XTOUCH:
                case BSSDK.BS_DEVICE_TYPE_XTOUCH_NAVIGATOR:
                    {
                        break;
                    }
            }

            return dataTableUserInformation;
        }
        /// <summary>
        /// Reads the system-info block with the BST layout and ID for every device type and decodes
        /// firmwareVer as ASCII. The fixed-size byte array is decoded whole, so any zero padding
        /// stays in the returned string as '\0' characters. Returns an empty string when the device
        /// is absent, the read fails or an exception occurs.
        /// </summary>
        public string FirmwareVersion(string ip)
        {
            try
            {
                String sVersion = String.Empty;
                DevicesValues values = getHandle(ip);
                if (values.handle == -1)
                {
                    return sVersion;
                }
                Int32 configlength = 0;

                IntPtr pSysInfoConfigPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BSSysInfoConfig)));
                int nResult = BSSDK.BS_ReadConfig(values.handle, CONFIG_SYSTEM_INFO_BST, ref configlength, pSysInfoConfigPtr);
                if (nResult != BSSDK.BS_SUCCESS)
                {
                    LogMessage("Torvinix BS_ReadConfig result: " + nResult);
                    Marshal.FreeHGlobal(pSysInfoConfigPtr);
                    return sVersion;
                }

                BSSDK.BSSysInfoConfig sSysInfoConfig = (BSSDK.BSSysInfoConfig)Marshal.PtrToStructure(pSysInfoConfigPtr, typeof(BSSDK.BSSysInfoConfig));
                Marshal.FreeHGlobal(pSysInfoConfigPtr);
                sVersion = System.Text.Encoding.ASCII.GetString(sSysInfoConfig.firmwareVer);
                return sVersion;
            }
            catch (Exception ex)
            {
                LogMessage("Error FirmwareVersion, ip: " + ip, ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads all log records from the device.
        /// </summary>
        /// <param name="ip">Device's IP address.</param>
        /// <param name="addHoursInDaylightSavings">Hours added to records that fall in daylight saving time.</param>
        /// <returns>A table of the matching log records; null if an exception occurs.</returns>
        public DataTable GetGeneralLogData(string ip, int addHoursInDaylightSavings)
        {
            // Reads the whole log in batches into one unmanaged buffer sized from BS_GetLogCount,
            // then keeps the records with a positive user ID, a valid time and one of the listed
            // event types. The table is empty when the device is absent or an SDK call fails, and
            // null is returned only when an exception is caught.
            try
            {
                int count = 0;
                int logNumber = 0;
                int numOfLog = 0;
                DataTable logInformation = AccessUtils.AccessUtils.GenerateGeneralLogTable();

                DevicesValues values = getHandle(ip);
                int handle = values.handle;

                if (handle == -1)
                {
                    return logInformation;
                }

                int nResult = BSSDK.BS_GetLogCount(
                    handle,
                    ref count
                    );
                if (nResult != BSSDK.BS_SUCCESS)
                {
                    LogMessage("Error BS_GetLogCount, result: " + nResult);
                    return logInformation;
                }

                IntPtr plogRecord = Marshal.AllocHGlobal(count * Marshal.SizeOf(typeof(BSSDK.BSLogRecord)));
                int maximumCount = 0;
                // The batch size is 0x8000 records for BIOSTATION and 0x2000 for every other type.
                // A batch of exactly that size means more records may follow.
                if (values.deviceType == BSSDK.BS_DEVICE_TYPE_BIOSTATION) maximumCount = 0x8000; else maximumCount = 0x2000;
                do
                {
                    // Each batch is written right after the records already read. The first call
                    // uses BS_ReadLog, and later calls continue with BS_ReadNextLog.
                    IntPtr logptr = new IntPtr(plogRecord.ToInt64() + logNumber * Marshal.SizeOf(typeof(BSSDK.BSLogRecord)));

                    if (logNumber == 0)//Read first from 0 LastID.
                    {
                        nResult = BSSDK.BS_ReadLog(
                            handle,
                            0,
                            0,
                            ref numOfLog,
                            logptr
                            );
                    }
                    else
                    {
                        nResult = BSSDK.BS_ReadNextLog(
                            handle,
                            0,
                            0,
                            ref numOfLog,
                            logptr
                            );
                    }
                    if (nResult != BSSDK.BS_SUCCESS)
                    {
                        LogMessage("Error BS_ReadLog or BS_ReadNextLog: " + nResult);
                        Marshal.FreeHGlobal(plogRecord);
                        return logInformation;
                    }
                    // Example: with 20000 records on a device limited to 0x2000 per batch, the
                    // batches are 8192, 8192 and 3616. The third is shorter than the limit, so the
                    // loop stops with logNumber 20000.
                    logNumber += numOfLog;
                }
                while (numOfLog == maximumCount);

                for (int i = 0; i < logNumber; i++)
                {
                    BSSDK.BSLogRecord log = (BSSDK.BSLogRecord)Marshal.PtrToStructure(new IntPtr(plogRecord.ToInt64() + i * Marshal.SizeOf(typeof(BSSDK.BSLogRecord))), typeof(BSSDK.BSLogRecord));
                    // User ID 0 and values from Int32.MaxValue upward are skipped.
                    if (log.userID > 0 && log.userID < Int32.MaxValue)
                    {
                        DateTime origin = new DateTime(1970, 1, 1);
                        DateTime logTime = origin.AddSeconds(log.eventTime);
                        // When addHoursInDaylightSavings is non-zero and the host's local zone
                        // considers the record time to fall in daylight saving time, that many
                        // hours are added. A value of 0 turns the adjustment off.
                        if (addHoursInDaylightSavings != 0 && TimeZoneInfo.Local.IsDaylightSavingTime(logTime))
                        {
                            logTime = logTime.AddHours(addHoursInDaylightSavings);
                        }
                        if (log.eventTime != -1)
                        {
                            if ((log.eventType == 55) || (log.eventType == 39) || (log.eventType == 109) || (log.eventType == 99) || (log.eventType == 110) || (log.eventType == 98) || log.eventType == 120)
                            {

                                // Each row holds the user ID as text, three zeros, the adjusted
                                // time, "-1" and tnaEvent as an int.
                                logInformation.Rows.Add(new object[] { log.userID.ToString(), 0, 0, 0, logTime, "-1", Convert.ToInt32(log.tnaEvent) });
                            }
                        }
                    }
                }
                Marshal.FreeHGlobal(plogRecord);
                return logInformation;
            }
            catch (Exception ex)
            {
                LogMessage("Error GetGeneralLogData, ip: " + ip, ex);
                return null;
            }
        }

        /// <summary>
        /// With a positive delay, this opens through BS_DoorControl(handle, 2, true) and starts a
        /// timer that sends the closing call after delay seconds. Example: delay 3 gives a 3000 ms
        /// timer. A delay of 0 or less returns true without contacting the device. doorNumber is
        /// not passed to the SDK; both calls use the value 2 as given.
        /// </summary>
        public bool UnlockDoor(string ip, int delay, int doorNumber)
        {

            DevicesValues values = getHandle(ip);
            int handle = values.handle;

            if (handle == -1)
            {
                return false;
            }

            if (delay > 0)
            {
                System.Timers.Timer delayTime = new System.Timers.Timer(delay * 1000);
                // The handle is captured when the door is opened. If the device reconnects with a
                // new handle before the timer fires, the closing call still goes to the old
                // handle.
                delayTime.Elapsed += new ElapsedEventHandler(delegate (object sender, ElapsedEventArgs e) { delayTime_Elapsed(sender, e, handle); });
                try
                {
                    int nResult = BSSDK.BS_DoorControl(handle, 2, true);
                    if (nResult != BSSDK.BS_SUCCESS)
                    {
                        LogMessage("Error BS_RelayControlEx or BS_ReadNextLog: " + nResult);
                        return false;
                    }
                    delayTime.Start();
                    return true;
                }
                catch (Exception ex)
                {
                    LogMessage("Error UnlockDoor, ip: " + ip, ex);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// System.Timers.Timer repeats by default, so it is stopped on its first tick to make it
        /// fire once. A failed close is only logged, since no caller is waiting for the result.
        /// </summary>
        private void delayTime_Elapsed(object sender, ElapsedEventArgs e, int handleTimer)
        {
            System.Timers.Timer delayTime = (System.Timers.Timer)sender;
            delayTime.Stop();
            if (handleTimer != -1)
            {
                int nResult = BSSDK.BS_DoorControl(handleTimer, 2, false);
                if (nResult != BSSDK.BS_SUCCESS)
                {
                    LogMessage("Error BS_RelayControlEx or BS_ReadNextLog: " + nResult);
                }
            }
        }

        /// <summary>
        /// Replaces time schedule timeZoneNumber on the device. The old schedule is deleted first,
        /// and the result of that delete is overwritten without being checked. The weekTimeZone
        /// keys must be DayOfWeek values and the values DayScheduleBlockCollection objects; other
        /// types throw InvalidCastException and the method returns false. After the schedule is
        /// added, an access group with the same number is created that holds just this schedule.
        /// SetGroupTZ's result is not checked, and true is returned.
        /// </summary>
        public bool SetTZInfo(string ip, int timeZoneNumber, Hashtable weekTimeZone, uint serialNumber)
        {
            try
            {
                DevicesValues values = getHandle(ip);
                int handle = values.handle;

                if (handle == -1)
                {
                    return false;
                }

                int nResult = BSSDK.BS_DeleteTimeScheduleEx(handle, timeZoneNumber);
                BSSDK.BSTimeScheduleEx sTimeScheduleEx = new BSSDK.BSTimeScheduleEx
                {
                    name = new byte[32],
                    holiday = new int[2],
                    timeCode = new BSSDK.BSTimeCodeEx[9],
                    reserved = new int[2]
                };
                // The structure has 9 time codes of 5 elements each, and every nested array is
                // allocated before marshalling. Time codes that no day key fills stay zero.
                for (int i = 0; i < 9; i++)
                {
                    sTimeScheduleEx.timeCode[i].codeElement = new BSSDK.BSTimeCodeElemEx[5];
                }
                sTimeScheduleEx.scheduleID = timeZoneNumber;
                byte[] nameBytes = Encoding.Default.GetBytes(ACCESS_TZ_NAME + "_" + timeZoneNumber);
                Buffer.BlockCopy(nameBytes, 0, sTimeScheduleEx.name, 0, nameBytes.Length);
                AccessUtils.DayScheduleBlock item = new AccessUtils.DayScheduleBlock();
                int key = -1;
                foreach (DayOfWeek day in weekTimeZone.Keys)
                {
                    // DayOfWeek cast to int gives Sunday 0 through Saturday 6, and that number is
                    // the time-code index.
                    key = (int)day;
                    AccessUtils.DayScheduleBlockCollection dayBlocks = (AccessUtils.DayScheduleBlockCollection)weekTimeZone[day];

                    // A day with more than five blocks would overrun its five elements. It throws,
                    // which the catch reports as false.
                    if (dayBlocks.Count > 5)
                    {
                        throw new Exception();
                    }
                    for (int i = 0; i < dayBlocks.Count; i++)
                    {
                        item = dayBlocks[i];
                        // Times are stored as minutes after midnight. Example: 08:30 gives 8 × 60
                        // + 30 = 510.
                        sTimeScheduleEx.timeCode[key].codeElement[i].startTime = (ushort)((item.StartHour.Hour * 60) + item.StartHour.Minute);
                        sTimeScheduleEx.timeCode[key].codeElement[i].endTime = (ushort)((item.StopHour.Hour * 60) + item.StopHour.Minute);
                    }
                }
                IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BSTimeScheduleEx)));
                Marshal.StructureToPtr(sTimeScheduleEx, ptr, true);
                nResult = BSSDK.BS_AddTimeScheduleEx(handle, ptr);
                Marshal.FreeHGlobal(ptr);

                if (nResult != BSSDK.BS_SUCCESS)
                {
                    LogMessage("Error BS_AddTimeScheduleEx: " + nResult);
                    return false;
                }
                ArrayList newTimeZone = new ArrayList();
                newTimeZone.Add(timeZoneNumber);
                SetGroupTZ(ip, timeZoneNumber, newTimeZone, serialNumber);
                return true;
            }
            catch (Exception ex)
            {
                LogMessage("Error SetTZInfo, ip: " + ip, ex);
                return false;
            }
        }

        /// <summary>
        /// Replaces access group groupId on the device with a single reader and up to 32 schedule
        /// IDs. The old group is deleted first without checking the result. The elements of
        /// timeZoneIds must be boxed ints, because they are unboxed with an (int) cast.
        /// </summary>
        public bool SetGroupTZ(string ip, int groupId, ArrayList timeZoneIds, uint serialNumber)
        {

            try
            {
                DevicesValues values = getHandle(ip);
                int handle = values.handle;

                if (handle == -1)
                {
                    return false;
                }

                int nResult = BSSDK.BS_DeleteAccessGroupEx(handle, groupId);

                if (timeZoneIds.Count > 32)
                {
                    throw new Exception();
                }

                BSSDK.BSAccessGroupEx sAccessGroupEx = new BSSDK.BSAccessGroupEx
                {
                    name = new Byte[32],
                    readerID = new uint[32],
                    scheduleID = new int[32],
                    reserved = new int[2],
                };

                sAccessGroupEx.groupID = groupId;
                // The name is encoded as UTF-16, 2 bytes per character, into a 32-byte field.
                // "AccessGroup_" plus a 4-digit number is 16 characters, exactly 32 bytes. A
                // 5-digit groupId needs 34 bytes, so BlockCopy throws and the method returns
                // false. SetTZInfo encodes its schedule names with Encoding.Default instead.
                byte[] nameBytes = Encoding.Unicode.GetBytes(ACCESS_GROUP_NAME + "_" + groupId);

                Buffer.BlockCopy(nameBytes, 0, sAccessGroupEx.name, 0, nameBytes.Length);
                sAccessGroupEx.numOfReader = 1;
                // The reader ID comes from the device table entry when it is non-zero; otherwise
                // the caller's serialNumber is used.
                if (values.serialNumber != 0)
                {
                    sAccessGroupEx.readerID[0] = values.serialNumber;
                }
                else
                {
                    sAccessGroupEx.readerID[0] = serialNumber;
                }
                for (int i = 0; i < timeZoneIds.Count; i++)
                {
                    sAccessGroupEx.scheduleID[i] = (int)timeZoneIds[i];
                }
                IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BSAccessGroupEx)));
                Marshal.StructureToPtr(sAccessGroupEx, ptr, true);
                nResult = BSSDK.BS_AddAccessGroupEx(handle, ptr);
                Marshal.FreeHGlobal(ptr);

                if (nResult != BSSDK.BS_SUCCESS)
                {
                    LogMessage("Error BS_AddAccessGroupEx: " + nResult);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                LogMessage("Error SetGroupTZ, ip: " + ip, ex);
                return false;
            }
        }
        /// <summary>
        /// Changes a user's access group by reading the user and writing them back: the header and
        /// up to five finger blocks are read, accessGroupMask is rebuilt as 0xFFFFFF00 plus group,
        /// and the user is re-enrolled with the same templates. Only the first group of device
        /// types is handled. The other types return true without contacting the device.
        /// </summary>
        public bool SetUserGroup(string ip, int enrollNumber, string idGroup, int group)
        {
            try
            {
                DevicesValues values = getHandle(ip);
                int handle = values.handle;
                int deviceType = values.deviceType;

                if (handle == -1 || deviceType == -1)
                {
                    return false;
                }

                switch (deviceType)
                {
                    case BSSDK.BS_DEVICE_TYPE_BIOENTRY_PLUS:
                    case BSSDK.BS_DEVICE_TYPE_XPASS:
                    case BSSDK.BS_DEVICE_TYPE_XPASS_SLIM:
                    case BSSDK.BS_DEVICE_TYPE_XPASS2:
                    case BSSDK.BS_DEVICE_TYPE_BIOLITE:
                    case BSSDK.BS_DEVICE_TYPE_XPASS_LITE:
                        {
                            // The buffer holds up to five 768-byte blocks, and the same array is
                            // passed back to BS_EnrollUserBEPlus, so the re-enrolled user keeps
                            // the fingerprints that were read.
                            byte[] templates = new byte[TEMPLATE_SIZE * NUMBER_OF_SCANS * 5];
                            IntPtr pUserHdr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BEUserHdr)));
                            int nResult = BSSDK.BS_GetUserBEPlus(
                                handle,
                                (UInt32)enrollNumber,
                                pUserHdr,
                                templates
                                );
                            if (nResult != BSSDK.BS_SUCCESS)
                            {
                                Marshal.FreeHGlobal(pUserHdr);
                                LogMessage("Error BS_GetUserBEPlus: " + nResult);
                                return false;
                            }

                            BSSDK.BEUserHdr uHdr = (BSSDK.BEUserHdr)Marshal.PtrToStructure(pUserHdr, typeof(BSSDK.BEUserHdr));
                            uHdr.accessGroupMask = 4294967040;
                            uHdr.accessGroupMask += (uint)group; //AccessGroup

                            Marshal.FreeHGlobal(pUserHdr);

                            IntPtr hdrPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BEUserHdr)));
                            Marshal.StructureToPtr(uHdr, hdrPtr, true);
                            
                            nResult = BSSDK.BS_EnrollUserBEPlus(
                                handle,
                                hdrPtr,
                                templates
                                );
                            Marshal.FreeHGlobal(hdrPtr);

                            if (nResult != BSSDK.BS_SUCCESS)
                            {
                                LogMessage("Error BS_EnrollUserBEPlus: " + nResult);
                                return false;
                            }

                            break;
                        }
                    case BSSDK.BS_DEVICE_TYPE_BIOSTATION:
                        {
                            break;
                        }
                    case BSSDK.BS_DEVICE_TYPE_XSTATION:
                    case BSSDK.BS_DEVICE_TYPE_XSTATION_2:
                        {
                            break;
                        }
                    case BSSDK.BS_DEVICE_TYPE_XTOUCH:
                    case BSSDK.BS_DEVICE_TYPE_XTOUCH_NAVIGATOR:
                        {
                            break;
                        }
                }

                return true;
            }
            catch (Exception ex)
            {
                LogMessage("Error SetGroupTZ, ip: " + ip, ex);
                return false;
            }

        }
        /// <summary>
        /// Returns the card ID and custom ID read from the device, joined by a semicolon (for
        /// example "123456;1"). Returns "-1" when the device is absent, the read fails or an
        /// exception occurs.
        /// </summary>
        public string ReadCard(string ip)
        {
            try
            {
                DevicesValues values = getHandle(ip);
                int handle = values.handle;

                if (handle == -1)
                {
                    return "-1";
                }
                uint cardID = 0;
                int customCardID = 0;
                int nResult = BSSDK.BS_ReadCardIDEx(handle, ref cardID, ref customCardID);

                if (nResult != BSSDK.BS_SUCCESS)
                {
                    LogMessage("Error BS_EnrollUserBEPlus: " + nResult);
                    return "-1";
                }
                return cardID + ";" + customCardID;
            }
            catch (Exception ex)
            {
                LogMessage("Error SetGroupTZ, ip: " + ip, ex);
                return "-1";
            }

        }
        /// <summary>
        /// Deletes a single user. BS_ERR_NOT_FOUND counts as success, so deleting a user who is not
        /// on the device returns true. There is no try block here: a negative enroll number makes
        /// Convert.ToUInt32 throw OverflowException, which reaches the caller.
        /// </summary>
        public bool DeleteEnrollData(string ip, int dwEnrollnumber, int dwBackupNumber)
        {
            DevicesValues values = getHandle(ip);
            int handle = values.handle;

            if (handle == -1)
            {
                return false;
            }

            int nResult = BSSDK.BS_DeleteUser(
                handle,
                System.Convert.ToUInt32(dwEnrollnumber)
                );

            if (nResult != BSSDK.BS_SUCCESS && nResult != BSSDK.BS_ERR_NOT_FOUND)
            {
                LogMessage("Error BS_EnrollUserBEPlus: " + nResult);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Takes NUMBER_OF_SCANS live scans from the device, each 384 bytes, and places them one
        /// after another: scan 0 at offset 0 and scan 1 at offset 384. The 768-byte result is one
        /// finger block in the layout PerformSetUserInfo checksums. Returns null if any scan fails,
        /// the device is absent or an exception occurs.
        /// </summary>
        public byte[] StartEnroll(string ip, int userId, int fingerID)
        {
            try
            {
                DevicesValues values = getHandle(ip);
                int handle = values.handle;

                if (handle == -1)
                {
                    return null;
                }

                byte[] tmpTemplate = new byte[TEMPLATE_SIZE];
                byte[] templates = new byte[TEMPLATE_SIZE * NUMBER_OF_SCANS];
                int nResult = 0;
                for (int i = 0; i < NUMBER_OF_SCANS; i++)
                {
                    // tmpTemplate is reused for each scan, so its bytes are copied into templates
                    // before the next scan overwrites them.
                    nResult = BSSDK.BS_ScanTemplate(handle, tmpTemplate);
                    if (nResult != BSSDK.BS_SUCCESS)
                    {
                        LogMessage("Torvinix BioEntry, read fingerprint error, result: " + nResult);
                        return null;
                    }
                    Buffer.BlockCopy(tmpTemplate, 0, templates, i * TEMPLATE_SIZE, TEMPLATE_SIZE);
                }

                return templates;
            }
            catch (Exception ex)
            {
                LogMessage("Error StartEnroll, ip: " + ip, ex);
                return null;
            }
        }

        /// <summary>
        /// Resets the device through BS_Reset. The device is expected to drop its connection, and
        /// DisconnectedProc then removes its table entry.
        /// </summary>
        public bool Restart(string ip)
        {
            try
            {
                DevicesValues values = getHandle(ip);
                int handle = values.handle;

                if (handle == -1)
                {
                    return false;
                }

                int nResult = BSSDK.BS_Reset(handle);

                if (nResult != BSSDK.BS_SUCCESS)
                {
                    LogMessage("Torvinix BS_Reset result: " + nResult);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                LogMessage("Error StartEnroll, ip: " + ip, ex);
                return false;
            }
        }

        /// <summary>
        /// Returns "ID;MAC;firmware", or an empty string when the device is absent, the read fails
        /// or the type is not listed. The parsed structure is also kept in the matching m_SysInfo*
        /// field. Unlike the user operations, BIOLITE has its own branch with the
        /// CFG_SYSTEM_INFO_BLN block, and only that branch sets configlength to the structure size
        /// before reading.
        /// </summary>
        public string ReadSystemInfo(string ip)
        {
            DevicesValues values = getHandle(ip);
            int handle = values.handle;
            int deviceType = values.deviceType;

            if (handle == -1)
            {
                return "";
            }

            Int32 configlength = 0;
            switch (deviceType)
            {
                case BSSDK.BS_DEVICE_TYPE_BIOENTRY_PLUS:
                case BSSDK.BS_DEVICE_TYPE_XPASS:
                case BSSDK.BS_DEVICE_TYPE_XPASS_SLIM:
                case BSSDK.BS_DEVICE_TYPE_XPASS2:
                case BSSDK.BS_DEVICE_TYPE_XPASS_LITE:
                    {
                        IntPtr pDataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(m_SysInfoBEPlus));

                        int nResult = BSSDK.BS_ReadConfig(handle, CONFIG_SYSTEM_INFO_BEPLUS, ref configlength, pDataPtr);
                        if (nResult != BSSDK.BS_SUCCESS)
                        {
                            LogMessage("Torvinix BS_ReadConfig result: " + nResult);
                            Marshal.FreeHGlobal(pDataPtr);
                            return "";
                        }
                        m_SysInfoBEPlus = (BSSDK.BESysInfoData)Marshal.PtrToStructure(pDataPtr, typeof(BSSDK.BESysInfoData));
                        Marshal.FreeHGlobal(pDataPtr);

                        string returnValue = "";

                        returnValue += m_SysInfoBEPlus.ID.ToString() + ";";

                        int i = 0;
                        // The first MAC_ADDR_SIZE − 1 bytes are printed as two hex digits each,
                        // followed by a colon. The last byte is printed outside the loop and
                        // followed by a semicolon, so there is no trailing colon.
                        for (i = 0; i < BSSDK.MAC_ADDR_SIZE - 1; i++)
                        {
                            returnValue += m_SysInfoBEPlus.macAddr[i].ToString("X2") + ":";
                        }
                        returnValue += m_SysInfoBEPlus.macAddr[i].ToString("X2") + ";";
                        returnValue += System.Text.Encoding.ASCII.GetString(m_SysInfoBEPlus.firmwareVer);


                        return returnValue;
                    }

                case BSSDK.BS_DEVICE_TYPE_BIOLITE:
                    {

                        IntPtr pDataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(m_SysInfoBLN));

                        configlength = Marshal.SizeOf(m_SysInfoBLN);
                        int nResult = BSSDK.BS_ReadConfig(handle, BSSDK.CFG_SYSTEM_INFO_BLN, ref configlength, pDataPtr);
                        if (nResult != BSSDK.BS_SUCCESS)
                        {
                            LogMessage("Torvinix BS_ReadConfig result: " + nResult);
                            Marshal.FreeHGlobal(pDataPtr);
                            return "";
                        }
                        m_SysInfoBLN = (BSSDK.BESysInfoDataBLN)Marshal.PtrToStructure(pDataPtr, typeof(BSSDK.BESysInfoDataBLN));
                        Marshal.FreeHGlobal(pDataPtr);

                        string returnValue = "";
                        returnValue += String.Format("{0}", m_SysInfoBLN.ID) + ";";

                        int i = 0;
                        for (i = 0; i < BSSDK.MAC_ADDR_SIZE - 1; i++)
                        {
                            returnValue += m_SysInfoBLN.macAddr[i].ToString("X2") + ":";
                        }
                        returnValue += m_SysInfoBLN.macAddr[i].ToString("X2") + ";";
                        returnValue += System.Text.Encoding.ASCII.GetString(m_SysInfoBLN.firmwareVer);


                        return returnValue;
                    }

                case BSSDK.BS_DEVICE_TYPE_BIOSTATION:
                case BSSDK.BS_DEVICE_TYPE_XSTATION:
                case BSSDK.BS_DEVICE_TYPE_XSTATION_2:
                case BSSDK.BS_DEVICE_TYPE_XTOUCH:
                case BSSDK.BS_DEVICE_TYPE_XTOUCH_NAVIGATOR:
                    {
                        IntPtr pDataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(m_SysInfoBST));

                        int nResult = BSSDK.BS_ReadConfig(handle, CONFIG_SYSTEM_INFO_BST, ref configlength, pDataPtr);

                        if (nResult != BSSDK.BS_SUCCESS)
                        {
                            LogMessage("Torvinix BS_ReadConfig result: " + nResult);
                            Marshal.FreeHGlobal(pDataPtr);
                            return "";
                        }
                        m_SysInfoBST = (BSSDK.BSSysInfoConfig)Marshal.PtrToStructure(pDataPtr, typeof(BSSDK.BSSysInfoConfig));
                        Marshal.FreeHGlobal(pDataPtr);

                        string returnValue = "";
                        returnValue += String.Format("{0}", m_SysInfoBST.ID) + ";";
                        // For the station and touch types the MAC address is stored as text, so it
                        // is decoded as ASCII instead of being formatted byte by byte. Any zero
                        // padding stays in the string.
                        returnValue += System.Text.Encoding.ASCII.GetString(m_SysInfoBST.macAddr) + ";";
                        returnValue += System.Text.Encoding.ASCII.GetString(m_SysInfoBST.firmwareVer);

                        return returnValue;
                    }
            }
            return "";
        }

        /// <summary>
        /// Reads the device's network configuration into the matching m_Config* field and returns
        /// its values joined by semicolons. The first group and BIOLITE give eight values, with the
        /// addresses shown as raw UInt32 numbers. The station and touch group gives nine, with the
        /// addresses as ASCII text followed by port and serverPort. Reading first matters for
        /// SetConfigurations, which writes these cached structures back.
        /// </summary>
        public string ReadConfig(string ip)
        {
            DevicesValues values = getHandle(ip);
            int handle = values.handle;
            int deviceType = values.deviceType;

            if (handle == -1)
            {
                return "";
            }
            Int32 configlength = 0;

            switch (deviceType)
            {
                case BSSDK.BS_DEVICE_TYPE_BIOENTRY_PLUS:
                case BSSDK.BS_DEVICE_TYPE_XPASS:
                case BSSDK.BS_DEVICE_TYPE_XPASS_SLIM:
                case BSSDK.BS_DEVICE_TYPE_XPASS2:
                case BSSDK.BS_DEVICE_TYPE_XPASS_LITE:
                    {
                        IntPtr pDataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(m_ConfigBEPlus));

                        int nResult = BSSDK.BS_ReadConfig(handle, CONFIG_BEPLUS, ref configlength, pDataPtr);
                        if (nResult != BSSDK.BS_SUCCESS)
                        {
                            LogMessage("Torvinix BS_ReadConfig result: " + nResult);
                            Marshal.FreeHGlobal(pDataPtr);
                            return "";
                        }
                        m_ConfigBEPlus = (BSSDK.BEConfigData)Marshal.PtrToStructure(pDataPtr, typeof(BSSDK.BEConfigData));
                        Marshal.FreeHGlobal(pDataPtr);

                        string returnValue = "";
                        returnValue += m_ConfigBEPlus.useDHCP.ToString() + ";";
                        returnValue += m_ConfigBEPlus.useServer.ToString() + ";";
                        returnValue += m_ConfigBEPlus.synchTime.ToString() + ";";
                        returnValue += m_ConfigBEPlus.ipAddr.ToString() + ";";
                        returnValue += m_ConfigBEPlus.gateway.ToString() + ";";
                        returnValue += m_ConfigBEPlus.subnetMask.ToString() + ";";
                        returnValue += m_ConfigBEPlus.serverIpAddr.ToString() + ";";
                        returnValue += m_ConfigBEPlus.port.ToString();

                        return returnValue;
                    }

                case BSSDK.BS_DEVICE_TYPE_BIOLITE:
                    {
                        IntPtr pDataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(m_ConfigBLN));
                        configlength = Marshal.SizeOf(m_ConfigBLN);
                        int nResult = BSSDK.BS_ReadConfig(handle, BSSDK.CFG_IP_BLN, ref configlength, pDataPtr);
                        if (nResult != BSSDK.BS_SUCCESS)
                        {
                            LogMessage("Torvinix BS_ReadConfig result: " + nResult);
                            Marshal.FreeHGlobal(pDataPtr);
                            return "";
                        }
                        m_ConfigBLN = (BSSDK.BEConfigDataBLN)Marshal.PtrToStructure(pDataPtr, typeof(BSSDK.BEConfigDataBLN));
                        Marshal.FreeHGlobal(pDataPtr);

                        string returnValue = "";
                        returnValue += m_ConfigBLN.useDHCP.ToString() + ";";
                        returnValue += m_ConfigBLN.useServer.ToString() + ";";
                        returnValue += m_ConfigBLN.synchTime.ToString() + ";";
                        returnValue += m_ConfigBLN.ipAddr.ToString() + ";";
                        returnValue += m_ConfigBLN.gateway.ToString() + ";";
                        returnValue += m_ConfigBLN.subnetMask.ToString() + ";";
                        returnValue += m_ConfigBLN.serverIpAddr.ToString() + ";";
                        returnValue += m_ConfigBLN.port.ToString();

                        return returnValue;
                    }

                case BSSDK.BS_DEVICE_TYPE_BIOSTATION:
                case BSSDK.BS_DEVICE_TYPE_XSTATION:
                case BSSDK.BS_DEVICE_TYPE_XSTATION_2:
                case BSSDK.BS_DEVICE_TYPE_XTOUCH:
                case BSSDK.BS_DEVICE_TYPE_XTOUCH_NAVIGATOR:
                    {
                        IntPtr pDataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(m_ConfigBST));

                        int nResult = BSSDK.BS_ReadConfig(handle, CONFIG_IP_BST, ref configlength, pDataPtr);

                        if (nResult != BSSDK.BS_SUCCESS)
                        {
                            LogMessage("Torvinix BS_ReadConfig result: " + nResult);
                            Marshal.FreeHGlobal(pDataPtr);
                            return "";
                        }
                        m_ConfigBST = (BSSDK.BSIPConfig)Marshal.PtrToStructure(pDataPtr, typeof(BSSDK.BSIPConfig));
                        Marshal.FreeHGlobal(pDataPtr);

                        string returnValue = "";
                        returnValue += m_ConfigBST.useDHCP.ToString() + ";";
                        returnValue += m_ConfigBST.useServer.ToString() + ";";
                        returnValue += m_ConfigBST.syncTimeWithServer.ToString() + ";";
                        returnValue += System.Text.Encoding.ASCII.GetString(m_ConfigBST.ipAddr) + ";";
                        returnValue += System.Text.Encoding.ASCII.GetString(m_ConfigBST.gateway) + ";";
                        returnValue += System.Text.Encoding.ASCII.GetString(m_ConfigBST.subnetMask) + ";";
                        returnValue += System.Text.Encoding.ASCII.GetString(m_ConfigBST.serverIP) + ";";
                        returnValue += m_ConfigBST.port.ToString() + ";";
                        returnValue += m_ConfigBST.serverPort.ToString();

                        return returnValue;
                    }
            }
            return "";
        }

        /// <summary>
        /// Updates DHCP, server use, time sync, the four addresses and one port in the cached
        /// structure for the device's group, then writes the whole structure with BS_WriteConfig. A
        /// malformed address or port throws FormatException, which is logged and returned as false,
        /// as is any SDK failure.
        /// </summary>
        public bool SetConfigurations(string ip, bool dhcp, bool useServer, bool syncTime, string ipAddress, string gateway, string subnetMask, string serverIP, string port)
        {
            try
            {
                DevicesValues values = getHandle(ip);
                int handle = values.handle;
                int deviceType = values.deviceType;

                if (handle == -1)
                {
                    return false;
                }
                int configlength = 0;
                switch (deviceType)
                {
                    case BSSDK.BS_DEVICE_TYPE_BIOENTRY_PLUS:
                    case BSSDK.BS_DEVICE_TYPE_XPASS:
                    case BSSDK.BS_DEVICE_TYPE_XPASS_SLIM:
                    case BSSDK.BS_DEVICE_TYPE_XPASS2:
                    case BSSDK.BS_DEVICE_TYPE_XPASS_LITE:
                        {
                            m_ConfigBEPlus.useDHCP = dhcp;
                            m_ConfigBEPlus.useServer = useServer;
                            m_ConfigBEPlus.synchTime = syncTime;

                            IPAddress myIp = IPAddress.Parse(ipAddress);
                            m_ConfigBEPlus.ipAddr = (UInt32)myIp.Address;

                            myIp = IPAddress.Parse(gateway);
                            m_ConfigBEPlus.gateway = (UInt32)myIp.Address;

                            myIp = IPAddress.Parse(subnetMask);
                            m_ConfigBEPlus.subnetMask = (UInt32)myIp.Address;

                            myIp = IPAddress.Parse(serverIP);
                            m_ConfigBEPlus.serverIpAddr = (UInt32)myIp.Address;

                            m_ConfigBEPlus.port = int.Parse(port);

                            configlength = Marshal.SizeOf(m_ConfigBEPlus);
                            IntPtr pDataPtr = Marshal.AllocHGlobal(configlength);
                            Marshal.StructureToPtr(m_ConfigBEPlus, pDataPtr, true);
                            int nResult = BSSDK.BS_WriteConfig(handle, CONFIG_BEPLUS, configlength, pDataPtr);
                            Marshal.FreeHGlobal(pDataPtr);

                            if (nResult != BSSDK.BS_SUCCESS)
                            {
                                LogMessage("Cannot write the configuration");
                                return false;
                            }
                        }

                        break;

                    case BSSDK.BS_DEVICE_TYPE_BIOLITE:
                        {
                            m_ConfigBLN.useDHCP = dhcp;
                            m_ConfigBLN.useServer = useServer;
                            m_ConfigBLN.synchTime = syncTime;
                            IPAddress myIp = IPAddress.Parse(ipAddress);
                            m_ConfigBLN.ipAddr = (UInt32)myIp.Address;
                            myIp = IPAddress.Parse(gateway);
                            m_ConfigBLN.gateway = (UInt32)myIp.Address;
                            myIp = IPAddress.Parse(subnetMask);
                            m_ConfigBLN.subnetMask = (UInt32)myIp.Address;
                            myIp = IPAddress.Parse(serverIP);
                            m_ConfigBLN.serverIpAddr = (UInt32)myIp.Address;
                            m_ConfigBLN.port = Int32.Parse(port);
                            configlength = Marshal.SizeOf(m_ConfigBLN);
                            IntPtr pDataPtr = Marshal.AllocHGlobal(configlength);
                            Marshal.StructureToPtr(m_ConfigBLN, pDataPtr, true);
                            int nResult = BSSDK.BS_WriteConfig(handle, BSSDK.CFG_IP_BLN, configlength, pDataPtr);
                            Marshal.FreeHGlobal(pDataPtr);

                            if (nResult != BSSDK.BS_SUCCESS)
                            {
                                LogMessage("Cannot write the configuration");
                                return false;
                            }
                        }
                        break;

                    case BSSDK.BS_DEVICE_TYPE_BIOSTATION:
                    case BSSDK.BS_DEVICE_TYPE_XSTATION:
                    case BSSDK.BS_DEVICE_TYPE_XSTATION_2:
                    case BSSDK.BS_DEVICE_TYPE_XTOUCH:
                    case BSSDK.BS_DEVICE_TYPE_XTOUCH_NAVIGATOR:
                        {
                            m_ConfigBST.useDHCP = dhcp;
                            m_ConfigBST.useServer = useServer;
                            m_ConfigBST.syncTimeWithServer = syncTime;

                            // Each text field is cleared before the ASCII bytes are copied in, so
                            // a shorter address leaves no characters from the previous one. A
                            // string longer than the field makes BlockCopy throw.
                            byte[] tempData = Encoding.ASCII.GetBytes(ipAddress);
                            Array.Clear(m_ConfigBST.ipAddr);
                            Buffer.BlockCopy(tempData, 0, m_ConfigBST.ipAddr, 0, tempData.Length);

                            tempData = Encoding.ASCII.GetBytes(gateway);
                            Array.Clear(m_ConfigBST.gateway);
                            Buffer.BlockCopy(tempData, 0, m_ConfigBST.gateway, 0, tempData.Length);

                            tempData = Encoding.ASCII.GetBytes(subnetMask);
                            Array.Clear(m_ConfigBST.subnetMask);
                            Buffer.BlockCopy(tempData, 0, m_ConfigBST.subnetMask, 0, tempData.Length);

                            tempData = Encoding.ASCII.GetBytes(serverIP);
                            Array.Clear(m_ConfigBST.serverIP);
                            Buffer.BlockCopy(tempData, 0, m_ConfigBST.serverIP, 0, tempData.Length);

                            // In this group one port string fills only one field: serverPort when
                            // useServer is true, otherwise port. The other field keeps its cached
                            // value.
                            if (useServer)
                            {
                                m_ConfigBST.serverPort = UInt32.Parse(port);
                            }
                            else
                            {
                                m_ConfigBST.port = UInt32.Parse(port);
                            }

                            configlength = Marshal.SizeOf(m_ConfigBST);
                            IntPtr pDataPtr = Marshal.AllocHGlobal(configlength);
                            Marshal.StructureToPtr(m_ConfigBST, pDataPtr, true);
                            int nResult = BSSDK.BS_WriteConfig(handle, CONFIG_IP_BST, configlength, pDataPtr);
                            Marshal.FreeHGlobal(pDataPtr);

                            if (nResult != BSSDK.BS_SUCCESS)
                            {
                                LogMessage("Cannot write the configuration");
                                return false;
                            }
                        }
                        break;
                }
                return true;
            }
            catch (Exception ex)
            {
                LogMessage("Error SetDeviceTime, ip: " + ip, ex);
                return false;
            }
        }
    }
}
