using FSMobileApp.Dependencies;
using FSMobileApp.Enums;
using FSMobileApp.Extension;
using FSMobileApp.Interfaces;
using FSMobileApp.Models;
using FSMobileApp.Models.Account;
using FSMobileApp.Models.Asset;
using FSMobileApp.Models.Estimate;
using FSMobileApp.Models.ServiceRequest;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Resources.Languages;
using FSMobileApp.Services;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
using EvleLio.FS.Enum;
using EvleLio.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Media;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using EvleLio.Entity.Common;
using EvleLio.Helpers;

namespace FSMobileApp.ViewModels
{
    public partial class EstimatePresentationViewModel : ViewModelBase
    {
        private async Task LoadSelectedEstimate()
        {
            // An existing estimate shows its owner's name; a new one takes the current user as
            // owner. An existing estimate without an owner matches neither branch and keeps its
            // fields as they are.
            if (Estimate?.OwnerUserID != null && !IsNewEstimate)
            {
                var selectedOwner = await DataManager.Instance.IMUserService.GetWithChildren(Estimate?.OwnerUserID);
                if (selectedOwner != null)
                    Estimate.OwnerUser = selectedOwner.FirstName + " " + selectedOwner.LastName;
            }
            else if (IsNewEstimate)
            {
                // Guid.Parse throws if the stored user ID is null or not a valid GUID, so a new
                // estimate needs a signed-in user ID here.
                var selectedOwner = await DataManager.Instance.UserService.GetWithChildren(Guid.Parse(SettingsService.UserID));
                if (selectedOwner != null)
                {
                    var selectedmodel = selectedOwner?.ToAutoMap<UserInfo>();
                    Estimate.OwnerUser = selectedmodel.FirstName + " " + selectedmodel.LastName;
                    Estimate.OwnerUserID = selectedmodel.ID;
                }
            }

            var baseDataPriorities = await DataManager.Instance.PriorityLookupService.GetAllWithChildren(x => x.IsActive == true && x.IsDeleted == false);
            // A null or empty result leaves the previous list and selection unchanged.
            if (baseDataPriorities?.Count > 0)
            {
                PriorityLookups = baseDataPriorities?.ToObservableCollection();
                // If the estimate's priority is inactive, deleted or unset, nothing is
                // preselected.
                SelectedPriority = PriorityLookups?.FirstOrDefault(x => x.ID == Estimate?.PriorityID);
            }

            var baseDataDepartments = await DataManager.Instance.DepartmentsService.GetAllWithChildren();
            if (baseDataDepartments?.Count > 0)
            {
                Departments = baseDataDepartments?.ToObservableCollection();
                SelectedDepartment = Departments?.FirstOrDefault(x => x.ID == Estimate?.DepartmentID);
            }

            var baseDataEstimateServiceType_ = await DataManager.Instance.EstimateServiceTypeService.GetAllWithChildren(x => x.IsActive == true && x.IsDeleted == false);
            if (baseDataEstimateServiceType_?.Count > 0)
            {
                EstimateServiceTypes = baseDataEstimateServiceType_?.ToObservableCollection();
                SelectedEstimateServiceType = baseDataEstimateServiceType_?.FirstOrDefault(x => x.ID == Estimate?.ServiceTypeID);
            }

            // Unlike the other lists, inactive entries stay in; only deleted ones are left out.
            var baseDataPromisedTimeType_ = await DataManager.Instance.PromisedTimeTypeService.GetAllWithChildren(x => x.IsDeleted == false);
            if (baseDataPromisedTimeType_?.Count > 0)
            {
                PromisedTimeTypes = baseDataPromisedTimeType_.OrderBy(x => x.Name).ToObservableCollection();
                // An estimate without a promised time leaves this selection null.
                SelectedPromisedTimeType = PromisedTimeTypes?.FirstOrDefault(x => x.ID == Estimate?.PromisedTime?.ID);
            }
        }
    }
}
