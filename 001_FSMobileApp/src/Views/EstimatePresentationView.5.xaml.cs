using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using SignaturePad.Forms;

using Telerik.XamarinForms.Primitives;
using Telerik.XamarinForms.DataControls.ListView;

using FFImageLoading.Forms;

using FSMobileApp.ViewModels;
using FSMobileApp.Views.Templates;
using FSMobileApp.Resources.Strings;
using FSMobileApp.Helpers;
using FSMobileApp.SettingsManager;
using FSMobileApp.SQLiteEntities;
using FSMobileApp.JobDataManager;
using FSMobileApp.Services;
using Telerik.XamarinForms.DataControls;
using Plugin.Media.Abstractions;
using System.ComponentModel;
using FSMobileApp.Const;
using FSMobileApp.Views.Templates.Cells;
using SQLite;
using Plugin.Media;
using System.IO;
using FSMobileApp.DataManagement;
using FSMobileApp.Examples;
using AutoMapper;
using FSMobileApp.MappingProfiles;
using FSMobileApp.TalreRioAPIClient.Models;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views/EstimatePresentationView.xaml")]
    public partial class EstimatePresentationView : WorkOrderBaseView
    {
        public EstimatePresentationView()
        {
            InitializeComponent();
    		// The handler is attached to a static-style settings event and is never detached here,
    		// so the view stays subscribed for as long as CustomSettings holds the handler.
    		CustomSettings.OnPropertyChanged += OnCustomSettingChanged;

            if (Device.RuntimePlatform == Device.Android)
            {
                this.OptionNameLabel.VerticalTextAlignment = TextAlignment.Center;
            }
        }

        /// <summary>
        /// Function that gets called when a property selected value has changes. If the
        /// rate structure has changed, update the estimate view model
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnCustomSettingChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of the selected property triggers a new rate-structure lookup. Other
            // setting changes are ignored.
            if (e.PropertyName == ApplicationConstants.SelectedPropertyIdSettingKey)
            {
                // The returned task is discarded on purpose. The settings change does not wait for
                // the lookup, and exceptions from it are not observed here.
                _ = EstimateOptionViewReference.FindUsedRateStructure();
            }
        }

        /// <summary>
        /// Builds the list cell that shows an image attachment with its description and date.
        /// </summary>
        private ListViewTemplateCell LoadImageAttachmentCell()
        {
            var cell = new ListViewTemplateCell();
            cell.SetValue(AutomationProperties.IsInAccessibleTreeProperty, (bool?)true);

            var container = new StackLayout
            {
                Padding = Device.RuntimePlatform == Device.Android ? new Thickness(5) : new Thickness(0),
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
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
            // The rows are image (star), description (42) and date (35). The two 40-wide outer
            // columns leave the date centred in column 1, while the image and description span all
            // three.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(42) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

            var cachedImageView = new CachedImage
            {
                StyleId = "cachedImageView",
                BackgroundColor = Color.Transparent,
                Aspect = Aspect.AspectFill,
                HeightRequest = 130,
                IsEnabled = true,
                CacheType = FFImageLoading.Cache.CacheType.All
            };
            // Giving the cell its own name scope lets each generated cell register
            // "cachedImageView" without clashing with the page or with other cells.
            var nameScope = new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(cell, nameScope);
            ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("cachedImageView", cachedImageView);

            // Automation ids follow the pattern "ImagesView_AttachmentFiles_<Part>_{index}". For
            // example, AutomationIndex 2 gives "ImagesView_AttachmentFiles_Image_2" here.
            cachedImageView.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_AttachmentFiles_Image_{0}"));
            Grid.SetRow(cachedImageView, 0);
            Grid.SetColumnSpan(cachedImageView, 3);
            cachedImageView.SetBinding(CachedImage.SourceProperty,
                new Binding("ThumbnailUrl", converter: (IValueConverter)LookupResource("ImageFileToImageSourceConverter")));

            // When IsOffline is true, this trigger replaces the ThumbnailUrl binding with the
            // stored FileStream bytes. The Value is the string "true", and the trigger relies on
            // the binding's value being compared equal to it.
            var offlineTrigger = new DataTrigger(typeof(CachedImage))
            {
                Binding = new Binding("IsOffline"),
                Value = "true"
            };
            offlineTrigger.Setters.Add(new Setter
            {
                Property = CachedImage.SourceProperty,
                Value = new Binding("FileStream", converter: (IValueConverter)LookupResource("ByteToImageSourceConverter"))
            });
            cachedImageView.Triggers.Add(offlineTrigger);

            var expandImageTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            expandImageTap.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_AttachmentFiles_ExpandImageCommand_{0}"));
            // Each cell's binding context is its attachment item, so the command is bound against
            // EstimateOptionViewReference's context instead. The tapped item itself is passed as
            // the parameter.
            expandImageTap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("BindingContext.ExpandImageAttachmentCommand", source: EstimateOptionViewReference));
            expandImageTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            cachedImageView.GestureRecognizers.Add(expandImageTap);
            grid.Children.Add(cachedImageView);

            var descriptionLabel = new Label
            {
                TextColor = (Color)LookupResource("DarkestGrayColor"),
                FontSize = (double)LookupResource("LittleSize"),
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

            var createdDateLabel = new Label
            {
                Style = (Style)LookupResource("LabelStyle")
            };
            createdDateLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_AttachmentFiles_CreatedDateString_{0}"));
            Grid.SetRow(createdDateLabel, 2);
            Grid.SetColumn(createdDateLabel, 1);
            // Only the month/day/year part of DateTime is shown. The format is fixed and does not
            // follow the culture.
            createdDateLabel.SetBinding(Label.TextProperty, new Binding("DateTime", stringFormat: "{0:MM/dd/yyyy}"));
            grid.Children.Add(createdDateLabel);

            frame.Content = grid;
            container.Children.Add(frame);
            cell.View = container;
            return cell;
        }

        /// <summary>
        /// Looks up a resource on this page first and then in the application resources.
        /// </summary>
        private object LookupResource(string key)
        {
            // Page resources take precedence over application resources with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            object appValue = null;
            // Null-conditional calls skip the lookup when there is no current application or it
            // has no resources, so appValue stays null. An unknown key also returns null, and the
            // casts in the cell builder would then throw for the Color and double entries.
            Application.Current?.Resources?.TryGetValue(key, out appValue);
            return appValue;
        }
    }
}
