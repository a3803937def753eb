/*
 * Partial declaration that makes the push client disposable and gives it a read-only base address.
 */
using System;

namespace Origin.Client.Notifications
{
    public partial interface IPushNotificationApiClient : IDisposable
    {
        Uri BaseUri { get; }
    }
}
