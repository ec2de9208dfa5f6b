using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views.Templates.Cells {
    /// <summary>
    /// Class MaterialRequiredCell.
    /// </summary>
    public partial class MaterialRequiredCell : global::Xamarin.Forms.ContentView {

        /// <summary>
        /// The description expand command property
        /// </summary>
        public static readonly BindableProperty DescriptionExpandCommandProperty = BindableProperty.Create("DescriptionExpandCommand", typeof(ICommand), typeof(MaterialRequiredCell), null, BindingMode.TwoWay, null, null, null, null, null);

        /// <summary>
        /// The item required arrow tap command property
        /// </summary>
        public static readonly BindableProperty ItemRequiredArrowTapCommandProperty = BindableProperty.Create("ItemRequiredArrowTapCommand", typeof(ICommand), typeof(MaterialRequiredCell), null, BindingMode.TwoWay, null, null, null, null, null);

        /// <summary>
        /// The item tap command property
        /// </summary>
        public static readonly BindableProperty ItemTapCommandProperty = BindableProperty.Create("ItemTapCommand", typeof(ICommand), typeof(MaterialRequiredCell), null, BindingMode.TwoWay, null, null, null, null, null);

        /// <summary>
        /// The grid column width for issued qty property
        /// </summary>
        public static readonly BindableProperty GridColumnWidthForIssuedQtyProperty = BindableProperty.Create("GridColumnWidthForIssuedQty", typeof(int), typeof(MaterialRequiredCell), null, BindingMode.TwoWay, null, null, null, null, null);

        /// <summary>
        /// The issued qty visible property
        /// </summary>
        public static readonly BindableProperty IssuedQtyVisibleProperty = BindableProperty.Create("IssuedQtyVisible", typeof(bool), typeof(MaterialRequiredCell), null, BindingMode.TwoWay, null, null, null, null, null);

        /// <summary>
        /// The grid column width for swap arrow property
        /// </summary>
        public static readonly BindableProperty GridColumnWidthForSwapArrowProperty = BindableProperty.Create("GridColumnWidthForSwapArrow", typeof(int), typeof(MaterialRequiredCell), null, BindingMode.TwoWay, null, null, null, null, null);

        /// <summary>
        /// The grid column width issue property
        /// </summary>
        public static readonly BindableProperty GridColumnWidthIssueProperty = BindableProperty.Create("GridColumnWidthIssue", typeof(int), typeof(MaterialRequiredCell), 1, BindingMode.TwoWay, null, null, null, null, null);
    }
}
