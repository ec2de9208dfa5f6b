using FSMobileApp.Models;
using FSMobileApp.Renderer;
using FSMobileApp.ViewModels;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using FSMobileApp.Models.Ticket;
using System.Linq;
using Plugin.Permissions.Abstractions;
using Telerik.XamarinForms.DataControls;
using System.Threading.Tasks;
using FSMobileApp.Views.Templates;
using FSMobileApp.Views.Templates.Cells;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms.Xaml;
using FSMobileApp.Extension;
using FSMobileApp.Helpers;
using FSMobileApp.ViewModels.Base;
using System;
using FSMobileApp.Services;

namespace FSMobileApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubCategorySelectorView : BaseView
    {
        int PageSize = 10;
        int SkipItems;

        public SubCategorySelectorView()
        {
			// Must run first, because tradeItems is only assigned here.
            InitializeComponent();
            // Unsubscribing first keeps this view to one handler for the message, so a single
            // message clears the search only once.
            MessagingCenter.Unsubscribe<SubCategorySelectorViewModel, bool>(this, "ClearSearchText");

            MessagingCenter.Subscribe<SubCategorySelectorViewModel, bool>(this, "ClearSearchText", (sender, arg) =>
            {
                var viewModel = BindingContext as SubCategorySelectorViewModel;
                if (viewModel != null)
                {
                    searchEntry.Text = "";
                    // Clearing the source first makes the list rebind even when the same
                    // collection is assigned again.
                    ItemsListview.ItemsSource = null;
                    ItemsListview.ItemsSource = viewModel.SyncedLocationList;
                }
            });
            ItemsListview.ItemSelected -= ItemsListview_ItemSelected;
            ItemsListview.ItemSelected += ItemsListview_ItemSelected;

			tradeItems.ItemTemplate = new DataTemplate(() =>
			{
				var cell = new MaterialCategoryCell {AutomationId = "SubCategorySelectorView_MaterialCategoryCell"};
				// The card's bindings resolve against each row item's Category, not the row item
				// itself.
				cell.SetBinding(BindingContextProperty, new Binding("Category"));

				return new ListViewTemplateCell { View = cell };
			});
        }

        private void Button_Clicked(object sender, System.EventArgs e)
        {
            var viewModel = BindingContext as SubCategorySelectorViewModel;
            if (viewModel != null)
            {
                var senderButtonText = ((Button)sender).Text;
                // Tabs are matched by button text. Text that matches no tab leaves SelectedIndex
                // unchanged.
                if (senderButtonText == string.Format("{0}{1}", "All", ""))
                {
                    viewModel.SelectedIndex = 0;
                }
                else if (senderButtonText == string.Format("{0}{1}", "Selected Items", ""))
                {
                    viewModel.SelectedIndex = 1;
                }
                else if (senderButtonText == string.Format("{0}{1}", "Frequently Used Items", ""))
                {
                    viewModel.SelectedIndex = 2;
                }
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // The inner grids track the page width on every resize, including rotation.
            GridInnerLayoutFilter.WidthRequest = width;
            GridInnerLayoutSycnedLoc.WidthRequest = width;
        }


        void ItemsListview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // SelectedItem is reset to null after every pick so tapping the same row again fires
            // the event. That reset fires the event again with null, which this check ignores.
            if (e.SelectedItem != null)
            {
                var syncedLocation = e.SelectedItem;

                if (this.BindingContext is SubCategorySelectorViewModel)
                {
                    (this.BindingContext as SubCategorySelectorViewModel).SyncedLocationSelected(syncedLocation);
                }
            }
            ((ListView)sender).SelectedItem = null;
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var viewModel = BindingContext as SubCategorySelectorViewModel;
            if (viewModel != null)
            {
                if(!string.IsNullOrEmpty(e?.NewTextValue))
                {
                    ClearTextBtn.IsVisible = true;
                    ItemsListview.ItemsSource = null;
                    // A case-insensitive substring match on Name, so "main" finds "Main Store".
                    // The query is deferred and runs each time the list enumerates it.
                    ItemsListview.ItemsSource = viewModel.SyncedLocationList?.Where(x =>
                        x.Name.ToUpper().Contains(e?.NewTextValue?.ToUpper()));
                }
                else
                {
                    ClearTextBtn.IsVisible = false;
                    ItemsListview.ItemsSource = null;
                    ItemsListview.ItemsSource = viewModel.SyncedLocationList;
                }
            }
        }
        protected override bool OnBackButtonPressed()
        {
            BackToWorkOrder();
            // Returning true stops the default back navigation. BackToWorkOrder decides where to
            // go and is not awaited.
            return true;
        }

        public async Task BackToWorkOrder()
        {
            var context = this.BindingContext as SubCategorySelectorViewModel;
            if (context != null)
            {
                // While ShowSave is set, back cancels the edit instead of leaving the page.
                if (context.ShowSave)
                {
                    context.CancelEditing();
                }
                else
                {
                    context.BackPressed();
                }
            }
        }

        #region New Sub-Category selection UI
        /// <summary>
        /// Header row for the sub-category item list: column 0 and column 4 (both 60 wide) stay
        /// empty so the titles line up over the item rows' leading and trailing controls. Star
        /// columns split the remaining width 6.4 : 1.4 : 2.2, so on 300 units left over the item
        /// info gets about 192, stock about 42 and quantity about 66.
        /// </summary>
        readonly DataTemplate LoadDataTemplate = new DataTemplate(() =>
        {
            // The template returns a fresh cell on every call, so every header instance gets its
            // own grid and labels and none are shared between rows.
            return new Telerik.XamarinForms.DataControls.ListView.ListViewTemplateCell
            {
                View = new Grid
                {
                    ColumnSpacing = 10.0,
                    BackgroundColor = (Color)App.Current.Resources["WhiteColor"],
                    Padding = new Thickness(10, 0),
                    Margin = new Thickness(0),
                    RowSpacing = 5.0,
                    RowDefinitions =
                        {
                            new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("30") },
                        },
                    ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("60") },
                            new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("6.4*") },
                            new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("1.4*") },
                            new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("2.2*") },
                            new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("60") }
                        },
                    Children =
                        {

                            new Label
                            {
                                // Each title binds its visibility to IsItemHeaderShow on the row's
                                // binding context, so the row keeps its 30-unit height and white
                                // background even when the titles are hidden. The AutomationId
                                // values are what UI tests locate these labels by, so renaming
                                // them breaks those tests. The casts on the resource lookups throw
                                // if WhiteColor, GrayColor or MidMediumSize are missing from the
                                // application resources or hold another type.
                                AutomationId="SubCategorySelectorView_LH_ItemInfo",
                                Text="ItemInfo".Translate(),
                                VerticalTextAlignment=TextAlignment.Center,
                                HorizontalTextAlignment=TextAlignment.Start,
                                TextColor=(Color)App.Current.Resources["GrayColor"],
                                FontSize=(double)App.Current.Resources["MidMediumSize"],
                            }.Column(1).Bind(Label.IsVisibleProperty, nameof(OrderRequestModel.IsItemHeaderShow)),

                            new Label
                            {
                                AutomationId="SubCategorySelectorView_LH_QOH_UOM",
                                Text="QOH_UOM".Translate(),
                                VerticalTextAlignment=TextAlignment.Center,
                                HorizontalTextAlignment=TextAlignment.Center,
                                TextColor=(Color)App.Current.Resources["GrayColor"],
                                FontSize=(double)App.Current.Resources["MidMediumSize"],
                            }.Column(2).Bind(Label.IsVisibleProperty, nameof(OrderRequestModel.IsItemHeaderShow)),

                            new Label
                            {
                                AutomationId="SubCategorySelectorView_LH_Quantity",
                                Text="Quantity".Translate(),
                                VerticalTextAlignment=TextAlignment.Center,
                                HorizontalTextAlignment=TextAlignment.Center,
                                WidthRequest=50,
                                TextColor=(Color)App.Current.Resources["GrayColor"],
                                FontSize=(double)App.Current.Resources["MidMediumSize"],
                            }.Column(3).Bind(Label.IsVisibleProperty, nameof(OrderRequestModel.IsItemHeaderShow))
                        }
                }
            };
        });
        #endregion

		private DataTemplate CreateMaterialItemTemplate()
		{
			return new DataTemplate(() =>
			{
				var materialCell = new MaterialDetailCell
				{
					AutomationId = "SubCategorySelectorView_MaterialDetailCell",
					IsPriceVisible = false
				};
				materialCell.SetValue(MaterialDetailCell.ShowQOHProperty, false);
				materialCell.SetBinding(BindableObject.BindingContextProperty, new Binding("Item"));

				// The cell's context is the row's Item, so both commands bind through the context
				// of the element named SubCategory. The lookup runs again for every cell the
				// template creates.
				var subCategory = this.FindByName<Element>("SubCategory");
				materialCell.SetBinding(MaterialDetailCell.TextChangedCommandProperty,
					new Binding("BindingContext.OnTextChangedCommand", source: subCategory));
				materialCell.SetBinding(MaterialDetailCell.ItemTapCommandProperty,
					new Binding("BindingContext.ItemDetailCommand", source: subCategory));

				return new ListViewTemplateCell { View = materialCell };
			});
		}

        /// <summary>
        /// Width is reported through property change, so the dialog width is recomputed on every
        /// layout change of this view.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            if (propertyName == "Width")
            {
                SetModalWindowWidth();
            }
            base.OnPropertyChanged(propertyName);
        }
        void SetModalWindowWidth()
        {
            // After the view is closed the dialog may no longer be usable, so resizing is skipped.
            if (IsClosed)
            {
                return;
            }

            var width = this.Width;
            // Caps the dialog at 800 and keeps a 25 unit margin, e.g. a width of 1024 gives 775
            // and a width of 600 gives 575.
            if (width > 800)
            {
                width = 800;
            }

            secondCommonDialog.WindowMaximumWidth = width - 25;
        }
        void AnnexCategoryHasError_Toggled(object sender, ToggledEventArgs e)
        {
        }
        async void SecondCommentsTextUpdated(object sender, EventArgs e)
        {
            // Waits three seconds after each text update, so shortcut expansion lags typing and
            // overlapping updates each run their own pass.
            await Task.Delay(3000);
            // Text of one character or less is left as typed; a null Text would throw here.
            if (secondTxtComments.Text.Length > 1)
            {
                // The first switch replaces a whole comment made of one shortcut character with
                // the previous or a generic comment.
                switch (secondTxtComments.Text.Trim())
                {
                    case "=":
                        secondTxtComments.Text = secondPrevComment;
                        break;
                    case "å":
                        secondTxtComments.Text = secondGenericComments[0];
                        break;
                    case "ä":
                        secondTxtComments.Text = secondGenericComments[1];
                        break;
                    case "ö":
                        secondTxtComments.Text = secondGenericComments[2];
                        break;
                }
                // The second switch runs on the possibly replaced text, compared trimmed and
                // lower-cased.
                switch (secondTxtComments.Text.Trim().ToLower())
                {
                    case "defecte å `rea!":
                        secondTxtComments.Text = "Defecte wherever area is to be declared ";
                        break;
                    case "defecte in `ction!":
                        secondTxtComments.Text = "Defect in [detection]";
                        break;
                    case "disconnected lowace in catch`ent!":
                        secondTxtComments.Text = "Disconnected lowest manhole in [catch]ment";
                        break;
                    case "discharge or `ntrol hole":
                        secondTxtComments.Text = "Discharge or [co]ntrol hole";
                        break;
                    case "`eck and clean thee`gated manhole":
                        secondTxtComments.Text = "Check and clean the surrounding manhole";
                        break;
                    case "Ãximu`epth":
                        secondTxtComments.Text = "Maximum [dep]th";
                        break;
                    case "`ast`ent`ole":
                        secondTxtComments.Text = "[Past] manhole";
                        break;
                    case "`ost`ent`ole":
                        secondTxtComments.Text = "[Past] manhole";
                        break;
                    case "`evel!":
                        secondTxtComments.Text = "[Bevel]";
                        break;
                    case "`est``ent":
                        secondTxtComments.Text = "West straight manhole";
                        break;

                }
                // Rotates the stored comments after any longer text, whether or not a shortcut
                // matched, so the next shortcut sees this comment.
                firstPrevComment = secondGenericComments[0];
                firstGenericComments[0] = firstTxtComments.Text;
                // secondPrevComment takes the old slot 1 before slot 0 is overwritten, and slot 1
                // then gets that same value back.
                secondPrevComment = secondGenericComments[1];
                secondGenericComments[0] = secondTxtComments.Text;
                secondGenericComments[1] = secondPrevComment;
                secondGenericComments[2] = secondTxtComments.Text;

            }
        }

        /// <summary>
        /// Looks in the view's own resources first and falls back to the application resources,
        /// which throw if the key is absent there too.
        /// </summary>
        object GetResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }

        DataTemplate CreateItemTemplate()
        {
            // Each list row is built in code: a white grid with the text row and a one unit
            // separator row below.
            return new DataTemplate(() =>
            {
                var itemGrid = new Grid
                {
                    BackgroundColor = (Color)GetResource("WhiteColor"),
                    Padding = new Thickness(0),
                    RowSpacing = 0
                };
                itemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                itemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

                // The trigger value is the string "True"; the binding converts it for comparison
                // with the bool IsSelected.
                var gridSelectedTrigger = new DataTrigger(typeof(Grid))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };
                // A selected row turns blue while both labels turn white, so selection needs the
                // three triggers to stay together.
                gridSelectedTrigger.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = GetResource("BlueButtonColor")
                });
                itemGrid.Triggers.Add(gridSelectedTrigger);

                var textGrid = new Grid
                {
                    RowSpacing = 2,
                    Padding = new Thickness(5, 10),
                    VerticalOptions = LayoutOptions.Center
                };
                textGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                textGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // Names wrap to at most two lines so rows stay a bounded height.
                var nameLabel = new Label
                {
                    MaxLines = 2,
                    LineBreakMode = LineBreakMode.WordWrap,
                    FontSize = (double)GetResource("MediumSize"),
                    TextColor = (Color)GetResource("DarkestGrayColor"),
                    VerticalTextAlignment = TextAlignment.Center
                };
                // Automation ids include AutomationIndex so UI tests can address each row's labels
                // separately.
                nameLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "SubCategorySelectorView_ItemsListview_Name_{0}"));
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                Grid.SetRow(nameLabel, 0);

                var nameSelectedTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };
                nameSelectedTrigger.Setters.Add(new Setter
                {
                    Property = Label.TextColorProperty,
                    Value = GetResource("WhiteColor")
                });
                nameLabel.Triggers.Add(nameSelectedTrigger);
                textGrid.Children.Add(nameLabel);

                var locationTypeLabel = new Label
                {
                    FontSize = (double)GetResource("MidMediumSize"),
                    TextColor = (Color)GetResource("DarkGrayColor"),
                    VerticalTextAlignment = TextAlignment.Center
                };
                locationTypeLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "SubCategorySelectorView_ItemsListview_LocationType_{0}"));
                locationTypeLabel.SetBinding(Label.TextProperty, new Binding("LocationType"));
                Grid.SetRow(locationTypeLabel, 1);

                var locationTypeSelectedTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };
                locationTypeSelectedTrigger.Setters.Add(new Setter
                {
                    Property = Label.TextColorProperty,
                    Value = GetResource("WhiteColor")
                });
                locationTypeLabel.Triggers.Add(locationTypeSelectedTrigger);
                textGrid.Children.Add(locationTypeLabel);

                itemGrid.Children.Add(textGrid);

                var separator = new BoxView
                {
                    BackgroundColor = (Color)GetResource("LightGrayColor")
                };
                Grid.SetRow(separator, 1);
                itemGrid.Children.Add(separator);

                var cell = new ViewCell { View = itemGrid };
                // The whole cell is exposed to accessibility as one element.
                cell.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                return cell;
            });
        }
    }
}
