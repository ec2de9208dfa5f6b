/*
 * SQLite row keyed by UserName holding a user's identity, token and remember-me flag; every stored
 * column except IsRememberMe and Mnemonic is marked NotNull.
 */
using System;
using SQLite;

namespace EvleLio.Entity.Common
{
    public class Session
    {
        [PrimaryKey, Unique]
        public string UserName { get; set; }
        /// <summary>
        /// The C# type allows null, but the NotNull column constraint rejects it on write.
        /// </summary>
        [NotNull]
        public Guid? Id { get; set; }
        [NotNull]
        public string FirstName { get; set; }
        [NotNull]
        public string LastName { get; set; }
        [NotNull]
        public string Password { get; set; }
        [NotNull]
        public string Email { get; set; }
        [NotNull]
        public string Token { get; set; }
        [NotNull]
        public string UserNameSuffix { get; set; }
        public bool IsRememberMe { get; set; }
        public string Mnemonic { get; set; }
    }
}
