namespace Brinevex.Realm.Models
{
    /// <summary>
    /// A licensed product installed in the store; a required one must be licensed for the program to run.
    /// </summary>
    public class Product : ProductBase
    {
        public bool IsRequired { get; set; }
    }
}
