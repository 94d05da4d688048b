/*
 * Shares one reachability object per address string among callers. The first request creates it
 * through the factory resolved from Pilgrim.IoC, and later requests reuse it and raise its count,
 * all under one static lock. A null address gets a new, uncounted instance on every call.
 */
using Peak.Tools.Reachable;

using System;
using System.Collections.Generic;

namespace PilgrimFramework.Reachable
{
    internal static class ReachabilityManager
    {
        static ReachabilityManager()
        {
            // Keyed by address.ToString(), so separate Uri objects with the same string form share
            // one entry.
            Reachabilities = new Dictionary<string, ReachabilityCount>();
            ReachabilityLock = new object();
        }

        #region Properties

        private static Dictionary<string, ReachabilityCount> Reachabilities { get; set; }

        private static object ReachabilityLock { get; set; }

        #endregion Properties

        #region Methods

        public static IReachability GetReachability(Uri address)
        {
            // One lock around both lookup and creation stops two threads that first ask for the
            // same address at once from each creating an instance.
            lock (ReachabilityLock)
            {
                IReachability reachability;
                if (address == null)
                {
                    reachability = Pilgrim.IoC.Resolve<IFactory>().CreateReachability(null);
                }
                else
                {
                    ReachabilityCount reachabilityCount;
                    if (Reachabilities.TryGetValue(address.ToString(), out reachabilityCount))
                    {
                        reachability = reachabilityCount.Reachability;
                        // For example, a third request for an address returns the cached instance
                        // and raises Count from 2 to 3.
                        reachabilityCount.Count++;
                    }
                    else
                    {
                        reachability = Pilgrim.IoC.Resolve<IFactory>().CreateReachability(address);
                        reachabilityCount = new ReachabilityCount(reachability);
                        Reachabilities[address.ToString()] = reachabilityCount;
                    }
                }
                return reachability;
            }
        }

        public static void ReleaseReachability(Uri address)
        {
        }

        #endregion Methods

        #region Classes

        private class ReachabilityCount
        {
            #region Constructors

            /// <summary>
            /// Count starts at 1 because the call that creates the entry is its first user.
            /// </summary>
            public ReachabilityCount(IReachability reachability)
            {
                Reachability = reachability;
                Count = 1;
            }

            #endregion Constructors

            #region Properties

            public int Count
            {
                get; set;
            }

            public IReachability Reachability
            {
                get; private set;
            }

            #endregion Properties
        }

        #endregion Classes
    }
}
