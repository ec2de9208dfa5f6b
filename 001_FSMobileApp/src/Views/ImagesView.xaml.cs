using FSMobileApp.Constants;
using FSMobileApp.Models;
using FSMobileApp.Globalization;
using FSMobileApp.Utilities;
using FSMobileApp.ViewModels;
using FSMobileApp.Controls;
using FSMobileApp.Utilities.CommonControlsHandlers;
using FSMobileApp.Handlers;

using DUT = FSMobileApp.Utilities.DateUtilities;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Acr.UserDialogs;

using Xamarin.Essentials;


using FFImageLoading.Forms;
using FFImageLoading.Transformations;

using Syncfusion.SfPdfViewer.XForms;

using Telerik.XamarinForms.Common.Data;

using AutoMapper;

using EvleLio;

using Plugin.Media;
using Plugin.Media.Abstractions;

using FSMobileApp.Handlers.Databases.Sync.Transactions;
using LUC = FSMobileApp.Utilities.LocalizationUtilities;
using System.Net.Http;
using static FSMobileApp.Globalization.LanguageResources;
using FSMobileApp.Handlers.Databases;
using DefectsApproval;
using FSMobileApp.Handlers.Transactions;
using FFImageLoading;
using FFImageLoading.Work;

namespace FSMobileApp.Views
{
    public partial class ImagesView : WorkOrderBaseView
    {
        public ImagesView()
        {
            // Runs first because the lines below read BindingContext and MoreButton, which the
            // XAML load may assign.
            InitializeComponent();
            // The view model must be an ImagesViewModel; otherwise the `as` cast gives null and
            // the next line throws.
            var viewmodel = this.BindingContext as ImagesViewModel;
            // Marks the data as loading from creation.
            viewmodel.IsBusy = true;
            MoreButton.IsVisible = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
