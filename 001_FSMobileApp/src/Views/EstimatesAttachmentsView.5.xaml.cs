using FFImageLoading.Cache;
using FFImageLoading.Forms;
using FSMobileApp.Extension;
using FSMobileApp.Models;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EstimatesAttachmentsView : ContentView
    {

        public EstimatesAttachmentsView()
        {
            InitializeComponent();
        }

        private DataTemplate CreateAttachmentItemTemplate()
        {
            // Each call of the factory builds a new cell, so cells share no controls.
            return new DataTemplate(() => CreateAttachmentTemplateCell());
        }

        private ListViewTemplateCell CreateAttachmentTemplateCell()
        {
            var cell = new ListViewTemplateCell();
            AutomationProperties.SetIsInAccessibleTree(cell, true);

            var container = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = Device.RuntimePlatform == Device.Android ? new Thickness(5) : new Thickness(0)
            };

            var frame = new Frame
            {
                Visual = VisualMarker.Material,
                HasShadow = true,
                Padding = new Thickness(0),
                CornerRadius = 5,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            // The 42-unit description row matches the label's HeightRequest, so three lines of
            // text stay in a fixed card height.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(42) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
            // The two 40-unit side columns hold the checkbox on the right and leave the center
            // column for the date; the image and description span all three.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

            // Attachment image
            var cachedImageView = new CachedImage
            {
                BackgroundColor = Color.Transparent,
                Aspect = Aspect.AspectFill,
                HeightRequest = 130,
                IsEnabled = true,
                CacheType = CacheType.All
            };
            // AutomationIndex gives each control an id that is unique per item, for UI automation.
            cachedImageView.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_AttachmentFiles_Image_{0}"));
            Grid.SetRow(cachedImageView, 0);
            Grid.SetColumnSpan(cachedImageView, 3);
            cachedImageView.SetBinding(CachedImage.SourceProperty, new Binding("AttachmentPath", converter: (IValueConverter)GetResource("ImageFileToImageSourceConverter")));

            var offlineTrigger = new DataTrigger(typeof(CachedImage))
            {
                Binding = new Binding("IsOffline"),
                Value = "true"
            };
            // When the item's IsOffline is true, this setter replaces the path-based source so the
            // thumbnail is built from the stored FileStream bytes instead of AttachmentPath.
            offlineTrigger.Setters.Add(new Setter
            {
                Property = CachedImage.SourceProperty,
                Value = new Binding("FileStream", converter: (IValueConverter)GetResource("ByteToImageSourceConverter"))
            });
            cachedImageView.Triggers.Add(offlineTrigger);

            var expandImageTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            expandImageTap.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_AttachmentFiles_ExpandImageCommand_{0}"));
            // The source is this view, not the cell, because the cell's binding context is the
            // attachment item while the command lives on the view's binding context.
            expandImageTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectFullImageCommand", source: this));
            // The parameter "." passes the whole attachment item, so the command knows which image
            // to open full size.
            expandImageTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            cachedImageView.GestureRecognizers.Add(expandImageTap);
            grid.Children.Add(cachedImageView);

            // Selection checkbox
            var checkbox = new CheckBox
            {
                Visual = VisualMarker.Material,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                TranslationX = 2,
                ScaleX = 1.65,
                BackgroundColor = Color.Transparent,
                ScaleY = 1.65,
                Color = (Color)GetResource("BlueButtonColor")
            };
            Grid.SetRow(checkbox, 0);
            Grid.SetColumn(checkbox, 2);
            checkbox.SetBinding(CheckBox.IsCheckedProperty, new Binding("IsSelected"));
            checkbox.CheckedChanged += checkbox_CheckedChanged;
            // The box follows the view model's IsEditable flag rather than the item, so every card
            // is locked or unlocked together.
            checkbox.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.IsEditable", source: this));

            // Comparing IsChecked to the string "True" relies on the trigger converting the value
            // to bool before comparing it.
            var checkedTrigger = new DataTrigger(typeof(CheckBox))
            {
                Binding = new Binding("IsChecked", source: checkbox),
                Value = "True"
            };
            checkedTrigger.Setters.Add(new Setter { Property = CheckBox.ColorProperty, Value = GetResource("BlueButtonColor") });
            checkbox.Triggers.Add(checkedTrigger);

            // This trigger is added after the checked trigger, so while not editable the gray
            // color is meant to win even on a checked box.
            var notEditableTrigger = new DataTrigger(typeof(CheckBox))
            {
                Binding = new Binding("BindingContext.IsEditable", source: this),
                Value = "False"
            };
            notEditableTrigger.Setters.Add(new Setter { Property = CheckBox.ColorProperty, Value = GetResource("DarkGrayColor") });
            checkbox.Triggers.Add(notEditableTrigger);
            grid.Children.Add(checkbox);

            // Description
            var descriptionLabel = new Label
            {
                TextColor = (Color)GetResource("DarkestGrayColor"),
                FontSize = (double)GetResource("LittleSize"),
                Margin = new Thickness(8, 5, 8, 10),
                HeightRequest = 42,
                MaxLines = 3,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            descriptionLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_AttachmentFiles_Description_{0}"));
            Grid.SetRow(descriptionLabel, 1);
            Grid.SetColumnSpan(descriptionLabel, 3);
            descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
            grid.Children.Add(descriptionLabel);

            // Edit button
            var editImage = new Button
            {
                Margin = new Thickness(0),
                Style = (Style)GetResource("ActionButtonStyle"),
                Text = MaterialIcon.Edit,
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 35,
                Padding = new Thickness(0),
                Visual = VisualMarker.Default
            };
            editImage.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_AttachmentFiles_EditImage_{0}"));
            Grid.SetRow(editImage, 2);
            Grid.SetColumn(editImage, 0);
            // As with the tap command, the edit command is looked up on the view's context and
            // gets the tapped item as its parameter.
            editImage.SetBinding(Button.CommandProperty, new Binding("BindingContext.EditPricebookAttachmentCommand", source: this));
            editImage.SetBinding(Button.CommandParameterProperty, new Binding("."));
            grid.Children.Add(editImage);

            // Creation date
            var createdDateLabel = new Label
            {
                Style = (Style)GetResource("LabelStyle")
            };
            createdDateLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_AttachmentFiles_CreatedDateString_{0}"));
            Grid.SetRow(createdDateLabel, 2);
            Grid.SetColumn(createdDateLabel, 1);
            // The date is shown as month/day/year whatever the device culture's order is.
            createdDateLabel.SetBinding(Label.TextProperty, new Binding("CreateDate", stringFormat: "{0:MM/dd/yyyy}"));
            grid.Children.Add(createdDateLabel);

            frame.Content = grid;
            container.Children.Add(frame);
            cell.View = container;
            return cell;
        }

        /// <summary>
        /// Looks in this view's resources first and then in the application's. The application
        /// indexer throws when the key is absent there as well.
        /// </summary>
        private object GetResource(string key)
        {
            // Resources can be null on a ContentView that declares none, so it is checked before
            // the lookup.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }
    }
}
