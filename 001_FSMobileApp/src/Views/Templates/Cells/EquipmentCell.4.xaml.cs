using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views.Templates.Cells
{
    public partial class EquipmentCell : ContentView
    {
        public EquipmentCell()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds each entry as two rows: a 30-unit icon row above a 25-unit title row.
        /// </summary>
        private DataTemplate CreateItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(5d, 0d),
                    RowSpacing = 5d,
                    ColumnSpacing = 0d
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });

                var iconLabel = new Label();
                // Each part gets an automation id from the item's AutomationIndex, e.g. index 2
                // gives "EquipmentsCell_RadioList_Icon_2".
                iconLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "EquipmentsCell_RadioList_Icon_{0}"));
                Grid.SetRow(iconLabel, 0);
                iconLabel.Style = (Style)FindStaticResource("MaterialIconLabelStyle");
                iconLabel.SetBinding(Label.TextProperty, new Binding("Icon"));
                iconLabel.TextColor = (Color)FindStaticResource("GrayColor");
                iconLabel.VerticalTextAlignment = TextAlignment.Center;
                iconLabel.HorizontalTextAlignment = TextAlignment.Center;
                iconLabel.VerticalOptions = LayoutOptions.Center;
                iconLabel.HorizontalOptions = LayoutOptions.Center;
                grid.Children.Add(iconLabel);

                var titleLabel = new Label();
                titleLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "EquipmentsCell_RadioList_Title_{0}"));
                Grid.SetRow(titleLabel, 1);
                titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
                titleLabel.TextColor = Color.Black;
                titleLabel.VerticalTextAlignment = TextAlignment.Start;
                titleLabel.Style = (Style)FindStaticResource("TabTextLabelStyle");
                grid.Children.Add(titleLabel);

                var selectedActionBox = new BoxView();
                selectedActionBox.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "EquipmentsCell_RadioList_SelectedAction_{0}"));
                // Spanning both rows lets the transparent box cover icon and title, so a tap
                // anywhere on the entry reaches the gesture.
                Grid.SetRow(selectedActionBox, 0);
                Grid.SetRowSpan(selectedActionBox, 2);
                selectedActionBox.IsEnabled = true;
                selectedActionBox.BackgroundColor = Color.Transparent;

                var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The command binds to this cell, not the item, so every entry sends its tap to
                // the same SelectedActionCommand; the parameter below passes the item itself.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectedActionCommand", source: this));
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                selectedActionBox.GestureRecognizers.Add(tapGesture);

                // The box is disabled only while IsSelected is false: the InverseBool converter
                // turns false into true, which matches the "True" value, so taps reach the command
                // just for the selected entry.
                var selectedTrigger = new DataTrigger(typeof(BoxView))
                {
                    Binding = new Binding("IsSelected", converter: (IValueConverter)FindStaticResource("InverseBool")),
                    Value = "True"
                };
                selectedTrigger.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
                selectedActionBox.Triggers.Add(selectedTrigger);
                grid.Children.Add(selectedActionBox);

                return grid;
            });
        }

        /// <summary>
        /// Walks up from this view through parents, then falls back to application resources;
        /// returns null when the key is found nowhere, so the casts above get null or throw for
        /// value types like Color.
        /// </summary>
        private object FindStaticResource(string key)
        {
            Element element = this;
            while (element != null)
            {
                if (element is VisualElement visualElement && visualElement.Resources != null && visualElement.Resources.TryGetValue(key, out var value))
                    return value;
                element = element.Parent;
            }

            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
                return applicationValue;

            return null;
        }
    }
}
