using System.Collections.ObjectModel;
using System.Linq;
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using FSMobileApp.ViewModels.Base;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
namespace FSMobileApp.Views
{
    public partial class ImagesView : WorkOrderBaseView
    {
        /// <summary>
        /// Rebuilds AttachmentFiles from the AttachmentFilesCopy list, so each filter starts from
        /// the full set rather than narrowing the last result. Each description is lowercased
        /// before the Contains test, but filterString is compared as given.
        /// </summary>
        private void FilterAttachments(string filterString)
        {
            ((ImagesViewModel)this.BindingContext).AttachmentFiles = new ObservableCollection<AttachmentModel>(((ImagesViewModel)this.BindingContext).AttachmentFilesCopy.Where(a => a.Description.ToLower().Contains(filterString)));
        }

        /// <summary>
        /// Looks in the page's own resources first and falls back to the application resources, so
        /// a page-level entry overrides an app-wide one with the same key.
        /// </summary>
        private object FindStaticResource(string key)
        {
            object value;
            if (this.Resources != null && this.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            // Unlike TryGetValue, the indexer on the application resources throws when the key is
            // in neither dictionary, so every key used below must exist in one of them.
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Builds in code the card template for one attachment. Every binding path below is
        /// relative to the attachment item, except the command bindings.
        /// </summary>
        private ListViewTemplateCell CreateAttachmentTemplateCell()
        {
            // Looked up once per template build and captured by the three command bindings. If the
            // name is not in this page's scope, this is null.
            object imageView = this.FindByName<object>("ImageView");

            var cell = new ListViewTemplateCell();
            AutomationProperties.SetIsInAccessibleTree(cell, true);

            var stackLayout = new StackLayout
            {
                Padding = new Thickness(5),
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Replaces the padding set in the initializer, so the 5-unit padding only applies on
            // Android.
            stackLayout.Padding = Device.RuntimePlatform == Device.Android ? new Thickness(5) : new Thickness(0);

            var frame = new Frame
            {
                Visual = VisualMarker.Material,
                HasShadow = true,
                Padding = new Thickness(0),
                CornerRadius = 5f,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The picture row and the description row share the height left after the 38-unit
            // button row in a 7.3 to 2.7 ratio, so the picture gets 73% of it.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(7.3, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2.7, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(38) });
            // The 40-unit side columns hold the 35-wide edit and delete buttons. The middle column
            // holds the date.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

            var cachedImageView = new CachedImage { StyleId = "cachedImageView" };
            // Each AutomationId joins a fixed prefix with the item's AutomationIndex, e.g. index 2
            // gives ImagesView_AttachmentFiles_Image_2, so UI tests can address one card.
            cachedImageView.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_AttachmentFiles_Image_{0}"));
            Grid.SetRow(cachedImageView, 0);
            Grid.SetColumnSpan(cachedImageView, 3);
            cachedImageView.SetBinding(CachedImage.SourceProperty, new Binding("FilePath", converter: (IValueConverter)this.FindStaticResource("ImageFileToImageSourceConverter")));
            cachedImageView.BackgroundColor = Color.Transparent;
            cachedImageView.Aspect = Aspect.AspectFill;
            cachedImageView.HeightRequest = 130;
            cachedImageView.IsEnabled = true;
            cachedImageView.ErrorPlaceholder = "notfound.png";
            cachedImageView.CacheType = CacheType.All;

            // When the bound IsOffline is true, this trigger replaces the FilePath binding with
            // one on the stored bytes in FileStream, so offline cards show the picture without the
            // file. When it turns false again, the setter is removed and the FilePath binding is
            // back in effect.
            var offlineTrigger = new DataTrigger(typeof(CachedImage))
            {
                Binding = new Binding("IsOffline"),
                Value = "true"
            };
            offlineTrigger.Setters.Add(new Setter
            {
                Property = CachedImage.SourceProperty,
                Value = new Binding("FileStream", converter: (IValueConverter)this.FindStaticResource("ByteToImageSourceConverter"))
            });
            cachedImageView.Triggers.Add(offlineTrigger);

            var expandImageTap = new TapGestureRecognizer();
            expandImageTap.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_AttachmentFiles_ExpandImageCommand_{0}"));
            // Cells take the item as BindingContext, so the command is read from the named page
            // element's BindingContext through the source. The item itself goes as the parameter,
            // so the view model knows which attachment was tapped.
            expandImageTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ExpandImageCommand", source: imageView));
            expandImageTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            expandImageTap.NumberOfTapsRequired = 1;
            cachedImageView.GestureRecognizers.Add(expandImageTap);
            grid.Children.Add(cachedImageView);

            var descriptionLabel = new Label();
            descriptionLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_AttachmentFiles_Description_{0}"));
            Grid.SetRow(descriptionLabel, 1);
            Grid.SetColumnSpan(descriptionLabel, 3);
            descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
            descriptionLabel.TextColor = (Color)this.FindStaticResource("DarkestGrayColor");
            descriptionLabel.FontSize = (double)this.FindStaticResource("LittleSize");
            descriptionLabel.Margin = new Thickness(8, 5, 8, 10);
            // A fixed height together with MaxLines 3 and tail truncation keeps long descriptions
            // from changing the card height.
            descriptionLabel.HeightRequest = 42;
            descriptionLabel.MaxLines = 3;
            descriptionLabel.LineBreakMode = LineBreakMode.TailTruncation;
            grid.Children.Add(descriptionLabel);

            var editImage = new Button { StyleId = "editImage" };
            editImage.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_AttachmentFiles_EditImage_{0}"));
            Grid.SetRow(editImage, 2);
            Grid.SetColumn(editImage, 0);
            editImage.Margin = new Thickness(0);
            editImage.Style = (Style)this.FindStaticResource("ActionButtonStyle");
            editImage.Text = MaterialIcon.Edit;
            editImage.SetBinding(Button.CommandProperty, new Binding("BindingContext.EditCommand", source: imageView));
            editImage.SetBinding(Button.CommandParameterProperty, new Binding("."));
            editImage.HorizontalOptions = LayoutOptions.Start;
            editImage.WidthRequest = 35;
            editImage.Padding = new Thickness(0);
            editImage.Visual = VisualMarker.Default;
            grid.Children.Add(editImage);

            var createdDateLabel = new Label();
            createdDateLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_AttachmentFiles_CreatedDateString_{0}"));
            Grid.SetRow(createdDateLabel, 2);
            Grid.SetColumn(createdDateLabel, 1);
            createdDateLabel.Style = (Style)this.FindStaticResource("LabelStyle");
            createdDateLabel.SetBinding(Label.TextProperty, new Binding("CreatedDateString"));
            grid.Children.Add(createdDateLabel);

            var deleteImage = new Button { StyleId = "deleteImage" };
            deleteImage.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_AttachmentFiles_DeleteImage_{0}"));
            Grid.SetRow(deleteImage, 2);
            Grid.SetColumn(deleteImage, 2);
            deleteImage.Margin = new Thickness(0);
            deleteImage.Padding = new Thickness(0);
            deleteImage.HorizontalOptions = LayoutOptions.End;
            deleteImage.WidthRequest = 35;
            deleteImage.Style = (Style)this.FindStaticResource("ActionButtonStyle");
            deleteImage.Text = MaterialIcon.Delete;
            deleteImage.SetBinding(Button.CommandProperty, new Binding("BindingContext.DeleteCommand", source: imageView));
            deleteImage.SetBinding(Button.CommandParameterProperty, new Binding("."));
            deleteImage.Visual = VisualMarker.Default;
            grid.Children.Add(deleteImage);

            frame.Content = grid;
            stackLayout.Children.Add(frame);
            cell.View = stackLayout;
            return cell;
        }
    }
}
