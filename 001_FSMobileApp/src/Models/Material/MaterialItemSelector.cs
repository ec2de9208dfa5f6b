/*
 * Bindable holder for a category list and a material item list. MaterialItems starts as an empty
 * collection and Categories starts null. Replacing either through its property raises
 * PropertyChanged.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace FSMobileApp.Models.Material
{
    public class MaterialItemSelector : BindableObject
    {
        /// <summary>
        /// Public field behind MaterialItems; assigning it directly skips the PropertyChanged that
        /// the property setter raises.
        /// </summary>
        public ObservableCollection<MaterialItem> materialItemsSelector = new ObservableCollection<MaterialItem>();
        private ObservableCollection<Categories> categories;
        public ObservableCollection<Categories> Categories
        {
            get
            {
                return categories;
            }
            set
            {
                categories = value;
                OnPropertyChanged(nameof(Categories));
            }
        }
        public ObservableCollection<MaterialItem> MaterialItems
        {
            get
            {
                return materialItemsSelector;
            }
            set
            {
                materialItemsSelector = value;
                OnPropertyChanged(nameof(MaterialItems));
            }
        }

        public string Message { get; set; }
    }
}
