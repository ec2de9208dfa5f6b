using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services.Configuration;
using FSMobileApp.ViewModels.Base;
using EvleLio.Entity.FS;
using EvleLio.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace FSMobileApp.Views.Templates.Cells
{
    public partial class ApprovedItemsCell : ContentView
    {
        /// <summary>
        /// Holds the item whose popup was opened last, and is null until a popup opens.
        /// </summary>
        private WorkTicketItem workTicketItem;
        private ObservableCollection<RadioStaticList> approvedRadioList = new ObservableCollection<RadioStaticList>();
        public ObservableCollection<RadioStaticList> ApprovedRadioList
        {
            get => approvedRadioList;
            set
            {
                approvedRadioList = value;
                OnPropertyChanged(nameof(ApprovedRadioList));
            }
        }

        /// <summary>
        /// Entry order matches AutomationIndex 0 to 2.
        /// </summary>
        public ApprovedItemsCell()
        {
            InitializeComponent();
            ApprovedRadioList.Add(new RadioStaticList { Title = AppResources.CompletedCheckBoxTitle, IsSelected = false, AutomationIndex = 0 });
            ApprovedRadioList.Add(new RadioStaticList { Title = AppResources.PartsNeededCheckBoxTitle, IsSelected = false, AutomationIndex = 1 });
            ApprovedRadioList.Add(new RadioStaticList { Title = AppResources.RescheduleCheckBoxTitle, IsSelected = false,AutomationIndex = 2 });
        }

        public ICommand OpenPopUpCommand => new Command<WorkTicketItem>((Item) =>
        {
            OpenWorkStatusPopup(Item);
        });

        public static readonly BindableProperty OpenNoteCommandProperty =
            BindableProperty.Create(propertyName: "OpenNoteCommand",
                returnType: typeof(ICommand),
                declaringType: typeof(ApprovedItemsCell));

        public ICommand OpenNoteCommand
        {
            get => (ICommand)GetValue(OpenNoteCommandProperty);
            set => SetValue(OpenNoteCommandProperty, value);
        }

        public static readonly BindableProperty EditableProperty =
            BindableProperty.Create(propertyName: "Editable",
                returnType: typeof(bool),
                declaringType: typeof(ApprovedItemsCell));

        public bool Editable
        {
            get => (bool)GetValue(EditableProperty);
            set => SetValue(EditableProperty, value);
        }

        public static readonly BindableProperty StatusActionVisibleProperty =
            BindableProperty.Create(propertyName: "StatusActionVisible",
                returnType: typeof(bool),
                declaringType: typeof(ApprovedItemsCell));

        public static readonly BindableProperty ChangeWidthProperty =
            BindableProperty.Create(propertyName: "ChangeWidth",
                returnType: typeof(double),
                declaringType: typeof(ApprovedItemsCell));

        public double ChangeWidth
        {
            get => (double)GetValue(ChangeWidthProperty);
            set => SetValue(ChangeWidthProperty, value);
        }

        public bool StatusActionVisible
        {
            get => (bool)GetValue(StatusActionVisibleProperty);
            set => SetValue(StatusActionVisibleProperty, value);
        }

        public ICommand CheckboxToggleCommand => new Command<RadioStaticList>(async (RadioStaticList item) =>
        {
            await CheckedWorkStatusPopup(item);
        });

      /// <summary>
      /// Does nothing unless Editable is true. Items of type 4 never open the popup. The item is
      /// kept in workTicketItem, which the status handler later updates.
      /// </summary>
      public void OpenWorkStatusPopup(WorkTicketItem item)
        {
            if (Editable){
                if(item == null) return;
                if (item.ItemType == 4) return;
                workTicketItem = item;
                // Preselects the entry whose title matches the item's current status, so at most
                // one entry is selected.
                ApprovedRadioList?.ForEach(obj =>
                {
                    obj.IsSelected = (obj.Title == item?.WorkStatusName);
                });
                // Flips rather than sets, so the same call both opens and closes the popup.
                item.IsOpenPopup = !item.IsOpenPopup;
            }
           
        }
      protected override void OnSizeAllocated(double width, double height)
      {
          base.OnSizeAllocated(width, height);
          // Keeps the inner grid as wide as the space given to the cell.
          GridInnerLayout.WidthRequest = width;
      }
      /// <summary>
      /// Tapping an entry toggles it and clears every other entry. Tapping the selected entry
      /// leaves nothing selected, and that case takes the else branch.
      /// </summary>
      public async Task CheckedWorkStatusPopup(RadioStaticList item)
        {
            if (item != null) item.IsSelected = !item.IsSelected;

            ApprovedRadioList.ForEach(obj =>
            {
                if (obj.Title != item.Title)
                    obj.IsSelected = false;
            });

            if (item.Title == "Completed")
            {
                IConfigurationService configuration = ViewModelLocator.Resolve<IConfigurationService>();
                var workItemData = await DataManager.Instance.TicketMaterialItemService.GetAllWithChildren(t => t.TicketID == configuration.WorkOrder.TicketID, 1);
                if (workItemData?.Count > 0)
                {
                    // Warns only if a material line under this item still has stock to issue. For
                    // example, Required 5 and Issue 3 leaves 2 and triggers the warning, while
                    // Required 3 and Issue 3 does not.
                    if ((workItemData
                        ?.Any(x => x.ParentPriceBookItemID == workTicketItem?.ID &&
                                   x.Required - x.Issue > 0m))
                        .Value)
                    {
                        var userPrompt = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                        {
                            Title = AppResources.Warning,
                            Message = string.Format(AppResources.IndividualMarkApprovedMessage, item.Title ?? ""),
                            OkText = AppResources.OkButtonTitle,
                            CancelText = AppResources.CancelNavTitle,
                        });
                        // On cancel, the saved status is selected again, and the method returns
                        // before the popup is toggled, so the popup stays open.
                        if (!userPrompt)
                        {
                            if (item != null) item.IsSelected = false;

                            ApprovedRadioList?.ForEach(obj =>
                            {
                                if (obj.Title == workTicketItem?.WorkStatusName)
                                    obj.IsSelected = true;
                            });
                            return;
                        }
                    }
                }
            }

            if (item != null && item.IsSelected)
            {
                WorkStatus.Text = item?.Title;
                // The code and work status ID change only when a title is present. StatusID is
                // refreshed and the message is sent on every confirmed selection.
                if (!string.IsNullOrEmpty(WorkStatus.Text))
                {
                    workTicketItem.WorkStatusCode = ConstantVariables.GetStatus(WorkStatus.Text);
                    workTicketItem.WorkStatusID = await DataManager.Instance.TicketItemService.GetWorkStatusId(WorkStatus.Text);
                }
                workTicketItem.StatusID = await DataManager.Instance.TicketItemService.GetStatusId();
                // Other parts of the app subscribe to this message to learn that an item's work
                // status changed.
                MessagingCenter.Send<ApprovedItemsCell, Boolean>(this, "ApprovedItemWorkStatusChanged", true);
            }
            else
            {
                WorkStatus.Text = workTicketItem?.WorkStatusName;
                workTicketItem.WorkStatusCode = workTicketItem?.WorkStatusCode;
                workTicketItem.WorkStatusID = workTicketItem?.WorkStatusID;
                workTicketItem.StatusID = workTicketItem?.StatusID;
            }
            // Toggles IsOpenPopup again, closing the popup opened for this item.
            OpenPopUpCommand?.Execute(workTicketItem);
        }
    }
}
