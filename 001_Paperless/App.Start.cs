namespace Obberio
{
    public partial class App
    {
        partial void OnStarting()
        {
            SettingsManager.Initialize();

#if DEBUG
            PeakConstants.CurrentConfiguration = new PeakConstants.Debug();
#else
            PeakConstants.CurrentConfiguration = new PeakConstants.Release();
#endif

            FolderConstants.EnsureAllFolderExists();
            ApplicationProvider.Instance.Init();
        }
    }
}
