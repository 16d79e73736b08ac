using System;

namespace ZennoLors.MeshMaterializer
{
    /// <summary>
    /// Vertex displacement settings. A new instance is disabled; once enabled it reads the
    /// grayscale of the material's "_ParallaxMap" texture on the first UV set with power 1 and
    /// strength 1, moves the vertices and recalculates normals.
    /// </summary>
    [Serializable]
    public class MMData_MeshDisplace
    {
        //ENUM
        #region ENUM
        public enum UV_SET { UV, UV1, UV2, UV3 }
        public enum READ_FROM { R, G, B, A, Grayscale }
        public enum SAVE_TYPE { DisplaceVertex, SaveToColor, DisplaceVertexAndSaveToColor }
        public enum SAVE_CHANNEL { RGB, A }
        #endregion



        //DATA
        #region DATA
        public bool isEnabled;

        //TEXTURE
        public string textureName;
        public UV_SET uvSet;

        //MIPMAP
        public bool useMipmap;
        public float mipmapBias;

        //BLUR
        public bool useBlur;
        public float blurAmount;
        public int blurDownSample;

        //VALUE
        public READ_FROM readFrom;
        public float power;
        public float strength;

        //SAVE
        public SAVE_TYPE saveType;
        public SAVE_CHANNEL saveChannel;

        //RECALCULATE
        public bool recalculateNormals;
        public bool recalculateTangents;
        #endregion



        //CTOR
        #region CTOR
        public MMData_MeshDisplace()
        {
            isEnabled = false;
            textureName = "_ParallaxMap";
            uvSet = UV_SET.UV;
            useMipmap = false;
            mipmapBias = 0.5f;
            useBlur = false;
            blurAmount = 1f;
            blurDownSample = 0;
            readFrom = READ_FROM.Grayscale;
            power = 1f;
            strength = 1f;
            saveType = SAVE_TYPE.DisplaceVertex;
            saveChannel = SAVE_CHANNEL.RGB;
            recalculateNormals = true;
            recalculateTangents = false;
        }

        public MMData_MeshDisplace(MMData_MeshDisplace _right)
        {
            // Every field is copied as it is.
            isEnabled = _right.isEnabled;
            textureName = _right.textureName;
            uvSet = _right.uvSet;
            useMipmap = _right.useMipmap;
            mipmapBias = _right.mipmapBias;
            useBlur = _right.useBlur;
            blurAmount = _right.blurAmount;
            blurDownSample = _right.blurDownSample;
            readFrom = _right.readFrom;
            power = _right.power;
            strength = _right.strength;
            saveType = _right.saveType;
            saveChannel = _right.saveChannel;
            recalculateNormals = _right.recalculateNormals;
            recalculateTangents = _right.recalculateTangents;
        }
        #endregion
    }
}
