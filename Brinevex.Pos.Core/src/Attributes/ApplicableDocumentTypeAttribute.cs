/*
 * Class attribute that holds one document type code; AllowMultiple lets a class carry several
 * codes by repeating it.
 */
using System;

namespace Brinevex.Pos.Core.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ApplicableDocumentTypeAttribute : Attribute
    {
        public ApplicableDocumentTypeAttribute(string code)
        {
            this.Code = code;
        }

        public string Code { get; }
    }
}
