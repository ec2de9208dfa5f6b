using System;
using System.Linq;
using System.Threading.Tasks;
using EvleLio.CommonMethod;
using EvleLio.Entity.Common;
using EvleLio.Models;
using FSMobileApp.Extension;
using FSMobileApp.Models.Estimate;
using FSMobileApp.Services;
using FSMobileApp.Services.Configuration;
using FSMobileApp.Services.Estimate;
using FSMobileApp.Services.PricingCalculation;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views;
using EvleLio.Utils;
using Xamarin.Forms;
using System.Collections.Generic;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Models.Material;
using FSMobileApp.Services.SyncService;
using Newtonsoft.Json;

namespace FSMobileApp.ViewModels
{
    public partial class EstimatePresentationViewModel : ViewModelBase
    {
        /// <summary>
        /// Adds a line for each material item at the selected location that is tied to one of the
        /// price-book items, and stops once the list holds 99 lines.
        /// </summary>
        public async Task AddMaterialRequired(List<Guid?> WorkTicketItemItemIds, List<Guid?> pricebookItemIds, bool IsMaxLimit)
        {
            var materialitems = await DataManager.Instance.MaterialItemService.GetMaterialItemsAssociatedWithPricebookItems(ConfigurationService.UserInfo.SelectedLocation.ID, pricebookItemIds);
            List<MaterialItem> materialItems = materialitems?.Item1?.ToAutoMap<List<MaterialItem>>();
            string IsRestricted = string.Empty;
            if (materialItems?.Count > 0)
            {
                int count = MaterialRequiredList?.OrderByDescending(x => x.LineCounter).FirstOrDefault()?.LineCounter ?? 0;

                for (int i = 0; i < materialItems?.Count; i++)
                {
                    // The cap is checked before each add, so the list never grows past 99 lines
                    // here.
                    if (MaterialRequiredList?.Count >= 99)
                    {
                        if (IsMaxLimit == true)
                            break;
                        else
                            IsMaxLimit = true;
                        break;
                    }
                    var item = materialItems[i];

                    if (item.LocationID == ConfigurationService?.UserInfo?.SelectedLocation.ID)
                    {
                        // Only binned items, or any item at a free-issue location, are added. The
                        // rest fall through to IsRestricted.
                        if (item.IsBinAssigned || item.AreBinAssigned || ConfigurationService?.UserInfo?.SelectedLocation.LocationType == ConstantVariables.LocationType.FreeIssue)
                        {
                            count++;
                            // Every added line links to the same first work ticket item whose
                            // price-book item is listed, or to null when none matches.
                            var WorkTicketItemId = WorkTicketItems?.FirstOrDefault(x => WorkTicketItemItemIds.Contains(x.PriceBookItemID));
                            MaterialsRequired MaterialRequiredItem = Utility.GetMaterialRequiredItem(item, count, WorkTicketItemId);
                            AddMaterialItemAssociateToList(MaterialRequiredItem);
                            continue;
                        }
                    }
                    IsRestricted += item.ItemNumber + ", ";
                }
            }
        }
        public async Task<string> SaveSignature()
        {
            // An empty pad returns an empty string instead of an image.
            if (this.Signature.Points != null && this.Signature?.Points?.Count() > 0)
            {
                using (var stream = await this.Signature?.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Png))
                {
                    return Convert.ToBase64String(await ImageConverter.ReadFully(stream));
                }
            }
            return await Task.Run(() => string.Empty);
        }
    }
}
