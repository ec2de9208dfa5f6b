/*
 * A Xamarin.Forms view for one required-material entry. It exposes commands and layout values as
 * bindable properties for its XAML. It shows the description's expand icon only when the
 * description needs more than two lines. The constructor loads the XAML and subscribes to the
 * description label's size changes. Each size change re-measures the bound item's description at
 * the label's current width through a platform text-measuring service.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Windows.Input;
using FSMobileApp.Models.Ticket;
using System;
using FSMobileApp.Helpers;

namespace FSMobileApp.Views.Templates.Cells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MaterialRequiredCell : ContentView
	{
		#region Bindable Properties
		/// <summary>
		/// The three command properties default to null until a hosting view binds them.
		/// </summary>
		public static readonly BindableProperty DescriptionExpandCommandProperty =
			BindableProperty.Create(nameof(DescriptionExpandCommand), typeof(ICommand), typeof(MaterialRequiredCell), default(ICommand));

		public static readonly BindableProperty ItemRequiredArrowTapCommandProperty =
			BindableProperty.Create(nameof(ItemRequiredArrowTapCommand), typeof(ICommand), typeof(MaterialRequiredCell), default(ICommand));

		public static readonly BindableProperty ItemTapCommandProperty = 
			BindableProperty.Create(nameof(ItemTapCommand), typeof(ICommand), typeof(MaterialRequiredCell), default(ICommand));

		/// <summary>
		/// The column widths default to 0 and the visibility flag defaults to false, so a layout
		/// gets these values only when they are bound or set.
		/// </summary>
		public static readonly BindableProperty GridColumnWidthForIssuedQtyProperty = 
			BindableProperty.Create(nameof(GridColumnWidthForIssuedQty), typeof(int), typeof(MaterialRequiredCell), default(int));

		public static readonly BindableProperty IssuedQtyVisibleProperty = 
			BindableProperty.Create(nameof(IssuedQtyVisible), typeof(bool), typeof(MaterialRequiredCell), default(bool));

		public static readonly BindableProperty GridColumnWidthForSwapArrowProperty = 
			BindableProperty.Create(nameof(GridColumnWidthForSwapArrow), typeof(int), typeof(MaterialRequiredCell), default(int));

		public static readonly BindableProperty GridColumnWidthIssueProperty = 
			BindableProperty.Create(nameof(GridColumnWidthIssue), typeof(int), typeof(MaterialRequiredCell), default(int));
		#endregion

		#region Properties
		public ICommand DescriptionExpandCommand
		{
			get { return (ICommand)GetValue(DescriptionExpandCommandProperty); }
			set { SetValue(DescriptionExpandCommandProperty, value); }
		}

		public ICommand ItemRequiredArrowTapCommand
		{
			get { return (ICommand)GetValue(ItemRequiredArrowTapCommandProperty); }
			set { SetValue(ItemRequiredArrowTapCommandProperty, value); }
		}

		public ICommand ItemTapCommand
		{
			get { return (ICommand)GetValue(ItemTapCommandProperty); }
			set { SetValue(ItemTapCommandProperty, value); }
		}

		public int GridColumnWidthForIssuedQty
		{
			get { return (int)GetValue(GridColumnWidthForIssuedQtyProperty); }
			set { SetValue(GridColumnWidthForIssuedQtyProperty, value); }
		}

		public bool IssuedQtyVisible
		{
			get { return (bool)GetValue(IssuedQtyVisibleProperty); }
			set { SetValue(IssuedQtyVisibleProperty, value); }
		}

		public int GridColumnWidthForSwapArrow
		{
			get { return (int)GetValue(GridColumnWidthForSwapArrowProperty); }
			set { SetValue(GridColumnWidthForSwapArrowProperty, value); }
		}

		public int GridColumnWidthIssue
		{
			get { return (int)GetValue(GridColumnWidthIssueProperty); }
			set { SetValue(GridColumnWidthIssueProperty, value); }
		}
		#endregion

		public MaterialRequiredCell()
		{
			InitializeComponent();
			// The check runs on size changes because line wrapping depends on the width that
			// layout assigns the label.
			LabelDescription.SizeChanged += LabelDescription_SizeChanged;
		}

        private void LabelDescription_SizeChanged(object sender, EventArgs e)
        {
			// The width is read from the sender, which is only ever LabelDescription because that
			// is the only label this handler is attached to.
			var width = ((Label)sender).Width;
			// If the context is not a MaterialsRequired, or its description is null or empty, the
			// icon keeps whatever visibility it already had.
			if (BindingContext is MaterialsRequired materialsRequired)
			{
				if (!string.IsNullOrEmpty(materialsRequired.Description))
				{
					// The count uses the description, the label's width and the fixed value 16. A
					// count of 3 shows the icon, and a count of 1 or 2 hides it.
					var count = DependencyService.Get<ITextMeter>().MeasureLineCount(materialsRequired.Description, width, 16);
					descriptionViewIcon.IsVisible = count > 2;
				}
			}
        }
    }
}
