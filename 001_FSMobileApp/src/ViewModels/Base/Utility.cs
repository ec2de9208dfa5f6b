/*
 * Static helpers that turn price-book, material, attachment and equipment records into the models
 * used by work tickets and estimates, and keep stored inventory and location data in step with
 * them. The mapping methods build new objects field by field from a source record, and several of
 * them read the configuration service's user info to add or strip a "(Default)" marker on stocking
 * location names. Agreement pricing runs through IsItemExemptedFromAgreementDiscount and
 * CalculatePriceWithServiceAgreement, which GetPriceBookLineItemsFromDbItem and ApplyPriceOverride
 * both rely on. Inventory changes go through UpdateOrRevertInventoryInFS_IM, which sends each
 * material's Issue to private helpers for two stores, and updates the second store only when the
 * device can open a URI of a given scheme. Most data is read and written through
 * DataManager.Instance services against the default database.
 */
using AutoMapper;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using FSMobileApp.Helpers;
using FSMobileApp.Models;
using FSMobileApp.Models.Material;
using FSMobileApp.Models.ServiceAgreements;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Views;
using EvleLio.Models;
using im = talrerio.im.Db_Entity;
using EvleLio.Utils;
using EvleLio.Utils.Connection;
using EvleLio.Extension;
using Newtonsoft.Json;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Microsoft.AppCenter.Crashes;
using FSMobileApp.Extension;
using FSMobileApp.Services.Dialog;
using FSMobileApp.Services.Configuration;
using EvleLio.Entity;
using FSMobileApp.Services.Logger;
using StringExtension = FSMobileApp.Extension.StringExtension;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace FSMobileApp.ViewModels.Base
{
    /// <summary>
    /// Every member is static, so the class holds no state of its own; shared state is reached only
    /// through DataManager.Instance, ViewModelLocator and the current application's navigation.
    /// </summary>
    public class Utility
    {

        /// <summary>
        /// Returns true only when Xamarin.Essentials reports full internet access, so Local,
        /// ConstrainedInternet, None and Unknown all count as not connected.
        /// </summary>
        public static bool IsInternetConnected()
        {
            return (Connectivity.NetworkAccess == NetworkAccess.Internet);
        }

        /// <summary>
        /// Builds a MaterialsRequired line from a material item, optionally linked to a parent
        /// ticket item and numbered by lineCounter. Before the line is built, it rewrites Name on
        /// the item's own location entries, and LocationStockInfo is then made from those same
        /// entries. materialItemObj must be non-null, because the Guid cast on ItemID and direct
        /// reads such as Note throw otherwise.
        /// </summary>
        public static MaterialsRequired GetMaterialRequiredItem(MaterialItem materialItemObj, int lineCounter = 0, WorkTicketItem ParentItemLink = null)
        {
            int maxRequiredQty = 9999;
            var otherStockingLocations = new List<StockingLocation>();
            // skip is true when the top page of the main page's navigation stack is one of the two
            // sub-category selector views, and on those screens the selected location gets no
            // "(Default)" text.
            bool skip = (Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault()) is SubCategorySelectorView || (Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault()) is PriceBookSubCategorySelectorView;
            materialItemObj?.Locations?.ForEach(obj =>
            {
                // Only locations that also appear in the signed-in user's location list are
                // renamed and collected, and the others keep their names unchanged. If the
                // configuration service or its user info is missing, no location matches and none
                // is touched.
                if (ViewModelLocator.Resolve<IConfigurationService>()?.UserInfo?.Locations?.FirstOrDefault(x => x.LocationId == obj.LocationId) is StockingLocation objUser)
                {
                    // Any " (Default)" suffix is removed first so the marker can be put back only
                    // on the location that is selected now. For example, "Van 2 (Default)" that is
                    // no longer selected becomes "Van 2". A name that contains "Default" without
                    // that exact suffix is left as it is.
                    if (obj.Name.Contains("Default"))
                        obj.Name = obj.Name.Replace(" (Default)", string.Empty);
                    // For the selected location the marker is appended unless the name still
                    // contains "Default", which keeps it from being added twice, so "Van 1"
                    // becomes "Van 1 (Default)".
                    if (ViewModelLocator.Resolve<IConfigurationService>()?.UserInfo?.SelectedLocation?.LocationId == obj.LocationId)
                    {
                        string defaultLocString = skip ? string.Empty : "(Default)";
                        if (!obj.Name.Contains("Default"))
                            obj.Name = $"{obj.Name} {defaultLocString}";
                    }
                    otherStockingLocations.Add(obj);
                }
            });
            otherStockingLocations = otherStockingLocations?.OrderBy(x => x.Name)?.ToList();
            // The location whose LocationId matches the material's own LocationID supplies the
            // mnemonic, display name and unit of measure, and with no match those fields stay
            // null. Because the loop above ran first, its Name may already have gained or lost the
            // "(Default)" marker.
            StockingLocation stockingLocationObj = materialItemObj?.Locations?.FirstOrDefault(x => x.LocationId == materialItemObj.LocationID);
            MaterialsRequired materialsRequired;
            // The quantities depend on the parent. With no parent, InitialRequired and Required
            // both come from Quantity. When the parent is a price-book item, both come from the
            // parent's Quantity. For any other parent, InitialRequired is ReqQty and Required is
            // parent Quantity times ReqQty, capped at maxRequiredQty. For example, a parent
            // quantity of 3 and ReqQty of 4 gives 4 and 12, and 5000 times 2 gives 9999.
            // Convert.ToInt32 rounds halves to even, so 2.5 becomes 2. ParentLineCounter is
            // zero-padded, so 7 becomes "07".
            materialsRequired = new MaterialsRequired
            {
                ID = Guid.NewGuid(),
                ItemId = (Guid)materialItemObj?.ItemID,
                ItemNo = materialItemObj?.ItemNumber,
                Description = materialItemObj?.ShortDescription,
                LocationMnemonic = stockingLocationObj?.Mnemonic,
                Location = stockingLocationObj?.Name,
                LocationID = materialItemObj?.LocationID,
                InitialRequired = Convert.ToInt32(ParentItemLink != null ? ParentItemLink?.ItemType == (int)ConstantVariables.PriceBookItemType.MaterialItem ? ParentItemLink?.Quantity : materialItemObj?.ReqQty : materialItemObj?.Quantity),
                Required = Convert.ToDecimal(ParentItemLink != null ? ParentItemLink?.ItemType == (int)ConstantVariables.PriceBookItemType.MaterialItem ? ParentItemLink?.Quantity : (ParentItemLink?.Quantity * materialItemObj?.ReqQty) > maxRequiredQty ? maxRequiredQty : ParentItemLink?.Quantity * materialItemObj?.ReqQty : materialItemObj?.Quantity),
                ParentPriceBookItemID = ParentItemLink?.ID,
                ParentItemNo = ParentItemLink?.ItemNumber,
                ParentDescription = ParentItemLink?.Description,
                ParentLineCounter = string.Format("{0:D2}", ParentItemLink?.LineCounter),
                Note = materialItemObj.Note,
                IsDescriptionEditAllowed = materialItemObj.IsDescriptionEditAllowed,
                LocationStockInfo = materialItemObj?.Locations?.OrderBy(Item => Item.Name).ToObservableCollection() ?? new ObservableCollection<StockingLocation>(),
                UOMID = stockingLocationObj?.UOM?.ID,
                UOMCode = stockingLocationObj?.UOM?.Code,
                UOMName = stockingLocationObj?.UOM?.Name,
                LineCounter = lineCounter,
                Returnable = materialItemObj.Returnable,
                Min = materialItemObj.Min,
                Max = materialItemObj.Max,
                ROQ = materialItemObj.ROQ,
                Critical = materialItemObj.Critical,
                OpenIssueQuantity = materialItemObj.OpenIssueQuantity,
                OpenRestockQuantity = materialItemObj.OpenRestockQuantity,
                OpenTransferQuantityIn = materialItemObj.OpenTransferQuantityIn,
                OpenTransferQuantityOut = materialItemObj.OpenTransferQuantityOut,
                StandardCost = materialItemObj.StandardCost,
                Price = materialItemObj.Price,
                ImagePath = materialItemObj.ImagePath,
                OriginalImageFilePath = materialItemObj.OriginalImageFilePath,
            };
            return materialsRequired;
        }

        /// <summary>
        /// Creates an approved WorkTicketItem from a price-book line, with a fresh ID and the
        /// status ID fetched from the ticket item service. Price, StandardPrice and OriginalPrice
        /// all start from StandardPriceDouble, so the new line begins with an unedited price, and
        /// Convert.ToDecimal turns a null double into 0. priceItemObj and its Item must be
        /// non-null, since ID and Item.ID are read directly.
        /// </summary>
        public static async Task<WorkTicketItem> GetWorkTicketPricebookItem(PriceBookLineItem priceItemObj, int lineCounter = 0)
        {
            // Awaited before the object is built because StatusID is set in the initializer, while
            // StatusName and StatusCode both take the approved-status resource text rather than
            // values from this lookup.
            var _agreementStatusId = await DataManager.Instance.TicketItemService.GetStatusId();
            WorkTicketItem workTicket;
            workTicket = new WorkTicketItem
            {
                ID = Guid.NewGuid(),
                Description = priceItemObj?.Item?.Description,
                Price = Convert.ToDecimal(priceItemObj?.Item?.StandardPriceDouble),
                StandardPrice = Convert.ToDecimal(priceItemObj?.Item?.StandardPriceDouble),
                OriginalPrice = Convert.ToDecimal(priceItemObj?.Item?.StandardPriceDouble),
                AgreementPrice = priceItemObj?.Item?.AgreementPrice,
                ServiceAgreementID = priceItemObj?.Item?.ServiceAgreementID,
                Quantity = Convert.ToDecimal(priceItemObj?.Item?.QuantityValue),
                Note = priceItemObj?.Item?.Note,
                ItemNumber = priceItemObj?.Item?.ItemNo,
                PriceBookItemID = priceItemObj.ID,
                ItemType = (int)priceItemObj?.Item?.ItemType,
                ItemID = priceItemObj.Item.ID,
                StatusID = _agreementStatusId,
                StatusName = AppResources.ApprovedStatus,
                StatusCode = AppResources.ApprovedStatus,
                ImagePath = priceItemObj?.Item?.ItemImageUrl,
                OriginalImageFilePath = priceItemObj?.Item?.OriginalImageFilePath,
                IsDescriptionEditAllowed = priceItemObj.IsDescriptionEditAllowed,
                IsDiscountExcluded = priceItemObj.IsDiscountExcluded,
                IsTaxable = priceItemObj.IsTaxable,
                IsPriceEditAllowed = priceItemObj.IsPriceEditAllowed,
                IsAgreementExcluded = priceItemObj?.Item?.IsAgreementExcluded ?? false,
                WorkStatusName = string.Empty,
                WorkStatusCode = string.Empty,
                LineCounter = lineCounter,
                KeyLineCounter = lineCounter,
                CategoryPath = priceItemObj.CategoryPath,
                CategoryID = priceItemObj.CategoryID
            };
            return workTicket;
        }


        /// <summary>
        /// Maps a price-book line into a WorkTicketItem without an ID, status or line counters,
        /// which keep their defaults. Unlike GetWorkTicketPricebookItem, it takes
        /// ActualSellingPrice from CalculatedPrice, Price from StandardPrice, the image from
        /// ImageUrl and the category path from the nested Item, while CategoryID comes from the
        /// line itself. The ?? false guards make a null flag read as false.
        /// </summary>
        public static WorkTicketItem GetWorkTicketItemModel(PriceBookLineItem priceItemObj)
        {
            WorkTicketItem workTicket;
            workTicket = new WorkTicketItem
            {
                Description = priceItemObj?.Item?.Description,
                ActualSellingPrice = Convert.ToDecimal(priceItemObj?.Item?.CalculatedPrice),
                Price = Convert.ToDecimal(priceItemObj?.Item?.StandardPrice),
                AgreementPrice = priceItemObj?.Item?.AgreementPrice,
                Quantity = Convert.ToDecimal(priceItemObj?.Item?.QuantityValue),
                Note = priceItemObj?.Item?.Note,
                ItemNumber = priceItemObj?.Item?.ItemNo,
                ItemType = (int)priceItemObj?.Item?.ItemType,
                CategoryPath = priceItemObj?.Item?.CategoryPath,
                CategoryID = priceItemObj.CategoryID,
                ItemID = priceItemObj.Item.ID,
                ImagePath = priceItemObj?.Item?.ImageUrl,
                StandardPrice = Convert.ToDecimal(priceItemObj?.Item?.StandardPrice),
                PriceBookItemID = priceItemObj.ID,
                OriginalImageFilePath = priceItemObj?.Item?.OriginalImageFilePath,
                IsDescriptionEditAllowed = priceItemObj.IsDescriptionEditAllowed,
                IsDiscountExcluded = priceItemObj?.IsDiscountExcluded ?? false,
                IsAgreementExcluded = priceItemObj?.Item?.IsAgreementExcluded ?? false
            };
            return workTicket;
        }

        /// <summary>
        /// Rebuilds a price-book line and its nested item from a stored PriceBookItemModel row.
        /// Several fields are renamed on the way: the row's QOH becomes the item's Quantity, its
        /// Quantity becomes QuantityValue, its Price becomes StandardPrice, and its issue UOM
        /// fields become the item's UOM, with the UOM ID turned into a string.
        /// </summary>
        public static PriceBookLineItem GetPriceBookLineItemsFromDbItem(PriceBookItemModel item, ServiceAgreement serviceAgreement, bool isPriceOverride)
        {
            PriceBookLineItem priceBookLineItem = new PriceBookLineItem()
            {
                ID = item.PriceBookItemID,
                CategoryID = item.CategoryID,
                IsPriceEditAllowed = item.IsPriceEditAllowed,
                IsDescriptionEditAllowed = item.IsDescriptionEditAllowed,
                IsDiscountExcluded = item.IsDiscountExcluded,
                IsTaxable = item.IsTaxable,
                Item = new PriceBookItem()
                {
                    ID = item.ItemID,
                    ItemNo = item.ItemNumber,
                    IsFrequentlyUsed = item.IsFrequentlyUsed,
                    Description = item.Description,
                    Note = item.Notes,
                    IsAgreementExcluded = item.IsAgreementExcluded,
                    ImageUrl = item.ImageUrl,
                    OriginalImageFilePath = item.OriginalImageFilePath,
                    Quantity = Convert.ToDecimal(item.QOH),
                    QuantityValue = Convert.ToDecimal(item.Quantity),
                    InvItemId = Convert.ToString(item.InvItemId),
                    StandardPrice = Convert.ToDecimal(item.Price),
                    ItemType = item.ItemType,
                    CategoryPath = item.CategoryPath,
                    UOM = new UOM()
                    {
                        ID = Convert.ToString(item.IssueUOMID),
                        Name = item.IssueUOMName,
                        Code = item.IssueUOMCode
                    }
                }
            };
            // Agreement pricing applies only when an agreement is given and the row is not itself
            // a service agreement. With isPriceOverride the agreement price is still worked out,
            // but ServiceAgreementID stays unset, so the line is not tied to that agreement.
            // AgreementPrice ends up null when the item is exempt, for example when its standard
            // price is 0 or the agreement's discount is not above 0.
            if (serviceAgreement != null && item.ItemType != TicketItemTypes.ServiceAgreement)
            {
                if (!isPriceOverride)
                {
                    priceBookLineItem.Item.ServiceAgreementID = serviceAgreement.ID;
                }
                priceBookLineItem.Item.AgreementPrice = CalculatePriceWithServiceAgreement(priceBookLineItem.Item, serviceAgreement);
            }
            return priceBookLineItem;
        }

        /// <summary>
        /// Makes a new WorkTicketItem from an existing one, field by field. Two values do not come
        /// across as stored: ActualSellingPrice is worked out again by the source's
        /// CalculateSellingPrice, and OriginalPrice is taken from StandardPrice rather than from
        /// the source's OriginalPrice.
        /// </summary>
        public static WorkTicketItem GetWorkTicket(WorkTicketItem workTicket)
        {
            WorkTicketItem workTicketItem = new WorkTicketItem()
            {
                ID = workTicket.ID,
                TicketID = workTicket.TicketID,
                IsDescriptionEditAllowed = workTicket.IsDescriptionEditAllowed,
                IsDiscountExcluded = workTicket.IsDiscountExcluded,
                IsTaxable = workTicket.IsTaxable,
                IsPriceEditAllowed = workTicket.IsPriceEditAllowed,
                Description = workTicket.Description,
                ActualSellingPrice = workTicket.CalculateSellingPrice(),
                AgreementPrice = workTicket.AgreementPrice,
                Price = workTicket.Price,
                OriginalPrice = workTicket.StandardPrice,
                ServiceAgreementID = workTicket.ServiceAgreementID,
                Quantity = workTicket.Quantity,
                IsLinkToParentSelected = workTicket.IsLinkToParentSelected,
                IsRadioButtonSelected = workTicket.IsRadioButtonSelected,
                IssueUOMCode = workTicket.IssueUOMCode,
                IssueUOMID = workTicket.IssueUOMID,
                IssueUOMName = workTicket.IssueUOMName,
                ItemID = workTicket.ItemID,
                Note = workTicket.Note,
                ItemNumber = workTicket.ItemNumber,
                PriceBookItemID = workTicket.PriceBookItemID,
                ItemType = workTicket.ItemType,
                StatusID = workTicket.StatusID,
                StatusName = workTicket.StatusName,
                StatusCode = workTicket.StatusCode,
                ImagePath = workTicket.ImagePath,
                OriginalImageFilePath = workTicket.OriginalImageFilePath,
                WorkStatusID = workTicket.WorkStatusID,
                WorkStatusName = workTicket.WorkStatusName,
                WorkStatusCode = workTicket.WorkStatusCode,
                LineCounter = workTicket.LineCounter,
                KeyLineCounter = workTicket.KeyLineCounter,
                CategoryPath = workTicket.CategoryPath,
                CategoryID = workTicket.CategoryID,
                EquipmentPriceBookItemLites = workTicket.EquipmentPriceBookItemLites,
                StandardPrice = workTicket.StandardPrice,
                IsUsedToOverridePrice = workTicket.IsUsedToOverridePrice,
                IsAgreementExcluded = workTicket.IsAgreementExcluded,
                IsPriceChanged = workTicket.IsPriceChanged,
                ConvertedFromEstimateID = workTicket.ConvertedFromEstimateID
            };
            return workTicketItem;
        }
        /// <summary>
        /// Copies an Equipment into a new instance field by field, and members that hold
        /// collections, such as ServiceAgreementEquipments and EquipmentWarranties, are assigned
        /// straight from the source.
        /// </summary>
        public static Equipment GetEquipment(Equipment equipment)
        {
            Equipment equipmentModel = new Equipment()
            {
                ID = equipment.ID,
                IsActive = equipment.IsActive,
                JobSiteID = equipment.JobSiteID,
                PriceBookID = equipment.PriceBookID,
                ManufacturerID = equipment.ManufacturerID,
                ModelNumber = equipment.ModelNumber,
                CategoryID = equipment.CategoryID,
                InstallDate = equipment.InstallDate,
                InstalledByID = equipment.InstalledByID,
                Size = equipment.Size,
                UnitOfMeasureID = equipment.UnitOfMeasureID,
                Location = equipment.Location,
                ApproximateYear = equipment.ApproximateYear,
                Note = equipment.Note,
                IsDeleted = equipment.IsDeleted,
                DeleteDate = equipment.DeleteDate,
                ServiceAgreementEquipments = equipment.ServiceAgreementEquipments,
                SerialNumber = equipment.SerialNumber,
                ManufacturerName = equipment.ManufacturerName,
                EquipmentCategoryType = equipment.EquipmentCategoryType,
                IsPreviouslyLinked = equipment.IsPreviouslyLinked,
                IsOpenPopup = equipment.IsOpenPopup,
                EquipmentWarranties = equipment.EquipmentWarranties
            };
            return equipmentModel;
        }
        /// <summary>
        /// Copies a MaterialsRequired field by field, then marks the selected stocking location.
        /// LocationStockInfo is rebuilt as a new collection sorted by Name, and stays null when the
        /// source's is null.
        /// </summary>
        public static MaterialsRequired GetMaterialsRequired(MaterialsRequired materialsRequired)
        {
            MaterialsRequired materialsRequiredModel = new MaterialsRequired()
            {
                ID = materialsRequired.ID,
                ItemNo = materialsRequired.ItemNo,
                TicketID = materialsRequired.TicketID,
                IsDescriptionEditAllowed = materialsRequired.IsDescriptionEditAllowed,
                ImagePath = materialsRequired.ImagePath,
                OriginalImageFilePath = materialsRequired.OriginalImageFilePath,
                Description = materialsRequired.Description,
                Note = materialsRequired.Note,
                LineCounter = materialsRequired.LineCounter,
                InitialRequired = materialsRequired.InitialRequired,
                Required = materialsRequired.Required,
                Issue = materialsRequired.Issue,
                IssuedQty = materialsRequired.IssuedQty,
                PreviousIssue = materialsRequired.PreviousIssue,
                ParentItemNo = materialsRequired.ParentItemNo,
                ParentLineCounter = materialsRequired.ParentLineCounter,
                ParentDescription = materialsRequired.ParentDescription,
                ParentPriceBookItemID = materialsRequired.ParentPriceBookItemID,
                LocationID = materialsRequired.LocationID,
                Location = materialsRequired.Location,
                LocationMnemonic = materialsRequired.LocationMnemonic,
                LocationStockInfo = materialsRequired.LocationStockInfo?.OrderBy(x => x.Name)?.ToObservableCollection(),
                Returnable = materialsRequired.Returnable,
                UOMID = materialsRequired.UOMID,
                UOMName = materialsRequired.UOMName,
                UOMCode = materialsRequired.UOMCode,
                ItemId = materialsRequired.ItemId,
                Price = materialsRequired.Price,
                StandardCost = materialsRequired.StandardCost,
                Min = materialsRequired.Min,
                Max = materialsRequired.Max,
                Critical = materialsRequired.Critical,
                ROQ = materialsRequired.ROQ,
                OpenTransferQuantityOut = materialsRequired.OpenTransferQuantityOut,
                OpenTransferQuantityIn = materialsRequired.OpenTransferQuantityIn,
                OpenIssueQuantity = materialsRequired.OpenIssueQuantity,
                OpenRestockQuantity = materialsRequired.OpenRestockQuantity,
                IsDirty = materialsRequired.IsDirty,
                DescriptopnToggle = materialsRequired.DescriptopnToggle,
                NoteToggle = materialsRequired.NoteToggle
            };
            // After sorting, the location whose LocationId matches the user's selected location
            // gets " (Default)" appended unless its name already contains "Default". Unlike
            // GetMaterialRequiredItem, this loop removes no marker and does not check which page
            // is on top.
            materialsRequiredModel.LocationStockInfo?.ForEach(obj =>
           {
               var res = ViewModelLocator.Resolve<IConfigurationService>()?.UserInfo?.SelectedLocation?.LocationId;
               if (res == obj.LocationId)
               {
                   var value = "(Default)";
                   if (!obj.Name.Contains("Default"))
                       obj.Name = $"{obj.Name} {value}";
               }
           });

            return materialsRequiredModel;
        }
        /// <summary>
        /// Copies a StockingLocation field by field into a new instance, and UOM and MaterialItem
        /// are assigned straight from the source.
        /// </summary>
        public static StockingLocation GetStockingLocationsModel(StockingLocation stockingLocation)
        {
            StockingLocation stockingLocationModel = new StockingLocation()
            {
                Name = stockingLocation.Name,
                QOH = stockingLocation.QOH,
                LocationType = stockingLocation.LocationType,
                Mnemonic = stockingLocation.Mnemonic,
                IssueUOMID = stockingLocation.IssueUOMID,
                UOM = stockingLocation.UOM,
                LocationId = stockingLocation.LocationId,
                MaterialItemID = stockingLocation.MaterialItemID,
                MaterialItem = stockingLocation.MaterialItem,
                MaterialRequiredID = stockingLocation.MaterialRequiredID,
                CompanyID = stockingLocation.CompanyID,
                Quantity = stockingLocation.Quantity,
                QtyIssuedToDate = stockingLocation.QtyIssuedToDate,
                UserID = stockingLocation.UserID,
                AreBinAssigned = stockingLocation.AreBinAssigned
            };
            return stockingLocationModel;
        }

        /// <summary>
        /// Loads every item attachment from the default database, keeps those whose ItemID equals
        /// itemID, and maps them to Attachment through the ToAutoMap extension. The filter runs in
        /// memory after the full read, and an item with no attachments yields an empty list.
        /// </summary>
        public static async Task<List<Attachment>> GetAttachments(Guid itemID)
        {
            List<EvleLio.Entity.FS.ItemAttachments> itemAttachments = (await DataManager.Instance.ItemAttachmentService.Get(DBType.Default)).Where(x => x.ItemID == itemID).ToList();
            return itemAttachments?.ToAutoMap<List<Attachment>>();
        }

        /// <summary>
        /// Does the same for service agreement item attachments, converting each match with
        /// AgreementAttachmentToAttachment into a new list that is empty when nothing matches.
        /// </summary>
        public static async Task<List<Attachment>> GetServiceAgreementItemAttachments(Guid itemID)
        {
            List<EvleLio.Entity.FS.ServiceAgreementItemAttachment> serviceAgreementAttachments = await DataManager.Instance.ServiceAgreementItemAttachmentService.Get(DBType.Default);
            serviceAgreementAttachments = serviceAgreementAttachments.Where(x => x.ServiceAgreementItemId == itemID).ToList();
            List<Attachment> itemAttachments = new List<Attachment>();
            for (int i = 0; i < serviceAgreementAttachments?.Count; i++)
            {
                Attachment attachment = AgreementAttachmentToAttachment(serviceAgreementAttachments[i]);
                itemAttachments.Add(attachment);
            }
            return itemAttachments;
        }

        /// <summary>
        /// Maps a service agreement attachment onto the shared Attachment model, and a null
        /// ServiceAgreementItemId or ID becomes Guid.Empty, so a missing ID and an empty one look
        /// the same afterwards.
        /// </summary>
        public static Attachment AgreementAttachmentToAttachment(EvleLio.Entity.FS.ServiceAgreementItemAttachment serviceAgreementAttachment)
        {
            var Item = new Attachment()
            {
                Name = serviceAgreementAttachment.FileName,
                AttachmentPath = serviceAgreementAttachment.FilePath,
                ItemID = serviceAgreementAttachment.ServiceAgreementItemId ?? Guid.Empty,
                ID = serviceAgreementAttachment.ID ?? Guid.Empty,
                Description = serviceAgreementAttachment.Description,
                OriginalImageFilePath = serviceAgreementAttachment.OriginalImageFilePath
            };
            return Item;
        }

        /// <summary>
        /// Returns the price-book item's parent category name as Item1 and its CategoryPath as
        /// Item2. Both are empty strings when the item is not found, and Item1 becomes null when
        /// the item exists but its category does not.
        /// </summary>
        public static async Task<Tuple<string, string>> GetCategoryData(Guid pricebookItemID)
        {
            string categoryPath = string.Empty;
            string ParentFolderName = string.Empty;
            EvleLio.Entity.FS.PricebookItem pricebookItem = await DataManager.Instance.PricebookItemService.Get(x => x.ID == pricebookItemID, DBType.Default);
            if (pricebookItem != null)
            {
                categoryPath = pricebookItem.CategoryPath;
                // This lookup has to wait for the item, because the CategoryID it filters on comes
                // from that item.
                var productCategory = await DataManager.Instance.ProductCategoryService.Get(x => x.ID == pricebookItem.CategoryID, DBType.Default);
                ParentFolderName = productCategory?.Name;
            }
            return Tuple.Create<string, string>(ParentFolderName, categoryPath);
        }


        /// <summary>
        /// Orders attachments for display: the one whose AttachmentPath equals defaultImagePath,
        /// ignoring case, comes first, and the rest follow in their original order. Each remaining
        /// attachment whose name has one of the listed document extensions also gets its
        /// AttachmentPath replaced by an icon file name and IsDocument set, which changes the
        /// objects passed in.
        /// </summary>
        public static ObservableCollection<Attachment> ReOrderAttachment(List<Attachment> itemAttachments, string defaultImagePath)
        {
            ObservableCollection<Attachment> orderedObservableCollection = new ObservableCollection<Attachment>();
            List<Attachment> unOrderedItems = new List<Attachment>();

            // With a default path, only a match is put first, and if none matches nothing is added
            // here and every attachment goes to the remaining list. Without a default path, the
            // input list itself is used.
            if (!string.IsNullOrEmpty(defaultImagePath))
            {
                var fileModel = itemAttachments.FirstOrDefault(x => string.Equals(x.AttachmentPath, Convert.ToString(defaultImagePath), StringComparison.OrdinalIgnoreCase));
                if (fileModel != null)
                    orderedObservableCollection.Add(fileModel);

                // Every attachment with the default path is left out of the remaining list, but
                // only the first one was added above, so duplicates of the default image are
                // dropped.
                unOrderedItems = itemAttachments.Where(x => !string.Equals(x.AttachmentPath, Convert.ToString(defaultImagePath), StringComparison.OrdinalIgnoreCase)).ToList();
            }
            else
            {
                unOrderedItems = itemAttachments;
            }
            // The default attachment never passes through the extension check below, so its path
            // is kept as it is.
            for (int i = 0; i < unOrderedItems.Count(); i++)
            {
                if (!string.IsNullOrEmpty(unOrderedItems[i]?.Name))
                {
                    string extensionImageName = string.Empty;
                    // The extension is taken from Name, not from AttachmentPath. A name whose
                    // extension FindExtension reports as ".pdf" gets AttachmentPath "pdf.png" and
                    // IsDocument true, while an extension that is not listed leaves the path
                    // unchanged.
                    switch (StringExtension.FindExtension(unOrderedItems[i].Name))
                    {
                        case ".pdf":
                            extensionImageName = "pdf.png";
                            break;
                        case ".doc":
                        case ".docx":
                            extensionImageName = "doc.png";
                            break;
                        case ".xml":
                            extensionImageName = "xml.png";
                            break;
                        case ".xls":
                        case ".xlsx":
                            extensionImageName = "xls.png";
                            break;
                        case ".txt":
                            extensionImageName = "txt.png";
                            break;
                    }

                    if (!string.IsNullOrEmpty(extensionImageName))
                    {
                        unOrderedItems[i].AttachmentPath = extensionImageName;
                        unOrderedItems[i].IsDocument = true;
                    }
                }

                orderedObservableCollection.Add(unOrderedItems[i]);
            }

            return orderedObservableCollection;
        }

        /// <summary>
        /// Turns an estimate attachment back into an Attachment: PricebookAttachmentId becomes the
        /// ID and EstimateItemID is carried in AttachmentTypeID. CreatedDate is the DateTime
        /// formatted with ToShortDateString, so its text follows the current culture.
        /// </summary>
        public static Attachment ConvertToAttachmentModel(EstimateAttachmentModel estimateAttachmentModel)
        {
            return new Attachment()
            {
                ID = estimateAttachmentModel.PricebookAttachmentId,
                AttachmentPath = estimateAttachmentModel.FilePath,
                Name = estimateAttachmentModel.FileName,
                Description = estimateAttachmentModel.Description,
                IsDocument = estimateAttachmentModel.IsDocument,
                OriginalImageFilePath = estimateAttachmentModel.OriginalImageFilePath,
                IsSelected = estimateAttachmentModel.IsSelected,
                AttachmentTypeID = estimateAttachmentModel.EstimateItemID,
                CreatedDate = estimateAttachmentModel.DateTime.ToShortDateString(),
            };
        }

        /// <summary>
        /// The reverse mapping, used when a price-book file is attached to an estimate: the result
        /// gets a new ID and IsPricebook true, the attachment's ID becomes PricebookAttachmentId,
        /// and AttachmentTypeID goes back into EstimateItemID. CreateDate fills both CreatedDate
        /// and DateTime.
        /// </summary>
        public static EstimateAttachmentModel ConvertToEstimateAttachmentModel(Attachment itemAttachment)
        {
            return new EstimateAttachmentModel()
            {
                ID = Guid.NewGuid(),
                FilePath = itemAttachment.AttachmentPath,
                FileName = itemAttachment.Name,
                Description = itemAttachment.Description,
                IsPricebook = true,
                IsDocument = itemAttachment.IsDocument,
                OriginalImageFilePath = itemAttachment.OriginalImageFilePath,
                IsSelected = itemAttachment.IsSelected,
                EstimateItemID = itemAttachment.AttachmentTypeID,
                PricebookAttachmentId = itemAttachment.ID,
                CreatedDate = itemAttachment.CreateDate,
                DateTime = itemAttachment.CreateDate
            };
        }

        /// <summary>
        /// Returns true when the camera permission is already granted or is granted on request. On
        /// a refusal it starts OpenSettings without awaiting it, so false is returned while the
        /// settings prompt may still be on screen. Any exception from the permission plugin also
        /// gives false.
        /// </summary>
        public static async Task<bool> checkPermissions(INavigation navigation)
        {
            try
            {
                var cameraPermission = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                if (cameraPermission == PermissionStatus.Granted)
                {
                    return true;
                }
                else
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);
                    // A results dictionary with no entry for Camera throws here, and the catch
                    // below turns that into false.
                    if (results[Permission.Camera] == PermissionStatus.Granted)
                    {
                        return true;
                    }
                    else
                    {
                        OpenSettings(navigation);
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Asks whether to open the camera settings. Confirming calls the platform ICheckPermission
        /// service, and cancelling closes the top modal page. Because the method is async void it
        /// cannot be awaited, and an exception thrown after its first await does not reach the
        /// caller's try block.
        /// </summary>
        public static async void OpenSettings(INavigation navigation)
        {
            bool userResponse = await ViewModelLocator.Resolve<IDialogService>().ShowOptionsAlertAsync(AppResources.CameraSettings, AppResources.CameraPermission, AppResources.SettingsTitle, AppResources.CancelNavTitle);
            if (userResponse)
            {
                DependencyService.Get<ICheckPermission>().CheckCameraPermissions();
            }
            else
            {
                HandleCancelButtonPressed(navigation);
            }
        }
        public static void HandleCancelButtonPressed(INavigation navigation)
        {
            // Runs on the UI thread, since Xamarin.Forms navigation has to happen there. It pops
            // one modal page only when the modal stack is not empty, so calling it with no modal
            // open does nothing, and it returns before the pop finishes.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (navigation.ModalStack.Count > 0)
                {
                    await navigation.PopModalAsync();
                }
            });
        }

        /// <summary>
        /// Returns true when the link state of any equipment in list differs from other: an item
        /// found in other by JobSiteEquipmentID that was not previously linked, or an item missing
        /// from other that was previously linked. It stops at the first such item. A null or empty
        /// list, or a null other, gives false, and entries of other with no equipment in list are
        /// never checked. For example, equipment E1 that was previously linked but is absent from
        /// other gives true.
        /// </summary>
        public static bool EquivalentToExcept(List<Equipment> list, List<ItemLinkedEquipment> other)
        {
            if (list?.Count > 0)
            {
                if (other != null)
                {

                    for (int i = 0; i < list?.Count; i++)
                    {
                        var equip = list[i];
                        ItemLinkedEquipment linkedEquip = other != null ? other.FirstOrDefault(x => x.JobSiteEquipmentID == equip.ID) : null;
                        if (linkedEquip != null && equip.IsPreviouslyLinked == false)
                        {
                            return true;
                        }
                        else if (linkedEquip == null && equip.IsPreviouslyLinked == true)
                        {
                            return true;
                        }
                    }
                }

            }
            return false;
        }

        /// <summary>
        /// Brings stored inventory and location stock in line with the locations from a login
        /// response, then returns the comma-separated IDs of response locations that are not stored
        /// yet. For example, response locations A, B and C against stored A and D delete D's
        /// inventory rows and location stock and return "B,C". The result is null for a null or
        /// empty list, and an empty string when every location already exists.
        /// </summary>
        public static async Task<string> EquivalentToExceptStockingLocations(List<EvleLio.Entity.FS.LocationStock> loginResponseLocations)
        {
            string Ids = null;
            if (loginResponseLocations?.Count > 0)
            {
                #region Delete Inventory
                var invs = await DataManager.Instance.InventoryService.Get(DBType.Default);
                // excludedIDs holds the response's location IDs, and inventory and location stock
                // outside this set are removed.
                var excludedIDs = new HashSet<Guid>(loginResponseLocations.Select(p => p.LocationId));
                if (invs?.Count > 0)
                {
                    if (excludedIDs?.Count > 0)
                    {
                        var result = invs?.Where(p => !excludedIDs.Contains(p.InventoryLocationID))?.ToList();
                        if (result?.Count > 0)
                        {
                            for (int i = 0; i < result?.Count; i++)
                            {
                                // Rows are deleted one at a time, and each delete is awaited
                                // before the next begins.
                                await DataManager.Instance.InventoryService.Delete(result[i], DBType.Default);
                            }
                        }
                    }
                }
                #endregion Delete Inventory
                var locationStocks = await DataManager.Instance.LocationStockService.Get(DBType.Default);
                // Location stock for locations that are not in the response is removed together
                // with its child records.
                var otherStockingLocations = locationStocks.Where(x => !excludedIDs.Contains(x.LocationId));
                if (otherStockingLocations != null && otherStockingLocations.Count() > 0)
                {
                    await DataManager.Instance.LocationStockService.DeleteAllWithChildren(otherStockingLocations, DBType.Default);
                }
                // Read again after the deletion so the new-location check compares against what is
                // stored now.
                locationStocks = await DataManager.Instance.LocationStockService.Get(DBType.Default);
                var locationIdsInDb = new HashSet<Guid>(locationStocks.Select(p => p.LocationId));
                var newLocations = loginResponseLocations.Where(x => !locationIdsInDb.Contains(x.LocationId));
                // The response order is kept, and a location ID that appears twice in the response
                // and is not stored appears twice in the result.
                Ids = String.Join(",", newLocations?.Select(x => x.LocationId));
            }
            return Ids;
        }

        /// <summary>
        /// For each stored inventory row, the materials with the same item and location are applied
        /// to it. A positive Issue is treated as an issue and a negative Issue as a return, and
        /// revertTransaction flips the direction of both. A return is applied by its absolute
        /// value and keeps its sign on the material. Free-issue locations are skipped. Exceptions
        /// are logged and not rethrown.
        /// </summary>
        public static async Task UpdateOrRevertInventoryInFS_IM(List<MaterialsRequired> materialsRequireds, bool revertTransaction)
        {
            try
            {
                // A null result from the inventory service is treated as an empty list, so nothing
                // is updated.
                foreach (var inv in await DataManager.Instance.InventoryService.Get(DBType.Default) ?? new List<EvleLio.Entity.FS.Inventory>())
                {
                    // A row matches a material only when both ItemId and LocationID are equal, so
                    // each material applies only to the row for its own location.
                    List<MaterialsRequired> workTicketMaterials = materialsRequireds?.Where(mat => mat?.ItemId == inv?.ItemID && mat?.LocationID == inv?.InventoryLocationID)?.ToList();
                    if (workTicketMaterials?.Count > 0)
                    {
                        foreach (var materialItem in workTicketMaterials)
                        {
                            // The location entry is found by comparing each LocationStockInfo
                            // entry's ID with the material's LocationID. If none is found,
                            // LocationType is null, which is not FreeIssue, so the material is
                            // still applied.
                            var stockLocation = materialItem.LocationStockInfo?.FirstOrDefault(x => x.ID == materialItem.LocationID);

                            if (stockLocation?.LocationType != ConstantVariables.LocationType.FreeIssue)
                            {
                                // An Issue of exactly 0 meets neither branch and leaves the
                                // inventory unchanged.
                                if (materialItem?.Issue > 0)
                                {
                                    materialItem.Issue = Math.Abs(materialItem.Issue);
                                    await UpdateIssuedQty(materialItem, inv, revertTransaction);
                                }
                                else if (materialItem?.Issue < 0)
                                {
                                    await UpdateReturnedQty(materialItem, inv, revertTransaction);
                                }
                            }
                        }
                    }
                }

                // The second store, reached through IMInventoryService, is updated only when
                // Launcher reports that a URI with this scheme can be opened on the device.
                if (await Launcher.CanOpenAsync("QuasaLio://"))
                {
                    foreach (var inv in await DataManager.Instance.IMInventoryService.Get(DBType.Default) ?? new List<talrerio.im.Db_Entity.Inventory>())
                    {
                        // Here a row is matched by the single combined Item_n_Loc key instead of
                        // separate item and location IDs.
                        List<MaterialsRequired> workTicketMaterials = materialsRequireds?.Where(mat => mat?.Item_n_Loc == inv?.item_n_loc)?.ToList();
                        if (workTicketMaterials?.Count > 0)
                        {
                            foreach (var materialItem in workTicketMaterials)
                            {
                                var stockLocation = materialItem.LocationStockInfo?.FirstOrDefault(x => x.ID == materialItem.LocationID);

                                if (stockLocation?.LocationType != ConstantVariables.LocationType.FreeIssue)
                                {
                                    if (materialItem?.Issue > 0)
                                    {
                                        materialItem.Issue = Math.Abs(materialItem.Issue);
                                        await UpdateIMIssuedQty(materialItem, inv, revertTransaction);
                                    }
                                    else if (materialItem?.Issue < 0)
                                    {
                                        await UpdateIMReturnedQty(materialItem, inv, revertTransaction);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and tracked, then not rethrown, and rows saved before the
                // exception keep their new quantities.
                ViewModelLocator.Resolve<ILogger>()?.Info("UpdateInventoryInFS_IM: " + ex.Message);
                ViewModelLocator.Resolve<ILogger>().ACTrackError(ex, new Dictionary<string, string> { { "Method", "Utility >> UpdateOrRevertInventoryInFS_IM" } });
            }
        }

        /// <summary>
        /// Applies a positive Issue to an inventory row, scaled by the row's IssueConversionFactor,
        /// and saves it. For example, Issue 3 with factor 12 lowers Quantity by 36, or raises it by
        /// 36 when reverting. Errors are logged and not rethrown, so the caller goes on to the next
        /// material.
        /// </summary>
        private static async Task UpdateIssuedQty(MaterialsRequired obj, EvleLio.Entity.FS.Inventory inv, bool revertTransaction)
        {
            try
            {
                if (revertTransaction)
                {
                    inv.Quantity += (obj.Issue * inv.IssueConversionFactor); // QOH += Issue
                }
                else
                {
                    inv.Quantity -= (obj.Issue * inv.IssueConversionFactor); // QOH -= Issue
                }
                await DataManager.Instance.InventoryService.Update(inv, DBType.Default);
            }
            catch (Exception ex)
            {
                ViewModelLocator.Resolve<ILogger>()?.Info("UpdateIssuedQty: " + ex.Message);
                ViewModelLocator.Resolve<ILogger>().ACTrackError(ex, new Dictionary<string, string> { { "Method", "Utility >> UpdateIssuedQty" } });
            }
        }

        /// <summary>
        /// The conversion factor is stored as text and the issue is turned into text, and both are
        /// parsed as whole numbers. If either does not parse, TryParse leaves it at 0 and qoh does
        /// not change. For example, factor "12" and an Issue whose text is "3" lower qoh by 36, or
        /// raise it by 36 when reverting.
        /// </summary>
        private static async Task UpdateIMIssuedQty(MaterialsRequired obj, talrerio.im.Db_Entity.Inventory inv, bool revertTransaction)
        {
            try
            {
                int.TryParse(inv.uom_conv_factor, out int conv_factor);
                int.TryParse(Convert.ToString(obj?.Issue), out int issue_qty);

                if (revertTransaction)
                {
                    inv.qoh += (issue_qty * conv_factor); // QOH += Issue
                }
                else
                {
                    inv.qoh -= (issue_qty * conv_factor); // QOH -= Issue
                }
                await DataManager.Instance.IMInventoryService.Update(inv, DBType.Default);
            }
            catch (Exception ex)
            {
                ViewModelLocator.Resolve<ILogger>()?.Info("UpdateIMIssuedQty: " + ex.Message);
                ViewModelLocator.Resolve<ILogger>().ACTrackError(ex, new Dictionary<string, string> { { "Method", "Utility >> UpdateIMIssuedQty" } });
            }
        }

        /// <summary>
        /// Applies a return, where Issue is negative, by its absolute value. For example, Issue -2
        /// with factor 5 raises Quantity by 10, or lowers it by 10 when reverting.
        /// </summary>
        private static async Task UpdateReturnedQty(MaterialsRequired obj, EvleLio.Entity.FS.Inventory inv, bool revertTransaction)
        {
            try
            {
                if (revertTransaction)
                {
                    inv.Quantity -= (Math.Abs(obj.Issue) * inv.IssueConversionFactor); // QOH -= Issue
                }
                else
                {
                    inv.Quantity += (Math.Abs(obj.Issue) * inv.IssueConversionFactor); // QOH += Issue
                }
                await DataManager.Instance.InventoryService.Update(inv, DBType.Default);
            }
            catch (Exception ex)
            {
                ViewModelLocator.Resolve<ILogger>()?.Info("UpdateReturnedQty: " + ex.Message);
                ViewModelLocator.Resolve<ILogger>().ACTrackError(ex, new Dictionary<string, string> { { "Method", "Utility >> UpdateReturnedQty" } });
            }
        }

        /// <summary>
        /// Parses text the same way as UpdateIMIssuedQty. For example, an Issue whose text is "-2"
        /// parses to -2, and with factor "5" it raises qoh by 10, or lowers it by 10 when
        /// reverting.
        /// </summary>
        private static async Task UpdateIMReturnedQty(MaterialsRequired obj, talrerio.im.Db_Entity.Inventory inv, bool revertTransaction)
        {
            try
            {
                int.TryParse(inv.uom_conv_factor, out int conv_factor);
                int.TryParse(Convert.ToString(obj?.Issue), out int issue_qty);

                if (revertTransaction)
                {
                    inv.qoh -= (Math.Abs(issue_qty) * conv_factor); // QOH -= Issue
                }
                else
                {
                    inv.qoh += (Math.Abs(issue_qty) * conv_factor); // QOH += Issue
                }
                await DataManager.Instance.IMInventoryService.Update(inv, DBType.Default);
            }
            catch (Exception ex)
            {
                ViewModelLocator.Resolve<ILogger>()?.Info("UpdateIMReturnedQty: " + ex.Message);
                ViewModelLocator.Resolve<ILogger>().ACTrackError(ex, new Dictionary<string, string> { { "Method", "Utility >> UpdateIMReturnedQty" } });
            }
        }

        /// <summary>
        /// With an agreement, only items in that agreement's selected categories that are not
        /// exempt get a new agreement price and selling price. ServiceAgreementID is still cleared
        /// on them. Without an agreement, every item other than a service agreement line with a
        /// positive standard price loses its agreement price and is repriced.
        /// </summary>
        public static async Task ApplyPriceOverride(List<WorkTicketItem> workTicketItems, ServiceAgreement serviceAgreement)
        {
            // The selected categories come from a single call covering all agreements and are then
            // narrowed to the entries for this agreement's item.
            if (serviceAgreement != null)
            {
                var selectedCategories = await DataManager.Instance.ServiceAgreementItemService.GetSelectedCategoriesForAllServiceAgreements();
                IEnumerable<Guid> selectedCategoryIds = selectedCategories?.Where(x => x.ServiceAgreementItemId == serviceAgreement.ServiceAgreementItemID)?.Select(x => x.CategoryID);
                // AgreementPrice is set before ActualSellingPrice is recomputed, so if the item's
                // CalculateSellingPrice reads the agreement price it sees the new one. Items that
                // are exempt or outside the selected categories keep all their prices.
                workTicketItems?.Where(x => !IsItemExemptedFromAgreementDiscount(x, serviceAgreement) && selectedCategoryIds.Contains(x.CategoryID))?.ForEach(item =>
                 {
                     item.AgreementPrice = serviceAgreement.CalculateSellingPrice(item.StandardPrice);
                     item.ActualSellingPrice = item.CalculateSellingPrice();
                     item.ServiceAgreementID = null;
                 });
            }
            else
            {
                workTicketItems?.Where(x => x.ItemType != (int)ConstantVariables.PriceBookItemType.ServiceAgreementItem && x.StandardPrice > 0)
                    ?.ForEach(item =>
                {
                    item.AgreementPrice = null;
                    item.ServiceAgreementID = null;
                    item.ActualSellingPrice = item.CalculateSellingPrice();
                });
            }
        }

        /// <summary>
        /// Only items that are not service agreement lines, have a positive standard price and an
        /// unedited price count. A null AgreementPrice fails the &gt;= 0 test, so items without an
        /// agreement price are left out. For example, quantity 2, standard 100 and selling 90 add 20. The sum can
        /// go negative if the selling price exceeds the standard price, and it is 0 for a null or
        /// empty list.
        /// </summary>
        public static decimal GetTotalSavings(List<WorkTicketItem> approvedItems)
        {
            decimal totalSavings = 0;
            approvedItems?.Where(x => x.ItemType != (int)ConstantVariables.PriceBookItemType.ServiceAgreementItem && x.StandardPrice > 0 && x.Price == x.StandardPrice && x.AgreementPrice >= 0)
                .ForEach(item => { totalSavings += (item.Quantity * (item.StandardPrice - item.ActualSellingPrice)); });
            return totalSavings;
        }

        public static async Task<HashSet<Guid>> GetServiceAgreementCategories(Guid? id)
        {
            await DataManager.Instance.ServiceAgreementItemCategoryService.GetAllWithChildren(x => x.ServiceAgreementItemID == id, DBType.Default);

            await DataManager.Instance.ProductCategoryService.GetCategoryTreeAsList(DBType.Default);

            return new HashSet<Guid>();
        }

        /// <summary>
        /// Exempt means no agreement discount applies: the item is itself a service agreement, its
        /// standard price is 0 or less, it is flagged as agreement-excluded, or the agreement's
        /// discount is not above 0, so a 0 discount makes every item exempt. Any T that is not a
        /// PriceBookItem is read as a WorkTicketItem, so T must be one of those two types, and
        /// serviceAgreement must be non-null.
        /// </summary>
        public static bool IsItemExemptedFromAgreementDiscount<T>(T item, ServiceAgreement serviceAgreement)
        {
            if (item is PriceBookItem priceItems)
            {
                return priceItems.ItemType == TicketItemTypes.ServiceAgreement || priceItems.StandardPrice <= 0 || priceItems.IsAgreementExcluded || !(serviceAgreement.Discount > 0);
            }
            else
            {
                var workTicketItem = item as WorkTicketItem;
                return workTicketItem.ItemType == WorkTicketItemType.ServiceAgreement || workTicketItem.StandardPrice <= 0 || workTicketItem.IsAgreementExcluded || !(serviceAgreement.Discount > 0);
            }
        }

        /// <summary>
        /// Returns null for an exempt item, and otherwise the agreement's CalculateSellingPrice
        /// applied to the item's standard price. That null is what GetPriceBookLineItemsFromDbItem
        /// stores as AgreementPrice, and GetTotalSavings then leaves such items out.
        /// </summary>
        public static decimal? CalculatePriceWithServiceAgreement<T>(T item, ServiceAgreement serviceAgreement)
        {
            if (!IsItemExemptedFromAgreementDiscount(item, serviceAgreement))
            {
                decimal Standardprice = 0;
                if (item is PriceBookItem priceItems)
                {
                    Standardprice = priceItems.StandardPrice;
                }
                else if (item is WorkTicketItem workTicketItem)
                {
                    Standardprice = workTicketItem.StandardPrice;
                }
                return serviceAgreement.CalculateSellingPrice(Standardprice);
            }
            return null;
        }


        /// <summary>
        /// Starts one GetCategoriesAsync call per agreement item and awaits them all together, so
        /// the lookups run at the same time. Task.WhenAll returns the results in the order the
        /// tasks were added, so the flattened list keeps the order of the agreement items.
        /// </summary>
        public static async Task<List<Tuple<Guid, Guid, string, double>>> GetAllServiceAgreementCategories(List<EvleLio.Entity.FS.ServiceAgreementItem> serviceAgreementItems)
        {
            List<Tuple<Guid, Guid, string, double>> allDiscountCategories = new List<Tuple<Guid, Guid, string, double>>();
            List<Task<List<Tuple<Guid, Guid, string, double>>>> tasks = new List<Task<List<Tuple<Guid, Guid, string, double>>>>();
            foreach (EvleLio.Entity.FS.ServiceAgreementItem serviceAgreementItem in serviceAgreementItems)
            {
                tasks.Add(GetCategoriesAsync(serviceAgreementItem));
            }

            var allserviceAgreementCategories = await Task.WhenAll(tasks);
            foreach (List<Tuple<Guid, Guid, string, double>> tuples in allserviceAgreementCategories)
            {
                allDiscountCategories.AddRange(tuples);
            }
            return allDiscountCategories;
        }

        /// <summary>
        /// Each category ID is paired with the agreement item's ID, item number and discount, in
        /// that order within the tuple.
        /// </summary>
        public static async Task<List<Tuple<Guid, Guid, string, double>>> GetCategoriesAsync(EvleLio.Entity.FS.ServiceAgreementItem serviceAgreementItem)
        {
            return (await GetServiceAgreementCategories(serviceAgreementItem.ID)).Select(catID => Tuple.Create(catID, serviceAgreementItem.ID, serviceAgreementItem.ItemNumber, serviceAgreementItem.Discount)).ToList();
        }

    }
}
