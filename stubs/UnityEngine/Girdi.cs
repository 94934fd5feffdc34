// Unity motorunun stand-in'i: Input System aygıtları; durumlarını ev sahibi ya da test Ayarla ile verir.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class ButtonControl
    {
        internal static readonly List<ButtonControl> tum = new();
        bool deger;
        public ButtonControl() => tum.Add(this);
        public bool isPressed => deger;
        public void Ayarla(bool basili) => deger = basili;
    }
    public class KeyControl : ButtonControl { }

    public class Vector2Control
    {
        Vector2 deger;
        public Vector2 ReadValue() => deger;
        public void Ayarla(Vector2 v) => deger = v;
    }

    public class TouchControl
    {
        public ButtonControl press { get; } = new();
        public Vector2Control position { get; } = new();
    }

    public class Mouse
    {
        /// <summary>
        /// Always a live instance in this stub, whereas in Unity Mouse.current is null when no
        /// mouse is present; Keyboard.current below behaves the same way.
        /// </summary>
        public static Mouse current { get; } = new();
        public Vector2Control position { get; } = new();
        public ButtonControl leftButton { get; } = new();
    }

    public class Keyboard
    {
        public static Keyboard current { get; } = new();
        public KeyControl aKey { get; } = new();
        public KeyControl dKey { get; } = new();
        public KeyControl sKey { get; } = new();
        public KeyControl wKey { get; } = new();
        public KeyControl leftArrowKey { get; } = new();
        public KeyControl rightArrowKey { get; } = new();
        public KeyControl upArrowKey { get; } = new();
        public KeyControl downArrowKey { get; } = new();
        public KeyControl spaceKey { get; } = new();
    }

    // Dokunmatik ekran yok.
    public class Touchscreen
    {
        public static Touchscreen current => null;
        public TouchControl primaryTouch { get; } = new();
    }

    static class Girdi
    {
        internal static void Sifirla()
        {
            foreach (var b in ButtonControl.tum) b.Ayarla(false);
            Mouse.current.position.Ayarla(Vector2.zero);
        }
    }
}
