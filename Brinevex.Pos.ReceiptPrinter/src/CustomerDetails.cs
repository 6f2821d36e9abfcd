/*
 * Switches that choose which customer fields, and their labels, a receipt prints. By default name,
 * tax number and address print with labels, while code, phone and email are off.
 */
using System;

namespace Brinevex.Pos.ReceiptPrinter
{
  public class CustomerDetails : ICloneable
  {
    public bool Name { get; set; } = true;

    public bool Code { get; set; }

    public bool CodeLabel { get; set; } = true;

    public bool TaxNumber { get; set; } = true;

    public bool TaxNumberLabel { get; set; } = true;

    public bool Address { get; set; } = true;

    public bool AddressLabel { get; set; } = true;

    public bool PhoneNumber { get; set; }

    public bool PhoneNumberLabel { get; set; } = true;

    public bool Email { get; set; }

    public bool EmailLabel { get; set; } = true;

    /// <summary>
    /// A memberwise copy is fully independent here because every member is a bool.
    /// </summary>
    public object Clone()
    {
      return MemberwiseClone();
    }
  }
}
