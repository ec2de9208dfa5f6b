using EvleLio.Entity.FS;
using System.Threading.Tasks;

namespace FSMobileApp.Services.User
{
    /// <summary>
    /// Represents model
    /// that exposes contract for
    /// web and mock user web service
    /// </summary>
    public interface IUserService
    {
        /// <summary>
        /// Authorizes the use
        /// using given credentials 
        /// and retrieves the userID
        /// </summary>
        /// <returns>User ID.</returns>
        /// <param name="user">User credentials.</param>
        Task<EvleLio.Entity.FS.User> AuthorizeUser(EvleLio.Entity.FS.User user);

        /// <summary>
        /// Synchronous, and it takes the same User type that AuthorizeUser returns, so it can be
        /// applied to that result.
        /// </summary>
        EvleLio.Entity.FS.User GetAppMode(EvleLio.Entity.FS.User user);
    }
}
