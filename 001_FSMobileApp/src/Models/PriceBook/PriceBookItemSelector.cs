/*
 * Price book selection models. PriceBookItemSelector is a bindable pair of category and line-item
 * collections. PriceBookRequestItem gathers the search, filter, sort and paging values for a price
 * book query.
 */
using System;
using FSMobileApp.Models.Material;
using FSMobileApp.Models.Ticket;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace FSMobileApp.Models.PriceBook
{
    public class PriceBookItemSelector : BindableObject
    {
        /// <summary>
        /// Public field behind PriceBookItems, created empty. Writing it directly bypasses the
        /// setter's PropertyChanged, and Categories stays null until assigned.
        /// </summary>
        public ObservableCollection<PriceBookLineItem> priceBookLineItems = new ObservableCollection<PriceBookLineItem>();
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
        public ObservableCollection<PriceBookLineItem> PriceBookItems
        {
            get
            {
                return priceBookLineItems;
            }
            set
            {
                priceBookLineItems = value;
                OnPropertyChanged(nameof(PriceBookItems));
            }
        }
    }

    public class PriceBookRequestItem
    {
        public Guid? CompanyId { get; set; }

        public Guid? LocationId { get; set; }

        public string SearchText { get; set; }

        public Guid? CategoryId { get; set; }

        public string Sort { get; set; }

        public string Filter { get; set; }

        public string SearchKey { get; set; }

        public string References { get; set; }

        /// <summary>
        /// Both paging values default to 0 when not set; nothing here checks their range.
        /// </summary>
        public int PageSize { get; set; }

        public int PageNumber { get; set; }

        public bool IsFrequentlyUsed { get; set; }
    }
}
