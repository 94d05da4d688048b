namespace UIUtilities
{
    /// <summary>
    /// A control that can become the <see cref="FirstResponder"/> and is told when it loses that state.
    /// </summary>
    public interface IResponder
    {
        void OnResign(bool closeKeyboard);
    }
}
