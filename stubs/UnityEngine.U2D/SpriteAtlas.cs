// Stand-in for Unity's UnityEngine.U2D.SpriteAtlas (engine stand-in, no textures): GetSprite(name) gives a blank sprite of that name.
namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        public Sprite GetSprite(string name) => new Sprite(name);
    }
}
