using System.Net;

namespace oracle.adf.client.windows.datamanager
{
    /// <summary>
    /// This interface defines the entity that provides even more specialized handling 
    /// for the user session.
    /// </summary>
    public interface ISessionHandler
    {
        /// <summary>
        /// Gets or sets the cookies, that record state parameters like login session.
        /// </summary>
        CookieCollection Cookies { get; set; }

        /// <summary>
        /// Call to handle local needs to force a new user session.
        /// </summary>
        void InvalidateSession();

        /// <summary>
        /// Determines whether this user session is authenticated.
        /// </summary>
        /// <returns>
        /// 	<c>True</c> if authenticated; otherwise, <c>False</c>.
        /// </returns>
        bool IsSessionAuthenticated();

        /// <summary>
        /// Terminates the user session.
        /// </summary>
        void TerminateSession();
    }
}
