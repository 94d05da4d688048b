/*
 * Exception holding a read-only caption; base Message stays at its default.
 */
using System;

namespace Obberio.Nest
{
    public class UnresolvedIdException : Exception
    {
        public UnresolvedIdException(string caption)
        {
            Caption = caption;
        }

        public string Caption { get; }
    }
}
