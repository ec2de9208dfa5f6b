/*
 * Upserts tax codes one at a time by ID, awaiting each lookup and write before moving to the next
 * code.
 */
using EvleLio.Entity.FS;
using EvleLio.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace EvleLio.DatabaseService.FS
{
    /// <summary>
    /// TaxCodeService
    /// </summary>
    public class TaxCodeService : Repository<TaxCode>
    {
        #region Save
        /// <summary>
        /// Save
        /// </summary>
        /// <param name="taxCodes"></param>
        /// <returns></returns>
        public async Task Save(List<TaxCode> taxCodes)
        {
            foreach (TaxCode taxCode in taxCodes)
            {
                TaxCode storedTaxCode = await Get(x => x.ID == taxCode.ID);
                if (storedTaxCode != null)
                {
                    // The incoming object is written directly, so all of its fields replace the
                    // stored values; the lookup only decides the branch.
                    await Update(taxCode);
                }
                else
                {
                    await Insert(taxCode);
                }
            }
        }
        #endregion
    }
}
