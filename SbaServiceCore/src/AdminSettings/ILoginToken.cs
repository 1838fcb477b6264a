using System;

namespace SbaServiceCore.AdminSettings
{
    /// <summary>
    /// Interface exposing login token properties and methods
    /// </summary>
    public interface ILoginToken
    {
        /// <summary>
        /// Token identifier
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Event flagging token invalid
        /// </summary>
        event EventHandler TokenInvalid;

        /// <summary>
        /// Method to return the token validity
        /// </summary>
        /// <returns></returns>
        bool IsTokenValid();
    }
}
