/*
 * Plain security role record whose ID is a string rather than a Guid.
 */
using System;

namespace FSMobileApp.Models.User
{
   public class SecurityRoles
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid UserID { get; set; }
    }
}
