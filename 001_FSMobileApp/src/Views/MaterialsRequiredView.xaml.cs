/*
 * Builds the work-order materials page in code and handles swipe-to-delete on its material list.
 * InitializeComponent creates the styles, the nav bar, an expander holding a RadListView, an add
 * button and two popups, then stores the list and popups in fields. The swipe handlers and
 * OnSizeAllocated use those fields. A swipe starts in ItemSwipeStarting, which resets the flag and
 * sizes the offset from the page width; ItemSwiping then deletes through the view model, closes
 * the row or snaps it, and ItemSwipeCompleted closes the row if no swiping event arrived.
 */
using System;
using System.Threading.Tasks;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.Primitives;
using Telerik.XamarinForms.DataControls;
using FSMobileApp.Extension;
using FSMobileApp.Views.Templates;
using FSMobileApp.Models;
using FSMobileApp.Services;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaterialsRequiredView : WorkOrderBaseView
    {
        #region Swiping properties

        /// <summary>
        /// SwipeMaxOffset is recomputed at each swipe start; itemSwipeCalled records whether
        /// ItemSwiping fired since that start.
        /// </summary>
        int SwipeMaxOffset;
        bool itemSwipeCalled;

        #endregion

        #region constructor

        public MaterialsRequiredView()
        {
            InitializeComponent();
        }

        #endregion
        #region events

        void Handle_ItemSwipeCompleted(object sender, Telerik.XamarinForms.DataControls.ListView.ItemSwipeCompletedEventArgs e)
        {
            var listView = sender as Telerik.XamarinForms.DataControls.RadListView;

            // A swipe that completes without any ItemSwiping event is closed here so the row does
            // not stay open.
            if (!itemSwipeCalled)
            {
                listView.EndItemSwipe();
            }
        }

        void Handle_ItemSwiping(System.Object sender, Telerik.XamarinForms.DataControls.ListView.ItemSwipingEventArgs e)
        {
            var listView = sender as Telerik.XamarinForms.DataControls.RadListView;
            var item = e.Item as FSMobileApp.Models.Ticket.MaterialsRequired;
            itemSwipeCalled = true;

            // With SwipeMaxOffset 120, an offset of -130 deletes, an offset of 0 or more closes
            // the row, and -50 holds it open at SwipeMinOffset.
            if (e.Offset <= -SwipeMaxOffset)
            {
                ((MaterialsRequiredViewModel)BindingContext)?.DeleteMatItem(item);
            } else if (e.Offset >= 0) {
                listView.EndItemSwipe();
            } else {
                listView.SwipeOffset = new Thickness(0, 0, ConstantVariables.SwipeMinOffset, 0); 
            }
        }

        void ItemSwipeStarting(System.Object sender, Telerik.XamarinForms.DataControls.ListView.ItemSwipeStartingEventArgs e)
        {
            itemSwipeCalled = false;
            // Taken from the current page width so the threshold follows rotation; Convert.ToInt32
            // rounds, and a null page gives null, which converts to 0.
            SwipeMaxOffset = Convert.ToInt32((Application.Current?.MainPage?.Width * ConstantVariables.SwipeOffsetFactor));
            var swipeRadListView = sender as Telerik.XamarinForms.DataControls.RadListView;
            swipeRadListView.SwipeOffset = new Thickness(0, 0, SwipeMaxOffset, 0);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Any open swipe is closed because its offset was sized for the old width; the popups
            // are then given the new width.
            listView?.EndItemSwipe();
            DeletePopupContainer.ChangeWidth = width;
            LongDescriptionTextPopup.ChangeWidth = width;
        }

        private MaterialsRequiredView MaterialsRequired;
        private RadListView listView;
        private LongTextEditor LongDescriptionTextPopup;
        private DeletePopupTemplate DeletePopupContainer;

        protected override bool OnBackButtonPressed()
        {
            // Returning true stops the default back navigation, leaving it to the view model; the
            // task is not awaited.
            BackToWorkOrder();
            return true;
        }

        public async Task BackToWorkOrder()
        {
            if (BindingContext is MaterialsRequiredViewModel vm)
                await vm.BackToHomePressed();
        }
        #endregion

#pragma warning disable 1591
		/// <summary>
		/// Resources is assigned before the styles are added so that later FindResource calls such
		/// as HomeIconStyle find them; the fields are assigned last, so handlers only see them
		/// after this runs.
		/// </summary>
		private void InitializeComponent()
		{
			var resources = new ResourceDictionary();
			Resources = resources;

			var homeIconStyle = new Style(typeof(Label))
			{
				Setters =
				{
					new Setter { Property = Label.FontSizeProperty, Value = FindResource("BigSize") },
					new Setter { Property = Label.TextColorProperty, Value = FindResource("WhiteColor") },
					new Setter { Property = Label.FontFamilyProperty, Value = FindResource("MaterialIcon") },
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent },
					new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center },
					new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
				}
			};
			resources.Add("HomeIconStyle", homeIconStyle);

			var homeTextStyle = new Style(typeof(Label))
			{
				Setters =
				{
					new Setter { Property = Label.FontSizeProperty, Value = FindResource("MediumSize") },
					new Setter { Property = Label.TextColorProperty, Value = FindResource("WhiteColor") },
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent },
					new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start },
					new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
				}
			};
			resources.Add("HomeTextStyle", homeTextStyle);

			var headingLabelStyle = new Style(typeof(Label))
			{
				BasedOn = (Style)FindResource("ListHeaderTitleLabelStyle"),
				Setters =
				{
					new Setter { Property = Label.FontSizeProperty, Value = FindResource("MidMediumSize") },
				}
			};
			resources.Add("HeadingLabelStyle", headingLabelStyle);

			var actionTextStyle = new Style(typeof(Label))
			{
				Setters =
				{
					new Setter { Property = Label.FontSizeProperty, Value = FindResource("LittleSize") },
					new Setter { Property = Label.TextColorProperty, Value = FindResource("WhiteColor") },
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent },
					new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center },
					new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
				}
			};
			resources.Add("ActionTextStyle", actionTextStyle);

			var actionIconStyle = new Style(typeof(Label))
			{
				Setters =
				{
					new Setter { Property = Label.FontSizeProperty, Value = FindResource("ExtraBigSize") },
					new Setter { Property = Label.TextColorProperty, Value = FindResource("WhiteColor") },
					new Setter { Property = Label.FontFamilyProperty, Value = FindResource("MaterialIcon") },
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent },
					new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center },
					new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
				}
			};
			resources.Add("ActionIconStyle", actionIconStyle);

			var actionContainerStyle = new Style(typeof(BoxView))
			{
				Setters =
				{
					new Setter { Property = BoxView.CornerRadiusProperty, Value = new CornerRadius(40) },
					new Setter { Property = VisualElement.HeightRequestProperty, Value = 80d },
					new Setter { Property = VisualElement.WidthRequestProperty, Value = 80d },
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = FindResource("BlueColor") },
				}
			};
			resources.Add("ActionContainerStyle", actionContainerStyle);

			SetValue(ViewModelLocator.AutoWireViewModelProperty, true);
			SetValue(NavigationPage.HasNavigationBarProperty, false);

			// Navigation bar
			var navBar = new Grid();
			navBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
			navBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
			navBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });

			var homeStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(0),
				Spacing = 5,
			};
			Grid.SetColumn(homeStack, 0);
			homeStack.Children.Add(new Label
			{
				AutomationId = "MaterialsRequiredView_HomeIcon",
				Text = MaterialIcon.Home,
				Style = (Style)FindResource("HomeIconStyle"),
			});
			homeStack.Children.Add(new Label
			{
				AutomationId = "MaterialsRequiredView_HomeTitle",
				Text = (string)new TranslateExtension { Text = "Home" }.ProvideValue(null),
				Style = (Style)FindResource("HomeTextStyle"),
			});
			navBar.Children.Add(homeStack);

			var backButton = new Button
			{
				AutomationId = "MaterialsRequiredView_BackButton",
				BackgroundColor = Color.Transparent,
				Text = "",
				Visual = VisualMarker.Default,
			};
			Grid.SetColumn(backButton, 0);
			backButton.SetBinding(Button.CommandProperty, "BackPressed");
			navBar.Children.Add(backButton);

			var pageTitle = new Label
			{
				AutomationId = "MaterialsRequiredView_PageTitle",
				FontAttributes = FontAttributes.Bold,
				Style = (Style)FindResource("NavTitleLabelStyle"),
			};
			Grid.SetColumn(pageTitle, 1);
			pageTitle.SetBinding(Label.TextProperty, "PageTitle");
			navBar.Children.Add(pageTitle);

			SetValue(WorkOrderBaseView.NavBarContentProperty, navBar);

			// Main content
			var mainGrid = new Grid
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(0),
			};
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			var scrollView = new ScrollView();

			var contentGrid = new Grid
			{
				Padding = new Thickness(0),
				RowSpacing = 0,
				ColumnSpacing = 0,
				VerticalOptions = LayoutOptions.FillAndExpand,
			};
			contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			var navTitle = new Label
			{
				AutomationId = "MaterialsRequiredView_MaterialsRequiredNavTitle",
				Text = (string)new TranslateExtension { Text = "MaterialsRequired" }.ProvideValue(null),
				Style = (Style)FindResource("NavTitleLabelStyle"),
				TextColor = (Color)FindResource("BlueColor"),
				Margin = new Thickness(20),
				LineBreakMode = LineBreakMode.TailTruncation,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				FontAttributes = FontAttributes.Bold,
			};
			Grid.SetRow(navTitle, 0);
			contentGrid.Children.Add(navTitle);

			var expander = new RadExpander
			{
				BackgroundColor = Color.Transparent,
				VerticalOptions = LayoutOptions.FillAndExpand,
			};
			Grid.SetRow(expander, 1);
			expander.SetValue(RadExpander.BorderColorProperty, Color.Transparent);
			expander.SetValue(RadExpander.BorderThicknessProperty, new Thickness(0));
			expander.SetValue(RadExpander.IsExpandedProperty, true);

			var expanderHeader = new ExpanderHeader();
			expanderHeader.SetValue(ExpandableViewHeader.BackgroundColorProperty, Color.Transparent);
			expanderHeader.SetValue(ExpandableViewHeader.IndicatorColorProperty, FindResource("BlueColor"));
			expanderHeader.SetValue(ExpandableViewHeader.BorderColorProperty, Color.Transparent);
			expanderHeader.SetValue(ExpandableViewHeader.BorderThicknessProperty, new Thickness(0));

			var headerGrid = new Grid
			{
				RowSpacing = 0,
				ColumnSpacing = 0,
			};
			headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

			var headerStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(0),
				Spacing = 5,
				HorizontalOptions = LayoutOptions.Start,
			};
			headerStack.Children.Add(new Label
			{
				AutomationId = "MaterialsRequiredView_MaterialsRequiredTitle",
				Text = (string)new TranslateExtension { Text = "MaterialsRequired" }.ProvideValue(null),
				Style = (Style)FindResource("HeaderTitleLabelStyle"),
			});
			var itemsCount = new Label
			{
				AutomationId = "MaterialsRequiredView_MaterialItemsCount",
				Style = (Style)FindResource("CountLabelStyle"),
			};
			itemsCount.SetBinding(Label.TextProperty, "MatItemsCount");
			headerStack.Children.Add(itemsCount);
			headerGrid.Children.Add(headerStack);

			expanderHeader.SetValue(ContentView.ContentProperty, headerGrid);
			expander.SetValue(RadExpander.HeaderProperty, expanderHeader);

			var materialsList = new RadListView
			{
				AutomationId = "MaterialsRequiredView_listView",
				VerticalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(0, 10),
			};
			AutomationProperties.SetIsInAccessibleTree(materialsList, true);
			materialsList.SetBinding(RadListView.IsItemSwipeEnabledProperty, "IsEditable");
			materialsList.SetBinding(RadListView.ItemsSourceProperty, "MaterialRequiredList");
			materialsList.SetBinding(VisualElement.IsVisibleProperty, "IsMatItemsListVisible");
			materialsList.SetBinding(VisualElement.HeightRequestProperty, new Binding("MatItemsCount", converter: (IValueConverter)FindResource("HeightCalculateConverter")));
			materialsList.ItemSwiping += Handle_ItemSwiping;
			materialsList.ItemSwipeStarting += ItemSwipeStarting;
			materialsList.ItemSwipeCompleted += Handle_ItemSwipeCompleted;
			materialsList.SetValue(RadListView.LayoutDefinitionProperty, new ListViewLinearLayout { ItemLength = 72 });

			var headerTemplate = new DataTemplate();
			var headerTemplateContent = new MaterialHeaderTemplate
			{
				parentValues = new object[] { headerTemplate, materialsList, expander, contentGrid, scrollView, mainGrid, this },
				root = this,
			};
			((IDataTemplate)headerTemplate).LoadTemplate = headerTemplateContent.LoadDataTemplate;
			materialsList.SetValue(RadListView.HeaderTemplateProperty, headerTemplate);

			var itemTemplate = new DataTemplate();
			var itemTemplateContent = new MaterialRowTemplate
			{
				parentValues = new object[] { itemTemplate, materialsList, expander, contentGrid, scrollView, mainGrid, this },
				root = this,
			};
			((IDataTemplate)itemTemplate).LoadTemplate = itemTemplateContent.LoadDataTemplate;
			materialsList.SetValue(RadListView.ItemTemplateProperty, itemTemplate);

			materialsList.SetValue(RadListView.ItemSwipeContentTemplateProperty, CreateDeleteMaterialItemTemplate());

			expander.SetValue(RadExpander.ContentProperty, materialsList);
			contentGrid.Children.Add(expander);

			var actionGrid = new Grid
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.End,
				Margin = new Thickness(0, -8, 10, 0),
			};
			Grid.SetRow(actionGrid, 1);
			actionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

			var actionContainer = new BoxView
			{
				AutomationId = "MaterialsRequiredView_ActionContainer",
				HeightRequest = 50,
				WidthRequest = 50,
				CornerRadius = new CornerRadius(25),
				VerticalOptions = LayoutOptions.Center,
				Style = (Style)FindResource("ActionContainerStyle"),
			};
			var notEditableTrigger = new DataTrigger(typeof(BoxView))
			{
				Binding = new Binding("IsEditable"),
				Value = "false",
			};
			notEditableTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = FindResource("DarkGrayColor") });
			actionContainer.Triggers.Add(notEditableTrigger);
			actionGrid.Children.Add(actionContainer);

			var addStack = new StackLayout
			{
				AutomationId = "MaterialsRequiredView_AddStack",
				Spacing = 0,
				VerticalOptions = LayoutOptions.Center,
			};
			addStack.SetBinding(VisualElement.IsEnabledProperty, "IsEditable");
			addStack.SetBinding(VisualElement.IsTabStopProperty, "IsEditable");
			var addTap = new TapGestureRecognizer { AutomationId = "MaterialsRequiredView_MaterialItemsCommand" };
			addTap.SetBinding(TapGestureRecognizer.CommandProperty, "MaterialItemsCommand");
			addStack.GestureRecognizers.Add(addTap);
			addStack.Children.Add(new Label
			{
				AutomationId = "MaterialsRequiredView_AddIcon",
				Text = MaterialIcon.Add,
				Style = (Style)FindResource("ActionIconStyle"),
				FontSize = (double)FindResource("LargerSize"),
			});
			addStack.Children.Add(new Label
			{
				AutomationId = "MaterialsRequiredView_AddNewTitle",
				Text = (string)new TranslateExtension { Text = "AddNewTitle" }.ProvideValue(null),
				Style = (Style)FindResource("ActionTextStyle"),
				FontSize = (double)FindResource("SmallSize"),
			});
			actionGrid.Children.Add(addStack);
			contentGrid.Children.Add(actionGrid);

			scrollView.Content = contentGrid;
			mainGrid.Children.Add(scrollView);

			var descriptionPopup = new LongTextEditor { AutomationId = "MaterialsRequiredView_DescriptionTextPopup" };
			descriptionPopup.SetBinding(LongTextEditor.MatIDProperty, "MatItemToDelete.ID");
			descriptionPopup.SetBinding(LongTextEditor.TitleProperty, "MatItemToDelete.ItemNo");
			descriptionPopup.SetBinding(LongTextEditor.TextProperty, "MatItemToDelete.Description");
			descriptionPopup.SetValue(LongTextEditor.EditableProperty, false);
			descriptionPopup.SetBinding(LongTextEditor.IsOpenProperty, new Binding("EditDescriptionPopup", BindingMode.TwoWay));
			descriptionPopup.SetBinding(VisualElement.IsVisibleProperty, new Binding("EditDescriptionPopup", BindingMode.TwoWay));
			mainGrid.Children.Add(descriptionPopup);

			var deletePopup = new DeletePopupTemplate
			{
				AutomationId = "MaterialsRequiredView_DeleteItemPopup",
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
			};
			deletePopup.SetBinding(DeletePopupTemplate.TitleProperty, "DeleteTitle");
			deletePopup.SetBinding(DeletePopupTemplate.IsDeleteVisibleProperty, new Binding("ShowMatNotDeletePopup", converter: (IValueConverter)FindResource("InverseBool")));
			deletePopup.SetBinding(DeletePopupTemplate.ShowPopupProperty, "ShowMatPopup");
			deletePopup.SetBinding(DeletePopupTemplate.ItemToDeleteProperty, "MatItemToDelete");
			deletePopup.SetBinding(DeletePopupTemplate.MessageProperty, "DeleteMessage");
			deletePopup.SetBinding(DeletePopupTemplate.CancelButtonTitleProperty, "CancelTitle");
			deletePopup.SetBinding(DeletePopupTemplate.CancelCommandProperty, "CancelCommand");
			deletePopup.SetBinding(DeletePopupTemplate.DeleteCommandProperty, "DeleteCommand");
			mainGrid.Children.Add(deletePopup);

			SetValue(WorkOrderBaseView.MainContentProperty, mainGrid);

			var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
			NameScope.SetNameScope(this, nameScope);
			nameScope.RegisterName("MaterialsRequired", this);
			StyleId = StyleId ?? "MaterialsRequired";
			nameScope.RegisterName("listView", materialsList);
			materialsList.StyleId = materialsList.StyleId ?? "listView";
			nameScope.RegisterName("LongDescriptionTextPopup", descriptionPopup);
			descriptionPopup.StyleId = descriptionPopup.StyleId ?? "LongDescriptionTextPopup";
			nameScope.RegisterName("DeletePopupContainer", deletePopup);
			deletePopup.StyleId = deletePopup.StyleId ?? "DeletePopupContainer";

			MaterialsRequired = this;
			listView = materialsList;
			LongDescriptionTextPopup = descriptionPopup;
			DeletePopupContainer = deletePopup;
		}

		/// <summary>
		/// Page resources are checked first, then application resources, whose indexer throws if
		/// the key is absent there too.
		/// </summary>
		private object FindResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			return Application.Current.Resources[key];
		}


        /// <summary>
        /// The template shows a red strip with a delete icon and label in the auto-width column. A
        /// transparent button spans both columns and passes the swiped row item as its command
        /// parameter. Every AutomationId embeds the row's LineCounter.
        /// </summary>
        private DataTemplate CreateDeleteMaterialItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var itemGrid = new Grid
                {
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    BackgroundColor = Color.Red
                };
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var deletePanel = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    BackgroundColor = Color.Red
                };
                Grid.SetColumn(deletePanel, 1);

                var deleteIcon = new Label
                {
                    BackgroundColor = Color.Red,
                    Text = MaterialIcon.Delete,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(5, 0),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                deleteIcon.SetBinding(Element.AutomationIdProperty,
                    new Binding("LineCounter", stringFormat: "MaterialsRequiredView_Item_Delete_{0}"));
                Grid.SetColumn(deleteIcon, 0);
                deleteIcon.SetDynamicResource(Label.FontSizeProperty, "MaterialIconSize");
                deleteIcon.SetDynamicResource(Label.TextColorProperty, "WhiteColor");
                deleteIcon.SetDynamicResource(Label.FontFamilyProperty, "MaterialIcon");
                deletePanel.Children.Add(deleteIcon);

                var deleteLabel = new Label();
                deleteLabel.SetBinding(Element.AutomationIdProperty,
                    new Binding("LineCounter", stringFormat: "MaterialsRequiredView_Item_DeleteLabel_{0}"));
                deleteLabel.SetDynamicResource(VisualElement.StyleProperty, "DeleteLabelStyle");
                deletePanel.Children.Add(deleteLabel);

                itemGrid.Children.Add(deletePanel);

                var deleteButton = new Button
                {
                    BackgroundColor = Color.Transparent,
                    Text = ""
                };
                deleteButton.SetBinding(Element.AutomationIdProperty,
                    new Binding("LineCounter", stringFormat: "MaterialsRequiredView_Item_DeleteMaterialItemCommand_{0}"));
                Grid.SetColumnSpan(deleteButton, 2);
                // FindByName succeeds because InitializeComponent registered "MaterialsRequired"
                // before any row template is loaded; the command comes from the page's view model,
                // not the row's.
                deleteButton.SetBinding(Button.CommandProperty,
                    new Binding("BindingContext.DeleteMaterialItemCommand", source: FindByName("MaterialsRequired")));
                deleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

                itemGrid.Children.Add(deleteButton);

                return itemGrid;
            });
        }
    }
}
