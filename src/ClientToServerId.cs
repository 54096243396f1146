/*
 * Names the ushort message IDs clients send to the server.
 */
namespace Riptide.Demos.Steam.PlayerHosted
{
    public enum ClientToServerId : ushort
    {
        PlayerName = 1,
        PlayerInput,
    }
}
