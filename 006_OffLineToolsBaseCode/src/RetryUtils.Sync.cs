using System;
using System.Threading;

namespace Peak.Tools
{
    public static partial class RetryUtils
    {
        public static TRet RetryIfThrown<TException, TRet>(
            Func<TRet> action,
            Func<TException, bool> condition,
            int maxNumberOfTries,
            int delayBetweenTries)
            where TException : Exception
        {
            for (var i = 0; i < maxNumberOfTries; i++)
            {
                try
                {
                    return action();
                }
                catch (TException e) when (condition(e) && i != maxNumberOfTries - 1)
                {
                    if (delayBetweenTries > 0)
                    {
                        Thread.Sleep(delayBetweenTries);
                    }
                }
            }
            throw new Exception("Should not happen");
        }

        public static void RetryIfThrown<TException>(
            Action action,
            Func<TException, bool> condition,
            int maxNumberOfTries,
            int delayBetweenTries)
            where TException : Exception
        {
            for (var i = 0; i < maxNumberOfTries; i++)
            {
                try
                {
                    action();
                    return;
                }
                catch (TException e) when (condition(e) && i != maxNumberOfTries - 1)
                {
                    if (delayBetweenTries > 0)
                    {
                        Thread.Sleep(delayBetweenTries);
                    }
                }
            }
        }
    }
}
