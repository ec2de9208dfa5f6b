using System;
using System.Globalization;
using System.Reflection;
using FSMobileApp.Services.AutoMapper;
using FSMobileApp.Services.Configuration;
using FSMobileApp.Services.Dialog;
using FSMobileApp.Services.Discount;
using FSMobileApp.Services.Documents;
using FSMobileApp.Services.Email;
using FSMobileApp.Services.Equipments;
using FSMobileApp.Services.Estimate;
using FSMobileApp.Services.JobSite;
using FSMobileApp.Services.Logger;
using FSMobileApp.Services.MaterialSelector;
using FSMobileApp.Services.Navigation;
using FSMobileApp.Services.RequestProvider;
using FSMobileApp.Services.ServiceAgreement;
using FSMobileApp.Services.Settings;
using FSMobileApp.Services.SyncService;
using FSMobileApp.Services.Ticket;
using FSMobileApp.Services.User;
using FSMobileApp.Services.WorkTicket;
using FSMobileApp.Services.WorkTicketAttachments;
using TinyIoC;
using Xamarin.Forms;

namespace FSMobileApp.ViewModels.Base
{
    /// <summary>
    /// Holds the app's services, one shared instance each, built on first use. View models are
    /// not registered: each Resolve builds a new one through its constructor.
    /// </summary>
    public static class ViewModelLocator
    {
        private const string ViewModelsNamespace = "FSMobileApp.ViewModels";
        private static readonly TinyIoCContainer _container;

        public static readonly BindableProperty AutoWireViewModelProperty =
            BindableProperty.CreateAttached("AutoWireViewModel", typeof(bool), typeof(ViewModelLocator), default(bool), propertyChanged: OnAutoWireViewModelChanged);

        /// <summary>
        /// Not called in code: the XAML compiler needs it to find the attached property's type.
        /// </summary>
        public static bool GetAutoWireViewModel(BindableObject bindable)
        {
            return (bool)bindable.GetValue(AutoWireViewModelProperty);
        }

        /// <summary>
        /// Only SettingsService is built here (its constructor does nothing). The others are built
        /// on first Resolve, after this has run: Logger, RequestProvider and SyncService resolve
        /// other services in their constructors.
        /// </summary>
        static ViewModelLocator()
        {
            _container = new TinyIoCContainer();

            // Resolved both by its class (ViewModelBase, Logger, LoginViewModel) and by its
            // interface (the services, PaymentViewModel): one instance for both.
            var settingsService = new SettingsService();
            _container.Register(settingsService);
            _container.Register<ISettingsService>(settingsService);

            _container.Register<IAutoMapperService, AutoMapperService>().AsSingleton();
            _container.Register<INavigationService, NavigationService>().AsSingleton();
            _container.Register<ILogger, Logger>().AsSingleton();
            _container.Register<IConfigurationService, ConfigurationService>().AsSingleton();
            _container.Register<IDialogService, DialogService>().AsSingleton();
            _container.Register<IRequestProvider, RequestProvider>().AsSingleton();
            _container.Register<ISyncService, SyncService>().AsSingleton();
            _container.Register<IEstimateService, EstimateService>().AsSingleton();
            _container.Register<IServiceAgreementService, ServiceAgreementService>().AsSingleton();
            _container.Register<IWorkTicketService, WorkTicketService>().AsSingleton();
            _container.Register<IWorkTicketAttachmentService, WorkTicketAttachmentService>().AsSingleton();
            _container.Register<IUserService, UserService>().AsSingleton();
            _container.Register<IEquipmentService, EquipmentService>().AsSingleton();
            _container.Register<IMaterialService, MaterialService>().AsSingleton();
            _container.Register<ITicketService, TicketService>().AsSingleton();
            _container.Register<ITaxGroupService, TaxGroupService>().AsSingleton();
            _container.Register<IDiscountService, DiscountService>().AsSingleton();
            _container.Register<IJobSiteService, JobSiteService>().AsSingleton();
            _container.Register<IDocumentsService, DocumentsService>().AsSingleton();
            _container.Register<IEmailService, EmailService>().AsSingleton();
        }

        public static T Resolve<T>()
        {
            return _container.Resolve<T>();
        }

        /// <summary>
        /// The view model's full name is FSMobileApp.ViewModels. + the view's class name +
        /// "Model", whatever namespace the view is in: FSMobileApp.Views.LoginView gives
        /// FSMobileApp.ViewModels.LoginViewModel, the reverse of NavigationService's mapping. The
        /// view's runtime type is used, so a base view that switches this on wires the derived
        /// page. When no such type exists, the BindingContext is left alone (an embedded view such
        /// as ItemEquipmentView keeps its parent's).
        /// </summary>
        private static void OnAutoWireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(newValue is bool autoWire) || !autoWire)
                return;

            var viewType = bindable.GetType();
            var viewModelName = string.Format(CultureInfo.InvariantCulture, "{0}.{1}Model, {2}", ViewModelsNamespace, viewType.Name, viewType.GetTypeInfo().Assembly.FullName);
            var viewModelType = Type.GetType(viewModelName);
            if (viewModelType == null)
                return;

            bindable.BindingContext = _container.Resolve(viewModelType);
        }
    }
}
