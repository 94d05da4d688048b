/*
 * Fetches equalized lists by id, with a remote variant and a cache reset.
 */
using Obberio.Models;

namespace Obberio.Rendering;

public interface IEqualizedListProvider
{
    EqualizedList GetList(string id);
    
    EqualizedList GetListRemote(string id);

    void ResetCache();
}
