/*
 * Exception holding a caption fixed at construction; Message keeps the base default.
 */
using System;

namespace Obberio.Nest
{
    public class MissingDatasourceException :  Exception
    {
        public MissingDatasourceException(string caption)
        {
            Caption = caption;
        }

        public string Caption { get; }
    }
}
