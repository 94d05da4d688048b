/*
 * Starts push or pull replication against a target URI and returns an ISynchronization handle,
 * which the caller keeps to read status, errors and sequences and to stop or dispose the run. Only
 * push accepts separate source and target credentials.
 */
using ParkFramework.Models;
using Peak.Tools;
using System;

namespace ParkFramework.Facades
{
    public interface IContinuousSynchronization
    {
        ISynchronization Pull(Uri target, IRefreshableCredentials refreshableCredentials);
        ISynchronization Pull(Uri target, IRefreshableCredentials refreshableCredentials, SyncOptions options);
        ISynchronization Push(Uri target, IRefreshableCredentials refreshableCredentials);
        ISynchronization Push(Uri target, IRefreshableCredentials refreshableCredentials, SyncOptions options);
        ISynchronization Push(Uri target, IRefreshableCredentials sourceCredentials, IRefreshableCredentials targetCredentials, SyncOptions options);
    }
}
