/*
 * Sets up the code-behind for the estimate presentation page, a WorkOrderBaseView whose layout
 * comes from XAML and whose BindingContext is expected to be an EstimatePresentationViewModel. The
 * constructor finishes some XAML-declared parts in code: it supplies the cell factory for the
 * required-materials template and builds the attachment grid that fills AttachmentExpander.
 * Further template factories build work-order item cells, a spacer, a materials header row and an
 * attachments slide. These bind to the data item, or, for commands, to the BindingContext of
 * EstimateOptionViewReference. Resources come from the page first and then from the application,
 * through two helpers that differ in how a missing key is handled.
 */
using System;
using FFImageLoading;
using FFImageLoading.Forms;
using FSMobileApp.ViewModels;
using FSMobileApp.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FSMobileApp.Renderer;
using FSMobileApp.Views.Templates;

using EvleLio;
using Telerik.XamarinForms.Input;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using FSMobileApp.Helpers;
using FSMobileApp.Views.Templates.Cells;
using Newtonsoft.Json;
using SignaturePad.Forms;
using Telerik.XamarinForms.Primitives;
using FSMobileApp.Extension;
using FSMobileApp.Models;
using FSMobileApp.ViewModels.Base;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.DataControls;
using Plugin.Media.Abstractions;
using System.ComponentModel;
using SQLite;
using Plugin.Media;
using System.IO;
using AutoMapper;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EstimatePresentationView : WorkOrderBaseView
    {
        public EstimatePresentationView()
        {
            InitializeComponent();
            // The XAML-declared more button is hidden on this page.
            MoreButton.IsVisible = false;

            ((Xamarin.Forms.Internals.IDataTemplate)materialsRequiredTemplate).LoadTemplate = () =>
            {
                var cell = new Views.Templates.Cells.MaterialRequiredCell();
                cell.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

                return new ViewCell
                {
                    View = cell
                };
            };

            // Attachment files are shown as a three-column grid of 250-unit items, with 10 units
            // of spacing on iOS and 5 on Android.
            var attachmentFilesView = new RadListView
            {
                ItemTemplate = new DataTemplate(() => LoadImageAttachmentCell()),
                LayoutDefinition = new ListViewGridLayout
                {
                    SpanCount = 3,
                    ItemLength = 250,
                    HorizontalItemSpacing = new OnPlatform<double>()
                    {
                        Platforms =
                        {
                            new On { Platform = new List<string> { "iOS" }, Value = 10d },
                            new On { Platform = new List<string> { "Android" }, Value = 5d }
                        }
                    },
                    VerticalItemSpacing = new OnPlatform<double>()
                    {
                        Platforms =
                        {
                            new On { Platform = new List<string> { "iOS" }, Value = 10d },
                            new On { Platform = new List<string> { "Android" }, Value = 5d }
                        }
                    }
                }
            };
            // AutomationIndex and AttachmentFiles resolve against the BindingContext this list
            // inherits once it sits inside AttachmentExpander. For example, an AutomationIndex of
            // 2 gives the id ImagesView_SlideView_AttachmentFiles_2.
            attachmentFilesView.SetBinding(Element.AutomationIdProperty,
                new Binding("AutomationIndex", stringFormat: "ImagesView_SlideView_AttachmentFiles_{0}"));
            attachmentFilesView.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            attachmentFilesView.SetBinding(RadListView.ItemsSourceProperty, new Binding("AttachmentFiles"));

            // The ContentView wrapper becomes the expander's content, with the list inside it.
            AttachmentExpander.Content = new ContentView
            {
                Content = attachmentFilesView
            };

            // Only Android gets centered vertical text on the option name label; other platforms
            // keep the XAML setting.
            if (Device.RuntimePlatform == Device.Android)
            {
                this.OptionNameLabel.VerticalTextAlignment = TextAlignment.Center;
            }
        }

        /// <summary>
        /// Handles the signature pad's stroke-completed event. The sender must be a
        /// SignaturePadView or the cast throws. A null BindingContext skips the call through the
        /// null-conditional, but a BindingContext of another type makes the cast throw.
        /// </summary>
        private void StrokeCompleted(object sender, EventArgs e)
        {
            var signaturePadView = (SignaturePad.Forms.SignaturePadView)sender;
            ((EstimatePresentationViewModel)BindingContext)?.StrokeComplete(signaturePadView);
        }

        /// <summary>
        /// Runs on each layout pass with the page's new size, for example after rotation, so the
        /// two inner grids always track the full page width.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            // The base call runs first so the page's own layout happens before the grid widths are
            // changed.
            base.OnSizeAllocated(width, height);
            GridInnerLayoutConvert.WidthRequest = width;
            GridInnerLayoutMerge.WidthRequest = width;
        }

        /// <summary>
        /// Assigns null and then the same instance back to the view model's Estimate, so the setter
        /// runs twice with differing values rather than once with an unchanged reference. When no
        /// estimate is loaded, nothing happens. The BindingContext must be a non-null
        /// EstimatePresentationViewModel.
        /// </summary>
        public void ReloadView()
        {
            var estimate = ((EstimatePresentationViewModel)BindingContext).Estimate;
            if (estimate != null)
            {
                ((EstimatePresentationViewModel)BindingContext).Estimate = null;
                ((EstimatePresentationViewModel)BindingContext).Estimate = estimate;
            }
        }
        
        /// <summary>
        /// Builds work-order item cells whose commands come from the BindingContext of
        /// EstimateOptionViewReference. Each cell's own BindingContext is the list item, which is
        /// not where ItemDetailCommand and OpenNoteCommand are looked up.
        /// </summary>
        private DataTemplate CreateWorkOrderItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var itemCell = new WorkOrderItemsCell
                {
                    AutomationId = "WorkOrderDetailsView_ItemsList_WorkOrderItemsCell"
                };
                // Marks each generated cell as part of the accessibility tree, with a fixed
                // AutomationId shared by every row.
                AutomationProperties.SetIsInAccessibleTree(itemCell, true);
                itemCell.SetBinding(WorkOrderItemsCell.ItemTapCommandProperty,
                    new Binding("BindingContext.ItemDetailCommand", source: EstimateOptionViewReference));
                itemCell.SetBinding(WorkOrderItemsCell.OpenNoteCommandProperty,
                    new Binding("BindingContext.OpenNoteCommand", source: EstimateOptionViewReference));

                return new ViewCell { View = itemCell };
            });
        }

        /// <summary>
        /// Each instance is an empty BoxView 150 units high, giving a fixed blank space wherever
        /// the template is used.
        /// </summary>
        private DataTemplate CreateSpacerTemplate()
        {
            return new DataTemplate(() => new BoxView { HeightRequest = 150d });
        }

        /// <summary>
        /// Builds the materials header as one 30-unit row with nine columns: a 15-unit lead, star
        /// widths 5, 2 and 1, a swap-arrow column with a bound width, a 1-star column, an
        /// issued-quantity column with a bound width, another 1-star column and a 40-unit tail.
        /// Labels occupy columns 1 to 7, so the first and last columns stay empty. All bindings
        /// resolve against the header's BindingContext.
        /// </summary>
        private DataTemplate CreateMaterialHeaderTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    ColumnSpacing = 10,
                    Padding = new Thickness(0, 5, 10, 5)
                };

                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var swapArrowColumn = new ColumnDefinition();
                swapArrowColumn.SetBinding(ColumnDefinition.WidthProperty, new Binding("GridColumnWidthForSwapArrow"));
                grid.ColumnDefinitions.Add(swapArrowColumn);

                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var issuedQtyColumn = new ColumnDefinition();
                // GridColumnWidthForIssuedQty passes through gridLengthConverter to become a
                // width. The swap-arrow width, by contrast, is bound directly.
                issuedQtyColumn.SetBinding(ColumnDefinition.WidthProperty,
                    new Binding("GridColumnWidthForIssuedQty", converter: (IValueConverter)GetHeaderResource("gridLengthConverter")));
                grid.ColumnDefinitions.Add(issuedQtyColumn);

                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });

                var materialLabel = new Label
                {
                    Style = (Style)GetHeaderResource("HeadingLabelStyle"),
                    HorizontalTextAlignment = TextAlignment.Start,
                    Text = TranslateHeader("MaterialInformation")
                };
                Grid.SetColumn(materialLabel, 1);
                grid.Children.Add(materialLabel);

                var stockingLocationLabel = new Label
                {
                    Text = TranslateHeader("StockingLocation"),
                    Style = (Style)GetHeaderResource("HeadingLabelStyle"),
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(stockingLocationLabel, 2);
                grid.Children.Add(stockingLocationLabel);

                var requiredLabel = new Label
                {
                    Text = TranslateHeader("Required"),
                    Style = (Style)GetHeaderResource("HeadingLabelStyle"),
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(requiredLabel, 3);
                grid.Children.Add(requiredLabel);

                // The arrow is a glyph from the MaterialIcon font. Its visibility follows
                // HideSwapArrowVisible, and tapping it runs SwapAllIssuedQtyInIssueCommand from
                // the header's BindingContext.
                var swapArrowLabel = new Label
                {
                    Text = MaterialIcon.ArrowForward,
                    FontSize = (double)GetHeaderResource("ExtraBigSize"),
                    FontFamily = (string)GetHeaderResource("MaterialIcon"),
                    TextColor = (Color)GetHeaderResource("BlueColor"),
                    HeightRequest = 40,
                    WidthRequest = 40,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(swapArrowLabel, 4);
                swapArrowLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("HideSwapArrowVisible"));
                var swapTap = new TapGestureRecognizer();
                swapTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SwapAllIssuedQtyInIssueCommand"));
                swapArrowLabel.GestureRecognizers.Add(swapTap);
                grid.Children.Add(swapArrowLabel);

                var issuedLabel = new Label
                {
                    Text = TranslateHeader("Issued"),
                    Style = (Style)GetHeaderResource("HeadingLabelStyle"),
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(issuedLabel, 5);
                grid.Children.Add(issuedLabel);

                // This title sits in column 6, the bound issued-quantity column, and shows only
                // while IssuedQtyVisible is true.
                var issuedTitleLabel = new Label
                {
                    Text = TranslateHeader("IssuedTitle"),
                    Style = (Style)GetHeaderResource("HeadingLabelStyle"),
                    HorizontalTextAlignment = TextAlignment.Center
                };
                issuedTitleLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IssuedQtyVisible"));
                Grid.SetColumn(issuedTitleLabel, 6);
                grid.Children.Add(issuedTitleLabel);

                var uomLabel = new Label
                {
                    Text = TranslateHeader("UOM"),
                    Style = (Style)GetHeaderResource("HeadingLabelStyle"),
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(uomLabel, 7);
                grid.Children.Add(uomLabel);

                return grid;
            });
        }

        /// <summary>
        /// Checks the page's own Resources first. Otherwise it indexes
        /// Application.Current.Resources directly, which throws KeyNotFoundException when the key
        /// is absent there too. Every header resource key must therefore exist in one of the two
        /// dictionaries.
        /// </summary>
        private object GetHeaderResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Resolves a translation key through TranslateExtension without a service provider,
        /// passing null, and casts the result to string.
        /// </summary>
        private static string TranslateHeader(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        /// <summary>
        /// Builds the list cell that shows an image attachment with its description and date.
        /// </summary>
        private ListViewTemplateCell LoadImageAttachmentCell()
        {
            var cell = new ListViewTemplateCell();
            cell.SetValue(AutomationProperties.IsInAccessibleTreeProperty, (bool?)true);

            // Android adds 5 units of padding around each card; other platforms add none.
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

            // Three rows (a star image area, 42 units for the description, 35 for the date) by
            // three columns (40, star, 40). This layout places the date in the middle column
            // between two 40-unit gutters.
            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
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
            // Registers the image under the name "cachedImageView" in a name scope attached to the
            // cell, so code holding the cell can find the image by that name.
            var nameScope = new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(cell, nameScope);
            ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("cachedImageView", cachedImageView);

            cachedImageView.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_AttachmentFiles_Image_{0}"));
            Grid.SetRow(cachedImageView, 0);
            Grid.SetColumnSpan(cachedImageView, 3);
            // By default the image loads from ThumbnailUrl through
            // ImageFileToImageSourceConverter.
            cachedImageView.SetBinding(CachedImage.SourceProperty,
                new Binding("ThumbnailUrl", converter: (IValueConverter)LookupResource("ImageFileToImageSourceConverter")));

            // When the item's IsOffline matches the trigger value, the source switches to the
            // item's FileStream through ByteToImageSourceConverter. When the condition stops
            // matching, the setter is undone and the ThumbnailUrl binding applies again.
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
            // The tap command comes from the BindingContext of EstimateOptionViewReference. The
            // "." binding passes the attachment item itself as the command parameter.
            expandImageTap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("BindingContext.ExpandImageAttachmentCommand", source: EstimateOptionViewReference));
            expandImageTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            cachedImageView.GestureRecognizers.Add(expandImageTap);
            grid.Children.Add(cachedImageView);

            // The 42-unit height matches the second grid row, and text beyond three lines is cut
            // with an ellipsis at the end.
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
            // The date shows as a two-digit month, two-digit day and four-digit year separated by
            // slashes, in the middle column of the bottom row.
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
            // Unlike GetHeaderResource, a key that is absent from both dictionaries, or a missing
            // Application.Current, yields null instead of throwing. Keys whose result is cast to
            // Color or double must exist, since unboxing null throws at the caller's cast.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            object appValue = null;
            Application.Current?.Resources?.TryGetValue(key, out appValue);
            return appValue;
        }

        /// <summary>
        /// Builds an attachment slide from the item's Attachments collection as a three-column grid
        /// of 250-unit items. Cells come from EstimateAttachmentTemplates.AttachmentCellTemplate,
        /// given this page as root and the list plus this page as parentValues.
        /// </summary>
        private DataTemplate CreateAttachmentsSlideTemplate()
        {
            return new DataTemplate(() =>
            {
                var attachmentsList = new RadListView();
                attachmentsList.SetBinding(AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_SlideView_AttachmentFiles_{0}"));
                AutomationProperties.SetIsInAccessibleTree(attachmentsList, true);
                attachmentsList.SetBinding(RadListView.ItemsSourceProperty, new Binding("Attachments"));
                // The item factory closes over attachmentsList, so each cell made for a given
                // slide receives that slide's own list, not a list shared across slides.
                attachmentsList.ItemTemplate = new DataTemplate(() => new EstimateAttachmentTemplates.AttachmentCellTemplate { root = this, parentValues = new object[] { attachmentsList, this } }.LoadDataTemplate());
                attachmentsList.LayoutDefinition = new ListViewGridLayout
                {
                    SpanCount = 3,
                    ItemLength = 250d,
                    HorizontalItemSpacing = GetAttachmentItemSpacing(),
                    VerticalItemSpacing = GetAttachmentItemSpacing()
                };

                return new ContentView { Content = attachmentsList };
            });
        }

        /// <summary>
        /// Returns the same per-platform spacing the constructor gives its attachment grid: 10 on
        /// iOS, 5 on Android and 0 on any other platform. It is evaluated once per slide, when the
        /// template is instantiated.
        /// </summary>
        private static double GetAttachmentItemSpacing()
        {
            if (Device.RuntimePlatform == Device.iOS)
                return 10d;
            if (Device.RuntimePlatform == Device.Android)
                return 5d;
            return 0d;
        }
    }
}
