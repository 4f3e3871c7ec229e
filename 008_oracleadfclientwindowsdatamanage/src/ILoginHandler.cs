using System.Diagnostics.CodeAnalysis;

namespace oracle.adf.client.windows.datamanager
{
    /// <summary>
    /// This interface defines an object which can deal with user session 
    /// authentication with the remote agent (and can confirm whether the 
    /// user session is still valid with an already-known session cookie).
    /// </summary>
    public interface ILoginHandler
    {
        /// <summary>
        /// Logs in.
        /// </summary>
        void Login();

        /// <summary>
        /// Logs out.
        /// </summary>
        void Logout();

        /// <summary>
        /// Makes a very low-overhead call to the server in order to confirm that
        /// it is possible to connect.
        /// </summary>
        /// <returns></returns>
        bool ConfirmCanAttemptConnection();

        /// <summary>
        /// Sets the session handler for this login handler. 
        /// </summary>
        ISessionHandler SessionHandler { set; }

    }
}
