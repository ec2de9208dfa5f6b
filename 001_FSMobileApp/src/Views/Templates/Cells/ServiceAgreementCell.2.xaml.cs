using System.Windows.Input;
using Xamarin.Forms;

namespace FSMobileApp.Views.Templates.Cells
{
    public partial class ServiceAgreementCell : ContentView
    {
        /// <summary>
        /// Each command defaults to null, so any action a page leaves unbound has no handler. XAML
        /// finds these by the propertyName string, which must stay equal to the field name minus
        /// "Property".
        /// </summary>
        public static readonly BindableProperty NoteCommandProperty =
            BindableProperty.Create(propertyName: "NoteCommand",
                returnType: typeof(ICommand),
                declaringType: typeof(ServiceAgreementCell),
                defaultValue: default(ICommand));
        public static readonly BindableProperty DescriptionCommandProperty =
            BindableProperty.Create(propertyName: "DescriptionCommand",
                returnType: typeof(ICommand),
                declaringType: typeof(ServiceAgreementCell),
                defaultValue: default(ICommand));
        public static readonly BindableProperty FeaturesCommandProperty =
            BindableProperty.Create(propertyName: "FeaturesCommand",
                returnType: typeof(ICommand),
                declaringType: typeof(ServiceAgreementCell),
                defaultValue: default(ICommand));
        /// <summary>
        /// The name is singular, DocumentCommand, and pages must bind it with that exact spelling.
        /// </summary>
        public static readonly BindableProperty DocumentCommandProperty =
            BindableProperty.Create(propertyName: "DocumentCommand",
                returnType: typeof(ICommand),
                declaringType: typeof(ServiceAgreementCell),
                defaultValue: default(ICommand));
        public static readonly BindableProperty EquipmentCommandProperty =
            BindableProperty.Create(propertyName: "EquipmentCommand",
                returnType: typeof(ICommand),
                declaringType: typeof(ServiceAgreementCell),
                defaultValue: default(ICommand));
    }
}
