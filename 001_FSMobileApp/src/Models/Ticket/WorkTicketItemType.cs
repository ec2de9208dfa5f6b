namespace FSMobileApp.Models.Ticket
{
    /// <summary>
    /// Codes held in WorkTicketItem.ItemType, as the local views number the source tables: 1
    /// material, 2 labor, 3 service, 4 service agreement. Price-override lines are service
    /// agreement lines. Constants rather than an enum, so they compare with the int ItemType
    /// directly and in switch cases.
    /// </summary>
    public static class WorkTicketItemType
    {
        public const int Material = 1;
        public const int Labor = 2;
        public const int Service = 3;
        public const int ServiceAgreement = 4;

        public const int WorkTicketMaterialItem = Material;
        public const int WorkTicketLabourItem = Labor;
        public const int WorkTicketServiceItem = Service;
        public const int PriceOverride = ServiceAgreement;
    }
}
