/*
 * Code-behind for the page that adds equipment: it shows a list of warranty categories, passes
 * taps and the hardware back button to AddEquipmentViewModel, and builds list cells in code
 * instead of XAML. The constructor wires two inputs, a "ClearSearchText" message that rebuilds the
 * list and the list's ItemSelected event, both of which reach the view model only when it is the
 * page's BindingContext. LoadDataTemplate builds a category row and CreateWarrantyItemTemplate
 * builds a warranty row with an editable install date and a delete button. Each builder looks up
 * styling keys first in the page's resources and then in the application's.
 */
using FSMobileApp.Helpers;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Renderer;
using FSMobileApp.ViewModels;
using System;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using System.Threading.Tasks;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views.Templates;
using Telerik.XamarinForms.Input;
using FSMobileApp.Models;
using FSMobileApp.Extension;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEquipmentView : WorkOrderBaseView
    {
        public AddEquipmentView()
        {
            InitializeComponent();
            // Hides MoreButton on this page.
            MoreButton.IsVisible = false;
            // Unsubscribing first leaves this page with at most one handler for "ClearSearchText",
            // so a repeated subscribe cannot make the list reload twice for one message.
            MessagingCenter.Unsubscribe<AddEquipmentViewModel, bool>(this, "ClearSearchText");
            MessagingCenter.Subscribe<AddEquipmentViewModel, bool>(this, "ClearSearchText", (sender, arg) =>
            {
                // The message payload is ignored; only the view model's current WarrantyCategories
                // matter.
                if (BindingContext is AddEquipmentViewModel viewModel)
                {
                    // Setting the source to null first makes the ListView rebuild its rows even
                    // when WarrantyCategories is the same collection instance, which a direct
                    // reassignment would not do.
                    ItemsListview.ItemsSource = null;
                    ItemsListview.ItemsSource = viewModel.WarrantyCategories;
                }
            }, null);
            // Detaching before attaching keeps a single ItemSelected handler.
            ItemsListview.ItemSelected -= ItemsListview_ItemSelected;
            ItemsListview.ItemSelected += ItemsListview_ItemSelected;
        }

        /// <summary>
        /// Passes the tapped category to the view model and then clears the selection, so the same
        /// row can be tapped again.
        /// </summary>
        void ItemsListview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                // If the item is not a WarrantyType, the cast yields null and SelectWarranty
                // receives null.
                var category = e.SelectedItem as WarrantyType;
                if (BindingContext is AddEquipmentViewModel viewModel)
                {
                    viewModel.SelectWarranty(category);
                }
            }
            ((ListView)sender).SelectedItem = null;
        }


        void DateSelected(object sender, DateChangedEventArgs e)
        {
        }


        /// <summary>
        /// Returning true stops the default page pop; navigation is left entirely to the view
        /// model.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Not awaited: the handler must return synchronously, so the navigation runs on after
            // true is returned.
            BackToEquipmentsPage();
            return true;
        }

        /// <summary>
        /// Does nothing when the BindingContext is not an AddEquipmentViewModel.
        /// </summary>
        public async Task BackToEquipmentsPage()
        {
            if (BindingContext is AddEquipmentViewModel viewModel)
            {
                await viewModel.BackToEquipmentsView();
            }
        }

        /// <summary>
        /// Returns a ViewCell as object, the shape a DataTemplate factory expects, for one
        /// warranty-category row. The root grid has a star-height content row and a 1-unit row for
        /// the separator line.
        /// </summary>
        object LoadDataTemplate()
        {
            var rootGrid = new Grid
            {
                BackgroundColor = (Color)FindTemplateResource("WhiteColor"),
                Padding = new Thickness(0),
                RowSpacing = 0
            };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

            // Turns the whole row to BlueButtonColor while the bound item's IsSelected matches
            // "True"; the two label triggers below switch the text to white at the same time so it
            // stays readable on the blue background.
            var rowSelectedTrigger = new DataTrigger(typeof(Grid))
            {
                Binding = new Binding("IsSelected"),
                Value = "True"
            };
            rowSelectedTrigger.Setters.Add(new Setter
            {
                Property = VisualElement.BackgroundColorProperty,
                Value = FindTemplateResource("BlueButtonColor")
            });
            rootGrid.Triggers.Add(rowSelectedTrigger);

            var contentGrid = new Grid
            {
                RowSpacing = 2,
                Padding = new Thickness(5, 10),
                VerticalOptions = LayoutOptions.Center
            };
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var nameLabel = new Label
            {
                MaxLines = 2,
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = (double)FindTemplateResource("MediumSize"),
                TextColor = (Color)FindTemplateResource("DarkestGrayColor"),
                VerticalTextAlignment = TextAlignment.Center
            };
            // With AutomationIndex 3 this yields the id "WarrantyCategories_Name_3", giving UI
            // tests a stable per-row handle.
            nameLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "WarrantyCategories_Name_{0}"));
            Grid.SetRow(nameLabel, 0);
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));

            var nameSelectedTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsSelected"),
                Value = "True"
            };
            nameSelectedTrigger.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = FindTemplateResource("WhiteColor")
            });
            nameLabel.Triggers.Add(nameSelectedTrigger);
            contentGrid.Children.Add(nameLabel);

            var locationTypeLabel = new Label
            {
                FontSize = (double)FindTemplateResource("MidMediumSize"),
                TextColor = (Color)FindTemplateResource("DarkGrayColor"),
                VerticalTextAlignment = TextAlignment.Center
            };
            locationTypeLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "WarrantyCategories_LocationType_{0}"));
            Grid.SetRow(locationTypeLabel, 1);
            locationTypeLabel.SetBinding(Label.TextProperty, new Binding("LocationType"));

            var locationTypeSelectedTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsSelected"),
                Value = "True"
            };
            locationTypeSelectedTrigger.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = FindTemplateResource("WhiteColor")
            });
            locationTypeLabel.Triggers.Add(locationTypeSelectedTrigger);
            contentGrid.Children.Add(locationTypeLabel);

            // contentGrid takes no row setting, so it sits in row 0 above the separator.
            rootGrid.Children.Add(contentGrid);

            var separator = new BoxView
            {
                BackgroundColor = (Color)FindTemplateResource("LightGrayColor")
            };
            Grid.SetRow(separator, 1);
            rootGrid.Children.Add(separator);

            var cell = new ViewCell();
            AutomationProperties.SetIsInAccessibleTree(cell, true);
            cell.View = rootGrid;
            return cell;
        }

        /// <summary>
        /// Falls back to the application resources through the indexer, so a key missing at both
        /// levels raises an exception instead of returning null.
        /// </summary>
        object FindTemplateResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Unlike FindTemplateResource, returns null when the key is absent at both levels; the
        /// callers below then fail on the value-type casts (double, Color) but not on the Style
        /// cast.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        /// <summary>
        /// Builds the template for one warranty row with six columns: name, install date,
        /// expiration, duration value, duration type and a delete button. The cell's own
        /// BindingContext is the warranty item, so page-level state is reached through the
        /// NewEquipmentsView element.
        /// </summary>
        private DataTemplate CreateWarrantyItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new ViewCell();
                AutomationProperties.SetIsInAccessibleTree(cell, true);

                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    ColumnSpacing = 10d,
                    RowSpacing = 0d,
                    Padding = new Thickness(20d, 0d, 0d, 0d)
                };
                // Disables the entire row, date picker and delete button included, whenever the
                // page view model's Editable is false.
                grid.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.Editable", source: NewEquipmentsView));
                // Star weights sum to 10 (2.7 + 4 × 1.5 + 1.3), so the name gets 27% of the width,
                // each middle column 15% and the delete column 13%.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.7, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.3, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

                var nameLabel = new Label
                {
                    Style = (Style)FindResource("ListHeaderTitleLabelStyle"),
                    FontSize = (double)FindResource("MidMediumSize"),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                nameLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "Warranty_Name_{0}"));
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                Grid.SetColumn(nameLabel, 0);
                grid.Children.Add(nameLabel);

                var installDatePicker = new DatePicker
                {
                    Visual = VisualMarker.Default,
                    HorizontalOptions = LayoutOptions.Start,
                    Format = "MMM dd, yyyy",
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    TextColor = (Color)FindResource("GrayColor"),
                    FontSize = 13d
                };
                installDatePicker.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "Warranty_InstallDate_{0}"));
                // TwoWay, so a date picked here is written back to the item's InstallDate.
                installDatePicker.SetBinding(DatePicker.DateProperty, new Binding("InstallDate", BindingMode.TwoWay));
                Grid.SetColumn(installDatePicker, 1);
                grid.Children.Add(installDatePicker);

                var expirationLabel = new Label
                {
                    Style = (Style)FindResource("ListHeaderTitleLabelStyle"),
                    FontSize = (double)FindResource("MidMediumSize"),
                    Padding = new Thickness(6d, 0d, 0d, 0d),
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                expirationLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "Warranty_ExpirationDate_{0}"));
                // Shows the date as abbreviated month, two-digit day and four-digit year.
                expirationLabel.SetBinding(Label.TextProperty, new Binding("ExpirationDate", BindingMode.TwoWay, stringFormat: "{0:MMM dd, yyyy}"));
                Grid.SetColumn(expirationLabel, 2);
                // A duration of "0" or a lifetime warranty has no meaningful expiration, so either
                // trigger replaces the date with "-"; both set the same text, so their order does
                // not matter.
                var noDurationTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("DurationValue"),
                    Value = "0"
                };
                noDurationTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = "-" });
                expirationLabel.Triggers.Add(noDurationTrigger);
                var lifetimeTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("LifetimeWarranty"),
                    Value = "true"
                };
                lifetimeTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = "-" });
                expirationLabel.Triggers.Add(lifetimeTrigger);
                grid.Children.Add(expirationLabel);

                var durationValueLabel = new Label
                {
                    Style = (Style)FindResource("ListHeaderTitleLabelStyle"),
                    FontSize = (double)FindResource("MidMediumSize"),
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                durationValueLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "Warranty_DurationValue_{0}"));
                durationValueLabel.SetBinding(Label.TextProperty, new Binding("DurationValue"));
                Grid.SetColumn(durationValueLabel, 3);
                grid.Children.Add(durationValueLabel);

                var durationTypeLabel = new Label
                {
                    Style = (Style)FindResource("ListHeaderTitleLabelStyle"),
                    FontSize = (double)FindResource("MidMediumSize"),
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                durationTypeLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "Warranty_DurationType_{0}"));
                durationTypeLabel.SetBinding(Label.TextProperty, new Binding("DurationType"));
                Grid.SetColumn(durationTypeLabel, 4);
                // Together with the trigger above, a row whose DurationValue is "0" reads "-" for
                // expiration, "0" for duration and "Lifetime" for type.
                var lifetimeTypeTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("DurationValue"),
                    Value = "0"
                };
                lifetimeTypeTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = "Lifetime" });
                durationTypeLabel.Triggers.Add(lifetimeTypeTrigger);
                grid.Children.Add(durationTypeLabel);

                // The icon glyph comes from MaterialIcon.Delete and only renders with the
                // MaterialIcon font family resource.
                var deleteBtn = new Button
                {
                    StyleId = "deleteBtn",
                    WidthRequest = 45d,
                    Text = MaterialIcon.Delete,
                    FontSize = (double)FindResource("MaterialIconSize"),
                    FontFamily = (string)FindResource("MaterialIcon"),
                    TextColor = (Color)FindResource("BlueColor"),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Visual = VisualMarker.Default
                };
                deleteBtn.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "Warranty_DeleteButton_{0}"));
                // The command lives on the page's view model, not on the item, so it is bound
                // through NewEquipmentsView.
                deleteBtn.SetBinding(Button.CommandProperty, new Binding("BindingContext.DeleteWarrantyCommand", source: NewEquipmentsView));
                // The "." path passes the warranty item itself, so the command knows which row to
                // remove.
                deleteBtn.SetBinding(Button.CommandParameterProperty, new Binding("."));
                Grid.SetColumn(deleteBtn, 5);
                // Greys the icon when editing is off; the grid's IsEnabled binding already blocks
                // taps, and this only changes the colour.
                var readOnlyTrigger = new DataTrigger(typeof(Button))
                {
                    Binding = new Binding("BindingContext.Editable", source: NewEquipmentsView),
                    Value = "false"
                };
                readOnlyTrigger.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = FindResource("DarkGrayColor") });
                deleteBtn.Triggers.Add(readOnlyTrigger);
                grid.Children.Add(deleteBtn);

                var separator = new BoxView
                {
                    HeightRequest = 1d,
                    BackgroundColor = (Color)FindResource("ShadowBlueColor")
                };
                // The separator spans all six columns in the 1-unit second row, drawing one line
                // under the whole row.
                Grid.SetColumnSpan(separator, 6);
                Grid.SetRow(separator, 1);
                grid.Children.Add(separator);

                cell.View = grid;
                return cell;
            });
        }
    }
}
