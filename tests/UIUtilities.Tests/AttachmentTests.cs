using System.Reflection;
using System.Threading.Tasks;
using Peak.Tools.CloudFileStorage;
using UIUtilities.Editors;

namespace UIUtilities.Tests
{
    public class AttachmentTests
    {
        [Fact]
        public void WrittenAttachmentIsReadBackUnderItsId()
        {
            var manager = new MemoryAttachmentManager();
            var bytes = new byte[] { 1, 2, 3 };

            var id = manager.Write(bytes, "jpeg", null, null);

            Assert.Equal(bytes, manager.Get(id, out var error));
            Assert.Null(error);
        }

        [Fact]
        public void CustomIdsAreFoundWhateverTheCaseOfTheirExtension()
        {
            var manager = new MemoryAttachmentManager();
            var bytes = new byte[] { 4 };

            Assert.Equal("Photo.JPG", manager.Write(bytes, "jpeg", null, null, "Photo.JPG"));
            Assert.Equal(bytes, manager.Get(" Photo.jpg ", out _));

            manager.Delete("Photo.JPG");
            Assert.Null(manager.Get("Photo.jpg", out var error));
            Assert.Equal("No matching image was found", error);
        }

        [Fact]
        public void MissingAttachmentIsLoadedOnDemandOrReported()
        {
            var manager = new MemoryAttachmentManager();
            Assert.Null(manager.Get("missing.png", out var error));
            Assert.Equal("No matching image was found", error);

            MemoryAttachmentManager loading = null;
            loading = new MemoryAttachmentManager(null, "company", null, id =>
            {
                loading.WriteDefaultImage(new byte[] { 9 }, id);
                return true;
            });
            Assert.Equal(new byte[] { 9 }, loading.Get("logo.png", out error));
            Assert.Null(error);

            loading.Delete("logo.png");
            Assert.NotNull(loading.Get("logo.png", out _));
            loading.DeleteDefaultImage("logo.png");
            var refusing = new MemoryAttachmentManager(null, "company", null, _ => false);
            Assert.Null(refusing.Get("logo.png", out error));
            Assert.NotNull(error);
        }

        [Fact]
        public async Task RemoteVideoPathIsTheSharedLinkOfTheDefaultVideosFolderFile()
        {
            var storage = DispatchProxy.Create<ICloudFileStorage, FakeCloudStorage>();
            var manager = new MemoryAttachmentManager(storage, "company", null, null);

            Assert.Equal((null, null), await manager.GetRemoteFormAttachmentPathAsync("clip.mp4"));

            manager.DefaultVideosFolderPath = "/Videos";
            var (path, error) = await manager.GetRemoteFormAttachmentPathAsync("clip.mp4");

            Assert.Equal("https://share.local//Videos/clip.mp4", path);
            Assert.Null(error);
        }

        [Fact]
        public void AutoincrementIsNotAvailableWhileImporting()
        {
            Assert.Null(new MemoryAutoincrementManager().Get("counter", out var error));
            Assert.Equal("This form isn't available while data is importing", error);
        }

        public class FakeCloudStorage : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                if (targetMethod.Name == nameof(ICloudFileStorage.GetSharedLinkForFileAsync))
                    return Task.FromResult("https://share.local/" + args[0]);
                throw new System.NotSupportedException(targetMethod.Name);
            }
        }
    }
}
