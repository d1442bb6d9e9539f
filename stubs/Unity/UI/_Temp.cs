// Temporary stand-in for UnityEngine.Texture, Texture2D and Sprite until the rendering stand-ins land (the lead deletes this file at merge).
namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }
    public class Texture2D : Texture { }
    public class Sprite : Object { }
}
