/*
 * Import file sources, from remote only (0) through either (1) to local only (2).
 */
namespace Obberio.Models
{

    public enum ImportationConfiguration
    {
        OnlyRemoteFiles = 0,
        EitherLocalOrRemoteFiles = 1,
        OnlyLocalFiles = 2
    }
}
