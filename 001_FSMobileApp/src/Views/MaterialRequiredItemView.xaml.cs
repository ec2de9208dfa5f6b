/*
 * Code-behind for a page about one required material item. It sizes an other-location popup to the
 * page, closes that popup from its close button, and hands hardware back presses to the view
 * model. It also builds, in code, the row layout for a location entry. Each row shows a radio
 * icon, a name, a quantity and a unit code, all bound to the row's item, and its tap runs a
 * command taken from the page's view model.
 */
using FSMobileApp.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.Input;
using FSMobileApp.Models;
using FSMobileApp.ViewModels.Base;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaterialRequiredItemView : BaseView
    {
        public MaterialRequiredItemView()
        {
            InitializeComponent();
            // The handler is attached once, here, so closing the popup does not depend on XAML
            // event wiring.
            CloseButton.Clicked += CloseButton_Clicked;
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            // The base call runs first, and then the popup content is matched to the page width.
            // This method runs on each layout pass, so the widths follow later size changes such
            // as rotation.
            base.OnSizeAllocated(width, height);
            GridInnerLayoutOtherLocation.WidthRequest = width;
            LongTextPopup.ChangeWidth = width;
        }
        private void CloseButton_Clicked(object sender, EventArgs e)
        {
            // This only closes the popup and leaves any selection made inside it untouched.
            OtherLocPopup.IsOpen = false; ;
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the platform does not pop the
            // page itself and navigation is left to the view model.
            BackToWorkOrder();
            return true;
        }
        /// <summary>
        /// LoadDataTemplate looks up an element under this same name through FindByName to reach
        /// the page's view model from inside a row.
        /// </summary>
        private MaterialRequiredItemView MaterialRequiredItem;
        private Telerik.XamarinForms.Primitives.RadPopup OtherLocPopup;
        private Grid GridInnerLayoutOtherLocation;
        private Button CloseButton;
        private FSMobileApp.Views.Templates.LongTextEditor LongTextPopup;

        //**************Methods**************//
        public async Task BackToWorkOrder()
        {
            // If the binding context is null or of another type, the method does nothing and the
            // back press is simply swallowed.
            var context = BindingContext as MaterialRequiredItemViewModel;
            if (context != null)
            {
                await context.BackToHomePressed();
            }
        }

        /// <summary>
        /// Builds one list row whose own binding context is the location item. Every child binds
        /// relative to that item, except the tap command, which is fetched from the page.
        /// </summary>
        private View LoadDataTemplate()
        {
            //Material Required - Location Grid
            Grid materialRequiredGrid = new Grid();
            // The first column is a fixed 40 units for the radio icon. The remaining width is
            // split 5:2:3 among name, quantity and unit, so 300 spare units would give 150, 60 and
            // 90.
            materialRequiredGrid.ColumnDefinitions
                .Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) });

            materialRequiredGrid.ColumnDefinitions
                .Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });

            materialRequiredGrid.ColumnDefinitions
                .Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            materialRequiredGrid.ColumnDefinitions
                .Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

            // Rows have a single fixed height of 40 units, so long text is truncated instead of
            // growing the row.
            materialRequiredGrid.RowDefinitions
                .Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) });
          

            materialRequiredGrid.Padding = 10;

            //Material Required - Location Grid - RadioButton BoxView
            BoxView radioViewBox = new BoxView();
            // The box and the radio label share column 0. The box is added to the grid first, so
            // it is drawn behind the label and gives it a white backing.
            Grid.SetColumn(radioViewBox, 0);
            radioViewBox.BackgroundColor = (Color)Application.Current.Resources["WhiteColor"];

            //Material Required - Location Grid - RadioButton
            Label materialRequiredradioButton = new Label();
            // The automation id embeds the item's AutomationIndex, so index 3 gives
            // "MaterialRequiredItemView_OL_RadioButton_3". Each row is then addressable on its
            // own.
            materialRequiredradioButton.SetBinding(Label.AutomationIdProperty, new Binding(path: $"AutomationIndex", stringFormat: $"MaterialRequiredItemView_OL_RadioButton_{{0}}"));
            Grid.SetColumn(materialRequiredradioButton, 0);
            materialRequiredradioButton.BackgroundColor = (Color)Application.Current.Resources["WhiteColor"];
            // The as-casts yield null if the resource is not a Style, and the resource indexer
            // throws if the key is absent from the application resources.
            materialRequiredradioButton.Style = (Application.Current as App).Resources["MaterialIconLabelStyle"] as Style;
            materialRequiredradioButton.Text = MaterialIcon.RadioUnChecked;
            materialRequiredradioButton.TextColor = (Color)Application.Current.Resources["GrayColor"];
            materialRequiredradioButton.VerticalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center");
            materialRequiredradioButton.HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Start");
            // When the item's IsSelected matches the trigger value, the icon becomes the checked
            // glyph in blue. Otherwise it falls back to the unchecked gray set above.
            DataTrigger IsRadionButtonTapped = new DataTrigger(typeof(Label));
            IsRadionButtonTapped.Binding = new Binding(path: $"IsSelected");
            IsRadionButtonTapped.Value = "True";
            Setter triggerSetter1 = new Setter();
            triggerSetter1.Property = Label.TextColorProperty;
            triggerSetter1.Value = (Color)Application.Current.Resources["BlueColor"];
            IsRadionButtonTapped.Setters.Add(triggerSetter1);
            Setter triggerSetter = new Setter();
            triggerSetter.Property = Label.TextProperty;
            triggerSetter.Value = MaterialIcon.RadioChecked;
            IsRadionButtonTapped.Setters.Add(triggerSetter);
            
            materialRequiredradioButton.Triggers.Add(IsRadionButtonTapped);

            // The icon label is hidden while IsRadioBtnHide matches "False". The white box in the
            // same column stays visible.
            DataTrigger RadioBtnHide = new DataTrigger(typeof(Label));
            RadioBtnHide.Binding = new Binding(path: $"IsRadioBtnHide");
            RadioBtnHide.Value = "False";
            Setter triggerSetter2 = new Setter();
            triggerSetter2.Property = VisualElement.IsVisibleProperty;
            triggerSetter2.Value = "False";
            // The visibility value is converted from text so the setter holds a real boolean
            // rather than the string.
            triggerSetter2.Value = new VisualElement.VisibilityConverter().ConvertFromInvariantString("False");
            RadioBtnHide.Setters.Add(triggerSetter2);

            materialRequiredradioButton.Triggers.Add(RadioBtnHide);

            var materialRequiredItemClickEvent = new TapGestureRecognizer();
            materialRequiredItemClickEvent.SetBinding(TapGestureRecognizer.AutomationIdProperty,
                                         new Xamarin.Forms.Binding(path: $"AutomationIndex", stringFormat: $"MaterialRequiredItemView_OL_SelectedLocationCommand_{{0}}"));
            // The command comes from the BindingContext of the named page element rather than from
            // the row. The row's context is the location item, which has no such command.
            materialRequiredItemClickEvent.SetBinding(TapGestureRecognizer.CommandProperty, new Xamarin.Forms.Binding(source: FindByName("MaterialRequiredItem"), path: "BindingContext.SelectedLocationCommand"));
            // The path "." passes the row's whole item as the command parameter, so the view model
            // receives the tapped location.
            materialRequiredItemClickEvent.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Xamarin.Forms.Binding(path: "."));
            // Only the radio icon carries the tap recognizer, so taps on the name, quantity or
            // unit columns do not select the location.
            materialRequiredradioButton.GestureRecognizers.Add(materialRequiredItemClickEvent);

            //Material Required - Location Grid - Name
            Label materialRequiredName = new Label();
            materialRequiredName.SetBinding(Label.AutomationIdProperty, new Xamarin.Forms.Binding(path: $"AutomationIndex", stringFormat: $"MaterialRequiredItemView_OL_Name_{{0}}"));
            Grid.SetColumn(materialRequiredName, 1);
            materialRequiredName.SetBinding(Label.TextProperty,
                                        new Xamarin.Forms.Binding(path: $"Name"));
            // Name, quantity and unit are each limited to one line with tail truncation to fit the
            // fixed row height.
            materialRequiredName.MaxLines = 1;
            materialRequiredName.LineBreakMode = LineBreakMode.TailTruncation;
            materialRequiredName.VerticalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center");
            materialRequiredName.Style = (Application.Current as App).Resources["OtherLocListRowStyle"] as Style;

            //Material Required - Location Grid - QOH
            Label materialRequiredQOH = new Label();
            materialRequiredQOH.SetBinding(Label.AutomationIdProperty, new Xamarin.Forms.Binding(path: $"AutomationIndex", stringFormat: $"MaterialRequiredItemView_OL_QOH_{{0}}"));
            materialRequiredQOH.SetBinding(Label.TextProperty,
                                        new Xamarin.Forms.Binding(path: $"QOH"));
            Grid.SetColumn(materialRequiredQOH, 2);
            materialRequiredQOH.MaxLines = 1;
            materialRequiredQOH.LineBreakMode = LineBreakMode.TailTruncation;
            materialRequiredQOH.VerticalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center");
            materialRequiredQOH.HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center");
            materialRequiredQOH.Style = (Application.Current as App).Resources["OtherLocListRowStyle"] as Style;

            //Material Required - Location Grid - UOM
            Label materialRequiredUOM = new Label();
            materialRequiredUOM.SetBinding(Label.AutomationIdProperty, new Xamarin.Forms.Binding(path: $"AutomationIndex", stringFormat: $"MaterialRequiredItemView_OL_UOM_{{0}}"));
            materialRequiredUOM.SetBinding(Label.TextProperty,
                                        new Xamarin.Forms.Binding(path: $"UOM.Code"));
            Grid.SetColumn(materialRequiredUOM, 3);
            materialRequiredUOM.MaxLines = 1;
            materialRequiredUOM.LineBreakMode = LineBreakMode.TailTruncation;
            materialRequiredUOM.VerticalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center");
            materialRequiredUOM.HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center");
            materialRequiredUOM.Style = (Application.Current as App).Resources["OtherLocListRowStyle"] as Style;

            //Material Required - Location Grid - Adding the Controls into the Location Grid
            materialRequiredGrid.Children.Add(radioViewBox);
            // Children keep the column set by Grid.SetColumn and default to row 0, the grid's only
            // row.
            materialRequiredGrid.Children.Add(materialRequiredradioButton);
            materialRequiredGrid.Children.Add(materialRequiredName);
            materialRequiredGrid.Children.Add(materialRequiredQOH);
            materialRequiredGrid.Children.Add(materialRequiredUOM);

            return materialRequiredGrid;
        }
    }
}
