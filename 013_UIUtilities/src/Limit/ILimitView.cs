namespace UIUtilities.Limit
{
    public interface ILimitView
    {
        void Close();
    }

    public enum LimitAction
    {
        AddLink,
        NotifyUser,
        UnlockToLink
    }
}
