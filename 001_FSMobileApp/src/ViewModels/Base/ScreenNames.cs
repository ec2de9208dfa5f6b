namespace FSMobileApp.ViewModels.Base
{
    // Screen and event names that view models pass to ILogger.ACTrackEvent, under the class names
    // their callers use. Each string is the same as ViewModelBase's protected constant of that name
    // (or a setting key / size limit where noted), so a screen logs under one name whichever class
    // the caller writes.

    public static class TicketUsageEvents
    {
        public const string FINISH_AND_PAY = "Finish and Pay";
    }

    public static class AnalyticsConstants
    {
        public const string FINISH_AND_PAY = "Finish and Pay";
        public const string EstimateOption_View = "EstimateOption_View";
    }

    public static class ACNAME
    {
        public const string FINISH_AND_PAY = "Finish and Pay";
        public const string IMAGES = "Image";
        public const string SERVICE_ITEM = "Service Item";
        public const string EstimatePresentation_View = "EstimatePresentation_View";
    }

    public static class AppModules
    {
        public const string EQUIPMENT = "Equipment";
        public const string IMAGES_WEB_VIEW = "Image Web View";
        public const string JOB_SITE_IMAGE = "Job Site Image";
    }

    public static class ApplicationConstants
    {
        public const string JOB_SITE_IMAGE = "Job Site Image";
        public const string SERVICE_AGREEMENT_History = "Service Agreement History";
        /// <summary>
        /// PropertyName of the custom-settings change that makes the estimate presentation look
        /// up its rate structure again.
        /// </summary>
        public const string SelectedPropertyIdSettingKey = "SelectedPropertyId";
    }

    public static class AppConstants
    {
        public const string TAX_SELECTOR = "Tax Selector";
        /// <summary>
        /// Longest estimate subject that saves: LongTextEditor's default MaxLength.
        /// </summary>
        public const int LongTextEditorMaximumLength = 1024;
    }

    public static class EstimateEvents
    {
        public const string Estimate_PricebookItems = "Estimate_PricebookItems";
        public const string Estimate_DeleteItem = "Estimate_DeleteItem";
    }

    public static class PricebookItemsEvents
    {
        public const string EstimateOption_View = "EstimateOption_View";
    }

    public static class LoggScreenNames
    {
        public const string MATERIALS_REQUIRED = "Materials Required";
        public const string EstimateOption_View = "EstimateOption_View";
    }

    /// <summary>
    /// Used only as a holder of screen names (PageNameAttribute.IMAGES); nothing applies it as an
    /// attribute.
    /// </summary>
    public static class PageNameAttribute
    {
        public const string IMAGES = "Image";
        public const string MATERIALS_REQUIRED = "Materials Required";
        public const string EstimateOption_View = "EstimateOption_View";
    }

    public static class LogEvent
    {
        public const string IMAGES = "Image";
        public const string SERVICE_ITEM = "Service Item";
    }
}
