// Stand-in for Java.Lang.Object, the base of Android listeners in C# (GameAccelerometer is one).
namespace Java.Lang
{
    public class Object
    {
    }
}
