using AutoMapper;
using FSMobileApp.Resources;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views;
using FSMobileApp.Services.Estimate;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Enum;
using EvleLio.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using CommonClientBL.DTO;
using Microsoft.AppCenter.Crashes;

namespace FSMobileApp.Services.SyncService
{
    public partial class SyncService : ISyncService
    {
		/// <summary>
		/// Save Estimate
		/// </summary>
		public async Task SaveEstimate(OfflineTransaction transaction, Guid? entityID, Guid workTicketID)
		{
			var estimate = await DataManager.Instance.EstimateService.GetEstimateWithOptions(entityID);
			if (estimate != null)
			{
				estimate.Options?.ForEach(async option =>
				{
					option.Attachments = option.Attachments?.Where(x => x.IsPriceBook == false).ToList();
					await AttachEstimateItemLinkedEquipment(option.Items);
				});
				var syncedEstimate = await ViewModelLocator.Resolve<IEstimateService>().SaveEstimateOnServer(estimate, isBulkSave: false);
				estimate = syncedEstimate?.Item1;
			}
			if (estimate != null)
			{
				transaction.IsProcessed = true;
				await DataManager.Instance.OfflineTransactionService.Delete(transaction, StateStatus.Original);
				await DataManager.Instance.OfflineTransactionService.DeleteTransactionsWithEntityId(entityID);
				var ticketOfTransactionsToDelete = await DataManager.Instance.FailedTransactionService.Get(x => x.WorkTicketID == estimate.ID &&
																					 x.TransactionType == "EstimateComplete" &&
																				   x.UserAppointmentID == transaction.UserAppointmentID, StateStatus.Original);
				if (ticketOfTransactionsToDelete != null)
				{
					await DataManager.Instance.FailedTransactionService.Delete(ticketOfTransactionsToDelete, StateStatus.Original);
				}
				var currentEstimate = await DataManager.Instance.EstimateService.GetWithChildren(entityID, StateStatus.Original);
				var estimateLit = await DataManager.Instance.EstimateLiteService.Get(entityID, StateStatus.Original);
				try
				{
					if (currentEstimate != null)
					{
						await DataManager.Instance.EstimateService.DeleteWithChildren(currentEstimate, StateStatus.Original);
					}
				}
				catch (Exception ex)
				{
					Common.PrintMessage("Save Estimate Transaction Updating:Local Database >> " + ex.Message);
					LoggerService.ACTrackError(ex, new Dictionary<string, string>() { { "Method", "SyncService >> SaveEstimate" } });
				}

				if (Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault() is DashboardView)
				{
					var userAppointment = estimate?.UserAppointments?.FirstOrDefault(x => x.ID == transaction.UserAppointmentID);
					MessagingCenter.Send(this, "UpdateEstimatesOnDashboardAfterSync", new Tuple<Guid, Guid, string>(estimate.ID, transaction.UserAppointmentID.Value, userAppointment?.AppointmentType));
				}
				currentEstimate = null;
			}
			else
			{
				transaction.IsProcessed = true;
				await DataManager.Instance.OfflineTransactionService.Save(transaction);
				InsertFailedTransaction(workTicketID, "EstimateComplete", transaction.UserAppointmentID);

				if (Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault() is DashboardView)
				{
					MessagingCenter.Send(this, "UpdateTransactionStatus", workTicketID);
				}
			}
		}
    }
}
