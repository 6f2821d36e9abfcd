namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// A sales screen tile that leads back to a group: Group is the group it opens, null for the
    /// top level.
    /// </summary>
    public class NavigationItem : PosItem
    {
        public override bool IsGroup => false;
    }
}
