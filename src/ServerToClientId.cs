/*
 * Names the ushort message IDs the server sends to clients.
 */
namespace Riptide.Demos.Steam.PlayerHosted
{
    public enum ServerToClientId : ushort
    {
        SpawnPlayer = 1,
        PlayerMovement,
    }
}
