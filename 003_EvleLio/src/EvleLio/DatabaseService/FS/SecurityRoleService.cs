/*
 * Save upserts security roles together with their child data: each role's ID is looked up, then
 * the incoming role itself is written through UpdateWithChildren when a row exists or
 * InsertWithChildren when it does not.
 */
using EvleLio.Entity.FS;
using EvleLio.Utils;
using EvleLio.Utils.Connection;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvleLio.DatabaseService.FS
{
    public class SecurityRoleService : Repository<SecurityRole>
    {
        public async Task Save(List<SecurityRole> securityRoles)
        {
            foreach (var securityRole in securityRoles)
            {
                // The fetched row only decides the branch; none of its values are used.
                var sr = await Get(x => x.ID == securityRole.ID, DBType.Default);
                if (sr != null)
                {
                    await UpdateWithChildren(securityRole, DBType.Default);
                }
                else
                {
                    await InsertWithChildren(securityRole, DBType.Default);
                }

            }
        }
    }
}
