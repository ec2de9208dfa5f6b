namespace FSMobileApp.Models.Ticket
{
    /// <summary>
    /// Codes compared with the int ItemType of price book and work ticket lines: 1 material, 2
    /// labor, 3 service, 4 service agreement. A kit is stored as a material line.
    /// </summary>
    public static class TicketItemTypes
    {
        public const int Material = 1;
        public const int Kit = Material;
        public const int Labor = 2;
        public const int Service = 3;
        public const int ServiceAgreement = 4;
    }
}
