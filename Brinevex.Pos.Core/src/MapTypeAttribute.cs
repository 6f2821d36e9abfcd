/*
 * Tags a class with a contract Type that is given at construction and exposed through
 * ContractType.
 */
using System;

namespace Brinevex.Pos.Core
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MapTypeAttribute : Attribute
    {
        public MapTypeAttribute(Type contractType)
        {
            this.ContractType = contractType;
        }

        public Type ContractType { get; private set; }
    }
}
