using System;
using System.Threading.Tasks;
using FSMobileApp.Extension;
using FSMobileApp.Services;
using FSMobileApp.Services.Interface;
using FSMobileApp.ViewModels;
using Syncfusion.SfRichTextEditor.XForms;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubCategorySelectorView : BaseView
    {
        /// <summary>
        /// Two constructors differ only in the category type handed to the view model; the
        /// remaining setup is repeated and has to be kept in step between them.
        /// </summary>
        public SubCategorySelectorView(Category category)
        {
            InitializeComponent();
            BindingContext = new SubCategorySelectorViewModel(category, CloseServiceBookDialog);
            // A missing or non-Color resource leaves the scrollbar at default(Color) rather than
            // throwing.
            scrollBarColor.Color = ((Resources["DarkestGrayColor"]) as Color?) ?? default;
            Error_numeric.Keyboard = GetKeyBoardInt(false);
            Error_symbol.Keyboard = GetKeyBoardInt(true);
        }

        public SubCategorySelectorView(AsphaltCategory category)
        {
            InitializeComponent();
            BindingContext = new SubCategorySelectorViewModel(category, CloseServiceBookDialog);
            scrollBarColor.Color = ((Resources["DarkestGrayColor"]) as Color?) ?? default;
            Error_numeric.Keyboard = GetKeyBoardInt(false);
            Error_symbol.Keyboard = GetKeyBoardInt(true);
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
        void CommonDialogOnTouched(object sender, TouchEventArgs e)
        {
            // Leaving the touch unhandled lets it pass on to the controls underneath.
            e.Handled = false;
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
