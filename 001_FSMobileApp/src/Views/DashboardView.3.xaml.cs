using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    public partial class DashboardView : BaseView
    {

        #region Data Template methods 
        /// <summary>
        /// Loads the data template.
        /// </summary>
        /// <returns>The data template.</returns>
        private object LoadDataTemplate()
        {
            // Star widths add up to 10, so the columns take 12%, 22%, 17%, 27% and 22% of the row
            // width. Changing one weight changes the share of every column.
            Grid mainTemplate = new Grid()
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                Padding = new Thickness(0, 10),
                ColumnDefinitions = new ColumnDefinitionCollection()
                    {
                        new ColumnDefinition(){Width=new GridLength(1.2, GridUnitType.Star)},
                        new ColumnDefinition(){Width=new GridLength(2.2, GridUnitType.Star)},
                        new ColumnDefinition(){Width=new GridLength(1.7, GridUnitType.Star)},
                        new ColumnDefinition(){Width=new GridLength(2.7, GridUnitType.Star)},
                        new ColumnDefinition(){Width=new GridLength(2.2, GridUnitType.Star)},
                    }
            };
            // The resource indexer throws if "HeaderLabelStyle" is missing from the application
            // resources. The style must therefore be loaded before the template is built.
            var appointmentTypeTextLabel = new Label()
            {
                FontAttributes = FontAttributes.None,
                Style = (Style)Application.Current.Resources["HeaderLabelStyle"]
            };
            appointmentTypeTextLabel.SetBinding(Label.TextProperty, new Binding("AppointmentTypeText"));
            Grid.SetColumn(appointmentTypeTextLabel, 0);
            // The doubled braces in the interpolated string leave a literal {0} for the binding's
            // format, so AutomationIndex 3 gives "UserAppointment_AppointmentTypeText_3". The
            // other four labels follow the same pattern.
            appointmentTypeTextLabel.SetBinding(Label.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: $"UserAppointment_AppointmentTypeText_{{0}}"));

            var userNameLabel = new Label()
            {
                FontAttributes = FontAttributes.None,
                Style = (Style)Application.Current.Resources["HeaderLabelStyle"]
            };
            // Dotted paths resolve against each row's binding context. A null User leaves the
            // label empty rather than throwing.
            userNameLabel.SetBinding(Label.TextProperty, new Binding("User.Name"));
            Grid.SetColumn(userNameLabel, 1);
            userNameLabel.SetBinding(Label.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: $"UserAppointment_UserName_{{0}}"));

            var appointmentDateLabel = new Label()
            {
                FontAttributes = FontAttributes.None,
                Style = (Style)Application.Current.Resources["HeaderLabelStyle"]
            };
            appointmentDateLabel.SetBinding(Label.TextProperty, new Binding("DateText"));
            Grid.SetColumn(appointmentDateLabel, 2);
            appointmentDateLabel.SetBinding(Label.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: $"UserAppointment_DateText_{{0}}"));

            var appointmentStartTimeTextLabel = new Label()
            {
                FontAttributes = FontAttributes.None,
                Style = (Style)Application.Current.Resources["HeaderLabelStyle"]
            };
            appointmentStartTimeTextLabel.SetBinding(Label.TextProperty, new Binding("TimeText"));
            Grid.SetColumn(appointmentStartTimeTextLabel, 3);
            appointmentStartTimeTextLabel.SetBinding(Label.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: $"UserAppointment_TimeText_{{0}}"));

            var userPhoneNumberLabel = new Label()
            {
                FontAttributes = FontAttributes.None,
                Style = (Style)Application.Current.Resources["HeaderLabelStyle"]
            };
            userPhoneNumberLabel.SetBinding(Label.TextProperty, new Binding("User.MaskedPhoneNumber"));
            Grid.SetColumn(userPhoneNumberLabel, 4);
            userPhoneNumberLabel.SetBinding(Label.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: $"UserAppointment_UserPhoneNumber_{{0}}"));

            // The column comes from Grid.SetColumn, not from the order of adding. Reordering these
            // calls does not move the columns.
            mainTemplate.Children.Add(appointmentTypeTextLabel);
            mainTemplate.Children.Add(userNameLabel);
            mainTemplate.Children.Add(appointmentDateLabel);
            mainTemplate.Children.Add(appointmentStartTimeTextLabel);
            mainTemplate.Children.Add(userPhoneNumberLabel);

            return mainTemplate;
        }



        #endregion
    }
}
