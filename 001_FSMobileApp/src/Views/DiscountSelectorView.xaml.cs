/*
 * Code-behind for a view that shows discounts as selectable cards, plus a nested template that
 * builds each card in code. The view stretches its inner grid to whatever width it is given.
 * LoadDataTemplate builds one framed card per discount item. The card has a header row with a
 * radio icon and an edit icon, and a body with read-only amount and name entries under a
 * transparent tap area. Styles and colors come from FindResource. Commands come from the binding
 * context of the element named DiscountSelector, found by FindReference. Both helpers search
 * parentValues in order and throw when nothing matches.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using FSMobileApp.Renderer;
using FSMobileApp.ViewModels.Base;
using Xamarin.Forms.Internals;


namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiscountSelectorView : BaseView
    {


        public DiscountSelectorView()
        {
            InitializeComponent();
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Runs after the base allocation on every size change, so the inner grid always
            // matches the width just given to the view.
            GridInnerLayout.WidthRequest = width;
        }

        private sealed partial class DiscountCardTemplate
        {
            /// <summary>
            /// The elements searched, in array order, for resources and named elements; the first
            /// entry that holds the key or name wins.
            /// </summary>
            internal object[] parentValues;
            internal DiscountSelectorView root;

            /// <summary>
            /// Builds a new card each time it is called, so no view is shared between items. Each
            /// card is a root grid padded by 10 around a material Frame. The Frame holds a content
            /// grid with a 50-unit header row and a detail row that takes the rest. Every resource
            /// lookup happens during this call, so a missing key throws here.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var rootGrid = new Grid
                {
                    HeightRequest = 190d,
                    Padding = new Thickness(10d)
                };

                var selectGridTap = new TapGestureRecognizer();
                // The AutomationId is built from the item's AutomationIndex; an index of 3 gives
                // DiscountList_SelectDiscountGrid_3.
                selectGridTap.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "DiscountList_SelectDiscountGrid_{0}"));
                // The command is read from the page-level element's BindingContext rather than
                // from the item, because each card's own binding context is the discount item.
                selectGridTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectDiscountCommand", source: FindReference("DiscountSelector")));
                // The path "." passes the whole discount item to the command, so the command knows
                // which card was tapped.
                selectGridTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                selectGridTap.NumberOfTapsRequired = 1;
                rootGrid.GestureRecognizers.Add(selectGridTap);
                rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                var frame = new Frame
                {
                    HasShadow = true,
                    Padding = new Thickness(5d),
                    Visual = VisualMarker.Material
                };
                // While the item's IsSelected matches, the frame border takes BlueColor; otherwise
                // it keeps the border from its visual.
                var frameSelectedTrigger = new DataTrigger(typeof(Frame))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };
                frameSelectedTrigger.Setters.Add(new Setter { Property = Frame.BorderColorProperty, Value = FindResource("BlueColor") });
                frame.Triggers.Add(frameSelectedTrigger);

                var contentGrid = new Grid { Padding = new Thickness(0d) };
                contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50d) });
                contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                var headerGrid = new Grid { Padding = new Thickness(0d) };
                Grid.SetRow(headerGrid, 0);
                headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50d) });

                var radioLabel = new Label();
                radioLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "DiscountList_RadioUnChecked_{0}"));
                Grid.SetRow(radioLabel, 0);
                Grid.SetColumn(radioLabel, 0);
                radioLabel.Style = (Style)FindResource("MaterialIconLabelStyle");
                // The unchecked icon and GrayColor are the defaults; the trigger below swaps both
                // the glyph and the color to the checked, blue state while IsSelected matches.
                radioLabel.Text = MaterialIcon.RadioUnChecked;
                radioLabel.TextColor = (Color)FindResource("GrayColor");
                radioLabel.VerticalTextAlignment = TextAlignment.Start;
                radioLabel.HorizontalTextAlignment = TextAlignment.Start;
                radioLabel.Margin = new Thickness(5d, 5d, 0d, 0d);
                var radioSelectedTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };
                radioSelectedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = FindResource("BlueColor") });
                radioSelectedTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = MaterialIcon.RadioChecked });
                radioLabel.Triggers.Add(radioSelectedTrigger);
                headerGrid.Children.Add(radioLabel);

                var editLabel = new Label();
                editLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "DiscountList_EditIcon_{0}"));
                editLabel.Text = MaterialIcon.Edit;
                editLabel.Style = (Style)FindResource("MaterialIconLabelStyle");
                editLabel.VerticalTextAlignment = TextAlignment.Center;
                Grid.SetRow(editLabel, 0);
                Grid.SetColumn(editLabel, 1);
                editLabel.VerticalOptions = LayoutOptions.Start;
                editLabel.TextColor = (Color)FindResource("GrayColor");
                editLabel.Margin = new Thickness(5d, 5d, 5d, 0d);
                editLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
                // The edit icon is hidden only when both IsAmountEditable and IsNameEditable are
                // False; if either one is editable, the icon stays visible.
                var notEditableTrigger = new MultiTrigger(typeof(Label));
                notEditableTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsAmountEditable"), Value = "False" });
                notEditableTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsNameEditable"), Value = "False" });
                notEditableTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
                editLabel.Triggers.Add(notEditableTrigger);

                var editTap = new TapGestureRecognizer();
                editTap.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "DiscountList_EditDiscount_{0}"));
                // Editing goes through the same page-level binding context as selection, with the
                // tapped item as the parameter.
                editTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.EditDiscountCommand", source: FindReference("DiscountSelector")));
                editTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                editTap.NumberOfTapsRequired = 1;
                editLabel.GestureRecognizers.Add(editTap);
                headerGrid.Children.Add(editLabel);
                contentGrid.Children.Add(headerGrid);

                var detailGrid = new Grid { Padding = new Thickness(0d) };
                Grid.SetRow(detailGrid, 1);
                detailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                var entryStack = new StackLayout
                {
                    Spacing = 0d,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                var amountEntry = new MaterialEntry();
                amountEntry.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "DiscountList_AmountEntry_{0}"));
                // The entries only display values; editing is reached through the edit icon's
                // command.
                amountEntry.IsReadOnly = true;
                amountEntry.Placeholder = "-";
                amountEntry.Keyboard = Keyboard.Numeric;
                amountEntry.VerticalOptions = LayoutOptions.CenterAndExpand;
                amountEntry.Style = (Style)FindResource("DiscountPercentageStyle");
                // The amount text is set only by these triggers. With Type.Code "dollar" and
                // Amount 15 the entry shows "$15", and with "percent" it shows "15%". Any other
                // code leaves the text unset, so the "-" placeholder shows.
                var dollarTrigger = new DataTrigger(typeof(MaterialEntry))
                {
                    Binding = new Binding("Type.Code"),
                    Value = "dollar"
                };
                dollarTrigger.Setters.Add(new Setter { Property = Entry.TextProperty, Value = new Binding("Amount", stringFormat: "${0}") });
                amountEntry.Triggers.Add(dollarTrigger);
                var percentTrigger = new DataTrigger(typeof(MaterialEntry))
                {
                    Binding = new Binding("Type.Code"),
                    Value = "percent"
                };
                percentTrigger.Setters.Add(new Setter { Property = Entry.TextProperty, Value = new Binding("Amount", stringFormat: "{0}%") });
                amountEntry.Triggers.Add(percentTrigger);
                entryStack.Children.Add(amountEntry);

                var nameEntry = new MaterialEntry();
                nameEntry.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "DiscountList_NameEntry_{0}"));
                // Unlike the amount, the name is bound directly, so it shows whatever the item's
                // type is.
                nameEntry.SetBinding(Entry.TextProperty, new Binding("Name"));
                nameEntry.VerticalOptions = LayoutOptions.StartAndExpand;
                nameEntry.IsReadOnly = true;
                nameEntry.Placeholder = "Enter";
                nameEntry.Keyboard = Keyboard.Numeric;
                nameEntry.Style = (Style)FindResource("DiscountTypeStyle");
                entryStack.Children.Add(nameEntry);
                detailGrid.Children.Add(entryStack);

                // Added to the detail grid after the entry stack, in the same cell, so this
                // transparent box lies over the entries and receives taps on the card body.
                var tapArea = new BoxView();
                tapArea.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "DiscountList_SelectDiscountCommand_{0}"));
                tapArea.BackgroundColor = Color.Transparent;

                var selectTap = new TapGestureRecognizer();
                selectTap.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "DiscountList_SelectDiscount_{0}"));
                selectTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectDiscountCommand", source: FindReference("DiscountSelector")));
                selectTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                selectTap.NumberOfTapsRequired = 1;
                tapArea.GestureRecognizers.Add(selectTap);

                // This recognizer shares the box with the single-tap select. One tap selects the
                // item, and a double tap runs the unselect command.
                var unselectTap = new TapGestureRecognizer();
                unselectTap.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "DiscountList_DoubleTapUnSelectDiscount_{0}"));
                unselectTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DoubleTapUnSelectDiscountCommand", source: FindReference("DiscountSelector")));
                unselectTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                unselectTap.NumberOfTapsRequired = 2;
                tapArea.GestureRecognizers.Add(unselectTap);
                detailGrid.Children.Add(tapArea);
                contentGrid.Children.Add(detailGrid);

                // The card tree is joined bottom-up: content into the frame, and the frame into
                // the root grid that is returned as the card.
                frame.Content = contentGrid;
                rootGrid.Children.Add(frame);
                return rootGrid;
            }

            /// <summary>
            /// Looks in the resources of enclosing visual elements first, and then in the
            /// application's resources. An unknown key throws rather than returning null, so a
            /// missing style or color shows up while the card is built.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (var parent in parentValues)
                {
                    // Only visual elements carry resources; reading Resources gives a parent that
                    // had none an empty dictionary.
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return value;
                }

                // When there is no current application, or it lacks the key, the lookup falls
                // through to the exception.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
                    return applicationValue;

                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }

            /// <summary>
            /// Resolves an element by its x:Name. For each bindable entry in parentValues it checks
            /// that entry's name scope and returns the first match. Entries without a name scope
            /// are skipped. If no entry holds the name it throws rather than returning null, so a
            /// card is never built with its command bindings left without a source.
            /// </summary>
            private object FindReference(string name)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is BindableObject bindable)
                    {
                        var found = NameScope.GetNameScope(bindable)?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }

                throw new KeyNotFoundException($"Can not find the object referenced by {name}");
            }
        }
    }
}
