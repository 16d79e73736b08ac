using System;

namespace ZennoLors.MeshMaterializer
{
    /// <summary>
    /// Terrain to mesh settings. A new instance makes a single chunk of 32 by 32 vertices.
    /// </summary>
    [Serializable]
    public class MMData_TerrainToMesh
    {
        //DATA
        #region DATA
        //CHUNKS
        public int chunkCountHorizontal;
        public int chunkCountVertical;

        //VERTICES PER CHUNK
        public int vertexCountHorizontal;
        public int vertexCountVertical;
        #endregion



        //CTOR
        #region CTOR
        public MMData_TerrainToMesh()
        {
            chunkCountHorizontal = 1;
            chunkCountVertical = 1;
            vertexCountHorizontal = 32;
            vertexCountVertical = 32;
        }

        public MMData_TerrainToMesh(MMData_TerrainToMesh _right)
        {
            // Every field is copied as it is.
            chunkCountHorizontal = _right.chunkCountHorizontal;
            chunkCountVertical = _right.chunkCountVertical;
            vertexCountHorizontal = _right.vertexCountHorizontal;
            vertexCountVertical = _right.vertexCountVertical;
        }
        #endregion
    }
}
