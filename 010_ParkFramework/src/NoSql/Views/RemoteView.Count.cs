namespace ParkFramework.NoSql.Views {
	internal partial class RemoteView<TResult> {
		protected override int GetCount(bool updateView) {
			Park.InternalLogger.Log("Counting remote view (" + Name + ") at url " + CouchDB.Name);
			if (Grouped) {
				return Get(updateView, new Models.ViewOptions()).Count;
			}
			return CouchDB.QueryViewCount(DesignDocumentName, Name, updateView);
		}
	}
}
