using FFImageLoading.Cache;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ServiceItemDetailView : ContentView
	{
		public ServiceItemDetailView ()
		{
			InitializeComponent ();
		}

		private DataTemplate CreateAttachmentTemplate ()
		{
			return new DataTemplate (() =>
			{
				var grid = new Grid { RowSpacing = 0 };
				grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (80) });

				var frame = new Frame
				{
					Padding = new Thickness (0, 5),
					Margin = new Thickness (0, 10, 0, 0),
					HasShadow = false,
					BorderColor = Color.Transparent,
					CornerRadius = 10
				};

				// Only the selected item gets the blue border.
				var selectedTrigger = new DataTrigger (typeof (Frame))
				{
					Binding = new Binding ("IsSelected"),
					Value = "true"
				};
				selectedTrigger.Setters.Add (new Setter { Property = Frame.BorderColorProperty, Value = FindResource ("ShadowBlueColor") });
				frame.Triggers.Add (selectedTrigger);

				var unselectedTrigger = new DataTrigger (typeof (Frame))
				{
					Binding = new Binding ("IsSelected"),
					Value = "false"
				};
				unselectedTrigger.Setters.Add (new Setter { Property = Frame.BorderColorProperty, Value = Color.Transparent });
				frame.Triggers.Add (unselectedTrigger);

				// A path that fails to load shows notfound.png instead.
				var image = new CachedImage
				{
					Aspect = Aspect.AspectFit,
					WidthRequest = 70,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					CacheType = CacheType.All,
					ErrorPlaceholder = ImageSource.FromFile ("notfound.png")
				};
				// AutomationIndex 3 gives "AttachmentsList_AttachmentPath3"; the button's id below
				// gives "AttachmentsList_ImageTapCommand_3".
				image.SetBinding (AutomationIdProperty, new Binding ("AutomationIndex", stringFormat: "AttachmentsList_AttachmentPath{0}"));
				image.SetBinding (CachedImage.SourceProperty, new Binding ("AttachmentPath"));
				frame.Content = image;
				grid.Children.Add (frame);

				// Transparent button added after the frame shares its grid cell, so it sits on top
				// and takes the tap for the whole thumbnail, passing the bound attachment item to
				// the page's ImageTapCommand.
				var button = new Button
				{
					BackgroundColor = Color.Transparent,
					Text = "",
					Visual = VisualMarker.Default
				};
				button.SetBinding (AutomationIdProperty, new Binding ("AutomationIndex", stringFormat: "AttachmentsList_ImageTapCommand_{0}"));
				button.SetBinding (Button.CommandProperty, new Binding ("ImageTapCommand", source: FindByName ("ServiceItemDetailsPage")));
				button.SetBinding (Button.CommandParameterProperty, new Binding ("."));
				grid.Children.Add (button);

				return grid;
			});
		}

		/// <summary>
		/// Looks in this view's resources first, then the application's; returns null when neither
		/// has the key.
		/// </summary>
		private object FindResource (string key)
		{
			if (Resources != null && Resources.TryGetValue (key, out var value))
				return value;
			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue (key, out value))
				return value;
			return null;
		}
	}
}
