/*
 * Keeps six strings (a folder path, user name, email, password and primary mailbox name and IMAP
 * value) in static fields shared by the whole process. Each public property reads and writes
 * exactly one private field, so a value set by any caller is what every later reader gets.
 */
using System;
using System.Windows.Forms;

namespace Welvera
{
    /// <summary>
    /// Process-wide values held only in memory. Each starts as null, and the properties store
    /// whatever they are given without checks.
    /// </summary>
    static class Settings
    {
        static private String fldrPath;
        static private String usrName;
        static private String usrEmail;
        static private String usrPW;
        static private String priMailBoxName;
        static private String priMailBoxImap;

        /// <summary>
        /// Nothing else in this class touches the fields, so each getter returns the last value its
        /// setter stored.
        /// </summary>
        public static String folderPath
        {
            get { return fldrPath; }
            set { fldrPath = value; }
        }

        public static String userName
        {
            get { return usrName; }
            set { usrName = value; }
        }

        public static String userEmail
        {
            get { return usrEmail; }
            set { usrEmail = value; }
        }

        public static String userPW
        {
            get { return usrPW; }
            set { usrPW = value; }
        }

        public static String primaryMailBoxName
        {
            get { return priMailBoxName; }
            set { priMailBoxName = value; }
        }

        public static String primaryMailBoxImap
        {
            get { return priMailBoxImap; }
            set { priMailBoxImap = value; }
        }
    }
}
