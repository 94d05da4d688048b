/*
 * This is a flags enum, so Push | Pull combine into the value 3.
 */
using System;

namespace ParkFramework.Models
{
    [Flags]
    public enum SyncDirection : short
    {
        Push = 1,
        Pull = 2,
    }
}
