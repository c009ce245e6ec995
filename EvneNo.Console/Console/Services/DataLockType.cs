/*
 * Kinds of data lock, numbered in declaration order from Initialization = 0.
 */
namespace EvneNo.Console.Services
{
    public enum DataLockType
    {
        Initialization,
        ServerService,
        ServerServiceTask,
        AttachmentGeneration,
        DiscoveryTeamsProcessor,
        GatherData
    }
}
