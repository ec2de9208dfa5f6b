using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views.Templates.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentCell : ContentView
    {
        #region Bindable Properties

        public static readonly BindableProperty ViewHistoryCommandProperty = BindableProperty.Create(
                      nameof(ViewHistoryCommand), typeof(ICommand),
                      typeof(EquipmentCell));


        public static readonly BindableProperty OpenNoteCommandProperty = BindableProperty.Create(
                     nameof(OpenNoteCommand), typeof(ICommand),
                     typeof(EquipmentCell));


        public static readonly BindableProperty EditableProperty = BindableProperty.Create(
                      nameof(Editable), typeof(bool),
                      typeof(EquipmentCell));

            
        /// <summary>
        /// Defaults to true. Only a change to false is handled, so setting it to true leaves the
        /// current layout as it is.
        /// </summary>
        public static readonly BindableProperty StatusActionVisibleProperty = BindableProperty.Create(
                       nameof(StatusActionVisible), typeof(bool),
                       typeof(EquipmentCell), true,propertyChanged: (bindable, oldVal, newVal) =>
                        {
                            EquipmentCell cell = bindable as EquipmentCell;

                            if (newVal is bool statusActionVisbility)
                            {
                                if (!statusActionVisbility)
                                {
                                    // Zero width collapses the column, so the remaining columns
                                    // take its space instead of leaving a blank gap.
                                    cell.StatusActionGridColumn.Width = 0;
                                    cell.StatusActionContainer.IsVisible = false;
                                }                              
                            }
                        }
                       );

        /// <summary>
        /// The default is read once, when the type is first initialized, and is in physical pixels,
        /// not device-independent units.
        /// </summary>
        public static readonly BindableProperty ChangeWidthProperty = BindableProperty.Create(nameof(ChangeWidth),typeof(double),typeof(EquipmentCell),DeviceDisplay.MainDisplayInfo.Width, propertyChanged:(bindable, oldVal, newVal)=>
        {
            if(bindable is EquipmentCell cell && newVal is double width)
            {
               
            }
        });
     
        #endregion
  
        public EquipmentCell()
        {
            // Creates StatusActionGridColumn and StatusActionContainer, which the
            // StatusActionVisible handler uses.
            InitializeComponent();
        }

       
    }
}
