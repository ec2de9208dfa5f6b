/*
 * Keeps ActiveSession rows keyed by app name, switching their IsActive flag, and finds the row for
 * a Session by matching SessionId to its Token.
 */
using EvleLio.Entity.Common;
using EvleLio.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvleLio.DatabaseService.Common
{
    public class ActiveSessionService : Repository<ActiveSession>
    {
        public async Task<ActiveSession> GetActiveSessionInDb(Session session)
        {
           return  await Get(x => x.SessionId == session.Token);
        }

        /// <summary>
        /// Matches on the appName argument, not activeSession.AppName; a found row changes only
        /// IsActive and ModifieDate, otherwise activeSession is inserted unchanged.
        /// </summary>
        public async Task<int> Save(ActiveSession activeSession, string appName)
        {
            var serverActiveSession = await Get(x => x.AppName == appName);

            if (serverActiveSession != null)
            {
                serverActiveSession.IsActive = activeSession.IsActive;
                serverActiveSession.ModifieDate = DateTime.UtcNow;

                return await Update(serverActiveSession);
            }
            else
            {
                return await Insert(activeSession);
            }
        }

        public async Task<int> ActivateAppSession(string appName)
        {
            var serverActiveSession = await Get(x => x.AppName == appName);

            if (serverActiveSession != null)
            {
                serverActiveSession.IsActive = true;
                return await Update(serverActiveSession);
            }

            // When no row exists for appName, nothing is written and 0 is returned.
            return 0;
        }

        /// <summary>
        /// Returns every row, inactive ones included.
        /// </summary>
        public async Task<List<ActiveSession>> GetActiveSessions()
        {
            return await Get();
        }
    }
}
