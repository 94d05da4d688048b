/*
 * Counts workspace forms, archived forms and templates from the local views and from the company's
 * remote cloud database, optionally limited to what the current user's tags grant.
 * LocalViewSyncChecker compares the two sets of counts. It fetches the cloud counts first and
 * gives up without a result when they are null. It then reads the local counts without permissions
 * and packs both into a SyncResult, whose validity drives the failure bookkeeping in SyncChecker.
 * A value of -1 marks a count that could not be computed.
 */
using Peak.Tools;
using Peak.Tools.Logger;
using Peak.Tools.Reachable;
using Obberio.Models;
using System;
using System.Linq;

using PeakConstants = Obberio.PeakConstants;

namespace Obberio.Synchronization
{
	/// <summary>
	/// Utility class to get the number of documents in the database
	/// </summary>
	public static class DocumentCountsGetter
	{
		/// <summary>
		/// Return the number of documents in the local workspace
		/// </summary>
		/// <param name="shouldConsiderPermissions">Whether or not the function should consider the user permissions</param>
		public static DocumentCounts GetLocalViewDocumentCounts(bool shouldConsiderPermissions)
		{
			DocumentCounts localViewDocumentCounts = new DocumentCounts();

			if (shouldConsiderPermissions)
			{
				var userTags = ApplicationProvider.Instance.CurrentWorkspaceManager.User.Permissions.UserTags.ToArray();

				// The first key array selects forms whose archived key is the string form of
				// false, so only non-archived forms are counted, further limited by the user's
				// tags.
				localViewDocumentCounts.InWorkspace = ViewContainer.FormsLiteByIsArchivedAndUserTags.PeekCount(new string[] { false.ToString() }, userTags);
				// With permissions the archive count is not derived at all and is marked -1.
				localViewDocumentCounts.InArchive = -1;

				localViewDocumentCounts.Templates = ViewContainer.TemplatesLiteByTags.PeekCount(null, userTags);
			}
			else
			{
				localViewDocumentCounts.InWorkspace = ViewContainer.FormsLiteByIsArchivedAndUserTags.PeekCount(new string[] { false.ToString() }, null);
				// The archive count is everything minus the non-archived count: 120 forms with 100
				// non-archived gives 20.
				localViewDocumentCounts.InArchive = ViewContainer.FormsLite.PeekCount() - localViewDocumentCounts.InWorkspace;

				localViewDocumentCounts.Templates = ViewContainer.TemplatesLite.PeekCount();
			}

			return localViewDocumentCounts;
		}

		/// <summary>
		/// Return the number of documents in the Web database
		/// </summary>
		public static DocumentCounts GetWebDocumentCounts(bool shouldConsiderPermissions, System.Collections.Generic.HashSet<string> userTags)
		{
			// Stays null when the cloud URI is unreachable, so the method then returns null rather
			// than zero counts.
			DocumentCounts cloudDocumentCounts = null;

			try
			{
				if (Reachability.IsUriReachable(ParkHelper.Instance.GetCloudDatabaseUri(ApplicationProvider.Instance.CurrentWorkspaceManager.CompanyId), default))
				{
					cloudDocumentCounts = new DocumentCounts();

					ParkFramework.IRemoteParkDB remoteDatabase = ParkHelper.Instance.GetRemoteCompanyDatabase(
						ApplicationProvider.Instance.CurrentWorkspaceManager.CompanyId,
						ApplicationProvider.Instance.RefreshableCredentials);

					// The && short-circuits, so userTags is only read when permissions are
					// requested, which lets callers pass null with false. An empty tag set falls
					// back to the unfiltered count views.
					if (shouldConsiderPermissions && userTags.Count > 0)
					{
						try
						{
							cloudDocumentCounts.Templates = remoteDatabase.Views
								.Remote<TemplateModelLite>(PeakConstants.View.TemplateModelLite.DesignDocumentName, PeakConstants.View.TemplateModelLite.Name)
								.Get()
								.Count(template => User.HasAccessToTags(userTags, template.Tags));
						}
						catch (Exception ex) when (ex.IsDueToOffline())
						{
							cloudDocumentCounts.Templates = -1;
						}

						try
						{
							// All form rows are pulled and filtered client-side by tag access,
							// then materialised once so both counts below reuse the same list.
							var accessibleForms = remoteDatabase.Views
								.Remote<FormModelLite>(PeakConstants.View.FormModelLite.DesignDocumentName, PeakConstants.View.FormModelLite.Name)
								.Get()
								.Where(form => User.HasAccessToTags(userTags, form.Tags))
								.ToList();

							cloudDocumentCounts.InArchive = accessibleForms.Count(form => form.IsArchived);
							// Workspace is the accessible remainder: 50 accessible forms with 8
							// archived gives 42.
							cloudDocumentCounts.InWorkspace = accessibleForms.Count - cloudDocumentCounts.InArchive;
						}
						catch (Exception ex) when (ex.IsDueToOffline())
						{
							cloudDocumentCounts.InArchive = -1;
							cloudDocumentCounts.InWorkspace = -1;
						}
					}
					else
					{
						try
						{
							// FirstOrDefault yields 0 when the count view returns no rows.
							cloudDocumentCounts.Templates = remoteDatabase.Views
								.Remote<int>(PeakConstants.View.TemplateModelCount.DesignDocumentName, PeakConstants.View.TemplateModelCount.Name)
								.Get()
								.FirstOrDefault();
						}
						catch (Exception ex) when (ex.IsDueToOffline())
						{
							cloudDocumentCounts.Templates = -1;
						}

						try
						{
							var formCounts = remoteDatabase.Views
								.Remote<FormCountByIsArchived>(PeakConstants.View.FormModelCountByIsArchived.DesignDocumentName, PeakConstants.View.FormModelCountByIsArchived.Name, false, true)
								.Get()
								.ToList();

							// A missing archived or non-archived group counts as 0.
							cloudDocumentCounts.InArchive = formCounts.FirstOrDefault(count => count.IsArchived)?.FormCount ?? 0;
							cloudDocumentCounts.InWorkspace = formCounts.FirstOrDefault(count => !count.IsArchived)?.FormCount ?? 0;
						}
						catch (Exception ex) when (ex.IsDueToOffline())
						{
							cloudDocumentCounts.InArchive = -1;
							cloudDocumentCounts.InWorkspace = -1;
						}
					}
				}

				return cloudDocumentCounts;
			}
			catch (Exception ex)
			{
				if (!ex.IsDueToOffline())
				{
					Logger.Log("Error while trying to get remote document count", ex);
				}

				return null;
			}
		}
	}

	/// <summary>
	/// Treats the cloud counts as expected and the local view counts as actual, without permission
	/// filtering.
	/// </summary>
	public class LocalViewSyncChecker : SyncChecker
	{
		public LocalViewSyncChecker() : base("LocalView")
		{
			// Checks every 240000 ms, the same four minutes as
			// Constants.DefaultLocalViewSyncCheckInterval.
			SleepDelay = 240000;
		}

		/// <summary>
		/// The base constructor reads and may rewrite this before this class's constructor body
		/// runs, so it must stay backed by the persisted DatabaseInformations value and not by
		/// instance fields.
		/// </summary>
		protected override DatabaseInformations.SavedSynchronizationCheckStatus SyncCheckStatus
		{
			get => DatabaseInformations.LastLocalViewSyncCheckStatus;
			set => DatabaseInformations.LastLocalViewSyncCheckStatus = value;
		}

		public override void Check()
		{
			SyncResult syncResult = GenerateSyncResult();
			// A null result means the cloud counts were unavailable. The failure count and stored
			// results are left untouched, so an offline period neither counts as a failure nor
			// clears one.
			if (syncResult == null)
			{
				return; //Do not save sync result
			}

			if (!syncResult.IsValid())
			{
				// Incremented before registering, because RegisterInvalidSyncResult logs and
				// changes status when this count reaches the threshold.
				FailedSyncCount++;

				RegisterInvalidSyncResult(syncResult);
			}
			else
			{
				ClearSyncErrors();
			}
		}

		private SyncResult GenerateSyncResult()
		{
			DocumentCounts webDocumentCounts = DocumentCountsGetter.GetWebDocumentCounts(false, null);
			if (webDocumentCounts == null)
			{
				return null; //Do not save sync result
			}

			DocumentCounts localViewDocumentCounts = DocumentCountsGetter.GetLocalViewDocumentCounts(false);

			bool hasAccessToArchives = ApplicationProvider.Instance.CurrentWorkspaceManager.HasAccessToArchives;

			// The nested initializers set counts on the DocumentCountCheck objects the constructor
			// created, keeping the Cloud and LocalView labels. Without archive access the actual
			// archive count is copied from the expected one, so archives never cause a mismatch. A
			// -1 from a cloud query that went offline is compared like any other count.
			return new SyncResult("Cloud", "LocalView")
			{
				WorkspaceDocumentCounts =
				{
					ExpectedCount = webDocumentCounts.InWorkspace,
					ActualCount = localViewDocumentCounts.InWorkspace
				},

				ArchivedDocumentCounts =
				{
					ExpectedCount = webDocumentCounts.InArchive,
					ActualCount = hasAccessToArchives ? localViewDocumentCounts.InArchive : webDocumentCounts.InArchive
				},

				TemplateCounts =
				{
					ExpectedCount = webDocumentCounts.Templates,
					ActualCount = localViewDocumentCounts.Templates
				}
			};
		}
	}
}
