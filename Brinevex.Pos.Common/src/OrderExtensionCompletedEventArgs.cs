/*
 * Carries no data; it only signals that an extension finished.
 */
using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.Common
{
	public class OrderExtensionCompletedEventArgs : EventArgs
    {
		public OrderExtensionCompletedEventArgs()
		{
		}
	}
}
