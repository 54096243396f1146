namespace Riptide.Demos.Steam.PlayerHosted
{
    public enum InteractServerToClientId : ushort
    {
        // Server -> Client (per-player reply)
        InteractResult = 2101,
    }
}
