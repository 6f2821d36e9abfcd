/*
 * Event data carrying a cash register, which stays null with the parameterless constructor.
 */
using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.Common
{
	public class CashRegisterEventArgs : EventArgs
	{
		public CashRegisterEventArgs()
		{
		}

		public CashRegisterEventArgs(CashRegister cashRegister)
		{
			CashRegister = cashRegister;
		}

		public CashRegister CashRegister { get; set; }
	}
}
