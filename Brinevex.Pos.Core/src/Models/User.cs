/*
 * User account data with name, access level, password and email; FullName and ToString build
 * display text from the name parts.
 */
using System;
using Brinevex.Pos.Core.Validation.Attributes;

namespace Brinevex.Pos.Core.Models
{
    [LanguageKeyPrefix("Users.User")]
    public class User : ICloneable
    {
        public object Id { get; set; }

        [MaxLength(100)]
        public string FirstName { get; set; }

        [MaxLength(100)]
        public string LastName { get; set; }

        /// <summary>
        /// Trim removes the space a missing part leaves: FirstName "Ana" with LastName null gives
        /// "Ana", and both null give an empty string.
        /// </summary>
        public string FullName => $"{FirstName} {LastName}".Trim();

        public int AccessLevel { get; set; }

        public string Password { get; set; }

        [MaxLength(100)]
        public string Email { get; set; }

        public bool IsEnabled { get; set; } = true;

        public override string ToString()
        {
            // Falls back to the type name only when both parts are null; if one part is set,
            // FullName is returned.
            if (this.FirstName == null && this.LastName == null)
            {
                return base.ToString();
            }

            return this.FullName;
        }

        public object Clone()
        {
            // Shallow copy, so the clone carries the same Password and Id values.
            return this.MemberwiseClone();
        }
    }
}
