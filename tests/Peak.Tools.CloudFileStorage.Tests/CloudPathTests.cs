namespace Peak.Tools.CloudFileStorage.Tests
{
    public class CloudPathTests
    {
        [Fact]
        public void CombineAndSplitCloudPaths()
        {
            var path = CloudPath.Combine("/Clients", "Pdf", "form.pdf");

            Assert.Equal("/Clients/Pdf/form.pdf", path);
            Assert.Equal("/Clients/Pdf", CloudPath.GetDirectoryName(path));
            Assert.Equal("/", CloudPath.GetDirectoryName("/Clients"));
            Assert.Equal(string.Empty, CloudPath.GetDirectoryName("Clients"));
            Assert.Equal("form.pdf", CloudPath.GetFileName(path));
            Assert.Equal(".pdf", CloudPath.GetExtension(path));
        }

        [Theory]
        [InlineData("/Share", "a/b.txt", true, "/Share/a/b.txt")]
        [InlineData("/Share", "", true, "/Share")]
        [InlineData("/Share", "/", true, "/Share")]
        [InlineData("/Share", "../Other/b.txt", false, null)]
        [InlineData("/Share", "a/./b.txt", false, null)]
        [InlineData("/Share", "a\\..\\..\\b.txt", false, null)]
        [InlineData("/Share", "C:/Windows", false, null)]
        public void TryCombineUnderRootRefusesTraversal(string root, string relative, bool expected, string expectedPath)
        {
            Assert.Equal(expected, CloudPath.TryCombineUnderRoot(root, relative, out var fullPath));
            Assert.Equal(expectedPath, fullPath);
        }

        [Theory]
        [InlineData("/Root/a.txt", "/Root", true)]
        [InlineData("/root/A.txt", "/Root/", true)]
        [InlineData("/Root2/a.txt", "/Root", false)]
        [InlineData("/Root", "/Root", false)]
        [InlineData("/Root/../Secret", "/Root", false)]
        public void IsUnderFolderNeedsASeparatorBoundary(string path, string folder, bool expected)
        {
            Assert.Equal(expected, CloudPath.IsUnderFolder(path, folder));
        }
    }
}
