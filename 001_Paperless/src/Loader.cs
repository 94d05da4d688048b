using System;
using Obberio.Models;
using Peak.Tools.Serialization;

namespace Obberio
{
    /// <summary>
    /// Loads, before the first document is read, what the serializers need: the model assemblies named in the stored "$type"
    /// and the serializer's contracts of the documents read at login.
    /// </summary>
    public static class Loader
    {
        private static readonly Type[] WarmedTypes =
        {
            typeof(User),
            typeof(Configurations),
            typeof(FormModelLite)
        };

        public static void LoadSerializationTools()
        {
            foreach (var type in WarmedTypes)
            {
                var document = Activator.CreateInstance(type);
                PeakSerializer.Deserialize(PeakSerializer.Serialize(document), type);
            }
        }
    }
}
