using System;
using System.Data;
using System.Reflection;
using log4net;
using log4net.Config;

namespace ElriTec.Example
{
    /// <summary>
    /// Does the Runner's part: starts the driver, lets one stand-in BioEntry Plus device connect, enrolls and lists
    /// users, receives an access event and downloads the log.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()));
            string ip = "127.0.0.2";

            ElriTec driver = new ElriTec();
            // The handler is attached before any device connects or sends a record, so the access
            // event raised later is not missed.
            driver.OnLogEvent += delegate (object sender, LogEventArgs e)
            {
                Console.WriteLine("Access event: device " + e.SerialNumber + " (" + e.IP + "), user " + e.EnrollNumber + ", event " + e.VerifyMethod + ", at " + e.MovementDate.ToString("yyyy-MM-dd HH:mm:ss"));
            };
            Console.WriteLine("startService: " + driver.startService());

            BSSDK.Device device = BSSDK.ConnectDevice(ip, 1001, BSSDK.BS_DEVICE_TYPE_BIOENTRY_PLUS, "1.5");
            Console.WriteLine("checkConnect: " + driver.checkConnect(ip));

            Console.WriteLine("PerformSetUserInfo 1: " + driver.PerformSetUserInfo(ip, 1, "Ann", 1234, true, 0, 100001, 0, new byte[0], 1, 1));
            Console.WriteLine("PerformSetUserInfo 2: " + driver.PerformSetUserInfo(ip, 2, "Bob", 5678, true, 0, 100002, 0, new byte[0], 1, 1));
            foreach (DataRow row in driver.BuildAllUserInfoTable(ip, false).Rows)
            {
                Console.WriteLine("User: " + row["EnrollNumber"] + ", password " + row["Password"] + ", card " + row["CardNumber"]);
            }

            // Seconds since 1970, taken from the local clock and cast to int to match
            // BSLogRecord.eventTime.
            int now = (int)(DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds;
            device.SendLog(2, 55, now, 0);

            foreach (DataRow row in driver.GetGeneralLogData(ip, 0).Rows)
            {
                Console.WriteLine("Log: user " + row["EnrollNumber"] + " at " + ((DateTime)row["MovementDate"]).ToString("yyyy-MM-dd HH:mm:ss"));
            }

            driver.stopService();
            Console.WriteLine("stopService: done");
        }
    }
}
