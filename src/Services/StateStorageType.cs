namespace Elvavex.Web.Services
{
    /// <summary>
    /// Chooses where state is stored; each choice differs in scope and lifetime.
    /// </summary>
    public enum StateStorageType
    {
        /// <summary>
        /// State stored on the server.
        /// </summary>
        Sql,

        /// <summary>
        /// State stored in the cookie.
        /// </summary>
        Cookie,

        /// <summary>
        /// State stored in the local storage   (shared with other tabs and surviving browser close). 
        /// </summary>
        LocalStorage,


        /// <summary>
        /// State stored in the session storage  (separated per tab and deleted after tab is closed). 
        /// </summary>
        SessionStorage,
    }
}
