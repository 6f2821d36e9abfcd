/*
 * Exposes a promotion that a view can read, replace or edit.
 */
using Brinevex.Pos.Loyalty.Models;

namespace Brinevex.Pos.Loyalty
{
    public interface IPromotionView
    {
        Promotion Promotion { get; set; }
    }
}
