using Autofac;
using Telerik.XamarinForms.Primitives;
using System;
using System.Windows.Input;
using FSMobileApp.Helpers;
using FSMobileApp.Services;
using FSMobileApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using FSMobileApp.Models;
using FSMobileApp.Repositories.AuthenticationRepository;
using FSMobileApp.Repositories.MediaRepository;
using FSMobileApp.Repositories.MiscellaneousRepository;
using FSMobileApp.Renderer;
using FSMobileApp.Views.Templates;
using FSMobileApp.Views.Favorites;
using Telerik.XamarinForms.DataControls.ExpressionBuilder;

namespace FSMobileApp.Views
{
    public partial class MaterialItemDetailsView : ContentView
    {
        #region Private members
        IPageService _pageService;
        IAuthenticationService _authenticationService;
        IMiscellaneousService _miscellaneousService;
        IMediaService _mediaService;
        #endregion

        #region Public members
        public static readonly BindableProperty ImageTapCommandProperty =
            BindableProperty.Create(nameof(ImageTapCommand), typeof(ICommand), typeof(MaterialItemDetailsView), null);
        #endregion

        #region Constructor
        public MaterialItemDetailsView()
        {
            try
            {
                InitializeComponent();

                // On tablets the inner page's content replaces this view's own content, with this
                // view as its binding context. This must follow InitializeComponent, which creates
                // the named controls.
                if (Constants.IsTablet)
                {
                    MaterialItemDetailsPage.BindingContext = this;
                    Content = MaterialItemDetailsPage.Content;
                }

                _pageService = ContainerService.Container.Resolve<IPageService>();
                _authenticationService = ContainerService.Container.Resolve<IAuthenticationService>();
                _miscellaneousService = ContainerService.Container.Resolve<IMiscellaneousService>();
                _mediaService = ContainerService.Container.Resolve<IMediaService>();

                // Price is capped at two decimal places. Quantity follows the app-wide setting and
                // may not go below zero.
                priceEntry.Behaviors.Add(new MaximumDecimalDigits { MaximumDecimalPlaces = 2 });
                QuantityEntry.Behaviors.Add(new MaximumDecimalDigits { MaximumDecimalPlaces = Constants.NumberOfDecimalPlaces });
                QuantityEntry.Behaviors.Add(new MinimumEntryValidation { MinimumValue = 0 });

                // Subscribed last, after the services the handler uses have been resolved.
                BindingContextChanged += OnBindingContextChanged;
            }
            catch
            {
            }
        }
        #endregion

        #region Methods
        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            KeyboardHelper.HideKeyboard();
            FocusHelper.Unfocus();
            // The binding context must be a MaterialItemDetailsViewModel. Any other type makes the
            // cast throw, and null fails on the member access.
            attachmentsView.ItemsSource = ((MaterialItemDetailsViewModel)BindingContext).MaterialAttachmentCollection;
            attachmentsView.ItemTemplate = _mediaService.GetMaterialAttachmentTemplate();
        }
        #endregion
    }
}
