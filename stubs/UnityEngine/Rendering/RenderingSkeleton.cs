// Stand-in for Unity's rendering types (skeleton: members are filled in by the rendering work).
namespace UnityEngine
{
    public class Camera : Behaviour { }
    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class Sprite : Object { }
    public class Material : Object { }
}
