/*
 * A popup template view that exposes bindable properties so that markup or a view model can set
 * its header text, inner width, open state, saving flag and model. Title and ChangeWidth use
 * change callbacks to push new values straight into named child elements from the XAML. IsOpen,
 * IsShowingSaving and Model only store values for other bindings to read.
 */
using Xamarin.Forms;
using Xamarin.Essentials;

namespace FSMobileApp.Views.Templates
{
	public partial class AgreementDetailPopup : ContentView
	{
		public AgreementDetailPopup()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The callback copies each new value into the title label. Because the default is empty,
		/// the label is only touched once a different string is set.
		/// </summary>
		public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(AgreementDetailPopup), string.Empty, BindingMode.OneWay, null, (bindable, oldVal, newval) =>
		{
			AgreementDetailPopup detailPopup = bindable as AgreementDetailPopup;
			if (detailPopup != null)
			{
				string data = (string)newval;
				detailPopup.title.Text = data;
			}
		});

		/// <summary>
		/// The default is the main display's width, read once when the class is first initialized,
		/// so it does not follow later rotation.
		/// </summary>
		public static readonly BindableProperty ChangeWidthProperty = BindableProperty.Create("ChangeWidth", typeof(double), typeof(AgreementDetailPopup), DeviceDisplay.MainDisplayInfo.Width, BindingMode.TwoWay,
			null, (bindable, oldVal, newVal) =>
			{
				var control = (AgreementDetailPopup)bindable;
				// The type check also rejects null, so only a real double resizes the inner grid.
				if (control != null && newVal is double)
				{
					double data = (double)newVal;
					control.GridInnerLayout.WidthRequest = data;
				}
			});
		public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(AgreementDetailPopup), default(bool), propertyChanged: null);
        public static readonly BindableProperty IsShowingSavingProperty = BindableProperty.Create(nameof(IsShowingSaving), typeof(bool), typeof(AgreementDetailPopup), default(bool), propertyChanged: null);
        /// <summary>
        /// TwoWay lets a binding source receive a model assigned from inside the view.
        /// </summary>
        public static readonly BindableProperty ModelProperty = BindableProperty.Create(nameof(Model), typeof(object), typeof(AgreementDetailPopup), null, BindingMode.TwoWay);

		public string Title
		{
			get => (string)GetValue(TitleProperty);
			set => SetValue(TitleProperty, value);
		}

		public double ChangeWidth
		{
			get => (double)GetValue(ChangeWidthProperty);
			set => SetValue(ChangeWidthProperty, value);
		}

		public bool IsOpen
		{
			get => (bool)GetValue(IsOpenProperty);
			set => SetValue(IsOpenProperty, value);
		}

		public bool IsShowingSaving
		{
			get => (bool)GetValue(IsShowingSavingProperty);
			set => SetValue(IsShowingSavingProperty, value);
		}

		public object Model
		{
			get => GetValue(ModelProperty);
			set => SetValue(ModelProperty, value);
		}
	}
}
