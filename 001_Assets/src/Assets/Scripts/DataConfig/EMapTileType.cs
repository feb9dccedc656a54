public enum EMapTileType {
}
