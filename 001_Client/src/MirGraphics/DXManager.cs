/*
 * Holds the Direct3D9 device and sprite as static state and wraps a frame. Create builds both for
 * the game window. Render clears the screen, opens the scene and the sprite, runs the callback's
 * drawing and presents the result. The Set methods only store opacity, blending and grayscale in
 * static fields.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Client.MirControls;
using SlimDX.Direct3D9;

namespace Client.MirGraphics
{
    /// <summary>
    /// Owns the device and sprite the controls draw through, and the render state (opacity, blending,
    /// grayscale) that draws made after a Set call use.
    /// </summary>
    public static class DXManager
    {
        public static Device Device;
        public static Sprite Sprite;

        // Controls that hold a texture of their own.
        public static List<MirControl> ControlList = new List<MirControl>();

        public static float Opacity = 1F;
        public static bool Blending;
        public static float BlendingRate;
        public static bool GrayScale;

        public static void Create()
        {
            Device = new Device(Program.Form.Handle, Settings.ScreenWidth, Settings.ScreenHeight);
            Sprite = new Sprite(Device);
        }

        public static void Draw(Texture texture, Rectangle? sourceRect, Point position, Color colour)
        {
            // Draws are skipped silently before Create, or for a null or disposed texture.
            if (Sprite == null || texture == null || texture.Disposed) return;

            // The destination takes the source rectangle's size, or the whole texture's size when
            // none is given, so the image is drawn unscaled.
            Size size = sourceRect?.Size ?? new Size(texture.Width, texture.Height);
            Sprite.Draw(texture, sourceRect, new Rectangle(position, size), colour);
        }

        public static void Draw(Texture texture, Rectangle? sourceRect, Rectangle destination, Color colour)
        {
            if (Sprite == null || texture == null || texture.Disposed) return;

            Sprite.Draw(texture, sourceRect, destination, colour);
        }

        public static void SetOpacity(float opacity)
        {
            Opacity = opacity;
        }

        public static void SetBlend(bool value, float rate = 1F)
        {
            Blending = value;
            BlendingRate = rate;
        }

        public static void SetGrayscale(bool value)
        {
            GrayScale = value;
        }

        /// <summary>
        /// Create must have run first, and all drawing belongs inside draw, between Sprite.Begin
        /// and Sprite.End.
        /// </summary>
        public static void Render(Action draw)
        {
            Device.Clear(Color.Black);
            Device.BeginScene();
            Sprite.Begin();

            draw();

            Sprite.End();
            Device.EndScene();
            Device.Present();
        }
    }
}
