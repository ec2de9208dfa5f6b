/*
 * Renders one equipment row as a Xamarin.Forms layout built in code: manufacturer and model,
 * category, serial number, a link icon shown for previously linked items, and a dots button that
 * opens a Telerik popup of row actions. The dots button passes the row's Equipment to
 * OpenPopUpCommand. That command fills RowActionsRadioList according to Editable and toggles the
 * item's IsOpenPopup, which the popup's IsOpen is bound to. The popup lays out RowActionsRadioList
 * through CreateItemTemplate. A tap there runs SelectedActionCommand, and SelectedRowAction then
 * closes the popup and either navigates to AddEquipmentViewModel or runs the externally bound
 * ViewHistoryCommand.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

using FSMobileApp.Models.Ticket;
using FSMobileApp.Services.Configuration;
using FSMobileApp.Services.Navigation;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;

using Xamarin.Forms;
using FSMobileApp.Models;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace FSMobileApp.Views.Templates.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentCell : ContentView
    {
        /// <summary>
        /// Item whose popup was last opened by OpenRowActionPopup. SelectedRowAction closes that
        /// item's popup, so an action must only run after a popup has been opened through that
        /// method.
        /// </summary>
        private Equipment equipment;
        /// <summary>
        /// Re-entry guard for SelectedRowAction: 0 when idle, 1 while an action is running.
        /// </summary>
        private int rowActionTaps = 0;

        #region Bindable Properties

        /// <summary>
        /// Resolved once in the constructor and used for every navigation started from the action
        /// list.
        /// </summary>
        protected readonly INavigationService NavigationService;

        #endregion

        /// <summary>
        /// Items source of the popup's horizontal action strip. Replacing the collection raises a
        /// change notification, so the BindableLayout rebuilds its items.
        /// </summary>
        public ObservableCollection<RadioStaticList> RowActionsRadioList
        {
            get => rowActionsRadioList;
            set
            {
                rowActionsRadioList = value;
                OnPropertyChanged(nameof(RowActionsRadioList));
            }
        }

        private ObservableCollection<RadioStaticList> rowActionsRadioList = new ObservableCollection<RadioStaticList>();

        public EquipmentCell()
        {
            InitializeComponent();

            NavigationService = ViewModelLocator.Resolve<INavigationService>();
        }

        /// <summary>
        /// The getter returns a new Command on every read. The async lambda makes Execute return
        /// before the navigation finishes, so SelectedRowAction's own guard is what stops
        /// overlapping taps.
        /// </summary>
        public ICommand SelectedActionCommand => new Command<RadioStaticList>(async (RadioStaticList item) =>
         {
             await SelectedRowAction(item);
         });

        /// <summary>
        /// Bound to the dots button with the row's binding context as parameter, so Item is the
        /// Equipment shown in this row.
        /// </summary>
        public ICommand OpenPopUpCommand => new Command<Equipment>((Item) =>
        {
            OpenRowActionPopup(Item);
        });

        #region Bindable Propert Methods

        public ICommand ViewHistoryCommand
        {
            get => (ICommand)GetValue(ViewHistoryCommandProperty);
            set => SetValue(ViewHistoryCommandProperty, value);
        }

        public ICommand OpenNoteCommand
        {
            get => (ICommand)GetValue(OpenNoteCommandProperty);
            set => SetValue(OpenNoteCommandProperty, value);
        }

        public bool Editable
        {
            get => (bool)GetValue(EditableProperty);
            set => SetValue(EditableProperty, value);
        }

        public bool StatusActionVisible
        {
            get => (bool)GetValue(StatusActionVisibleProperty);
            set => SetValue(StatusActionVisibleProperty, value);
        }

        public double ChangeWidth
        {
            get => (double)GetValue(ChangeWidthProperty);
            set => SetValue(ChangeWidthProperty, value);
        }

        /// <summary>
        /// Builds the action list for the item and toggles its popup. When Editable is false the
        /// list is View equipment and View history; when true it is Edit, Duplicate and View
        /// history. IsSelected marks an action as tappable, so View history is usable only when
        /// IsPreviouslyLinked is true. AutomationIndex numbers the actions from 0. Tapping the dots
        /// button of an open row flips IsOpenPopup back to false and closes the popup.
        /// </summary>
        public void OpenRowActionPopup(Equipment item)
        {
            // A null item leaves the list and the popup unchanged.
            if (item == null)
            {
                return;
            }

            equipment = item;
            if (!Editable)
            {
                RowActionsRadioList = new ObservableCollection<RadioStaticList>()
                {
                    new RadioStaticList
                    {
                        Title = AppResources.ViewEquipment,
                        IsSelected = true,
                        Icon = MaterialIcon.Visibility,
                        AutomationIndex = 0
                    },
                    new RadioStaticList
                    {
                        Title = AppResources.ViewHistory,
                        IsSelected = item.IsPreviouslyLinked,
                        Icon = MaterialIcon.History,
                        AutomationIndex = 1
                    }
                };

            }
            else
            {
                RowActionsRadioList = new ObservableCollection<RadioStaticList>()
                {
                    new RadioStaticList
                    {
                        Title=AppResources.EditOption,
                        IsSelected = true,
                        Icon = MaterialIcon.Edit,
                        AutomationIndex = 0
                    },
                    new RadioStaticList
                    {
                        Title = AppResources.DuplicateOption,
                        IsSelected = true,
                        Icon = MaterialIcon.Duplicate,
                        AutomationIndex = 1
                    },
                    new RadioStaticList
                    {
                        Title = AppResources.ViewHistory,
                        IsSelected = item.IsPreviouslyLinked,
                        Icon = MaterialIcon.History,
                        AutomationIndex = 2
                    },
                };
            }
            

            item.IsOpenPopup = !item.IsOpenPopup;
        }

        /// <summary>
        /// Runs the tapped action. The branch is chosen by comparing Title with the localized
        /// resource strings, so titles must match the ones set in OpenRowActionPopup. Edit and View
        /// equipment navigate with the current work order, the row's Equipment and false. Duplicate
        /// sends true as the third tuple value. View history runs the bound ViewHistoryCommand
        /// instead of navigating.
        /// </summary>
        public async Task SelectedRowAction(RadioStaticList item)
        {
            // Example: a second tap while the first call is still awaiting navigation sees 1 and
            // returns. The counter goes back to 0 only at the end of the method.
            if (rowActionTaps == 0)
            {
                rowActionTaps++;
            }
            else
            {
                return;
            }

            // The popup is closed before any branch runs, even when no title matches.
            equipment.IsOpenPopup = false;
            IConfigurationService configService = ViewModelLocator.Resolve<IConfigurationService>();
            // Edit and Duplicate also require Editable, and View equipment requires it to be
            // false, matching the two lists OpenRowActionPopup builds. A title from the other mode
            // falls through and does nothing.
            if (item.Title == AppResources.EditOption && Editable)
            {
                await NavigationService?.NavigateToAsync<AddEquipmentViewModel>(new Tuple<WorkOrder, Equipment, bool>(configService?.WorkOrder, BindingContext as Equipment, false));
            }
            else if (item.Title == AppResources.DuplicateOption && Editable)
            {
                await NavigationService?.NavigateToAsync<AddEquipmentViewModel>(new Tuple<WorkOrder, Equipment, bool>(configService?.WorkOrder, BindingContext as Equipment, true));
            }
            else if (item.Title == AppResources.ViewHistory)
            {
                // The command is run only when the context is Equipment; otherwise the tap just
                // closes the popup.
                if (BindingContext is Equipment)
                {
                    this.ViewHistoryCommand?.Execute(BindingContext as Equipment);
                }
            }
            else if (item.Title == AppResources.ViewEquipment && !Editable)
            {
                await NavigationService?.NavigateToAsync<AddEquipmentViewModel>(new Tuple<WorkOrder, Equipment, bool>(configService?.WorkOrder, BindingContext as Equipment, false));
            }
           
            rowActionTaps = 0;
        }

        /// <summary>
        /// Gives the popup's inner grid the cell's allocated width each time the cell is laid out.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            GridInnerLayout.WidthRequest = width;
        }
        #endregion

        private EquipmentCell EquipmentsCell;
        private ColumnDefinition StatusActionGridColumn;
        private Label WorkStatus;
        private StackLayout StatusActionContainer;
        private RadPopup statusPopup;
        private Grid GridInnerLayout;
        private StackLayout stackList;

        /// <summary>
        /// Reads a key straight from the application resources, without walking the element tree as
        /// FindStaticResource does and without a null fallback.
        /// </summary>
        private static object AppResource(string key)
        {
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Builds the visual tree in code: a three-row grid with 1-unit lines around a 70-unit
        /// content row. That row has five columns holding the names, category, serial, link icon
        /// and the 40-unit action column. The dots button carries the RadPopup through
        /// RadPopup.PopupProperty. StatusActionGridColumn and StatusActionContainer are kept in
        /// fields for the StatusActionVisible handler, and GridInnerLayout for OnSizeAllocated.
        /// </summary>
        private void InitializeComponent()
        {
            EquipmentsCell = this;

            var expanderLabelStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = AppResource("MidMediumSize") },
                    new Setter { Property = Label.TextColorProperty, Value = AppResource("BlackColor") },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Start },
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold }
                }
            };

            var lineStyle = new Style(typeof(BoxView))
            {
                Setters =
                {
                    new Setter { Property = View.MarginProperty, Value = new Thickness(-15, 0) },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = AppResource("SkyBlueColor") }
                }
            };

            var iconStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = AppResource("BigSize") },
                    new Setter { Property = Label.TextColorProperty, Value = AppResource("BlueColor") },
                    new Setter { Property = Label.FontFamilyProperty, Value = AppResource("MaterialIcon") },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center }
                }
            };

            Resources = new ResourceDictionary();
            Resources.Add("ExpanderLabelStyle", expanderLabelStyle);
            Resources.Add("LineStyle", lineStyle);
            Resources.Add("IconStyle", iconStyle);

            BackgroundColor = (Color)AppResource("WhiteColor");

            var rootGrid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(70) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

            var topLine = new BoxView { Style = lineStyle };
            Grid.SetRow(topLine, 0);
            rootGrid.Children.Add(topLine);

            var contentGrid = new Grid
            {
                ColumnSpacing = 10,
                Padding = new Thickness(20, 5, 0, 5)
            };
            Grid.SetRow(contentGrid, 1);
            StatusActionGridColumn = new ColumnDefinition { Width = new GridLength(40) };
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            contentGrid.ColumnDefinitions.Add(StatusActionGridColumn);

            var nameStack = new StackLayout
            {
                Padding = new Thickness(0),
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(nameStack, 0);

            var manufacturerLabel = new Label
            {
                FontSize = (double)AppResource("MidMediumSize"),
                Style = expanderLabelStyle,
                TextColor = (Color)AppResource("GrayTextColor"),
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalTextAlignment = TextAlignment.Center
            };
            manufacturerLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "EC_Manufacturer_{0}"));
            manufacturerLabel.SetBinding(Label.TextProperty, new Binding("ManufacturerName"));
            nameStack.Children.Add(manufacturerLabel);

            var modelLabel = new Label
            {
                FontSize = (double)AppResource("MediumSize"),
                Style = expanderLabelStyle,
                TextColor = (Color)AppResource("BlueColor"),
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalTextAlignment = TextAlignment.Center
            };
            modelLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "EC_Model_{0}"));
            modelLabel.SetBinding(Label.TextProperty, new Binding("ModelNumber"));
            nameStack.Children.Add(modelLabel);

            contentGrid.Children.Add(nameStack);

            var categoryLabel = new Label
            {
                FontSize = (double)AppResource("MidMediumSize"),
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)AppResource("GrayTextColor"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
            categoryLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "EC_Category_{0}"));
            Grid.SetColumn(categoryLabel, 1);
            categoryLabel.SetBinding(Label.TextProperty, new Binding("EquipmentCategoryType"));
            contentGrid.Children.Add(categoryLabel);

            var serialLabel = new Label
            {
                Style = expanderLabelStyle,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 250,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalTextAlignment = TextAlignment.Center
            };
            serialLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "EC_Serial_{0}"));
            Grid.SetColumn(serialLabel, 2);
            serialLabel.SetBinding(Label.TextProperty, new Binding("SerialNumber"));
            contentGrid.Children.Add(serialLabel);

            WorkStatus = new Label
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Text = MaterialIcon.Link,
                Style = (Style)AppResource("MaterialIconLabelStyle"),
                TextColor = (Color)AppResource("BlueColor"),
                FontSize = (double)AppResource("ExtraBigSize"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            WorkStatus.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "EC_LinkIcon_{0}"));
            Grid.SetColumn(WorkStatus, 3);
            WorkStatus.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsPreviouslyLinked"),
                Value = "True",
                Setters =
                {
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = true }
                }
            });
            contentGrid.Children.Add(WorkStatus);

            StatusActionContainer = new StackLayout
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0, 0, -28, 0),
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(StatusActionContainer, 4);

            var dotsGrid = new Grid
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            dotsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var dotBox = new BoxView
            {
                BackgroundColor = (Color)AppResource("LightGrayColor"),
                Style = (Style)AppResource("DotBoxStyle"),
                Margin = new Thickness(0)
            };
            Grid.SetRow(dotBox, 0);
            dotsGrid.Children.Add(dotBox);

            var dotsButton = new Button
            {
                Text = MaterialIcon.Dots,
                Style = (Style)AppResource("DotButtonStyle"),
                Visual = VisualMarker.Default
            };
            dotsButton.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "EC_DotsBtn_{0}"));
            Grid.SetRow(dotsButton, 0);
            dotsButton.SetBinding(Button.CommandProperty, new Binding("OpenPopUpCommand", source: EquipmentsCell));
            dotsButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

            statusPopup = new RadPopup
            {
                IsModal = false,
                AnimationDuration = 100,
                OutsideBackgroundColor = Color.FromHex("#30000000"),
                Placement = PlacementMode.Bottom
            };
            statusPopup.SetBinding(PopupBase.IsOpenProperty, new Binding("IsOpenPopup"));

            var popupBorder = new RadBorder
            {
                CornerRadius = new Thickness(8),
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(5),
                Margin = new Thickness(0, -12, 0, 0)
            };

            GridInnerLayout = new Grid
            {
                BackgroundColor = Color.Transparent
            };

            var popupFrame = new Frame
            {
                HasShadow = true,
                Padding = new Thickness(5),
                VerticalOptions = LayoutOptions.Center,
                Visual = VisualMarker.Material,
                HorizontalOptions = LayoutOptions.End,
                Margin = Device.RuntimePlatform == Device.Android ? new Thickness(30, 0) : new Thickness(0)
            };

            var actionsGrid = new Grid
            {
                BackgroundColor = Color.White,
                RowSpacing = 0,
                ColumnSpacing = 20
            };
            actionsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(55) });

            var actionsBackground = new BoxView
            {
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(actionsBackground, 0);
            actionsGrid.Children.Add(actionsBackground);

            stackList = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            AutomationProperties.SetIsInAccessibleTree(stackList, true);
            Grid.SetRow(stackList, 0);
            stackList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("RowActionsRadioList", source: EquipmentsCell));
            BindableLayout.SetItemTemplate(stackList, CreateItemTemplate());
            actionsGrid.Children.Add(stackList);

            popupFrame.Content = actionsGrid;
            GridInnerLayout.Children.Add(popupFrame);
            popupBorder.Content = GridInnerLayout;
            statusPopup.Content = popupBorder;
            dotsButton.SetValue(RadPopup.PopupProperty, statusPopup);
            dotsGrid.Children.Add(dotsButton);
            StatusActionContainer.Children.Add(dotsGrid);
            contentGrid.Children.Add(StatusActionContainer);
            rootGrid.Children.Add(contentGrid);

            var bottomLine = new BoxView { Style = lineStyle };
            Grid.SetRow(bottomLine, 2);
            rootGrid.Children.Add(bottomLine);

            Content = rootGrid;
        }

        #region Bindable Properties

        public static readonly BindableProperty ViewHistoryCommandProperty = BindableProperty.Create(
                      nameof(ViewHistoryCommand), typeof(ICommand),
                      typeof(EquipmentCell));


        public static readonly BindableProperty OpenNoteCommandProperty = BindableProperty.Create(
                     nameof(OpenNoteCommand), typeof(ICommand),
                     typeof(EquipmentCell));


        /// <summary>
        /// Defaults to false, which gives the read-only action list.
        /// </summary>
        public static readonly BindableProperty EditableProperty = BindableProperty.Create(
                      nameof(Editable), typeof(bool),
                      typeof(EquipmentCell));

            
        /// <summary>
        /// Defaults to true. Only a false value is handled: it collapses the action column to zero
        /// width and hides the dots container.
        /// </summary>
        public static readonly BindableProperty StatusActionVisibleProperty = BindableProperty.Create(
                       nameof(StatusActionVisible), typeof(bool),
                       typeof(EquipmentCell), true,propertyChanged: (bindable, oldVal, newVal) =>
                        {
                            EquipmentCell cell = bindable as EquipmentCell;

                            if (newVal is bool statusActionVisbility)
                            {
                                if (!statusActionVisbility)
                                {
                                    cell.StatusActionGridColumn.Width = 0;
                                    cell.StatusActionContainer.IsVisible = false;
                                }                              
                            }
                        }
                       );

        /// <summary>
        /// The default is the main display's width, read once when the static field is initialized.
        /// </summary>
        public static readonly BindableProperty ChangeWidthProperty = BindableProperty.Create(nameof(ChangeWidth),typeof(double),typeof(EquipmentCell),DeviceDisplay.MainDisplayInfo.Width, propertyChanged:(bindable, oldVal, newVal)=>
        {
            if(bindable is EquipmentCell cell && newVal is double width)
            {
               
            }
        });
        #endregion

        /// <summary>
        /// Template for each action in RowActionsRadioList: the icon in a 30-unit row, the title in
        /// a 25-unit row, and a transparent box spanning both rows that receives the tap.
        /// </summary>
        private DataTemplate CreateItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(5d, 0d),
                    RowSpacing = 5d,
                    ColumnSpacing = 0d
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });

                var iconLabel = new Label();
                iconLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "EquipmentsCell_RadioList_Icon_{0}"));
                Grid.SetRow(iconLabel, 0);
                iconLabel.Style = (Style)FindStaticResource("MaterialIconLabelStyle");
                iconLabel.SetBinding(Label.TextProperty, new Binding("Icon"));
                iconLabel.TextColor = (Color)FindStaticResource("GrayColor");
                iconLabel.VerticalTextAlignment = TextAlignment.Center;
                iconLabel.HorizontalTextAlignment = TextAlignment.Center;
                iconLabel.VerticalOptions = LayoutOptions.Center;
                iconLabel.HorizontalOptions = LayoutOptions.Center;
                grid.Children.Add(iconLabel);

                var titleLabel = new Label();
                titleLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "EquipmentsCell_RadioList_Title_{0}"));
                Grid.SetRow(titleLabel, 1);
                titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
                titleLabel.TextColor = Color.Black;
                titleLabel.VerticalTextAlignment = TextAlignment.Start;
                titleLabel.Style = (Style)FindStaticResource("TabTextLabelStyle");
                grid.Children.Add(titleLabel);

                var selectedActionBox = new BoxView();
                selectedActionBox.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "EquipmentsCell_RadioList_SelectedAction_{0}"));
                Grid.SetRow(selectedActionBox, 0);
                Grid.SetRowSpan(selectedActionBox, 2);
                selectedActionBox.IsEnabled = true;
                selectedActionBox.BackgroundColor = Color.Transparent;

                var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The source is the cell rather than the item, so the command is the cell's
                // SelectedActionCommand while the parameter is the action item itself.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectedActionCommand", source: this));
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                selectedActionBox.GestureRecognizers.Add(tapGesture);

                // IsSelected is inverted before the comparison, so an item with IsSelected false
                // disables the tap box and its action cannot be triggered. An example is View
                // history on an item that was never linked.
                var selectedTrigger = new DataTrigger(typeof(BoxView))
                {
                    Binding = new Binding("IsSelected", converter: (IValueConverter)FindStaticResource("InverseBool")),
                    Value = "True"
                };
                selectedTrigger.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
                selectedActionBox.Triggers.Add(selectedTrigger);
                grid.Children.Add(selectedActionBox);

                return grid;
            });
        }

        /// <summary>
        /// Looks the key up in the Resources of each VisualElement from this cell up through its
        /// parents, then in the application resources, and returns null when none of them has it.
        /// The cell's own dictionary holds only the three styles added in InitializeComponent, so
        /// any other key must come from an ancestor or the app.
        /// </summary>
        private object FindStaticResource(string key)
        {
            Element element = this;
            while (element != null)
            {
                if (element is VisualElement visualElement && visualElement.Resources != null && visualElement.Resources.TryGetValue(key, out var value))
                    return value;
                element = element.Parent;
            }

            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
                return applicationValue;

            return null;
        }
    }
}
