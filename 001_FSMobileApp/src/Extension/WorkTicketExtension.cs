/*
 * Converts the app's ticket model, plus separately passed item, material and attachment lists,
 * into the EvleLio.Entity.FS.WorkTicket entity graph. Both methods build a new WorkTicket, copy
 * its scalar fields, then add each child object only when its source is present, setting TicketID
 * (or a matching link field) to the ticket's ID so the child points back to the ticket.
 * ToDBWorkTicket builds the full graph; it reads ViewModelBase.GlobalUserAppointment and awaits
 * DataManager.Instance services for service agreements and linked equipment. ToDBWorkOrderTotal
 * builds a smaller graph of header, payment, discount, items and materials. Both may write fetched
 * equipment links back onto the caller's item objects.
 */
using FSMobileApp.ViewModels.Base;
using EvleLio.Entity.FS;
using EvleLio.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FSMobileApp.Extension
{
    /// <summary>
    /// Holds no state between calls, so every call awaits its own service lookups and builds a new
    /// WorkTicket.
    /// </summary>
    public static class WorkTicketExtension
    {
        /// <summary>
        /// Maps the work order ticket data to a db work ticket.
        /// </summary>
        public static async Task<EvleLio.Entity.FS.WorkTicket> ToDBWorkTicket(this FSMobileApp.Models.Ticket.Ticket WorkOrderData,
            List<FSMobileApp.Models.Ticket.WorkTicketItem> MockTicketItems,
            List<FSMobileApp.Models.Ticket.MaterialsRequired> MaterialRequiredList, List<FSMobileApp.Models.Ticket.FileData> attachmentFiles,
            Guid? estimateoptionid = null)
        {
            // WorkOrderData must not be null, because it is read straight away. The three lists
            // may be null or empty. ViewModelBase.GlobalUserAppointment must already be set, since
            // its ID is read here.
            WorkTicket WorkOrder = new WorkTicket()
            {
                ID = WorkOrderData.ID,
                TicketNumber = WorkOrderData.TicketNumber,
                DispatchComment = WorkOrderData.DispatchComment,
                Issue = WorkOrderData.Issue,
                PromisedDate = WorkOrderData.PromisedDate,
                DispatchedStartDate = WorkOrderData.DispatchedStartDate,
                DispatchedEndDate = WorkOrderData.DispatchedEndDate,
                RequestedBy = WorkOrderData.RequestedBy,
                CustomerPO = WorkOrderData.CustomerPO,
                StatusID = WorkOrderData.StatusID,
                SubStatusID = WorkOrderData.SubStatusID,
                ConvertedFromEstimateID = WorkOrderData.ConvertedFromEstimateID,
                UserAppointmentId = ViewModelBase.GlobalUserAppointment.ID
                
            }; if (WorkOrderData.PromisedTime != null)
            {
                // Built only when the source has a promised time; otherwise PromisedTime keeps the
                // value WorkTicket starts with. TicketID links it to the ticket being built.
                WorkOrder.PromisedTime = new PromisedTime
                {
                    ID = WorkOrderData.PromisedTime.ID,
                    PromisedName = WorkOrderData.PromisedTime.PromisedName,
                    PromisedStartTime = WorkOrderData.PromisedTime.PromisedStartTime,
                    PromisedEndTime = WorkOrderData.PromisedTime.PromisedEndTime
                    , TicketID = WorkOrderData.ID
                };
            }

            if (WorkOrderData.JobSite != null)
            {
                // The service-agreement list is fetched once per call, only when a job site is
                // present, and then narrowed in memory.
                var serviceAgreementlList = await DataManager.Instance.ServiceAgreementService.Get(1);
                // A null result from the service stays null rather than becoming an empty list, so
                // JobSite.ServiceAgreements can be null. A non-null result with no agreement for
                // this job site gives an empty list.
                serviceAgreementlList = serviceAgreementlList != null ? serviceAgreementlList.Where(x => x.JobSiteId == WorkOrderData.JobSite.ID).ToList() : null;

                // The filtered agreements and ShowTotalSaving are carried on the job site entity,
                // which is linked to the ticket by TicketID.
                WorkOrder.JobSite = new JobSite()
                {
                    ID = WorkOrderData.JobSite.ID,
                    DisplayName = WorkOrderData.JobSite.DisplayName,
                    StreetNo = WorkOrderData.JobSite.StreetNo,
                    Unit = WorkOrderData.JobSite.Unit,
                    City = WorkOrderData.JobSite.City,
                    State = WorkOrderData.JobSite.State,
                    ZipCode = WorkOrderData.JobSite.ZipCode,
                    TicketID = WorkOrderData.ID,
                    ShowTotalSaving=WorkOrderData.JobSite.ShowTotalSaving,
                    ServiceAgreements=serviceAgreementlList
                };
            }
            // Contact, Customer and Payment follow the same rule: each entity exists only when its
            // source is non-null, so a missing source leaves that property unset.
            if (WorkOrderData.Contact != null)
            {
                WorkOrder.Contact = new Contact()
                {
                    ID = WorkOrderData.Contact.ID,
                    FirstName = WorkOrderData.Contact.FirstName,
                    LastName = WorkOrderData.Contact.LastName,
                    PhoneNumber = WorkOrderData.Contact.PhoneNumber,
                    Description = WorkOrderData.Contact.Description,
                    IsPrimary = WorkOrderData.Contact.IsPrimary,
                    TicketID = WorkOrderData.ID
                };
            }

            if (WorkOrderData.Customer != null)
            {
                WorkOrder.Customer = new Customer()
                {
                    ID = WorkOrderData.Customer.ID,
                    DisplayName = WorkOrderData.Customer.DisplayName,
                    StreetNo = WorkOrderData.Customer.StreetNo,
                    Unit = WorkOrderData.Customer.Unit,
                    City = WorkOrderData.Customer.City,
                    State = WorkOrderData.Customer.State,
                    ZipCode = WorkOrderData.Customer.ZipCode,
                    TicketID = WorkOrderData.ID
                };

                if (WorkOrderData.Customer.Contact != null)
                {
                    // The customer contact links to the customer through CustomerID, not to the
                    // ticket. IsPrimary is compared with == true so that a null value maps to
                    // false.
                    WorkOrder.Customer.Contact = new CustomerContact
                    {
                        ID = WorkOrderData.Customer.Contact != null ? WorkOrderData.Customer.Contact.ID : Guid.Empty
                        , FirstName = WorkOrderData.Customer.Contact?.FirstName
                        , LastName = WorkOrderData.Customer.Contact?.LastName
                        , PhoneNumber = WorkOrderData.Customer.Contact?.PhoneNumber
                        , Description = WorkOrderData.Customer.Contact?.Description
                        , IsPrimary = WorkOrderData.Customer.Contact?.IsPrimary == true
                        , CustomerID = WorkOrderData.Customer.ID
                    };
                }
            }


            if (WorkOrderData.Payment is not null)
            {
                // Each money field goes through Convert.ToDecimal, which turns a null source value
                // into 0.
                WorkOrder.Payment = new Payment()
                {
                    ID = WorkOrderData.Payment.ID,
                    TotalApprovedPrice = Convert.ToDecimal(WorkOrderData.Payment.TotalApprovedPrice),
                    NetTaxable = Convert.ToDecimal(WorkOrderData.Payment.NetTaxable),
                    TaxedAmount = Convert.ToDecimal(WorkOrderData.Payment.TaxedAmount),
                    TotalDiscount = Convert.ToDecimal(WorkOrderData.Payment.TotalDiscount),
                    TotalPaid = Convert.ToDecimal(WorkOrderData.Payment.TotalPaid),
                    AppliedCredit = Convert.ToDecimal(WorkOrderData.Payment.AppliedCredit),
                    InvoiceComment = WorkOrderData.Payment.InvoiceComment,
                    CustomerSignImg = WorkOrderData.Payment.CustomerSignImg,
                    TechnicianSignImg = WorkOrderData.Payment.TechnicianSignImg,
                    SignatureDateTime = WorkOrderData.Payment.SignatureDateTime,
                    CustomerName = WorkOrderData.Payment.CustomerName,
                    WarrantyTrackerID = WorkOrderData.Payment.WarrantyTrackerID,
                    TaxGroupID = WorkOrderData.Payment.TaxGroupID,
                    TicketID = WorkOrderData.ID

                };

                // PaidDetails is always assigned, empty when the source has none, so any mapped
                // Payment carries a list.
                WorkOrder.Payment.PaidDetails = new List<EvleLio.Entity.FS.PaidDetail>();
                // The ?.Count > 0 test is false for both a null list and an empty one, so neither
                // case enters the loop.
                if ((WorkOrderData.Payment.PaidDetails?.Count > 0))
                {
                    foreach (var item in WorkOrderData.Payment.PaidDetails)
                    {
                        // Convert.ToDateTime turns a null Datetime into DateTime.MinValue. All
                        // other payment fields are copied as they are.
                        WorkOrder.Payment.PaidDetails.Add(new PaidDetail()
                        {
                            ID = item.ID,
                            DateTime=Convert.ToDateTime(item.Datetime),
                            Comment = item.Comment,
                            Amount = Convert.ToDecimal(item.Amount),
                            EndTotalPayment = Convert.ToDecimal(item.EndTotalPayment),
                            PayerName = item.PayerName,
                            CheckNumber = item.CheckNumber,
                            Account = item.Account,
                            CVV = item.CVV,
                            PostalCode = item.PostalCode,
                            Expiery = item.Expiery,
                            PaymentID = item.PaymentID,
                            PaymentTypeID = item.PaymentTypeID,
                            PaymentTypeName = item.PaymentTypeName,
                            PaymentTypeCode = item.PaymentTypeCode
                        });
                    }
                }
            }

            // The discount is mapped only when its ID string is set. Guid.Parse then needs that
            // string to be a valid GUID; a value such as abc throws FormatException and ends the
            // whole mapping.
            if (WorkOrderData?.Discount?.ID != null)
            {
                WorkOrder.Discount = new TicketDiscount()
                {
                    ID = Guid.Parse(WorkOrderData.Discount.ID),
                    CompanyID = WorkOrderData.Discount.CompanyID,
                    Name = WorkOrderData.Discount.Name,
                    Amount = WorkOrderData.Discount.Amount,
                    IsAmountEditable = WorkOrderData.Discount.IsAmountEditable,
                    IsNameEditable = WorkOrderData.Discount.IsNameEditable,
                    TypeID = WorkOrderData.Discount.TypeID,
                    TicketID = WorkOrderData.ID
                };
            }

            // Items is always assigned, so the result carries an empty list when no items are
            // passed.
            WorkOrder.Items = new List<EvleLio.Entity.FS.TicketItem>();
            // Passing null or an empty list skips the loop without error.
            if (MockTicketItems?.Count > 0)
            {
                for (int i = 0; i < MockTicketItems.Count; i++)
                {
                    // The lookup runs only when an item's equipment list exists and is empty. For
                    // a null list the comparison null <= 0 is false, so the lookup is skipped and
                    // the mapping below puts an empty list in its place.
                    if (MockTicketItems[i]?.EquipmentPriceBookItemLites?.Count <= 0)
                    {
                        // The full company-wide equipment list is fetched again for every item
                        // that passes the check above. A null result is caught by the count
                        // check.
                        var equipmentList = await DataManager.Instance.ItemLinkedEquipmentService.Get(1);

                        if (equipmentList?.Count > 0)
                        {
                            // The result is assigned back into the caller's item, so the fetched
                            // links remain on that object after the call returns. The lambda reads
                            // i, but ToList runs it at once, so it sees the current index.
                            // Example: if the service returns three links and two have
                            // WorkticketPriceBookItemID equal to this item's ID, the item ends
                            // with those two.
                            MockTicketItems[i].EquipmentPriceBookItemLites = equipmentList
                                .Where(x => x.WorkticketPriceBookItemID == MockTicketItems[i].ID)
                                .Select(x => new FSMobileApp.Models.Ticket.ItemLinkedEquipment()
                                {
                                    ID = x.ID,
                                    JobSiteEquipmentID = x.JobSiteEquipmentID,
                                    WorkticketPriceBookItemID = x.WorkticketPriceBookItemID
                                }).ToList();
                        }
                    }
                    // Here OriginalPrice is taken from StandardPrice. A null StatusID or
                    // WorkStatusID becomes Guid.Empty, and each equipment link is copied into a
                    // new entity object, so the entity shares no list with the source item.
                    WorkOrder.Items.Add(new EvleLio.Entity.FS.TicketItem()
                    {

                        ID = MockTicketItems[i].ID,
                        LineCounter = MockTicketItems[i].LineCounter,
                        Description = MockTicketItems[i].Description,
                        Price = Convert.ToDecimal(MockTicketItems[i].Price),
                        OriginalPrice = MockTicketItems[i].StandardPrice,
                        AgreementPrice = MockTicketItems[i].AgreementPrice,
                        ServiceAgreementID = MockTicketItems[i].ServiceAgreementID,
                        Quantity = Convert.ToDecimal(MockTicketItems[i].Quantity),
                        TotalPrice = Convert.ToDecimal(MockTicketItems[i].TotalPrice),
                        Note = MockTicketItems[i].Note,
                        StatusID = MockTicketItems[i].StatusID ?? Guid.Empty,
                        WorkStatusID = MockTicketItems[i].WorkStatusID ?? Guid.Empty,
                        TicketID = WorkOrderData.ID,
                        IsTaxable = MockTicketItems[i].IsTaxable,
                        PriceBookItemID = MockTicketItems[i].PriceBookItemID,
                        IsUsedToOverridePrice = MockTicketItems[i].IsUsedToOverridePrice,
                        ConvertedFromEstimateID = MockTicketItems[i].ConvertedFromEstimateID,
                        EquipmentPriceBookItemLites = MockTicketItems[i].EquipmentPriceBookItemLites == null ? new List<ItemLinkedEquipment>()
                            : MockTicketItems[i].EquipmentPriceBookItemLites.Select(x => new ItemLinkedEquipment()
                            {
                                ID = x.ID,
                                JobSiteEquipmentID = x.JobSiteEquipmentID,
                                WorkticketPriceBookItemID = x.WorkticketPriceBookItemID
                            }).ToList()
                    });
                }
            }

            // Materials are mapped like items but need no service call. MaterialItems is always
            // assigned, empty when no materials are passed.
            WorkOrder.MaterialItems = new List<EvleLio.Entity.FS.TicketMaterialItem>();
            if (MaterialRequiredList?.Count > 0)
            {
                for (int i = 0; i < MaterialRequiredList.Count; i++)
                {
                    // A null material ID is stored as Guid.Empty, so more than one new material
                    // can share that ID.
                    WorkOrder.MaterialItems.Add(new EvleLio.Entity.FS.TicketMaterialItem()
                    {
                        ID = MaterialRequiredList[i].ID ?? Guid.Empty,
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
                        TicketID = WorkOrderData.ID,
                        Returnable = MaterialRequiredList[i].Returnable
                    });
                }
            }

            // add attachment
            if (attachmentFiles != null && attachmentFiles.Count > 0)
            {
                // Creates the list only when WorkTicket does not already hold one, so any entries
                // already present are kept.
                if (WorkOrder.Attachments == null)
                {
                    WorkOrder.Attachments = new List<WorkOrderAttachmentLite>();
                }

                for (var i = 0; i < attachmentFiles.Count; i++)
                {
                    // An entry already in the list with the same ID and this ticket's ID is
                    // updated in place instead of added again. Example: with two files sharing ID
                    // X and no X entry present yet, the first file adds an attachment and the
                    // second only overwrites its Description, IsDeleted, IsOffline and DateTime.
                    // The path, name and stream from the first file stay.
                    var attachmentData = WorkOrder.Attachments?
                            .Where(x => x.ID == attachmentFiles[i].ID
                            && x.WorkTicketID == WorkOrderData.ID)
                            .FirstOrDefault();

                    // update old data;  item already exist
                    if (attachmentData != null)
                    {
                        // A null description is stored as String.Empty on both the update path and
                        // the add path.
                        attachmentData.Description = attachmentFiles[i].Description == null ? String.Empty : attachmentFiles[i].Description;
                        attachmentData.WorkTicketID = WorkOrderData.ID;
                        attachmentData.IsDeleted = attachmentFiles[i].IsDeleted;
                        attachmentData.IsOffline = attachmentFiles[i].IsOffline;
                        attachmentData.DateTime = attachmentFiles[i].DateTime;
                    }
                    else
                    {
                        // FilePath prefers StorageLocation and falls back to the local FilePath
                        // only when StorageLocation is null. Each new attachment gets the
                        // estimateoptionid argument, or Guid.Empty when none is passed. Updated
                        // entries keep their earlier EstimateOptionID and file data.
                        WorkOrder.Attachments.Add(new WorkOrderAttachmentLite()
                        {
                            ID = attachmentFiles[i].ID,
                            Description = attachmentFiles[i].Description == null ? String.Empty : attachmentFiles[i].Description,
                            FilePath = attachmentFiles[i].StorageLocation == null ? attachmentFiles[i].FilePath : attachmentFiles[i].StorageLocation,
                            FileName = attachmentFiles[i].FileName,
                            ImageCroppedType = attachmentFiles[i].ImageCroppedType,
                            WorkTicketID=WorkOrderData.ID,
                            IsDeleted = attachmentFiles[i].IsDeleted,
                            IsOffline = attachmentFiles[i].IsOffline,
                            DateTime = attachmentFiles[i].DateTime,
                            FileStream = attachmentFiles[i].FileStream,
                            EstimateOptionID = estimateoptionid ?? Guid.Empty
                        });
                    }

                }
            }

            // UserAppointments is replaced only when the source has entries. With none, the entity
            // keeps its starting value, unlike Items and MaterialItems, which are always set.
            if (WorkOrderData.UserAppointments!=null && WorkOrderData.UserAppointments.Count>0)
            {
                WorkOrder.UserAppointments = new List<UserAppointment>();
                for (int i = 0; i < WorkOrderData.UserAppointments.Count; i++)
                {
                    // Each appointment gets a non-null AppointmentUser. When the source User is
                    // null, it stays a blank object with default field values.
                    AppointmentUser appointmentUser = new AppointmentUser();
                    if (WorkOrderData.UserAppointments[i].User != null)
                    {
                        appointmentUser.ID = WorkOrderData.UserAppointments[i].User.ID;
                        appointmentUser.FirstName = WorkOrderData.UserAppointments[i].User.FirstName;
                        appointmentUser.MiddleName = WorkOrderData.UserAppointments[i].User.MiddleName;
                        appointmentUser.LastName = WorkOrderData.UserAppointments[i].User.LastName;
                        appointmentUser.UserAppointmentID = WorkOrderData.UserAppointments[i].User.UserAppointmentID;
                    }
                    // WorkTicketID is copied from the source appointment, not set to the ticket's
                    // ID, so each appointment keeps the ticket link it arrived with.
                    WorkOrder.UserAppointments.Add(new UserAppointment
                    {
                        ID = WorkOrderData.UserAppointments[i].ID,
                        AppointmentDate = WorkOrderData.UserAppointments[i].AppointmentDate,
                        StartTime = WorkOrderData.UserAppointments[i].StartTime,
                        EndTime = WorkOrderData.UserAppointments[i].EndTime,
                        Status = WorkOrderData.UserAppointments[i].Status,
                        SubStatus = WorkOrderData.UserAppointments[i].SubStatus,
                        WorkTicketID = WorkOrderData.UserAppointments[i].WorkTicketID,
                        Note = WorkOrderData.UserAppointments[i].Note,
                        AppointmentType = WorkOrderData.UserAppointments[i].AppointmentType,
                        User = appointmentUser
                    });
                }
            }

            // The graph is only built and returned here. Nothing in this method stores it.
            return WorkOrder;
        }

        
        /// <summary>
        /// Builds the smaller graph: the ticket header without ConvertedFromEstimateID or
        /// UserAppointmentId, plus payment, discount, items and materials. There is no
        /// PromisedTime, JobSite, Contact, Customer, attachment or appointment mapping, so it needs
        /// neither ViewModelBase.GlobalUserAppointment nor the service-agreement lookup.
        /// WorkOrderData must not be null; both lists may be null or empty.
        /// </summary>
        public static async Task<EvleLio.Entity.FS.WorkTicket> ToDBWorkOrderTotal(this FSMobileApp.Models.Ticket.Ticket WorkOrderData,
            List<FSMobileApp.Models.Ticket.WorkTicketItem> MockTicketItems,
            List<FSMobileApp.Models.Ticket.MaterialsRequired> MaterialRequiredList)
        {
            WorkTicket WorkOrder = new WorkTicket()
            {
                ID = WorkOrderData.ID,
                TicketNumber = WorkOrderData.TicketNumber,
                DispatchComment = WorkOrderData.DispatchComment,
                Issue = WorkOrderData.Issue,
                PromisedDate = WorkOrderData.PromisedDate,
                DispatchedStartDate = WorkOrderData.DispatchedStartDate,
                DispatchedEndDate = WorkOrderData.DispatchedEndDate,
                RequestedBy = WorkOrderData.RequestedBy,
                CustomerPO = WorkOrderData.CustomerPO,
                StatusID = WorkOrderData.StatusID,
                SubStatusID = WorkOrderData.SubStatusID
            };

            // Payment is mapped as in ToDBWorkTicket: null amounts become 0, a null Datetime
            // becomes DateTime.MinValue, and PaidDetails is always a list.
            if (WorkOrderData.Payment is not null)
            {
                WorkOrder.Payment = new Payment()
                {
                    ID = WorkOrderData.Payment.ID,
                    TotalApprovedPrice = Convert.ToDecimal(WorkOrderData.Payment.TotalApprovedPrice),
                    NetTaxable = Convert.ToDecimal(WorkOrderData.Payment.NetTaxable),
                    TaxedAmount = Convert.ToDecimal(WorkOrderData.Payment.TaxedAmount),
                    TotalDiscount = Convert.ToDecimal(WorkOrderData.Payment.TotalDiscount),
                    TotalPaid = Convert.ToDecimal(WorkOrderData.Payment.TotalPaid),
                    AppliedCredit = Convert.ToDecimal(WorkOrderData.Payment.AppliedCredit),
                    InvoiceComment = WorkOrderData.Payment.InvoiceComment,
                    CustomerSignImg = WorkOrderData.Payment.CustomerSignImg,
                    TechnicianSignImg = WorkOrderData.Payment.TechnicianSignImg,
                    SignatureDateTime = WorkOrderData.Payment.SignatureDateTime,
                    CustomerName = WorkOrderData.Payment.CustomerName,
                    WarrantyTrackerID = WorkOrderData.Payment.WarrantyTrackerID,
                    TaxGroupID = WorkOrderData.Payment.TaxGroupID,
                    TicketID = WorkOrderData.ID

                };

                WorkOrder.Payment.PaidDetails = new List<EvleLio.Entity.FS.PaidDetail>();
                if ((WorkOrderData.Payment.PaidDetails?.Count > 0))
                {
                    foreach (var item in WorkOrderData.Payment.PaidDetails)
                    {
                        WorkOrder.Payment.PaidDetails.Add(new PaidDetail()
                        {
                            ID = item.ID,
                            DateTime=Convert.ToDateTime(item.Datetime),
                            Comment = item.Comment,
                            Amount = Convert.ToDecimal(item.Amount),
                            EndTotalPayment = Convert.ToDecimal(item.EndTotalPayment),
                            PayerName = item.PayerName,
                            CheckNumber = item.CheckNumber,
                            Account = item.Account,
                            CVV = item.CVV,
                            PostalCode = item.PostalCode,
                            Expiery = item.Expiery,
                            PaymentID = item.PaymentID,
                            PaymentTypeID = item.PaymentTypeID,
                            PaymentTypeName = item.PaymentTypeName,
                            PaymentTypeCode = item.PaymentTypeCode
                        });
                    }
                }
            }

            // As in ToDBWorkTicket, a set discount ID must parse as a GUID, or Guid.Parse throws.
            if (WorkOrderData?.Discount?.ID != null)
            {
                WorkOrder.Discount = new TicketDiscount()
                {
                    ID = Guid.Parse(WorkOrderData.Discount.ID),
                    CompanyID = WorkOrderData.Discount.CompanyID,
                    Name = WorkOrderData.Discount.Name,
                    Amount = WorkOrderData.Discount.Amount,
                    IsAmountEditable = WorkOrderData.Discount.IsAmountEditable,
                    IsNameEditable = WorkOrderData.Discount.IsNameEditable,
                    TypeID = WorkOrderData.Discount.TypeID,
                    TicketID = WorkOrderData.ID
                };
            }

            // Items is assigned in both branches, so the result always has a list, empty when no
            // items are passed.
            if (MockTicketItems?.Count > 0)
            {
                WorkOrder.Items = new List<EvleLio.Entity.FS.TicketItem>();
                for (int i = 0; i < MockTicketItems.Count; i++)
                {
                    // Equipment is looked up only for items whose list exists but is empty. The
                    // full list is fetched again for each such item, and the filtered result is
                    // written back onto the caller's item.
                    if (MockTicketItems[i]?.EquipmentPriceBookItemLites?.Count <= 0)
                    {
                        var equipmentList = await DataManager.Instance.ItemLinkedEquipmentService.Get(1);

                        if (equipmentList?.Count > 0)
                        {
                            // ToList runs the filter at once, so the captured i still refers to
                            // this item when the Where clause is evaluated.
                            MockTicketItems[i].EquipmentPriceBookItemLites = equipmentList
                                .Where(x => x.WorkticketPriceBookItemID == MockTicketItems[i].ID)
                                .Select(x => new FSMobileApp.Models.Ticket.ItemLinkedEquipment()
                                {
                                    ID = x.ID,
                                    JobSiteEquipmentID = x.JobSiteEquipmentID,
                                    WorkticketPriceBookItemID = x.WorkticketPriceBookItemID
                                }).ToList();
                        }
                    }

                    // OriginalPrice comes from the item's own OriginalPrice here, not from
                    // StandardPrice as in ToDBWorkTicket, so the two methods can give the same
                    // item different original prices.
                    WorkOrder.Items.Add(new EvleLio.Entity.FS.TicketItem()
                    {
                        ID = MockTicketItems[i].ID,
                        LineCounter = MockTicketItems[i].LineCounter,
                        Description = MockTicketItems[i].Description,
                        Price = Convert.ToDecimal(MockTicketItems[i].Price),
                        OriginalPrice = MockTicketItems[i].OriginalPrice,
                        AgreementPrice = MockTicketItems[i].AgreementPrice,
                        ServiceAgreementID = MockTicketItems[i].ServiceAgreementID,
                        Quantity = Convert.ToDecimal(MockTicketItems[i].Quantity),
                        TotalPrice = Convert.ToDecimal(MockTicketItems[i].TotalPrice),
                        Note = MockTicketItems[i].Note,
                        StatusID = MockTicketItems[i].StatusID ?? Guid.Empty,
                        WorkStatusID = MockTicketItems[i].WorkStatusID ?? Guid.Empty,
                        TicketID = WorkOrderData.ID,
                        IsTaxable = MockTicketItems[i].IsTaxable,
                        PriceBookItemID = MockTicketItems[i].PriceBookItemID,
                        IsUsedToOverridePrice = MockTicketItems[i].IsUsedToOverridePrice,
                        ConvertedFromEstimateID = MockTicketItems[i].ConvertedFromEstimateID,
                        EquipmentPriceBookItemLites = MockTicketItems[i].EquipmentPriceBookItemLites == null ? new List<ItemLinkedEquipment>()
                            : MockTicketItems[i].EquipmentPriceBookItemLites.Select(x => new ItemLinkedEquipment()
                            {
                                ID = x.ID,
                                JobSiteEquipmentID = x.JobSiteEquipmentID,
                                WorkticketPriceBookItemID = x.WorkticketPriceBookItemID
                            }).ToList()
                    });
                }
            }
            else
            {
                WorkOrder.Items = new List<EvleLio.Entity.FS.TicketItem>();
            }

            // Materials follow the same mapping as in ToDBWorkTicket; a null material ID becomes
            // Guid.Empty, and the list is empty when none are passed.
            WorkOrder.MaterialItems = new List<EvleLio.Entity.FS.TicketMaterialItem>();
            if (MaterialRequiredList?.Count > 0)
            {
                for (int i = 0; i < MaterialRequiredList.Count; i++)
                {
                    WorkOrder.MaterialItems.Add(new EvleLio.Entity.FS.TicketMaterialItem()
                    {
                        ID = MaterialRequiredList[i].ID??Guid.Empty,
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
                        TicketID = WorkOrderData.ID,
                        Returnable = MaterialRequiredList[i].Returnable
                    });
                }
            }

            // Unlike ToDBWorkTicket, the only awaits here are the per-item equipment lookups, so a
            // call with no items that need them never awaits a service.
            return WorkOrder;
        }
    }
}
