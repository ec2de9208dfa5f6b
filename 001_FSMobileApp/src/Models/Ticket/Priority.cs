/*
 * A bindable priority level whose name notifies bound views when changed; its description is a
 * plain property.
 */
using Xamarin.Forms;

namespace FSMobileApp.Models.Ticket
{
    public class Priority : BindableObject
    {
        #region Private Variables
        private string name;
        #endregion
        #region Public Properties
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }
        public string Description { get; set; }
        #endregion
    }
}
