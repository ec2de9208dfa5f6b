/*
 * Stores a signed-in user and the state tied to it. The user row is upserted by ID, and its
 * locations and security roles are saved only when the lists are non-empty. An active-session
 * record and a Session record are then always written from the user's token and credentials.
 */
using System;
using System.Threading.Tasks;
using EvleLio.Entity.Common;
using EvleLio.Entity.FS;
using EvleLio.Utils;

namespace EvleLio.DatabaseService.FS
{
    public class UserService : Repository<User>
    {
        public async Task Save(User user, string appName = "")
        {
            var check = await Get(x => x.ID == user.ID);
            // On update, the incoming user object is saved as it is, rather than having its fields
            // copied onto the stored row as other services here do.
            if (check != null)
            {
                await UpdateWithChildren(user);
            }
            else
            {
                await InsertWithChildren(user);
            }
            if (user.Locations?.Count > 0)
            {
                await DataManager.Instance.LocationStockService.Save(user.Locations);
            }
            if (user.SecurityRoles?.Count > 0)
            {
                await DataManager.Instance.SecurityRoleService.Save(user.SecurityRoles);
            }

            // The active session is keyed by the user's ID and carries the token as SessionId.
            // appName is empty when the caller omits it.
            await DataManager.Instance.ActiveSessionService.Save(new Entity.Common.ActiveSession()
            {
                ID = user.ID,
                AppName = appName,
                IsActive = true,
                SessionId = user.Token,
                CreatedDate = DateTime.Now,
                ModifieDate = DateTime.Now
            }, appName);

            await DataManager.Instance.SessionService.Save(new Session()
            {
                Email = user.Email,
                FirstName = user.FirstName,
                Id = user.ID,
                IsRememberMe = user.IsRememberMe,
                LastName = user.LastName,
                Password = user.Password,
                Token = user.Token,
                UserName = user.UserName,
                UserNameSuffix = user.UserNameSuffix,
                Mnemonic = Convert.ToString(user.mnemonic)
            });
        }
    }
}
