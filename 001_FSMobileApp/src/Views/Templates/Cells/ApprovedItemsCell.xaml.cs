/*
 * Renders one approved work-ticket item as a row and lets the user pick its work status from a
 * popup of three radio options. InitializeComponent builds the whole view tree in code, and then
 * the constructor fills ApprovedRadioList, which the popup's radio stack shows through
 * RadioItemTemplate. The dot button runs OpenPopUpCommand, which stores the row's item, matches
 * the radio selection to its WorkStatusName and toggles IsOpenPopup, the flag that the popup's
 * IsOpen is bound to. A tapped radio runs CheckedWorkStatusPopup, which may ask for confirmation,
 * writes the chosen status and its IDs onto the stored item, sends a message and then runs
 * OpenPopUpCommand again to toggle the popup shut.
 */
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
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using Telerik.XamarinForms.Primitives;
using Xamarin.Essentials;
using System.Collections.Generic;

namespace FSMobileApp.Views.Templates.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApprovedItemsCell : ContentView
    {
        /// <summary>
        /// The item whose popup was opened last. It is set only in OpenWorkStatusPopup, and
        /// CheckedWorkStatusPopup writes the chosen status onto it.
        /// </summary>
        private WorkTicketItem workTicketItem;
        private ObservableCollection<RadioStaticList> approvedRadioList = new ObservableCollection<RadioStaticList>();
        /// <summary>
        /// The popup's radio stack binds to this property by name, so raising the change lets a
        /// replaced collection be shown again.
        /// </summary>
        public ObservableCollection<RadioStaticList> ApprovedRadioList
        {
            get => approvedRadioList;
            set
            {
                approvedRadioList = value;
                OnPropertyChanged(nameof(ApprovedRadioList));
            }
        }

        public ApprovedItemsCell()
        {
            InitializeComponent();
            // The items are added after InitializeComponent has run. Each Add makes the bound
            // radio stack load one template, and by then the name "ApprovedCell" and the
            // parentValues that the template looks up are already in place. AutomationIndex 0, 1
            // and 2 become the suffixes of the radio automation IDs.
            ApprovedRadioList.Add(new RadioStaticList { Title = AppResources.CompletedCheckBoxTitle, IsSelected = false, AutomationIndex = 0 });
            ApprovedRadioList.Add(new RadioStaticList { Title = AppResources.PartsNeededCheckBoxTitle, IsSelected = false, AutomationIndex = 1 });
            ApprovedRadioList.Add(new RadioStaticList { Title = AppResources.RescheduleCheckBoxTitle, IsSelected = false,AutomationIndex = 2 });

            GridInnerLayout.Children.Remove(stackList);

            // On these two platforms the counter and status labels are moved down by one unit.
            if (Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.UWP || Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.macOS)
            {
                LabelCounter.Margin = new Thickness(0, 1, 0, 0);
                WorkStatus.Margin = new Thickness(0, 1, 0, 0);
            }
        }

        /// <summary>
        /// The dot button binds its CommandParameter to ".", so Item is the row's binding context.
        /// A new Command is built on each read.
        /// </summary>
        public ICommand OpenPopUpCommand => new Command<WorkTicketItem>((Item) =>
        {
            OpenWorkStatusPopup(Item);
        });

        /// <summary>
        /// The note icon's tap gesture binds to this property, with the row's binding context as
        /// its parameter.
        /// </summary>
        public static readonly BindableProperty OpenNoteCommandProperty =
            BindableProperty.Create(propertyName: "OpenNoteCommand",
                returnType: typeof(ICommand),
                declaringType: typeof(ApprovedItemsCell));

        public ICommand OpenNoteCommand
        {
            get => (ICommand)GetValue(OpenNoteCommandProperty);
            set => SetValue(OpenNoteCommandProperty, value);
        }

        /// <summary>
        /// This property has no default value, so it starts as false, and OpenWorkStatusPopup does
        /// nothing until it is set to true.
        /// </summary>
        public static readonly BindableProperty EditableProperty =
            BindableProperty.Create(propertyName: "Editable",
                returnType: typeof(bool),
                declaringType: typeof(ApprovedItemsCell));

        public bool Editable
        {
            get => (bool)GetValue(EditableProperty);
            set => SetValue(EditableProperty, value);
        }

        /// <summary>
        /// Defaults to true. The callback below resizes column 7 and shows or hides its container.
        /// A value that is not a bool is ignored.
        /// </summary>
        public static readonly BindableProperty StatusActionVisibleProperty =
            BindableProperty.Create("StatusActionVisible", typeof(bool), typeof(ApprovedItemsCell), defaultValue: true, BindingMode.TwoWay, propertyChanged: (bindable, oldVal, newVal) =>
            {
                if (newVal is bool isActionVisible)
                {
                    // A zero column width frees that space for the other columns, and hiding the
                    // container keeps its content from drawing. True gives both back.
                    if (isActionVisible == false)
                    {
                        (bindable as ApprovedItemsCell).StatusActionGridColumn.Width = 0;
                        (bindable as ApprovedItemsCell).StatusActionContainer.IsVisible = false;
                    }
                    else
                    {
                        (bindable as ApprovedItemsCell).StatusActionGridColumn.Width = 40;
                        (bindable as ApprovedItemsCell).StatusActionContainer.IsVisible = true;
                    }
                }

            });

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

        /// <summary>
        /// Each radio's tap area binds to this command through the name "ApprovedCell", passing its
        /// own RadioStaticList.
        /// </summary>
        public ICommand CheckboxToggleCommand => new Command<RadioStaticList>(async (RadioStaticList item) =>
        {
            await CheckedWorkStatusPopup(item);
        });

      /// <summary>
      /// Items of type ServiceAgreement never open the popup. The item is stored before IsOpenPopup
      /// is toggled, so a later radio tap knows which item to update.
      /// </summary>
      public void OpenWorkStatusPopup(WorkTicketItem item)
        {
            if (Editable){
                if(item == null) return;
                if (item.ItemType == WorkTicketItemType.ServiceAgreement) return;
                workTicketItem = item;
                ApprovedRadioList?.ForEach(obj =>
                {
                    // Exactly one option is selected when the item's WorkStatusName equals one of
                    // the three titles, and none is selected when it matches no title.
                    obj.IsSelected = (obj.Title == item?.WorkStatusName);
                });
                item.IsOpenPopup = !item.IsOpenPopup;
            }
           
        }
      /// <summary>
      /// Makes the popup's inner grid as wide as the row that was given to this cell.
      /// </summary>
      protected override void OnSizeAllocated(double width, double height)
      {
          base.OnSizeAllocated(width, height);
          GridInnerLayout.WidthRequest = width;
      }
      /// <summary>
      /// Each tap toggles the tapped option and clears all the others, so at most one option stays
      /// selected. Tapping the option that is already selected therefore clears it and takes the
      /// else branch below.
      /// </summary>
      public async Task CheckedWorkStatusPopup(RadioStaticList item)
        {
            if (item != null) item.IsSelected = !item.IsSelected;

            ApprovedRadioList.ForEach(obj =>
            {
                if (obj.Title != item.Title)
                    obj.IsSelected = false;
            });

            // The material check runs only when the tapped title is exactly "Completed".
            if (item.Title == "Completed")
            {
                IConfigurationService configuration = ViewModelLocator.Resolve<IConfigurationService>();
                var workItemData = await DataManager.Instance.TicketMaterialItemService.GetAllWithChildren(t => t.TicketID == configuration.WorkOrder.TicketID, 1);
                if (workItemData?.Count > 0)
                {
                    // This looks for a material line under this item that still has an outstanding
                    // quantity. For example, Required 3 and Issue 1 leave 2, which is above zero,
                    // so the warning shows. Required 2 and Issue 2 leave 0, which does not.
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
                        // On cancel, the earlier selection is brought back from the item's
                        // WorkStatusName. The method then returns before OpenPopUpCommand runs, so
                        // the popup stays open.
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

            // The WorkStatus label is bound two-way to WorkStatusName, so setting its Text also
            // pushes the title to the bound item. The status code and work-status ID are then
            // looked up from that text, and StatusID is refreshed each time.
            if (item != null && item.IsSelected)
            {
                WorkStatus.Text = item?.Title;
                if (!string.IsNullOrEmpty(WorkStatus.Text))
                {
                    workTicketItem.WorkStatusCode = ConstantVariables.GetStatus(WorkStatus.Text);
                    workTicketItem.WorkStatusID = await DataManager.Instance.TicketItemService.GetWorkStatusId(WorkStatus.Text);
                }
                workTicketItem.StatusID = await DataManager.Instance.TicketItemService.GetStatusId();
                MessagingCenter.Send<ApprovedItemsCell, Boolean>(this, "ApprovedItemWorkStatusChanged", true);
            }
            else
            {
                // With nothing selected, the label goes back to the item's stored WorkStatusName.
                WorkStatus.Text = workTicketItem?.WorkStatusName;
                workTicketItem.WorkStatusCode = workTicketItem?.WorkStatusCode;
                workTicketItem.WorkStatusID = workTicketItem?.WorkStatusID;
                workTicketItem.StatusID = workTicketItem?.StatusID;
            }
            // This toggles IsOpenPopup back, which shuts the popup, and matches the radio
            // selection to the WorkStatusName that may have just changed. When Editable is false
            // it does nothing.
            OpenPopUpCommand?.Execute(workTicketItem);
        }

        /// <summary>
        /// These fields are handles that are assigned at the end of InitializeComponent. The
        /// constructor, the StatusActionVisible callback, OnSizeAllocated and
        /// CheckedWorkStatusPopup use them to reach the built views.
        /// </summary>
        private ApprovedItemsCell ApprovedCell;
        private ColumnDefinition StatusActionGridColumn;
        private Label LabelCounter;
        private Label WorkStatus;
        private StackLayout StatusActionContainer;
        private RadPopup statusPopup;
        private Grid GridInnerLayout;
        private StackLayout stackList;

        /// <summary>
        /// Local Resources are searched first, so the styles that InitializeComponent adds earlier
        /// can be used later in the same method. Other keys fall back to the application-level
        /// indexer.
        /// </summary>
        private object GetStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Styles are put into Resources before any view uses them. The root grid has rows of 1, 70
        /// and 1 for the top line, the item and the bottom line. The item grid has eight columns,
        /// and the last one is kept as StatusActionGridColumn. The popup's IsOpen binds to
        /// IsOpenPopup. The radio stack binds to ApprovedRadioList through RadioItemTemplate, whose
        /// parentValues are set before the template is attached. The cell registers itself as
        /// "ApprovedCell" so that the template can find it.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary();

            var expanderLabelStyle = new Style(typeof(Label));
            expanderLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = GetStaticResource("MidMediumSize") });
            expanderLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = GetStaticResource("BlackColor") });
            expanderLabelStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Start });
            Resources.Add("ExpanderLabelStyle", expanderLabelStyle);

            var lineStyle = new Style(typeof(BoxView));
            lineStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(-15, 0) });
            lineStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = GetStaticResource("SkyBlueColor") });
            Resources.Add("LineStyle", lineStyle);

            var iconStyle = new Style(typeof(Label));
            iconStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = GetStaticResource("BigSize") });
            iconStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = GetStaticResource("BlueColor") });
            iconStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = GetStaticResource("MaterialIcon") });
            iconStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            iconStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
            iconStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            Resources.Add("IconStyle", iconStyle);

            BackgroundColor = (Color)GetStaticResource("WhiteColor");

            var rootGrid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = 1 });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = 70 });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = 1 });

            var topLine = new BoxView();
            Grid.SetRow(topLine, 0);
            topLine.Style = (Style)GetStaticResource("LineStyle");
            rootGrid.Children.Add(topLine);

            var itemGrid = new Grid { ColumnSpacing = 10, Padding = new Thickness(0, 5, 0, 5) };
            Grid.SetRow(itemGrid, 1);
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5.7, GridUnitType.Star) });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.8, GridUnitType.Star) });
            var statusActionGridColumn = new ColumnDefinition { Width = 40 };
            itemGrid.ColumnDefinitions.Add(statusActionGridColumn);

            // Line counter
            var counterBorder = new RadBorder
            {
                BorderColor = (Color)GetStaticResource("LightGrayColor"),
                HeightRequest = 15,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 4, 0, 0),
                Padding = new Thickness(2, 0)
            };
            Grid.SetColumn(counterBorder, 0);
            counterBorder.SetValue(RadBorder.BorderThicknessProperty, new Thickness(0, 1, 1, 1));
            counterBorder.SetValue(RadBorder.CornerRadiusProperty, new Thickness(2));

            var labelCounter = new Label
            {
                FontSize = 8,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            labelCounter.SetBinding(AutomationIdProperty, new Binding("LineCounter", stringFormat: "ApprovedItemsCell_LineCounter_{0}"));
            labelCounter.SetBinding(Label.TextProperty, new Binding("LineCounter", BindingMode.TwoWay, stringFormat: "{0:D2}"));
            counterBorder.Content = labelCounter;
            itemGrid.Children.Add(counterBorder);

            // Thumbnail
            var thumbnailImage = new CachedImage
            {
                BackgroundColor = Color.Transparent,
                Aspect = Aspect.AspectFit,
                HeightRequest = 60,
                CacheType = CacheType.All
            };
            thumbnailImage.SetBinding(AutomationIdProperty, new Binding("LineCounter", stringFormat: "ApprovedItemsCell_ThumbnailImage_{0}"));
            Grid.SetColumn(thumbnailImage, 1);
            thumbnailImage.SetBinding(CachedImage.SourceProperty, new Binding("ThumbnailImagePathUrl", converter: (IValueConverter)GetStaticResource("ImageFileToImageSourceConverter")));
            itemGrid.Children.Add(thumbnailImage);

            // Item number and description
            var descriptionStack = new StackLayout
            {
                Padding = new Thickness(0),
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(descriptionStack, 2);

            var itemNumberLabel = new Label();
            itemNumberLabel.SetBinding(AutomationIdProperty, new Binding("LineCounter", stringFormat: "ApprovedItemsCell_ItemNumber_{0}"));
            Grid.SetColumn(itemNumberLabel, 1);
            itemNumberLabel.SetBinding(Label.TextProperty, new Binding("ItemNumber"));
            itemNumberLabel.FontSize = (double)GetStaticResource("MidMediumSize");
            itemNumberLabel.Style = (Style)GetStaticResource("ExpanderLabelStyle");
            itemNumberLabel.TextColor = (Color)GetStaticResource("BlueColor");
            itemNumberLabel.LineBreakMode = LineBreakMode.TailTruncation;
            itemNumberLabel.VerticalTextAlignment = TextAlignment.Center;
            descriptionStack.Children.Add(itemNumberLabel);

            var descriptionLabel = new Label();
            descriptionLabel.SetBinding(AutomationIdProperty, new Binding("LineCounter", stringFormat: "ApprovedItemsCell_Description_{0}"));
            Grid.SetColumn(descriptionLabel, 1);
            descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
            descriptionLabel.FontSize = (double)GetStaticResource("MediumSize");
            descriptionLabel.Style = (Style)GetStaticResource("ExpanderLabelStyle");
            descriptionLabel.TextColor = (Color)GetStaticResource("GrayTextColor");
            descriptionLabel.MaxLines = 2;
            descriptionLabel.LineBreakMode = LineBreakMode.TailTruncation;
            descriptionLabel.VerticalTextAlignment = TextAlignment.Center;
            descriptionStack.Children.Add(descriptionLabel);
            itemGrid.Children.Add(descriptionStack);

            // Prices
            var priceStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 5
            };
            Grid.SetColumn(priceStack, 3);

            var totalPriceLabel = new Label();
            totalPriceLabel.SetBinding(AutomationIdProperty, new Binding("LineCounter", stringFormat: "ApprovedItemsCell_TotalPrice_{0}"));
            totalPriceLabel.SetBinding(Label.TextProperty, new Binding("TotalPrice", stringFormat: "{0:C}"));
            totalPriceLabel.Style = (Style)GetStaticResource("ExpanderLabelStyle");
            totalPriceLabel.FontSize = (double)GetStaticResource("LargerSize");
            totalPriceLabel.HorizontalTextAlignment = TextAlignment.Center;

            var agreementPriceTrigger = new MultiTrigger(typeof(Label));
            agreementPriceTrigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding("IsPriceChanged"),
                Value = "False"
            });
            agreementPriceTrigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding("AgreementPrice", converter: (IValueConverter)GetStaticResource("HasValueConverter")),
                Value = "true"
            });
            agreementPriceTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = GetStaticResource("GreenColor") });
            totalPriceLabel.Triggers.Add(agreementPriceTrigger);
            priceStack.Children.Add(totalPriceLabel);

            var subTotalLabel = new Label();
            subTotalLabel.SetBinding(AutomationIdProperty, new Binding("LineCounter", stringFormat: "ApprovedItemsCell_SubTotalAmount_{0}"));
            subTotalLabel.SetBinding(Label.TextProperty, new Binding("SubTotalAmount"));
            subTotalLabel.FontSize = (double)GetStaticResource("LittleSize");
            subTotalLabel.TextColor = (Color)GetStaticResource("GrayTextColor");
            subTotalLabel.HorizontalTextAlignment = TextAlignment.Center;
            priceStack.Children.Add(subTotalLabel);
            itemGrid.Children.Add(priceStack);

            // Note icon
            var noteIcon = new Label();
            noteIcon.SetBinding(AutomationIdProperty, new Binding("LineCounter", stringFormat: "ApprovedItemsCell_NoteIcon_{0}"));
            Grid.SetColumn(noteIcon, 4);
            noteIcon.Text = MaterialIcon.Note;
            noteIcon.Style = (Style)GetStaticResource("IconStyle");
            noteIcon.HeightRequest = 40;
            noteIcon.IsVisible = false;
            noteIcon.WidthRequest = 40;
            noteIcon.VerticalOptions = LayoutOptions.Center;

            var noteVisibleTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("NoteVisible"),
                Value = "True"
            };
            noteVisibleTrigger.Setters.Add(new Setter { Property = IsVisibleProperty, Value = true });
            noteIcon.Triggers.Add(noteVisibleTrigger);

            var noteTap = new TapGestureRecognizer();
            noteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("OpenNoteCommand", source: this));
            noteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            noteIcon.GestureRecognizers.Add(noteTap);
            itemGrid.Children.Add(noteIcon);

            // Estimate icon
            var estimateIcon = new Label();
            estimateIcon.SetBinding(AutomationIdProperty, new Binding("LineCounter", stringFormat: "WorkOrderItemsCell_OpenNoteIcon_{0}"));
            Grid.SetColumn(estimateIcon, 5);
            estimateIcon.Text = MaterialIcon.Duplicate;
            estimateIcon.Style = (Style)GetStaticResource("IconStyle");
            estimateIcon.HeightRequest = 40;
            estimateIcon.WidthRequest = 40;
            estimateIcon.VerticalOptions = LayoutOptions.Center;
            estimateIcon.SetBinding(IsVisibleProperty, new Binding("IsEstimate"));
            itemGrid.Children.Add(estimateIcon);

            // Work status
            var workStatus = new Label();
            workStatus.SetBinding(AutomationIdProperty, new Binding("LineCounter", stringFormat: "ApprovedItemsCell_WorkStatusName_{0}"));
            Grid.SetColumn(workStatus, 6);
            workStatus.SetBinding(Label.TextProperty, new Binding("WorkStatusName", BindingMode.TwoWay));
            workStatus.Style = (Style)GetStaticResource("ExpanderLabelStyle");
            workStatus.VerticalTextAlignment = TextAlignment.Center;
            workStatus.HorizontalTextAlignment = TextAlignment.Center;
            itemGrid.Children.Add(workStatus);

            // Status action
            var statusActionContainer = new StackLayout
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0, 0, -25, 0),
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(statusActionContainer, 7);

            var dotGrid = new Grid
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            dotGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var dotBox = new BoxView();
            Grid.SetRow(dotBox, 0);
            dotBox.BackgroundColor = (Color)GetStaticResource("LightGrayColor");
            dotBox.Style = (Style)GetStaticResource("DotBoxStyle");
            dotBox.Margin = new Thickness(0);
            dotGrid.Children.Add(dotBox);

            var dotButton = new Button();
            dotButton.SetBinding(AutomationIdProperty, new Binding("LineCounter", stringFormat: "ApprovedItemsCell_DotButton_{0}"));
            dotButton.Text = MaterialIcon.Dots;
            dotButton.Style = (Style)GetStaticResource("DotButtonStyle");
            Grid.SetRow(dotButton, 0);
            dotButton.SetBinding(Button.CommandProperty, new Binding("OpenPopUpCommand", source: this));
            dotButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            dotButton.Visual = VisualMarker.Default;

            var popup = new RadPopup();
            popup.SetValue(PopupBase.IsModalProperty, false);
            popup.SetValue(PopupBase.AnimationDurationProperty, 100);
            popup.SetValue(PopupBase.OutsideBackgroundColorProperty, Color.FromHex("#30000000"));
            popup.SetValue(PopupBase.PlacementProperty, PlacementMode.Left);
            popup.SetBinding(PopupBase.IsOpenProperty, new Binding("IsOpenPopup"));

            var popupBorder = new RadBorder
            {
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(5),
                Margin = new Thickness(0, -5, 0, 0)
            };
            popupBorder.SetValue(RadBorder.CornerRadiusProperty, new Thickness(8));

            var gridInnerLayout = new Grid { BackgroundColor = Color.Transparent };

            var popupFrame = new Frame
            {
                HasShadow = true,
                Padding = new Thickness(5),
                VerticalOptions = LayoutOptions.Center,
                Visual = VisualMarker.Material,
                HorizontalOptions = LayoutOptions.End
            };

            var popupGrid = new Grid
            {
                BackgroundColor = Color.White,
                RowSpacing = 0,
                ColumnSpacing = 20
            };
            popupGrid.RowDefinitions.Add(new RowDefinition { Height = 55 });

            var popupBackground = new BoxView { BackgroundColor = Color.Transparent };
            Grid.SetRow(popupBackground, 0);
            popupGrid.Children.Add(popupBackground);

            var radioStack = new StackLayout();
            AutomationProperties.SetIsInAccessibleTree(radioStack, true);
            Grid.SetRow(radioStack, 0);
            radioStack.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("ApprovedRadioList", source: this));
            radioStack.Orientation = StackOrientation.Horizontal;
            radioStack.VerticalOptions = LayoutOptions.CenterAndExpand;
            var radioTemplateLoader = new RadioItemTemplate { root = this };
            var radioTemplate = new DataTemplate(radioTemplateLoader.LoadDataTemplate);
            radioTemplateLoader.parentValues = new object[] { radioTemplate, this };
            BindableLayout.SetItemTemplate(radioStack, radioTemplate);
            popupGrid.Children.Add(radioStack);

            popupFrame.Content = popupGrid;
            gridInnerLayout.Children.Add(popupFrame);
            popupBorder.Content = gridInnerLayout;
            popup.SetValue(PopupBase.ContentProperty, popupBorder);
            dotButton.SetValue(RadPopup.PopupProperty, popup);
            dotGrid.Children.Add(dotButton);
            statusActionContainer.Children.Add(dotGrid);
            itemGrid.Children.Add(statusActionContainer);
            rootGrid.Children.Add(itemGrid);

            var bottomLine = new BoxView();
            Grid.SetRow(bottomLine, 2);
            bottomLine.Style = (Style)GetStaticResource("LineStyle");
            rootGrid.Children.Add(bottomLine);

            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("ApprovedCell", this);

            ApprovedCell = this;
            StatusActionGridColumn = statusActionGridColumn;
            LabelCounter = labelCounter;
            WorkStatus = workStatus;
            StatusActionContainer = statusActionContainer;
            statusPopup = popup;
            GridInnerLayout = gridInnerLayout;
            stackList = radioStack;

            Content = rootGrid;
        }

    private sealed partial class RadioItemTemplate {
        /// <summary>
        /// parentValues holds the DataTemplate and this cell, which are searched after the direct
        /// parents for resources and names.
        /// </summary>
        internal object[] parentValues;
        internal ApprovedItemsCell root;
      /// <summary>
      /// Each option is a two-row grid: the radio icon, which turns blue and shows the checked
      /// glyph while IsSelected is true, and the title below it. A transparent BoxView covers both
      /// rows, so a tap anywhere on the option runs the cell's CheckboxToggleCommand.
      /// </summary>
      internal object LoadDataTemplate () {
        var layout = new Grid {
          Padding = new Thickness (5d, 0d),
          RowSpacing = 5d,
          ColumnSpacing = 0d
        };
        layout.Triggers.Add (new DataTrigger (typeof (Grid)) { Binding = new Binding ("IsSelected"), Value = "True" });
        layout.Triggers.Add (new DataTrigger (typeof (Grid)) { Binding = new Binding ("IsSelected"), Value = "False" });
        layout.RowDefinitions.Add (new RowDefinition { Height = (GridLength) new GridLengthTypeConverter ().ConvertFromInvariantString ("30") });
        layout.RowDefinitions.Add (new RowDefinition { Height = (GridLength) new GridLengthTypeConverter ().ConvertFromInvariantString ("25") });

        var radioLabel = new Label ();
        radioLabel.SetBinding (Element.AutomationIdProperty, new Binding ("AutomationIndex", stringFormat: "ApprovedItemsCell_RadioIcon_{0}"));
        Grid.SetRow (radioLabel, 0);
        radioLabel.Style = (Style) FindResource ("MaterialIconLabelStyle", radioLabel, layout);
        radioLabel.Text = MaterialIcon.RadioUnChecked;
        radioLabel.TextColor = (Color) FindResource ("GrayColor", radioLabel, layout);
        radioLabel.VerticalTextAlignment = (TextAlignment) new TextAlignmentConverter ().ConvertFromInvariantString ("Center");
        radioLabel.HorizontalTextAlignment = (TextAlignment) new TextAlignmentConverter ().ConvertFromInvariantString ("Center");
        radioLabel.VerticalOptions = LayoutOptions.Center;
        radioLabel.HorizontalOptions = LayoutOptions.Center;
        var selectedTrigger = new DataTrigger (typeof (Label)) { Binding = new Binding ("IsSelected"), Value = "True" };
        selectedTrigger.Setters.Add (new Setter { Property = Label.TextColorProperty, Value = FindResource ("BlueColor", radioLabel, layout) });
        selectedTrigger.Setters.Add (new Setter { Property = Label.TextProperty, Value = MaterialIcon.RadioChecked });
        radioLabel.Triggers.Add (selectedTrigger);
        layout.Children.Add (radioLabel);

        var radioTitleLabel = new Label ();
        radioTitleLabel.SetBinding (Element.AutomationIdProperty, new Binding ("AutomationIndex", stringFormat: "ApprovedItemsCell_RadioTitle_{0}"));
        Grid.SetRow (radioTitleLabel, 1);
        radioTitleLabel.SetBinding (Label.TextProperty, new Binding ("Title"));
        radioTitleLabel.TextColor = Color.Black;
        radioTitleLabel.VerticalTextAlignment = (TextAlignment) new TextAlignmentConverter ().ConvertFromInvariantString ("Start");
        radioTitleLabel.Style = (Style) FindResource ("TabTextLabelStyle", radioTitleLabel, layout);
        layout.Children.Add (radioTitleLabel);

        var checkboxSection = new BoxView ();
        checkboxSection.SetBinding (Element.AutomationIdProperty, new Binding ("AutomationIndex", stringFormat: "ApprovedItemsCell_RadioCheckbox_{0}"));
        Grid.SetRow (checkboxSection, 0);
        Grid.SetRowSpan (checkboxSection, 2);
        checkboxSection.BackgroundColor = Color.Transparent;
        var tapClick = new TapGestureRecognizer ();
        tapClick.SetBinding (TapGestureRecognizer.CommandProperty, new Binding ("CheckboxToggleCommand", source: FindReference ("ApprovedCell")));
        tapClick.SetBinding (TapGestureRecognizer.CommandParameterProperty, new Binding ("."));
        tapClick.NumberOfTapsRequired = 1;
        checkboxSection.GestureRecognizers.Add (tapClick);
        layout.Children.Add (checkboxSection);

        return layout;
      }

      /// <summary>
      /// The direct parents are searched first, then parentValues, then the application resources.
      /// A missing key throws KeyNotFoundException.
      /// </summary>
      private object FindResource (string key, params object[] parents) {
        foreach (var parent in parents.Concat (parentValues ?? new object[0])) {
          if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue (key, out var value))
            return value;
        }
        if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue (key, out var applicationValue))
          return applicationValue;
        throw new KeyNotFoundException ($"StaticResource not found for key {key}");
      }

      /// <summary>
      /// Only parentValues entries that are Elements are searched. This works because
      /// InitializeComponent registered the cell under "ApprovedCell" before any item was added. A
      /// name that is not found throws KeyNotFoundException.
      /// </summary>
      private object FindReference (string name) {
        foreach (var parent in parentValues ?? new object[0]) {
          if (parent is Element element) {
            var found = element.FindByName<object> (name);
            if (found != null)
              return found;
          }
        }
        throw new KeyNotFoundException ($"Can not find the object referenced by `{name}`");
      }
    }
    }
}
