using Obberio.Models;
using Obberio.Properties;
using Peak.Tools;
using UIUtilities.ModalManagement;
using Peak.Tools.Logger;
using UIUtilities.Alerts;
using UIUtilities;
using System.Security;
using Obberio.Technical.Alerts;

namespace Obberio
{
	public enum LoginDecisionOutcome
	{
		ProceedWithLocalUser,
		FailBadCredentials,
		FailNeedUpdate,
		FailServerError,
		FailOffline,
		FailGeneric
	}
}
