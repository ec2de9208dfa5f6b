namespace EvleLio.ApiUrl
{
    /// <summary>
    /// Sync paths, relative to GlobalSetting.Instance.BaseEndpoint like the other "sync/..." paths.
    /// </summary>
    public static class DefaultRestUrl
    {
        public const string SyncItems = "sync/items";

        public const string SyncItemAliases = "sync/itemalias";

        public const string SyncItemAttachment = "sync/itemattachments";

        public const string SyncServiceAttachment = "sync/serviceitemattachments";

        public const string SyncInventories = "sync/inventories";
    }
}
