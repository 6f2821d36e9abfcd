/*
 * Event data with a single validity flag, set once when the object is created and read-only
 * afterwards.
 */
using System;

namespace Brinevex.Pos.Core
{
    public class DeleteDocumentValidationEventArgs : EventArgs
    {
        public DeleteDocumentValidationEventArgs(bool isValid)
        {
            IsValid = isValid;
        }

        public bool IsValid { get; }
    }
}
