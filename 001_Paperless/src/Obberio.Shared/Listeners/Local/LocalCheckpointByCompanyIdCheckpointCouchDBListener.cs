using Obberio.Models;
using Obberio.Servers.Messages;

namespace Obberio.Listeners
{
	public class LocalCheckpointByCompanyIdCheckpointCouchDBListener : CheckpointCouchDBListener<LocalCheckpointByCompany>
	{
		public LocalCheckpointByCompanyIdCheckpointCouchDBListener(LocalCheckpointByCompanyIdCheckpointCouchDBListenerOptions listenerOptions)
			: base(listenerOptions) { }
    }
}
