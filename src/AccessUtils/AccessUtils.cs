using System;
using System.Data;
using log4net;

namespace AccessUtils
{
    /// <summary>
    /// Shared utilities of the TorvinixCom Runner's drivers: the logger and the tables that the drivers fill.
    /// </summary>
    public class AccessUtils
    {
        /// <summary>
        /// One logger, named after this class, is shared by all drivers.
        /// </summary>
        public static readonly ILog Log = LogManager.GetLogger(typeof(AccessUtils));

        /// <summary>
        /// Table of users: one row for each user read from a device.
        /// </summary>
        public static DataTable GenerateUserInformationTable()
        {
            // Readers look up cells by these column names, so renaming a column breaks them.
            DataTable table = new DataTable("UserInformation");
            // EnrollNumber is UInt32 here but string in the log table, so readers must cast it
            // differently for each table.
            table.Columns.Add("EnrollNumber", typeof(UInt32));
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Password", typeof(string));
            table.Columns.Add("Privilege", typeof(int));
            table.Columns.Add("Enabled", typeof(bool));
            table.Columns.Add("CardNumber", typeof(string));
            // Each user row holds its own finger table, built by GenerateFingerTable.
            table.Columns.Add("FingerTable", typeof(DataTable));
            table.Columns.Add("Valid", typeof(bool));
            table.Columns.Add("CardCustomID", typeof(int));
            table.Columns.Add("FaceTable", typeof(DataTable));
            table.Columns.Add("PhotoTable", typeof(DataTable));
            return table;
        }

        /// <summary>
        /// Table of fingerprint templates: one row for each finger of a user.
        /// </summary>
        public static DataTable GenerateFingerTable()
        {
            DataTable table = new DataTable("Finger");
            table.Columns.Add("FingerIndex", typeof(int));
            table.Columns.Add("Template", typeof(string));
            table.Columns.Add("TemplateLength", typeof(int));
            table.Columns.Add("TemplateData", typeof(byte[]));
            return table;
        }

        /// <summary>
        /// Table of access log records downloaded from a device.
        /// </summary>
        public static DataTable GenerateGeneralLogTable()
        {
            DataTable table = new DataTable("GeneralLog");
            table.Columns.Add("EnrollNumber", typeof(string));
            table.Columns.Add("VerifyMethod", typeof(int));
            table.Columns.Add("InOutMode", typeof(int));
            table.Columns.Add("WorkCode", typeof(int));
            // Typed as DateTime so that readers can cast the cell directly, as the example does.
            table.Columns.Add("MovementDate", typeof(DateTime));
            table.Columns.Add("IP", typeof(string));
            table.Columns.Add("TnaEvent", typeof(int));
            return table;
        }
    }
}
