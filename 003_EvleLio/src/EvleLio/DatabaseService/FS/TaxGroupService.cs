/*
 * Upserts tax groups one at a time by ID, using the repository's WithChildren calls so that
 * related rows are written with each group.
 */
using EvleLio.Entity.FS;
using EvleLio.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvleLio.DatabaseService.FS
{
    /// <summary>
    /// TaxGroupService
    /// </summary>
    public class TaxGroupService : Repository<TaxGroup>
    {
        #region Save
        /// <summary>
        /// Save
        /// </summary>
        /// <param name="taxGroups"></param>
        /// <returns></returns>
        public async Task Save(List<TaxGroup> taxGroups)
        {
            foreach (TaxGroup taxGroup in taxGroups)
            {
                TaxGroup storedTaxGroup = await Get(x => x.ID == taxGroup.ID);
                if (storedTaxGroup != null)
                {
                    // The incoming group is written as it is, children included; the stored row
                    // found above only decides between update and insert.
                    await UpdateWithChildren(taxGroup);
                }
                else
                {
                    await InsertWithChildren(taxGroup);
                }
            }
        }
        #endregion
    }
}
