/*
 * Ways a signature is supplied, numbered from 0, with CurrentUser as default.
 */
namespace Obberio.Models.EditorElements
{
    public enum SignatureType
    {
        CurrentUser, 
        Handwritten,
        TextField
    }
}
