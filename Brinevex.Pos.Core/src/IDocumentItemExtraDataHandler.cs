/*
 * A plugin contract, identified by a common name, that saves extra values keyed by document item.
 */
using Brinevex.Modularity;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;

namespace Brinevex.Pos.Core
{
    public interface IDocumentItemExtraDataHandler : IPlugin
    {
        string CommonName { get; }
        
        void Save(Dictionary<DocumentItem, object> items);
    }
}
