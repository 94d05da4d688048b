using System;
using Obberio.Models;
using Obberio.Workspace;
using Obberio.Workspace.Nest;

namespace Obberio
{
	public class WorkspaceManagerFactory : IWorkspaceManagerFactory
	{
		public event Action<WorkspaceManager> Created;

		public IWorkspaceManager CreateNestWorkspace(User user, string companyId)
		{
			var workspaceManager = new NestWorkspaceManager(user, companyId);
			Created?.Invoke(workspaceManager);

			return workspaceManager;
		}

		public IStandardWorkspaceManager CreateStandardWorkspace(User user, string companyId)
		{
			var workspaceManager = new StandardWorkspaceManager(user, companyId);
			Created?.Invoke(workspaceManager);

			return workspaceManager;
		}
	}
}
