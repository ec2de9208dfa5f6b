/*
 * Converts an estimate view model and the lists being edited alongside it into storage entities,
 * either as an estimate entity with filled options or as a new work ticket created from that
 * estimate. ToDBEstimate copies header fields and rebuilds each child object that is present, then
 * hands its mapped options to ToDBEstimateOptions. ToDBEstimateOptions fills every option with the
 * same ticket items, material lines and attachment models, and saves each option's attachments
 * through the estimate attachment service. ToDBWorkTicket reads ticket counts, status IDs, service
 * agreements, equipment and warranty terms from DataManager.Instance and builds a separate ticket
 * with new IDs. ToDBEstimateOptions can also write linked equipment back onto the caller's
 * WorkTicketItem objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FSMobileApp.Models.Estimate;
using FSMobileApp.Models.Ticket;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Utils;
using Entity = EvleLio.Entity;

namespace FSMobileApp.Extension
{
    using Priority = EvleLio.Entity.FS.Priority;
    using ServiceType = EvleLio.Entity.FS.ServiceType;
    using Customer = EvleLio.Entity.FS.Customer;
    using JobSite = EvleLio.Entity.FS.JobSite;
    using Contact = EvleLio.Entity.FS.Contact;

    /// <summary>
    /// The class holds no fields. All input comes through parameters or from DataManager.Instance
    /// services, and each method returns newly built entity objects, apart from the option list
    /// that ToDBEstimateOptions changes in place.
    /// </summary>
    public static class EstimateExtension
    {
        /// <summary>
        /// Each child object (promised time, job site, contact, priority, service type, customer,
        /// appointments, payment) is rebuilt only when the source has it. Each of these children
        /// gets TicketID = Guid.Empty and EstimateID = estimate.ID, which ties it to the estimate
        /// instead of a ticket. The last step awaits ToDBEstimateOptions, so building an estimate
        /// can also save attachments.
        /// </summary>
        public async static Task<EvleLio.Entity.FS.Estimate.Estimate> ToDBEstimate(this Models.Estimate.Estimates estimate, List<WorkTicketItem> MockTicketItems, List<Models.Estimate.EstimateOption> estimateOptions, List<EstimateAttachmentModel> EstimateAttachmentModels, List<MaterialsRequired> MaterialRequiredList)
        {
            var dbEstimate = new EvleLio.Entity.FS.Estimate.Estimate()
            {
                ID = estimate.ID,
                EstimateNo = estimate.EstimateNo,
                OriginWorkTicketID = estimate.OriginWorkTicketID,
                StatusID = estimate?.StatusID ?? Guid.NewGuid(),
                PriorityID = estimate.PriorityID,
                DepartmentID = estimate.DepartmentID,
                ServiceTypeID = estimate.ServiceTypeID,
                Total = estimate.Total,
                CreatedDate = estimate.CreatedDate,
                ExpirationDate = estimate.ExpirationDate,
                InternalNote = estimate.InternalNote,
                ExternalNote = estimate.ExternalNote,
                Description = estimate.Description,
                Status = estimate?.Status ?? string.Empty,
                Duration = estimate.Duration == null || estimate.Duration == TimeSpan.Zero ? null : estimate.Duration,
                OwnerUserID = estimate.OwnerUserID,
                JobSiteID = estimate.JobSiteID,
                PromisedDate = estimate.PromisedDate,
                DispatchedStartDate = estimate.DispatchedStartDate,
                DispatchedEndDate = estimate.DispatchedEndDate,
                CustomerPO = estimate.CustomerPO,
                DispatchComment = estimate.DispatchComment,
                Issue = estimate.Issue,
                AccountingIntegrationID = estimate.AccountingIntegrationID,
                UserAppointmentId = estimate.UserAppointments?.FirstOrDefault()?.ID,
                Options = estimateOptions?.ToAutoMap<List<Entity.FS.Estimate.EstimateOption>>(),
                CustomerSignImg = estimate.CustomerSignImg,
                IsDownloadedFromServer = estimate.IsDownloadedFromServer,
                ModifyDate = estimate.ModifyDate,
                IsUsedToCreateWorkTicket = estimate.IsUsedToCreateWorkTicket,
                DateTime = estimate.DateTime,
                TermsAndConditionTrackerID = estimate.TermsAndConditionTrackerID,
            };

            // The promised window keeps its own ID. TicketID stays Guid.Empty because the window
            // belongs to the estimate.
            if(estimate.PromisedTime != null)
            {
                dbEstimate.PromisedTime = new Entity.FS.PromisedTime()
                {
                    ID = estimate.PromisedTime.ID,
                    PromisedName = estimate.PromisedTime.PromisedName,
                    PromisedStartTime = estimate.PromisedTime.PromisedStartTime,
                    PromisedEndTime = estimate.PromisedTime.PromisedEndTime,
                    TicketID = Guid.Empty,
                    EstimateID = estimate.ID
                };
            }

            if (estimate.JobSite != null)
            {
                // All service agreements are loaded and narrowed to those whose JobSiteId matches
                // this job site. If the service returns null, ServiceAgreements stays null.
                var serviceAgreementResult =await DataManager.Instance.ServiceAgreementService.Get(1);
                var serviceAgreementData = serviceAgreementResult?.Where(x => x.JobSiteId == estimate.JobSite.ID).ToList();
                dbEstimate.JobSite = new Entity.FS.JobSite()
                {
                    ID = estimate.JobSite.ID,
                    DisplayName = estimate.JobSite.DisplayName,
                    StreetNo = estimate.JobSite.StreetNo,
                    Unit = estimate.JobSite.Unit,
                    City = estimate.JobSite.City,
                    State = estimate.JobSite.State,
                    ZipCode = estimate.JobSite.ZipCode,
                    Latitude = estimate.JobSite.Latitude,
                    Longitude = estimate.JobSite.Longitude,
                    Comment = estimate.JobSite.Comment,
                    ShowTotalSaving = estimate.JobSite.ShowTotalSaving,
                    TicketID = Guid.Empty,
                    EstimateID = estimate.ID,
                    ServiceAgreements = serviceAgreementData
                };
            }

            // The contact is copied field by field and re-pointed at this estimate.
            if (estimate.Contact != null)
            {
                dbEstimate.Contact = new Entity.FS.Contact()
                {
                    ID = estimate.Contact.ID,
                    FirstName = estimate.Contact.FirstName,
                    LastName = estimate.Contact.LastName,
                    PhoneNumber = estimate.Contact.PhoneNumber,
                    Description = estimate.Contact.Description,
                    IsPrimary = estimate.Contact.IsPrimary,
                    TicketID = Guid.Empty,
                    EstimateID = estimate.ID
                };
            }
            // The Priority and ServiceType copies carry only a name and a description. Their IDs
            // are carried by the PriorityID and ServiceTypeID header fields.
            if (estimate.Priority != null)
            {
                dbEstimate.Priority = new Priority()
                {
                    Name = estimate.Priority.Name,
                    Description = estimate.Priority.Description,
                    TicketID = Guid.Empty,
                    EstimateID = estimate.ID
                };
            }

            if (estimate.ServiceType != null)
            {
                dbEstimate.ServiceType = new ServiceType()
                {
                    Name = estimate.ServiceType.Name,
                    Description = estimate.ServiceType.Description,
                    TicketID = Guid.Empty,
                    EstimateID = estimate.ID
                };
            }

            // The customer copy includes latitude and longitude, which the work ticket conversion
            // leaves out.
            if (estimate.Customer != null)
            {
                dbEstimate.Customer = new Customer()
                {
                    ID = estimate.Customer.ID,
                    DisplayName = estimate.Customer.DisplayName,
                    StreetNo = estimate.Customer.StreetNo,
                    Unit = estimate.Customer.Unit,
                    City = estimate.Customer.City,
                    State = estimate.Customer.State,
                    ZipCode = estimate.Customer.ZipCode,
                    Latitude = estimate.Customer.Latitude,
                    Longitude = estimate.Customer.Longitude,
                    TicketID = Guid.Empty,
                    EstimateID = estimate.ID
                };
                // The customer's contact keeps its own ID and links back to the customer through
                // CustomerID, not to the estimate.
                if (estimate.Customer.Contact != null)
                {
                    dbEstimate.Customer.Contact = new CustomerContact()
                    {
                        ID = estimate.Customer.Contact != null ? estimate.Customer.Contact.ID : Guid.Empty,
                        FirstName = estimate.Customer.Contact?.FirstName,
                        LastName = estimate.Customer.Contact?.LastName,
                        PhoneNumber = estimate.Customer.Contact?.PhoneNumber,
                        Description = estimate.Customer.Contact?.Description,
                        IsPrimary = estimate.Customer.Contact?.IsPrimary ?? false,
                        CustomerID = estimate.Customer.ID
                    };
                }
            }
            // Each appointment is copied one to one and keeps its ID and EstimateID. An
            // appointment without a User gets an empty AppointmentUser rather than a null one.
            if (estimate.UserAppointments?.Count > 0)
            {
                dbEstimate.UserAppointments = new List<Entity.FS.UserAppointment>();
                for (int i = 0; i < estimate.UserAppointments.Count; i++)
                {
                    AppointmentUser appointmentUser = new AppointmentUser();
                    if (estimate.UserAppointments[i].User != null)
                    {
                        appointmentUser.ID = estimate.UserAppointments[i].User.ID;
                        appointmentUser.FirstName = estimate.UserAppointments[i].User.FirstName;
                        appointmentUser.MiddleName = estimate.UserAppointments[i].User.MiddleName;
                        appointmentUser.LastName = estimate.UserAppointments[i].User.LastName;
                        appointmentUser.UserAppointmentID = estimate.UserAppointments[i].User.UserAppointmentID;
                    }
                    dbEstimate.UserAppointments.Add(new Entity.FS.UserAppointment()
                    {
                        ID = estimate.UserAppointments[i].ID,
                        AppointmentDate = estimate.UserAppointments[i].AppointmentDate,
                        StartTime = estimate.UserAppointments[i].StartTime,
                        EndTime = estimate.UserAppointments[i].EndTime,
                        Status = estimate.UserAppointments[i].Status,
                        SubStatus = estimate.UserAppointments[i].SubStatus,
                        EstimateID = estimate.UserAppointments[i].EstimateID,
                        Note = estimate.UserAppointments[i].Note,
                        AppointmentType = estimate.UserAppointments[i].AppointmentType,
                        User = appointmentUser
                    });
                }
            }

            // Amounts pass through Convert.ToDecimal, which turns a null value into 0. The payment
            // keeps its own ID and links to the estimate by EstimateID.
            if (estimate.Payment != null)
            {
                dbEstimate.Payment = new EvleLio.Entity.FS.Estimate.EstimatePayment()
                {
                    ID = estimate.Payment.ID,
                    TotalApprovedPrice = Convert.ToDecimal(estimate.Payment.TotalApprovedPrice),
                    NetTaxable = Convert.ToDecimal(estimate.Payment.NetTaxable),
                    TaxedAmount = Convert.ToDecimal(estimate.Payment.TaxedAmount),
                    TotalDiscount = Convert.ToDecimal(estimate.Payment.TotalDiscount),
                    TaxGroupID = estimate.Payment.TaxGroupID,
                    EstimateID = estimate.ID
                };
            }
            // This must run after Options has been assigned above, because it fills those mapped
            // objects in place. It returns the same list, or null when there were no options.
            dbEstimate.Options = await ToDBEstimateOptions(dbEstimate.Options, estimate, MockTicketItems, MaterialRequiredList, EstimateAttachmentModels);
            return dbEstimate;
        }

        /// <summary>
        /// Every option in the list is filled from the same MockTicketItems, MaterialRequiredList
        /// and EstimateAttachmentModels, so all options end up with identical item and material
        /// lines. The list's objects are changed in place and the same list instance is returned.
        /// Attachments are the only part merged with what the option already held, and they are
        /// saved per option through EstimateAttachmentService.
        /// </summary>
        public async static Task<List<EvleLio.Entity.FS.Estimate.EstimateOption>> ToDBEstimateOptions(this List<EvleLio.Entity.FS.Estimate.EstimateOption> estimateOptions, Models.Estimate.Estimates estimate, List<WorkTicketItem> MockTicketItems, List<MaterialsRequired> MaterialRequiredList, List<EstimateAttachmentModel> EstimateAttachmentModels)
        {
            // A null options list has nothing to fill and is returned as it is.
            foreach (var estimateOption in estimateOptions ?? Enumerable.Empty<EvleLio.Entity.FS.Estimate.EstimateOption>())
            {
                // Every option takes the estimate's StatusID and Total, replacing whatever the
                // mapped option carried.
                estimateOption.StatusID = estimate.StatusID;
                estimateOption.Total = estimate.Total;
                // An existing discount is re-linked to its option by ID.
                if(estimateOption.Discount != null)
                    estimateOption.Discount.EstimateOptionID = estimateOption.ID;
                // Items are rebuilt from scratch, so any items the mapped option already held are
                // discarded.
                estimateOption.Items = new List<EstimateItem>();
                if (MockTicketItems?.Count > 0)
                {
                    for (int i = 0; i < MockTicketItems.Count; i++)
                    {                        
                        // The lifted comparison is true only when the list exists and is empty. A
                        // null list compares as false and skips the lookup, and is later turned
                        // into an empty linked-equipment list.
                        if (MockTicketItems[i]?.EquipmentPriceBookItemLites?.Count <= 0)
                        {
                            // This lookup is awaited once for each qualifying item, inside the
                            // option loop.
                            var itemLinkedEquipment = await DataManager.Instance.ItemLinkedEquipmentService.Get(1);

                            if (itemLinkedEquipment?.Count > 0)
                            {
                                // The filtered links are written back onto the caller's
                                // WorkTicketItem. Later options therefore find the list already
                                // filled and skip the lookup, unless no rows matched. For example,
                                // an item with two matching rows ends up with a two-element list.
                                MockTicketItems[i].EquipmentPriceBookItemLites = itemLinkedEquipment.Where(x => x.WorkticketPriceBookItemID == MockTicketItems[i].ID)
                                .Select(x => new Models.Ticket.ItemLinkedEquipment()
                                {
                                    ID = x.ID,
                                    JobSiteEquipmentID = x.JobSiteEquipmentID,
                                    WorkticketPriceBookItemID = x.WorkticketPriceBookItemID
                                }).ToList();
                            }
                        }

                        // Each ticket item becomes an estimate item under this option and keeps
                        // the ticket item's ID. Price, quantity and total are converted to
                        // decimal.
                        estimateOption.Items.Add(new EstimateItem()
                        {
                            ID = MockTicketItems[i].ID,
                            EstimateOptionID = estimateOption.ID,
                            LineCounter = MockTicketItems[i].LineCounter,
                            Description = MockTicketItems[i].Description,
                            Price = Convert.ToDecimal(MockTicketItems[i].Price),
                            OriginalPrice = MockTicketItems[i].StandardPrice,
                            AgreementPrice = MockTicketItems[i].AgreementPrice,
                            ServiceAgreementID = MockTicketItems[i].ServiceAgreementID,
                            Quantity = Convert.ToDecimal(MockTicketItems[i].Quantity),
                            Total = Convert.ToDecimal(MockTicketItems[i].TotalPrice),
                            Note = MockTicketItems[i].Note,
                            TicketID = estimate.OriginWorkTicketID ?? estimate.ID,
                            IsTaxable = MockTicketItems[i].IsTaxable,
                            PriceBookItemID = MockTicketItems[i].PriceBookItemID,
                            IsUsedToOverridePrice = MockTicketItems[i].IsUsedToOverridePrice,
                            EquipmentPriceBookItemLites = MockTicketItems[i].EquipmentPriceBookItemLites == null ? new List<Entity.FS.Estimate.EstimateItemLinkedEquipment>() : MockTicketItems[i].EquipmentPriceBookItemLites.Select(x => new Entity.FS.Estimate.EstimateItemLinkedEquipment()
                            {
                                ID = x.ID,
                                JobSiteEquipmentID = x.JobSiteEquipmentID,
                                EstimatePriceBookItemID = x.WorkticketPriceBookItemID
                            }).ToList()
                        });
                        
                    }
                }
                // Material lines are also rebuilt for each option. A source line without an ID
                // gets Guid.Empty.
                estimateOption.MaterialItems = new List<EstimateMaterialItem>();
                if (MaterialRequiredList?.Count > 0)
                {
                    for (int i = 0; i < MaterialRequiredList.Count; i++)
                    {
                        var locationStockInfo = new List<EstimateLocationStockInfo>();
                        if (MaterialRequiredList[i]?.LocationStockInfo?.Count > 0)
                        {
                            var locationStockInfoTemp = MaterialRequiredList[i].LocationStockInfo.ToAutoMap<List<EstimateLocationStockInfo>>();
                        }

                        // LocationStockInfo is set to null on every material line built here.
                        estimateOption.MaterialItems.Add(new Entity.FS.Estimate.EstimateMaterialItem()
                        {
                            ID = MaterialRequiredList[i].ID ?? Guid.Empty,
                            ItemNo = MaterialRequiredList[i].ItemNo,
                            Description = MaterialRequiredList[i].Description,
                            LocationMnemonic = MaterialRequiredList[i].LocationMnemonic,
                            Location = MaterialRequiredList[i].Location,
                            LocationID = MaterialRequiredList[i].LocationID,
                            Required = MaterialRequiredList[i].Required,
                            Note = MaterialRequiredList[i].Note,
                            LineCounter = MaterialRequiredList[i].LineCounter,
                            InitialRequired = MaterialRequiredList[i].InitialRequired,
                            ItemId = MaterialRequiredList[i].ItemId,
                            UOMID = MaterialRequiredList[i].UOMID,
                            ParentPriceBookItemID = MaterialRequiredList[i].ParentPriceBookItemID,
                            ParentItemNo = MaterialRequiredList[i].ParentItemNo,
                            ParentDescription = MaterialRequiredList[i].ParentDescription,
                            ParentLineCounter = MaterialRequiredList[i].ParentLineCounter,
                            EstimateOptionID = estimateOption.ID,
                            Returnable = MaterialRequiredList[i].Returnable,
                            LocationStockInfo = null
                        });
                    }
                }
                // Attachments the option already holds are kept, so that incoming models can be
                // matched against them by ID.
                if (estimateOption.Attachments == null)
                {
                    estimateOption.Attachments = new List<Entity.FS.Estimate.EstimateAttachment>();
                }
                // Merging and saving happen only when there is at least one attachment model. With
                // none, the option's attachments stay as they were, pricebook ones included, and
                // UpdateAttachments is not called.
                if (EstimateAttachmentModels?.Count > 0)
                {
                    for (int i = 0; i < EstimateAttachmentModels.Count; i++)
                    {
                        var attachment = new Entity.FS.Estimate.EstimateAttachment();
                        // A match needs both the same ID and this option's ID. An entry with the
                        // right ID that belongs to another option counts as new.
                        var existingAttachment = estimateOption.Attachments?.Where(x => x.ID == EstimateAttachmentModels[i].ID && x.EstimateOptionID == estimateOption.ID).FirstOrDefault();

                        if (existingAttachment != null)
                        {
                            // A matched entry is updated in place. IsOffline and FileStream are
                            // copied only in the branch for new entries, not here.
                            existingAttachment.ID = EstimateAttachmentModels[i].ID;
                            existingAttachment.EstimateOptionID = estimateOption.ID;
                            existingAttachment.FilePath = EstimateAttachmentModels[i].FilePath;
                            existingAttachment.Description = EstimateAttachmentModels[i].Description;
                            existingAttachment.FileName = EstimateAttachmentModels[i].FileName;
                            existingAttachment.IsDeleted = EstimateAttachmentModels[i].IsDeleted;
                            existingAttachment.IsSelected = EstimateAttachmentModels[i].IsSelected;
                            existingAttachment.IsPriceBook = EstimateAttachmentModels[i].IsPricebook;
                            existingAttachment.IsDocument = EstimateAttachmentModels[i].IsDocument;
                            existingAttachment.OriginalImageFilePath = EstimateAttachmentModels[i].OriginalImageFilePath;
                            existingAttachment.EstimateItemID = EstimateAttachmentModels[i].EstimateItemID;
                            // Every attachment built or updated here is marked as internal.
                            existingAttachment.IsExternalAttachment = false;
                            existingAttachment.PricebookAttachmentId = EstimateAttachmentModels[i].PricebookAttachmentId;
                            existingAttachment.DateTime = EstimateAttachmentModels[i].DateTime;
                        }
                        else
                        {
                            // Models without a match are appended as new attachments for this
                            // option.
                            attachment = new Entity.FS.Estimate.EstimateAttachment();
                            attachment.ID = EstimateAttachmentModels[i].ID;
                            attachment.EstimateOptionID = estimateOption.ID;
                            attachment.FilePath = EstimateAttachmentModels[i].FilePath;
                            attachment.Description = EstimateAttachmentModels[i].Description;
                            attachment.FileName = EstimateAttachmentModels[i].FileName;
                            attachment.IsDeleted = EstimateAttachmentModels[i].IsDeleted;
                            attachment.IsSelected = EstimateAttachmentModels[i].IsSelected;
                            attachment.IsPriceBook = EstimateAttachmentModels[i].IsPricebook;
                            attachment.IsOffline = EstimateAttachmentModels[i].IsOffline;
                            attachment.FileStream = EstimateAttachmentModels[i].FileStream;
                            attachment.IsDocument = EstimateAttachmentModels[i].IsDocument;
                            attachment.OriginalImageFilePath = EstimateAttachmentModels[i].OriginalImageFilePath;
                            attachment.EstimateItemID = EstimateAttachmentModels[i].EstimateItemID;
                            attachment.IsExternalAttachment = false;
                            attachment.PricebookAttachmentId = EstimateAttachmentModels[i].PricebookAttachmentId;
                            attachment.DateTime = EstimateAttachmentModels[i].DateTime;
                            estimateOption.Attachments.Add(attachment);
                        }
                    }
                    // The full list, including pricebook attachments, is passed to
                    // UpdateAttachments before the filter below runs. The filter therefore changes
                    // only the returned entity.
                    await DataManager.Instance.EstimateAttachmentService.UpdateAttachments(estimateOption.Attachments,estimateOption.ID);
                    // After saving, pricebook attachments are removed from the option's list.
                    estimateOption.Attachments = estimateOption.Attachments.Where(x => !x.IsPriceBook).ToList();
                }
            }

            return estimateOptions;
        }

        /// <summary>
        /// A new work ticket is built with a fresh ID, and nothing is linked to the estimate except
        /// through ConvertedFromEstimateID. Its statuses, item status IDs, service agreements,
        /// equipment and warranty terms are looked up through DataManager.Instance. Payment totals
        /// and the discount come from the estimate's first option. Items, materials, attachments
        /// and appointments come from the lists passed in and from estimate.UserAppointments.
        /// </summary>
        public static async Task<EvleLio.Entity.FS.WorkTicket> ToDBWorkTicket(this Models.Estimate.Estimates estimate, List<WorkTicketItem> MockTicketItems, List<MaterialsRequired> MaterialRequiredList, string dispatchComment, List<EstimateAttachmentModel> EstimateAttachmentModels, bool copyAllAttachments)
        {
            var _workTicketList =await DataManager.Instance.WorkTicketService.Get(1);
            // The next number is the stored ticket count plus one. For example, 41 tickets give
            // 42, which becomes "T-00042" after padding to five digits.
            var nextTicketNumber = _workTicketList?.Count + 1;

            // The ticket and sub-status are looked up by code. A failed lookup leaves StatusID or
            // SubStatusID null. Their Code values are reused as the appointment status below.
            var _workTicketStatus = await DataManager.Instance.WorkTicketService.GetWorkTicketStatus("open");
            
            var _workTicketSubStatus = await DataManager.Instance.WorkTicketService.GetWorkTicketSubStatus("dispatched");

            var ticketItemStatusId = await DataManager.Instance.TicketItemService.GetStatusId();
            // This Completed work status is applied only to items of type ServiceAgreement.
            var servcieAgreementItemWorkStatusId = await DataManager.Instance.TicketItemService.GetWorkStatusId("Completed");

            // UserAppointmentId is generated here so that the first appointment built below can
            // reuse it as its own ID.
            var workTicket = new EvleLio.Entity.FS.WorkTicket()
            {
                ID = Guid.NewGuid(),
                TicketNumber = "T-" + nextTicketNumber.ToString().PadLeft(5, '0'),
                DispatchComment = dispatchComment,
                PromisedDate = estimate.PromisedDate,
                DispatchedStartDate = estimate.DispatchedStartDate,
                DispatchedEndDate = estimate.DispatchedEndDate,
                RequestedBy = estimate.RequestedBy,
                CustomerPO = estimate.CustomerPO,
                StatusID = _workTicketStatus?.ID,
                SubStatusID = _workTicketSubStatus?.ID,
                UserAppointmentId = Guid.NewGuid(),
                DepartmentID = estimate.DepartmentID,
                CreateDate = DateTime.UtcNow,
                ConvertedFromEstimateID = estimate.ID
            };

            // The promised window keeps the estimate's window ID but now points at the new ticket.
            // No EstimateID is set.
            if (estimate.PromisedTime != null)
            {
                workTicket.PromisedTime = new Entity.FS.PromisedTime()
                {
                    ID = estimate.PromisedTime.ID,
                    PromisedName = estimate.PromisedTime.PromisedName,
                    PromisedStartTime = estimate.PromisedTime.PromisedStartTime,
                    PromisedEndTime = estimate.PromisedTime.PromisedEndTime,
                    TicketID = workTicket.ID,

                };
            }
            // Unlike the estimate conversion, Priority and ServiceType here carry an Id taken from
            // the estimate's PriorityID and ServiceTypeID header fields.
            if (estimate.Priority != null)
            {
                workTicket.Priority = new Priority()
                {
                    Id = estimate.PriorityID,
                    Name = estimate.Priority.Name,
                    Description = estimate.Priority.Description,
                    TicketID = workTicket.ID
                };
            }

            if (estimate.ServiceType != null)
            {
                workTicket.ServiceType = new ServiceType()
                {
                    Id = estimate.ServiceTypeID,
                    Name = estimate.ServiceType.Name,
                    Description = estimate.ServiceType.Description,
                    TicketID = workTicket.ID
                };
            }

            // Service agreements, estimates and equipment are each loaded in full, then narrowed
            // to this job site's ID before being attached to the ticket's job site.
            if (estimate.JobSite != null)
            {
                var serviceAgreementResult = await DataManager.Instance.ServiceAgreementService.Get(1);
                var serviceAgreementData = serviceAgreementResult?.Where(x => x.JobSiteId == estimate.JobSite.ID).ToList();
                var estimateResult = await DataManager.Instance.EstimateLiteService.Get(1);
                var estimateData = estimateResult?.Where(x => x.JobSiteID == estimate.JobSite.ID).ToList();
                var equipmentData = await DataManager.Instance.EquipmentService.Get(1);
                equipmentData = equipmentData?.Where(x => x.JobSiteID == estimate.JobSite.ID).ToList();
                workTicket.JobSite = new JobSite()
                {
                    ID = estimate.JobSite.ID,
                    DisplayName = estimate.JobSite.DisplayName,
                    StreetNo = estimate.JobSite.StreetNo,
                    Unit = estimate.JobSite.Unit,
                    City = estimate.JobSite.City,
                    State = estimate.JobSite.State,
                    ZipCode = estimate.JobSite.ZipCode,
                    TicketID = workTicket.ID,
                    ShowTotalSaving = estimate.JobSite.ShowTotalSaving,
                    ServiceAgreements = serviceAgreementData,
                    Equipments = equipmentData,
                    Estimates = estimateData
                };
                serviceAgreementData = null;
                estimateData = null;
            }

            if (estimate.Contact != null)
            {
                workTicket.Contact = new Contact()
                {
                    ID = estimate.Contact.ID,
                    FirstName = estimate.Contact.FirstName,
                    LastName = estimate.Contact.LastName,
                    PhoneNumber = estimate.Contact.PhoneNumber,
                    Description = estimate.Contact.Description,
                    IsPrimary = estimate.Contact.IsPrimary,
                    TicketID = workTicket.ID
                };
            }
            // Only the address fields are copied for the customer. Latitude and longitude are not.
            if (estimate.Customer != null)
            {
                workTicket.Customer = new Customer()
                {
                    ID = estimate.Customer.ID,
                    DisplayName = estimate.Customer.DisplayName,
                    StreetNo = estimate.Customer.StreetNo,
                    Unit = estimate.Customer.Unit,
                    City = estimate.Customer.City,
                    State = estimate.Customer.State,
                    ZipCode = estimate.Customer.ZipCode,
                    TicketID = workTicket.ID
                };
                if (estimate.Customer.Contact != null)
                {
                    workTicket.Customer.Contact = new CustomerContact()
                    {
                        ID = estimate.Customer.Contact != null ? estimate.Customer.Contact.ID : Guid.Empty,
                        FirstName = estimate.Customer.Contact?.FirstName,
                        LastName = estimate.Customer.Contact?.LastName,
                        PhoneNumber = estimate.Customer.Contact?.PhoneNumber,
                        Description = estimate.Customer.Contact?.Description,
                        IsPrimary = estimate.Customer.Contact?.IsPrimary ?? false,
                        CustomerID = estimate.Customer.ID
                    };
                }
            }
            // Only the first option supplies the payment totals and the discount. This is null
            // when the estimate has no options.
            var estimateOption = estimate.Options?.FirstOrDefault();

            var warrentyTermsData = await DataManager.Instance.WarrentyTermService.Get(1);
            if (warrentyTermsData != null && warrentyTermsData.Count() > 0)
            {
                // Negating the ticks sorts warranty terms newest first, so FirstOrDefault below
                // picks the term with the latest TimeStamp. For example, terms stamped in 2021 and
                // 2023 are ordered 2023, then 2021.
                warrentyTermsData = warrentyTermsData.OrderBy(d => -d.TimeStamp.Ticks).Distinct().ToList();
            }

            // A payment is created only when the estimate has one, and it gets a new ID. Approved,
            // taxable, taxed and discount totals come from the first option and become 0 when
            // there is none. Paid amount, credit, tax group and customer name come from the
            // estimate's payment. The invoice comment comes from ExternalNote, and all signatures
            // start empty.
            if (estimate.Payment != null)
            {
                workTicket.Payment = new Entity.FS.Payment()
                {
                    ID = Guid.NewGuid(),
                    TotalApprovedPrice = Convert.ToDecimal(estimateOption?.TotalApprovedPrice),
                    NetTaxable = Convert.ToDecimal(estimateOption?.NetTaxable),
                    TaxedAmount = Convert.ToDecimal(estimateOption?.TaxedAmount),
                    TotalDiscount = Convert.ToDecimal(estimateOption?.TotalDiscount),
                    TotalPaid = Convert.ToDecimal(estimate.Payment.TotalPaid),
                    AppliedCredit = Convert.ToDecimal(estimate.Payment.AppliedCredit),
                    InvoiceComment = estimate.ExternalNote,
                    CustomerSignImg = null,
                    TechnicianSignImg = null,
                    SignatureDateTime = null,
                    CustomerName = estimate.Payment.CustomerName,
                    WarrantyTrackerID = warrentyTermsData?.FirstOrDefault()?.ID,
                    TaxGroupID = estimate.Payment.TaxGroupID,
                    TicketID = workTicket.ID
                };
            }
            // The discount ID is held as a string and parsed here. Guid.Parse throws a
            // FormatException for a string that is not in GUID form.
            if (estimateOption?.Discount?.ID != null)
            {
                workTicket.Discount = new Entity.FS.TicketDiscount()
                {
                    ID = Guid.Parse(estimateOption.Discount?.ID),
                    CompanyID = estimateOption.Discount.CompanyID,
                    Name = estimateOption.Discount.Name,
                    Amount = estimateOption.Discount.Amount,
                    IsAmountEditable = estimateOption.Discount.IsAmountEditable,
                    IsNameEditable = estimateOption.Discount.IsNameEditable,
                    TypeID = estimateOption.Discount.TypeID,
                    TicketID = workTicket.ID
                };
            }

            // Items is always non-null and stays empty when MockTicketItems is null. Each ticket
            // item keeps its source ID and links back through ConvertedFromEstimateID.
            workTicket.Items = new List<Entity.FS.TicketItem>();
            if (MockTicketItems != null)
            {
                workTicket.Items.AddRange(MockTicketItems.Select(x => new Entity.FS.TicketItem
                {
                    ID = x.ID,
                    LineCounter = x.LineCounter,
                    Description = x.Description,
                    Price = Convert.ToDecimal(x.Price),
                    OriginalPrice = x.StandardPrice,
                    AgreementPrice = x.AgreementPrice,
                    ServiceAgreementID = x.ServiceAgreementID,
                    Quantity = Convert.ToDecimal(x.Quantity),
                    TotalPrice = Convert.ToDecimal(x.TotalPrice),
                    Note = x.Note,
                    TicketID = workTicket.ID,
                    StatusID = ticketItemStatusId,
                    WorkStatusID = x.ItemType == WorkTicketItemType.ServiceAgreement ? (Guid?)servcieAgreementItemWorkStatusId : null,
                    IsTaxable = x.IsTaxable,
                    PriceBookItemID = x.PriceBookItemID,
                    IsUsedToOverridePrice = x.IsUsedToOverridePrice,
                    ConvertedFromEstimateID = estimate.ID
                }).ToList());
            }

            // Material lines get new IDs rather than the source IDs. Unlike the estimate version,
            // they also copy Issue and IssuedQty.
            workTicket.MaterialItems = new List<Entity.FS.TicketMaterialItem>();
            if (MaterialRequiredList?.Count > 0)
            {
                for (int i = 0; i < MaterialRequiredList.Count; i++)
                {
                    workTicket.MaterialItems.Add(new Entity.FS.TicketMaterialItem()
                    {
                        ID = Guid.NewGuid(),
                        ItemNo = MaterialRequiredList[i].ItemNo,
                        Description = MaterialRequiredList[i].Description,
                        LocationMnemonic = MaterialRequiredList[i].LocationMnemonic,
                        Location = MaterialRequiredList[i].Location,
                        LocationID = MaterialRequiredList[i].LocationID,
                        Required = MaterialRequiredList[i].Required,
                        Issue = MaterialRequiredList[i].Issue,
                        IssuedQty = MaterialRequiredList[i].IssuedQty,
                        Note = MaterialRequiredList[i].Note,
                        LineCounter = MaterialRequiredList[i].LineCounter,
                        InitialRequired = MaterialRequiredList[i].InitialRequired,
                        ItemId = MaterialRequiredList[i].ItemId,
                        UOMID = MaterialRequiredList[i].UOMID,
                        ParentPriceBookItemID = MaterialRequiredList[i].ParentPriceBookItemID,
                        ParentItemNo = MaterialRequiredList[i].ParentItemNo,
                        ParentDescription = MaterialRequiredList[i].ParentDescription,
                        ParentLineCounter = MaterialRequiredList[i].ParentLineCounter,
                        TicketID = workTicket.ID,
                        Returnable = MaterialRequiredList[i].Returnable
                    });
                }
            }

            // Attachments are copied only when copyAllAttachments is true and there are models.
            // Pricebook attachments are skipped, and each copy gets a new ID with IsDeleted set to
            // false whatever the model says.
            if (copyAllAttachments)
            {
                if (EstimateAttachmentModels?.Count > 0)
                {
                    if (workTicket.Attachments == null)
                    {
                        workTicket.Attachments = new List<Entity.FS.WorkOrderAttachmentLite>();
                    }
                    foreach (var item in EstimateAttachmentModels)
                    {
                        if (!item.IsPricebook)
                        {
                            workTicket.Attachments.Add(new Entity.FS.WorkOrderAttachmentLite()
                            {
                                ID = Guid.NewGuid(),
                                WorkTicketID = workTicket.ID,
                                Description = item.Description,
                                FilePath = item.FilePath,
                                FileName = item.FileName,
                                IsDeleted = false,
                                IsOffline = item.IsOffline,
                            });
                        }
                    }
                }
            }

            // The first appointment reuses the ticket's UserAppointmentId and the rest get new
            // IDs. For example, three appointments give IDs UserAppointmentId, new, new. Each
            // takes the looked-up ticket status codes, the fixed type "PrimaryTech" and this
            // ticket's ID.
            if (estimate.UserAppointments?.Count > 0)
            {
                workTicket.UserAppointments = new List<Entity.FS.UserAppointment>();
                for (int i = 0; i < estimate.UserAppointments.Count; i++)
                {
                    AppointmentUser appointmentUser = new AppointmentUser();
                    if (estimate.UserAppointments[i].User != null)
                    {
                        appointmentUser.ID = estimate.UserAppointments[i].User.ID;
                        appointmentUser.FirstName = estimate.UserAppointments[i].User.FirstName;
                        appointmentUser.MiddleName = estimate.UserAppointments[i].User.MiddleName;
                        appointmentUser.LastName = estimate.UserAppointments[i].User.LastName;
                        appointmentUser.UserAppointmentID = estimate.UserAppointments[i].User.UserAppointmentID;
                    }
                    workTicket.UserAppointments.Add(new Entity.FS.UserAppointment()
                    {
                        ID = i == 0 ? workTicket.UserAppointmentId : Guid.NewGuid(),
                        AppointmentDate = estimate.UserAppointments[i].AppointmentDate,
                        StartTime = estimate.UserAppointments[i].StartTime,
                        EndTime = estimate.UserAppointments[i].EndTime,
                        Status = _workTicketStatus?.Code,
                        SubStatus = _workTicketSubStatus?.Code,
                        WorkTicketID = workTicket.ID,
                        Note = estimate.UserAppointments[i].Note,
                        AppointmentType = "PrimaryTech",
                        User = appointmentUser
                    });
                }


            }
            return workTicket;
        }
    }
}
