/*
 * Stores the signed-in user's Session rows, keyed by UserName: Save upserts a row, GetUserInfoInDb
 * and UpdateStockLocation find one by name, and GetSession takes whichever row the table yields
 * first.
 */
using EvleLio.Entity.Common;
using EvleLio.Utils;
using SQLite;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace EvleLio.DatabaseService.Common
{
    public class SessionService : Repository<Session>
    {
        public async Task<Session> GetUserInfoInDb(string userName)
        {
            return await Get(x => x.UserName == userName);
        }

        /// <summary>
        /// An existing row with the same UserName gets the listed fields overwritten while its
        /// other columns keep their stored values; with no match the passed session is inserted as
        /// given.
        /// </summary>
        public async Task<int> Save(Session session)
        {
            var serverSession = await Get(x => x.UserName == session.UserName);

            if (serverSession != null)
            {
                serverSession.FirstName = session.FirstName;
                serverSession.LastName = session.LastName;
                serverSession.Password = session.Password;
                serverSession.Email = session.Email;
                serverSession.Token = session.Token;
                serverSession.UserNameSuffix = session.UserNameSuffix;
                serverSession.IsRememberMe = session.IsRememberMe;                
                serverSession.Mnemonic = session.Mnemonic;

                return await Update(serverSession);
            }

            return await Insert(session);
        }

        public async Task<Session> GetSession()
        {
            // Any failure is printed and swallowed, so null means either an empty table or a
            // failed read.
            try
            {
                // With several stored users this returns the first row Get yields, not one chosen
                // by name.
                return (await Get())?.FirstOrDefault();
            }
            catch(Exception ex)
            {
                Utils.Common.PrintMessage("SessionService >> GetSession: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// The user's stock location (its Mnemonic) in the session row shared with the inventory
        /// app; 0 when the user has no session row.
        /// </summary>
        public async Task<int> UpdateStockLocation(string userName, string mnemonic)
        {
            var session = await Get(x => x.UserName == userName);
            if (session == null)
                return 0;

            session.Mnemonic = mnemonic;
            return await Update(session);
        }
    }
}
