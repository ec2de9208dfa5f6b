namespace FSMobileApp
{
    /// <summary>
    /// Screen name for ILogger.ACTrackEvent, as CustomerInfoViewModel names it
    /// (using static FSMobileApp.Constant); the same string as ViewModelBase.CUSTOMER_INFORMATION.
    /// </summary>
    public static class Constant
    {
        public const string CUSTOMER_INFORMATION = "Customer Information";
    }
}
