/*
 * Describes a unit of measure with an ID, code type, code, name and description. The constructor
 * starts Name and Code as empty strings rather than null.
 */
using Newtonsoft.Json;

namespace FSMobileApp.Models.Ticket
{
    public class UOM
    {

        public UOM()
        {
            Name = string.Empty;
            Code = string.Empty;
        }

        public string ID { get; set; }

        public CodeType CodeType { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }
    }
}
