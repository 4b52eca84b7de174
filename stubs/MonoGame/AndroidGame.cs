// Stand-in for MonoGame's Android part: AndroidGameActivity and the static Game.Activity (a C# 14 static extension
// property), and the XNA namespaces that MonoGame no longer has and the files only import.
namespace Microsoft.Xna.Framework
{
    public class AndroidGameActivity : Android.App.Activity
    {
    }

    public static class GameActivityExtension
    {
        static AndroidGameActivity TheActivity;

        extension(Game)
        {
            public static AndroidGameActivity Activity
            {
                get { return TheActivity; }
                set { TheActivity = value; }
            }
        }
    }
}

namespace Microsoft.Xna.Framework.GamerServices { }
namespace Microsoft.Xna.Framework.Storage { }
