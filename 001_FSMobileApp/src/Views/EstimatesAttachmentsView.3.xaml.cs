#pragma warning disable
using System.Collections.Generic;
using FFImageLoading.Forms;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FSMobileApp.Views
{
	public partial class EstimatesAttachmentsView : global::Xamarin.Forms.ContentView
	{
		private sealed partial class bx
		{
			internal sealed partial class bz
			{
				/// <summary>
				/// Builds one attachment cell: a card with the image, the selection box, the
				/// description, the date, and edit and delete buttons. A new tree is returned on
				/// each call, so cells never share controls.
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

					var nameScope = new NameScope();
					// Each cell gets its own name scope, so the same names can be registered in
					// every cell without clashing between rows.
					NameScope.SetNameScope(cell, nameScope);
					((INameScope)nameScope).RegisterName("cachedImageView", cachedImageView);
					// StyleId falls back to the registered name only when nothing set it earlier.
					if (cachedImageView.StyleId == null) cachedImageView.StyleId = "cachedImageView";
					((INameScope)nameScope).RegisterName("checkbox", checkbox);
					if (checkbox.StyleId == null) checkbox.StyleId = "checkbox";
					((INameScope)nameScope).RegisterName("editImage", editImage);
					if (editImage.StyleId == null) editImage.StyleId = "editImage";
					((INameScope)nameScope).RegisterName("deleteImage", deleteImage);
					if (deleteImage.StyleId == null) deleteImage.StyleId = "deleteImage";

					// The cell's BindingContext is the attachment item. Bindings that need the
					// hosting screen's commands or IsEditable use this named view as their source
					// and go through its BindingContext.
					var attachmentView = root.FindByName<object>("EstimateAttachmentView");

					cell.SetValue(AutomationProperties.IsInAccessibleTreeProperty, (bool?)true);

					stackLayout.Padding = new Thickness(5d);
					stackLayout.Spacing = 0d;
					stackLayout.VerticalOptions = LayoutOptions.FillAndExpand;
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
					// The rows are the image (fills the remaining height), the description (42)
					// and the action row (35). The columns are 40, the rest, and 40. Edit sits
					// left, the date in the middle, and delete and the checkbox on the right.
					grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
					grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(42d) });
					grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35d) });
					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40d) });
					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40d) });

					// AutomationIndex gives each row its own automation id. For example, index 3
					// yields "ImagesView_AttachmentFiles_Image_3". The other controls follow the
					// same pattern with their own prefix.
					cachedImageView.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_AttachmentFiles_Image_{0}"));
					Grid.SetRow(cachedImageView, 0);
					Grid.SetColumnSpan(cachedImageView, 3);
					// The thumbnail spans all three columns of the top row. The checkbox is later
					// placed over its right column.
					cachedImageView.SetBinding(CachedImage.SourceProperty, new Binding("ThumbnailUrl", converter: (IValueConverter)FindResource("ImageFileToImageSourceConverter")));
					cachedImageView.BackgroundColor = Color.Transparent;
					cachedImageView.Aspect = Aspect.AspectFill;
					cachedImageView.HeightRequest = 130d;
					cachedImageView.IsEnabled = true;
					cachedImageView.CacheType = FFImageLoading.Cache.CacheType.All;

					// When the item reports IsOffline, the setter below replaces the URL source
					// with the stored FileStream bytes. When the condition stops matching, the URL
					// binding applies again.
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
					expandTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ExpandImageAttachmentCommand", source: attachmentView));
					// "." passes the attachment item itself to the command, so the host knows
					// which attachment was tapped. The edit and delete buttons do the same.
					expandTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
					expandTap.NumberOfTapsRequired = 1;
					cachedImageView.GestureRecognizers.Add(expandTap);
					grid.Children.Add(cachedImageView);

					Grid.SetRow(checkbox, 0);
					Grid.SetColumn(checkbox, 2);
					checkbox.Visual = VisualMarker.Material;
					checkbox.HorizontalOptions = LayoutOptions.Start;
					checkbox.VerticalOptions = LayoutOptions.Start;
					// The scale enlarges the box by 1.65 in both directions, and the translation
					// nudges it 2 units right inside its 40-wide column.
					checkbox.TranslationX = 2d;
					checkbox.ScaleX = 1.65d;
					checkbox.SetBinding(CheckBox.IsCheckedProperty, new Binding("IsSelected"));
					// The root view's handler runs on every change, including changes pushed in
					// from the IsSelected binding.
					checkbox.CheckedChanged += root.checkbox_CheckedChanged;
					checkbox.BackgroundColor = Color.Transparent;
					checkbox.ScaleY = 1.65d;
					checkbox.Color = (Color)FindResource("BlueButtonColor");
					// Selection is only possible while the hosting screen reports IsEditable.
					checkbox.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.IsEditable", source: attachmentView));

					var checkedTrigger = new DataTrigger(typeof(CheckBox))
					{
						Binding = new Binding("IsChecked", source: checkbox),
						Value = "True"
					};
					checkedTrigger.Setters.Add(new Setter { Property = CheckBox.ColorProperty, Value = FindResource("BlueButtonColor") });
					checkbox.Triggers.Add(checkedTrigger);

					// While the screen is not editable, the box is drawn in the gray resource
					// colour instead of blue.
					var notEditableTrigger = new DataTrigger(typeof(CheckBox))
					{
						Binding = new Binding("BindingContext.IsEditable", source: attachmentView),
						Value = "False"
					};
					notEditableTrigger.Setters.Add(new Setter { Property = CheckBox.ColorProperty, Value = FindResource("DarkGrayColor") });
					checkbox.Triggers.Add(notEditableTrigger);
					grid.Children.Add(checkbox);

					var descriptionLabel = new Label();
					descriptionLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_AttachmentFiles_Description_{0}"));
					Grid.SetRow(descriptionLabel, 1);
					Grid.SetColumnSpan(descriptionLabel, 3);
					descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
					descriptionLabel.TextColor = (Color)FindResource("DarkestGrayColor");
					descriptionLabel.FontSize = (double)FindResource("LittleSize");
					descriptionLabel.Margin = new Thickness(8d, 5d, 8d, 10d);
					// 42 matches the fixed height of the description row. Longer text is cut at
					// the end after at most three lines.
					descriptionLabel.HeightRequest = 42d;
					descriptionLabel.MaxLines = 3;
					descriptionLabel.LineBreakMode = LineBreakMode.TailTruncation;
					grid.Children.Add(descriptionLabel);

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
					// Shows the date as two-digit month, two-digit day and four-digit year,
					// separated by slashes.
					dateLabel.SetBinding(Label.TextProperty, new Binding("DateTime", stringFormat: "{0:MM/dd/yyyy}"));
					grid.Children.Add(dateLabel);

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

					frame.Content = grid;
					stackLayout.Children.Add(frame);
					cell.View = stackLayout;
					return cell;
				}

				/// <summary>
				/// Looks a key up the way StaticResource would. The parents in parentValues are
				/// checked in order and the first match wins, then the application resources are
				/// checked. If the key is missing everywhere, it throws KeyNotFoundException, so
				/// the cell cannot be built.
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
	}
}
