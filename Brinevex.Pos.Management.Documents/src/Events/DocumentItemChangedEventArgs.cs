/*
 * Mutable event arguments with a document item, its edit mode, optional string-keyed extra data,
 * and a cancel flag that handlers can set.
 */
using Brinevex.Pos.Core.Models;
using System;
using System.Collections.Generic;

namespace Brinevex.Pos.Management.Documents.Events
{
    public class DocumentItemChangedEventArgs : EventArgs
    {
        public DocumentItem Item { get; set; }

        public Pos.Core.EditMode EditMode { get; set; }

        public Dictionary<string, object> ExtraData { get; set; }

        public bool IsCanceled { get; set; }
    }
}
