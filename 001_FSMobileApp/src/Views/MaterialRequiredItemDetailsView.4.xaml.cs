using System.Linq;
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
	[XamlFilePath("Views/MaterialRequiredItemDetailsView.xaml")]
	public partial class MaterialRequiredItemDetailsView : ContentView
	{
		public MaterialRequiredItemDetailsView()
		{
		}

		private DataTemplate CreateAttachmentItemTemplate()
		{
			return new DataTemplate(() =>
			{
				var grid = new Grid { RowSpacing = 0 };
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80) });

				var frame = new Frame
				{
					Padding = new Thickness(0, 5),
					Margin = new Thickness(0, 10, 0, 0),
					HasShadow = false,
					BorderColor = Color.Transparent,
					CornerRadius = 10f
				};

				var selectedTrigger = new DataTrigger(typeof(Frame))
				{
					Binding = new Binding("IsSelected"),
					Value = "true"
				};
				selectedTrigger.Setters.Add(new Setter
				{
					Property = Frame.BorderColorProperty,
					Value = GetResource("ShadowBlueColor")
				});
				frame.Triggers.Add(selectedTrigger);

				var unselectedTrigger = new DataTrigger(typeof(Frame))
				{
					Binding = new Binding("IsSelected"),
					Value = "false"
				};
				unselectedTrigger.Setters.Add(new Setter
				{
					Property = Frame.BorderColorProperty,
					Value = Color.Transparent
				});
				frame.Triggers.Add(unselectedTrigger);

				var image = new CachedImage
				{
					Aspect = Aspect.AspectFit,
					WidthRequest = 70,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					CacheType = CacheType.All,
					ErrorPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("notfound.png")
				};
				// For example, AutomationIndex 3 gives "AttachmentsList_AttachmentPath_3".
				image.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "AttachmentsList_AttachmentPath_{0}"));
				image.SetBinding(CachedImage.SourceProperty, new Binding("AttachmentPath"));

				frame.Content = image;
				grid.Children.Add(frame);

				// The button shares the frame's grid cell and is added after it, so it lies on top
				// and takes the tap; it is transparent and has no text, so the image shows
				// through.
				var button = new Button
				{
					BackgroundColor = Color.Transparent,
					Text = ""
				};
				button.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "AttachmentsList_ImageTap_{0}"));
				// The command is bound to MaterialRequiredItemDetailsPage because each tile's
				// binding context is the attachment item itself.
				button.SetBinding(Button.CommandProperty, new Binding("ImageTapCommand", source: MaterialRequiredItemDetailsPage));
				// "." passes the tapped attachment item itself as the command parameter.
				button.SetBinding(Button.CommandParameterProperty, new Binding("."));
				button.Visual = VisualMarker.Default;
				grid.Children.Add(button);

				return grid;
			});
		}

		/// <summary>
		/// Looks up the view's resources first, then the application's; returns null when neither
		/// has the key.
		/// </summary>
		private object GetResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
			{
				return value;
			}

			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
			{
				return value;
			}

			return null;
		}
	}
}
