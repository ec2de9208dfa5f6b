using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using FSMobileApp.Helpers;
using FSMobileApp.Utils;
using FSMobileApp.Views.Jobsite;
using FSMobileApp.Views.Templates;
using FSMobileApp.Views.Templates.Cells;
using FSMobileServices.Constants;
using FSMobileServices.Extensions;
using FSMobileServices.Helpers;
using FSMobileServices.Models;
using FSMobileServices.Services;
using FSMobileServices.Services.OfflineService;
using Newtonsoft.Json;
using SignaturePad.Forms;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using NavigationParameters = FSMobileServices.NavigationParameters;

namespace FSMobileApp.Views
{
    [Xamarin.Forms.Xaml.XamlFilePath("Views/EstimatePresentationView.xaml")]
    public partial class EstimatePresentationView : WorkOrderBaseView
    {
        private async void EstimateSendButton_OnClicked(object sender, EventArgs e)
        {
            var referenceView = (EstimateOptionView)EstimateOptionViewReference;
            DocumentTemplate doc = null;
            var templates = new List<DocumentTemplate>();
            
            // A visible loader means an envelope send is already running, so repeated taps return
            // here instead of sending twice.
            if (ActivityLoader.IsVisible)
            {
                return;
            }

            if (referenceView?.EstimatePresentationGroup != null)
            {
                // The device is checked for a connection before anything is saved, so nothing is
                // saved or synced when it is offline.
                if (!await DependencyService.Get<INetworkUtil>().Ping().ConfigureAwait(true))
                {
                    await _dialogService.AlertAsync(FSMobileUI.Resources.LanguageResources.No_Internet_Connection,
                        FSMobileUI.Resources.LanguageResources.No_Internet_Connection_Content,
                        FSMobileUI.Resources.LanguageResources.Ok);
                    return;
                }

                // A selected version tab replaces the stored version; with no selection the
                // earlier _estimateVersion is kept.
                if (EstimateVersionTab != null && EstimateVersionTab.SelectedItem != null)
                {
                    _estimateVersion = (EstimateVersion)EstimateVersionTab.SelectedItem;
                }

                var presentation = referenceView.EstimatePresentationGroup.FirstOrDefault(c =>
                    c.EstimatePresentation.OtherId == _selectedPresentationId);
                if (presentation != null)
                {
                    presentation.EstimatePresentation.EstimateVersionId = _estimateVersion.Id;
                    presentation.EstimatePresentation.EstimateVersion = _estimateVersion;
                    // These flags mark the presentation as a device-side change with no submission
                    // time before it is stored.
                    presentation.EstimatePresentation.IsLocal = true;
                    presentation.EstimatePresentation.Submittedon = null;
                    presentation.EstimatePresentation.UpdatedOnDevice = DateTime.UtcNow;
                    presentation.EstimatePresentation.UpdateLocation = true;
                    
                    // The choice is saved and sync starts before the confirmation question, so it
                    // stays saved even if the user cancels.
                    CrudWorkOrderEstimatePresentation.CreateOrUpdate(presentation.EstimatePresentation);
                    Ioc.Resolve<ISyncManager>().RunSyncFlowNow();

                    // A copy of the estimate items is stored as JSON under the "PricebookItems"
                    // preference key.
                    var PricebookItemsDup = new List<EstimateItem>(_estimate.EstimateItems);
                    var PricebookItemsJson = JsonConvert.SerializeObject(PricebookItemsDup);
                    Preferences.Set("PricebookItems", PricebookItemsJson);
                    
                    doc = new DocumentTemplate();
                    doc.Visible = true;
                    doc.Company = _estimate?.Company;
                    doc.WorkOrder = _workOrder;
                    doc.WorkOrderEstimate = _estimate;
                    doc.EstimatePresentation = presentation.EstimatePresentation;
                    doc.ContactName = _workOrder?.Contact?.Name;
                    doc.CompanyName = _company?.Name;
                    // doc.WorkOrderEstimate is the same object as _estimate, so this also sets
                    // PricebookItems on _estimate.
                    doc.WorkOrderEstimate.PricebookItems = new List<EstimateItem>(_estimate.EstimateItems);
                    doc.ConvertAllToSale = ConvertAllToSaleJobsite.IsVisible;
                    templates.Add(doc);
                }
            }

            // doc stays null when no group exists or no presentation matches
            // _selectedPresentationId; both cases show the toast.
            if (doc != null)
            {
                var result = await QuestionAsync(FSMobileUI.Resources.LanguageResources.Ask_Send_Estimate,
                    FSMobileUI.Resources.LanguageResources.Estimate,
                    FSMobileUI.Resources.LanguageResources.Continue, FSMobileUI.Resources.LanguageResources.Cancel);

                if (result)
                {
                    await PresentationPopup.DismissAsync();
                    ActivityLoader.IsRunning = true;
                    ActivityLoader.IsVisible = true;
                    var docusignService = new DocusignService();

                    // Envelopes are sent one after another, in list order.
                    foreach (var template in templates)
                    {
                        await docusignService.SendEnvelopeToSign(_dialogService, template, _isOnlyMaterialsEstimate);
                    }
                }
            }
            else
            {
                NotificationDialogService.ToastMessage(dialogConfig =>
                {
                    dialogConfig.Message = FSMobileUI.Resources.LanguageResources.No_Items_Were_Selected;
                });
            }
        }

        public void ReloadView()
        {
            // Setting Estimate to null and then back gives bindings a real value change, so they
            // refresh with the same instance.
            var estimate = ((EstimatePresentationViewModel)BindingContext).Estimate;
            if (estimate != null)
            {
                ((EstimatePresentationViewModel)BindingContext).Estimate = null;
                ((EstimatePresentationViewModel)BindingContext).Estimate = estimate;
            }
        }
        
        public void SaveAndReload()
        {
            CrudWorkOrderEstimatePresentation.CreateOrUpdateOnly(_estimatePresentationDB);
            
            Ioc.Resolve<ISyncManager>().RunSyncFlowNow();
            ReloadView();
        }

        private DataTemplate CreateWorkOrderItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var itemCell = new WorkOrderItemsCell
                {
                    AutomationId = "WorkOrderDetailsView_ItemsList_WorkOrderItemsCell"
                };
                AutomationProperties.SetIsInAccessibleTree(itemCell, true);
                // The commands bind to the option view's BindingContext, not to the row's own
                // item.
                itemCell.SetBinding(WorkOrderItemsCell.ItemTapCommandProperty,
                    new Binding("BindingContext.ItemDetailCommand", source: EstimateOptionViewReference));
                itemCell.SetBinding(WorkOrderItemsCell.OpenNoteCommandProperty,
                    new Binding("BindingContext.OpenNoteCommand", source: EstimateOptionViewReference));

                return new ViewCell { View = itemCell };
            });
        }

        private DataTemplate CreateSpacerTemplate()
        {
            // Blank 150-unit row used as padding in the list.
            return new DataTemplate(() => new BoxView { HeightRequest = 150d });
        }
    }
}
