/*
 * Builds a path to a Paperless Nest folder under the machine-wide common application data folder.
 */
using System;
using System.IO;

namespace Obberio.Nest;

public static class Paths
{
    public static string Nest = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
        "Paperless", "Nest");
}
