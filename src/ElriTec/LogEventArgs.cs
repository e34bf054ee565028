/*
 * Carries one log entry as event data: a device serial number, an IP string, an enroll number, a
 * verify method, a movement date and an event code, all fixed at construction and exposed through
 * read-only properties.
 */
using System;

namespace ElriTec
{
    public class LogEventArgs : EventArgs
    {
        /// <summary>
        /// These backing fields are written only in the constructor, so an instance cannot change
        /// after it is built.
        /// </summary>
        private uint _serialNumber;
        private string _ip;
        private int _enrollNumber;
        private int _verifyMethod;
        private DateTime _movementDate;
        private int _tnaEvent;

        /// <summary>
        /// Each argument is stored as given with no checks, so a null ip stays null in IP.
        /// </summary>
        public LogEventArgs(uint serialNumber, string ip, int enrollNumber, int verifyMethod, DateTime movementDate,
            int tnaEvent)
        {
            this._serialNumber = serialNumber;
            this._ip = ip;
            this._enrollNumber = enrollNumber;
            this._verifyMethod = verifyMethod;
            this._movementDate = movementDate;
            this._tnaEvent = tnaEvent;
        }

        public uint SerialNumber
        {
            get
            {
                return _serialNumber;
            }
        }

        public string IP
        {
            get
            {
                return _ip;
            }
        }

        public int EnrollNumber
        {
            get
            {
                return _enrollNumber;
            }
        }

        public int VerifyMethod
        {
            get
            {
                return _verifyMethod;
            }
        }

        public DateTime MovementDate
        {
            get
            {
                return _movementDate;
            }
        }

        /// <summary>
        /// This is returned as the raw integer supplied.
        /// </summary>
        public int TnaEvent
        {
            get
            {
                return _tnaEvent;
            }
        }
    }
}
