namespace Peak.Tools.Serialization
{
    public static class SerializationExtensions
    {
        /// <summary>
        /// JSON of the object, written by <see cref="PeakSerializer"/>.
        /// </summary>
        public static string Serialize(this object obj)
        {
            return PeakSerializer.Serialize(obj);
        }

        /// <summary>
        /// Object read from JSON by <see cref="PeakSerializer"/>.
        /// </summary>
        public static T Deserialize<T>(this string json)
        {
            return PeakSerializer.Deserialize<T>(json);
        }
    }
}
