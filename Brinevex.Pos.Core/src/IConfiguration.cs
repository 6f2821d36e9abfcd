/*
 * Configuration contract that can be cloned through ICloneable and also saved.
 */
using System;

namespace Brinevex.Pos.Core
{
    public interface IConfiguration : ICloneable
    {
        void Save();
    }
}
