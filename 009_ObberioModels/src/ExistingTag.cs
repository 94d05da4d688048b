/*
 * Tag name with an Id derived from it and a model version floored at 1.
 */
using Newtonsoft.Json;
using Peak.Tools;
using System;
using System.Linq;
using System.Text;

namespace Obberio.Models
{
    public class ExistingTag
    {
        private int _modelVersion;
        [JsonProperty(Order = 1)]
        public int ExistingTagModelVersion
        {
            get
            {
                return _modelVersion;
            }
            set
            {
                _modelVersion = Math.Max(value, 1);
            }
        }

        [JsonProperty(Order = 2)]
        public string Id { get; }

        [JsonProperty(Order = 3)]
        public string Name { get; set; }

        public ExistingTag(string name)
        {
            ExistingTagModelVersion = 1;
            Name = name;
            // Id is computed once here; setting Name later leaves Id unchanged.
            Id = GetId(Name);
        }

        public static string GetId(string name)
        {
            // Lowercasing first makes names that differ only in case, such as Urgent and URGENT,
            // share an Id; a null name throws here.
            return Encoding.UTF8.GetBytes(name.ToLower()).GetMd5();
        }
    }
}
