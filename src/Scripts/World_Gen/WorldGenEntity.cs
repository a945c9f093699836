namespace WorldGen
{
    /// <summary>
    /// One entity a facility generator puts on a WorldGenTile: its data id, the template it comes from and the
    /// direction it faces. WorldManager.BatchLoad spawns it into the matching Cell with Cell.SpawnEntity(entityID).
    /// </summary>
    public struct WorldGenEntity
    {
        public string entityID;
        public GameEntity Entity;
        public Enums.EFacingDirection Direction;
    }
}
