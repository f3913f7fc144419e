using System;

namespace Circuit
{
    /// <summary>
    /// One entry of a repository's undo history.
    /// </summary>
    public class RevisionHistoryItem
    {
        public string Title { get; set; }
        public DateTime Time { get; set; }
        /// <summary>
        /// True for the revisions at or before the current one.
        /// </summary>
        public bool IsActive { get; set; }
    }
}
