namespace Peak.Tools
{
    internal static class TimeConstants
    {
        public const int MillisecondsIn10Seconds = 10000;
    }
}
