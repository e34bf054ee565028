/*
 * Tests the ElriTec driver against devices opened through BSSDK.ConnectDevice, checking both what
 * each driver call returns and what it leaves on the device: its users, log, clock, door relay,
 * schedules and access groups. xUnit builds a new instance for each test, so every test gets its
 * own driver with the service started in the constructor and stopped in Dispose. Every
 * LogEventArgs the driver raises is collected into a list that tests inspect after sending logs.
 * Helpers build byte patterns, enroll users with fixed details, sum 768-byte templates and build
 * log records and weekly schedules. Parallel runs are disabled for the assembly, so tests that
 * reuse the same addresses and files run one at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using AccessUtils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElriTec.Tests
{
    /// <summary>
    /// Tests of the driver through the stand-in SDK: each starts the service and stops it at the end.
    /// </summary>
    public class ElriTecTests : IDisposable
    {
        /// <summary>
        /// Address of the default device, which Connect opens with serial 1001; driver calls name
        /// the device by this address.
        /// </summary>
        private const string IP = "127.0.0.2";
        private ElriTec driver = new ElriTec();
        /// <summary>
        /// Filled by the handler added in the constructor; tests assert on its count and order, so
        /// it must start empty for each test.
        /// </summary>
        private List<LogEventArgs> events = new List<LogEventArgs>();

        /// <summary>
        /// Assert.True makes the whole test fail at construction if startService returns false.
        /// </summary>
        public ElriTecTests()
        {
            driver.OnLogEvent += delegate (object sender, LogEventArgs e)
            {
                events.Add(e);
            };
            Assert.True(driver.startService());
        }

        public void Dispose()
        {
            driver.stopService();
        }

        /// <summary>
        /// Seconds from 1970-01-01 measured with DateTime.Now, which is local time, not UTC,
        /// truncated to int; device clocks and movement dates are compared against this count.
        /// </summary>
        private static int Now()
        {
            return (int)(DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        /// <summary>
        /// Serial 1001 and firmware "1.5" reappear in the expected ReadSystemInfo and event
        /// assertions.
        /// </summary>
        private static BSSDK.Device Connect(int deviceType)
        {
            return BSSDK.ConnectDevice(IP, 1001, deviceType, "1.5");
        }

        /// <summary>
        /// Each byte is i * 7 wrapped to a byte, e.g. index 37 gives 259, stored as 3, so copied
        /// templates and checksums are tested on varied data.
        /// </summary>
        private static byte[] Pattern(int length)
        {
            byte[] bytes = new byte[length];
            for (int i = 0; i < length; i++)
            {
                bytes[i] = (byte)(i * 7);
            }
            return bytes;
        }

        /// <summary>
        /// Enrolls "Ann" with password 1234 and card ID 100000 plus the enroll number, e.g. 5 gives
        /// 100005; the last argument, 2, is expected as the low byte of the access group mask
        /// 0xFFFFFF02.
        /// </summary>
        private bool Enroll(int enrollNumber, int numberOfFingers, byte[] templates, int cardCustomID)
        {
            return driver.PerformSetUserInfo(IP, enrollNumber, "Ann", 1234, true, 0, 100000 + (uint)enrollNumber, numberOfFingers, templates, cardCustomID, 2);
        }

        /// <summary>
        /// Adds the 768 bytes starting at start, one template; the total can reach 768 * 255 =
        /// 195840, so the cast to ushort wraps it, as the expected checksum must.
        /// </summary>
        private static ushort Checksum(byte[] templates, int start)
        {
            int checksum = 0;
            for (int i = start; i < start + 768; i++)
            {
                checksum += templates[i];
            }
            return (ushort)checksum;
        }

        /// <summary>
        /// The cast throws InvalidCastException if the device keeps another header type, such as
        /// BSUserHdrEx for a BioStation.
        /// </summary>
        private static BSSDK.BEUserHdr Header(BSSDK.Device device, uint userID)
        {
            return (BSSDK.BEUserHdr)device.Users[userID].Header;
        }

        private static BSSDK.BSLogRecord Record(uint userID, byte eventType, int eventTime)
        {
            return new BSSDK.BSLogRecord { userID = userID, eventType = eventType, eventTime = eventTime, tnaEvent = 3 };
        }

        [Fact]
        public void ConnectedDeviceIsKeptWithItsClockSetAndDroppedWhenItDisconnects()
        {
            BSSDK.Device device = Connect(BSSDK.BS_DEVICE_TYPE_BIOENTRY_PLUS);

            Assert.True(driver.checkConnect(IP));
            // Connecting sets the device clock, expected within five seconds before the test's own
            // time.
            Assert.InRange(device.Clock, Now() - 5, Now());

            device.Disconnect();
            Assert.False(driver.checkConnect(IP));
        }

        [Theory]
        [InlineData(BSSDK.BS_DEVICE_TYPE_BIOENTRY_PLUS)]
        [InlineData(BSSDK.BS_DEVICE_TYPE_XSTATION)]
        public void AccessRecordRaisesLogEvent(int deviceType)
        {
            int time = Now();
            // Sends enroll number 7, event type 55, the time and TnaEvent 3; Assert.Single right
            // after shows the event is raised before SendLog returns.
            Connect(deviceType).SendLog(7, 55, time, 3);

            LogEventArgs e = Assert.Single(events);
            Assert.Equal(1001u, e.SerialNumber);
            Assert.Equal(IP, e.IP);
            Assert.Equal(7, e.EnrollNumber);
            Assert.Equal(55, e.VerifyMethod);
            // The movement date is the epoch plus the device's seconds, with no time zone change.
            Assert.Equal(new DateTime(1970, 1, 1).AddSeconds(time), e.MovementDate);
            Assert.Equal(3, e.TnaEvent);
        }

        [Fact]
        public void ImageLogIsWrittenAsJpg()
        {
            int time = Now();
            // Expected path is the serial, the event type 55 and the time; c:\temp must already
            // exist, or ReadAllBytes throws.
            string fileName = @"c:\temp\1001_55_" + time + ".jpg";
            byte[] image = Pattern(1000);

            Connect(BSSDK.BS_DEVICE_TYPE_XSTATION).SendImageLog(55, time, image);

            Assert.Equal(image, File.ReadAllBytes(fileName));
            File.Delete(fileName);
        }

        [Fact]
        public void EnrollWritesTheUserToBioEntryPlusAndBioStation()
        {
            // 1536 bytes hold two 768-byte templates, matching the two fingers enrolled below.
            byte[] templates = Pattern(1536);
            BSSDK.Device device = Connect(BSSDK.BS_DEVICE_TYPE_BIOENTRY_PLUS);
            Assert.True(Enroll(5, 2, templates, 7));

            BSSDK.BEUserHdr hdr = Header(device, 5);
            Assert.Equal(100005u, hdr.cardID);
            Assert.Equal(7, hdr.cardCustomID);
            Assert.Equal(2, hdr.numOfFinger);
            Assert.Equal(new ushort[] { Checksum(templates, 0), Checksum(templates, 768) }, hdr.fingerChecksum);
            // The password is stored as ASCII padded with NUL bytes, which are trimmed before
            // comparing.
            Assert.Equal("1234", System.Text.Encoding.ASCII.GetString(hdr.password).TrimEnd('\0'));
            Assert.Equal(0xFFFFFF02u, hdr.accessGroupMask);
            Assert.Equal(templates, device.Users[5].Templates);

            // A BioStation with serial 1002 stores the extended header BSUserHdrEx rather than
            // BEUserHdr.
            BSSDK.Device station = BSSDK.ConnectDevice("127.0.0.3", 1002, BSSDK.BS_DEVICE_TYPE_BIOSTATION, "2.1");
            Assert.True(driver.PerformSetUserInfo("127.0.0.3", 6, "Bob", 99, true, 0, 200, 1, templates, 1, 3));

            BSSDK.BSUserHdrEx hdrEx = (BSSDK.BSUserHdrEx)station.Users[6].Header;
            Assert.Equal("Bob", System.Text.Encoding.ASCII.GetString(hdrEx.name).TrimEnd('\0'));
            // The privilege argument 0, which reads back as Privilege 0 on a BioEntry Plus, is
            // written here as admin level 241.
            Assert.Equal(241, hdrEx.adminLevel);
            Assert.Equal(200u, hdrEx.cardID);
            Assert.Equal(0xFFFFFF03u, hdrEx.accessGroupMask);
            // Only one finger was enrolled, so only the first checksum is checked.
            Assert.Equal(Checksum(templates, 0), hdrEx.checksum[0]);
        }

        [Fact]
        public void EnrollCapsFingersAtTwoAndTakesCardCustomIDOver255AsOne()
        {
            BSSDK.Device device = Connect(BSSDK.BS_DEVICE_TYPE_BIOENTRY_PLUS);
            // Three fingers and card custom ID 300, above the byte range, go in; the header shows
            // 2 fingers and custom ID 1.
            Assert.True(Enroll(5, 3, Pattern(1536), 300));

            Assert.Equal(2, Header(device, 5).numOfFinger);
            Assert.Equal(1, Header(device, 5).cardCustomID);
        }

        [Fact]
        public void AllUsersAreReadWithTheirFingerprints()
        {
            byte[] templates = Pattern(768);
            BSSDK.Device device = Connect(BSSDK.BS_DEVICE_TYPE_BIOENTRY_PLUS);
            Enroll(5, 1, templates, 7);
            Enroll(6, 0, new byte[0], 7);
            // The changed header is assigned back to Users[6].Header so that the device holds
            // admin level 240, which must read back as Privilege 1.
            BSSDK.BEUserHdr admin = Header(device, 6);
            admin.adminLevel = 240;
            device.Users[6].Header = admin;

            DataTable users = driver.BuildAllUserInfoTable(IP, true);

            Assert.Equal(2, users.Rows.Count);
            DataRow row = users.Select("EnrollNumber = 5")[0];
            Assert.Equal("1234", row["Password"]);
            Assert.Equal(true, row["Enabled"]);
            // CardNumber comes back as text while CardCustomID stays an int.
            Assert.Equal("100005", row["CardNumber"]);
            Assert.Equal(7, row["CardCustomID"]);
            Assert.Equal(0, row["Privilege"]);
            Assert.Equal(1, users.Select("EnrollNumber = 6")[0]["Privilege"]);
            DataTable fingers = (DataTable)row["FingerTable"];
            Assert.Equal(templates, (byte[])((DataRow)Assert.Single(fingers.Rows))["TemplateData"]);
            // A user enrolled with no fingers still gets a FingerTable, with no rows.
            Assert.Empty(((DataTable)users.Select("EnrollNumber = 6")[0]["FingerTable"]).Rows);
        }

        [Fact]
        public void OneUserIsRead()
        {
            byte[] templates = Pattern(768);
            Connect(BSSDK.BS_DEVICE_TYPE_BIOENTRY_PLUS);
            Enroll(5, 1, templates, 7);

            DataRow row = (DataRow)Assert.Single(driver.ReadUser(IP, 5).Rows);

            // ReadUser gives EnrollNumber as a uint, unlike the string in the log table.
            Assert.Equal(5u, row["EnrollNumber"]);
            Assert.Equal(0, row["Privilege"]);
            Assert.Equal("100005", row["CardNumber"]);
            Assert.Equal(templates, (byte[])((DataRow)Assert.Single(((DataTable)row["FingerTable"]).Rows))["TemplateData"]);
            // An unknown user gives an empty table rather than an exception.
            Assert.Empty(driver.ReadUser(IP, 6).Rows);
        }

        [Fact]
        public void UserIsDeleted()
        {
            BSSDK.Device device = Connect(BSSDK.BS_DEVICE_TYPE_BIOENTRY_PLUS);
            Enroll(5, 0, new byte[0], 1);

            Assert.True(driver.DeleteEnrollData(IP, 5, 0));

            Assert.Empty(device.Users);
        }

        [Fact]
        public void ClearLogEmptiesTheLogAndClearAllDataTheUsersToo()
        {
            BSSDK.Device device = Connect(BSSDK.BS_DEVICE_TYPE_BIOENTRY_PLUS);
            Enroll(5, 0, new byte[0], 1);
            device.Log.Add(Record(5, 55, Now()));

            // ClearLog empties only the log, the user stays; ClearAllData then removes both.
            Assert.True(driver.ClearLog(IP));
            Assert.Empty(device.Log);
            Assert.Single(device.Users);

            device.Log.Add(Record(5, 55, Now()));
            Assert.True(driver.ClearAllData(IP));
            Assert.Empty(device.Log);
            Assert.Empty(device.Users);
        }

        [Fact]
        public void ClockIsSetToTheGivenTimeZone()
        {
            BSSDK.Device device = Connect(BSSDK.BS_DEVICE_TYPE_BIOENTRY_PLUS);

            // Passes one hour less than the local base offset, e.g. 2 for UTC+2, so the clock must
            // land one hour behind Now, within five seconds; .Hours drops any minutes of the
            // offset.
            Assert.True(driver.SetDeviceTime(IP, TimeZoneInfo.Local.BaseUtcOffset.Hours - 1));

            Assert.InRange(device.Clock, Now() - 3605, Now() - 3600);
        }

        [Fact]
        public void LogIsDownloaded()
        {
            int time = Now();
            BSSDK.Device device = Connect(BSSDK.BS_DEVICE_TYPE_BIOENTRY_PLUS);
            device.Log.Add(Record(5, 55, time));

            DataRow row = (DataRow)Assert.Single(driver.GetGeneralLogData(IP, 0).Rows);

            // The log table gives EnrollNumber as text.
            Assert.Equal("5", row["EnrollNumber"]);
            Assert.Equal(new DateTime(1970, 1, 1).AddSeconds(time), row["MovementDate"]);
            Assert.Equal(3, row["TnaEvent"]);
        }

        [Fact]
        public void LogLongerThanOneReadIsDownloadedWhole()
        {
            BSSDK.Device device = Connect(BSSDK.BS_DEVICE_TYPE_BIOENTRY_PLUS);
            // i runs from 0 to 0x2000 inclusive, giving 0x2001 = 8193 records with user IDs 1 to
            // 8193.
            for (int i = 0; i <= 0x2000; i++)
            {
                device.Log.Add(Record((uint)i + 1, 55, Now()));
            }

            DataTable rows = driver.GetGeneralLogData(IP, 0);

            Assert.Equal(0x2001, rows.Rows.Count);
            // The last row holding user 8193 shows the records come back whole and in order.
            Assert.Equal("8193", rows.Rows[0x2000]["EnrollNumber"]);
        }

        [Fact]
        public void OnlyAccessEventsOfAUserRaiseEventsAndAreDownloaded()
        {
            int time = Now();
            BSSDK.Device device = Connect(BSSDK.BS_DEVICE_TYPE_BIOENTRY_PLUS);
            // User 0 and event type 200 raise no event; user 4 (event 39, time -1) and user 5
            // (event 120) do, but only user 5's record is downloaded.
            device.SendLog(0, 55, time, 0);
            device.SendLog(3, 200, time, 0);
            device.SendLog(4, 39, -1, 0);
            device.SendLog(5, 120, time, 0);

            Assert.Equal(new int[] { 4, 5 }, events.ConvertAll(e => e.EnrollNumber));
            Assert.Equal("5", ((DataRow)Assert.Single(driver.GetGeneralLogData(IP, 0).Rows))["EnrollNumber"]);

            events.Clear();
            // On an XStation the rules differ: event 39 for user 6 raises nothing, while user 0
            // with event 55 raises one.
            BSSDK.Device station = BSSDK.ConnectDevice("127.0.0.3", 1002, BSSDK.BS_DEVICE_TYPE_XSTATION, "2.1");
            station.SendLog(6, 39, time, 0);
            station.SendLog(0, 55, time, 0);
            Assert.Equal(0, Assert.Single(events).EnrollNumber);
        }

        [Fact]
        public void DoorIsUnlockedForTheDelay()
        {
            BSSDK.Device device = Connect(BSSDK.BS_DEVICE_TYPE_BIOENTRY_PLUS);
            // Door 0 leaves the relay off; door 1 switches it on for each device.
            Assert.True(driver.UnlockDoor(IP, 0, 1));
            Assert.False(device.DoorRelay);

            BSSDK.Device other = BSSDK.ConnectDevice("127.0.0.3", 1002, BSSDK.BS_DEVICE_TYPE_BIOENTRY_PLUS, "1.5");
            Assert.True(driver.UnlockDoor(IP, 1, 1));
            Assert.True(driver.UnlockDoor("127.0.0.3", 1, 1));
            Assert.True(device.DoorRelay);

            // Waits up to 50 * 100 ms = 5 seconds for both relays to drop after the one-second
            // delay.
            for (int i = 0; i < 50 && (device.DoorRelay || other.DoorRelay); i++)
            {
                Thread.Sleep(100);
            }
            Assert.False(device.DoorRelay);
            Assert.False(other.DoorRelay);
        }

        private static Hashtable Week(int blocks)
        {
            DayScheduleBlockCollection day = new DayScheduleBlockCollection();
            for (int i = 0; i < blocks; i++)
            {
                // Block i runs from 8:00 + 2i hours to 9:30 + 2i hours, e.g. block 1 is 10:00 to
                // 11:30; only hours and minutes are checked.
                day.Add(new DayScheduleBlock { StartHour = new DateTime(2026, 1, 1, 8 + 2 * i, 0, 0), StopHour = new DateTime(2026, 1, 1, 9 + 2 * i, 30, 0) });
            }
            Hashtable week = new Hashtable();
            // Only Monday is set, keyed by DayOfWeek.
            week[DayOfWeek.Monday] = day;
            return week;
        }

        [Fact]
        public void TimeScheduleIsWrittenWithItsAccessGroup()
        {
            BSSDK.Device device = Connect(BSSDK.BS_DEVICE_TYPE_BIOENTRY_PLUS);

            Assert.True(driver.SetTZInfo(IP, 3, Week(2), 0));

            // Days are indexed by (int)DayOfWeek, so Monday is slot 1; times are minutes after
            // midnight.
            BSSDK.BSTimeCodeElemEx[] monday = device.Schedules[3].timeCode[(int)DayOfWeek.Monday].codeElement;
            Assert.Equal(8 * 60, monday[0].startTime);
            Assert.Equal(9 * 60 + 30, monday[0].endTime);
            Assert.Equal(10 * 60, monday[1].startTime);
            // A slot past the given blocks stays zero.
            Assert.Equal(0, monday[2].startTime);
            // SetTZInfo also writes access group 3 with schedule 3 as its first entry.
            Assert.Equal(3, device.AccessGroups[3].scheduleID[0]);
        }

        [Fact]
        public void AccessGroupIsWrittenForThisReader()
        {
            BSSDK.Device device = Connect(BSSDK.BS_DEVICE_TYPE_BIOENTRY_PLUS);

            Assert.True(driver.SetGroupTZ(IP, 4, new ArrayList { 1, 2 }, 0));

            BSSDK.BSAccessGroupEx group = device.AccessGroups[4];
            // The group lists only this reader, by its serial 1001.
            Assert.Equal(1, group.numOfReader);
            Assert.Equal(1001u, group.readerID[0]);
            // Schedule slots past the two given stay zero.
            Assert.Equal(new int[] { 1, 2, 0 }, new int[] { group.scheduleID[0], group.scheduleID[1], group.scheduleID[2] });
        }

        [Fact]
        public void TooManyBlocksInADayOrSchedulesInAGroupAreRefused()
        {
            Connect(BSSDK.BS_DEVICE_TYPE_BIOENTRY_PLUS);

            // Six blocks in one day and 33 schedules in one group both make the calls return
            // false.
            Assert.False(driver.SetTZInfo(IP, 3, Week(6), 0));
            Assert.False(driver.SetGroupTZ(IP, 4, new ArrayList(new int[33]), 0));
        }

        [Fact]
        public void UserIsPutIntoAGroup()
        {
            BSSDK.Device device = Connect(BSSDK.BS_DEVICE_TYPE_BIOENTRY_PLUS);
            Enroll(5, 0, new byte[0], 1);

            // Group 9 replaces the low byte of the mask, 02 becoming 09, and the card ID is kept.
            Assert.True(driver.SetUserGroup(IP, 5, "", 9));

            Assert.Equal(0xFFFFFF09u, Header(device, 5).accessGroupMask);
            Assert.Equal(100005u, Header(device, 5).cardID);
        }

        [Fact]
        public void CardHeldToTheReaderIsRead()
        {
            BSSDK.Device device = Connect(BSSDK.BS_DEVICE_TYPE_BIOENTRY_PLUS);
            device.Card = 123456;
            device.CardCustomID = 7;

            // The result is the card number and custom ID joined by a semicolon.
            Assert.Equal("123456;7", driver.ReadCard(IP));
        }

        [Fact]
        public void FingerIsScannedTwice()
        {
            byte[] finger = Pattern(384);
            BSSDK.Device device = Connect(BSSDK.BS_DEVICE_TYPE_BIOENTRY_PLUS);
            device.Finger = finger;

            // The finger is scanned twice and the two 384-byte scans come back one after the
            // other, 768 bytes in all.
            byte[] templates = driver.StartEnroll(IP, 5, 0);

            Assert.Equal(768, templates.Length);
            Assert.Equal(finger, templates[..384]);
            Assert.Equal(finger, templates[384..]);
        }

        [Fact]
        public void DeviceIsRestarted()
        {
            BSSDK.Device device = Connect(BSSDK.BS_DEVICE_TYPE_BIOENTRY_PLUS);

            Assert.True(driver.Restart(IP));

            Assert.Equal(1, device.Resets);
        }

        [Fact]
        public void SystemInformationIsRead()
        {
            Connect(BSSDK.BS_DEVICE_TYPE_BIOENTRY_PLUS);

            // Fields are serial, MAC address and firmware, separated by semicolons; trailing NUL
            // bytes are trimmed.
            Assert.Equal("1001;00:00:E9:03:00:00;1.5", driver.ReadSystemInfo(IP).TrimEnd('\0'));
        }

        [Fact]
        public void FirmwareVersionIsRead()
        {
            Connect(BSSDK.BS_DEVICE_TYPE_BIOSTATION);

            Assert.Equal("1.5", driver.FirmwareVersion(IP).TrimEnd('\0'));
        }

        [Fact]
        public void NetworkSettingsAreRead()
        {
            Connect(BSSDK.BS_DEVICE_TYPE_BIOSTATION);

            // Nine semicolon-separated fields; NUL bytes anywhere are removed before comparing.
            Assert.Equal("False;False;False;127.0.0.2;;;;0;0", driver.ReadConfig(IP).Replace("\0", ""));
        }

        [Fact]
        public void ShorterNetworkSettingsAreWrittenWhole()
        {
            // The longer address is read first, so writing shorter values checks that no trailing
            // characters of the old value remain.
            string ip = "127.100.100.200";
            BSSDK.ConnectDevice(ip, 1001, BSSDK.BS_DEVICE_TYPE_XSTATION, "1.5");
            driver.ReadConfig(ip);

            Assert.True(driver.SetConfigurations(ip, false, true, true, "127.0.0.5", "127.0.0.1", "255.0.0.0", "127.0.0.9", "1480"));

            // The eighth field stays 0 and the last argument, "1480", lands in the ninth.
            Assert.Equal("False;True;True;127.0.0.5;127.0.0.1;255.0.0.0;127.0.0.9;0;1480", driver.ReadConfig(ip).Replace("\0", ""));
        }

        [Fact]
        public void CallsOnADeviceThatIsNotConnectedFail()
        {
            string ip = "127.0.0.9";

            // On an address with no connected device each call returns its failure value: false,
            // an empty table, an empty string, "-1" or null.
            Assert.False(driver.ClearLog(ip));
            Assert.False(driver.ClearAllData(ip));
            Assert.False(driver.SetDeviceTime(ip, 0));
            Assert.False(driver.PerformSetUserInfo(ip, 5, "Ann", 1, true, 0, 1, 0, new byte[0], 1, 1));
            Assert.Empty(driver.BuildAllUserInfoTable(ip, true).Rows);
            Assert.Empty(driver.ReadUser(ip, 5).Rows);
            Assert.Equal("", driver.FirmwareVersion(ip));
            Assert.Empty(driver.GetGeneralLogData(ip, 0).Rows);
            Assert.False(driver.UnlockDoor(ip, 1, 1));
            Assert.False(driver.SetTZInfo(ip, 3, Week(1), 0));
            Assert.False(driver.SetGroupTZ(ip, 4, new ArrayList { 1 }, 0));
            Assert.False(driver.SetUserGroup(ip, 5, "", 1));
            Assert.Equal("-1", driver.ReadCard(ip));
            Assert.False(driver.DeleteEnrollData(ip, 5, 0));
            Assert.Null(driver.StartEnroll(ip, 5, 0));
            Assert.False(driver.Restart(ip));
            Assert.Equal("", driver.ReadSystemInfo(ip));
            Assert.Equal("", driver.ReadConfig(ip));
            Assert.False(driver.SetConfigurations(ip, false, false, false, "127.0.0.5", "127.0.0.1", "255.0.0.0", "127.0.0.9", "1480"));
        }

        [Fact]
        public void MissingUserCardOrFingerIsAnsweredAsTheCodeSays()
        {
            Connect(BSSDK.BS_DEVICE_TYPE_BIOENTRY_PLUS);

            // Deleting a missing user still returns true; no card gives "-1", no finger gives
            // null, and grouping a missing user returns false.
            Assert.True(driver.DeleteEnrollData(IP, 5, 0));
            Assert.Equal("-1", driver.ReadCard(IP));
            Assert.Null(driver.StartEnroll(IP, 5, 0));
            Assert.False(driver.SetUserGroup(IP, 5, "", 1));
        }
    }
}
