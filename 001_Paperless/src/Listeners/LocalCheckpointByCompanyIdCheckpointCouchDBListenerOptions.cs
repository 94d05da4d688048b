/*
 * Sets defaults for the local-checkpoint listener: the shared default serializer, plus the design
 * document and filter names for filtering by company id. Both override the base record's values.
 */
using Peak.Tools.Serialization;
using Obberio.Models;

namespace Obberio.Listeners
{
	public sealed record LocalCheckpointByCompanyIdCheckpointCouchDBListenerOptions : CheckpointCouchDBListenerOptions
	{
		public override ISerializer Serializer { get; init; }
			= PeakSerializer.GetDefault();

		public override DesignDocumentNameAndFilterName DesignDocumentNameAndFilterName { get; init; }
			= new DesignDocumentNameAndFilterName(
				PeakConstants.Filter.LocalCheckpointByCompanyId.DesignDocumentName,
				PeakConstants.Filter.LocalCheckpointByCompanyId.Name);
    }
}
