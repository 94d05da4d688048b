/*
 * Minimal row contract: a row is identified by a settable Guid.
 */
using System;

namespace Obberio.Models
{
    public interface IRow
    {
        Guid Id { get; set; }
    }
}
