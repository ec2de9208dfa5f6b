/*
 * Code-behind for a XAML view deriving from BaseView; its only work is building its compiled
 * markup when constructed.
 */
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using Telerik.XamarinForms.DataControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    /// <summary>
    /// Price selector view
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PriceSelectorView : BaseView
    {
        #region Constructors

        /// <summary>
        /// The public constructor
        /// </summary>
        public PriceSelectorView()
        {
            // InitializeComponent creates the controls declared in the XAML, so named elements
            // stay null until it has run.
            InitializeComponent();
        }

        #endregion
    }
}
