/*
 * Builds the attachment area of an estimate option screen: a view loaded from XAML that declares a
 * named content view and two slide views, plus code that lays out attachments as three-column
 * grids of cards. Each card has an image, a selection checkbox, a description, a date and action
 * buttons. Nested template loaders build list views and cells on demand. Each loader receives a
 * parentValues array with the enclosing template, list view and container ahead of their parents,
 * so resource lookups search the nearest objects first and then the application's resources. Card
 * commands bind to the view-level binding context and take the item as parameter, while checkbox
 * toggles reach checkbox_CheckedChanged, which marks the EstimateOptionViewModel as edited.
 */
using FSMobileApp.Models;
using FSMobileApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Collections.Generic;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms.Internals;
using FFImageLoading.Forms;
using FFImageLoading.Cache;
using FSMobileApp.Extension;
using FSMobileApp.ViewModels.Base;
using Xamarin.Essentials;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EstimatesAttachmentsView : ContentView
    {
        /// <summary>
        /// Builds the visual tree from the view's XAML. Named elements such as
        /// EstimateAttachmentView have to exist before any cell is built, because the cell builders
        /// look them up by name on this view.
        /// </summary>
        public EstimatesAttachmentsView ()
        {
            InitializeComponent ();
        }
        /// <summary>
        /// Attached to every attachment checkbox by both cell builders. It ignores the sender and
        /// the event args and reads this view's BindingContext. When that is an
        /// EstimateOptionViewModel, it sets IsEditChangedDirty. A null binding context, or one of
        /// another type, leaves everything unchanged.
        /// </summary>
        private void checkbox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var viewModel = BindingContext as EstimateOptionViewModel;
            
            if (viewModel != null)
            {
                viewModel.IsEditChangedDirty = true;
            }
        }

        /// <summary>
        /// Loads this type's XAML into the instance, then resolves the three named elements into
        /// the fields below by name. FindByName gives null for a name the XAML lacks, so the
        /// matching field would stay null.
        /// </summary>
        void __InitComponentRuntime()
        {
				Xamarin.Forms.Xaml.Extensions.LoadFromXaml (this, typeof(EstimatesAttachmentsView));
			EstimateAttachmentView = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.ContentView>(this, "EstimateAttachmentView");
			slideView = Xamarin.Forms.NameScopeExtensions.FindByName<Telerik.XamarinForms.Primitives.RadSlideView>(this, "slideView");
			pricebookSlideView = Xamarin.Forms.NameScopeExtensions.FindByName<Telerik.XamarinForms.Primitives.RadSlideView>(this, "pricebookSlideView");
        }
		/// <summary>
		/// Named content view. Cell bindings use it as their source so that they reach the
		/// view-level binding context instead of the item.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		Xamarin.Forms.ContentView EstimateAttachmentView;
		/// <summary>
		/// First slide view declared in the XAML.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		Telerik.XamarinForms.Primitives.RadSlideView slideView;
		/// <summary>
		/// Second slide view declared in the XAML.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		Telerik.XamarinForms.Primitives.RadSlideView pricebookSlideView;

        private sealed partial class AttachmentFilesTemplate
        {
            /// <summary>
            /// Chain of enclosing objects, nearest first, handed down by the outer template. The
            /// child loader receives a copy of it behind this template's own objects.
            /// </summary>
            internal object[] parentValues;
            /// <summary>
            /// The owning view. It is passed on so that cells can find named elements and attach
            /// the checkbox handler.
            /// </summary>
            internal EstimatesAttachmentsView root;

            /// <summary>
            /// Builds one container per outer item. The container holds a RadListView bound to the
            /// item's AttachmentFiles and laid out as a grid. The list's item template is loaded by
            /// AttachmentFileLoader, so cells are built when the list realises items, not here.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var itemTemplate = new DataTemplate();
                var listView = new RadListView();
                var container = new Xamarin.Forms.ContentView();
                // Gives the container its own name scope, so names registered inside the list stay
                // separate from the root's names.
                NameScope.SetNameScope(container, new NameScope());

                // The automation ID is the prefix plus the item's AutomationIndex; an index of 4
                // yields ImagesView_SlideView_AttachmentFiles_4.
                listView.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_SlideView_AttachmentFiles_{0}"));
                listView.SetValue(AutomationProperties.IsInAccessibleTreeProperty, new bool?(true));
                listView.SetBinding(RadListView.ItemsSourceProperty, new Binding("AttachmentFiles"));

                var fileTemplate = new AttachmentFilesLoader.AttachmentFileLoader();
                // Example: with two parent values, values has length 5. Indices 0 to 2 hold the
                // item template, the list view and the container, and the two parents move to
                // indices 3 and 4. FindResource scans in this order, so resources on nearer
                // objects win over outer ones.
                int parentCount = parentValues.Length;
                object[] values = new object[parentCount + 3];
                Array.Copy(parentValues, 0, values, 3, parentCount);
                values[0] = itemTemplate;
                values[1] = listView;
                values[2] = container;
                fileTemplate.parentValues = values;
                fileTemplate.root = root;
                ((IDataTemplate)itemTemplate).LoadTemplate = fileTemplate.LoadDataTemplate;
                listView.ItemTemplate = itemTemplate;

                // OnPlatform picks its value by runtime platform: 10 on iOS and 5 on Android.
                var horizontalSpacing = new OnPlatform<double>();
                horizontalSpacing.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = 10d });
                horizontalSpacing.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = 5d });

                var verticalSpacing = new OnPlatform<double>();
                verticalSpacing.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = 10d });
                verticalSpacing.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = 5d });

                // Three items per row, each 250 units long. Assigning the OnPlatform objects
                // converts them to the current platform's double.
                var layout = new ListViewGridLayout
                {
                    SpanCount = 3,
                    ItemLength = 250d,
                    HorizontalItemSpacing = horizontalSpacing,
                    VerticalItemSpacing = verticalSpacing
                };
                listView.LayoutDefinition = layout;

                // The container, not the list view, is returned, so the new name scope is the root
                // of the template's content.
                container.Content = listView;
                return container;
            }

            internal sealed partial class AttachmentFileTemplate
            {
                /// <summary>
                /// Same pair as the other loaders: the enclosing object chain and the owning view.
                /// </summary>
                internal object[] parentValues;
                internal EstimatesAttachmentsView root;
            }
        }

#pragma warning disable
		private sealed partial class AttachmentFilesLoader
		{
			internal sealed partial class AttachmentFileLoader
			{
				/// <summary>
				/// Enclosing objects, nearest first: this item's template, its list view and its
				/// container, then the outer chain. FindResource relies on this order.
				/// </summary>
				internal object[] parentValues;
				/// <summary>
				/// Owning view. It supplies EstimateAttachmentView as the binding source for
				/// commands, and it supplies the checkbox handler.
				/// </summary>
				internal EstimatesAttachmentsView root;

				/// <summary>
				/// Builds one attachment card per list item: a padded stack, then a shadowed,
				/// rounded frame, then a grid of three rows by three columns. The image fills the
				/// top row with the checkbox over its right column, the description fills the
				/// middle row, and the edit button, date and delete button sit along the bottom.
				/// Item properties bind directly, while commands and editability bind through
				/// EstimateAttachmentView's BindingContext.
				/// </summary>
				internal object LoadDataTemplate()
				{
					var cachedImageView = new CachedImage();
					var checkbox = new CheckBox();
					var editImage = new Button();
					var deleteImage = new Button();
					var grid = new Grid();
					var frame = new Frame();
					var stackLayout = new StackLayout();
					var cell = new ListViewTemplateCell();

					// Each cell gets its own name scope, so the four names below can repeat in
					// every cell. StyleId takes the same name when it is unset.
					var nameScope = new NameScope();
					NameScope.SetNameScope(cell, nameScope);
					((INameScope)nameScope).RegisterName("cachedImageView", cachedImageView);
					if (cachedImageView.StyleId == null) cachedImageView.StyleId = "cachedImageView";
					((INameScope)nameScope).RegisterName("checkbox", checkbox);
					if (checkbox.StyleId == null) checkbox.StyleId = "checkbox";
					((INameScope)nameScope).RegisterName("editImage", editImage);
					if (editImage.StyleId == null) editImage.StyleId = "editImage";
					((INameScope)nameScope).RegisterName("deleteImage", deleteImage);
					if (deleteImage.StyleId == null) deleteImage.StyleId = "deleteImage";

					// Looked up on every cell build. It serves as the binding source for the
					// commands and for IsEditable below.
					var attachmentView = root.FindByName<object>("EstimateAttachmentView");

					cell.SetValue(AutomationProperties.IsInAccessibleTreeProperty, (bool?)true);

					stackLayout.Padding = new Thickness(5d);
					stackLayout.Spacing = 0d;
					stackLayout.VerticalOptions = LayoutOptions.FillAndExpand;
					// Replaces the uniform padding of 5 with 0 on iOS and 5 on Android.
					var stackPadding = new OnPlatform<Thickness>();
					stackPadding.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = "0" });
					stackPadding.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = "5" });
					stackLayout.Padding = stackPadding;

					frame.Visual = VisualMarker.Material;
					frame.HasShadow = true;
					frame.Padding = new Thickness(0d);
					frame.CornerRadius = 5f;
					frame.VerticalOptions = LayoutOptions.FillAndExpand;

					grid.RowSpacing = 0d;
					grid.ColumnSpacing = 0d;
					grid.VerticalOptions = LayoutOptions.FillAndExpand;
					// Rows: the image takes the leftover height, then 42 for the description and
					// 35 for the buttons and date. Columns: 40 on each side for a button or the
					// checkbox, with the middle column taking the rest.
					grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
					grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(42d) });
					grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35d) });
					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40d) });
					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40d) });

					cachedImageView.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_AttachmentFiles_Image_{0}"));
					Grid.SetRow(cachedImageView, 0);
					Grid.SetColumnSpan(cachedImageView, 3);
					// The source comes from ThumbnailUrl through a converter found in the resource
					// chain. FindResource throws if neither the chain nor the application defines
					// the key.
					cachedImageView.SetBinding(CachedImage.SourceProperty, new Binding("ThumbnailUrl", converter: (IValueConverter)FindResource("ImageFileToImageSourceConverter")));
					cachedImageView.BackgroundColor = Color.Transparent;
					cachedImageView.Aspect = Aspect.AspectFill;
					cachedImageView.HeightRequest = 130d;
					cachedImageView.IsEnabled = true;
					cachedImageView.CacheType = FFImageLoading.Cache.CacheType.All;

					// When the item's IsOffline matches the trigger value, the source switches to
					// the item's FileStream, converted from bytes. When it stops matching, the
					// ThumbnailUrl binding applies again.
					var offlineTrigger = new DataTrigger(typeof(CachedImage))
					{
						Binding = new Binding("IsOffline"),
						Value = "true"
					};
					offlineTrigger.Setters.Add(new Setter
					{
						Property = CachedImage.SourceProperty,
						Value = new Binding("FileStream", converter: (IValueConverter)FindResource("ByteToImageSourceConverter"))
					});
					cachedImageView.Triggers.Add(offlineTrigger);

					var expandTap = new TapGestureRecognizer();
					expandTap.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_AttachmentFiles_ExpandImageCommand_{0}"));
					// The command is on the view-level binding context; the "." binding passes the
					// tapped item itself as the parameter.
					expandTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ExpandImageAttachmentCommand", source: attachmentView));
					expandTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
					expandTap.NumberOfTapsRequired = 1;
					cachedImageView.GestureRecognizers.Add(expandTap);
					grid.Children.Add(cachedImageView);

					// Placed in row 0, column 2, the checkbox overlays the image's top-right
					// corner. The 1.65 scale on both axes enlarges it, and the translation nudges
					// it 2 units to the right.
					Grid.SetRow(checkbox, 0);
					Grid.SetColumn(checkbox, 2);
					checkbox.Visual = VisualMarker.Material;
					checkbox.HorizontalOptions = LayoutOptions.Start;
					checkbox.VerticalOptions = LayoutOptions.Start;
					checkbox.TranslationX = 2d;
					checkbox.ScaleX = 1.65d;
					// Toggling writes back to the item's IsSelected, and the CheckedChanged
					// handler then marks the view model as edited.
					checkbox.SetBinding(CheckBox.IsCheckedProperty, new Binding("IsSelected"));
					checkbox.CheckedChanged += root.checkbox_CheckedChanged;
					checkbox.BackgroundColor = Color.Transparent;
					checkbox.ScaleY = 1.65d;
					checkbox.Color = (Color)FindResource("BlueButtonColor");
					// The checkbox is disabled whenever the view-level model's IsEditable is
					// false.
					checkbox.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.IsEditable", source: attachmentView));

					// While checked, the color is BlueButtonColor. When the view model is not
					// editable, the next trigger sets DarkGrayColor.
					var checkedTrigger = new DataTrigger(typeof(CheckBox))
					{
						Binding = new Binding("IsChecked", source: checkbox),
						Value = "True"
					};
					checkedTrigger.Setters.Add(new Setter { Property = CheckBox.ColorProperty, Value = FindResource("BlueButtonColor") });
					checkbox.Triggers.Add(checkedTrigger);

					var notEditableTrigger = new DataTrigger(typeof(CheckBox))
					{
						Binding = new Binding("BindingContext.IsEditable", source: attachmentView),
						Value = "False"
					};
					notEditableTrigger.Setters.Add(new Setter { Property = CheckBox.ColorProperty, Value = FindResource("DarkGrayColor") });
					checkbox.Triggers.Add(notEditableTrigger);
					grid.Children.Add(checkbox);

					// The description spans all of row 1. It is capped at 42 units high and three
					// lines, and overflowing text is cut at the end.
					var descriptionLabel = new Label();
					descriptionLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_AttachmentFiles_Description_{0}"));
					Grid.SetRow(descriptionLabel, 1);
					Grid.SetColumnSpan(descriptionLabel, 3);
					descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
					descriptionLabel.TextColor = (Color)FindResource("DarkestGrayColor");
					descriptionLabel.FontSize = (double)FindResource("LittleSize");
					descriptionLabel.Margin = new Thickness(8d, 5d, 8d, 10d);
					descriptionLabel.HeightRequest = 42d;
					descriptionLabel.MaxLines = 3;
					descriptionLabel.LineBreakMode = LineBreakMode.TailTruncation;
					grid.Children.Add(descriptionLabel);

					// The edit button in the bottom-left cell sends the item to
					// EditAttachmentCommand. Its text is a MaterialIcon glyph styled by
					// ActionButtonStyle.
					editImage.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_AttachmentFiles_EditImage_{0}"));
					Grid.SetRow(editImage, 2);
					Grid.SetColumn(editImage, 0);
					editImage.Margin = new Thickness(0d);
					editImage.Style = (Style)FindResource("ActionButtonStyle");
					editImage.Text = global::FSMobileApp.ViewModels.Base.MaterialIcon.Edit;
					editImage.HorizontalOptions = LayoutOptions.Start;
					editImage.WidthRequest = 35d;
					editImage.SetBinding(Button.CommandProperty, new Binding("BindingContext.EditAttachmentCommand", source: attachmentView));
					editImage.SetBinding(Button.CommandParameterProperty, new Binding("."));
					editImage.Padding = new Thickness(0d);
					editImage.Visual = VisualMarker.Default;
					grid.Children.Add(editImage);

					var dateLabel = new Label();
					dateLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_AttachmentFiles_CreatedDateString_{0}"));
					Grid.SetRow(dateLabel, 2);
					Grid.SetColumn(dateLabel, 1);
					dateLabel.Style = (Style)FindResource("LabelStyle");
					// The item's DateTime is shown as a two-digit month, a two-digit day and a
					// four-digit year, separated by slashes.
					dateLabel.SetBinding(Label.TextProperty, new Binding("DateTime", stringFormat: "{0:MM/dd/yyyy}"));
					grid.Children.Add(dateLabel);

					// The delete button mirrors the edit button in the bottom-right cell, aligned
					// to the end, and calls DeleteAttachmentCommand with the item.
					deleteImage.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_AttachmentFiles_DeleteImage_{0}"));
					Grid.SetRow(deleteImage, 2);
					Grid.SetColumn(deleteImage, 2);
					deleteImage.Margin = new Thickness(0d);
					deleteImage.Padding = new Thickness(0d);
					deleteImage.Style = (Style)FindResource("ActionButtonStyle");
					deleteImage.Text = global::FSMobileApp.ViewModels.Base.MaterialIcon.Delete;
					deleteImage.HorizontalOptions = LayoutOptions.End;
					deleteImage.WidthRequest = 35d;
					deleteImage.SetBinding(Button.CommandProperty, new Binding("BindingContext.DeleteAttachmentCommand", source: attachmentView));
					deleteImage.SetBinding(Button.CommandParameterProperty, new Binding("."));
					deleteImage.Visual = VisualMarker.Default;
					grid.Children.Add(deleteImage);

					// Assembled bottom-up: the grid goes into the frame, the frame into the stack,
					// and the stack becomes the cell's view.
					frame.Content = grid;
					stackLayout.Children.Add(frame);
					cell.View = stackLayout;
					return cell;
				}

				/// <summary>
				/// Scans parentValues in order and returns the value from the first VisualElement
				/// whose Resources contains the key. Non-visual entries, such as the DataTemplate,
				/// are skipped. If none has the key it falls back to application resources, and if
				/// those lack it too it throws KeyNotFoundException naming the key, so the cell
				/// build fails.
				/// </summary>
				private object FindResource(string key)
				{
					foreach (var parent in parentValues)
					{
						if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var elementValue))
							return elementValue;
					}
					if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
						return appValue;
					throw new KeyNotFoundException("StaticResource not found for key " + key);
				}
			}
		}

        private sealed partial class AttachmentGridTemplate
        {
            /// <summary>
            /// Enclosing chain, nearest first, used to build the chain for the item loader below.
            /// </summary>
            internal object[] parentValues;
            internal EstimatesAttachmentsView root;

            // Builds the attachments grid shown for each item of the outer template.
            internal object LoadDataTemplate()
            {
                // Same shape as the AttachmentFiles list, but bound to the item's Attachments,
                // with each property set as a bindable value. Cells come from the view's own
                // CreateAttachmentTemplateCell.
                var container = new ContentView();

                var radListView = new RadListView();
                radListView.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_SlideView_AttachmentFiles_{0}"));
                radListView.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                radListView.SetBinding(RadListView.ItemsSourceProperty, new Binding("Attachments"));

                var itemTemplateLoader = new AttachmentCellTemplate();
                // The loader method is the template factory, so each realised item calls it. Its
                // fields are set below, before the template is attached to the list.
                var itemTemplate = new DataTemplate(itemTemplateLoader.LoadDataTemplate);

                // Same chaining as the other template: three new slots, then the parents shifted
                // up by three.
                var values = new object[parentValues.Length + 3];
                Array.Copy(parentValues, 0, values, 3, parentValues.Length);
                values[0] = itemTemplate;
                values[1] = radListView;
                values[2] = container;
                itemTemplateLoader.parentValues = values;
                itemTemplateLoader.root = root;

                radListView.SetValue(RadListView.ItemTemplateProperty, itemTemplate);

                var gridLayout = new ListViewGridLayout();
                gridLayout.SetValue(ListViewGridLayout.SpanCountProperty, 3);
                gridLayout.SetValue(ListViewLayoutBase.ItemLengthProperty, 250d);

                var horizontalSpacing = new OnPlatform<double>
                {
                    Platforms =
                    {
                        new On { Platform = new List<string> { "iOS" }, Value = 10d },
                        new On { Platform = new List<string> { "Android" }, Value = 5d }
                    }
                };
                // The explicit cast resolves the platform value once, here: 10 on iOS and 5 on
                // Android.
                gridLayout.SetValue(ListViewLayoutBase.HorizontalItemSpacingProperty, (double)horizontalSpacing);

                var verticalSpacing = new OnPlatform<double>
                {
                    Platforms =
                    {
                        new On { Platform = new List<string> { "iOS" }, Value = 10d },
                        new On { Platform = new List<string> { "Android" }, Value = 5d }
                    }
                };
                gridLayout.SetValue(ListViewLayoutBase.VerticalItemSpacingProperty, (double)verticalSpacing);

                radListView.SetValue(RadListView.LayoutDefinitionProperty, gridLayout);
                container.SetValue(ContentView.ContentProperty, radListView);
                return container;
            }

            internal sealed partial class AttachmentCellTemplate
            {
                /// <summary>
                /// Set by AttachmentGridTemplate before the template is attached.
                /// </summary>
                internal object[] parentValues;
                internal EstimatesAttachmentsView root;

                // Each item of the attachments grid is the view's attachment cell.
                internal object LoadDataTemplate()
                {
                    // A new cell tree is built on every call, and its command bindings use root as
                    // their source.
                    return root.CreateAttachmentTemplateCell();
                }
            }
        }

        /// <summary>
        /// Wraps the cell builder in a factory template, so each realised item gets its own cell
        /// tree.
        /// </summary>
        private DataTemplate CreateAttachmentItemTemplate()
        {
            return new DataTemplate(() => CreateAttachmentTemplateCell());
        }

        /// <summary>
        /// Builds the same card layout as AttachmentFileLoader with different bindings: the image
        /// comes from AttachmentPath, a tap calls SelectFullImageCommand, edit calls
        /// EditPricebookAttachmentCommand, and the date comes from CreateDate. This card has no
        /// delete button. Commands and IsEditable bind through this view's BindingContext, and
        /// resources come from GetResource.
        /// </summary>
        private ListViewTemplateCell CreateAttachmentTemplateCell()
        {
            var cell = new ListViewTemplateCell();
            AutomationProperties.SetIsInAccessibleTree(cell, true);

            // Padding is 5 on Android and 0 elsewhere, chosen once when the cell is built.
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
            // Sizes match the other card: rows of star, 42 and 35 height, and columns of 40, star
            // and 40 width.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(42) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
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
            cachedImageView.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_AttachmentFiles_Image_{0}"));
            Grid.SetRow(cachedImageView, 0);
            Grid.SetColumnSpan(cachedImageView, 3);
            cachedImageView.SetBinding(CachedImage.SourceProperty, new Binding("AttachmentPath", converter: (IValueConverter)GetResource("ImageFileToImageSourceConverter")));

            // Offline items show their FileStream bytes in place of the path-based source while
            // the trigger matches.
            var offlineTrigger = new DataTrigger(typeof(CachedImage))
            {
                Binding = new Binding("IsOffline"),
                Value = "true"
            };
            offlineTrigger.Setters.Add(new Setter
            {
                Property = CachedImage.SourceProperty,
                Value = new Binding("FileStream", converter: (IValueConverter)GetResource("ByteToImageSourceConverter"))
            });
            cachedImageView.Triggers.Add(offlineTrigger);

            var expandImageTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            expandImageTap.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_AttachmentFiles_ExpandImageCommand_{0}"));
            // The source is this view, so the path reaches its binding context, while "." passes
            // the tapped attachment item.
            expandImageTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectFullImageCommand", source: this));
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
            // Overlays the image's top-right corner. Toggling writes IsSelected and marks the view
            // model as edited.
            Grid.SetRow(checkbox, 0);
            Grid.SetColumn(checkbox, 2);
            checkbox.SetBinding(CheckBox.IsCheckedProperty, new Binding("IsSelected"));
            checkbox.CheckedChanged += checkbox_CheckedChanged;
            checkbox.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.IsEditable", source: this));

            var checkedTrigger = new DataTrigger(typeof(CheckBox))
            {
                Binding = new Binding("IsChecked", source: checkbox),
                Value = "True"
            };
            checkedTrigger.Setters.Add(new Setter { Property = CheckBox.ColorProperty, Value = GetResource("BlueButtonColor") });
            checkbox.Triggers.Add(checkedTrigger);

            // When the view model is not editable, the checkbox is both disabled and drawn in
            // DarkGrayColor.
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
            // The bottom-left edit action takes the item as its parameter. The bottom-right cell
            // stays empty in this card.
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
            // Shown as month, day and four-digit year, separated by slashes.
            createdDateLabel.SetBinding(Label.TextProperty, new Binding("CreateDate", stringFormat: "{0:MM/dd/yyyy}"));
            grid.Children.Add(createdDateLabel);

            frame.Content = grid;
            container.Children.Add(frame);
            cell.View = container;
            return cell;
        }

        /// <summary>
        /// Looks in this view's own Resources first, then indexes the application's dictionary
        /// directly. A key found in neither makes the dictionary's indexer throw.
        /// </summary>
        private object GetResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }
    }
}
