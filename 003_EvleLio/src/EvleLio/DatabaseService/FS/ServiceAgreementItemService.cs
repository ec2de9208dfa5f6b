/*
 * Stores service agreement items and reads them back with raw SQL from Queries. Save bulk-inserts
 * into an empty table or upserts each item by ID, and UpdateImagePath later records a stored image
 * path and sets IsImageStored. The readers build their SQL by string substitution and run it
 * through the repository's db connection.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvleLio.Entity.FS;
using EvleLio.Utils;
using EvleLio.Utils.Connection;

namespace EvleLio.DatabaseService.FS
{
    public class ServiceAgreementItemService : Repository<ServiceAgreementItem>
    {

        // save Service Agreement item sql
        public async Task Save(List<ServiceAgreementItem> serviceAgreementItems)
        {
            //set original image value to image path.First time it will be same.
            serviceAgreementItems?.ForEach(item =>
            {
                // OriginalImageFilePath starts out equal to ImagePath, and UpdateImagePath later
                // changes only ImagePath.
                item.OriginalImageFilePath = item.ImagePath;
            });

            var storedItems = await Get(DBType.Default);
            if (storedItems?.Count <= 0)
            {
                await InsertAll(serviceAgreementItems, DBType.Default);
            }
            else
            {
                foreach (var item in serviceAgreementItems ?? new List<ServiceAgreementItem>())
                {
                    var storedItem = await Get(x => x.ID == item.ID, DBType.Default);
                    if (storedItem == null)
                    {
                        await Insert(item, DBType.Default);
                    }
                    else
                    {
                        // The incoming object is written as a whole, so every field, IsImageStored
                        // included, takes the caller's value.
                        await Update(item, DBType.Default);
                    }
                }

            }
        }

        // To store the imagepath ...
        public async Task UpdateImagePath(Guid id, string imagePath)
        {
            var srv = await Get(x => x.ID == id, DBType.Default);
            if (srv != null)
            {
                srv.ImagePath = imagePath;
                srv.IsImageStored = true;
                await Update(srv, DBType.Default);
            }
        }

        //method to return the list of selected service agreement items
        public async Task<List<ServiceAgreementItem>> GetServiceAgreementByIds(List<Guid?> serviceItemIds)
        {
            // Builds a quoted, comma-separated list: IDs g1 and g2 give 'g1','g2'. An empty list
            // gives '' because string.Join returns an empty string.
            string resultSql = "'" + string.Join("','", serviceItemIds) + "'";

            // The list replaces the @InCondition token in the stored query text.
            string sqlQuery = Queries.GetServiceAgreementItemsByID.Replace("@InCondition", resultSql);

            return await db.QueryAsync<ServiceAgreementItem>(sqlQuery);
        }

        //method to get list of selcted categoires for service agreement
        public async Task<List<Models.ServiceAgreementSelectedcategory>> GetSelectedCategoriesForAllServiceAgreements()
        {
            return await db.QueryAsync<Models.ServiceAgreementSelectedcategory>(Queries.SelectedCategoriesForAllServiceAgreements);
        }


        //method to get the service agreement based on id
        public async Task<ServiceAgreement> GetSelectedServiceAgreementByID(Guid? serviceAgreementItemID)
        {
            // The ID is formatted into the query text, and an empty result yields null through
            // FirstOrDefault.
            return (await db.QueryAsync<ServiceAgreement>(string.Format(Queries.GetServiceAgreement, serviceAgreementItemID)))?.FirstOrDefault();
        }
    }
}
