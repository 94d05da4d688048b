/*
 * Disposable event source that reports each document change with the document id, a RefreshRate
 * and the source sequence.
 */
using System;
using PilgrimFramework.Models;

namespace PilgrimFramework
{
    internal interface IDocumentChangeable : IDisposable
    {
        event Action<string, RefreshRate, long> DocumentChanged;
        void RaiseDocumentChanged(string documentId, RefreshRate refreshRate, long sourceSequence);
    }
}
