/*
 * Merges a list of users into the local Users table: all stored rows are read once, then each
 * incoming user is matched by ID, inserted when absent and overwritten field by field when
 * present. Stored users absent from the list stay untouched.
 */
using EvleLio.Entity.Common;
using EvleLio.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EvleLio.DatabaseService.Common
{
    public class IMUserService : Repository<Users>
    {
        public async Task Save(List<Users> users)
        {
            var data = await Get();

            // An empty table takes the whole list in one InsertAll; if Get yields null, null <= 0
            // is false, so the loop runs and inserts each user singly, because the lookup in data
            // also gives null.
            if (data?.Count <= 0)
            {
                await InsertAll(users);
            }
            else
            {
                // A null users list makes the bound null, so the loop does not run.
                for (int i = 0; i < users?.Count; i++)
                {
                    var serverData = data?.FirstOrDefault(x => x.ID == users[i].ID);

                    if (serverData == null)
                    {
                        await Insert(users[i]);
                        continue;
                    }

                    serverData.CompanyID = users[i].CompanyID;
                    serverData.ID = users[i].ID;
                    serverData.DepartmentID = users[i].DepartmentID;
                    serverData.SalutationID = users[i].SalutationID;
                    serverData.FirstName = users[i].FirstName;
                    serverData.MiddleName = users[i].MiddleName;
                    serverData.LastName = users[i].LastName;
                    serverData.Phone = users[i].Phone;
                    serverData.Email = users[i].Email;                    
                    serverData.JobFunctionID = users[i].JobFunctionID;                    
                    serverData.UserName = users[i].UserName;
                    serverData.IsDeleted = users[i].IsDeleted;
                    await Update(serverData);
                }
            }
        }
    }
}
