namespace PilgrimFramework.Models
{
    /// <summary>
    /// All three flags start false. The With* methods turn one on each.
    /// </summary>
    public class GetOptions
    {
        public bool Conflicts { get; set; }
        public bool Revs { get; set; }
        public bool IncludeDeleted { get; set; }

        /// <summary>
        /// Create a <see cref="GetOptions"/> configured for fetching conflicts.
        /// </summary>

        public static GetOptions GetConflicts()
        {
            // Each factory returns a fresh instance, so no options object is shared. Combine them
            // by chaining, e.g. GetConflicts().WithRevs().
            return new GetOptions().WithConflicts();
        }

        /// <summary>
        /// Create a <see cref="GetOptions"/> configured for fetching all revisions.
        /// </summary>

        public static GetOptions GetRevs()
        {
            return new GetOptions().WithRevs();
        }

        /// <summary>
        /// Create a <see cref="GetOptions"/> configured for fetching deleted docs.
        /// </summary>

        public static GetOptions GetDeleted()
        {
            return new GetOptions().WithDeleted();
        }

        /// <summary>
        /// Configures the <see cref="GetOptions"/> for fetching conflicts.
        /// </summary>

        public GetOptions WithConflicts()
        {
            // This mutates and returns the same instance, so chained calls all accumulate on one
            // object.
            this.Conflicts = true;
            return this;
        }

        /// <summary>
        /// Configures the <see cref="GetOptions"/> for fetching all revisions.
        /// </summary>

        public GetOptions WithRevs()
        {
            this.Revs = true;
            return this;
        }

        /// <summary>
        /// Configures the <see cref="GetOptions"/> for fetching deleted docs.
        /// </summary>

        public GetOptions WithDeleted()
        {
            this.IncludeDeleted = true;
            return this;
        }
    }
}
