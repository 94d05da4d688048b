/*
 * Kinds of change recorded on a document; AddedRow is 1 and the rest count up, so
 * VisualElementWasShownOrHidden is 13.
 */
namespace Obberio.Models.Document
{
    public enum ChangeType
    {
        AddedRow = 1,
        RemovedRow,
        AddedTag,
        RemovedTag,
        ValueChanged,
        FormDateChanged,
        UserSignatureChanged,
        TableFilled,
        CopyExternalLinkChanged,
        AddedRowGroup,
        FormModelVersionUpgraded,
        AiDiscussionsChanged,
        VisualElementWasShownOrHidden
    }
}
