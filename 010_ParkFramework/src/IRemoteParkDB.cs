/*
 * Remote database contract that adds its URI and access to views defined in server-side design
 * documents.
 */
using ParkFramework.Facades;
using System;

namespace ParkFramework
{
    public interface IRemoteParkDB : IParkDB
    {
        Uri DatabaseUri { get; }
        IRemoteViews Views { get; }
    }
}
