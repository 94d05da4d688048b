namespace UIUtilities
{
    /// <summary>
    /// The application's main window, as the UI thread handler knows it.
    /// </summary>
    public interface IMainWindow
    {
        /// <summary>
        /// Whether the window accepts the user's input; the UI thread handler turns it off while interaction is blocked.
        /// </summary>
        bool UserInteractionEnabled { get; set; }
    }
}
