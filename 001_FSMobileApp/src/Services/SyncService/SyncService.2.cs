using FSMobileApp.Helpers;
using FSMobileApp.Models.Base;
using FSMobileApp.Services.Configuration;
using FSMobileApp.Services.RequestProvider;
using FSMobileApp.Services.SyncService.Models;
using FSMobileApp.Services.SyncService.Models.Equipment;
using FSMobileApp.ViewModels.Base;
using EvleLio.Entity.Common;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Appointment;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Entity.FS.ServiceItems;
using EvleLio.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FSMobileApp.Services.SyncService
{
    public partial class SyncService : ISyncService
    {
        /// <summary>
        /// Fetches all service items changed since the field-service last-sync date, one page at a
        /// time, and returns them as one list. Returns null on a failed final request or when the
        /// first page has no body.
        /// </summary>
        public async Task<List<ServiceItem>> GetServiceItems()
        {
            List<ServiceItem> serviceItems = null;
            var failed = false;
            var hasMore = true;
            int page = 1;
            // Kept in the shared LastSyncDateTime property, which every fetch in this class
            // overwrites with the date for its own sync type.
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.FieldService);
            // Moves the start of the window back five minutes, so a stored sync time of 10:00 asks
            // for changes since 09:55. Records written close to the previous sync are fetched
            // again rather than missed.
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));

            // Paging stops only at the first page that comes back empty or without a body, so a
            // short page does not end it. With a page size of 100 and 250 items, pages of 100, 100
            // and 50 are followed by a fourth, empty request.
            do
            {
                CommonSyncRequest request = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    Page = page,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    LastSyncDateTime = LastSyncDateTime,
                };

                String theURL = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/serviceitems");
                var resultTuple = await _requestProvider.PostSyncApiAsync<List<ServiceItem>, CommonSyncRequest>(theURL, request, configurationService?.UserInfo?.Token, "", false);
                // failed is overwritten on each pass, so after the loop it holds the outcome of
                // the last request only.
                failed = CheckError(resultTuple);

                List<ServiceItem> result = resultTuple.Item1?.Body as List<ServiceItem>;
                hasMore = result != null && result.Count > 0;
                // A new list is started only when page 1 returns a body. If page 1 has none, the
                // list stays null and that null is returned.
                serviceItems = result != null && page == 1 ? new List<ServiceItem>() : serviceItems;
                if (hasMore)
                {
                    // Only reached with a non-null, non-empty page; from page 2 on the list
                    // already exists because page 1 created it.
                    serviceItems.AddRange(result);
                    page++;
                }
            }
            while (hasMore);

            // An error on the final request discards every page already gathered.
            if (failed)
            {
                return null;
            }
            return serviceItems;

        }

        /// <summary>
        /// Same paging scheme as GetServiceItems, for agreement items, windowed on the
        /// field-service sync date.
        /// </summary>
        public async Task<List<ServiceAgreementItem>> GetServiceAgreementItems()
        {
            List<ServiceAgreementItem> serviceAgreementItems = null;
            var failed = false;
            var hasMore = true;
            int page = 1;
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.FieldService);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));

            do
            {
                CommonSyncRequest request = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    Page = page,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    LastSyncDateTime = LastSyncDateTime,
                };

                String theURL = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/serviceagreementitem");
                var resultTuple = await _requestProvider.PostSyncApiAsync<List<ServiceAgreementItem>, CommonSyncRequest>(theURL, request, configurationService?.UserInfo?.Token, "", false);
                failed = CheckError(resultTuple);

                List<ServiceAgreementItem> result = resultTuple.Item1?.Body as List<ServiceAgreementItem>;
                hasMore = result != null && result.Count > 0;
                serviceAgreementItems = result != null && page == 1 ? new List<ServiceAgreementItem>() : serviceAgreementItems;
                if (hasMore)
                {
                    serviceAgreementItems.AddRange(result);
                    page++;
                }
            }
            while (hasMore);

            if (failed)
            {
                return null;
            }
            return serviceAgreementItems;

        }

        /// <summary>
        /// Asks for everything in one request, with Page 1 and int.MaxValue as page size, so no
        /// loop is needed. Returns null on error, and also when the body is not a list of this
        /// type.
        /// </summary>
        public async Task<List<ServiceAgreementItemCategory>> GetServiceAgreementItemCategory()
        {
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.FieldService);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            CommonSyncRequest request = new CommonSyncRequest()
            {
                PageSize = int.MaxValue,
                Page = 1,
                CompanyId = configurationService.UserInfo.Company.ID,
                LastSyncDateTime = LastSyncDateTime,
            };

            String theURL = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/serviceagreementitemcategory");
            var resultTuple = await _requestProvider.PostSyncApiAsync<List<ServiceAgreementItemCategory>, CommonSyncRequest>(theURL, request, configurationService?.UserInfo?.Token, "", false);
            var failed = CheckError(resultTuple);

            if (resultTuple != null && !failed)
            {
                return resultTuple.Item1?.Body as List<ServiceAgreementItemCategory>;
            }
            return null;
        }

        /// <summary>
        /// Paged like GetServiceItems for agreement item attachments, windowed on the field-service
        /// sync date.
        /// </summary>
        public async Task<List<ServiceAgreementItemAttachment>> GetServiceAgreementItemAttachments()
        {
            List<ServiceAgreementItemAttachment> serviceAgreementItemsAttachments = null;
            var failed = false;
            var hasMore = true;
            int page = 1;
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.FieldService);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));

            do
            {
                CommonSyncRequest request = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    Page = page,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    LastSyncDateTime = LastSyncDateTime,
                };

                String theURL = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/serviceagreementitemattachments");
                var resultTuple = await _requestProvider.PostSyncApiAsync<List<ServiceAgreementItemAttachment>, CommonSyncRequest>(theURL, request, configurationService?.UserInfo?.Token, "", false);
                failed = CheckError(resultTuple);

                List<ServiceAgreementItemAttachment> result = resultTuple.Item1?.Body as List<ServiceAgreementItemAttachment>;
                hasMore = result != null && result.Count > 0;
                serviceAgreementItemsAttachments = result != null && page == 1 ? new List<ServiceAgreementItemAttachment>() : serviceAgreementItemsAttachments;
                if (hasMore)
                {
                    serviceAgreementItemsAttachments.AddRange(result);
                    page++;
                }
            }
            while (hasMore);

            if (failed)
            {
                return null;
            }
            return serviceAgreementItemsAttachments;

        }

        /// <summary>
        /// Paged like GetServiceItems, but windowed on the Default sync type rather than
        /// FieldService.
        /// </summary>
        public async Task<List<ProductCategory>> GetProductCategories()
        {
            List<ProductCategory> productCategories = null;
            var failed = false;
            var hasMore = true;
            int page = 1;
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.Default);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));

            do
            {
                CommonSyncRequest request = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    Page = page,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    LastSyncDateTime = LastSyncDateTime,
                };

                String theURL = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/categories");
                var resultTuple = await _requestProvider.PostSyncApiAsync<List<ProductCategory>, CommonSyncRequest>(theURL, request, configurationService?.UserInfo?.Token, "", false);
                failed = CheckError(resultTuple);

                List<ProductCategory> result = resultTuple.Item1?.Body as List<ProductCategory>;
                hasMore = result != null && result.Count > 0;
                productCategories = result != null && page == 1 ? new List<ProductCategory>() : productCategories;
                if (hasMore)
                {
                    productCategories.AddRange(result);
                    page++;
                }
            }
            while (hasMore);

            if (failed)
            {
                return null;
            }
            return productCategories;

        }

        /// <summary>
        /// Single request for all warranty terms with page size int.MaxValue, windowed on the
        /// Estimate sync date with the five-minute overlap.
        /// </summary>
        public async Task<List<WarrentyTerm>> GetWarrantyTerms()
        {
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.Estimate);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            CommonSyncRequest request = new CommonSyncRequest()
            {
                CompanyId = configurationService.UserInfo.Company.ID,
                LastSyncDateTime = LastSyncDateTime,
                Page = 1,
                PageSize = int.MaxValue
            };

            String theURL = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/warranties");
            var resultTuple = await _requestProvider.PostSyncApiAsync<List<WarrentyTerm>, CommonSyncRequest>(theURL, request, configurationService?.UserInfo?.Token, "", false);
            var failed = CheckError(resultTuple);

            if (resultTuple != null && !failed)
            {
                return resultTuple.Item1?.Body as List<WarrentyTerm>;
            }
            return null;
        }

        /// <summary>
        /// Same single-request form as GetWarrantyTerms, for the estimate terms-and-conditions
        /// tracker.
        /// </summary>
        public async Task<List<EstimateTermsAndConditionTracker>> GetWarrantyTermsTracker()
        {
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.Estimate);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            CommonSyncRequest request = new CommonSyncRequest()
            {
                CompanyId = configurationService.UserInfo.Company.ID,
                LastSyncDateTime = LastSyncDateTime,
                Page = 1,
                PageSize = int.MaxValue
            };

            String theURL = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/estimatetnctracker");
            var resultTuple = await _requestProvider.PostSyncApiAsync<List<EstimateTermsAndConditionTracker>, CommonSyncRequest>(theURL, request, configurationService?.UserInfo?.Token, "", false);
            var failed = CheckError(resultTuple);

            if (resultTuple != null && !failed)
            {
                return resultTuple.Item1?.Body as List<EstimateTermsAndConditionTracker>;
            }
            return null;
        }


        /// <summary>
        /// Paged like GetServiceItems, but ignores the stored sync date, so every run fetches all
        /// attachments again.
        /// </summary>
        public async Task<List<WorkOrderAttachmentLite>> GetWorkOrderAttachments()
        {
            List<WorkOrderAttachmentLite> attachments = null;
            var failed = false;
            var hasMore = true;
            int page = 1;

            do
            {
                CommonSyncRequest request = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    Page = page,
                    LastSyncDateTime = DateTime.MinValue.AddYears(1899)
                };

                String theURL = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/workorderattachments");
                var resultTuple = await _requestProvider.PostSyncApiAsync<List<WorkOrderAttachmentLite>, CommonSyncRequest>(theURL, request, configurationService?.UserInfo?.Token, "", false);
                failed = CheckError(resultTuple);

                List<WorkOrderAttachmentLite> result = resultTuple.Item1?.Body as List<WorkOrderAttachmentLite>;
                hasMore = result != null && result.Count > 0;
                attachments = result != null && page == 1 ? new List<WorkOrderAttachmentLite>() : attachments;
                if (hasMore)
                {
                    attachments.AddRange(result);
                    page++;
                }
            }
            while (hasMore);

            if (failed)
            {
                return null;
            }
            return attachments;

        }

        /// <summary>
        /// Paged like GetServiceItems, windowed on the Estimate sync date.
        /// </summary>
        public async Task<List<Users>> GetUsers()
        {
            List<Users> users = null;
            var failed = false;
            var hasMore = true;
            int page = 1;
            // Unlike the other windowed fetches, no five-minute overlap is subtracted here, so the
            // window starts exactly at the stored time.
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.Estimate);

            do
            {
                CommonSyncRequest request = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    Page = page,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    LastSyncDateTime = LastSyncDateTime,
                };

                String theURL = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/users");
                var resultTuple = await _requestProvider.PostSyncApiAsync<List<Users>, CommonSyncRequest>(theURL, request, configurationService?.UserInfo?.Token, "", false);
                failed = CheckError(resultTuple);

                List<Users> result = resultTuple.Item1?.Body as List<Users>;
                hasMore = result != null && result.Count > 0;
                users = result != null && page == 1 ? new List<Users>() : users;
                if (hasMore)
                {
                    users.AddRange(result);
                    page++;
                }
            }
            while (hasMore);

            if (failed)
            {
                return null;
            }
            return users;

        }

        /// <summary>
        /// Paged like GetServiceItems, windowed on the Estimate sync date with the five-minute
        /// overlap.
        /// </summary>
        public async Task<List<WarrantyTypes>> GetWarrantyTypes()
        {
            List<WarrantyTypes> warrantyTypes = null;
            var failed = false;
            var hasMore = true;
            int page = 1;
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.Estimate);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));

            do
            {
                CommonSyncRequest request = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    Page = page,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    LastSyncDateTime = LastSyncDateTime,
                };

                String theURL = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/warrantytypes");
                var resultTuple = await _requestProvider.PostSyncApiAsync<List<WarrantyTypes>, CommonSyncRequest>(theURL, request, configurationService?.UserInfo?.Token, "", false);
                failed = CheckError(resultTuple);

                List<WarrantyTypes> result = resultTuple.Item1?.Body as List<WarrantyTypes>;
                hasMore = result != null && result.Count > 0;
                warrantyTypes = result != null && page == 1 ? new List<WarrantyTypes>() : warrantyTypes;
                if (hasMore)
                {
                    warrantyTypes.AddRange(result);
                    page++;
                }
            }
            while (hasMore);

            if (failed)
            {
                return null;
            }
            return warrantyTypes;

        }

        /// <summary>
        /// Paged like GetServiceItems, windowed on the Estimate sync date with the five-minute
        /// overlap.
        /// </summary>
        public async Task<List<Departments>> GetDepartments()
        {
            List<Departments> departments = null;
            var failed = false;
            var hasMore = true;
            int page = 1;
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.Estimate);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));

            do
            {
                CommonSyncRequest request = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    Page = page,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    LastSyncDateTime = LastSyncDateTime,
                };

                String theURL = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/departments");
                var resultTuple = await _requestProvider.PostSyncApiAsync<List<Departments>, CommonSyncRequest>(theURL, request, configurationService?.UserInfo?.Token, "", false);
                failed = CheckError(resultTuple);

                List<Departments> result = resultTuple.Item1?.Body as List<Departments>;
                hasMore = result != null && result.Count > 0;
                departments = result != null && page == 1 ? new List<Departments>() : departments;
                if (hasMore)
                {
                    departments.AddRange(result);
                    page++;
                }
            }
            while (hasMore);

            if (failed)
            {
                return null;
            }
            return departments;

        }

        /// <summary>
        /// Paged like GetServiceItems, windowed on the Estimate sync date with the five-minute
        /// overlap.
        /// </summary>
        public async Task<List<EquipmentCategory>> GetEquipmentCategories()
        {
            List<EquipmentCategory> categories = null;
            var failed = false;
            var hasMore = true;
            int page = 1;
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.Estimate);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));

            do
            {
                CommonSyncRequest request = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    Page = page,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    LastSyncDateTime = LastSyncDateTime,
                };

                String theURL = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/equipmentcategories");
                var resultTuple = await _requestProvider.PostSyncApiAsync<List<EquipmentCategory>, CommonSyncRequest>(theURL, request, configurationService?.UserInfo?.Token, "", false);
                failed = CheckError(resultTuple);

                List<EquipmentCategory> result = resultTuple.Item1?.Body as List<EquipmentCategory>;
                hasMore = result != null && result.Count > 0;
                categories = result != null && page == 1 ? new List<EquipmentCategory>() : categories;
                if (hasMore)
                {
                    categories.AddRange(result);
                    page++;
                }
            }
            while (hasMore);

            if (failed)
            {
                return null;
            }
            return categories;

        }

        /// <summary>
        /// Paged like GetServiceItems, windowed on the Estimate sync date with the five-minute
        /// overlap.
        /// </summary>
        public async Task<List<EquipmentManufacturers>> GetEquipmentManufacturers()
        {
            List<EquipmentManufacturers> manufacturers = null;
            var failed = false;
            var hasMore = true;
            int page = 1;
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.Estimate);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));

            do
            {
                CommonSyncRequest request = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    Page = page,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    LastSyncDateTime = LastSyncDateTime,
                };

                String theURL = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/equipmentmanufacturers");
                var resultTuple = await _requestProvider.PostSyncApiAsync<List<EquipmentManufacturers>, CommonSyncRequest>(theURL, request, configurationService?.UserInfo?.Token, "", false);
                failed = CheckError(resultTuple);

                List<EquipmentManufacturers> result = resultTuple.Item1?.Body as List<EquipmentManufacturers>;
                hasMore = result != null && result.Count > 0;
                manufacturers = result != null && page == 1 ? new List<EquipmentManufacturers>() : manufacturers;
                if (hasMore)
                {
                    manufacturers.AddRange(result);
                    page++;
                }
            }
            while (hasMore);

            if (failed)
            {
                return null;
            }
            return manufacturers;

        }

        /// <summary>
        /// Sets the flag only when it is off, so calling this before every transaction switches the
        /// bar on once per run.
        /// </summary>
        private void ShowSyncLoader()
        {
            if (!SyncProgressBar.Instance.Run)
            {
                SyncProgressBar.Instance.Run = true;
            };
        }

        /// <summary>
        /// Replays unprocessed offline transactions in stored order while the device stays online.
        /// Afterwards it warns if any completion queued at the start of this run is now in the
        /// failed list.
        /// </summary>
        public async Task SyncTransactions()
        {
            // A call made while a replay is under way returns at once instead of starting a second
            // pass over the same queue.
            if (isSyncing)
                return;

            isSyncing = true;
            var offlineTransactions = await DataManager.Instance.OfflineTransactionService.GetAllWithChildren(x => x.IsProcessed == false);
            // With no pending transactions nothing else runs, neither the progress bar nor the
            // failed-completion check.
            if (offlineTransactions?.Count > 0)
            {
                // Taken before replay, so the failure check afterwards covers only the completions
                // that were pending when this run began.
                var completedTransactions =
                await DataManager.Instance.OfflineTransactionService.GetAllWithChildren(x => x.TransactionType == "Complete" && x.IsProcessed == false);
                var completedTicketIds = completedTransactions?.Select(x => x.WorkTicketID);
                // Runs the replay loop on a pool thread; the awaits inside still handle one
                // transaction at a time, in stored order.
                await Task.Run(async () =>
                {
                    for (int i = 0; i < offlineTransactions.Count; i++)
                    {
                        // Connectivity is checked before each transaction. Once it drops, the
                        // remaining transactions are not attempted in this run.
                        if (!Utility.IsInternetConnected())
                            break;

                        var transaction = offlineTransactions[i];
                        ShowSyncLoader();
                        // Transaction types with no case here are passed over without any action.
                        switch (transaction.TransactionType)
                        {
                            case "Save":
                                await SyncSaveTransaction(transaction.WorkTicketID, transaction);

                                break;

                            case "CreateWorkOrder":
                                await SyncCreateWorOrderTransaction(transaction.WorkTicketID, transaction);

                                break;

                            case "Complete":
                                await SyncCompleteTransaction(transaction.WorkTicketID, transaction);
                                break;

                            case "Working":
                                await UpdateWorkingStatus(transaction.WorkTicketID, transaction, true);

                                break;

                            case "Estimate_Working":
                                await UpdateWorkingStatusOfEstimate(transaction.EstimateID, transaction, true);

                                break;

                            case "SaveAttachments":
                                await SaveAttachments(transaction.WorkTicketID, transaction);

                                break;

                            case "DeleteAttachment":
                            case "EditAttachment":
                                await UpdateAttachments(transaction.WorkTicketID, transaction, transaction.EntityID);

                                break;

                            case "AddEquipment":
                                await SaveEquipment(transaction.WorkTicketID, transaction, transaction.EntityID);

                                break;

                            case "EditEquipment":
                                await EditEquipment(transaction.WorkTicketID, transaction, transaction.EntityID);

                                break;

                            case "AddEstimate":
                                // In every estimate case that sends attachments, they are sent
                                // before the estimate call for the same transaction.
                                await SaveEstimateAttachments(transaction.WorkTicketID, transaction);
                                await SaveEstimate(transaction.WorkTicketID, transaction, transaction.EntityID);

                                break;

                            case "EditEstimate":
                                await SaveEstimateAttachments(transaction.WorkTicketID, transaction);
                                await SaveEstimate(transaction.WorkTicketID, transaction, transaction.EntityID);

                                break;

                            case "DeclineEstimate":
                                await DeclineEstimate(transaction.WorkTicketID, transaction, transaction.EntityID);

                                break;
                            case "UndoApproveEstimate":
                                await SaveEstimateAttachments(transaction.WorkTicketID, transaction);
                                await SaveEstimate(transaction.WorkTicketID, transaction, transaction.EntityID);

                                break;
                            case "UndoDeclinedEstimate":
                                await SaveEstimateAttachments(transaction.WorkTicketID, transaction);
                                await SaveEstimate(transaction.WorkTicketID, transaction, transaction.EntityID);

                                break;
                            case "EstimateComplete":
                                await SaveEstimateAttachments(transaction.WorkTicketID, transaction);
                                await CompleteEstimate(transaction.WorkTicketID, transaction, transaction.EntityID);

                                break;
                            case "SaveEstimateAttachments":
                                await SaveEstimateAttachments(transaction.WorkTicketID, transaction);

                                break;
                            case "DeleteEstimateAttachment":
                            case "EditEstimateAttachment":
                                await UpdateEstimateAttachments(transaction.WorkTicketID, transaction, transaction.EntityID);

                                break;
                        }
                    }
                });

                // Cleared after the loop whether it ran to the end or broke early on lost
                // connectivity.
                SyncProgressBar.Instance.Run = false;

                if (completedTicketIds?.Count() > 0)
                {
                    // Restricted to the ticket IDs captured above, so failed completions from
                    // earlier runs do not raise the message again.
                    var failedCompleteTransactions = (await DataManager.Instance.FailedTransactionService.GetAllWithChildren(x => x.TransactionType == "Complete")).Where(x => completedTicketIds.Contains(x.WorkTicketID));
                    // The message is sent only when the dashboard is the top page of the
                    // navigation stack; on any other page no warning is raised for this run.
                    if (failedCompleteTransactions != null && failedCompleteTransactions.Count() > 0 && Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault() is Views.DashboardView)
                    {
                        MessagingCenter.Send(this, "FailedTransactionsMessage", true);
                    }
                }
            }
            isSyncing = false;
        }
    }
}
