/*
 * Saves estimate options and rebuilds their dependent records. Save inserts or updates each option
 * by ID and then calls AddChildRecords. AddChildRecords stamps the option's ID on its discount,
 * items and material items, deletes the stored rows tied to the option, and saves the current
 * ones. Attachments are saved only through a separate call. GetEstimateOptions filters all stored
 * options in memory by estimate ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using EvleLio.Entity.FS.Estimate;
using EvleLio.Utils;

namespace EvleLio.DatabaseService.FS.Estimate
{
    public class EstimateOptionService : Repository<EstimateOption>
    {
        public async Task Save(List<EstimateOption> estimateOptions, Guid estimateId)
        {
            foreach (var estimateOption in estimateOptions)
            {
                var item = await Get(x => x.ID == estimateOption.ID);
                // An existing option is updated using the record just read back, so its EstimateID
                // stays as stored. Only a new option receives estimateId.
                if (item != null)
                    await Update(item);
                else
                {
                    estimateOption.EstimateID = estimateId;
                    await Insert(estimateOption);
                }
                await AddChildRecords(estimateOption);
            }
        }

        public async Task AddChildRecords(EstimateOption estimateOption)
        {
            // A null discount leaves any stored discount in place. Otherwise the old one is
            // deleted with its children and the new one is saved.
            if (estimateOption.Discount != null)
            {
                estimateOption.Discount.EstimateOptionID = estimateOption.ID;
                var oldDiscount = await DataManager.Instance.EstimateDiscountService.Get(x => x.EstimateOptionID == estimateOption.ID);
                if (oldDiscount != null)
                {
                    await DataManager.Instance.EstimateDiscountService.DeleteWithChildren(oldDiscount);
                }
                await DataManager.Instance.EstimateDiscountService.Save(estimateOption.Discount);
            }

            // The option ID is set before saving so the new rows link to this option. Every stored
            // item is loaded and filtered in memory, and all matches are deleted before the
            // current items are saved.
            estimateOption.Items?.ForEach(x => x.EstimateOptionID = estimateOption.ID);
            var oldItems = await DataManager.Instance.EstimateItemService.Get();
            var olderItems = oldItems?.Where(x => x.EstimateOptionID == estimateOption.ID)?.ToList();
            if (olderItems?.Count > 0)
                await DataManager.Instance.EstimateItemService.DeleteAllWithChildren(olderItems);
            await DataManager.Instance.EstimateItemService.Save(estimateOption.Items);

            estimateOption.MaterialItems?.ForEach(x => x.EstimateOptionID = estimateOption.ID);
            var oldMaterialItems = await DataManager.Instance.EstimateMaterialItemService.Get();
            var olderMaterialItems = oldMaterialItems?.Where(x => x.EstimateOptionID == estimateOption.ID)?.ToList();
            if (olderMaterialItems?.Count > 0)
                await DataManager.Instance.EstimateMaterialItemService.DeleteAllWithChildren(olderMaterialItems);
            // EstimateMaterialItemService.Save also replaces each material item's location stock
            // entries.
            await DataManager.Instance.EstimateMaterialItemService.Save(estimateOption.MaterialItems);
        }

        /// <summary>
        /// AddChildRecords does not save attachments, so callers must invoke this separately.
        /// </summary>
        public async Task AddChildAttachmentsRecords(EstimateOption estimateOption)
        {
            await DataManager.Instance.EstimateAttachmentService.Save(estimateOption.Attachments);
        }

        public async Task<List<EstimateOption>> GetEstimateOptions(Guid estimateId)
        {
            // This loads every stored option through the shared DataManager instance and then
            // keeps only those with the given estimate ID.
            var estimateOptions = await DataManager.Instance.EstimateOptionService.Get();
            return estimateOptions?.Where(x => x.EstimateID == estimateId)?.ToList();
        }
    }
}
