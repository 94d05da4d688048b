/*
 * Holds a set of namespace prefixes that decide which namespaces are included. An empty set
 * includes every namespace. A namespace also matches any namespace nested under a listed one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Peak.Tools.Logger.Models
{
    public class LogFilters
    {
        public LogFilters()
        {
            Namespaces = new List<string>();
        }

        /// <summary>
        /// Holds each namespace once; adds skip duplicates and removes of absent entries do
        /// nothing.
        /// </summary>
        private IList<string> Namespaces { get; set; }

        public void AddNamespaceOfClass<T>()
        {
            AddNamespaceOfClass(typeof(T));
        }

        public void AddNamespaceOfClass(Type type)
        {
            // A null type is ignored instead of throwing.
            if (Type.Equals(type, null))
            {
                return;
            }

            if(Namespaces.Contains(type.Namespace))
            {
                return;
            }

            Namespaces.Add(type.Namespace);
        }

        public void RemoveNamespaceOfClass<T>()
        {
            RemoveNamespaceOfClass(typeof(T));
        }

        public void RemoveNamespaceOfClass(Type type)
        {
            if (Type.Equals(type, null))
            {
                return;
            }

            Namespaces.Remove(type.Namespace);
        }

        public void Clear()
        {
            Namespaces.Clear();
        }

        public bool IsIncluded(string ns)
        {
            // Matches whole segments only. With "Peak.Tools" listed, "Peak.Tools" and
            // "Peak.Tools.Logger" are included, but "Peak.ToolsX" is not, because the character
            // after the prefix must be '.'.
            return Namespaces.Count == 0 || Namespaces.Any(itemNs => ns.StartsWith(itemNs) && (ns.Length == itemNs.Length || ns.ElementAt(itemNs.Length) == '.'));
        }

        /// <summary>
        /// These overrides keep the base behaviour and only hide the members from editor
        /// completion.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override bool Equals(object? obj)
        {
            return base.Equals(obj);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override string ToString()
        {
            return base.ToString()!;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public new Type GetType()
        {
            return base.GetType();
        }
    }
}
