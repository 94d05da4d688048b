/*
 * Holds the settings every editor element shares: the read-only flag, the requirement, validation
 * rules, actions run when editing ends, prompts and metadata. The constructor creates the
 * requirement and both sequenced lists, so none of them is null after construction. Each
 * ShouldSerialize method lets Json.NET skip its property while that property holds nothing worth
 * writing.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Obberio.Models.Conditions;
using Obberio.Models.Dynamic;

namespace Obberio.Models.EditorElements
{
    public class EditorElementBase : IEditorElement
    {
        public EditorElementBase()
        {
            Requirement = new Requirement();
            OnEditingEnded = new SequencedList<Dynamic.IDynamic>();
            ValidationRules = new SequencedList<ICondition>();
        }

        [JsonProperty(Order = 1)]
        public bool ReadOnly { get; set; }

        [JsonProperty(Order = 10)]
        public Requirement Requirement { get; }

        /// <summary>
        /// This is read and written under the JSON name ValidationRule and is kept separate from
        /// the ValidationRules list.
        /// </summary>
        [JsonProperty("ValidationRule", Order = 11)]
        public ICondition ValidationRuleObsolete { get; set; }

        [JsonProperty(Order = 12)]
        public SequencedList<IDynamic> OnEditingEnded { get; }

        [JsonProperty(Order = 13)]
        public bool ExternalValidation { get; set; }

        [JsonProperty(Order = 14)]
        public SequencedList<ICondition> ValidationRules { get; }

        [JsonProperty(Order = 15)]
        public List<PromptAndDisplayQuestion> PromptAndDisplayQuestions { get; set; }

        [JsonProperty(Order = 16)]
        public string Metadata { get; set; }

        [JsonIgnore]
        public string CopiedTargetCaption { get; set; }

        public bool ShouldSerializeRequirement()
        {
            // A requirement that is required with no condition, as the constructor creates it, is
            // omitted. One that is optional or conditional is written.
            return Requirement != null && (Requirement.Conditional != null || !Requirement.Required);
        }

        public bool ShouldSerializeOnEditingEnded()
        {
            // The lists below are skipped when they are null or empty.
            return OnEditingEnded != null && OnEditingEnded.Count > 0;
        }

        public bool ShouldSerializeValidationRules()
        {
            return ValidationRules != null && ValidationRules.Count > 0;
        }

        public bool ShouldSerializePromptAndDisplayQuestions()
        {
            return PromptAndDisplayQuestions != null && PromptAndDisplayQuestions.Count > 0;
        }
    }
}
