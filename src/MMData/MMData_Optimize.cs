using System;

namespace ZennoLors.MeshMaterializer
{
    /// <summary>
    /// Settings for dropping unneeded mesh channels. A new instance is disabled, and every save
    /// flag is set, so turning it on alone still keeps every channel.
    /// </summary>
    [Serializable]
    public class MMData_Optimize
    {
        //DATA
        #region DATA
        public bool isEnabled;

        //SAVE
        public bool saveUV;
        public bool saveUV2;
        public bool saveNormal;
        public bool saveTangent;
        public bool saveColor;
        public bool saveSkin;
        #endregion



        //CTOR
        #region CTOR
        public MMData_Optimize()
        {
            isEnabled = false;
            saveUV = true;
            saveUV2 = true;
            saveNormal = true;
            saveTangent = true;
            saveColor = true;
            saveSkin = true;
        }

        public MMData_Optimize(MMData_Optimize _right)
        {
            // Every field is copied as it is.
            isEnabled = _right.isEnabled;
            saveUV = _right.saveUV;
            saveUV2 = _right.saveUV2;
            saveNormal = _right.saveNormal;
            saveTangent = _right.saveTangent;
            saveColor = _right.saveColor;
            saveSkin = _right.saveSkin;
        }
        #endregion
    }
}
