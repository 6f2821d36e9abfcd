/*
 * Pluggable kitchen-order handler that reports whether it is enabled, initializes, executes on an
 * Order and raises Completed.
 */
using Brinevex.Modularity;
using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.Print
{
    public interface IKitchenOrderHandler : IPlugin, IPluggable
    {
        event EventHandler Completed;

        bool IsEnabled { get; }

        new void Initialize();

        void Execute(Order order);
    }
}
