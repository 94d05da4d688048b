using Obberio.Models.Conditions;
using Obberio.Models.Document;
using Obberio.Models.Dynamic;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Obberio.Models.EditorElements
{
    /// <summary>
    /// Requirement, OnEditingEnded and ValidationRules are get-only, so implementers own those
    /// instances and callers change only their contents.
    /// </summary>
    public interface IEditorElement
    {
        bool ReadOnly { get; set; }

        /// <summary>
        /// A single-rule slot kept beside the ValidationRules list.
        /// </summary>
        ICondition ValidationRuleObsolete { get; set; }

        Requirement Requirement { get; }

        /// <summary>
        /// field generic actions when editing ended
        /// </summary>
        SequencedList<IDynamic> OnEditingEnded { get; }

        /// <summary>
        /// Some validation is performed by an external service (e.g. FileMetadataValidationForCopyrightAsync)
        /// </summary>
        bool ExternalValidation { get; set; }

        /// <summary>
        /// An ordered list, so one element may carry several rules.
        /// </summary>
        SequencedList<ICondition> ValidationRules { get; }

        /// <summary>
        /// to prompt the user before resolving an editorElement's validationRules (conditions only, not arithmetics)
        /// </summary>
        List<PromptAndDisplayQuestion> PromptAndDisplayQuestions { get; set; }

        /// <summary>
        /// with MatrixArithmeticReturnTag and LieBlockSentence (which sets PromptAndDisplayQuestions)
        /// </summary>
        string CopiedTargetCaption { get; set; }
        string Metadata { get; set; }
    }
}
