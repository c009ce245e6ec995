/*
 * Location string made of a core part and an optional extra suffix.
 */
namespace EvneNo.Console.Endpoints
{
  public class Location
  {
    public Location()
    {
    }

    public Location(string core, string extra = null)
    {
      Core = core;
      Extra = extra;
    }

    public string Core { get; set; }

    public string Extra { get; set; }

    public bool HasCore => !StringUtility.IsNullOrEmpty(Core);

    public bool HasExtra => !StringUtility.IsNullOrEmpty(Extra);

    public bool HasCoreAndExtra => HasCore && HasExtra;

    public override string ToString()
    {
      // Null Core gives null even if Extra is set. An empty Core with Extra "b" yields "b",
      // although HasCore is false.
      if (Core != null)
      {
        return Core + Extra;
      }

      return null;
    }
  }
}
