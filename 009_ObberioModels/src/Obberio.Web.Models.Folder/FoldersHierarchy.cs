/*
 * Models a tree of folders holding result entries, where items are soft-deleted through Deleted
 * flags instead of being removed. Lookups walk the tree depth-first from RootFolder. As they
 * descend, they set each visited folder's Path by combining the parent Path with the folder Name,
 * so Path is only current for folders a lookup has passed through. Folder's Name setter rewrites
 * Path on rename. IOrderedFolder exposes only non-deleted children, sorted by name, while the List
 * properties hold everything for serialization.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Peak.Tools;
using static Obberio.Web.Models.Folder.FoldersHierarchy;

namespace Obberio.Web.Models.Folder;

public class FoldersHierarchy
{
	public static readonly Guid QuickSearchId = new("ee1762a0-1a5e-4028-b799-4593f11d3459");
	public static readonly Guid FileStorageId = new("cdf8be66-fc0f-4f58-a42d-b99621434b92");

	public FoldersHierarchy()
	{
		RootFolder = new Folder();
	}

	public string? ModifiedBySessionId { get; set; }

	public Guid Id { get; set; }

	public Folder RootFolder { get; set; }

	public Folder? GetFolderOfResult(Guid resultId)
	{
		return GetFolderOfResultRecursive(RootFolder, resultId);
	}

	/// <summary>
	/// Skips deleted results and deleted subfolders, so a result inside a deleted folder is not
	/// found; returns the first folder, in depth-first order, that holds the id.
	/// </summary>
	private Folder? GetFolderOfResultRecursive(Folder currentFolder, Guid resultId)
	{
		if (currentFolder.Results.Where(r => !r.Deleted).Any(result => result.Id == resultId))
			return currentFolder;

		foreach (var folder in currentFolder.SubFolders.Where(f => !f.Deleted))
		{
			// The root's own Path is never set here, so child paths start from whatever the root
			// holds, which is empty by default.
			folder.Path = Path.Combine(currentFolder.Path, folder.Name);

			var r = GetFolderOfResultRecursive(folder, resultId);
			if (r != null)
				return r;
		}

		return null;
	}

	public Folder? GetFolder(Guid folderId, bool includeDeletedFolder)
	{
		return GetFolder(folderId, includeDeletedFolder, out _);
	}

	private Folder? GetFolder(Guid folderId, bool includeDeletedFolder, out Guid parentFolderId)
	{
		Folder? folder;
		// The root is checked directly because the recursive search only compares subfolders. It
		// is returned even when includeDeletedFolder is false and the root is Deleted.
		if (folderId == RootFolder.Id)
		{
			parentFolderId = Guid.Empty;
			folder = RootFolder;
		}
		else
			folder = GetFolderRecursive(folderId, RootFolder, includeDeletedFolder, out parentFolderId);
		return folder;
	}

	private Folder? GetFolderRecursive(Guid folderId, Folder parentFolder, bool includeDeletedFolder, out Guid parentFolderId)
	{
		// When deleted folders are excluded, the subtree of a deleted folder is not searched at
		// all.
		if (includeDeletedFolder || !parentFolder.Deleted)
		{
			foreach (var folder in parentFolder.SubFolders)
			{
				folder.Path = Path.Combine(parentFolder.Path, folder.Name);

				if (folder.Id == folderId)
				{
					// A deleted match breaks out of this level and returns null, so the siblings
					// after it in this folder are not searched.
					if (!includeDeletedFolder && folder.Deleted)
						break;

					parentFolderId = parentFolder.Id;

					return folder;
				}

				// parentFolderId is overwritten by each recursive call; on a hit it carries the
				// direct parent of the found folder.
				var folderResult = GetFolderRecursive(folderId, folder, includeDeletedFolder, out parentFolderId);
				if (folderResult != null)
					return folderResult;
			}
		}

		parentFolderId = Guid.Empty;
		return null;
	}

	/// <summary>
	/// Resolves a path split on slashes or backslashes into the chain of folders from the root,
	/// creating any missing folder along the way, so the call changes the tree. For example,
	/// "./a/b" pushes root, a and b, and Pop returns b. Only leading "." segments are skipped;
	/// later ones are treated as names.
	/// </summary>
	public Stack<Folder> GetFolderFromPath(string path)
	{
		var entries = path.Split(['\\', '/'], StringSplitOptions.RemoveEmptyEntries);

		var folders = new Stack<Folder>();
		var folder = RootFolder;
		folders.Push(folder);
		foreach (var entry in entries.SkipWhile(e => e == "."))
		{
			var subfolder = folder.SubFolders.FirstOrDefault(f => f.Name == entry && !f.Deleted);
			if (subfolder == null)
			{
				// A new folder gets a fresh Guid but no Path. A deleted folder with the same name
				// is ignored, so a new sibling with that name is added.
				subfolder = new Folder {Id = Guid.NewGuid(), Name = entry};
				folder.SubFolders.Add(subfolder);
			}
			folders.Push(subfolder);
			folder = subfolder;
		}
		return folders;
	}

	public bool HasElements()
	{
		// Looks only at the root's direct children and ignores deleted ones.
		return RootFolder.Results.Any(r => !r.Deleted) || RootFolder.SubFolders.Any(f => !f.Deleted);
	}

	/// <summary>
	/// Unlike the other lookups, this search includes deleted results and folders. hasDeletedParent
	/// reports whether any folder below the root on the way down is Deleted; the root's own flag
	/// and the result's own flag are not counted.
	/// </summary>
	public Result? GetResult(Guid id, out bool hasDeletedParent)
	{
		var tmp = GetResult(RootFolder, false);
		hasDeletedParent = tmp.HasDeletedParentFolder;
		return tmp.Result;

		(Result? Result, bool HasDeletedParentFolder) GetResult(Folder folder, bool parentDeleted)
		{
			var result = folder.Results.FirstOrDefault(r => r.Id == id);
			if (result != null)
				return (result, parentDeleted);

			foreach (var subFolder in folder.SubFolders)
			{
				var r = GetResult(subFolder, parentDeleted || subFolder.Deleted);
				// A miss returns default, which is (null, false), so any other tuple means the
				// result was found.
				if (!r.Equals(default((Result?, bool))))
					return r;
			}

			return default;
		}
	}

	public interface IOrderedFolder
	{
		Guid Id { get; }

		string Name { get; }

		bool Deleted { get; }

		bool CanRenameMoveOrDelete { get; }

		IEnumerable<IOrderedFolder> SubFolders { get; }
		IEnumerable<Result> Results { get; }
	}

	public class Folder : IOrderedFolder
	{
		private string _name;

		public Folder()
		{
			SubFolders = new List<Folder>();
			Results = new List<Result>();
			Path = string.Empty;
			CanRenameMoveOrDelete = true;
		}

		public Guid Id { get; set; }

		public string Name
		{
			get => _name;
			set
			{
				// When Path is set, the last occurrence of the old name in it is replaced with the
				// new one; for example, Path "a/b" renamed from "b" to "c" becomes "a/c".
				if (!Path.IsNullOrEmpty())
				{
					var changedIndex = Path.LastIndexOf(_name);

					var stringBuilder = new System.Text.StringBuilder(256);

					stringBuilder.Append(Path.Substring(0, changedIndex));
					stringBuilder.Append(value);
					stringBuilder.Append(Path.Substring(changedIndex + _name.Length));

					Path = stringBuilder.ToString();
				}

				_name = value;
			}
		}

		public bool Deleted { get; set; }

		/// <summary>
		/// Marks true as the default for Newtonsoft's default-value handling; the constructor sets
		/// the same value.
		/// </summary>
		[DefaultValue(true)]
		public bool CanRenameMoveOrDelete { get; set; }

		public List<Folder> SubFolders { get; private set; }

		public List<Result> Results { get; private set; }

		/// <summary>
		/// The interface views filter out deleted items and sort by name, and they are not
		/// serialized, so only the List properties reach the JSON.
		/// </summary>
		[JsonIgnore]
		IEnumerable<IOrderedFolder> IOrderedFolder.SubFolders
			=> SubFolders.Where(f => !f.Deleted).OrderBy(f => f.Name).Cast<IOrderedFolder>();

		[JsonIgnore]
		IEnumerable<Result> IOrderedFolder.Results
			=> Results.Where(r => !r.Deleted).OrderBy(r => r.Name);

		[JsonIgnore]
		public string Path { get; set; }

		/// <summary>
		/// Empty lists are left out of the JSON; ShouldSerializeResults below does the same.
		/// </summary>
		public bool ShouldSerializeSubFolders()
		{
			return SubFolders != null && SubFolders.Count > 0;
		}

		public bool ShouldSerializeResults()
		{
			return Results != null && Results.Count > 0;
		}
	}

// ReSharper disable once InconsistentNaming
	public class Result
	{
		public Guid Id { get; set; }

		public string Name { get; set; }

		public bool Deleted { get; set; }

		public string ModifiedDate { get; set; }

		public string ModifiedByUserFullName { get; set; }
	}
}
