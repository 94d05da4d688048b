/*
 * Binds the generic checkpoint listener to the LocalCheckpointByCompany model, taking its matching
 * options record.
 */
using Obberio.Models;

namespace Obberio.Listeners
{
	public class LocalCheckpointByCompanyIdCheckpointCouchDBListener : CheckpointCouchDBListener<LocalCheckpointByCompany>
	{
		public LocalCheckpointByCompanyIdCheckpointCouchDBListener(LocalCheckpointByCompanyIdCheckpointCouchDBListenerOptions listenerOptions)
			: base(listenerOptions) { }
    }
}
