using System;
using System.Linq;
using System.Threading.Tasks;
using FSMobileApp.Extension;
using FSMobileApp.Models.Estimate;
using FSMobileApp.Models.Ticket;
using FSMobileApp.ViewModels.Base;
using Utils =  EvleLio.Utils.DataManager;

namespace FSMobileApp.ViewModels
{
    public partial class EstimateOptionViewModel : ViewModelBase
    {
        public async Task InitializeOptionData(object navigationData)
        {
            // Expected layout: Item1 is the ticket, Item2 the existing estimate (null means new),
            // Item3 the edit flag, Item4 the estimate-appointment flag. Any other payload leaves
            // the screen untouched.
            Tuple<WorkOrder, EvleLio.Entity.FS.Estimate.Estimate, bool, bool> data = navigationData as Tuple<WorkOrder, EvleLio.Entity.FS.Estimate.Estimate, bool, bool>;

            if (data != null)
                                {
                TicketId = data.Item1.TicketID;
                IsEstimateAppointment = data.Item4;
                var _emailsViewModel = ParentInstance as EstimatesViewModel;
                if (_emailsViewModel != null)
                {
                    IsJobsite = _emailsViewModel.IsJobSite;
                }

                var workOrder = data.Item1;
                if (workOrder.WorkOrderType == WorkOrderType.Estimate)
                {

                    var mp_estimate = await Utils.Instance.EstimateService.GetWithChildren(workOrder.TicketID);
                    
                    this.WorkOrderData = mp_estimate?.ToAutoMap<Ticket>();
                    // The type is set after mapping so it always matches the service the ticket
                    // was loaded from.
                    WorkOrderData.WorkOrderType = WorkOrderType.Estimate;
                }
                else
                {
                    var mp_workorder = await Utils.Instance.WorkTicketService.GetWithChildren(workOrder.TicketID);
                    
                    this.WorkOrderData = mp_workorder?.ToAutoMap<Ticket>();
                    WorkOrderData.WorkOrderType = WorkOrderType.WorkOrder;

                }
                
                IsEditable = data.Item3;
                if (!this.IsEditable)
                {
                    // In view mode the back label leads to Customer Info for estimate tickets and
                    // to Estimates otherwise.
                    this.BackTextViewMode = WorkOrderData.WorkOrderType != WorkOrderType.Estimate ? this.BackTextViewMode = AppResources.MBEstimates : this.BackTextViewMode = AppResources.CustomerInfo;
                }
                else
                    this.BackTextViewMode = AppResources.CancelNavTitle;

                Mode = IsEditable == false ? WorkOrderMode.View : WorkOrderMode.Edit;
                IsNewEstimate = data.Item2 == null;
                EstimateNoColumn = IsNewEstimate ? 0 : 1;

                if (IsNewEstimate)
                {
                    Estimate = new Estimates();
                    Estimate.ID = Guid.NewGuid();
                    Estimate.CreatedDate = DateTime.UtcNow;
                    Estimate.ModifyDate = DateTime.UtcNow;
                    // New estimates expire 30 days after creation, e.g. created on the 1st,
                    // expiring on the 31st; all dates are UTC.
                    Estimate.ExpirationDate = Estimate.CreatedDate.AddDays(30);
                    Estimate.DispatchedStartDate = DateTime.UtcNow;
                    Estimate.DispatchedEndDate = DateTime.UtcNow;
                    Estimate.DateTime = DateTime.UtcNow;
                    Estimate.PromisedDate = DateTime.UtcNow;
                }
                else
                {
                    SelectedEstimate = data.Item2?.ToAutoMap<Estimates>();

                    // Two separate mapped copies are kept. Duration is split into strings, e.g.
                    // 2:45 gives "2" and "45"; a null Duration gives empty strings.
                    SelectedEstimate.HourDuration = Convert.ToString(SelectedEstimate?.Duration?.Hours);
                    SelectedEstimate.MinuteDuration = Convert.ToString(SelectedEstimate?.Duration?.Minutes);
                    Estimate = data.Item2?.ToAutoMap<Estimates>();
                    Estimate.HourDuration = Convert.ToString(Estimate?.Duration?.Hours);
                    Estimate.MinuteDuration = Convert.ToString(Estimate?.Duration?.Minutes);
                }

                // At least one option must exist before GetEstimateOption(optionNo) below selects
                // it.
                if (Estimate?.Options == null || Estimate?.Options?.Count() == 0)
                {
                    this.CreateEstimateOption(optionNo);
                }

                if(Estimate?.StatusID != null)
                {
                    var codeSystem = await Utils.Instance.CodeTypeSystemService.Get(x => x.ID == Estimate.StatusID);

                    // An unknown status ID resolves to an empty status code.
                    SelectedEstimate.Status = codeSystem?.Code ?? string.Empty;
                    Estimate.Status = codeSystem?.Code ?? string.Empty;
                }

                NavTitle = !IsNewEstimate ? Estimate?.EstimateNo : AppResources.MBNewEstimate;

                this.SelectedEstimateOption = GetEstimateOption(optionNo);

                await PrefillEstimateDetailsTab();
                await GetOptionItems(optionNo);
                await GetActiveServiceAgreements(serviceAgreementService);
                await AttachmentsInitialize();

                ChangeTab(1);
            }
        }
    }
}
