/*
 * Holds the parts of one email message; the attachment list is created the first time it is read.
 */
using System.Collections.Generic;

namespace Brinevex.Pos.Core.Models.Email
{
    public class EmailPayload
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        private List<string> _attachments;

        public string To { get; set; }

        public string Cc { get; set; }

        public string Bcc { get; set; }

        public bool BccSelf { get; set; }

        public List<string> Attachments
        {
            get
            {
                // The first read creates an empty list, so Attachments.Add works on a fresh
                // payload; null assigned later is replaced on the next read.
                if (_attachments == null)
                {
                    _attachments = new List<string>();
                }

                return _attachments;
            }
            set { _attachments = value; }
        }

        public bool HasAttachments
        {
            // Checks the field directly, so the check creates no list; it is false for both null
            // and empty.
            get { return _attachments != null && _attachments.Count > 0; }
        }
    }
}
