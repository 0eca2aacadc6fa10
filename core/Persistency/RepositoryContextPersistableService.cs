using Elvavex.Contents;

namespace Elvavex.Persistency
{
    /// <summary>
    /// Stores content rows of T through RepositoryDbContext, in the item's Repository ("base" when
    /// not set): the descendant service where the stored type is T itself.
    /// </summary>
    public class RepositoryContextPersistableService<T> : RepositoryContextPersistableDescendantService<T, T> where T : ContentBase
    {
    }
}
