/*
 * Builds the add-images page entirely in code. It has a navigation bar with cancel and done
 * actions, an image count header, a four-column grid of attachment tiles and a description editor.
 * Over these sits an overlay offering gallery or camera. Commands, texts and visibility come from
 * bindings to the view model that the locator wires onto the page. Size changes write the
 * attachment area's height back into the view model and announce it through the messaging center.
 * A nested loader builds each attachment tile and finds the page by its registered name to reach
 * the delete command.
 */
using FFImageLoading.Forms;
using FSMobileApp.Helpers;
using FSMobileApp.Renderer;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.LatestVersion;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Forms.Color;
using System;
using System.ComponentModel;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Extension;
using FSMobileApp.Behaviors;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Essentials;
using Acr.UserDialogs;
using AutoMapper;
using FSMobileApp.ViewModels;
using Permission = Plugin.Permissions.Abstractions.Permission;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddImagesView : WorkOrderBaseView
    {
        public AddImagesView()
        {
            InitializeComponent();
            MoreButton.IsVisible = false;
        }

        /// <summary>
        /// Holds the page itself, registered in its name scope as "AddImages", so bindings with an
        /// explicit source can reach commands on the page's BindingContext.
        /// </summary>
        private AddImagesView AddImages;
        private Button AddImage;
        private MaterialEditor commentEntry;

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Zero sizes can arrive before layout and are skipped. For example, a height of 800
            // gives a CollectionHeight of 600, leaving 200 for the header and description rows.
            if (width > 0 && height > 0)
            {
                (BindingContext as AddImagesViewModel).CollectionHeight = height - 200;
                MessagingCenter.Send<ViewModelBase>(BindingContext as ViewModelBase, "SetCollectionView");
            }
        }

        /// <summary>
        /// Order matters here: the name is registered first, and the page styles are added before
        /// any control looks them up through FindResource.
        /// </summary>
        private void InitializeComponent()
        {
            var nameScope = Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("AddImages", this);
            AddImages = this;

            var resources = new ResourceDictionary();
            Resources = resources;

            var headerLabelStyle = new Style(typeof(Label));
            headerLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = FindResource("MediumSize") });
            headerLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = FindResource("DarkestGrayColor") });
            headerLabelStyle.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            headerLabelStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            headerLabelStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(15, 0, 0, 0) });
            resources.Add("HeaderLabelStyle", headerLabelStyle);

            var iconStyle = new Style(typeof(Label));
            iconStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = FindResource("HugeSize") });
            iconStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = FindResource("LightGrayColor") });
            iconStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = FindResource("MaterialIcon") });
            iconStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            iconStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
            iconStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            resources.Add("IconStyle", iconStyle);

            var cameraButtonStyle = new Style(typeof(Button));
            cameraButtonStyle.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = FindResource("ExtraBigSize") });
            cameraButtonStyle.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = FindResource("WhiteColor") });
            cameraButtonStyle.Setters.Add(new Setter { Property = Button.FontFamilyProperty, Value = FindResource("MaterialIcon") });
            cameraButtonStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = FindResource("BlueColor") });
            cameraButtonStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 80d });
            cameraButtonStyle.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 80d });
            cameraButtonStyle.Setters.Add(new Setter { Property = Button.CornerRadiusProperty, Value = 40 });
            cameraButtonStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.EndAndExpand });
            cameraButtonStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.StartAndExpand });
            resources.Add("CameraButtonStyle", cameraButtonStyle);

            var actionButtonStyle = new Style(typeof(Button));
            actionButtonStyle.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = FindResource("BigSize") });
            actionButtonStyle.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = FindResource("DarkestGrayColor") });
            actionButtonStyle.Setters.Add(new Setter { Property = Button.FontFamilyProperty, Value = FindResource("MaterialIcon") });
            actionButtonStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White });
            actionButtonStyle.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.6 });
            actionButtonStyle.Setters.Add(new Setter { Property = Button.CornerRadiusProperty, Value = 6 });
            actionButtonStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.End });
            actionButtonStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.End });
            resources.Add("ActionButtonStyle", actionButtonStyle);

            SetValue(ViewModelLocator.AutoWireViewModelProperty, true);
            SetValue(NavigationPage.HasNavigationBarProperty, false);

            // Navigation bar
            var navBarGrid = new Grid();
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.6, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.4, GridUnitType.Star) });

            var cancelButton = new Button
            {
                AutomationId = "AddImagesView_CancelNavTitle",
                BackgroundColor = Color.Transparent,
                Text = Translate("CancelNavTitle"),
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                FontSize = (double)FindResource("LargeSize"),
                Visual = VisualMarker.Default
            };
            Grid.SetColumn(cancelButton, 0);
            cancelButton.SetBinding(Button.CommandProperty, "CancelCommand");
            navBarGrid.Children.Add(cancelButton);

            var titleLabel = new Label
            {
                AutomationId = "AddImagesView_NewImagesViewTitle",
                Text = Translate("NewImagesViewTitle"),
                FontAttributes = FontAttributes.Bold,
                Style = (Style)FindResource("NavTitleLabelStyle")
            };
            Grid.SetColumn(titleLabel, 1);
            navBarGrid.Children.Add(titleLabel);

            var doneLabel = new Label
            {
                AutomationId = "AddImagesView_DoneLowerTitle",
                Text = Translate("DoneLowerTitle"),
                TextDecorations = TextDecorations.Underline,
                HorizontalTextAlignment = TextAlignment.End,
                Style = (Style)FindResource("NavTitleLabelStyle")
            };
            Grid.SetColumn(doneLabel, 2);
            var saveTap = new TapGestureRecognizer
            {
                AutomationId = "AddImagesView_SaveCommand",
                NumberOfTapsRequired = 1
            };
            saveTap.SetBinding(TapGestureRecognizer.CommandProperty, "SaveCommand");
            doneLabel.GestureRecognizers.Add(saveTap);
            navBarGrid.Children.Add(doneLabel);

            SetValue(NavBarContentProperty, navBarGrid);

            // Main content
            var scrollView = new ScrollView { VerticalOptions = LayoutOptions.FillAndExpand };

            var mainGrid = new Grid
            {
                Padding = new Thickness(0),
                RowSpacing = 10,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(130) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(130) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var imageCountLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start
            };
            Grid.SetRow(imageCountLayout, 0);
            imageCountLayout.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("Files.Count", converter: (IValueConverter)FindResource("CountToBoolConverter")));

            var imagesTitleLabel = new Label
            {
                AutomationId = "AddImagesView_MBImagesTitle",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Text = Translate("MBImages"),
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(15, 15, 15, 0),
                TextColor = (Color)FindResource("DarkestGrayColor")
            };
            imageCountLayout.Children.Add(imagesTitleLabel);

            var fileCountLabel = new Label
            {
                AutomationId = "AddImagesView_FileCount",
                Margin = new Thickness(0, 15, 15, 0),
                Style = (Style)FindResource("CountLabelStyle"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center
            };
            fileCountLabel.SetBinding(Label.TextProperty, "Files.Count");
            imageCountLayout.Children.Add(fileCountLabel);
            mainGrid.Children.Add(imageCountLayout);

            AddImage = new Button
            {
                AutomationId = "AddImagesView_AddAPhotoIcon",
                Margin = new Thickness(15, 15, 15, 0),
                Style = (Style)FindResource("CameraButtonStyle"),
                Text = MaterialIcon.AddAPhoto,
                Visual = VisualMarker.Default
            };
            Grid.SetRow(AddImage, 0);
            AddImage.SetBinding(Button.CommandProperty, new Binding("BindingContext.PictureOptionCommand", source: AddImages));
            mainGrid.Children.Add(AddImage);

            var attachmentsFrame = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(0)
            };
            Grid.SetRow(attachmentsFrame, 1);
            attachmentsFrame.SetBinding(VisualElement.HeightRequestProperty, "CollectionHeight");

            var attachmentsView = new CollectionView
            {
                AutomationId = "AddImagesView_Attachments",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical) { Span = 4 }
            };
            AutomationProperties.SetIsInAccessibleTree(attachmentsView, true);
            attachmentsView.SetBinding(ItemsView.ItemsSourceProperty, "Attachments");

            var templateLoader = new AttachmentTileTemplate();
            var attachmentTemplate = new DataTemplate(templateLoader.LoadDataTemplate);
            templateLoader.parentValues = new object[] { attachmentTemplate, attachmentsView, attachmentsFrame, mainGrid, scrollView, this };
            templateLoader.root = this;
            attachmentsView.ItemTemplate = attachmentTemplate;

            attachmentsFrame.Content = attachmentsView;
            mainGrid.Children.Add(attachmentsFrame);

            var descriptionLayout = new StackLayout { Padding = new Thickness(0) };
            Grid.SetRow(descriptionLayout, 2);

            var descriptionLabel = new Label
            {
                AutomationId = "AddImagesView_DescriptionStaticTitle",
                Margin = new Thickness(10, 10, 10, 0),
                Text = Translate("DescriptionStaticLabel"),
                Style = (Style)FindResource("HeaderLabelStyle"),
                FontSize = (double)FindResource("MediumSize")
            };
            descriptionLayout.Children.Add(descriptionLabel);

            var descriptionFrame = new MaterialFrame
            {
                ShadowColor = (Color)FindResource("ShadowBlueColor"),
                OutlineColor = (Color)FindResource("ShadowBlueColor"),
                Padding = new Thickness(0, 8),
                Margin = new Thickness(0, 4)
            };

            commentEntry = new MaterialEditor
            {
                AutomationId = "AddImagesView_CommentEditor",
                Margin = new Thickness(10, 0),
                PlaceholderColor = (Color)FindResource("GrayColor"),
                Placeholder = Translate("DescriptionPlaceHolder"),
                BackgroundColor = Color.White,
                FontSize = (double)FindResource("MediumSize"),
                HeightRequest = 80,
                TextColor = (Color)FindResource("DarkestGrayColor")
            };
            commentEntry.SetBinding(Editor.TextProperty, "Description");
            commentEntry.Behaviors.Add(new MaxLengthValidationBehavior { MaxLength = 1024 });

            descriptionFrame.Content = commentEntry;
            descriptionLayout.Children.Add(descriptionFrame);
            mainGrid.Children.Add(descriptionLayout);

            // Picture option overlay
            var overlayBox = new BoxView
            {
                BackgroundColor = Color.FromHex("#717273"),
                Opacity = 0.5,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(overlayBox, 0);
            Grid.SetRowSpan(overlayBox, 5);
            overlayBox.SetBinding(VisualElement.IsVisibleProperty, "PictureOption");
            mainGrid.Children.Add(overlayBox);

            var pictureOptionGrid = new Grid
            {
                Padding = new Thickness(0),
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(pictureOptionGrid, 0);
            Grid.SetRowSpan(pictureOptionGrid, 5);
            pictureOptionGrid.SetBinding(VisualElement.IsVisibleProperty, "PictureOption");
            pictureOptionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(8, GridUnitType.Star) });
            pictureOptionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });

            var pictureButton = new Button
            {
                AutomationId = "AddImagesView_PictureButton",
                BackgroundColor = Color.Transparent,
                Visual = VisualMarker.Default
            };
            Grid.SetRow(pictureButton, 0);
            pictureButton.SetBinding(Button.CommandProperty, "PictureOptionCommand");
            pictureOptionGrid.Children.Add(pictureButton);

            var optionsGrid = new Grid { BackgroundColor = Color.White };
            Grid.SetRow(optionsGrid, 1);
            optionsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            optionsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(9, GridUnitType.Star) });
            optionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
            optionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
            optionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
            optionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });

            var handleBox = new BoxView
            {
                BackgroundColor = Color.FromHex("#D8D8D8"),
                Margin = new Thickness(0, 10, 0, 0),
                HeightRequest = 4,
                CornerRadius = new CornerRadius(2),
                WidthRequest = 70,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(handleBox, 0);
            Grid.SetColumnSpan(handleBox, 4);
            optionsGrid.Children.Add(handleBox);

            var galleryGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                RowSpacing = 5
            };
            Grid.SetRow(galleryGrid, 1);
            Grid.SetColumn(galleryGrid, 1);
            galleryGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            galleryGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });

            var galleryImage = new Image
            {
                AutomationId = "AddImagesView_GalleryIcon",
                Source = ImageSource.FromFile("gallery.png"),
                Aspect = Aspect.AspectFit,
                HeightRequest = 55,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(galleryImage, 0);
            galleryGrid.Children.Add(galleryImage);

            var selectPictureLabel = new Label
            {
                AutomationId = "AddImagesView_SelectPicture",
                Text = "Select Picture",
                Margin = new Thickness(0, -4, 0, 0),
                TextColor = Color.Black,
                Style = (Style)FindResource("TabTextLabelStyle")
            };
            Grid.SetRow(selectPictureLabel, 1);
            galleryGrid.Children.Add(selectPictureLabel);
            optionsGrid.Children.Add(galleryGrid);

            var openGalleryButton = new Button
            {
                AutomationId = "AddImagesView_OpenGalleryButton",
                BackgroundColor = Color.Transparent,
                Visual = VisualMarker.Default
            };
            Grid.SetRow(openGalleryButton, 1);
            Grid.SetColumn(openGalleryButton, 1);
            openGalleryButton.SetBinding(Button.CommandProperty, "OpenGalleryCommand");
            optionsGrid.Children.Add(openGalleryButton);

            var cameraGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                RowSpacing = 5
            };
            Grid.SetRow(cameraGrid, 1);
            Grid.SetColumn(cameraGrid, 2);
            cameraGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            cameraGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });

            var cameraImage = new Image
            {
                AutomationId = "AddImagesView_CameraImage",
                Source = ImageSource.FromFile("camera.png"),
                Aspect = Aspect.AspectFit,
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(cameraImage, 0);
            cameraGrid.Children.Add(cameraImage);

            var takePictureLabel = new Label
            {
                AutomationId = "AddImagesView_TakePicture",
                Text = "Take Picture",
                Margin = new Thickness(0, -4, 0, 0),
                TextColor = Color.Black,
                Style = (Style)FindResource("TabTextLabelStyle")
            };
            Grid.SetRow(takePictureLabel, 1);
            cameraGrid.Children.Add(takePictureLabel);
            optionsGrid.Children.Add(cameraGrid);

            var takePictureButton = new Button
            {
                AutomationId = "AddImagesView_TakePictureButton",
                BackgroundColor = Color.Transparent,
                Visual = VisualMarker.Default
            };
            Grid.SetRow(takePictureButton, 1);
            Grid.SetColumn(takePictureButton, 2);
            takePictureButton.SetBinding(Button.CommandProperty, "TakePictureCommand");
            optionsGrid.Children.Add(takePictureButton);

            pictureOptionGrid.Children.Add(optionsGrid);
            mainGrid.Children.Add(pictureOptionGrid);

            scrollView.Content = mainGrid;
            SetValue(MainContentProperty, scrollView);
        }

        /// <summary>
        /// Page resources win over application resources. A key found in neither reaches the
        /// application dictionary's indexer, which throws KeyNotFoundException.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Resolves a localisation key through the markup extension outside XAML, which is why no
        /// service provider is passed.
        /// </summary>
        private static string Translate(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        private sealed partial class AttachmentTileTemplate
        {
            /// <summary>
            /// Elements searched in order by FindReference when a tile binds to the page's
            /// commands.
            /// </summary>
            internal object[] parentValues;
            internal AddImagesView root;
            #region Private Methods And Functions
            /// <summary>
            /// Runs once per item the collection view realises. Each tile is a grid holding two
            /// layers. One is a placeholder with an add button, visible when DefaultItem is set.
            /// The other is the image with a delete button, visible when ImageItem is set.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid()
                {
                    Padding = 10,
                    RowDefinitions =
                    {
                        new RowDefinition
                        {
                            // Parses "150" into an absolute row height of 150 units.
                            Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("150")
                        }
                    }
                };

                //take picture and load controls
                var insertPhotoLabel = new Label
                {
                    Text = MaterialIcon.InsertPhoto,
                    Style = (Style)Application.Current.Resources["IconStyle"],
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // Gives each tile distinct automation ids; for example, an AutomationIndex of 3
                // yields "AddImagesView_InsertPhoto_3".
                insertPhotoLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "AddImagesView_InsertPhoto_{0}"));

                var placeholderFrame = new Frame
                {
                    HasShadow = false,
                    Padding = 1,
                    BackgroundColor = (Color)Application.Current.Resources["LightGrayColor"],
                    Content = new StackLayout
                    {
                        BackgroundColor = Color.White,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                            insertPhotoLabel
                        }
                    }
                };
                placeholderFrame.SetBinding(VisualElement.IsVisibleProperty, "DefaultItem");
                grid.Children.Add(placeholderFrame);

                //Overlay with AddButton and Display Frames
                var addButton = new Button
                {
                    BackgroundColor = Color.Transparent,
                    Visual = VisualMarker.Default,
                };
                addButton.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "AddImagesView_AddButton_{0}"));
                addButton.SetBinding(VisualElement.IsVisibleProperty, "DefaultItem");
                grid.Children.Add(addButton);

                var attachmentImage = new Image
                {
                    Aspect = Aspect.AspectFill
                };
                attachmentImage.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "AddImagesView_AttachmentPath_{0}"));
                Grid.SetRow(attachmentImage, 0);
                attachmentImage.SetBinding(Image.SourceProperty, "AttachmentPath");

                var deleteImage = new Button
                {
                    StyleId = "deleteImage",
                    Style = (Style)Application.Current.Resources["ActionButtonStyle"],
                    Text = MaterialIcon.Delete,
                    Margin = new Thickness(0),
                    WidthRequest = 33,
                    HeightRequest = 35,
                    Padding = new Thickness(0),
                    Visual = VisualMarker.Default,
                };
                deleteImage.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "AddImagesView_DeleteButton_{0}"));
                Grid.SetRow(deleteImage, 0);
                // The page is located by name so the tile can bind to the page's DeleteCommand
                // rather than to its own item.
                deleteImage.SetBinding(Button.CommandProperty, new Binding("BindingContext.DeleteCommand", source: FindReference("AddImages")));
                // "." passes the tile's own item as the command parameter, telling the command
                // which attachment to remove.
                deleteImage.SetBinding(Button.CommandParameterProperty, ".");

                var imageGrid = new Grid
                {
                    RowSpacing = 0,
                    Children =
                    {
                        attachmentImage,
                        deleteImage
                    }
                };
                imageGrid.SetBinding(VisualElement.IsVisibleProperty, "ImageItem");
                grid.Children.Add(imageGrid);

                // A fresh scope per tile lets every tile register "deleteImage" without clashing
                // with the others.
                var nameScope = new Xamarin.Forms.Internals.NameScope();
                Xamarin.Forms.Internals.NameScope.SetNameScope(grid, nameScope);
                ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("deleteImage", deleteImage);

                return grid;
            }

            private object FindReference(string name)
            {
                // With no parents to search, the delete binding gets a null source.
                if (parentValues == null)
                    return null;

                foreach (var parent in parentValues)
                {
                    // The "is object" pattern also rejects null, so a miss moves on to the next
                    // parent, and the first match wins.
                    if (parent is Element element && element.FindByName<object>(name) is object found)
                        return found;
                }

                return null;
            }

            #endregion
        }
    }
}
