using FSMobileApp.Constants;
using FSMobileApp.ViewModels.Templates.Items;
using System;
using System.Windows.Input;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views.Templates.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EstimateCell : ContentView
    {
        public static readonly BindableProperty ViewHistoryCommandProperty =
            BindableProperty.Create(nameof(ViewHistoryCommand), typeof(ICommand), typeof(EstimateCell), null, BindingMode.TwoWay);

        public static readonly BindableProperty OpenNoteCommandProperty =
            BindableProperty.Create(nameof(OpenNoteCommand), typeof(ICommand), typeof(EstimateCell), null, BindingMode.TwoWay);

        /// <summary>
        /// One-way: the cell only reads this command from its source and never writes one back.
        /// </summary>
        public static readonly BindableProperty RunBusyIndicatorCommandProperty =
            BindableProperty.Create(nameof(RunBusyIndicatorCommand), typeof(ICommand), typeof(EstimateCell), null, BindingMode.OneWay);

        public static readonly BindableProperty EditableProperty = BindableProperty.Create(nameof(Editable), typeof(Boolean), typeof(EstimateCell), null, BindingMode.TwoWay);

        public static readonly BindableProperty IsJobSiteEstimateProperty =
			BindableProperty.Create(nameof(IsJobSiteEstimate), typeof(Boolean), typeof(EstimateCell), null, BindingMode.TwoWay);

        /// <summary>
        /// Defaults to true, so status actions show when nothing is bound.
        /// </summary>
        public static readonly BindableProperty StatusActionVisibleProperty = BindableProperty.Create(
           propertyName: nameof(StatusActionVisible),
           returnType: typeof(bool),
           declaringType: typeof(EquipmentCell),
           defaultValue: true,
           defaultBindingMode: BindingMode.TwoWay,
           propertyChanged: (bindable, oldVal, newVal) =>
           {
               var cell = bindable as EquipmentCell;
               // A null new value fails this check and is ignored.
               if (newVal is bool)
               {
                   var showStatusActionContainer = (bool)newVal;
               }
           });

        /// <summary>
        /// The default width is read from the main display once, when the class is first used, so a
        /// later rotation does not change it. Xamarin.Essentials reports this width in physical
        /// pixels, not device-independent units.
        /// </summary>
        public static readonly BindableProperty ChangeWidthProperty = BindableProperty.Create(
          propertyName: nameof(ChangeWidth),
          returnType: typeof(double),
          declaringType: typeof(EquipmentCell),
          defaultValue: DeviceDisplay.MainDisplayInfo.Width,
          defaultBindingMode: BindingMode.TwoWay,
          propertyChanged: (bindable, oldVal, newVal) =>
          {
              if (bindable is EquipmentCell cell && newVal is double)
              {
                  var width = (double)newVal;
              }
          });

    }
}
