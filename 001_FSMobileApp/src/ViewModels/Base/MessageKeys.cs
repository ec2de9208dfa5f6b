/*
 * Collects fixed string identifiers as const fields in a class that has no instance members or
 * state. Each value repeats its field name character for character except SetToUserOrientation,
 * whose text is "FullSensorOrientation". Because the fields are const, the compiler copies each
 * value into every place that reads it, so a changed value only reaches other assemblies once they
 * are rebuilt. No two fields here hold the same text, so each compares unequal to every other.
 */
namespace FSMobileApp.ViewModels.Base
{
    /// <summary>
    /// Message keys.
    /// </summary>
    public class MessageKeys
    {
        /// <summary>
        /// The price book item add.
        /// </summary>
        public const string PriceBookItemAdd = "PriceBookItemAdd";

        /// <summary>
        /// The material item add.
        /// </summary>
        public const string MaterialItemAdd = "MaterialItemAdd";

        /// <summary>
        /// The material required update.
        /// </summary>
        public const string MaterialRequiredUpdate = "MaterialRequiredUpdate";

        /// <summary>
        /// The edit material required.
        /// </summary>
        public const string EditMaterialRequired = "EditMaterialRequired";

        /// <summary>
        /// DiscountObject and NetTaxableObject are separate identifiers; string equality in C# is
        /// ordinal and case-sensitive, so text differing only in letter case counts as a different
        /// identifier.
        /// </summary>
        public const string DiscountObject = "DiscountObject";
        public const string NetTaxableObject = "NetTaxableObject";

        public const string DisplayMap = "DisplayMap";

        public const string CloseSlidePopupButton = "CloseSlidePopupButton";

        /// <summary>
        /// UpdateRequiredQty and MaterialRequiredUpdate hold unrelated text even though both
        /// mention a required value, so one cannot stand in for the other.
        /// </summary>
        public const string UpdateRequiredQty = "UpdateRequiredQty";

        public const string UpdateMaterialDescription = "UpdateMaterialDescription";

        /// <summary>
        /// UpdateWorkOrderMaterialDescription does not contain UpdateMaterialDescription as a
        /// substring, so even a Contains check keeps the two apart.
        /// </summary>
        public const string UpdateWorkOrderMaterialDescription = "UpdateWorkOrderMaterialDescription";

        public const string MenuIsHide = "MenuIsHide";

        public const string MenuOption = "MenuOption";

        public const string UpdateSideMenu = "UpdateSideMenu";

        /// <summary>
        /// SetAlarmSyncService and StopAlarmSyncService differ only in their first word, so a
        /// comparison against one never matches the other.
        /// </summary>
        public const string SetAlarmSyncService = "SetAlarmSyncService";
        public const string StopAlarmSyncService = "StopAlarmSyncService";
        public const string CashPayment = "CashPayment";
        public const string CheckPayment = "CheckPayment";
        public const string CreditPayment = "CreditPayment";
        /// <summary>
        /// AddPayment is a prefix of AddPaymentTotal: equality keeps them apart, but a StartsWith
        /// or Contains check on AddPayment would also match AddPaymentTotal.
        /// </summary>
        public const string AddPayment = "AddPayment";
        public const string AddPaymentTotal = "AddPaymentTotal";

        public const string UpdateFiles = "UpdateFiles";
        public const string UpdateEquipments = "UpdateEquipments";
        /// <summary>
        /// UpdateEstimates is a prefix of UpdateEstimatesOnDashboardAfterSync, so only exact
        /// equality tells the two apart.
        /// </summary>
        public const string UpdateEstimates = "UpdateEstimates";
        public const string ServiceItemQtyNegative = "ServiceItemQtyNegative";
        public const string DeleteWorkTicketOnComplete = "DeleteWorkTicketOnComplete";
        public const string UpdateLastSyncDateTime = "UpdateLastSyncDateTime";
        public const string ApplicationIdle = "ApplicationIdle";

        /// <summary>
        /// The price book item detail.
        /// </summary>
        public const string PriceBookItemDetail = "PriceBookItemDetail";

        /// <summary>
        /// The material item detail.
        /// </summary>
        public const string MaterialItemDetail = "MaterialItemDetail";

        //SearchText Controls
        /// <summary>
        /// The clearall filter.
        /// </summary>
        public const string ClearAllFilter = "ClearAllFilter";

        public const string DeleteServiceWorkTicketItem = "DeleteServiceWorkTicketItem";
        public const string DeleteMaterialWorkTicketItem = "DeleteMaterialWorkTicketItem";
        /// <summary>
        /// DeleteMateriaItem and DeleteMaterialWorkTicketItem are different strings; its value
        /// keeps the same spelling as its name, so matching text must use that spelling exactly.
        /// </summary>
        public const string DeleteMateriaItem = "DeleteMateriaItem";
        public const string DeletedTotalPaids = "DeletedTotalPaids";
        public const string CommentEdited = "CommentEdited";
        public const string ApprovedItemWorkStatusChanged = "ApprovedItemWorkStatusChanged";
        public const string SaveTotal = "SaveTotal";
        public const string ServiceAgreementItemTree = "ServiceAgreementItemTree";
        /// <summary>
        /// The clear search text.
        /// </summary>
        public const string ClearSearchText = "ClearSearchText";

        /// <summary>
        /// ClearOtherLocationsSearchText is separate from ClearSearchText, so code acting on one
        /// does not react to the other.
        /// </summary>
        public const string ClearOtherLocationsSearchText = "ClearOtherLocationsSearchText";

        /// <summary>
        /// DefaultSyncedLocationShow and OtherSyncedLocationShow differ only in their first word.
        /// </summary>
        public const string DefaultSyncedLocationShow = "DefaultSyncedLocationShow";

        //SearchText Controls

        public const string OtherSyncedLocationShow = "OtherSyncedLocationShow";
        public const string WorkOrderDetailRefreshPage = "WorkOrderDetailRefreshPage";

        public const string MaterialSearchScannedItem = "MaterialSearchScannedItem";
        /// <summary>
        /// ScannedItem is a suffix of MaterialSearchScannedItem: equality keeps them apart, but an
        /// EndsWith or Contains check on ScannedItem would match both.
        /// </summary>
        public const string ScannedItem = "ScannedItem";

        public const string BarcodeScanner = "BarcodeScanner";

        /// <summary>
        /// ServiceAgreementItemQuickAdd and the QuickAddFrom identifiers below share no prefix, so
        /// a StartsWith check on QuickAddFrom matches only the material, labour and service ones.
        /// </summary>
        public const string ServiceAgreementItemQuickAdd = "ServiceAgreementItemQuickAdd";
        /// <summary>
        /// The quick add from material item.
        /// </summary>
        public const string QuickAddFromMaterialItem = "QuickAddFromMaterialItem";
        public const string QuickAddFromLabourItem = "QuickAddFromLabourItem";
        public const string QuickAddFromServiceItem = "QuickAddFromServiceItem";
        public const string UpdateTransactionStatus = "UpdateTransactionStatus";
        public const string UpdateDashboardAfterSync = "UpdateDashboardAfterSync";
        public const string UpdateEstimatesOnDashboardAfterSync = "UpdateEstimatesOnDashboardAfterSync";
        public const string FailedTransactionsMessage = "FailedTransactionsMessage";
        public const string PickerDailog = "PickerDailog";
        public const string IsActivityIndicator = "IsActivityIndicator";
        public const string AddImageNativeDroid = "AddImageNativeDroid";
        public const string CaptureImageSuccess = "CaptureImageSuccess";
        /// <summary>
        /// The value differs from the field name, so a text search for "SetToUserOrientation" finds
        /// only this declaration, not the value it sends.
        /// </summary>
        public const string SetToUserOrientation = "FullSensorOrientation";
        public const string SetOrientationToPortrait = "SetOrientationToPortrait";
        public const string ReInitializeCamera = "ReInitializeCamera";
        public const string SetInActiveContent = "SetInActiveContent";
        public const string KeyboardModeChange = "KeyboardModeChange";
        public const string ScrollWebViewToTop = "ScrollWebViewToTop";
        public const string RadSlidePickerDailog = "RadSlidePickerDailog";
        public const string ShoppingCartDailog = "ShoppingCartDailog";
        public const string UpdateItemCountTicketItems = "UpdateItemCountTicketItems";
        public const string HideMenuContainer = "HideMenuContainer";
        public const string UpdateEstimateInDashboard = "UpdateEstimateInDashboard";
        public const string UpdateDashboardAfterEstimateComplete = "UpdateDashboardAfterEstimateComplete";
        public const string UpdateDashboardAfterEstimateConvert = "UpdateDashboardAfterEstimateConvert";
        public const string UpdateNewWorkOrderOnCustomerInfo = "UpdateNewWorkOrderOnCustomerInfo";
        /// <summary>
        /// The appearing and disappeared identifiers share everything up to "On", so only the full
        /// text separates them.
        /// </summary>
        public const string WorkOrderDetailOnAppearingNotification = "WorkOrderDetailOnAppearingNotification";
        public const string WorkOrderDetailOnDisappearedNotification = "WorkOrderDetailOnDisappearedNotification";


    }
}
