using Obberio.Models;
namespace Obberio
{
	public interface IWorkspaceManagerFactory
	{
		IWorkspaceManager CreateNestWorkspace(User user, string companyId);
		IStandardWorkspaceManager CreateStandardWorkspace(User user, string companyId);
	}
}
