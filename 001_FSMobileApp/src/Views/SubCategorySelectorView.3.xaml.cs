using FSCommonServiceSdk.DataManager.DataObjects;
using FSCommonServiceSdk.DataManager.ServiceProxy.Utilities;
using FSCommonServiceSdk.Enumerations;
using FSMobileApp.Connectors.RequestPayload.POST;
using FSMobileApp.Constants;
using FSMobileApp.CustomControl;
using FSMobileApp.DataAccessLayer;
using FSMobileApp.Extension;
using FSMobileApp.Helpers;
using FSMobileApp.Helpers.sysDataExchange;
using FSMobileApp.Models.SearchModel;
using FSMobileApp.Models.SyncModel.Notifications;
using FSMobileApp.OfflineBase.Objects;
using FSMobileApp.OfflineBase.Objects_Services;
using FSMobileApp.TempModels;
using FSMobileApp.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Markup;
using static FSMobileApp.Constants.Enums;

namespace FSMobileApp.Views
{
    public partial class SubCategorySelectorView : BaseView
	{
        #region New Sub-Category selection UI
        /// <summary>
        /// Header row for the sub-category item list: column 0 and column 4 (both 60 wide) stay
        /// empty so the titles line up over the item rows' leading and trailing controls. Star
        /// columns split the remaining width 6.4 : 1.4 : 2.2, so on 300 units left over the item
        /// info gets about 192, stock about 42 and quantity about 66.
        /// </summary>
        readonly DataTemplate LoadDataTemplate = new DataTemplate(() =>
        {
            // The template returns a fresh cell on every call, so every header instance gets its
            // own grid and labels and none are shared between rows.
            return new Telerik.XamarinForms.DataControls.ListView.ListViewTemplateCell
            {
                View = new Grid
                {
                    ColumnSpacing = 10.0,
                    BackgroundColor = (Color)App.Current.Resources["WhiteColor"],
                    Padding = new Thickness(10, 0),
                    Margin = new Thickness(0),
                    RowSpacing = 5.0,
                    RowDefinitions =
                        {
                            new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("30") },
                        },
                    ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("60") },
                            new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("6.4*") },
                            new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("1.4*") },
                            new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("2.2*") },
                            new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("60") }
                        },
                    Children =
                        {

                            new Label
                            {
                                // Each title binds its visibility to IsItemHeaderShow on the row's
                                // binding context, so the row keeps its 30-unit height and white
                                // background even when the titles are hidden. The AutomationId
                                // values are what UI tests locate these labels by, so renaming
                                // them breaks those tests. The casts on the resource lookups throw
                                // if WhiteColor, GrayColor or MidMediumSize are missing from the
                                // application resources or hold another type.
                                AutomationId="SubCategorySelectorView_LH_ItemInfo",
                                Text="ItemInfo".Translate(),
                                VerticalTextAlignment=TextAlignment.Center,
                                HorizontalTextAlignment=TextAlignment.Start,
                                TextColor=(Color)App.Current.Resources["GrayColor"],
                                FontSize=(double)App.Current.Resources["MidMediumSize"],
                            }.Column(1).Bind(Label.IsVisibleProperty, nameof(OrderRequestModel.IsItemHeaderShow)),

                            new Label
                            {
                                AutomationId="SubCategorySelectorView_LH_QOH_UOM",
                                Text="QOH_UOM".Translate(),
                                VerticalTextAlignment=TextAlignment.Center,
                                HorizontalTextAlignment=TextAlignment.Center,
                                TextColor=(Color)App.Current.Resources["GrayColor"],
                                FontSize=(double)App.Current.Resources["MidMediumSize"],
                            }.Column(2).Bind(Label.IsVisibleProperty, nameof(OrderRequestModel.IsItemHeaderShow)),

                            new Label
                            {
                                AutomationId="SubCategorySelectorView_LH_Quantity",
                                Text="Quantity".Translate(),
                                VerticalTextAlignment=TextAlignment.Center,
                                HorizontalTextAlignment=TextAlignment.Center,
                                WidthRequest=50,
                                TextColor=(Color)App.Current.Resources["GrayColor"],
                                FontSize=(double)App.Current.Resources["MidMediumSize"],
                            }.Column(3).Bind(Label.IsVisibleProperty, nameof(OrderRequestModel.IsItemHeaderShow))
                        }
                }
            };
        });
        #endregion
    }
}
