/*
 * Emit callback for compound views: an array of string keys and one value.
 */
using System;

namespace ParkFramework.Models
{
    public delegate void CompoundEmitViewEntry<TReturnType>(String[] keys,TReturnType value);
}
