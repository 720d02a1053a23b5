// Stand-in for UnityEngine's asset and scene component types: Texture, Sprite, Cubemap, Material, CanvasGroup, colliders; image decoding and encoding are handed to StbImageSharp / StbImageWriteSharp.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }

        public virtual int height { get; set; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; internal set; }

        public Rect textureRect { get; internal set; }

        /// <summary>
        /// The pivot argument is ignored and not stored, unlike Unity, which keeps it in the
        /// sprite's pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, textureRect = rect };
    }

    public class Cubemap : Texture { }

    /// <summary>Keeps the shader properties set on it.</summary>
    public class Material : Object
    {
        private readonly System.Collections.Generic.Dictionary<string, object> _properties = new();

        public void SetTexture(string name, Texture value) => _properties[name] = value;

        public void SetFloat(string name, float value) => _properties[name] = value;

        public Texture GetTexture(string name) => _properties.TryGetValue(name, out object value) ? (Texture)value : null;

        public float GetFloat(string name) => _properties.TryGetValue(name, out object value) ? (float)value : 0f;
    }

    /// <summary>RGBA pixels, the bottom row first as Unity keeps them.</summary>
    public class Texture2D : Texture
    {
        private byte[] _pixels;

        public Texture2D(int width, int height) => Reinitialize(width, height);

        public bool Reinitialize(int width, int height)
        {
            this.width = width;
            this.height = height;
            _pixels = new byte[width * height * 4];
            return true;
        }

        /// <summary>Decodes PNG or JPG data and takes its size; false when the data is no image.</summary>
        public bool LoadImage(byte[] data)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }

            Reinitialize(image.Width, image.Height);
            _pixels = Flip(image.Data);
            return true;
        }

        public byte[] EncodeToPNG() => Encode(writer => writer.WritePng);

        public byte[] EncodeToJPG(int quality = 75) => Encode(writer => (pixels, w, h, components, stream) => writer.WriteJpg(pixels, w, h, components, stream, quality));

        private byte[] Encode(Func<ImageWriter, Action<byte[], int, int, StbImageWriteSharp.ColorComponents, Stream>> write)
        {
            using var stream = new MemoryStream();
            write(new ImageWriter())(Flip(_pixels), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }

        private byte[] Flip(byte[] rows)
        {
            var flipped = new byte[rows.Length];
            int stride = width * 4;
            for (int y = 0; y < height; y++) Buffer.BlockCopy(rows, y * stride, flipped, (height - 1 - y) * stride, stride);
            return flipped;
        }

        public Color GetPixel(int x, int y)
        {
            // Coordinates outside the texture are clamped to the nearest edge pixel here, whereas
            // Unity's GetPixel follows the texture's wrapMode, which defaults to Repeat.
            int i = (Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)) * 4;
            return new Color(_pixels[i] / 255f, _pixels[i + 1] / 255f, _pixels[i + 2] / 255f, _pixels[i + 3] / 255f);
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var colors = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) colors[j * blockWidth + i] = GetPixel(x + i, y + j);
            return colors;
        }

        /// <summary>Samples between the four nearest pixels; u and v run from 0 to 1 over the texture.</summary>
        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * width - 0.5f, y = v * height - 0.5f;
            int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
            float fx = x - x0, fy = y - y0;
            Color Lerp(Color a, Color b, float t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
            return Lerp(Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx), Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx), fy);
        }

        public void SetPixels(Color[] colors)
        {
            for (int i = 0; i < colors.Length; i++)
            {
                Color c = colors[i];
                _pixels[i * 4] = ToByte(c.r);
                _pixels[i * 4 + 1] = ToByte(c.g);
                _pixels[i * 4 + 2] = ToByte(c.b);
                _pixels[i * 4 + 3] = ToByte(c.a);
            }
        }

        private static byte ToByte(float value) => (byte)Mathf.RoundToInt(Mathf.Clamp01(value) * 255f);

        /// <summary>Unity uploads the pixels to the graphics card here; the pixels are the texture already.</summary>
        public void Apply() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public bool isTrigger;

        private void Awake() => Physics.EnsureRunner();
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
    }
}
