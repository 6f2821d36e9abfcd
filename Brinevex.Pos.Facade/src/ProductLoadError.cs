/*
 * A product that a post-processor refused, with that exception's message.
 */
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Facade
{
    public class ProductLoadError
    {
        public Product Product { get; set; }

        public string Message { get; set; }
    }
}
