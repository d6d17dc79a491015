/*
 * Holds three sprite atlases assigned in the inspector and exposes the most recently awakened
 * instance statically.
 */
using UnityEngine;
using UnityEngine.U2D;

namespace mobi.garnodor.ui
{
    public class AtlasRepository : MonoBehaviour
    {
        public static AtlasRepository Instance;
        public SpriteAtlas ScreenAtlas;
        public SpriteAtlas UiAtlas;
        public SpriteAtlas WeaponsAtlas;

        private void Awake()
        {
            Instance = this;
        }
    }
}
