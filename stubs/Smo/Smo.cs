// Stand-in for SQL Server Management Objects (Server, ServerConnection, Restore, ...): it compiles; what needs a server throws NotSupportedException.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Microsoft.SqlServer.Management.Common
{
    public class ServerConnection
    {
        /// <summary>
        /// The instance name is ignored, unlike SMO, which keeps it as ServerInstance.
        /// </summary>
        public ServerConnection(string serverInstance)
        {
            LoginSecure = true;
        }

        /// <summary>
        /// Only DataSource is read, and it is then ignored; SMO uses the given SqlConnection
        /// itself.
        /// </summary>
        public ServerConnection(SqlConnection sqlConnection)
            : this(sqlConnection?.DataSource)
        {
        }

        public bool LoginSecure { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }

        public void Connect()
        {
            throw Smo.SmoSupport.NotSupported();
        }

        /// <summary>
        /// Does nothing, unlike SMO, which closes the connection.
        /// </summary>
        public void Disconnect()
        {
        }
    }
}

namespace Microsoft.SqlServer.Management.Smo
{
    using Microsoft.SqlServer.Management.Common;

    internal static class SmoSupport
    {
        internal static NotSupportedException NotSupported()
        {
            return new NotSupportedException("SQL Server Management Objects are not available here.");
        }
    }

    public class Server
    {
        /// <summary>
        /// The connection is ignored, unlike SMO's Server, which reaches the instance through it.
        /// </summary>
        public Server(ServerConnection serverConnection)
        {
        }

        public string DefaultFile { get { throw SmoSupport.NotSupported(); } }
        public string DefaultLog { get { throw SmoSupport.NotSupported(); } }
        public string MasterDBPath { get { throw SmoSupport.NotSupported(); } }
        public string MasterDBLogPath { get { throw SmoSupport.NotSupported(); } }
    }

    public enum RestoreActionType
    {
        Database
    }

    public enum DeviceType
    {
        File
    }

    public class BackupDeviceItem
    {
        public BackupDeviceItem(string name, DeviceType deviceType)
        {
            Name = name;
            DeviceType = deviceType;
        }

        public string Name { get; private set; }
        public DeviceType DeviceType { get; private set; }
    }

    public class RelocateFile
    {
        public RelocateFile(string logicalFileName, string physicalFileName)
        {
            LogicalFileName = logicalFileName;
            PhysicalFileName = physicalFileName;
        }

        public string LogicalFileName { get; private set; }
        public string PhysicalFileName { get; private set; }
    }

    public class Restore
    {
        public Restore()
        {
            Devices = new List<BackupDeviceItem>();
            RelocateFiles = new List<RelocateFile>();
        }

        public RestoreActionType Action { get; set; }
        public string Database { get; set; }
        public bool KeepReplication { get; set; }
        public bool ReplaceDatabase { get; set; }
        public int FileNumber { get; set; }
        public List<BackupDeviceItem> Devices { get; private set; }
        public List<RelocateFile> RelocateFiles { get; private set; }

        public DataTable ReadBackupHeader(Server server)
        {
            throw SmoSupport.NotSupported();
        }

        public DataTable ReadFileList(Server server)
        {
            throw SmoSupport.NotSupported();
        }
    }
}
