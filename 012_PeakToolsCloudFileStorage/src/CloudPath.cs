using Peak.Tools.CloudFileStorage.CloudPathExtensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Peak.Tools.CloudFileStorage
{
    /// <summary>
    /// Provides methods to work on cloud path that mimick the ones for local path.
    /// </summary>
    public static class CloudPath
    {

        /// <summary>
        /// The directory separator character.
        /// </summary>
        public static readonly char DirectorySeparatorChar = '/';

        /// <summary>
        /// Combines an array of strings into a path.
        /// </summary>
        /// <param name="paths">The array of parts of the path.</param>
        /// <exception cref="System.ArgumentNullException">One of the strings in the array is null</exception>
        /// <returns>The combined paths.</returns>
        public static string Combine(IEnumerable<string> paths)
        {
            if (paths == null)
            {
                throw new ArgumentNullException(nameof(paths), "No path was supplied");
            }
            
            // The sequence is enumerated once into an array, and the array overload then does all
            // the validation.
            return Combine(paths.ToArray());
        }

        /// <summary>
        /// Combines an array of strings into a path.
        /// </summary>
        /// <param name="paths">The array of parts of the path.</param>
        /// <exception cref="System.ArgumentNullException">One of the strings in the array is null</exception>
        /// <returns>The combined paths.</returns>
        public static string Combine(params string[] paths)
        {
            // An empty array is reported as ArgumentNullException, the same as a null array.
            if (paths == null || paths.Length == 0)
            {
                throw new ArgumentNullException(nameof(paths), "No path was supplied");
            }

            if (paths.Any(c => c == null))
            {
                throw new ArgumentNullException(nameof(paths), "A null path was found");
            }

            // Path.Combine drops every earlier part when a later part is rooted, so ("a", "/b")
            // yields "/b" before normalization.
            return Path.Combine(paths.Select(d => d).ToArray()).NormalizePath();
        }

        /// <summary>
        /// <para>
        /// Combines the <paramref name="relativePath"/> with the <paramref name="rootPath"/>
        /// only if the full result path is under <paramref name="rootPath"/>.
        /// </para>
        /// <para>
        /// This prevents directory traversal attacks where an external client, such as a sync client, sends a forged request to a sharing service
        /// that allows access to a folder by providing you a relative path, in order to download files from other folders.
        /// </para>
        /// </summary>
        /// <param name="rootPath">The path of the share root folder.</param>
        /// <param name="relativePath">The relative path from the <paramref name="rootPath"/>.</param>
        /// <param name="fullPath">The full path result if safe.</param>
        /// <exception cref="System.ArgumentNullException">When <paramref name="rootPath"/> is null.</exception>
        /// <returns>True if the relative path is safe; false if the path is "outside" the root path, and therefore a directory traversal attack.</returns>
        public static bool TryCombineUnderRoot(string rootPath, string relativePath, out string? fullPath)
        {
            if (rootPath == null)
            {
                throw new ArgumentNullException( nameof(rootPath), "The root path is null");
            }

            // The out value is cleared first, so every false return leaves fullPath null.
            fullPath = null;

            // Traversal segments and drive-qualified paths are rejected before any composition
            // takes place.
            if (!IsSafeRelativePath(relativePath))
            {
                return false;
            }

            var normalizedRootPath = rootPath.NormalizePath();

            // A null, empty, or root-only relative path resolves to the share root itself. No composition is needed.
            var trimmedRelativePath = relativePath == null ? string.Empty : relativePath.Trim(DirectorySeparatorChar);

            // Leading separators are trimmed because a rooted relative part would make Combine
            // discard the root. For example, "/docs/a.txt" becomes "docs/a.txt" and is appended
            // under the root.
            var candidatePath = string.IsNullOrEmpty(trimmedRelativePath) ? normalizedRootPath : Combine(normalizedRootPath, trimmedRelativePath);
            
            // This prefix test is ordinal and case-sensitive, unlike IsUnderFolder, which ignores
            // case.
            if (!candidatePath.StartsWith(normalizedRootPath, StringComparison.Ordinal))
            {
                return false;
            }

            fullPath = candidatePath;
            return true;
        }

        /// <summary>
        /// Gets a value indicating whether a relative path contains no traversal segment.
        /// </summary>
        public static bool IsSafeRelativePath(string relativePath)
        {
            // Null or empty counts as safe. TryCombineUnderRoot resolves it to the root itself.
            if (string.IsNullOrEmpty(relativePath))
            {
                return true;
            }

            // A second character of ':' marks a drive-qualified path such as "C:x", which is never
            // relative.
            if (relativePath.Length >= 2 && relativePath[1] == ':')
            {
                return false;
            }

            var backSlash = '\\';

            // Both separators are split on, so "a\..\b" is caught as well as "a/../b". Empty
            // segments, such as those from "a//b", are allowed.
            var segments = relativePath.Split(new char[] { DirectorySeparatorChar, backSlash });

            foreach (var segment in segments)
            {
                // Only whole segments are matched. "..." and "a..b" pass, while a lone "." is
                // rejected even though it does not climb.
                if (segment == ".." || segment == ".")
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets a value indicating whether a given path is contained by the given folder.
        /// Both paths are assumed to use the cloud file storage normalized separator.
        /// </summary>
        /// <param name="path">The path to check.</param>
        /// <param name="folderPath">The folder path.</param>
        public static bool IsUnderFolder(string path, string folderPath)
        {
            // A null path or an empty folder yields false instead of throwing.
            if (path == null || string.IsNullOrEmpty(folderPath))
            {
                return false;
            }

            // A path with a "." or ".." segment, or with a drive letter, is never reported as
            // under any folder.
            if (!IsSafeRelativePath(path))
            {
                return false;
            }

            // Exactly one trailing separator is ensured, so folder "/docs" does not match
            // "/docs2/x". Both "/docs" and "/docs/" become "/docs/".
            var folderWithSeparator = $"{folderPath.TrimEnd(DirectorySeparatorChar)}{DirectorySeparatorChar}";

            // The length must be strictly greater, so the folder path itself, "/docs/", is not
            // under itself.
            return path.Length > folderWithSeparator.Length
                && path.StartsWith(folderWithSeparator, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets the directory of the <paramref name="path" />.
        /// </summary>
        public static string GetDirectoryName(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path), "The path is null");
            }

            // Only '/' is treated as a separator, so "a\b" has no directory and yields an empty
            // string.
            var directoryNameIndex = path.LastIndexOf(DirectorySeparatorChar);
            if (directoryNameIndex == -1)
            {
                return string.Empty;
            }

            // "/a" yields "/", while "/" alone yields null.
            if (directoryNameIndex == 0)
            {
                return path.Length != 1 ? DirectorySeparatorChar.ToString() : null;
            }

            // "a/b/c" yields "a/b", and "a/b/" yields "a/b".
            return path[0..directoryNameIndex];
        }

        /// <summary>
        /// Determines whether the specified local file path has an extension.
        /// </summary>
        public static bool HasExtension(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path), "The path is null");
            }

            // This and the helpers below delegate to System.IO.Path, so they follow the host
            // platform's separator rules rather than '/' alone.
            return Path.HasExtension(path);
        }

        /// <summary>
        /// Gets the extension of the specified local file path.
        /// </summary>
        public static string GetExtension(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path), "The path is null");
            }

            return Path.GetExtension(path);
        }

        /// <summary>
        /// Gets the file name and extension of the specified local file path .
        /// </summary>
        public static string GetFileName(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path), "The path is null");
            }

            return Path.GetFileName(path);
        }

        /// <summary>
        /// Gets the file name of the specified local file path without the extension.
        /// </summary>
        public static string GetFileNameWithoutExtension(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path), "The path is null");
            }

            return Path.GetFileNameWithoutExtension(path);
        }

        /// <summary>
        /// Gets the absolute path of the specified local file path.
        /// </summary>
        public static string GetFullPath(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path), "The path is null");
            }

            // The path is resolved against the current working directory of the process, not
            // against any cloud root.
            return Path.GetFullPath(path);
        }

        /// <summary>
        /// Retrieves an array containing the characters that are not allowed in local file names.
        /// </summary>
        public static char[] GetInvalidFileNameChars()
        {
            // The set comes from the host platform, not from any cloud storage.
            return Path.GetInvalidFileNameChars();
        }
    }
}
