/*
 * Pairs an expected and an actual count for workspace forms, archived forms and templates. Each
 * pair is labelled with the source it came from, and the result reports whether all three pairs
 * match.
 */
namespace Obberio.Synchronization
{
	public class SyncResult
	{
		public SyncResult(string expectedName, string actualName)
		{
			WorkspaceDocumentCounts = new DocumentCountCheck(expectedName, actualName);
			ArchivedDocumentCounts = new DocumentCountCheck(expectedName, actualName);
			TemplateCounts = new DocumentCountCheck(expectedName, actualName);
		}

		public DocumentCountCheck WorkspaceDocumentCounts { get; set; }
		public DocumentCountCheck ArchivedDocumentCounts { get; set; }
		public DocumentCountCheck TemplateCounts { get; set; }

		public bool IsValid()
		{
			// Valid only when every pair is equal, so a -1 on one side and a real count on the
			// other fails.
			return WorkspaceDocumentCounts.ActualCount == WorkspaceDocumentCounts.ExpectedCount &&
			       ArchivedDocumentCounts.ActualCount == ArchivedDocumentCounts.ExpectedCount &&
			       TemplateCounts.ActualCount == TemplateCounts.ExpectedCount;
		}

		public override string ToString()
		{
			// Each pair is printed on its own line, separated by CR LF.
			return $"Workspace documents: {WorkspaceDocumentCounts}\r\nArchivedDocuments: {ArchivedDocumentCounts}\r\nTemplates: {TemplateCounts}";
		}

		public class DocumentCountCheck
		{
			public DocumentCountCheck(string expectedName, string actualName)
			{
				ExpectedString = expectedName;
				ActualString = actualName;
			}

			public int ExpectedCount { get; set; }
			private string ExpectedString { get; }
			public int ActualCount { get; set; }
			private string ActualString { get; }

			public override string ToString()
			{
				// With labels Cloud and LocalView this gives, for example, Cloud: 12, LocalView:
				// 11.
				return $"{ExpectedString}: {ExpectedCount}, {ActualString}: {ActualCount}";
			}
		}
	}
}
