/*
 * Event arguments that carry one Document, set in the constructor and readable but not replaceable
 * by event handlers.
 */
using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.Management.Documents
{
    public class PrintDocumentEventArgs : EventArgs
    {
        public PrintDocumentEventArgs(Brinevex.Pos.Core.Models.Document document)
        {         
            Document = document;
        }        

        /// <summary>
        /// Gets document.
        /// </summary>
        public Document Document
        {
            get;
            // Only the constructor assigns this; a null document is stored unchecked.
            private set;
        }               
    }
}
