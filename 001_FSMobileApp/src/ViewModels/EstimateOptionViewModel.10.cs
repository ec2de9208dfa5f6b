using FSMobileApp.Extension;
using FSMobileApp.ViewModels.Base;
using EvleLio.Utils;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace FSMobileApp.ViewModels
{
    public partial class EstimateOptionViewModel : ViewModelBase
    {
        public async Task AssignRelatedEntitiesNames()
        {
            // An existing estimate with no owner gets no owner name. A new estimate is always
            // owned by the signed-in user.
            if (Estimate?.OwnerUserID is { } && IsNewEstimate == false)
            {
                var user = await DataManager.Instance.IMUserService.GetWithChildren(Estimate?.OwnerUserID);

                if (user is { })
                {
                    Estimate.OwnerUser = $"{user.FirstName} {user.LastName}";
                }
            }
            else if (IsNewEstimate)
            {
                // Guid.Parse throws if the stored user ID is not a GUID.
                var userResponse = await DataManager.Instance.UserService.GetWithChildren(Guid.Parse(SettingsService.UserID));
                if (userResponse is { })
                {
                    var user = userResponse.ToAutoMap<FSMobileApp.Models.UserInfo>();
                    Estimate.OwnerUser = $"{user.FirstName} {user.LastName}";
                    Estimate.OwnerUserID = user.ID;
                }
            }

            var prioritiess = await DataManager.Instance.PriorityLookupService.GetAllWithChildren(x => x.IsActive && !x.IsDeleted);
            // An empty or null result keeps the previous list and selection.
            if (prioritiess?.Count > 0)
            {
                PriorityLookups = prioritiess?.ToObservableCollection();
                // Selection is null when the estimate's priority is not in the active list.
                SelectedPriority = PriorityLookups?.FirstOrDefault(x => x.ID == this.Estimate?.PriorityID);
            }

            var departments = await DataManager.Instance.DepartmentsService.GetAllWithChildren();
            if (departments?.Count > 0)
            {
                Departments = departments?.ToObservableCollection();
                SelectedDepartment = Departments?.FirstOrDefault(x => x.ID == this.Estimate?.DepartmentID);

            }

            var serviceTypes = await DataManager.Instance.EstimateServiceTypeService.GetAllWithChildren(x => x.IsActive && !x.IsDeleted);
            if (serviceTypes?.Count > 0)
            {
                EstimateServiceTypes = serviceTypes?.ToObservableCollection();
                SelectedEstimateServiceType = serviceTypes?.FirstOrDefault(x => x.ID == (Estimate?.ServiceTypeID));
            };

            if (Estimate?.UserAppointmentId is { })
            {
                var userAppointment = await DataManager.Instance.UserAppointmentService.Get(x => x.ID == Estimate.UserAppointmentId);

                // Open/assigned and Completed/ReadyForReview show the main status with its first
                // letter capitalised. Any other pair shows the looked-up sub-status name.
                if (string.Equals(userAppointment.Status, "open", StringComparison.CurrentCultureIgnoreCase)
                    && string.Equals(userAppointment.SubStatus, "assigned", StringComparison.CurrentCultureIgnoreCase))
                {
                    EstimateAppointmentSubStatus = userAppointment?.Status?.FirstCharToUpper();
                }
                else if (string.Equals(userAppointment.Status, "Completed", StringComparison.CurrentCultureIgnoreCase)
                    && string.Equals(userAppointment.SubStatus, "ReadyForReview", StringComparison.CurrentCultureIgnoreCase))
                {
                    EstimateAppointmentSubStatus = userAppointment?.Status?.FirstCharToUpper();
                }
                else
                {
                    var appStatus = await DataManager.Instance.EstimateService.GetEstimateUserAppointmentSubStatus(userAppointment?.SubStatus);
                    EstimateAppointmentSubStatus = appStatus?.Name;
                }
            }
        }

        public async void deletePricebookLaborAttachment(FSMobileApp.Models.Ticket.WorkTicketItem item)
        {
            if (PricebookAttachmentsForCarousel?.Count > 0)
            {
                // Screen attachments are matched by AttachmentTypeID equal to the item ID, while
                // stored records below are matched by EstimateItemID.
                PricebookAttachmentsForCarousel.RemoveAll(x => x.AttachmentTypeID == item.ID);
            }

            var ticketItemAttachments = this.PricebookItemsAttachments;
            ticketItemAttachments?.ForEach(x =>
            {
                if (x is null)
                    return;
                x.Attachments?.RemoveAll(y => y.AttachmentTypeID == item.ID);
            });

            // The check stops the same stored records from being staged twice when the same item
            // is removed again. They are only flagged IsDeleted here and held in
            // deletePricebookAttachmentsInDB.
            if (!this.deletePricebookAttachmentsInDB.Any(x => x.EstimateItemID == item.ID))
            {
                var attachment = await DataManager.Instance.EstimateAttachmentService.GetAllWithChildren(x => x.EstimateItemID == item.ID);
                if (attachment?.Count > 0)
                {
                    attachment?.ForEach(x => x.IsDeleted = true);
                    this.deletePricebookAttachmentsInDB.AddRange(attachment);
                }
            }

            // Rebinding must follow both removals so the screen shows the reduced lists.
            BindPricebookItemsAttachments();
            ToggleAttachmentSaveButton();
            PresentatioTextShown();
        }
    }
}
