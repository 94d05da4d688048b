/*
 * Models a tab group whose tabs each hold a caption and their own list of visual elements. This
 * lets elements, including further tab groups, nest inside tabs. Only Id and Tabs are serialized,
 * and IsHidden is not.
 */
using Newtonsoft.Json;

namespace Obberio.Models.VisualElements
{
    public class VisualTabs : IVisualElement
    {
        public VisualTabs()
        {
            Tabs = new SequencedList<Tab>();
        }

        [JsonProperty(Order = 1)]
        public string Id { get; set; }

        [JsonProperty(Order = 2)]
        public SequencedList<Tab> Tabs { get; }

        [JsonIgnore]
        public bool IsHidden { get; set; }

        /// <summary>
        /// Adds the new tab to Tabs and returns it, so the caller can fill its VisualElements.
        /// </summary>
        public Tab CreateTab(string caption)
        {
            var tab = new Tab { Caption = caption };

            Tabs.Add(tab);

            return tab;
        }

        public class Tab
        {
            public Tab()
            {
                // The elements list is created up front because the property is get-only.
                VisualElements = new SequencedList<IVisualElement>();
            }

            [JsonProperty(Order = 1)]
            public string Caption { get; set; }

            [JsonProperty(Order = 2)]
            public SequencedList<IVisualElement> VisualElements { get; }
        }
    }
}
