/*
 * Hands out unique file names within one instance by counting requests per name: the first request
 * gets the name unchanged, and later ones get a numbered suffix before the extension.
 */
using System;
using System.Collections.Concurrent;
using System.IO;

namespace Peak.Tools
{
    public class FolderItemNameHelper
    {
        private ConcurrentDictionary<string, int> _itemNames = new();

        public string GetUniqueName(string itemName)
        {
            if (itemName.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(itemName));
            }

            // Anything with a directory part is rejected, because Path.GetFileName would then
            // differ from the input.
            if (Path.GetFileName(itemName) != itemName)
            {
                throw new ArgumentException($"{nameof(itemName)}: cannot be a path.");
            }

            var count = _itemNames.AddOrUpdate(itemName, 
                key => 1, 
                (key, existingCount) => existingCount + 1);
            
            if (count == 1)
            {
                return itemName;
            }
            
            // Example: the third request for "a.txt" has count 3 and returns "a (2).txt".
            return $"{Path.GetFileNameWithoutExtension(itemName)} ({count - 1}){Path.GetExtension(itemName)}";
        }
    }
}
