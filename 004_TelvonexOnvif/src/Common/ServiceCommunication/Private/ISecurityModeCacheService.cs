/*
 * Keeps an OnvifSecurityMode per Uri, read by Get, set by AddOrUpdate, dropped by Remove.
 */
namespace Telvonex.Onvif.Common.ServiceCommunication.Private
{
    using System;

    internal interface ISecurityModeCacheService
    {
        OnvifSecurityMode Get(Uri uri);

        void AddOrUpdate(Uri uri, OnvifSecurityMode securityMode);

        void Remove(Uri uri);
    }
}
