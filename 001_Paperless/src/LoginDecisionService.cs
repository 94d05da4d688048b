using Obberio.Models;
using Obberio.Properties;
using Peak.Tools;
using Peak.Tools.Logger;
using System.Security;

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
