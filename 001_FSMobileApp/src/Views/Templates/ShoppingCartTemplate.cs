/*
 * Builds, in code, the view for one shopping-cart entry: a bordered card showing item number,
 * thumbnail, quantity and price, with a pill-shaped minus/plus control overlapping its lower edge.
 * LoadDataTemplate creates the views and binds them to the entry's properties. Colours, sizes,
 * styles and converters come from FindStaticResource, which checks parentValues and then the
 * application resources. The two buttons take their commands from the element named
 * "ShoppingCartView", which FindReference finds through the name scopes of parentValues. Both
 * lookups iterate parentValues, so it must be set before LoadDataTemplate runs.
 */
using System;
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using FSMobileApp.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
namespace FSMobileApp.Views.Templates {
	public partial class ShoppingCartTemplate : global::Xamarin.Forms.ContentView {
		private sealed partial class CartItemTemplate {
			/// <summary>
			/// Objects searched in array order by both lookups; the first one that holds the key or
			/// name wins.
			/// </summary>
			internal object[] parentValues;
			internal ShoppingCartTemplate root;
			/// <summary>
			/// The card and the quantity control go into the same single cell of rootGrid. The
			/// control is added second, so it draws on top of the card.
			/// </summary>
			internal object LoadDataTemplate () {
				var rootGrid = new Grid {
					Padding = new Thickness (0d, 0d, 20d, 0d),
				};

				// The 40-unit bottom padding keeps card content out of the lower strip, which the
				// quantity control is moved onto.
				var itemFrame = new Frame {
					BorderColor = (Color)FindStaticResource ("LightGrayColor"),
					HeightRequest = 80,
					WidthRequest = 140,
					VerticalOptions = LayoutOptions.Start,
					HasShadow = false,
					Padding = new Thickness (15d, 15d, 15d, 40d),
				};
				// Each of the two triggers turns the border red while its property matches "True".
				// When neither matches, the border stays LightGrayColor.
				itemFrame.Triggers.Add (new DataTrigger (typeof(Frame)) {
					Binding = new Binding ("NewItem"),
					Value = "True",
					Setters = {
						new Setter {
							Property = Frame.BorderColorProperty,
							Value = FindStaticResource ("RedColor"),
						},
					},
				});
				itemFrame.Triggers.Add (new DataTrigger (typeof(Frame)) {
					Binding = new Binding ("ItemEdited"),
					Value = "True",
					Setters = {
						new Setter {
							Property = Frame.BorderColorProperty,
							Value = FindStaticResource ("RedColor"),
						},
					},
				});

				// Row 0 is a fixed 25 units for the item number and row 1 takes the rest. The
				// columns split 4:6: the 110 units left inside the 140-wide frame after 15+15
				// padding give 44 to the thumbnail and 66 to the details.
				var frameGrid = new Grid {
					RowDefinitions = {
						new RowDefinition { Height = new GridLength (25) },
						new RowDefinition { Height = GridLength.Star },
					},
					ColumnDefinitions = {
						new ColumnDefinition { Width = new GridLength (4, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength (6, GridUnitType.Star) },
					},
				};

				var itemNumberLabel = new Label {
					TextColor = (Color)FindStaticResource ("GrayTextColor"),
					FontSize = (double)FindStaticResource ("MidMediumSize"),
					VerticalTextAlignment = TextAlignment.End,
					LineBreakMode = LineBreakMode.TailTruncation,
				};
				// With LineCounter 3 this gives "CartItems_ItemNumber3". The other AutomationIds
				// put an underscore before the number, as in "CartItems_Image_3".
				itemNumberLabel.SetBinding (Element.AutomationIdProperty, new Binding ("LineCounter", stringFormat: "CartItems_ItemNumber{0}"));
				itemNumberLabel.SetBinding (Label.TextProperty, new Binding ("ItemNumber"));
				Grid.SetRow (itemNumberLabel, 0);
				Grid.SetColumnSpan (itemNumberLabel, 2);
				frameGrid.Children.Add (itemNumberLabel);

				var thumbnailImage = new CachedImage {
					BackgroundColor = Color.Transparent,
					Aspect = Aspect.AspectFit,
					CacheType = CacheType.All,
					VerticalOptions = LayoutOptions.Center,
				};
				thumbnailImage.SetBinding (Element.AutomationIdProperty, new Binding ("LineCounter", stringFormat: "CartItems_Image_{0}"));
				// The path is turned into an image source by the shared converter resource.
				thumbnailImage.SetBinding (CachedImage.SourceProperty, new Binding ("ThumbnailImagePathUrl", converter: (IValueConverter)FindStaticResource ("ImageFileToImageSourceConverter")));
				Grid.SetRow (thumbnailImage, 1);
				Grid.SetColumn (thumbnailImage, 0);
				frameGrid.Children.Add (thumbnailImage);

				var detailsLayout = new StackLayout {
					Spacing = 0,
					VerticalOptions = LayoutOptions.Center,
				};
				// The layout is positioned now but added to frameGrid only after its two labels
				// are filled in.
				Grid.SetRow (detailsLayout, 1);
				Grid.SetColumn (detailsLayout, 1);

				// The quantity is a separate Span so the fixed "Qty: " prefix and the bound value
				// share one label, e.g. Quantity 2 shows "Qty: 2".
				var quantitySpan = new Span ();
				quantitySpan.SetBinding (Span.TextProperty, new Binding ("Quantity", BindingMode.TwoWay));
				var quantityLabel = new Label {
					TextColor = (Color)FindStaticResource ("GrayTextColor"),
					FontSize = (double)FindStaticResource ("MediumSize"),
					FontAttributes = FontAttributes.Bold,
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalTextAlignment = TextAlignment.End,
					FormattedText = new FormattedString {
						Spans = {
							new Span { Text = "Qty: " },
							quantitySpan,
						},
					},
				};
				quantityLabel.SetBinding (Element.AutomationIdProperty, new Binding ("LineCounter", stringFormat: "CartItems_Quantity_{0}"));
				detailsLayout.Children.Add (quantityLabel);

				var priceLabel = new Label {
					TextColor = (Color)FindStaticResource ("BlueButtonColor"),
					FontSize = (double)FindStaticResource ("MediumSize"),
					FontAttributes = FontAttributes.Bold,
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalTextAlignment = TextAlignment.End,
				};
				priceLabel.SetBinding (Element.AutomationIdProperty, new Binding ("LineCounter", stringFormat: "CartItems_ActualSellingPrice_{0}"));
				// "{0:C}" formats as currency in the current culture, e.g. 12.5 becomes "$12.50"
				// under en-US.
				priceLabel.SetBinding (Label.TextProperty, new Binding ("ActualSellingPrice", stringFormat: "{0:C}"));
				// When the HasValueConverter output for AgreementPrice matches "true", the price
				// is drawn in GreenColor instead of BlueButtonColor.
				priceLabel.Triggers.Add (new DataTrigger (typeof(Label)) {
					Binding = new Binding ("AgreementPrice", converter: (IValueConverter)FindStaticResource ("HasValueConverter")),
					Value = "true",
					Setters = {
						new Setter {
							Property = Label.TextColorProperty,
							Value = FindStaticResource ("GreenColor"),
						},
					},
				});
				detailsLayout.Children.Add (priceLabel);

				frameGrid.Children.Add (detailsLayout);
				itemFrame.Content = frameGrid;
				rootGrid.Children.Add (itemFrame);

				// TranslationY shifts the control 45 units down after layout without changing the
				// space it takes, so it overlaps the card's bottom edge.
				var quantityGrid = new Grid {
					HeightRequest = 42,
					WidthRequest = 102,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					ColumnSpacing = 1,
					TranslationY = 45,
					ColumnDefinitions = {
						new ColumnDefinition { Width = GridLength.Star },
						new ColumnDefinition { Width = GridLength.Star },
					},
				};

				// The grey box spans both columns. The 1-unit column gap and the 1-unit margins on
				// the white and blue boxes let it show through as an outline and a divider.
				var backgroundBox = new BoxView {
					BackgroundColor = (Color)FindStaticResource ("LightGrayColor"),
					CornerRadius = new CornerRadius (20),
				};
				Grid.SetColumnSpan (backgroundBox, 2);
				quantityGrid.Children.Add (backgroundBox);

				var minusBox = new BoxView {
					BackgroundColor = Color.White,
					Margin = new Thickness (1d, 1d, 0d, 1d),
					CornerRadius = new CornerRadius (20, 0, 20, 0),
				};
				Grid.SetColumn (minusBox, 0);
				quantityGrid.Children.Add (minusBox);

				var minusLabel = new Label {
					Style = (Style)FindStaticResource ("CartButtonStyle"),
					Text = MaterialIcon.Minus,
					TextColor = (Color)FindStaticResource ("DarkGrayColor"),
					FontSize = (double)FindStaticResource ("MaterialIconSize"),
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalTextAlignment = TextAlignment.Center,
				};
				minusLabel.SetBinding (Element.AutomationIdProperty, new Binding ("LineCounter", stringFormat: "CartItems_MinusIcon_{0}"));
				Grid.SetColumn (minusLabel, 0);
				quantityGrid.Children.Add (minusLabel);

				// The transparent button is the last child in column 0, so it sits over the minus
				// icon and receives the taps.
				var decrementButton = new Button {
					BackgroundColor = Color.Transparent,
					Visual = VisualMarker.Default,
				};
				decrementButton.SetBinding (Element.AutomationIdProperty, new Binding ("LineCounter", stringFormat: "CartItems_CartItemDecrementCommand_{0}"));
				// The command comes from the named view, not from the entry. If no name scope in
				// parentValues has "ShoppingCartView", FindReference throws while the template
				// loads.
				decrementButton.SetBinding (Button.CommandProperty, new Binding ("CartItemDecrementCommand", source: FindReference ("ShoppingCartView")));
				// "." passes the entry itself, so the shared command knows which line to change.
				decrementButton.SetBinding (Button.CommandParameterProperty, new Binding ("."));
				Grid.SetColumn (decrementButton, 0);
				quantityGrid.Children.Add (decrementButton);

				var plusBox = new BoxView {
					BackgroundColor = new Color (0.4431372582912445, 0.7490196228027344, 1d, 1d),
					Margin = new Thickness (1d),
					CornerRadius = new CornerRadius (0, 20, 0, 20),
				};
				Grid.SetColumn (plusBox, 1);
				quantityGrid.Children.Add (plusBox);

				var addLabel = new Label {
					Style = (Style)FindStaticResource ("CartButtonStyle"),
					Text = MaterialIcon.Add,
					TextColor = (Color)FindStaticResource ("WhiteColor"),
					FontSize = (double)FindStaticResource ("MaterialIconSize"),
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalTextAlignment = TextAlignment.Center,
				};
				addLabel.SetBinding (Element.AutomationIdProperty, new Binding ("LineCounter", stringFormat: "CartItems_AddIcon_{0}"));
				Grid.SetColumn (addLabel, 1);
				quantityGrid.Children.Add (addLabel);

				var incrementButton = new Button {
					BackgroundColor = Color.Transparent,
					Visual = VisualMarker.Default,
				};
				incrementButton.SetBinding (Element.AutomationIdProperty, new Binding ("LineCounter", stringFormat: "CartItems_CartItemIncrementCommand_{0}"));
				// Mirrors the decrement button over the plus icon in column 1.
				incrementButton.SetBinding (Button.CommandProperty, new Binding ("CartItemIncrementCommand", source: FindReference ("ShoppingCartView")));
				incrementButton.SetBinding (Button.CommandParameterProperty, new Binding ("."));
				Grid.SetColumn (incrementButton, 1);
				quantityGrid.Children.Add (incrementButton);

				rootGrid.Children.Add (quantityGrid);
				return rootGrid;
			}

			/// <summary>
			/// Checks each VisualElement in parentValues that has Resources, then the application
			/// resources. The result is an uncast object, and the callers cast it, so a value of
			/// the wrong type fails at the cast.
			/// </summary>
			private object FindStaticResource (string key) {
				foreach (var parent in parentValues) {
					if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue (key, out var value))
						return value;
				}
				// When there is no current Application, the lookup goes straight to the exception.
				if (Application.Current != null && Application.Current.Resources.TryGetValue (key, out var appValue))
					return appValue;
				throw new InvalidOperationException ($"StaticResource not found for key {key}");
			}

			/// <summary>
			/// Elements without a name scope are skipped by the null-conditional call. Objects that
			/// are not BindableObjects are ignored.
			/// </summary>
			private object FindReference (string name) {
				foreach (var parent in parentValues) {
					if (parent is BindableObject bindable) {
						var found = NameScope.GetNameScope (bindable)?.FindByName (name);
						if (found != null)
							return found;
					}
				}
				// Reached only when no scope in parentValues knows the name.
				throw new InvalidOperationException ($"Can not find the object referenced by {name}");
			}
		}
	}
}
