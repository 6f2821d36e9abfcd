/*
 * Kinds of licence a product has; None counts as unlicensed.
 */
namespace Brinevex.Realm.Models
{
    public enum LicenseType
    {
        None,

        Trial,

        Permanent,

        Expression
    }
}
