/*
 * Resolver signature: takes the conflicted versions of an entity and returns a single resolved
 * document.
 */
using System.Collections.Generic;

namespace ParkFramework.Models
{
    public delegate ResolvedDocument<TEntity> ConflictResolver<TEntity>(IEnumerable<ConflictedDocument<TEntity>> conflictedDocuments) where TEntity : class;
}
