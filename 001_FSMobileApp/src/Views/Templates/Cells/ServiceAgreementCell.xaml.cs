/*
 * A Xamarin.Forms card for a ServiceAgreement binding context. It exposes five bindable command
 * properties for a parent page to bind. It also decides whether the "expand" icons beside the note
 * and description labels are shown. Each time either label changes size, the platform ITextMeter
 * service measures how many lines the agreement's text needs at the label's current width, and the
 * matching icon is visible only above two lines.
 */
using System;
using System.Windows.Input;
using FSMobileApp.Helpers;
using FSMobileApp.Models.ServiceAgreements;
using FSMobileApp.Services.Navigation;
using FSMobileApp.ViewModels.Base;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views.Templates.Cells
{
	public partial class ServiceAgreementCell : ContentView
	{
        protected readonly INavigationService NavigationService;

        public ServiceAgreementCell ()
		{
			InitializeComponent();
            NavigationService = ViewModelLocator.Resolve<INavigationService>();
            // Subscribed after InitializeComponent so the named labels already exist. Since
            // SizeChanged fires on every resize, icon visibility is recomputed whenever a label's
            // width changes, for example on rotation.
            LabelDescription.SizeChanged += LabelDescription_SizeChanged;
            LabelNote.SizeChanged += LabelNote_SizeChanged;
        }

        /// <summary>
        /// Backed by NoteCommandProperty so XAML can bind it. The default is null, so nothing runs
        /// until a parent supplies a command.
        /// </summary>
        public ICommand NoteCommand
        {
            get => (ICommand)GetValue(NoteCommandProperty);
            set => SetValue(NoteCommandProperty, value);
        }

        public ICommand DescriptionCommand
        {
            get => (ICommand)GetValue(DescriptionCommandProperty);
            set => SetValue(DescriptionCommandProperty, value);
        }

        public ICommand FeaturesCommand
        {
            get => (ICommand)GetValue(FeaturesCommandProperty);
            set => SetValue(FeaturesCommandProperty, value);
        }

        public ICommand DocumentCommand
        {
            get => (ICommand)GetValue(DocumentCommandProperty);
            set => SetValue(DocumentCommandProperty, value);
        }

        public ICommand EquipmentCommand
        {
            get => (ICommand)GetValue(EquipmentCommandProperty);
            set => SetValue(EquipmentCommandProperty, value);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        private void LabelNote_SizeChanged(object sender, EventArgs e)
        {
            // The width of the label that raised the event is measured, not the cell's width,
            // because the text wraps at the label's own bounds.
            var width = ((Label)sender).Width;
            // If the context is not a ServiceAgreement or the note is empty, the icon keeps
            // whatever visibility it already had.
            if (BindingContext is ServiceAgreement agreement &&
                 !string.IsNullOrEmpty(agreement.ItemNote))
            {
                var count = DependencyService.Get<ITextMeter>()
                                      .MeasureLineCount(agreement.ItemNote, width, 16d, null);
                // For example, a note measuring 3 lines shows the icon, while one measuring
                // exactly 2 lines hides it.
                noteViewIcon.IsVisible = count > 2;
            }
        }

        /// <summary>
        /// Mirrors LabelNote_SizeChanged, using ItemDescription and descriptionViewIcon.
        /// </summary>
        private void LabelDescription_SizeChanged(object sender, EventArgs e)
        {
            var width = ((Label)sender).Width;
            if (BindingContext is ServiceAgreement agreement &&
                 !string.IsNullOrEmpty(agreement.ItemDescription))
            {
                var count = DependencyService.Get<ITextMeter>()
                                      .MeasureLineCount(agreement.ItemDescription, width, 16d, null);
                descriptionViewIcon.IsVisible = count > 2;
            }
        }

        /// <summary>
        /// Each propertyName string must match its CLR wrapper's name so XAML bindings resolve. All
        /// five default to a null command.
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
