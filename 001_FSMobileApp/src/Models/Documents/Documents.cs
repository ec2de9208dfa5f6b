/*
 * Plain document entry holding a title and an integer AutomationIndex, with no logic.
 */
namespace FSMobileApp.Models.Documents
{
    public class Documents
    {
        public string Title { get; set; }

        public int AutomationIndex { get; set; }
    }
}
