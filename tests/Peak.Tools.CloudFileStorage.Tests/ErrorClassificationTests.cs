using Peak.Tools.CloudFileStorage.Exceptions;
using System.Net.Sockets;

namespace Peak.Tools.CloudFileStorage.Tests
{
    public class ErrorClassificationTests
    {
        public static TheoryData<Exception, bool> Errors => new TheoryData<Exception, bool>
        {
            { new CloudFileStorageUnreachableException(new Exception()), true },
            { new AggregateException(new CloudFileStorageLimitReachedException("busy", null)), true },
            { new Exception("wrapped", new SocketException((int)SocketError.ConnectionRefused)), true },
            { new CloudFileNotFoundException("/a.txt"), false },
            { new CloudFileAlreadyExistsException("/a.txt"), false },
            { new OperationCanceledException(), false },
        };

        [Theory]
        [MemberData(nameof(Errors))]
        public void TransientCloudErrorsAreTheOnesToRetry(Exception exception, bool expected)
        {
            Assert.Equal(expected, exception.IsTransientCloudError());
        }
    }
}
