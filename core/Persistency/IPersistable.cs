using System;

namespace Elvavex.Persistency
{
    /// <summary>
    /// A stored record.
    /// </summary>
    public interface IPersistable
    {
        string UUID { get; set; }

        /// <summary>
        /// True while the object is only a key (not loaded from the store).
        /// </summary>
        bool IsDummy { get; set; }

        DateTime UtcCreationDate { get; set; }

        DateTime UtcLastModificationDate { get; set; }

        string UserId { get; set; }

        /// <summary>
        /// Copies the key context of the dummy this record was loaded from.
        /// </summary>
        void Init(IPersistable dummy);
    }
}
