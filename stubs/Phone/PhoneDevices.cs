// Stand-in for the phone's devices on a desktop, attached where Android attaches the game's view (SetContentView):
// - touch screen: the mouse is the finger; presses, moves and releases go into MonoGame's touch panel
//   (its internal TouchPanel.AddEvent), so gestures and TouchPanel.GetState work as on a phone;
// - Back key: Escape presses Back on an SDL virtual game controller (button 4), which GamePad reads for one frame;
// - accelerometer: a phone held in landscape, tilted back 45 degrees; the arrow keys tilt it (Up/Down pitch, Left/Right roll).
// SDL's event watch sees the mouse and key events in the game's own event loop.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

namespace AirCombat3D.Phone
{
    public static unsafe class PhoneDevices
    {
        const uint KeyDown = 0x300, KeyUp = 0x301, MouseMotion = 0x400, MouseButtonDown = 0x401, MouseButtonUp = 0x402;
        const int ScanEscape = 41, ScanRight = 79, ScanLeft = 80, ScanDown = 81, ScanUp = 82;
        const int BackButton = 4;
        const float Gravity = 9.81f, RestTilt = MathHelper.PiOver4, MaxTilt = 0.6f, TiltRate = 6f;

        delegate int EventFilter(IntPtr UserData, IntPtr Event);
        delegate int AddEventWatchFn(EventFilter Filter, IntPtr UserData);
        delegate int AttachVirtualFn(int Type, int NbrAxes, int NbrButtons, int NbrHats);
        delegate IntPtr JoystickOpenFn(int DeviceIndex);
        delegate int SetVirtualButtonFn(IntPtr Joystick, int Button, byte Value);

        static EventFilter TheFilter;                 // kept alive while SDL holds it
        static SetVirtualButtonFn SetVirtualButton;
        static Action JoystickUpdate;
        static IntPtr VirtualPad;
        static Action<int, TouchLocationState, Vector2, bool> AddTouchEvent;
        static volatile bool Up, Down, Left, Right;
        static bool BackHeld;
        static float Pitch, Roll;

        public static void Attach(GameWindow View)
        {
            IntPtr Sdl = (IntPtr)typeof(Game).Assembly.GetType("Sdl").GetField("NativeLibrary").GetValue(null);
            MethodInfo AddEvent = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.Static | BindingFlags.NonPublic,
                new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2), typeof(bool) });
            AddTouchEvent = AddEvent.CreateDelegate<Action<int, TouchLocationState, Vector2, bool>>();
            int PadIndex = Function<AttachVirtualFn>(Sdl, "SDL_JoystickAttachVirtual")(1, 6, 15, 0);   // 1: a game controller
            VirtualPad = Function<JoystickOpenFn>(Sdl, "SDL_JoystickOpen")(PadIndex);
            SetVirtualButton = Function<SetVirtualButtonFn>(Sdl, "SDL_JoystickSetVirtualButton");
            JoystickUpdate = Function<Action>(Sdl, "SDL_JoystickUpdate");
            Game TheGame = (Game)typeof(Game).GetProperty("Instance", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            TheGame.Components.Add(new BackKeyRelease(TheGame));
            TheFilter = OnEvent;
            Function<AddEventWatchFn>(Sdl, "SDL_AddEventWatch")(TheFilter, IntPtr.Zero);
        }

        static T Function<T>(IntPtr Library, string Name) where T : Delegate
        {
            return Marshal.GetDelegateForFunctionPointer<T>(NativeLibrary.GetExport(Library, Name));
        }

        static int OnEvent(IntPtr UserData, IntPtr Event)
        {
            uint Type = *(uint*)Event;
            Vector2 Position = new Vector2(*(int*)(Event + 20), *(int*)(Event + 24));
            bool LeftButton = *(byte*)(Event + 16) == 1;
            if (Type == MouseButtonDown && LeftButton) AddTouchEvent(1, TouchLocationState.Pressed, Position, false);
            if (Type == MouseMotion && (*(uint*)(Event + 16) & 1) != 0) AddTouchEvent(1, TouchLocationState.Moved, Position, false);
            if (Type == MouseButtonUp && LeftButton) AddTouchEvent(1, TouchLocationState.Released, Position, false);
            if (Type == KeyDown || Type == KeyUp)
            {
                bool Pressed = Type == KeyDown;
                int ScanCode = *(int*)(Event + 16);
                bool Repeat = *(byte*)(Event + 13) != 0;
                if (ScanCode == ScanEscape && Pressed && !Repeat)
                {
                    SetVirtualButton(VirtualPad, BackButton, 1);
                    BackHeld = true;
                }
                if (ScanCode == ScanUp) Up = Pressed;
                if (ScanCode == ScanDown) Down = Pressed;
                if (ScanCode == ScanLeft) Left = Pressed;
                if (ScanCode == ScanRight) Right = Pressed;
            }
            return 1;
        }

        // As Android's Back key: one press is seen by one frame of the game, then released
        class BackKeyRelease : GameComponent
        {
            public BackKeyRelease(Game TheGame) : base(TheGame)
            {
            }

            public override void Update(GameTime gameTime)
            {
                if (BackHeld)
                {
                    SetVirtualButton(VirtualPad, BackButton, 0);
                    JoystickUpdate();
                    BackHeld = false;
                }
            }
        }

        // The accelerometer in Android's units and device axes (m/s2; x along the top edge in landscape,
        // y along the long edge, z out of the screen). Tilting eases toward the keys' target in about a quarter second.
        public static Vector3 ReadAccelerometer(float Seconds)
        {
            float Ease = Math.Min(1f, TiltRate * Seconds);
            Pitch += (((Up ? MaxTilt : 0f) - (Down ? MaxTilt : 0f)) - Pitch) * Ease;
            Roll += (((Right ? MaxTilt : 0f) - (Left ? MaxTilt : 0f)) - Roll) * Ease;
            float Tilt = RestTilt + Pitch;
            return new Vector3(Gravity * (float)(Math.Cos(Tilt) * Math.Cos(Roll)), Gravity * (float)(Math.Cos(Tilt) * Math.Sin(Roll)),
                               Gravity * (float)Math.Sin(Tilt));
        }
    }
}
