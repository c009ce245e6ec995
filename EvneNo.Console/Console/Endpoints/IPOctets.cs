namespace EvneNo.Console.Endpoints
{
  using System;

  public class IPOctets
  {
    public IPOctets(byte[] address)
    {
      if (address == null)
      {
        throw new ArgumentNullException(nameof(address));
      }

      // Only four-byte input is accepted, so a 16-byte IPv6 address is rejected here.
      if (address.Length != 4)
      {
        throw new ArgumentOutOfRangeException(nameof(address));
      }

      Octet1 = address[0];
      Octet2 = address[1];
      Octet3 = address[2];
      Octet4 = address[3];
    }

    public byte Octet1 { get; set; }

    public byte Octet2 { get; set; }

    public byte Octet3 { get; set; }

    public byte Octet4 { get; set; }

    public override string ToString()
    {
      return String.Format("{0}.{1}.{2}.{3}", Octet1, Octet2, Octet3, Octet4);
    }
  }
}
