/*
 * Gives 2100 as the ushort message ID for client interaction requests.
 */
namespace Riptide.Demos.Steam.PlayerHosted
{
    public enum InteractClientToServerId : ushort
    {
        // Client -> Server
        TryInteract = 2100,
    }
}
