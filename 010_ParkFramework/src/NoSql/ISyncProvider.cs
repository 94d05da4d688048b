/*
 * Replication entry points for one database, which also expose that database's IConflictManager.
 * One-shot calls return Tasks, and continuous calls return ISynchronization handles. Its overloads
 * match IOneShotSynchronization and IContinuousSynchronization member for member, so facade calls
 * map one to one onto these.
 */
using ParkFramework.Models;
using Peak.Tools;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ParkFramework.NoSql
{
    interface ISyncProvider
    {
        IConflictManager ConflictManager { get; }
        Task OneShotPushAsync(Uri target, IRefreshableCredentials refreshableCredentials);
        Task OneShotPushAsync(Uri target, IRefreshableCredentials refreshableCredentials, SyncOptions options);
        /// <summary>
        /// Only this push overload accepts a CancellationToken, so pulls and the two-credential
        /// push cannot be cancelled through this contract.
        /// </summary>
        Task OneShotPushAsync(Uri target, IRefreshableCredentials refreshableCredentials, SyncOptions options, CancellationToken cancellationToken);
        /// <summary>
        /// Two-credential overloads exist only for push; pulls take a single credential.
        /// </summary>
        Task OneShotPushAsync(Uri target, IRefreshableCredentials sourceCredentials, IRefreshableCredentials targetCredentials, SyncOptions options);

        Task OneShotPullAsync(Uri target, IRefreshableCredentials refreshableCredentials);
        Task OneShotPullAsync(Uri target, IRefreshableCredentials refreshableCredentials, SyncOptions options);

        ISynchronization ContinuousPush(Uri target, IRefreshableCredentials refreshableCredentials);
        ISynchronization ContinuousPush(Uri target, IRefreshableCredentials refreshableCredentials, SyncOptions options);
        ISynchronization ContinuousPush(Uri target, IRefreshableCredentials sourceCredentials, IRefreshableCredentials targetCredentials, SyncOptions options);

        ISynchronization ContinuousPull(Uri target, IRefreshableCredentials refreshableCredentials);
        ISynchronization ContinuousPull(Uri target, IRefreshableCredentials refreshableCredentials, SyncOptions options);
    }
}
