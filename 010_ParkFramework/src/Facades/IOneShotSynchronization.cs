/*
 * Awaitable one-run counterpart of the continuous facade: each push or pull returns a Task rather
 * than an ISynchronization handle. Only one PushAsync overload takes a CancellationToken, and only
 * push accepts separate source and target credentials.
 */
using ParkFramework.Models;
using Peak.Tools;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ParkFramework.Facades
{
    public interface IOneShotSynchronization
    {
        Task PullAsync(Uri target, IRefreshableCredentials refreshableCredentials);
        Task PullAsync(Uri target, IRefreshableCredentials refreshableCredentials, SyncOptions options);
        Task PushAsync(Uri target, IRefreshableCredentials refreshableCredentials);
        Task PushAsync(Uri target, IRefreshableCredentials refreshableCredentials, SyncOptions options);
        Task PushAsync(Uri target, IRefreshableCredentials refreshableCredentials, SyncOptions options, CancellationToken cancellationToken);
        Task PushAsync(Uri target, IRefreshableCredentials sourceCredentials, IRefreshableCredentials targetCredentials, SyncOptions options);
    }
}
