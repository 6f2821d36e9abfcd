using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Published after a cash register is created or edited; EditMode tells which.
    /// </summary>
    public class CashRegisterChangedEvent : CompositeEvent<CashRegisterChangedPayload>
    {
    }

    public class CashRegisterChangedPayload
    {
        public CashRegisterChangedPayload(CashRegister cashRegister, EditMode editMode)
        {
            CashRegister = cashRegister;
            EditMode = editMode;
        }

        public CashRegister CashRegister { get; }

        public EditMode EditMode { get; }
    }
}
