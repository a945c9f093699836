    /// <summary>
    /// Opposite adds 3 below index 3, else subtracts 3; 1 maps to 4.
    /// </summary>
    public static class HexDirectionExtensions {
        public static EHexTileDir Opposite(this EHexTileDir direction) {
            return (int)direction < 3 ? (direction + 3) : (direction - 3);
        }
    }
