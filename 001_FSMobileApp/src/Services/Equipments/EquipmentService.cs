/*
 * Saves jobsite equipment and reads its linked history through the API, and logs equipment
 * operations as offline transaction records. The API calls send the current user's token and
 * return null when no response arrives or when the body is of another type.
 * SaveOfflineTransactions calls no request provider. It builds a record tied to a work ticket and,
 * when one is set, to the global user appointment, then hands the record to DataManager's offline
 * transaction store.
 */
using FSMobileApp.Helpers;
using FSMobileApp.Models.Base;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services.Configuration;
using FSMobileApp.Services.RequestProvider;
using FSMobileApp.Services.Settings;
using EvleLio.Entity.FS;
using EvleLio.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Equipment = EvleLio.Entity.FS.Equipment;

namespace FSMobileApp.Services.Equipments
{
    public class EquipmentService : IEquipmentService
    {
        private readonly IRequestProvider requestProvider;
        private readonly ISettingsService settingsService;
        private readonly IConfigurationService configurationService;
        #region ctor
        public EquipmentService(IRequestProvider requestProvider, ISettingsService settingsService, IConfigurationService configurationService)
        {
            this.requestProvider = requestProvider;
            this.settingsService = settingsService;
            this.configurationService = configurationService;
        }
        #endregion

        public async Task<Equipment> SaveJobsiteEquipmentAsync(Equipment equipmentData)
        {
            var url = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "/jobsiteequipment");
            // Returns the equipment object from the response body, not the one passed in.
            var response = await requestProvider.PostAsync<Equipment>(url, equipmentData, configurationService?.UserInfo?.Token);
            if (response != null)
            {
                return (response?.Body as Equipment);
            }
            return null;
        }
        public async Task<List<EquipmentLinkedItem>> GetEquipmentsLinkedHistory(Guid? equipmentId)
        {
            var url = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "/jobsiteequipmenthistory");
            url = url + "?equipmentId=" + equipmentId;
            // History is fetched with a POST that has no body; the equipment ID travels in the
            // query, and a null ID leaves the parameter empty.
            var response = await requestProvider.PostAsync<List<EquipmentLinkedItem>>(url, null, configurationService?.UserInfo?.Token);
            if (response != null)
            {
                return (response?.Body as List<EquipmentLinkedItem>);
            }
            return null;
        }

        public async Task SaveOfflineTransactions(Guid workTicketID, string operation, Guid? equipmentId)
        {
            Common.PrintMessage($"START: Inserting into Offline transactions: with operation name '{operation}'");
            OfflineTransaction transaction = new OfflineTransaction();
            transaction.WorkTicketID = workTicketID;
            transaction.TransactionType = operation;
            // EntityID stays null when no equipment ID is given.
            transaction.EntityID = equipmentId;
            // The appointment is linked only when a global appointment exists with a non-empty ID;
            // otherwise UserAppointmentID keeps its default.
            if (ViewModels.Base.ViewModelBase.GlobalUserAppointment != null && ViewModels.Base.ViewModelBase.GlobalUserAppointment.ID != null && ViewModels.Base.ViewModelBase.GlobalUserAppointment?.ID != Guid.Empty)
                transaction.UserAppointmentID = ViewModels.Base.ViewModelBase.GlobalUserAppointment.ID;
            // The START and END messages bracket the save, so a missing END line in the log shows
            // the save did not finish.
            await DataManager.Instance.OfflineTransactionService.Save(transaction);
            Common.PrintMessage($"END: Inserted into Offline transactions: with operation name '{operation}'");
        }
    }
}
