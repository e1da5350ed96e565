/*
 * Supplies server administration settings through the IServerAdminSettings interface. The
 * third-party-device permission query returns a fixed false and reads no stored setting.
 */
using System;
using CA.Core.ApplicationSettings;

namespace AcsCtt.Core
{
    public class ServerRegistryAccessor : IServerAdminSettings
    {
        public int? GetBackupCount()
        {
            throw new NotImplementedException();
        }

        public string GetBackupDirectory()
        {
            throw new NotImplementedException();
        }

        public int? GetDailyDatabaseJobsHour()
        {
            throw new NotImplementedException();
        }

        public int? GetDailyDatabaseJobsMinute()
        {
            throw new NotImplementedException();
        }

        public int? GetDatabaseServerType()
        {
            throw new NotImplementedException();
        }

        public int? GetPortNumberBase()
        {
            throw new NotImplementedException();
        }

        public int? GetNumberOfTransactionsForWarning()
        {
            throw new NotImplementedException();
        }

        public bool? GetProxyBypassLocals()
        {
            throw new NotImplementedException();
        }

        public string GetProxyExceptions()
        {
            throw new NotImplementedException();
        }

        public string GetProxyHost()
        {
            throw new NotImplementedException();
        }

        public int? GetProxyPort()
        {
            throw new NotImplementedException();
        }

        public int? GetProxyType()
        {
            throw new NotImplementedException();
        }

        public int? GetReaderQuotasMaxArrayLength()
        {
            throw new NotImplementedException();
        }

        public int? GetReaderQuotasMaxDepth()
        {
            throw new NotImplementedException();
        }

        public int? GetRtspOverHttpPort()
        {
            throw new NotImplementedException();
        }

        public int? GetSerializerMaxItemsInObjectGraph()
        {
            throw new NotImplementedException();
        }

        public string GetServerFriendlyName()
        {
            throw new NotImplementedException();
        }

        public bool? GetUseMetadataExchange()
        {
            throw new NotImplementedException();
        }

        public bool? GetUseSsl()
        {
            throw new NotImplementedException();
        }

        public bool? GetUseWebServices()
        {
            throw new NotImplementedException();
        }

        public int? GetWebServicePort()
        {
            throw new NotImplementedException();
        }

        public int? GetNumberOfParallelUpgradeJobs()
        {
            throw new NotImplementedException();
        }

        public string GetLicensePortalUrlRoot()
        {
            throw new NotImplementedException();
        }

        public string GetLicensePortalPublicUrl()
        {
            throw new NotImplementedException();
        }

        public string GetMockedNvrModel()
        {
            throw new NotImplementedException();
        }

        public bool? GetAddDeveloperLicense()
        {
            throw new NotImplementedException();
        }

        public int? GetDeveloperLicenseChannels()
        {
            throw new NotImplementedException();
        }

        public string GetDefaultRecordingStorageDrive()
        {
            throw new NotImplementedException();
        }

        public string GetInvalidRecordingStorageDrives()
        {
            throw new NotImplementedException();
        }

        public int? GetBonjourPort()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns a constant and consults no store, so unsupported third-party devices are
        /// reported as disallowed whatever else is configured. The nullable bool is never null
        /// here.
        /// </summary>
        public bool? GetAllowUnsupportedThirdPartyDevices()
        {
            return false;
        }

        public void SetBackupCount(int backupCount)
        {
            throw new NotImplementedException();
        }

        public void SetBackupDirectory(string backupDirectory)
        {
            throw new NotImplementedException();
        }

        public void SetPortNumberBase(int port)
        {
            throw new NotImplementedException();
        }

        public void SetProxyBypassLocals(bool proxyBypassLocals)
        {
            throw new NotImplementedException();
        }

        public void SetProxyExceptions(string proxyExceptions)
        {
            throw new NotImplementedException();
        }

        public void SetProxyHost(string proxyHost)
        {
            throw new NotImplementedException();
        }

        public void SetProxyPort(int proxyPort)
        {
            throw new NotImplementedException();
        }

        public void SetProxyType(int proxyType)
        {
            throw new NotImplementedException();
        }

        public void SetReaderQuotasMaxArrayLength(int readerQuotasMaxArrayLength)
        {
            throw new NotImplementedException();
        }

        public void SetReaderQuotasMaxDepth(int readerQuotasMaxDepth)
        {
            throw new NotImplementedException();
        }

        public void SetRtspOverHttpPort(int port)
        {
            throw new NotImplementedException();
        }

        public void SetSerializerMaxItemsInObjectGraph(int serializerMaxItemsInObjectGraph)
        {
            throw new NotImplementedException();
        }

        public void SetServerFriendlyName(string serverFriendlyName)
        {
            throw new NotImplementedException();
        }

        public void SetUseMetadataExchange(bool value)
        {
            throw new NotImplementedException();
        }

        public void SetUseSsl(bool value)
        {
            throw new NotImplementedException();
        }

        public void SetUseWebServices(bool value)
        {
            throw new NotImplementedException();
        }

        public void SetWebServicePort(int port)
        {
            throw new NotImplementedException();
        }

        public TimeSpan? GetErrorStatusRecheckInterval()
        {
            throw new NotImplementedException();
        }

        public TimeSpan? GetHttpStatusRecheckInterval()
        {
            throw new NotImplementedException();
        }

        public TimeSpan? GetMulticastRequestInterval()
        {
            throw new NotImplementedException();
        }

        public bool GetUseSnapshotCache()
        {
            throw new NotImplementedException();
        }

        public string GetPreferredSelectedDrives()
        {
            throw new NotImplementedException();
        }
    }
}
