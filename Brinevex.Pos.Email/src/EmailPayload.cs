/*
 * Carries the parts of an outgoing email, with an attachment list created on first read so callers
 * can add to it directly.
 */
using System.Collections.Generic;
namespace Brinevex.Pos.Email
{
    /// <summary>
    /// Represents an email payload.
    /// </summary>
    public class EmailPayload
    {
        #region Fields

        /// <summary>
        /// Stays null until Attachments is read or assigned.
        /// </summary>
        private List<string> _attachments;
        public string Subject { get; set; }
        public string Body { get; set; }
        public string To { get; set; }

        public string Bcc { get; set; }

        public bool BccSelf { get; set; }

        #endregion

        public List<string> Attachments
        {
            get
            {
                if (this._attachments == null)
                {
                    this._attachments = new List<string>();
                }

                return this._attachments;
            }
            set
            {
                this._attachments = value;
            }
        }

        public bool HasAttachments
        {
            get
            {
                // Reads the field, not the property, so this check never allocates; null or empty
                // gives false.
                return this._attachments != null && this._attachments.Count > 0;
            }
        }
    }
}
