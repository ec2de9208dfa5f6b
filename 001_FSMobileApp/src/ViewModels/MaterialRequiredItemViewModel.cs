/*
 * Runs the detail page for one required-material line. Initialize accepts one of two navigation
 * tuples, fills WorkTicketMaterialsRequired and the page flags from it, loads category data and
 * attachments, and then shows the item-details tab. Commands bound by the page call the private
 * methods below, which switch tabs and open the text, link-to-parent, synced-location and delete
 * popups, then write the user's choices back into WorkTicketMaterialsRequired. The tuple stored by
 * Initialize is shared state that later decides where Back and Done return, what IsPageDirty
 * compares against, and which MessagingCenter message carries the result to the previous page.
 * Initialize must therefore finish before any of those commands run.
 */
using FSMobileApp.Helpers;
using FSMobileApp.Models.Material;
using FSMobileApp.Models.Ticket;
using FSMobileApp.ViewModels.Base;
using EvleLio.Entity.FS;
using EvleLio.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using MaterialItem = FSMobileApp.Models.Material.MaterialItem;
namespace FSMobileApp.ViewModels
{
    /// <summary>
    /// This class is used as view model for MaterialRequiredItem page.
    /// </summary>
    /// <seealso cref="FSMobileApp.ViewModels.Base.ViewModelBase" />
    public class MaterialRequiredItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Working copy of the material line that the page shows and edits. Initialize replaces it,
        /// and HighLightSelectedLink swaps in whichever item the link command passes.
        /// </summary>
        private MaterialsRequired workTicketMaterialsRequired = new MaterialsRequired();
        /// <summary>
        /// Candidate parent lines listed in the link-to-parent popups. Initialize takes them from
        /// Item3 of the materials-required tuple; on the selector path this stays an empty
        /// collection.
        /// </summary>
        private ObservableCollection<WorkTicketItem> workTicketItems = new ObservableCollection<WorkTicketItem>();
        /// <summary>
        /// Re-entry guard for SelectFullImage. It is 1 while a full-image navigation or Android
        /// download is running, and is reset to 0 either at the end of SelectFullImage or by
        /// Downloader_OnFileDownloaded.
        /// </summary>
        int navigateImageToFullImageTap;
        /// <summary>
        /// Re-entry guard for BackToHomePressed, so a second tap during the awaited dialog or
        /// navigation returns at once.
        /// </summary>
        int backTaps;
        /// <summary>
        /// Re-entry guard for DoneClicked, so a second tap during the awaited navigation does not
        /// send the result messages twice.
        /// </summary>
        int doneTaps;
        /// <summary>
        /// True when the page was reached from a barcode scan. It changes which quantity
        /// IsPageDirty compares and which messages BackToHomePage and DoneClicked send.
        /// </summary>
        bool IsNavigateFromScanner;
        /// <summary>
        /// Set only on the material-selector path: Item1 is the picked item, Item2 the scanner
        /// flag, and Item3 chooses between the two scanned-item messages in DoneClicked.
        /// </summary>
        Tuple<MaterialItem, bool, bool> SelectedMaterialSelectorTuple;
        /// <summary>
        /// Set only on the materials-required path: Item1 is the item, Item2 the line as passed in,
        /// Item3 the work ticket items, Item4 the mode, Item5 the scanner flag and Item6 the issue
        /// flag. Item2 stays unchanged as the baseline for IsPageDirty and is the value restored
        /// when changes are discarded.
        /// </summary>
        Tuple<MaterialItem, MaterialsRequired, ObservableCollection<WorkTicketItem>, WorkOrderMode, bool, bool> SelectedMaterialRequiredTuple;
        /// <summary>
        /// Re-entry guard for SyncedLocationOpenPopup. The same call resets it to 0 when it ends.
        /// </summary>
        int syncedLocationTaps;
        /// <summary>
        /// Platform file downloader resolved in the constructor. RemoveDownloader sets it to null,
        /// which makes a pending download callback return without opening the file. SelectFullImage
        /// resolves it again when it needs it.
        /// </summary>
        IDownloader downloader;
        /// <summary>
        /// Indicates whether navigated from material selector
        /// </summary>
        bool isNavigateFromMaterialSelector;
        /// <summary>
        /// application style
        /// </summary>
        Xamarin.Forms.Style itemDetailStyle;
        Xamarin.Forms.Style advanceInventoryStyle;
        /// <summary>
        /// SelectedTab always sets showItemDetails and showAdvanceInventory together, so at most
        /// one tab body is visible.
        /// </summary>
        bool showItemDetails;
        bool showIssue;
        bool showAdvanceInventory;
        /// <summary>
        /// True only in edit mode or on the selector path. It gates the synced-location popup and
        /// decides whether Back checks for unsaved changes.
        /// </summary>
        bool isEditable;
        /// <summary>
        /// Computed each time a text popup opens, by combining the field-specific flag with
        /// IsEditable.
        /// </summary>
        bool isPopupEditable;
        bool editTextPopup;
        string popupTitle;
        bool isDescriptionEditable;
        /// <summary>
        /// Set only by Initialize: true for the materials-required path, false for the selector
        /// path.
        /// </summary>
        bool _isMaterialNoteEditable;
        string popupLongText;
        string selectedImage;
        /// <summary>
        /// Image and document attachments for the item. The Attachments setter numbers them for
        /// automation.
        /// </summary>
        ObservableCollection<Attachment> attachments;
        Attachment selectedAttachment;
        string parentFolder;
        string categoryPath;
        bool isMaterialInventoryShow;
        string preferredSuplier;
        string preferredSuplierItem;
        bool linkOpenPopUp;
        /// <summary>
        /// Always derived as MaterialRequiredItemsHeight + 100, whatever value is assigned.
        /// </summary>
        int radPopUpHeight;
        int materialRequiredItemsHeight;
        string linkPopupTitle;
        bool isLinkNoneSelected;
        bool openLinkToParentLine;
        bool openLinkToParentItem;
        bool openSyncedLocationsPopup;
        /// <summary>
        /// Height of the synced-locations popup, computed from the location count in
        /// SyncedLocationOpenPopup.
        /// </summary>
        int syncRadPopUpHeight;
        string defaultInventoryDetails;
        bool showDeleteButton;
        /// <summary>
        /// showPopup backs ShowMatItemPopup, which shows the delete overlay in both its confirm and
        /// cannot-delete forms.
        /// </summary>
        bool showPopup;
        /// <summary>
        /// Chooses which form the delete overlay takes; DeleteItem sets it together with the title,
        /// message and button texts below.
        /// </summary>
        bool showNotDeletePopup;
        string title;
        string cancelTitle;
        string message;
        /// <summary>
        /// Indicates whether navigated from material selector
        /// </summary>
        public bool IsNavigateFromMaterialSelector
        {
            get => isNavigateFromMaterialSelector;
            set
            {
                isNavigateFromMaterialSelector = value;
                this.RaisePropertyChanged(() => IsNavigateFromMaterialSelector);
            }
        }
        /// <summary>
        /// Style for the Item Detail Button
        /// </summary>
        public Xamarin.Forms.Style ItemDetailStyle
        {
            get => itemDetailStyle;
            set
            {
                itemDetailStyle = value;
                this.RaisePropertyChanged(() => ItemDetailStyle);
            }
        }

        /// <summary>
        /// Style for the Advance inventory Button
        /// </summary>
        public Xamarin.Forms.Style AdvanceInventoryStyle
        {
            get => advanceInventoryStyle;
            set
            {
                advanceInventoryStyle = value;
                this.RaisePropertyChanged(() => AdvanceInventoryStyle);
            }
        }

        /// <summary>
        /// Indicates whether Item details are opened
        /// </summary>
        public bool ShowItemDetails
        {
            get => showItemDetails; set
            {
                showItemDetails = value;
                this.RaisePropertyChanged(() => ShowItemDetails);
            }
        }
        /// <summary>
        /// Indicates whether issue is shown
        /// </summary>
        public bool ShowIssue
        {
            get => showIssue; set
            {
                showIssue = value;
                this.RaisePropertyChanged(() => ShowIssue);
            }
        }
        /// <summary>
        /// Indicates whether Advanced inventory is opened
        /// </summary>
        public bool ShowAdvanceInventory
        {
            get => showAdvanceInventory; set
            {
                showAdvanceInventory = value;
                this.RaisePropertyChanged(() => ShowAdvanceInventory);
            }
        }
        /// <summary>
        /// Indicates whether the view is editable
        /// </summary>
        public bool IsEditable
        {
            get => isEditable; set
            {
                isEditable = value;
                this.RaisePropertyChanged(() => IsEditable);
            }
        }
        /// <summary>
        /// Indicates whether Popup is Editable
        /// </summary>
        public bool IsPopupEditable
        {
            get => isPopupEditable; set
            {
                isPopupEditable = value;
                this.RaisePropertyChanged(() => IsPopupEditable);
            }
        }
        /// <summary>
        /// Indicates whether popup for edit text is shown
        /// </summary>
        public bool EditTextPopup
        {
            get => editTextPopup; set
            {
                editTextPopup = value;
                this.RaisePropertyChanged(() => EditTextPopup);
            }
        }
        /// <summary>
        /// Popup Title
        /// </summary>
        public string PopupTitle
        {
            get => popupTitle; set
            {
                popupTitle = value;
                this.RaisePropertyChanged(() => PopupTitle);
            }
        }
        /// <summary>
        /// Indicates whether description is editable
        /// </summary>
        public bool IsDescriptionEditable
        {
            get => isDescriptionEditable; set
            {
                isDescriptionEditable = value;
                this.RaisePropertyChanged(() => IsDescriptionEditable);
            }
        }
        /// <summary>
        /// True on the materials-required path and false on the selector path. MaterialNotePopup
        /// combines it with IsEditable to decide whether the note can be changed.
        /// </summary>
        public bool IsMaterialNoteEditable
        {
            get { return _isMaterialNoteEditable; }
            set
            {
                _isMaterialNoteEditable = value;
                this.RaisePropertyChanged(() => IsMaterialNoteEditable);
            }
        }
        /// <summary>
        /// Popup long text
        /// </summary>
        public string PopupLongText
        {
            get => popupLongText; set
            {
                popupLongText = value;
                this.RaisePropertyChanged(() => PopupLongText);
            }
        }
        /// <summary>
        /// Path of the selected image
        /// </summary>
        public string SelectedImage
        {
            get => selectedImage; set
            {
                selectedImage = value;
                this.RaisePropertyChanged(() => SelectedImage);
            }
        }
        /// <summary>
        /// List of attachments
        /// </summary>
        public ObservableCollection<Attachment> Attachments
        {
            get => attachments; set
            {
                attachments = value;
                var automationIndex = 0;
                // Numbers the new attachments 0, 1, 2 and so on in list order before notifying, so
                // UI automation can address each one. A null collection is stored without
                // numbering.
                attachments?.ForEach(x => x.AutomationIndex = automationIndex++);
                this.RaisePropertyChanged(() => Attachments);
            }
        }
        /// <summary>
        /// Selected attachment
        /// </summary>
        public Attachment SelectedAttachment
        {
            get => selectedAttachment;
            set
            {
                selectedAttachment = value;
                this.RaisePropertyChanged(() => SelectedAttachment);
            }
        }
        /// <summary>
        /// Parent folder
        /// </summary>
        public string ParentFolder
        {
            get => parentFolder;
            set
            {
                parentFolder = value;
                this.RaisePropertyChanged(() => ParentFolder);
            }
        }
        /// <summary>
        /// Category path
        /// </summary>
        public string CategoryPath
        {
            get => categoryPath;
            set
            {
                categoryPath = value;
                this.RaisePropertyChanged(() => CategoryPath);
            }
        }
        /// <summary>
        /// Gets or sets WorkTicketMaterialsRequired 
        /// </summary>
        public MaterialsRequired WorkTicketMaterialsRequired
        {
            get { return workTicketMaterialsRequired; }
            set
            {
                workTicketMaterialsRequired = value;
                this.RaisePropertyChanged(() => WorkTicketMaterialsRequired);
            }
        }

        /// <summary>
        /// Indicates whether material inventory is shown
        /// </summary>
        public bool IsMaterialInventoryShow
        {
            get => isMaterialInventoryShow;
            set
            {
                isMaterialInventoryShow = value;
                this.RaisePropertyChanged(() => IsMaterialInventoryShow);
            }
        }

        /// <summary>
        /// Gets or sets PreferredSuplier 
        /// </summary>
        public string PreferredSuplier
        {
            get { return preferredSuplier; }
            set
            {
                preferredSuplier = value;
                this.RaisePropertyChanged(() => PreferredSuplier);
            }
        }
        /// <summary>
        /// Gets or sets PreferredSuplierItem 
        /// </summary>
        public string PreferredSuplierItem
        {
            get { return preferredSuplierItem; }
            set
            {
                preferredSuplierItem = value;
                this.RaisePropertyChanged(() => PreferredSuplierItem);
            }
        }

        /// <summary>
        /// Gets or sets whether the link popup is open
        /// </summary>
        public bool LinkOpenPopUp
        {
            get => linkOpenPopUp;
            set
            {
                linkOpenPopUp = value;
                this.RaisePropertyChanged(() => LinkOpenPopUp);
            }
        }

        /// <summary>
        /// Gets or sets the list of WorkTicket Items to display in the popup
        /// </summary>
        public ObservableCollection<WorkTicketItem> WorkTicketItems
        {
            get => workTicketItems;
            set
            {
                workTicketItems = value;
                this.RaisePropertyChanged(() => WorkTicketItems);
            }
        }

        /// <summary>
        /// Gets or sets the RadPopup Height
        /// </summary>
        public int RadPopUpHeight
        {
            get => radPopUpHeight;
            set
            {
                // The assigned value is overwritten by MaterialRequiredItemsHeight + 100. For
                // example, a list height of 540 always gives a popup height of 640.
                radPopUpHeight = value = (MaterialRequiredItemsHeight + 100);
                this.RaisePropertyChanged(() => RadPopUpHeight);
            }
        }

        /// <summary>
        /// Gets and sets the Link To Parent list height
        /// </summary>
        public int MaterialRequiredItemsHeight
        {
            get => materialRequiredItemsHeight;
            set
            {
                materialRequiredItemsHeight = value;
                // Keeps the popup 100 units taller than its list. Both properties are raised so
                // the bound popup and list resize together.
                RadPopUpHeight = materialRequiredItemsHeight + 100;
                this.RaisePropertyChanged(() => MaterialRequiredItemsHeight);
                this.RaisePropertyChanged(() => RadPopUpHeight);
            }
        }
        /// <summary>
        /// Gets or sets the Link popup Title
        /// </summary>
        public string LinkPopupTitle
        {
            get => linkPopupTitle;
            set
            {
                linkPopupTitle = value;
                this.RaisePropertyChanged(() => LinkPopupTitle);
            }
        }

        /// <summary>
        /// Gets or sets whether the None link option is selected
        /// </summary>
        public bool IsLinkNoneSelected
        {
            get => isLinkNoneSelected;
            set
            {
                isLinkNoneSelected = value;
                this.RaisePropertyChanged(() => IsLinkNoneSelected);
            }
        }

        /// <summary>
        /// Gets or sets the Whether it is a Link To Parent Line popup
        /// </summary>
        public bool OpenLinkToParentLine
        {
            get => openLinkToParentLine;
            set
            {
                openLinkToParentLine = value;
                this.RaisePropertyChanged(() => OpenLinkToParentLine);
            }
        }

        /// <summary>
        /// True while the link popup is in parent-item mode. ShowLinkToParentItemPopup sets it and
        /// clears OpenLinkToParentLine, and ShowLinkToParentLinePopup does the reverse.
        /// </summary>
        public bool OpenLinkToParentItem
        {
            get => openLinkToParentItem;
            set
            {
                openLinkToParentItem = value;
                this.RaisePropertyChanged(() => OpenLinkToParentItem);
            }
        }

        /// <summary>
        /// Gets or sets the Whether it is a Synced Locations popup
        /// </summary>
        public bool OpenSyncedLocationsPopup
        {
            get => openSyncedLocationsPopup;
            set
            {
                openSyncedLocationsPopup = value;
                this.RaisePropertyChanged(() => OpenSyncedLocationsPopup);
            }
        }

        /// <summary>
        /// Gets or sets the RadPopup Height for Synced Locations popup
        /// </summary>
        public int SyncRadPopUpHeight
        {
            get => syncRadPopUpHeight;
            set
            {
                syncRadPopUpHeight = value;
                this.RaisePropertyChanged(() => SyncRadPopUpHeight);
            }
        }
        /// <summary>
        /// Gets or sets the Default popup title
        /// </summary>
        public string DefaultInventoryDetails
        {
            get => defaultInventoryDetails;
            set
            {
                defaultInventoryDetails = value;
                this.RaisePropertyChanged(() => DefaultInventoryDetails);
            }
        }

        /// <summary>
        /// Gets or sets the Show Delete button
        /// </summary>
        public bool ShowDeleteButton
        {
            get => showDeleteButton;
            set
            {
                showDeleteButton = value;
                this.RaisePropertyChanged(() => ShowDeleteButton);
            }
        }

        /// <summary>
        /// Gets or sets the Show Overlay popup
        /// </summary>
        public bool ShowMatItemPopup
        {
            get => showPopup; set
            {
                showPopup = value;
                this.RaisePropertyChanged(() => ShowMatItemPopup);
            }
        }

        /// <summary>
        /// Gets or sets whether the show can not be deleted popup is visible
        /// </summary>
        public bool ShowNotDeletePopup
        {
            get => showNotDeletePopup; set
            {
                showNotDeletePopup = value;
                this.RaisePropertyChanged(() => ShowNotDeletePopup);
            }
        }

        /// <summary>
        /// Gets or sets the delete popup title
        /// </summary>
        public string DeleteTitle
        {
            get => title; set
            {
                title = value;
                this.RaisePropertyChanged(() => DeleteTitle);
            }
        }

        /// <summary>
        /// Gets or sets the cancel button title
        /// </summary>
        public string CancelTitle
        {
            get => cancelTitle; set
            {
                cancelTitle = value;
                this.RaisePropertyChanged(() => CancelTitle);
            }
        }

        /// <summary>
        /// Gets or sets the delete message
        /// </summary>
        public string DeleteMessage
        {
            get => message; set
            {
                message = value;
                this.RaisePropertyChanged(() => DeleteMessage);
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="MaterialRequiredItemViewModel"/> class
        /// </summary>
        public MaterialRequiredItemViewModel()
        {
            // Resolved once per instance. SelectFullImage resolves it again if RemoveDownloader
            // has cleared it.
            downloader = DependencyService.Get<IDownloader>();
        }

        /// <summary>
        /// This method will initialize the view model
        /// </summary>
        /// <param name="navigationData">Navigation Data</param>
        public async override Task Initialize(object navigationData)
        {
            // Clears the tap guards, so a page instance that is initialized again does not start
            // with a blocked tap.
            syncedLocationTaps = 0;
            navigateImageToFullImageTap = 0;
            // Shown by default; it is turned off below only when no material line could be built.
            IsMaterialInventoryShow = true;
            // The materials-required tuple carries an existing work ticket line and the work order
            // mode.
            if (navigationData is Tuple<MaterialItem, MaterialsRequired, ObservableCollection<WorkTicketItem>, WorkOrderMode, bool, bool>)
            {
                SelectedMaterialRequiredTuple = (Tuple<MaterialItem, MaterialsRequired, ObservableCollection<WorkTicketItem>, WorkOrderMode, bool, bool>)navigationData;
                // Item5 is the scanner flag and Item6 decides whether the issue field is shown.
                // The selector path never sets ShowIssue.
                IsNavigateFromScanner = SelectedMaterialRequiredTuple.Item5;
                ShowIssue = SelectedMaterialRequiredTuple.Item6;
                WorkTicketItems = SelectedMaterialRequiredTuple.Item3;
                // The page edits the line returned by Utility.GetMaterialsRequired, while Item2
                // itself is kept in the stored tuple as the baseline for IsPageDirty and for
                // discarding changes.
                WorkTicketMaterialsRequired = Utility.GetMaterialsRequired(SelectedMaterialRequiredTuple.Item2);
                // Only WorkOrderMode.Edit makes the line editable. The description additionally
                // needs IsDescriptionEditAllowed on the incoming line.
                IsEditable = SelectedMaterialRequiredTuple.Item4 == WorkOrderMode.Edit;
                IsDescriptionEditable = SelectedMaterialRequiredTuple.Item2.IsDescriptionEditAllowed && SelectedMaterialRequiredTuple.Item4 == WorkOrderMode.Edit;
                IsMaterialNoteEditable = true;
                ShowDeleteButton = true;
                // Returns the parent folder and the category path for the price book item. The
                // result is awaited before any later step reads it.
                var categoryData = await Utility.GetCategoryData(SelectedMaterialRequiredTuple.Item1.PriceBookItemId);
                ParentFolder = categoryData.Item1;
                CategoryPath = categoryData.Item2;
                PreferredSuplier = SelectedMaterialRequiredTuple?.Item1?.PreferredSuplier;
                PreferredSuplierItem = SelectedMaterialRequiredTuple?.Item1?.PreferredSuplierItem;
            }
            else if (navigationData is Tuple<MaterialItem, bool, bool>)//Navigated page data
            {
                IsNavigateFromMaterialSelector = true;
                SelectedMaterialSelectorTuple = (Tuple<MaterialItem, bool, bool>)navigationData;
                IsNavigateFromScanner = SelectedMaterialSelectorTuple.Item2;
                // Builds the required-material line from the picked item. A null result is handled
                // after both branches.
                WorkTicketMaterialsRequired = Utility.GetMaterialRequiredItem(SelectedMaterialSelectorTuple.Item1);//MaterialRequired selected tuple
                IsEditable = true;
                IsDescriptionEditable = false;
                IsMaterialNoteEditable = false;
                ShowDeleteButton = false;
                var categoryData = await Utility.GetCategoryData(SelectedMaterialSelectorTuple.Item1.PriceBookItemId);
                ParentFolder = categoryData.Item1;
                CategoryPath = categoryData.Item2;
                PreferredSuplier = SelectedMaterialSelectorTuple?.Item1?.PreferredSuplier;
                PreferredSuplierItem = SelectedMaterialSelectorTuple?.Item1?.PreferredSuplierItem;
            }
            // Tab caption made of the resource text followed by the selected location's name in
            // parentheses.
            DefaultInventoryDetails = $"{AppResources.InventoryDetails} ({ConfigurationService.UserInfo.SelectedLocation.Name})";
            // Without a line, inventory and attachments cannot be loaded, so the page hides the
            // inventory tab, shows item details and stops here.
            if (WorkTicketMaterialsRequired is null)
            {
                IsMaterialInventoryShow = false;
                ChangeTab(1);
                return;
            }
            // Gives each stock row an automation index and an alternating background. Index 0 gets
            // WhiteColor, index 1 gets MenuBackgroundColor, index 2 gets WhiteColor again, and so
            // on.
            if (WorkTicketMaterialsRequired?.LocationStockInfo?.Count > 0)
            {
                Color bgColor1 = (Color)Xamarin.Forms.Application.Current.Resources["MenuBackgroundColor"];
                Color bgColor2 = (Color)Xamarin.Forms.Application.Current.Resources["WhiteColor"];
                int automationIndex = 0;
                for (int i = 0; i < WorkTicketMaterialsRequired.LocationStockInfo?.Count; i++)
                {
                    WorkTicketMaterialsRequired.LocationStockInfo[i].AutomationIndex = automationIndex++;
                    if (i % 2 == 0)
                        WorkTicketMaterialsRequired.LocationStockInfo[i].BGColor = bgColor2;
                    else
                        WorkTicketMaterialsRequired.LocationStockInfo[i].BGColor = bgColor1;
                }
            }
            // Attachments are looked up by the item id parsed as a Guid. The boolean result of the
            // parse is not checked.
            Guid.TryParse(Convert.ToString(WorkTicketMaterialsRequired.ItemId), out Guid priceBookItemId);
            var attachments = await Utility.GetAttachments(priceBookItemId);

            // When the item has no stored attachments, its ImageUrl is added as a single
            // attachment so the gallery still has an image to show.
            if (attachments?.Count <= 0)//Adding default image 
            {
                attachments.Add(new Attachment { AttachmentPath = WorkTicketMaterialsRequired.ImageUrl });
            }

            //Reordering attachments to have selected document first
            Attachments = Utility.ReOrderAttachment(attachments, Convert.ToString(WorkTicketMaterialsRequired.OriginalImageFilePath));
            // After reordering, the first attachment is the initial selection. Its path feeds the
            // large image and its IsSelected flag highlights it in the list.
            SelectedAttachment = Attachments?.FirstOrDefault();
            if (SelectedAttachment is not null)
            {
                SelectedImage = SelectedAttachment.AttachmentPath;
                SelectedAttachment.IsSelected = true;
            }
            // Details is the default tab on the normal path as well.
            ChangeTab(1);
        }

        #region Commands
        /// <summary>
        /// Gets back command
        /// </summary>
        public ICommand BackCommand => new Xamarin.Forms.Command(async () => await BackToHomePressed());

        /// <summary>
        /// Gets done command
        /// </summary>
        public ICommand DoneCommand => new Xamarin.Forms.Command(async () => await DoneClicked());

        /// <summary>
        /// Gets ItemDetailsCommand command
        /// </summary>
        public ICommand ItemDetailsCommand => new Xamarin.Forms.Command(() => ChangeTab(1));

        /// <summary>
        /// Gets AdvanceInventoryCommand command
        /// </summary>
        public ICommand AdvanceInventoryCommand => new Xamarin.Forms.Command(() => ChangeTab(2));

        /// <summary>
        /// Gets DescriptionEditCommand command
        /// </summary>
        public ICommand DescriptionEditCommand => new Xamarin.Forms.Command(() => DescriptionPopup());

        /// <summary>
        /// Gets MaterialNoteEditCommand command
        /// </summary>
        public ICommand MaterialNoteEditCommand => new Xamarin.Forms.Command(() => MaterialNotePopup());

        /// <summary>
        /// Gets SelectImageCommand command
        /// </summary>
        public ICommand SelectImageCommand => new Xamarin.Forms.Command<Attachment>(
            (Attachment attachment) => SelectImage(attachment));

        /// <summary>
        /// Gets SelectFullImageCommand command
        /// </summary>
        public ICommand SelectFullImageCommand => new Xamarin.Forms.Command<string>(async (ImagePath) => await SelectFullImage(ImagePath));

        /// <summary>
        /// Gets LinkToParentLineCommand command
        /// </summary>
        public ICommand LinkToParentLineCommand => new Xamarin.Forms.Command<MaterialsRequired>((item) => ShowLinkToParentLinePopup(item));

        /// <summary>
        /// Gets LinkToParentItemCommand command
        /// </summary>
        public ICommand LinkToParentItemCommand => new Xamarin.Forms.Command<MaterialsRequired>((item) => ShowLinkToParentItemPopup(item));

        /// <summary>
        /// Gets ApplyLinkToParentLineCommand command
        /// </summary>
        public ICommand ApplyLinkToParentLineCommand => new Xamarin.Forms.Command(() => ApplyLinkToParentLine());

        /// <summary>
        /// Gets LinkNoneOptionCommand command
        /// </summary>
        public ICommand LinkNoneOptionCommand => new Xamarin.Forms.Command(() => UnLinkWithParent());

        /// <summary>
        /// Gets RadPopUpItemSelectionCommand command
        /// </summary>
        public ICommand RadPopUpItemSelectionCommand => new Xamarin.Forms.Command<WorkTicketItem>((item) => SelectLinkToParentLine(item));

        /// <summary>
        /// Gets CancelCommand command
        /// </summary>
        public ICommand CancelCommand => new Xamarin.Forms.Command(() => CancelDeletePopup());

        /// <summary>
        /// Gets DeleteCommand command
        /// </summary>
        public ICommand DeleteCommand => new Xamarin.Forms.Command<object>(async (materialItem) => await Delete(materialItem));

        /// <summary>
        /// Gets DeleteItemCommand command
        /// </summary>
        public ICommand DeleteItemCommand => new Xamarin.Forms.Command<MaterialsRequired>((item) => DeleteItem(item));

        /// <summary>
        /// Gets SyncedLocationTapped command
        /// </summary>
        public ICommand SyncedLocationTapped => new Xamarin.Forms.Command(() => SyncedLocationOpenPopup());

        /// <summary>
        /// Gets ApplySyncedLocationCommand command
        /// </summary>
        public ICommand ApplySyncedLocationCommand => new Xamarin.Forms.Command(() => ApplySyncedLocationSelect());

        /// <summary>
        /// Gets SelectedLocationCommand command
        /// </summary>
        public ICommand SelectedLocationCommand => new Xamarin.Forms.Command<StockingLocation>
           ((stockingLocation) => SyncedLocationSelected(stockingLocation));
        #endregion

        #region Private Methods
        /// <summary>
        /// Used to Open synced locations popup
        /// </summary>
        private void SyncedLocationOpenPopup()
        {
            // Only the first tap enters; the counter is reset at the end of this method.
            if (syncedLocationTaps == 0)
                syncedLocationTaps++;
            else
                return;
            LoggerService.ACTrackEvent(MATERIAL_REQUIRED_ITEM, "Open synced location popup");
            // The popup opens only when the line is editable and the item has stock at other
            // locations, so a count of zero never reaches the height formulas.
            if (IsEditable && WorkTicketMaterialsRequired.OtherLocationStockInfo.Count > 0)
            {
                WorkTicketMaterialsRequired.OtherLocationStockInfo.ForEach(obj =>
                {
                    // Removes the " (Default)" suffix from names that contain "Default" before
                    // display, and marks the row matching the line's current LocationID as
                    // selected.
                    if (obj.Name.Contains("Default"))
                    {
                        obj.Name = obj.Name.Replace(" (Default)", string.Empty);
                    }
                    obj.IsSelected = obj.LocationId == WorkTicketMaterialsRequired.LocationID;
                });
                // Toggles the popup, so a second open request closes it.
                OpenSyncedLocationsPopup = !OpenSyncedLocationsPopup;
                // Height grows with the number of locations. One location gives 230 × 1 + 40 =
                // 270.
                if (WorkTicketMaterialsRequired.OtherLocationStockInfo?.Count == 1)
                {
                    // increasing height based on number of locations
                    SyncRadPopUpHeight = 230 * WorkTicketMaterialsRequired.OtherLocationStockInfo.Count + 40;
                }
                else if (WorkTicketMaterialsRequired.OtherLocationStockInfo?.Count > 1 && WorkTicketMaterialsRequired.OtherLocationStockInfo?.Count <= 2)
                {
                    // Two locations give 150 × 2 + 40 = 340.
                    SyncRadPopUpHeight = 150 * WorkTicketMaterialsRequired.OtherLocationStockInfo.Count + 40;
                }
                else
                {
                    // Three locations give 120 × 3 + 40 = 400, four give 520, and five or more are
                    // capped at 640.
                    SyncRadPopUpHeight = WorkTicketMaterialsRequired.OtherLocationStockInfo?.Count < 5 ? 120 * WorkTicketMaterialsRequired.OtherLocationStockInfo.Count + 40 : 640;
                }
            }
            // Re-enables the next tap.
            syncedLocationTaps = 0;
        }

        /// <summary>
        /// Method used to Apply synced locations
        /// </summary>
        private async void ApplySyncedLocationSelect()
        {
            LoggerService.ACTrackEvent(MATERIAL_REQUIRED_ITEM, "Apply synced location");
            // Closes the popup first, then reads current inventory for the item so that the UOM
            // can be taken from the chosen location.
            OpenSyncedLocationsPopup = false;
            var locationStocks = await DataManager.Instance.WorkTicketService.GetWorkTicketMaterialItemInventory(WorkTicketMaterialsRequired.ItemId);
            // The selection comes from SyncedLocationSelected. If nothing is selected, the line is
            // left unchanged.
            var selectedLocation = WorkTicketMaterialsRequired.OtherLocationStockInfo.FirstOrDefault(x => x.IsSelected == true);
            if (selectedLocation is not null)
            {
                // A location is accepted only if it has bins assigned or its type is "Free Issue".
                // Otherwise the alert below names the location and item number.
                if (selectedLocation.AreBinAssigned || selectedLocation.LocationType == "Free Issue")//if bins are assigned or no
                {
                    WorkTicketMaterialsRequired.LocationID = selectedLocation.LocationId;
                    // Prefers the stored LocationStock record for the name and mnemonic, and falls
                    // back to the values shown in the popup when no record matches.
                    LocationStock locationStock = await DataManager.Instance.LocationStockService.Get(x => x.LocationId == selectedLocation.LocationId);
                    // Looked up after LocationID is updated, so it matches the new location's
                    // inventory entry.
                    var currentModel = locationStocks?.FirstOrDefault(x => x.LocationId == WorkTicketMaterialsRequired.LocationID);
                    if (locationStock is not null)
                    {
                        WorkTicketMaterialsRequired.Location = locationStock.Name;
                        WorkTicketMaterialsRequired.LocationMnemonic = locationStock.Mnemonic;
                    }
                    else
                    {
                        WorkTicketMaterialsRequired.Location = selectedLocation.Name;
                        WorkTicketMaterialsRequired.LocationMnemonic = selectedLocation.Mnemonic;
                    }
                    // UOM code, id and name come from the inventory entry for the new location.
                    // They become null when no entry matches.
                    WorkTicketMaterialsRequired.UOMCode = currentModel?.UOM?.Code;
                    WorkTicketMaterialsRequired.UOMID = currentModel?.UOM?.ID;
                    WorkTicketMaterialsRequired.UOMName = currentModel?.UOM?.Name;
                }
                else
                {
                    await DialogService?.ShowAlertAsync(string.Format(AppResources.NotAssignedBinFromService, selectedLocation.Name, WorkTicketMaterialsRequired.ItemNo), "", AppResources.OkButtonTitle);
                }
            }
        }


        /// <summary>
        /// Setting a location as selected from synced location popup
        /// </summary>
        /// <param name="location">Picked location</param>
        public void SyncedLocationSelected(StockingLocation location)
        {
            LoggerService.ACTrackEvent(MATERIAL_REQUIRED_ITEM, "Synced location selected");
            // Keeps exactly the rows with the tapped LocationId selected, which makes the list act
            // like a radio group.
            WorkTicketMaterialsRequired.OtherLocationStockInfo.ForEach(obj =>
            {
                obj.IsSelected = obj.LocationId == location.LocationId;
            });
        }

        /// <summary>
        /// Used for navigate back to previous page
        /// </summary>
        /// <returns>Task</returns>
        public async Task BackToHomePressed()
        {
            // Only the first tap proceeds until backTaps is reset at the end.
            if (backTaps == 0)
                backTaps++;
            else
                return;
            LoggerService.ACTrackEvent(MATERIAL_REQUIRED_ITEM, "Back");
            // Clearing the downloader makes any pending document download return without opening
            // the file after leaving.
            RemoveDownloader();
            // A read-only page has nothing to lose, so it pops straight back to the page it came
            // from without asking.
            if (!IsEditable)
            {
                //Navigate back to appropriate view model.
                if (IsNavigateFromMaterialSelector)
                {
                    await NavigationService.NavigateToPopAsync<SubCategorySelectorViewModel>();
                }
                else
                {
                    await NavigationService.NavigateToPopAsync<MaterialsRequiredViewModel>();
                }
            }
            else
            {
                // An editable page goes through the unsaved-changes check before popping.
                await BackToHomePage();
            }
            // Reached only after the awaited navigation completes, so repeated taps during
            // navigation are ignored.
            backTaps = 0;
        }

        /// <summary>
        /// For Routing back to the previous page
        /// </summary>
        private async Task BackToHomePage()
        {
            // Defaults to leaving. The user is asked only when IsPageDirty reports a change, and
            // answering No keeps the page open.
            bool isPopPageCont = true;
            if (IsPageDirty())
            {
                isPopPageCont = await DialogService.ShowOptionsAlertAsync(AppResources.CancelWarning, "", AppResources.Yes, AppResources.No);
            }
            if (isPopPageCont)
            {
                //Navigate back to appropriate view model.
                if (IsNavigateFromMaterialSelector)
                {
                    // When coming back from a scan, the "BarcodeScanner" message is sent before
                    // popping to the selector.
                    if (this.IsNavigateFromScanner)
                    {
                        MessagingCenter.Send(this, "BarcodeScanner");
                    }
                    await NavigationService.NavigateToPopAsync<SubCategorySelectorViewModel>();
                }
                else
                {
                    // Puts the untouched Item2 back into the property, so the page hands back the
                    // original line instead of the edited copy.
                    WorkTicketMaterialsRequired = SelectedMaterialRequiredTuple.Item2;//To  discard current changes
                    await NavigationService.NavigateToPopAsync<MaterialsRequiredViewModel>();
                }
            }
        }

        /// <summary>
        /// Check whether page has been modified
        /// </summary>
        /// <returns>bool</returns>
        private bool IsPageDirty()
        {
            bool isPageDirty = false;
            // On the selector path only the quantity can differ from the incoming item.
            if (IsNavigateFromMaterialSelector)
            {
                // Compares against the item's Quantity, or against ReqQuantityTemp when the page
                // came from a scan. For example, ReqQuantityTemp 1 with Required 3 counts as
                // dirty.
                decimal quantity = SelectedMaterialSelectorTuple.Item1.Quantity;
                if (IsNavigateFromScanner)
                {
                    quantity = SelectedMaterialSelectorTuple.Item1.ReqQuantityTemp;
                }
                if (quantity != WorkTicketMaterialsRequired.Required)
                    isPageDirty = true;
            }
            else
            {
                // A location change counts as dirty at once. Otherwise the first differing field
                // among Required, Issue, ParentItemNo, Description and Note marks the page dirty.
                if (SelectedMaterialRequiredTuple.Item2.Location != WorkTicketMaterialsRequired.Location)
                    return true;
                if (SelectedMaterialRequiredTuple.Item2.Required != WorkTicketMaterialsRequired.Required)
                    isPageDirty = true;
                else if (SelectedMaterialRequiredTuple.Item2.Issue != WorkTicketMaterialsRequired.Issue)
                    isPageDirty = true;
                else if (SelectedMaterialRequiredTuple.Item2.ParentItemNo != WorkTicketMaterialsRequired.ParentItemNo)
                    isPageDirty = true;
                else if (SelectedMaterialRequiredTuple.Item2.Description != WorkTicketMaterialsRequired.Description)
                    isPageDirty = true;
                else if (SelectedMaterialRequiredTuple.Item2.Note != WorkTicketMaterialsRequired.Note)
                    isPageDirty = true;
            }
            return isPageDirty;
        }

        /// <summary>
        /// For Done method for routing back to the previous page
        /// </summary>
        /// <returns>Task</returns>
        public async Task DoneClicked()
        {
            // Only the first tap proceeds until doneTaps is reset at the end.
            if (doneTaps == 0)
                doneTaps++;
            else
                return;
            LoggerService.ACTrackEvent(MATERIAL_REQUIRED_ITEM, "Done");
            // Stops a pending download callback from opening a file after the page is left.
            RemoveDownloader();
            //Navigate back to appropriate view model.
            if (IsNavigateFromMaterialSelector)
            {
                if (SelectedMaterialSelectorTuple.Item1 is not null)
                {
                    // Writes the edited required quantity back into the picked item, which is the
                    // object that the messages below carry.
                    SelectedMaterialSelectorTuple.Item1.Quantity = WorkTicketMaterialsRequired.Required;
                }
                if (IsNavigateFromScanner)
                {
                    // Item3 of the selector tuple chooses between the "ScannedItem" and
                    // "MaterialSearchScannedItem" messages.
                    if (SelectedMaterialSelectorTuple.Item3)//to know it is navigated from barcode scanning of eq id or serial no, id 'true' navigated from eq id
                    {
                        MessagingCenter.Send(this, "ScannedItem", SelectedMaterialSelectorTuple.Item1);
                    }
                    else
                    {
                        MessagingCenter.Send(this, "MaterialSearchScannedItem", SelectedMaterialSelectorTuple.Item1);
                    }
                }
                await NavigationService.NavigateToPopAsync<SubCategorySelectorViewModel>();
            }
            else
            {
                // Hands the edited line to the materials-required page through MessagingCenter
                // before popping back to it.
                MessagingCenter.Send(this, "MaterialItemDetail", WorkTicketMaterialsRequired);
                await NavigationService.NavigateToPopAsync<MaterialsRequiredViewModel>();
            }
            doneTaps = 0;
        }

        /// <summary>
        /// Change the selected tab
        /// </summary>
        /// <param name="activeTab">1 or 2 for Service Item detail and Advanced Inventory</param>
        private void ChangeTab(int activeTab)
        {
            // 1 shows item details and 2 shows advanced inventory. Any other value hides both tabs
            // and gives both buttons the unselected style.
            SelectedTab(activeTab);
        }

        /// <summary>
        /// Apply the required styles based on the selected tab
        /// </summary>
        /// <param name="activeTab">1 or 2 for Service Item detail and Advanced Inventory</param>
        private void SelectedTab(int activeTab)
        {
            // Both styles are read from application resources on each call, so those resource keys
            // must exist or the cast fails.
            var selectedStyle = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["SelectedTabButtonStyle"];
            var unselectedStyle = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["UnselectedTabButtonStyle"];
            var getStyle = new Func<bool, Style>(active => active == true ? selectedStyle : unselectedStyle);
            // Example: activeTab 2 hides details, shows inventory, and gives only the inventory
            // button the selected style.
            ShowItemDetails = activeTab == 1;
            ItemDetailStyle = getStyle(activeTab == 1);
            ShowAdvanceInventory = (activeTab == 2);
            AdvanceInventoryStyle = getStyle(activeTab == 2);
        }

        /// <summary>
        /// Open popup for description
        /// </summary>
        public void DescriptionPopup()
        {
            // The shared text popup is editable only when the description may be edited and the
            // page is in edit mode.
            IsPopupEditable = IsDescriptionEditable && IsEditable;
            EditTextPopup = true;
            PopupTitle = AppResources.DescriptionStaticLabel;
            PopupLongText = WorkTicketMaterialsRequired.Description;
        }

        /// <summary>
        /// Open popup for material note
        /// </summary>
        public void MaterialNotePopup()
        {
            // Uses the same shared popup as DescriptionPopup; only the note flag, title and text
            // differ.
            IsPopupEditable = IsMaterialNoteEditable && IsEditable;
            EditTextPopup = true;
            PopupTitle = AppResources.MaterialNoteTitle;
            PopupLongText = WorkTicketMaterialsRequired.Note;
        }

        /// <summary>
        /// To select particular image among attachments.
        /// </summary>
        /// <param name="attachment">Selected attachment</param>
        public void SelectImage(Attachment attachment)
        {
            LoggerService.ACTrackEvent(MATERIAL_REQUIRED_ITEM, "Select Image");
            //to un highlight previous selection, if any
            var previousAttachment = Attachments?.Where(x => x.IsSelected);
            // Clears the currently highlighted attachment first, so at most one attachment is
            // marked selected.
            var previousSelectedAttachment = previousAttachment?.FirstOrDefault();
            if (previousSelectedAttachment is not null)
                previousSelectedAttachment.IsSelected = false;

            // The tapped attachment becomes selected and its path drives the large image.
            attachment.IsSelected = true; //to selected newly selected attachment
            SelectedImage = attachment.AttachmentPath;
            SelectedAttachment = attachment;
        }

        /// <summary>
        /// On Tap of any icon
        /// </summary>
        public void RemoveDownloader()
        {
            // A null downloader tells Downloader_OnFileDownloaded that the page has been left, and
            // makes SelectFullImage resolve a new downloader on its next use.
            downloader = null;
        }

        /// <summary>
        /// Used to Select the attachment, on selection the attachment will be navigated to full screen
        /// </summary>
        /// <param name="ImagePath">Attachment selected from list</param>
        /// <returns>Task</returns>
        public async Task SelectFullImage(string ImagePath)
        {
            // Busy is shown before the tap guard is checked.
            IsBusy = true;

            LoggerService.ACTrackEvent(MATERIAL_REQUIRED_ITEM, "Select Full Image");
            // Only the first tap proceeds. The guard is reset at the end of this method or, for
            // Android documents, by the download callback.
            if (navigateImageToFullImageTap == 0)
                navigateImageToFullImageTap++;
            else
                return;
            if (!string.IsNullOrEmpty(ImagePath))
            {
                try
                {
                    // Images open in the image viewer. Documents are downloaded and opened on
                    // Android, or shown in the same viewer on other platforms.
                    if (!SelectedAttachment.IsDocument)
                    {
                        // Position of the selected attachment among image attachments only, so the
                        // viewer can start on it while documents are skipped.
                        var currentModel = Attachments.Where(x => !x.IsDocument).IndexOf(SelectedAttachment);
                        var socailDetailsModel = Tuple.Create(ImagePath, WorkTicketMaterialsRequired.ItemNo, Attachments, currentModel);
                        await NavigationService.NavigateToAsync<ImageWebViewModel>(socailDetailsModel, false);
                    }
                    else
                    {
                        // Documents are opened from their original file path rather than the
                        // preview path that was tapped.
                        ImagePath = SelectedAttachment.OriginalImageFilePath;
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            // The saved file keeps the base name of the path and the extension of
                            // the attachment name. For example, path ".../abc.tmp" with name
                            // "Manual.pdf" gives "abc.pdf".
                            var fileName = Path.GetFileNameWithoutExtension(ImagePath);
                            var extension = Path.GetExtension(SelectedAttachment.Name);
                            var file = $"{fileName}{extension}";
                            // The handler is added for each download and removed again in the
                            // callback, so it handles one download at a time.
                            downloader ??= DependencyService.Get<IDownloader>();
                            downloader.OnFileDownloaded += Downloader_OnFileDownloaded;
                            downloader.DownloadFile(ImagePath, file);
                            // Returns without clearing the guard or busy state, because the
                            // download finishes later and Downloader_OnFileDownloaded resets both.
                            return;
                        }
                        else
                        {
                            //Open Document for iOS.
                            var socailDetailsModel = Tuple.Create(ImagePath, WorkTicketMaterialsRequired.ItemNo);
                            await NavigationService.NavigateToAsync<ImageWebViewModel>(socailDetailsModel, false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and tracked, and then the guard and busy state are still
                    // reset below.
                    LoggerService.Info($"(ServiceItemDetailViewModel)Exception while loading full screen image -> {ex.StackTrace}");
                    LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "MaterialRequiredItemViewModel >> SelectFullImage" } });
                }
            }
            // Re-enables full-image taps and hides the busy indicator for every path that does not
            // wait for a download.
            navigateImageToFullImageTap = 0;
            IsBusy = false;
        }

        /// <summary>
        /// On file downloaded from web service via interface.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">DownloadEventArgs object</param>
        private async void Downloader_OnFileDownloaded(object sender, DownloadEventArgs e)
        {
            // Resets the busy state and tap guard left set by the Android branch of
            // SelectFullImage.
            IsBusy = false;
            navigateImageToFullImageTap = 0;
            // A null downloader means Back or Done already ran, so the file is not opened and no
            // alert is shown.
            if (downloader is null)
            {
                return;
            }
            // Opens the saved file with the platform file utility, or shows an error alert when
            // saving failed.
            if (e.FileSaved)
            {
                DependencyService.Get<IFileUtility>().OpenDocument(e?.FilePath);
            }
            else
            {
                await DialogService.ShowAlertAsync("", "Error while saving the file", "Close");
            }
            // Detaches the handler so the next download subscribes afresh.
            downloader.OnFileDownloaded -= Downloader_OnFileDownloaded;
        }

        /// <summary>
        /// Open Link to parent line popup
        /// </summary>
        private void ShowLinkToParentLinePopup(MaterialsRequired materialsRequired)
        {
            LoggerService.ACTrackEvent(MATERIAL_REQUIRED_ITEM, "Show link to parent line popup");
            LinkPopupTitle = AppResources.LinkToParentLine;
            // Loads the current links into the popup before it is shown in parent-line mode.
            HighLightSelectedLink(materialsRequired);
            OpenLinkToParentLine = true;
            OpenLinkToParentItem = false;
            // List height is 50 per item plus 40, up to 14 items. For example, 10 items give 540
            // (popup 640), and more than 14 items, or a null list, give 600 (popup 700).
            MaterialRequiredItemsHeight = WorkTicketItems?.Count <= 14 ? 50 * WorkTicketItems.Count + 40 : 600;
        }

        /// <summary>
        /// Open Link to parent item popup
        /// </summary>
        private void ShowLinkToParentItemPopup(MaterialsRequired materialsRequired)
        {
            LoggerService.ACTrackEvent(MATERIAL_REQUIRED_ITEM, "Show link to parent item popup");
            LinkPopupTitle = AppResources.LinkToParentItem;
            HighLightSelectedLink(materialsRequired);
            OpenLinkToParentLine = false;
            OpenLinkToParentItem = true;
            // Same height rule as the parent-line popup.
            MaterialRequiredItemsHeight = WorkTicketItems?.Count <= 14 ? 50 * WorkTicketItems.Count + 40 : 600;
        }

        /// <summary>
        /// Highlighted Link is reffered as either Link to parent line or Link to parent item
        /// </summary>
        /// <param name="materialsRequired"></param>
        private void HighLightSelectedLink(MaterialsRequired materialsRequired)
        {
            LinkOpenPopUp = true;
            // The line passed by the command becomes the page's working line, so
            // ApplyLinkToParentLine writes to it.
            WorkTicketMaterialsRequired = materialsRequired;
            // With no line or no parent id, "None" is preselected and no work ticket item is
            // highlighted.
            if (materialsRequired is null || materialsRequired.ParentPriceBookItemID is null)
            {
                IsLinkNoneSelected = true;
                WorkTicketItems?.ForEach(obj =>
                {
                    obj.IsLinkToParentSelected = false;
                });
            }
            else
            {
                IsLinkNoneSelected = false;
                WorkTicketItems?.ForEach(obj =>
                {
                    // Highlights the work ticket item whose ID equals the line's
                    // ParentPriceBookItemID.
                    obj.IsLinkToParentSelected = obj.ID == materialsRequired?.ParentPriceBookItemID;
                });
            }
        }

        /// <summary>
        /// UnLink with Parent Line
        /// </summary>
        private void UnLinkWithParent()
        {
            LoggerService.ACTrackEvent(MATERIAL_REQUIRED_ITEM, "Unlink with parent");
            // Selecting "None" clears every radio button, so ApplyLinkToParentLine takes the
            // unlink branch.
            IsLinkNoneSelected = true;
            WorkTicketItems?.ForEach(obj =>
            {
                obj.IsRadioButtonSelected = false;
            });
        }

        /// <summary>
        /// Select links
        /// </summary>
        /// <param name="parentLineNo"></param>
        public void SelectLinkToParentLine(WorkTicketItem parentLineNo)
        {
            LoggerService.ACTrackEvent(MATERIAL_REQUIRED_ITEM, "Select link to parent line");
            IsLinkNoneSelected = false;
            // Clears all radio buttons before setting the tapped one, so only one parent line can
            // be chosen.
            WorkTicketItems.ForEach(obj =>
            {
                obj.IsRadioButtonSelected = false;
            });
            parentLineNo.IsRadioButtonSelected = true;
        }

        /// <summary>
        /// Linking materials to Parent Line, can be seen in the service ticket when workorder is shared with customer, Parent line refers to Service line
        /// </summary>
        private async void ApplyLinkToParentLine()
        {
            // Set inside the loop below, so the alert is shown once after all items have been
            // checked.
            bool IsServiceItemNegative = false;
            LoggerService.ACTrackEvent(MATERIAL_REQUIRED_ITEM, "Apply link to parent line");
            LinkOpenPopUp = false;
            // With a parent chosen, the radio-selected work ticket item supplies the parent
            // fields.
            if (!IsLinkNoneSelected)
            {
                WorkTicketItems?.ForEach(obj =>
                {
                    if (obj.IsRadioButtonSelected)
                    {
                        obj.IsRadioButtonSelected = true;
                        if (WorkTicketMaterialsRequired is not null)
                        {
                            // A service line with negative quantity is not linked; the line keeps
                            // its previous parent.
                            if (obj.Quantity < 0)
                            {
                                IsServiceItemNegative = true;
                            }
                            else
                            {
                                WorkTicketMaterialsRequired.ParentItemNo = obj.ItemNumber;
                                // The line counter is padded to two digits, so 3 becomes "03".
                                WorkTicketMaterialsRequired.ParentLineCounter = $"{obj.LineCounter:D2}";
                                WorkTicketMaterialsRequired.ParentDescription = obj.Description;
                                WorkTicketMaterialsRequired.ParentPriceBookItemID = obj.ID;
                            }
                        }
                    }
                });
                // Shown after the popup has already closed.
                if (IsServiceItemNegative)
                {
                    await DialogService?.ShowAlertAsync(AppResources.MaterialNotLinkedNegativeAmount, "", AppResources.OkButtonTitle);
                }
            }
            else
            {
                // With "None" applied, all highlights are cleared and every parent field on the
                // working line is set to null.
                WorkTicketItems?.ForEach(obj =>
                {
                    obj.IsLinkToParentSelected = false;
                });
                if (WorkTicketMaterialsRequired is not null)
                {
                    WorkTicketMaterialsRequired.ParentItemNo = null;
                    WorkTicketMaterialsRequired.ParentLineCounter = null;
                    WorkTicketMaterialsRequired.ParentDescription = null;
                    WorkTicketMaterialsRequired.ParentPriceBookItemID = null;
                }
            }
        }

        /// <summary>
        /// To close delete pop up when user click's cancel to delete.
        /// </summary>
        public void CancelDeletePopup()
        {
            LoggerService.ACTrackEvent(MATERIAL_REQUIRED_ITEM, "Cancel Delete Item");
            // Hides the delete overlay without changing the line.
            ShowMatItemPopup = false;
        }

        /// <summary>
        /// To Delete the material item
        /// </summary>
        /// <param name="itemToDelete">Material item to delete</param>
        public async Task Delete(object itemToDelete)
        {
            LoggerService.ACTrackEvent(MATERIAL_REQUIRED_ITEM, "Delete Item");
            ShowMatItemPopup = false;
            IsBusy = true;
            // Sends the working line to the materials-required page and pops back to it. The busy
            // state covers the navigation.
            MessagingCenter.Send(this, "DeleteMateriaItem", WorkTicketMaterialsRequired);
            await NavigationService.NavigateToPopAsync<MaterialsRequiredViewModel>();
            IsBusy = false;
        }

        /// <summary>
        /// Open delete pop up to delete a material item
        /// </summary>
        /// <param name="materialsRequired">Work ticket material individual</param>
        private void DeleteItem(MaterialsRequired materialsRequired)
        {
            LoggerService.ACTrackEvent(MATERIAL_REQUIRED_ITEM, "Open Delete Item Popup");
            // Hides the keyboard before the overlay opens.
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            // Any issued quantity blocks deletion, positive or negative. For example, Issue −2
            // gives |−2| = 2 > 0, so the cannot-delete form with an OK button is shown.
            if (Math.Abs(materialsRequired.Issue) > 0 || materialsRequired.IssuedQty > 0)
            {
                ShowNotDeletePopup = true;
                DeleteMessage = string.Format(AppResources.DeleteMaterialItem, materialsRequired?.ItemNo);
                DeleteTitle = AppResources.CannotDeleteTitle;
                CancelTitle = AppResources.OkButtonTitle;
            }
            else
            {
                // Lines with nothing issued get the confirm form with a Cancel button.
                ShowNotDeletePopup = false;
                DeleteMessage = string.Format(AppResources.ConfirmItemDelete, materialsRequired.ItemNo);
                DeleteTitle = AppResources.DeleteItemTitle;
                CancelTitle = AppResources.CancelNavTitle;
            }
            // The overlay opens in either case, and ShowNotDeletePopup decides which form it
            // takes.
            ShowMatItemPopup = true;
        }
        #endregion
    }
}
