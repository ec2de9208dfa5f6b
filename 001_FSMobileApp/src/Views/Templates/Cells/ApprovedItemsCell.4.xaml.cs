using System.Collections.Generic;
using System.Linq;
using FSMobileApp.ViewModels.Base;
using Xamarin.Forms;

namespace FSMobileApp.Views.Templates.Cells {
  public partial class ApprovedItemsCell : ContentView {
    private sealed partial class gp {
      /// <summary>
      /// Builds the cell in code: an icon row of 30 units over a title row of 25 units, plus a
      /// transparent tap layer over both rows. Every resource or reference lookup throws
      /// KeyNotFoundException if the key is missing, so the build fails rather than showing a
      /// half-styled cell.
      /// </summary>
      internal object LoadDataTemplate () {
        var layout = new Grid {
          Padding = new Thickness (5d, 0d),
          RowSpacing = 5d,
          ColumnSpacing = 0d
        };
        // These two DataTriggers carry no setters, so on their own they do not change how the grid
        // looks.
        layout.Triggers.Add (new DataTrigger (typeof (Grid)) { Binding = new Binding ("IsSelected"), Value = "True" });
        layout.Triggers.Add (new DataTrigger (typeof (Grid)) { Binding = new Binding ("IsSelected"), Value = "False" });
        layout.RowDefinitions.Add (new RowDefinition { Height = (GridLength) new GridLengthTypeConverter ().ConvertFromInvariantString ("30") });
        layout.RowDefinitions.Add (new RowDefinition { Height = (GridLength) new GridLengthTypeConverter ().ConvertFromInvariantString ("25") });

        var radioLabel = new Label ();
        radioLabel.SetBinding (Element.AutomationIdProperty, new Binding ("AutomationIndex", stringFormat: "ApprovedItemsCell_RadioIcon_{0}"));
        Grid.SetRow (radioLabel, 0);
        radioLabel.Style = (Style) FindResource ("MaterialIconLabelStyle", radioLabel, layout);
        radioLabel.Text = MaterialIcon.RadioUnChecked;
        // Grey with the unchecked glyph is the state whenever IsSelected is not "True";
        // selectedTrigger overrides both only while it matches.
        radioLabel.TextColor = (Color) FindResource ("GrayColor", radioLabel, layout);
        radioLabel.VerticalTextAlignment = (TextAlignment) new TextAlignmentConverter ().ConvertFromInvariantString ("Center");
        radioLabel.HorizontalTextAlignment = (TextAlignment) new TextAlignmentConverter ().ConvertFromInvariantString ("Center");
        radioLabel.VerticalOptions = LayoutOptions.Center;
        radioLabel.HorizontalOptions = LayoutOptions.Center;
        var selectedTrigger = new DataTrigger (typeof (Label)) { Binding = new Binding ("IsSelected"), Value = "True" };
        selectedTrigger.Setters.Add (new Setter { Property = Label.TextColorProperty, Value = FindResource ("BlueColor", radioLabel, layout) });
        selectedTrigger.Setters.Add (new Setter { Property = Label.TextProperty, Value = MaterialIcon.RadioChecked });
        radioLabel.Triggers.Add (selectedTrigger);
        layout.Children.Add (radioLabel);

        var radioTitleLabel = new Label ();
        radioTitleLabel.SetBinding (Element.AutomationIdProperty, new Binding ("AutomationIndex", stringFormat: "ApprovedItemsCell_RadioTitle_{0}"));
        Grid.SetRow (radioTitleLabel, 1);
        radioTitleLabel.SetBinding (Label.TextProperty, new Binding ("Title"));
        radioTitleLabel.TextColor = Color.Black;
        radioTitleLabel.VerticalTextAlignment = (TextAlignment) new TextAlignmentConverter ().ConvertFromInvariantString ("Start");
        radioTitleLabel.Style = (Style) FindResource ("TabTextLabelStyle", radioTitleLabel, layout);
        layout.Children.Add (radioTitleLabel);

        // Declared after the labels so it is drawn above them and takes the taps meant for the
        // whole cell.
        var checkboxSection = new BoxView ();
        checkboxSection.SetBinding (Element.AutomationIdProperty, new Binding ("AutomationIndex", stringFormat: "ApprovedItemsCell_RadioCheckbox_{0}"));
        Grid.SetRow (checkboxSection, 0);
        Grid.SetRowSpan (checkboxSection, 2);
        checkboxSection.BackgroundColor = Color.Transparent;
        var tapClick = new TapGestureRecognizer ();
        // The command is bound on the view named "ApprovedCell" and not on the item, so each row
        // calls the shared toggle command.
        tapClick.SetBinding (TapGestureRecognizer.CommandProperty, new Binding ("CheckboxToggleCommand", source: FindReference ("ApprovedCell")));
        // Binding "." passes the item itself to the command as its parameter.
        tapClick.SetBinding (TapGestureRecognizer.CommandParameterProperty, new Binding ("."));
        tapClick.NumberOfTapsRequired = 1;
        checkboxSection.GestureRecognizers.Add (tapClick);
        layout.Children.Add (checkboxSection);

        return layout;
      }

      private object FindResource (string key, params object[] parents) {
        // The given parents are searched before parentValues, and the first match wins;
        // application resources are only checked when no element has the key.
        foreach (var parent in parents.Concat (parentValues ?? new object[0])) {
          if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue (key, out var value))
            return value;
        }
        if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue (key, out var applicationValue))
          return applicationValue;
        throw new KeyNotFoundException ($"StaticResource not found for key {key}");
      }

      private object FindReference (string name) {
        // Only parentValues is searched here, and it is skipped when null, so that case ends in
        // KeyNotFoundException.
        foreach (var parent in parentValues ?? new object[0]) {
          if (parent is Element element) {
            var found = element.FindByName<object> (name);
            if (found != null)
              return found;
          }
        }
        throw new KeyNotFoundException ($"Can not find the object referenced by `{name}`");
      }
    }
  }
}
