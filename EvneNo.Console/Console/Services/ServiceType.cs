/*
 * Service kinds, with None = 0 as the value of an unset field.
 */
namespace EvneNo.Console.Services
{
    public enum ServiceType
    {
        None,
        ServerService,
        Management,
        Importing,
        AttachmentGeneration
    }
}
