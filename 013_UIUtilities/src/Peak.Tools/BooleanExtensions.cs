namespace Peak.Tools
{
    public static class BooleanExtensions
    {
        public static bool Not(this bool value)
        {
            return !value;
        }
    }
}
