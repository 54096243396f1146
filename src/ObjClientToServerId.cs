/*
 * Gives 1500 as the ushort ID for a client's snapshot request.
 */
namespace Riptide.Demos.Steam.PlayerHosted
{
    public enum ObjClientToServerId : ushort
    {
        // client -> server
        RequestSpawnSnapshot = 1500,
    }
}
