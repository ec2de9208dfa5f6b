using System.Collections.Generic;
using FSMobileApp.Models.Ticket;

namespace FSMobileApp.ViewModels.Base
{
    /// <summary>
    /// App-wide constants. Members declared const are copied into each caller at compile time. The
    /// static fields are read at run time and can be reassigned from anywhere.
    /// </summary>
    public static class ConstantVariables
    {
        #region constants
        /// <summary>
        /// Milliseconds.
        /// </summary>
        public const int ToastDuration = 1500;
        public const int TextLength = 570;
        public const string IMAppName = "IM";
        public const string TemporalDirectoryName = "TempMedia";
        public const int MaxUploadLimit = 20;
        public const float MaxImageHeight = 1024;
        public const float MaxImageWidth = 1280;
        public const float CompressionQuality = 0.8f;
        public const string SettingsScreen = "Settings";
        public const string AutoSyncSettingsScreen = "AutoSyncSettings";
        public const string InitUserSettings = "InitUserSettings";
        public const int MaxLines = 2;
        public const int NoteMaxLines = 4;
        public const int TotalMax = 1000000;
        public const string Helper = "Helper";
        public const string PrimaryTech = "PrimaryTech";
        public const string ServicePackageName = "com.talrerio.database";
        public const string MPPackageName = "com.zalrizo.talrerio";
        public const string FSPackageName = "com.zalrizo.fieldservice";
        public const string DataBaseFileName = "TalreRioSQLite.db";
        public const string MPDatabaseSchema = "QuasaLio://";
        public const string ItemImagesFolder = "ItemImages";
        public const string ServiceItemImagesFolder = "ServiceItemImages";
        public const string AttachmentImagesFolder = "AttachmentImages";
        public const string ProductCategoryImagesFolder = "ProductCategoryImages";
        public const string ItemAttachmentsFolder = "ProductCategoryImages";
        public const string ServiceAgreementItemAttachmentsFolder = "ServiceAgreementItemAttachmentsFolder";
        public const string EstimateAttachmentImagesFolder = "EstimateAttachmentImagesFolder";
        public const string FieldPlus = "FieldPlus";
        /// <summary>
        /// Progress banner: a 150x35 image with the word "Updating" placed over it by absolute
        /// positioning. The image is referenced by a relative name, so it loads only when the
        /// hosting web view's base location contains that file.
        /// </summary>
        public const string SyncHtmlString = "<html style='padding:0px; margin:0px;'>\n" +
                                         "                                 <body style='padding:0px; margin:0px; position: relative; top: 0; left: 0;' >\n" +
                                         "                                  <img src=\"StripeProgress.gif\" style='width: 150px; height: 35px; position: relative; top: 0; left: 0;'/>\n" +
                                         "                                  <p style='position: absolute; top: -10px; left: 45px; color :#f9f9f9; font-size: 16px; text-shadow: 1px 1px #474747; font-family: Sans-Serif;'>Updating<p>\n" +
                                         "                                 </body>\n" +
                                         "                                </html>";

        /// <summary>
        /// The android shared user identifier.
        /// </summary>
        public const string AndroidSharedUserId = "com.talrerio";

        /// <summary>
        /// Gets the status.
        /// </summary>
        /// <returns>The status.</returns>
        /// <param name="status">Status.</param>
        public static string GetStatus(string status)
        {
            // Maps status text to a LineItemStatus value. "Parts Needed" and "PartsNeeded" both
            // give "PartsNeeded". Anything not listed, including null and other casing such as
            // "completed", gives "Approved".
            switch (status)
            {
                case "Parts Needed":
                    return "PartsNeeded";
                case "PartsNeeded":
                    return "PartsNeeded";
                case "Completed":
                    return "Completed";
                case "Reschedule":
                    return "Reschedule";
                default:
                    return "Approved";
            }
        }

        /// <summary>
        /// Payment methods.
        /// </summary>
        /// <returns>The methods.</returns>
        public static List<PaymentMethods> PaymentMethods()
        {
            // A new list is built on every call, so a caller changing IsSelected does not affect
            // other callers. Cash is the only entry that starts selected.
            List<PaymentMethods> paymentMethods = new List<PaymentMethods>()
        {
            new PaymentMethods
            {
                PaymentName=AppResources.CreditCardTitle,
                PaymentMethod=PaymentMethod.Card,
                PaymentIcon=MaterialIcon.CreditCard
            },
            new PaymentMethods
            {
                PaymentName=AppResources.CashTitle,
                PaymentMethod=PaymentMethod.Cash,
                PaymentIcon=MaterialIcon.Cash,
                IsSelected=true
            },
            new PaymentMethods
            {
                PaymentName=AppResources.ChequeTitle ,
                PaymentMethod=PaymentMethod.Check,
                PaymentIcon=MaterialIcon.Cheque,

            },
            new PaymentMethods
            {
                PaymentName=AppResources.OtherTitle ,
                PaymentMethod=PaymentMethod.Other,
                PaymentIcon=MaterialIcon.Other,

            }
        };

            return paymentMethods;
        }
        #endregion

        #region variables
        /// <summary>
        /// Mutable and shared by the whole app; any screen writing it changes it for all the
        /// others.
        /// </summary>
        public static int SelectedSideMenu = 1;
        public static string AppName = "FS";
        public static string PriceAmt = "dollar";
        public static double DiscountAmtLength = 1000;
        public static double PercentAmtLength = 100;
        public static double PriceMaxLimit = 100000;
        public static int SwipeMinOffset = 120;
        public static double SwipeOffsetFactor = 0.85;

        public static string Manual = "Manual";
        public static string OnlyNumbers = "OnlyNumbers";

        public static string NumberWithDecimal = "NumberWithDecimal";
        public static string SignedNumberWithNoDecimal = "SignedNumberWithNoDecimal";
        public static string SignedNumberWithDecimal = "SignedNumberWithDecimal";

        public static string MPMarketAppUrl = "market://details?id=com.talrerio.app";
        public static string MPAppStoreUrl = "itms-apps://itunes.apple.com/app/id820639902";
        #endregion

        #region struct
        /// <summary>
        /// Mixes const and static members. Only the const ones can be used as switch case labels or
        /// attribute arguments. Releaseback holds "Release", not its own name.
        /// </summary>
        public struct OperationType
        {

            /// <summary>
            /// The estimate working.
            /// </summary>
            public const string Estimate_Working = "Estimate_Working";
            /// <summary>
            /// The save attachments.
            /// </summary>
            public const string SaveAttachments = "SaveAttachments";
            /// <summary>
            /// The edit attachment.
            /// </summary>
            public const string EditAttachment = "EditAttachment";
            /// <summary>
            /// The delete attachment.
            /// </summary>
            public const string DeleteAttachment = "DeleteAttachment";
            /// <summary>
            /// The save estimate attachments.
            /// </summary>
            public const string SaveEstimateAttachments = "SaveEstimateAttachments";
            /// <summary>
            /// The edit estimate attachment.
            /// </summary>
            public const string EditEstimateAttachment = "EditEstimateAttachment";
            /// <summary>
            /// The delete estimate attachment.
            /// </summary>
            public const string DeleteEstimateAttachment = "DeleteEstimateAttachment";

            /// <summary>
            /// The undo approve estimate.
            /// </summary>
            public const string UndoApproveEstimate = "UndoApproveEstimate";

            /// <summary>
            /// The undo declined estimate.
            /// </summary>
            public const string UndoDeclinedEstimate = "UndoDeclinedEstimate";

            /// <summary>
            /// The releaseback.
            /// </summary>
            public static string Releaseback = "Release";
            /// <summary>
            /// The save.
            /// </summary>
            public static string Save = "Save";

            /// <summary>
            /// The working.
            /// </summary>
            public static string Working = "Working";
            /// <summary>
            /// The complete.
            /// </summary>
            public static string Complete = "Complete";

            /// <summary>
            /// The add equipment.
            /// </summary>
            public static string AddEquipment = "AddEquipment";

            /// <summary>
            /// The edit equipment.
            /// </summary>
            public static string EditEquipment = "EditEquipment";

            /// <summary>
            /// The add estimate.
            /// </summary>
            public static string AddEstimate = "AddEstimate";

            /// <summary>
            /// The edit estimate.
            /// </summary>
            public static string EditEstimate = "EditEstimate";

            /// <summary>
            /// The estimate complete.
            /// </summary>
            public static string EstimateComplete = "EstimateComplete";

            /// <summary>
            /// The decline estimate.
            /// </summary>
            public static string DeclineEstimate = "DeclineEstimate";

            /// <summary>
            /// The create work order.
            /// </summary>
            public static string CreateWorkOrder = "CreateWorkOrder";

            /// <summary>
            /// Static, not const, so it cannot be a case label.
            /// </summary>
            public static string ExistingWorkOrder = "ExistingWorkOrder";
        }

        /// <summary>
        /// The transaction types.
        /// </summary>
        public struct TransactionType
        {
            /// <summary>
            /// Where names match OperationType, the string values are the same.
            /// </summary>
            public const string Save = "Save";
            public const string Complete = "Complete";
            public const string Working = "Working";
            public const string Estimate_Working = "Estimate_Working";
            public const string SaveAttachments = "SaveAttachments";
            public const string EditAttachment = "EditAttachment";
            public const string DeleteAttachment = "DeleteAttachment";
            public const string AddEquipment = "AddEquipment";
            public const string EditEquipment = "EditEquipment";
            public const string AddEstimate = "AddEstimate";
            public const string EditEstimate = "EditEstimate";
            public const string EstimateComplete = "EstimateComplete";
            public const string DeclineEstimate = "DeclineEstimate";
            public const string ApproveEstimate = "ApproveEstimate";
            /// <summary>
            /// The save estimate attachments.
            /// </summary>
            public const string SaveEstimateAttachments = "SaveEstimateAttachments";

            /// <summary>
            /// The edit estimate attachment.
            /// </summary>
            public const string EditEstimateAttachment = "EditEstimateAttachment";

            /// <summary>
            /// The delete estimate attachment.
            /// </summary>
            public const string DeleteEstimateAttachment = "DeleteEstimateAttachment";

            /// <summary>
            /// The create work order.
            /// </summary>
            public const string CreateWorkOrder = "CreateWorkOrder";

            public const string UndoApproveEstimate = "UndoApproveEstimate";

            public const string UndoDeclinedEstimate = "UndoDeclinedEstimate";

            /// <summary>
            /// Static, not const, unlike the other members here.
            /// </summary>
            public static string ExistingWorkOrder = "ExistingWorkOrder";
        }

        /// <summary>
        /// The business entity.
        /// </summary>
        public struct BusinessEntity
        {
            /// <summary>
            /// Values contain spaces and are compared exactly as written.
            /// </summary>
            public const string SystemTables = "System Tables";

            public const string Categories = "Categories";

            public const string PriceBook = "PriceBook";

            public const string Catalog = "Catalog";
            public const string BusinessEntities = "Business Entities";
        }

        /// <summary>
        /// Values are lower camel case. Ordinal string comparison does not match them against
        /// capitalised text such as EstimateStatus values.
        /// </summary>
        public static class WorkOrderStatus
        {
            /// <summary>
            /// The action required.
            /// </summary>
            public const string ActionRequired = "actionRequired";
            /// <summary>
            /// The cancelled.
            /// </summary>
            public const string Cancelled = "cancelled";

            /// <summary>
            /// The completed.
            /// </summary>
            public const string Completed = "completed";

            /// <summary>
            /// The open.
            /// </summary>
            public const string Open = "open";

            /// <summary>
            /// The void.
            /// </summary>
            public const string Void = "void";
        }

        public static class WorkOrderSubStatus
        {
            /// <summary>
            /// Holds the same string as Rescheduled below, so a status equal to one also equals the
            /// other.
            /// </summary>
            public const string Reschedule = "rescheduled";

            public const string Assigned = "assigned";

            public const string Dispatched = "dispatched";

            public const string PartsNeeded = "partsNeeded";

            public const string PostingFailure = "postingFailure";

            public const string ReadyForReview = "readyForReview";

            public const string Rescheduled = "rescheduled";

            public const string TechReceived = "techReceived";

            public const string Unassigned = "unassigned";

            public const string Working = "working";

            /// <summary>
            /// Same string as WorkOrderStatus.ActionRequired.
            /// </summary>
            public const string ActionRequired = "actionRequired";
        }

        /// <summary>
        /// Capitalised values, unlike WorkOrderStatus.
        /// </summary>
        public static class EstimateStatus
        {
            /// <summary>
            /// The open.
            /// </summary>
            public const string Open = "Open";
            /// <summary>
            /// The approved.
            /// </summary>
            public const string Approved = "Approved";

            /// <summary>
            /// The converted.
            /// </summary>
            public const string Converted = "Converted";

            /// <summary>
            /// The declined.
            /// </summary>
            public const string Declined = "Declined";

            /// <summary>
            /// The working.
            /// </summary>
            public const string Working = "Working";

            /// <summary>
            /// The expired.
            /// </summary>
            public const string Expired = "Expired";

            /// <summary>
            /// The submitted.
            /// </summary>
            public const string Submitted = "Submitted";
        }

        /// <summary>
        /// The line item status.
        /// </summary>
        public struct LineItemStatus
        {
            /// <summary>
            /// The approved.
            /// </summary>
            public const string Approved = "Approved";
            /// <summary>
            /// The parts needed.
            /// </summary>
            public const string PartsNeeded = "PartsNeeded";

            /// <summary>
            /// The completed.
            /// </summary>
            public const string Completed = "Completed";

            /// <summary>
            /// The reschedule needed.
            /// </summary>
            public const string RescheduleNeeded = "Reschedule";
        }

        /// <summary>
        /// The payment type.
        /// </summary>
        public struct PaymentType
        {
            /// <summary>
            /// The cash.
            /// </summary>
            public const string Cash = "cash";
            /// <summary>
            /// The check.
            /// </summary>
            public const string Check = "cheque";

            /// <summary>
            /// The credit card.
            /// </summary>
            public const string CreditCard = "credit Card";
        }

        /// <summary>
        /// Static fields with spaces in their values. They can be reassigned at run time.
        /// </summary>
        public struct LocationType
        {
            public static string FreeIssue = "Free Issue";
            public static string MobileStore = "Mobile Store";
            public static string StoreRoom = "Store Room";
        }

        /// <summary>
        /// Lower-case values.
        /// </summary>
        public struct InstalledByCodeType
        {
            public const string Us = "us";
            public const string Others = "others";
        }


        /// <summary>
        /// Image file names looked up by exact name. They are static, so they can be reassigned at
        /// run time.
        /// </summary>
        public struct DefaultImageDisplay
        {
            public static string MaterialImage = "DefaultMaterial.png";
            public static string ServiceImage = "DefaultService.png";
            public static string LaborImage = "DefaultLabor.png";
            public static string ServiceAgreementItemImage = "DefaultServiceAgreementItem.png";
        }
        #endregion


        #region Enumerations

        /// <summary>
        /// Price book item type.
        /// </summary>
        public enum PriceBookItemType
        {
            /// <summary>
            /// The material item.
            /// </summary>
            MaterialItem = 1,

            /// <summary>
            /// The labor item.
            /// </summary>
            LaborItem = 2,

            /// <summary>
            /// The service item.
            /// </summary>
            ServiceItem = 3,

            /// <summary>
            /// The service agreement item.
            /// </summary>
            ServiceAgreementItem = 4
        }


        /// <summary>
        /// Work order item detail.
        /// </summary>
        public enum WorkOrderItemDetail
        {
            /// <summary>
            /// The work order detail.
            /// </summary>
            WorkOrderDetail = 1,
            /// <summary>
            /// The price book selector.
            /// </summary>
            PriceBookSelector = 2,
            /// <summary>
            /// The item detail.
            /// </summary>
            MaterialItemDetail = 3,
            /// <summary>
            /// The labour item detail.
            /// </summary>
            LabourItemDetail = 4,

            /// <summary>
            /// The service item detail.
            /// </summary>
            ServiceItemDetail = 5,

            /// <summary>
            /// The estimate labour item detail.
            /// </summary>
            EstimateLabourItemDetail = 6,

            /// <summary>
            /// The estimate service agreement item detail.
            /// </summary>
            EstimateServiceAgreementItemDetail = 7
        }

        /// <summary>
        /// Image alignment.
        /// </summary>
        public enum ImageAlignment
        {
            /// <summary>
            /// Explicit values starting at 0, so default(ImageAlignment) is Left.
            /// </summary>
            Left = 0,
            Right = 1,
            Top = 2,
            Bottom = 3
        }
        #endregion
    }
}
