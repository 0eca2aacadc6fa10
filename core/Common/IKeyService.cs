namespace Elvavex.Common
{
    /// <summary>
    /// A service picked among others of its kind by a key.
    /// </summary>
    public interface IKeyService<TKey>
    {
        /// <summary>
        /// Higher wins when more services match the key.
        /// </summary>
        int Priority { get; }

        /// <summary>
        /// 0 when the service serves the key.
        /// </summary>
        int CompareKey(TKey compareTo);
    }
}
