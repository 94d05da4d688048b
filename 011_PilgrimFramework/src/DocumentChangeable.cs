/*
 * Relays document-change notifications: RaiseDocumentChanged passes a document id, refresh rate
 * and source sequence to DocumentChanged subscribers, and Dispose drops every subscriber.
 */
using System;
using Peak.Tools;

namespace PilgrimFramework
{
    internal class DocumentChangeable : IDocumentChangeable
    {
        public event Action<string, Models.RefreshRate, long> DocumentChanged;

        public void RaiseDocumentChanged(string documentId, Models.RefreshRate refreshRate, long sourceSequence)
        {
            DocumentChanged.Execute(documentId, refreshRate, sourceSequence);
        }

        public void Dispose()
        {
            DocumentChanged = null;
        }
    }
}
