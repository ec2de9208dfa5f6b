using Acr.UserDialogs;
using AutoMapper;
using Xamarin.Essentials;
using Xamarin.Forms;
using FSMobileApp.DependencyInjection;
using FSMobileApp.Models.Constants;
using FSMobileApp.Resources.i18n;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using Permission = Plugin.Permissions.Abstractions.Permission;

namespace FSMobileApp.Views
{
    public partial class AddImagesView : WorkOrderBaseView
    {
        private sealed partial class av
        {
            #region Private Methods And Functions
            /// <summary>
            /// Builds one tile: a fixed 150-unit row holding the placeholder, a transparent add
            /// button over it, and the photo grid, all stacked in the same cell.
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
                // The AutomationIndex binding gives every control a per-tile id, so for index 2
                // this gives "AddImagesView_InsertPhoto_2".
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
                // The placeholder and the add button show while DefaultItem is true; the photo and
                // delete button show while ImageItem is true, so both pairs can be visible at once
                // if both flags are set.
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
                // Added after the placeholder so it sits on top and takes the taps.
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
                // The command is taken from the BindingContext of the element named "AddImages",
                // found through FindReference, because the tile's own BindingContext is its item.
                // If no parent defines that name, the source is null and the button gets no
                // command.
                deleteImage.SetBinding(Button.CommandProperty, new Binding("BindingContext.DeleteCommand", source: FindReference("AddImages")));
                // "." passes the tile's whole item, so the screen's DeleteCommand knows which
                // photo to remove.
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

                // Each tile gets its own name scope so "deleteImage" is registered once per tile,
                // and tiles don't clash over the same name.
                var nameScope = new Xamarin.Forms.Internals.NameScope();
                Xamarin.Forms.Internals.NameScope.SetNameScope(grid, nameScope);
                ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("deleteImage", deleteImage);

                return grid;
            }

            /// <summary>
            /// Returns the first element named name found by FindByName across parentValues in
            /// their order, or null when parentValues is null or none of them has it.
            /// </summary>
            private object FindReference(string name)
            {
                if (parentValues == null)
                    return null;

                foreach (var parent in parentValues)
                {
                    if (parent is Element element && element.FindByName<object>(name) is object found)
                        return found;
                }

                return null;
            }

            #endregion
        }
    }
}
