/*
 * Defines a content view whose XAML is loaded in the constructor, plus code-built templates for a
 * materials list: a column-header row and a red swipe-to-delete area. Both templates read styles,
 * fonts and colors from the view's own resources first and then from the application's resources.
 * Header captions are translated through TranslateExtension. The bindings in the templates resolve
 * against whatever context the list gives each header or row. Each row's delete command comes from
 * this view's BindingContext and receives the row item as its parameter.
 */
using System.Collections.Generic;
using FSMobileApp.Extension;
using FSMobileApp.ViewModels.Base;
using Xamarin.Forms;
using FSMobileApp.Views.Templates.Cells;
using System;
using System.ComponentModel;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms.Xaml;
using FSMobileApp.ViewModels;

namespace FSMobileApp.Views
{
    /// <summary>
    /// Este contenido muestra la vista de los materiales relacionados a un estima
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EstimateMaterialsView : ContentView
    {
        public EstimateMaterialsView()
        {
            // Loads the XAML, which XamlCompilation compiles ahead of time.
            InitializeComponent();
        }

        private DataTemplate CreateMaterialsHeaderTemplate()
        {
            // The template calls CreateMaterialsHeader each time it is materialized, so every
            // header gets its own Grid and labels.
            return new DataTemplate(CreateMaterialsHeader);
        }

        private Grid CreateMaterialsHeader()
        {
            var grid = new Grid
            {
                ColumnSpacing = 10d,
                Padding = new Thickness(0d, 5d, 10d, 5d)
            };
            // Eight columns: 15 fixed, star weights 5, 2 and 1, two zero-width columns, 1 star,
            // then 40 fixed. With a 360-wide header, the right padding of 10, the two fixed widths
            // and seven 10-unit gaps leave 225, which splits 125/50/25/25 across the star columns.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // Columns 4 and 5 are fixed at zero width, and the swap icon and the issued title are
            // placed in them.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });

            // FindResource throws KeyNotFoundException when a style or key is missing, so one
            // absent resource stops the whole header from being built.
            var materialLabel = new Label
            {
                Style = (Style)FindResource("HeadingLabelStyle"),
                HorizontalTextAlignment = TextAlignment.Start,
                Text = Translate("MaterialInformation")
            };
            Grid.SetColumn(materialLabel, 1);
            grid.Children.Add(materialLabel);

            var locationLabel = new Label
            {
                Text = Translate("StockingLocation"),
                Style = (Style)FindResource("HeadingLabelStyle"),
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(locationLabel, 2);
            grid.Children.Add(locationLabel);

            var requiredLabel = new Label
            {
                Text = Translate("Required"),
                Style = (Style)FindResource("HeadingLabelStyle"),
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(requiredLabel, 3);
            grid.Children.Add(requiredLabel);

            // Starts hidden; its FontFamily and ArrowForward glyph come from resources so the text
            // renders as an icon.
            var swapLabel = new Label
            {
                Text = MaterialIcon.ArrowForward,
                FontSize = (double)FindResource("ExtraBigSize"),
                FontFamily = (string)FindResource("MaterialIcon"),
                TextColor = (Color)FindResource("BlueColor"),
                HeightRequest = 40d,
                WidthRequest = 40d,
                IsVisible = false,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(swapLabel, 4);
            var swapTap = new TapGestureRecognizer();
            // The command path is resolved against the header's BindingContext, not against this
            // view.
            swapTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SwapAllIssuedQtyInIssueCommand"));
            swapLabel.GestureRecognizers.Add(swapTap);
            grid.Children.Add(swapLabel);

            var issuedLabel = new Label
            {
                Text = Translate("IssuedTitle"),
                Style = (Style)FindResource("HeadingLabelStyle"),
                HorizontalTextAlignment = TextAlignment.Center
            };
            // Visibility of the issued title follows IssuedQtyVisible on the header's context
            // instead of a fixed value.
            issuedLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IssuedQtyVisible"));
            Grid.SetColumn(issuedLabel, 5);
            grid.Children.Add(issuedLabel);

            var uomLabel = new Label
            {
                Text = Translate("UOM"),
                Style = (Style)FindResource("HeadingLabelStyle"),
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(uomLabel, 6);
            grid.Children.Add(uomLabel);

            return grid;
        }

        private static string Translate(string key)
        {
            // No service provider is passed to ProvideValue, and the returned object is cast
            // directly to string.
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        private object FindResource(string key)
        {
            object value;
            // The view's own dictionary wins over the application's for the same key. Both are
            // null-checked before use.
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new KeyNotFoundException(key);
        }


        private DataTemplate CreateDeleteItemSwipeTemplate()
        {
            // A star column on the left stays plain red, while the icon and label sit in the
            // auto-sized right column.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    ColumnSpacing = 0d,
                    RowSpacing = 0d,
                    BackgroundColor = Color.Red
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var deleteStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    BackgroundColor = Color.Red
                };
                Grid.SetColumn(deleteStack, 1);

                var deleteIcon = new Label
                {
                    BackgroundColor = Color.Red,
                    Text = MaterialIcon.Delete,
                    FontSize = (double)FindStaticResource("MaterialIconSize"),
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(5d, 0d),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = (Color)FindStaticResource("WhiteColor"),
                    FontFamily = (string)FindStaticResource("MaterialIcon")
                };
                // Automation ids embed the row's LineCounter, so a row with LineCounter 3 gets
                // "MaterialsRequiredView_Item_Delete_3".
                deleteIcon.SetBinding(Element.AutomationIdProperty, new Binding("LineCounter", stringFormat: "MaterialsRequiredView_Item_Delete_{0}"));
                Grid.SetColumn(deleteIcon, 0);
                deleteStack.Children.Add(deleteIcon);

                var deleteLabel = new Label
                {
                    Style = (Style)FindStaticResource("DeleteLabelStyle")
                };
                deleteLabel.SetBinding(Element.AutomationIdProperty, new Binding("LineCounter", stringFormat: "MaterialsRequiredView_Item_DeleteLabel_{0}"));
                deleteStack.Children.Add(deleteLabel);

                grid.Children.Add(deleteStack);

                // The transparent button with empty text is an invisible hit area laid over the
                // whole swipe content.
                var deleteButton = new Button
                {
                    BackgroundColor = Color.Transparent,
                    Text = ""
                };
                deleteButton.SetBinding(Element.AutomationIdProperty, new Binding("LineCounter", stringFormat: "MaterialsRequiredView_Item_DeleteMaterialItemCommand_{0}"));
                // Spanning both columns lets a tap anywhere in the red area trigger deletion. It
                // is added after the stack so it sits on top.
                Grid.SetColumnSpan(deleteButton, 2);
                // Setting source to this makes the path resolve on the view's BindingContext
                // rather than on the row item the template is bound to.
                deleteButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.DeleteMaterialItemCommand", source: this));
                // The "." path passes the row item itself, so the command knows which material to
                // delete.
                deleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

                grid.Children.Add(deleteButton);

                return grid;
            });
        }

        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            // Unlike FindResource, this assumes Application.Current is set and leaves a missing
            // key to the dictionary indexer, which throws.
            return Application.Current.Resources[key];
        }
    }
}
