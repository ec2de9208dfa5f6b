/*
 * Builds, in code, a header view as one vertical stack with four parts: a price-override notice; a
 * title row with an images action; an issues row with an icon button and a read-only drop-down;
 * and an items row with a count and an add action. LoadDataTemplate first resolves the element
 * named WorkOrderDetail and uses it as the Source of every binding, with "BindingContext.X" paths,
 * so all dynamic values come from that element's binding context. Styles, colors and sizes come
 * from GetResource, and display text comes from Translate. FindByName and GetResource both walk
 * parentValues in order, so that field must be filled before LoadDataTemplate runs. Both throw
 * KeyNotFoundException when nothing matches.
 */
using System.Collections.Generic;
using FSMobileApp.Extension;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views.Templates;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    public partial class WorkOrderDetailsView
    {
        private sealed partial class HeaderTemplate
        {
            /// <summary>
            /// Ordered chain searched by FindByName (name scopes) and GetResource (resource
            /// dictionaries), where earlier entries win. If it is still null when LoadDataTemplate
            /// runs, the first foreach throws NullReferenceException.
            /// </summary>
            internal object[] parentValues;
            internal WorkOrderDetailsView root;
            /// <summary>
            /// Creates a fresh element tree on every call and hands back the outer StackLayout as
            /// object. Nothing is cached between calls.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Resolved once and reused as the binding Source throughout. If no scope in
                // parentValues holds this name, KeyNotFoundException aborts the whole load before
                // any element is built.
                var workOrderDetail = FindByName("WorkOrderDetail");
                var stackLayout = new StackLayout();
                // Gives the template root its own empty name scope. FindByName does not search it,
                // because it only walks parentValues.
                NameScope.SetNameScope(stackLayout, new NameScope());
                stackLayout.Padding = new Thickness(0, 10, 0, 0);
                var stackLayout1 = stackLayout;
                // The path starts at BindingContext because the source is the named element
                // itself, not its context.
                stackLayout1.SetBinding(StackLayout.SpacingProperty, new Binding("BindingContext.HeaderContentSpacing", source: workOrderDetail));
                var label1 = new Label();
                label1.AutomationId = "WorkOrderDetailsView_SAPriceOverrideLabel";
                label1.SetValue(Grid.RowProperty, 0);
                label1.Margin = new Thickness(0.0, 10.0);
                // The override notice is laid out only while IsPriceOverrideTextVisibility is
                // true.
                label1.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsPriceOverrideTextVisibility", source: workOrderDetail));
                label1.Text = Translate("SAPriceOverrideLabel");
                // The cast unboxes, so BigSize must be stored as a double. An int or string
                // resource under that key throws InvalidCastException here.
                label1.FontSize = (double) GetResource("BigSize");
                label1.TextColor = (Color) GetResource("RedColor");
                // These converters parse the same strings a XAML attribute would. "Bold" becomes
                // FontAttributes.Bold, and "Center" or "Start" become TextAlignment values.
                label1.FontAttributes = (FontAttributes) new FontAttributesConverter().ConvertFromInvariantString("Bold");
                label1.HorizontalTextAlignment = (TextAlignment) new TextAlignmentConverter().ConvertFromInvariantString("Center");
                label1.VerticalTextAlignment = (TextAlignment) new TextAlignmentConverter().ConvertFromInvariantString("Start");
                stackLayout1.Children.Add(label1);
                var grid = new Grid();
                grid.SetValue(Grid.RowProperty, 0);
                grid.SetValue(Grid.ColumnSpacingProperty, 15.0);
                // Thickness(15, 0) pads left and right by 15 each, so 30 units of width go to
                // padding.
                grid.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(15.0, 0.0));
                grid.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                var col1 = new ColumnDefinition();
                col1.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("*"));
                ((DefinitionCollection<ColumnDefinition>)grid.GetValue(Grid.ColumnDefinitionsProperty)).Add(col1);
                var col2 = new ColumnDefinition();
                // Column 1 is a fixed 80 units and column 0 takes the rest. For example, a
                // 400-wide grid gives column 0 400 − 30 padding − 15 spacing − 80 = 275.
                col2.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("80"));
                ((DefinitionCollection<ColumnDefinition>)grid.GetValue(Grid.ColumnDefinitionsProperty)).Add(col2);
                var label2 = new Label();
                label2.AutomationId = "WorkOrderDetailsView_MBWorkOrderDetails";
                label2.SetValue(Grid.ColumnProperty, 0);
                label2.Text = Translate("MBWorkOrderDetails");
                label2.FontSize = (double) GetResource("BigSize");
                label2.TextColor = (Color) GetResource("BlueColor");
                label2.FontAttributes = (FontAttributes) new FontAttributesConverter().ConvertFromInvariantString("Bold");
                label2.VerticalTextAlignment = (TextAlignment) new TextAlignmentConverter().ConvertFromInvariantString("Center");
                grid.Children.Add(label2);
                var boxView1 = new BoxView();
                // Shares column 1 with the action stack added below. Because it is added first, it
                // is drawn underneath and acts as that action's background.
                boxView1.SetValue(Grid.ColumnProperty, 1);
                boxView1.Style = (Style) GetResource("ActionContainerStyle");

                // The MultiTrigger applies only while both conditions match: no attachment and not
                // editable. When either stops matching, the background from ActionContainerStyle
                // returns.
                BindingCondition bindingCondition1 = new BindingCondition();
                bindingCondition1.Binding = new Binding("BindingContext.IsAttachmentExist", source: workOrderDetail);
                bindingCondition1.Value = "False";

                BindingCondition bindingCondition2 = new BindingCondition();
                bindingCondition2.Binding = new Binding("BindingContext.IsEditable", source: workOrderDetail);
                bindingCondition2.Value = "False";

                var setter1 = new Setter();
                setter1.Property = VisualElement.BackgroundColorProperty;
                setter1.Value = GetResource("DarkGrayColor");
                // The trigger's target type must match the BoxView it is attached to, or adding it
                // to Triggers fails.
                var multiTrigger1 = new MultiTrigger(typeof(BoxView));
                multiTrigger1.Conditions.Add(bindingCondition1);
                multiTrigger1.Conditions.Add(bindingCondition2);
                multiTrigger1.Setters.Add(setter1);
                boxView1.Triggers.Add(multiTrigger1);
                grid.Children.Add(boxView1);
                var stackLayout2 = new StackLayout();
                stackLayout2.SetValue(Grid.ColumnProperty, 1);
                stackLayout2.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                var gestureRecognizer1 = new TapGestureRecognizer();
                // The recognizer sits on the container, so a tap on either the icon or the caption
                // runs ImagesCommand.
                gestureRecognizer1.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ImagesCommand", source: workOrderDetail));
                stackLayout2.GestureRecognizers.Add(gestureRecognizer1);
                var label3 = new Label();
                label3.AutomationId = "WorkOrderDetailsView_ImagesIcon";
                label3.SetValue(Label.TextProperty, MaterialIcon.Images);
                label3.Style = (Style) GetResource("ActionIconStyle");
                stackLayout2.Children.Add(label3);
                var label4 = new Label();
                label4.AutomationId = "WorkOrderDetailsView_MBImagesIcon";
                label4.Text = Translate("MBImages");
                label4.Style = (Style) GetResource("ActionTextStyle");
                stackLayout2.Children.Add(label4);
                grid.Children.Add(stackLayout2);
                stackLayout1.Children.Add(grid);
                var stackLayout3 = new StackLayout();
                stackLayout3.SetValue(Grid.RowProperty, 1);
                stackLayout3.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0.0));
                stackLayout3.SetValue(StackLayout.SpacingProperty, 0.0);
                // A horizontal row with zero spacing keeps the button right beside the issue
                // caption.
                stackLayout3.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
                var label5 = new Label();
                label5.AutomationId = "WorkOrderDetailsView_IssueStaticLabel";
                label5.SetValue(Grid.RowProperty, 1);
                label5.Margin = new Thickness(10.0, 0.0);
                label5.Text = Translate("IssueStaticLabel");
                label5.Style = (Style) GetResource("HeaderLabelStyle");
                stackLayout3.Children.Add(label5);
                var visibilityIcon = new RadButton();
                visibilityIcon.AutomationId = "WorkOrderDetailsView_VisibilityIcon";
                visibilityIcon.SetValue(Button.TextProperty, MaterialIcon.Visibility);
                visibilityIcon.Style = (Style) GetResource("ButtonIconStyle");
                // EditCommand runs whichever glyph is showing. The trigger below changes only the
                // button text.
                visibilityIcon.SetBinding(Button.CommandProperty, new Binding("BindingContext.EditCommand", source: workOrderDetail));
                visibilityIcon.SetValue(RadButton.HorizontalContentAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Start"));
                // While IsEditable matches "True", the text switches from the visibility glyph to
                // the edit glyph. It reverts when the value stops matching.
                var dataTrigger = new DataTrigger(typeof(RadButton));
                dataTrigger.Binding = new Binding("BindingContext.IsEditable", source: workOrderDetail);
                dataTrigger.Value = "True";
                dataTrigger.Setters.Add(new Setter
                {
                    Property = Button.TextProperty,
                    Value = MaterialIcon.Edit
                });
                visibilityIcon.Triggers.Add(dataTrigger);
                stackLayout3.Children.Add(visibilityIcon);
                stackLayout1.Children.Add(stackLayout3);
                var issuesFoundDropDown = new DropDownEntry();
                issuesFoundDropDown.AutomationId = "WorkOrderDetailsView_IssuesFoundDropDown";
                issuesFoundDropDown.SetValue(Grid.RowProperty, 2);
                // Direct typing is turned off. The TwoWay binding still pushes any change to the
                // entry's Text back into IssuesFound, as well as showing it.
                issuesFoundDropDown.SetValue(DropDownEntry.IsEdittableProperty, false);
                issuesFoundDropDown.SetBinding(DropDownEntry.TextProperty, new Binding("BindingContext.IssuesFound", BindingMode.TwoWay, source: workOrderDetail));
                // Caps the shown issues text at three lines.
                issuesFoundDropDown.SetValue(DropDownEntry.MaxLinesProperty, 3);
                stackLayout1.Children.Add(issuesFoundDropDown);
                var stackLayout4 = new StackLayout();
                stackLayout4.SetValue(Grid.RowProperty, 3);
                stackLayout4.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
                // FillAndExpand lets this row span the full width, so the spacer below has room to
                // grow.
                stackLayout4.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                stackLayout4.BackgroundColor = (Color) GetResource("WhiteColor");
                stackLayout4.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0.0, 5.0, 10.0, 10.0));
                var label6 = new Label();
                label6.AutomationId = "WorkOrderDetailsView_ItemsStaticLabel";
                label6.Text = Translate("ItemsStaticLabel");
                label6.Style = (Style) GetResource("HeaderLabelStyle");
                stackLayout4.Children.Add(label6);
                var label7 = new Label();
                label7.AutomationId = "WorkOrderDetailsView_ItemsCount";
                label7.SetBinding(Label.TextProperty, new Binding("BindingContext.ItemsCount", source: workOrderDetail));
                label7.Style = (Style) GetResource("CountLabelStyle");
                label7.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                stackLayout4.Children.Add(label7);
                var boxView2 = new BoxView();
                // This BoxView is a spacer: it absorbs the free horizontal space and pushes
                // addGrid to the right end of the row.
                boxView2.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                stackLayout4.Children.Add(boxView2);
                var addGrid = new Grid();
                addGrid.SetValue(Grid.RowProperty, 0);
                addGrid.SetValue(Grid.ColumnSpacingProperty, 15.0);
                addGrid.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0.0));
                addGrid.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                addGrid.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
                var col3 = new ColumnDefinition();
                col3.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("*"));
                ((DefinitionCollection<ColumnDefinition>)addGrid.GetValue(Grid.ColumnDefinitionsProperty)).Add(col3);
                var col4 = new ColumnDefinition();
                // The fixed 50-unit column matches the 50 × 50 circle placed in it.
                col4.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("50"));
                ((DefinitionCollection<ColumnDefinition>)addGrid.GetValue(Grid.ColumnDefinitionsProperty)).Add(col4);
                var boxView3 = new BoxView();
                boxView3.SetValue(Grid.RowProperty, 0);
                boxView3.SetValue(Grid.ColumnProperty, 1);
                boxView3.SetValue(VisualElement.HeightRequestProperty, 50.0);
                boxView3.SetValue(VisualElement.WidthRequestProperty, 50.0);
                // A corner radius of 25 is half of the 50 width and height, so the box is drawn as
                // a circle.
                boxView3.SetValue(BoxView.CornerRadiusProperty, new CornerRadiusTypeConverter().ConvertFromInvariantString("25"));
                boxView3.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                boxView3.Style = (Style) GetResource("ActionContainerStyle");

                var setter2 = new Setter();
                setter2.Property = VisualElement.BackgroundColorProperty;
                setter2.Value = GetResource("DarkGrayColor");
                var dataTrigger1 = new DataTrigger(typeof(BoxView));
                dataTrigger1.Binding = new Binding("BindingContext.IsEditable", source: workOrderDetail);
                // Grays the add circle while IsEditable matches "false", mirroring the disabled
                // state set on the action stack below.
                dataTrigger1.Value = "false";
                dataTrigger1.Setters.Add(setter2);
                boxView3.Triggers.Add(dataTrigger1);
                addGrid.Children.Add(boxView3);
                var stackLayout5 = new StackLayout();
                stackLayout5.SetValue(Grid.RowProperty, 0);
                stackLayout5.SetValue(Grid.ColumnProperty, 1);
                stackLayout5.SetValue(StackLayout.SpacingProperty, 0.0);
                // Binding IsEnabled to IsEditable turns the add target off while editing is not
                // allowed.
                stackLayout5.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.IsEditable", source: workOrderDetail));
                stackLayout5.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                var gestureRecognizer2 = new TapGestureRecognizer();
                gestureRecognizer2.AutomationId = "WorkOrderDetailsView_PricebookSelectorCommand";
                // A tap anywhere on the add stack runs PricebookSelectorCommand.
                gestureRecognizer2.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.PricebookSelectorCommand", source: workOrderDetail));
                stackLayout5.GestureRecognizers.Add(gestureRecognizer2);
                var label8 = new Label();
                label8.AutomationId = "WorkOrderDetailsView_AddIcon";
                label8.SetValue(Label.TextProperty, MaterialIcon.Add);
                label8.Style = (Style) GetResource("ActionIconStyle");
                // A local FontSize takes precedence over a Style setter, so this label is
                // LargerSize even if ActionIconStyle sets another size.
                label8.FontSize = (double) GetResource("LargerSize");
                stackLayout5.Children.Add(label8);
                var label9 = new Label();
                label9.AutomationId = "WorkOrderDetailsView_AddNewTitle";
                label9.Text = Translate("AddNewTitle");
                label9.Style = (Style) GetResource("ActionTextStyle");
                // This also overrides the style's size, but only for the caption under the add
                // icon.
                label9.FontSize = (double) GetResource("SmallSize");
                stackLayout5.Children.Add(label9);
                addGrid.Children.Add(stackLayout5);
                stackLayout4.Children.Add(addGrid);
                stackLayout1.Children.Add(stackLayout4);
                // The caller receives the root as object; it is the same stack that received the
                // new name scope above.
                return stackLayout1;
            }

            /// <summary>
            /// Checks parentValues in order and skips entries that are not BindableObjects or have
            /// no name scope (the ?. yields null for those). The first non-null match wins. For
            /// example, with {page, cell}, if the page's scope holds WorkOrderDetail, the cell is
            /// never consulted.
            /// </summary>
            private object FindByName(string name)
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

            /// <summary>
            /// Looks first in the Resources of each VisualElement in parentValues, in order, then
            /// in Application.Current.Resources. A null Application.Current skips straight to the
            /// throw. A key present at both levels resolves to the element's value.
            /// </summary>
            private object GetResource(string key)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources.TryGetValue(key, out var value))
                        return value;
                }
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
                    return applicationValue;
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }

            /// <summary>
            /// Wraps the key in a TranslateExtension and calls ProvideValue through
            /// IMarkupExtension with no service provider. The string cast means a non-string result
            /// throws InvalidCastException, while a null result passes through as null.
            /// </summary>
            private static string Translate(string key)
            {
                IMarkupExtension extension = new TranslateExtension { Text = key };
                return (string) extension.ProvideValue(null);
            }
        }
    }
}
