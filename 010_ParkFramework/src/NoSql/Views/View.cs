/*
 * Base class for views. Get overloads query after updating the view; Peek overloads pass false so
 * the view is not updated first. Both validate the options and return an empty result for an empty
 * key set before calling the subclass's Get(bool, ViewOptions). Status changes the database
 * reports for this view's name are raised again through StatusChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peak.Tools;
using ParkFramework.Models;
using ParkFramework.Wrappers;

namespace ParkFramework.NoSql.Views {
	internal abstract class View<TResult> : IView<TResult> {
		public View(ICouchDatabase couchDB, string designDocumentName, string name, string version, bool grouped) {
			Name = name;
			DesignDocumentName = designDocumentName;
			CouchDB = couchDB;
			Version = version;
			Grouped = grouped;
			// Registers by view name only, so status changes the database reports under this name
			// reach this object.
			CouchDB.ListenViewStatusChanged(name, (status) => {
				StatusChanged.Execute(status);
			});
		}

		public event Action<ViewStatus> StatusChanged;

		public string DesignDocumentName { get; }
		public string Name { get; }
		public string Owner => CouchDB.Name;
		public ViewStatus Status => CouchDB.GetViewStatus(Name);
		public string Version { get; }
		protected ICouchDatabase CouchDB { get; }
		protected bool Grouped { get; private set; }

		public IReadOnlyCollection<TResult> Get() {
			return Get(new ViewOptions());
		}

		public IReadOnlyCollection<TResult> Get(string key) {
			if (key == null) {
				// A null single key returns an empty result, while the collection overload throws
				// on null.
				return ReadOnlyCollection.Empty<TResult>();
			}

			return Get(new ViewOptions {
				Keys = new[] { key }
			});
		}

		public IReadOnlyCollection<TResult> Get(IEnumerable<string> keys) {
			if (keys == null) {
				throw new ArgumentNullException(nameof(keys));
			}

			return Get(new ViewOptions {
				Keys = keys
			});
		}

		public IReadOnlyCollection<TResult> Get(ViewOptions options) {
			ValidateOptions(options);
			// A non-null but empty Keys returns an empty collection without querying; null Keys
			// goes on to the query.
			if (options.Keys != null && !options.Keys.Any()) {
				return ReadOnlyCollection.Empty<TResult>();
			}
			return Get(true, options);
		}

		public IReadOnlyCollection<TResult> Peek() {
			return Peek(new ViewOptions());
		}

		public IReadOnlyCollection<TResult> Peek(string key) {
			if (key == null) {
				// Same null-key rule as Get(string).
				return ReadOnlyCollection.Empty<TResult>();
			}

			return Peek(new ViewOptions {
				Keys = new[] { key }
			});
		}

		public IReadOnlyCollection<TResult> Peek(IEnumerable<string> keys) {
			if (keys == null) {
				throw new ArgumentNullException(nameof(keys));
			}

			return Peek(new ViewOptions {
				Keys = keys
			});
		}

		public IReadOnlyCollection<TResult> Peek(ViewOptions options) {
			ValidateOptions(options);
			if (options.Keys != null && !options.Keys.Any()) {
				// Same empty-key short-circuit as Get, so no request is sent.
				return ReadOnlyCollection.Empty<TResult>();
			}
			return Get(false, options);
		}

		public int GetCount() {
			return GetCount(true);
		}

		public int PeekCount() {
			return GetCount(false);
		}

		private void ValidateOptions(ViewOptions options) {
			// Limit is optional; zero passes and only negative values throw.
			if (options.Limit != null) {
				if (options.Limit < 0) {
					throw new ArgumentException("The limit must be equals or greater then 0", nameof(options.Limit));
				}
			}

			// MinKey and MaxKey must be set together: MinKey "a" with MaxKey null throws naming
			// MaxKey, and the reverse throws naming MinKey.
			if (options.MinKey == null && options.MaxKey != null) {
				throw new ArgumentNullException(nameof(options.MinKey), "The MinKey must be set if the MaxKey is set");
			}

			if (options.MinKey != null && options.MaxKey == null) {
				throw new ArgumentNullException(nameof(options.MaxKey), "The MaxKey must be set if the MinKey is set");
			}
		}

		protected abstract IReadOnlyCollection<TResult> Get(bool updateView, ViewOptions options);
		protected abstract int GetCount(bool updateView);
	}
}
