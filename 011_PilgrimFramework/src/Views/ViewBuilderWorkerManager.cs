/*
 * Spreads view builders over three workers according to how far each view's sequence trails the
 * data store's max sequence. Every worker subscribes to document changes. Chunk size, purges and
 * disposal are passed on to all three workers, and name lookups search the builders of all three.
 */
using PilgrimFramework.Exceptions;
using PilgrimFramework.Models;
using PilgrimFramework.Utilities;
using System.Diagnostics.CodeAnalysis;

namespace PilgrimFramework.Views
{
  internal class ViewBuilderWorkerManager : IDisposable
  {
    public ViewBuilderWorkerManager(ISqlOperator dataSql, IDocumentChangeable documentChangeable)
    {
      DataSql = dataSql;
      LeastUpdatedViewBuilderWorker = new ViewBuilderWorker(DataSql);
      MostUpdatedViewBuilderWorker = new ViewBuilderWorker(DataSql);
      NewlyUpdatedViewBuilderWorker = new ViewBuilderWorker(DataSql);

      // Every worker's handler is attached, so each worker is told of every document change.
      documentChangeable.DocumentChanged += LeastUpdatedViewBuilderWorker.HandleDocumentChanged;
      documentChangeable.DocumentChanged += MostUpdatedViewBuilderWorker.HandleDocumentChanged;
      documentChangeable.DocumentChanged += NewlyUpdatedViewBuilderWorker.HandleDocumentChanged;
    }

    private ISqlOperator DataSql { get; }

    private ViewBuilderWorker LeastUpdatedViewBuilderWorker { get; }

    private ViewBuilderWorker MostUpdatedViewBuilderWorker { get; }

    private ViewBuilderWorker NewlyUpdatedViewBuilderWorker { get; }

    /// <summary>
    /// The getter reads only one worker; the setter keeps all three at the same value.
    /// </summary>
    internal int ProcessChunkSize
    {
      get
      {
        return MostUpdatedViewBuilderWorker.ProcessChunkSize;
      }
      set
      {
        LeastUpdatedViewBuilderWorker.ProcessChunkSize = value;
        MostUpdatedViewBuilderWorker.ProcessChunkSize = value;
        NewlyUpdatedViewBuilderWorker.ProcessChunkSize = value;
      }
    }

    /// <summary>
    /// Searches the builders of all three workers. First throws InvalidOperationException if no
    /// builder has that name.
    /// </summary>
    public void ThrowIfFailedOrStopped(string queriedViewName)
    {
      LeastUpdatedViewBuilderWorker.Builders
        .Union(MostUpdatedViewBuilderWorker.Builders)
        .Union(NewlyUpdatedViewBuilderWorker.Builders)
        .First(b => b.Name == queriedViewName)
        .ThrowIfFailedOrStopped();
    }


    /// <summary>
    /// Example with a max sequence of 10000: a builder at 4000 trails by 6000, more than 5000, so
    /// it goes to the Newly worker. A builder at 9000 is below 9500 and goes to the Least worker;
    /// one at 9600 goes to the Most worker. A newly created TaskSchedules view is first moved to
    /// the max sequence, so it is treated as up to date.
    /// </summary>
    internal void Add(ViewBuilder builder)
    {
      long maxSequence = DataSql.GetMaxSequence(includeMissingJson: true);

      if (builder.Name == "TaskSchedules" && builder.WasNewlyCreated)
        builder.SetSequence(maxSequence);

      if (maxSequence - builder.GetSequence() > Constants.SequenceDifferenceRequiringOwnWorker)
        NewlyUpdatedViewBuilderWorker.Builders.Add(builder);
      else if (builder.GetSequence() < maxSequence - Constants.SequenceTolerableDifference)
        LeastUpdatedViewBuilderWorker.Builders.Add(builder);
      else
        MostUpdatedViewBuilderWorker.Builders.Add(builder);

      MostUpdatedViewBuilderWorker.StartWorker();
      LeastUpdatedViewBuilderWorker.StartWorker();
      NewlyUpdatedViewBuilderWorker.StartWorker();
    }

    public void PurgeDocument(string documentKey)
    {
      LeastUpdatedViewBuilderWorker.PurgeDocument(documentKey);
      MostUpdatedViewBuilderWorker.PurgeDocument(documentKey);
      NewlyUpdatedViewBuilderWorker.PurgeDocument(documentKey);
    }

    public void PurgeDocumentsUpToId(int documentId)
    {
      LeastUpdatedViewBuilderWorker.PurgeDocumentsUpToId(documentId);
      MostUpdatedViewBuilderWorker.PurgeDocumentsUpToId(documentId);
      NewlyUpdatedViewBuilderWorker.PurgeDocumentsUpToId(documentId);
    }

    public void Dispose()
    {
      MostUpdatedViewBuilderWorker.Dispose();
      LeastUpdatedViewBuilderWorker.Dispose();
      NewlyUpdatedViewBuilderWorker.Dispose();
    }

    /// <summary>
    /// Both thresholds are measured in sequence numbers.
    /// </summary>
    internal static class Constants
    {
      public const int SequenceTolerableDifference = 500;
      public const int SequenceDifferenceRequiringOwnWorker = 5000;
    }
  }
}
