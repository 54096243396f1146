namespace Riptide.Demos.Steam.PlayerHosted
{
    public enum ObjServerToClientId : ushort
    {
        // server -> clients
        SpawnObject = 1000,
        DespawnObject,
        SnapshotDone,
        PlayerCoinUpdateSelf,
        LeaderboardSnapshot = 1010,  // server -> client
        PlayerCoinPublicUpdate,      // server -> client (public coin updates)
    }
}
