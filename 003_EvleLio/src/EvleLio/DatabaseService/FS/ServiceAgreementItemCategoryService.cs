/*
 * Keeps the selection flags that link service agreement items to categories. Save upserts rows
 * keyed by the pair of item ID and category ID, and DeleteItems removes a given set together with
 * their children.
 */
using EvleLio.Utils;
using EvleLio.Entity.FS;
using EvleLio.Utils.Connection;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EvleLio.DatabaseService.FS
{
    public class ServiceAgreementItemCategoryService : Repository<ServiceAgreementItemCategory>
    {
        /// <summary>
        /// Save service agreement item categories
        /// </summary>
        /// <param name="serviceAgreementItemCategories"></param>
        /// <returns></returns>
        public async Task Save(List<ServiceAgreementItemCategory> serviceAgreementItemCategories)
        {
            var serviceAgreementItems = await Get(DBType.Default);
            if (serviceAgreementItems?.Count <= 0)
            {
                await InsertAll(serviceAgreementItemCategories, DBType.Default);
            }
            else
            {
                foreach (var item in serviceAgreementItemCategories ?? new List<ServiceAgreementItemCategory>())
                {
                    // The lookup uses the (ServiceAgreementItemID, CategoryID) pair, not the row
                    // ID, so a second incoming row for the same pair updates the first one rather
                    // than adding a duplicate.
                    var category = await Get(x => x.ServiceAgreementItemID == item.ServiceAgreementItemID
                            && x.CategoryID == item.CategoryID, DBType.Default);
                    if (category == null)
                    {
                        await Insert(item, DBType.Default);
                    }
                    else
                    {
                        // Only IsSelected changes on an existing pair.
                        category.IsSelected = item.IsSelected;
                        await Update(category, DBType.Default);
                    }
                }
            }
        }

        public async Task DeleteItems(IList<ServiceAgreementItemCategory> ServiceAgreementItems)
        {
            // A null or empty list skips the delete call.
            if (ServiceAgreementItems?.Count > 0)
                await DeleteAllWithChildren(ServiceAgreementItems, DBType.Default);
        }
    }
}
