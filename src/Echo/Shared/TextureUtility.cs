/*
 * Converts between sprites and textures and shrinks textures in place. SpriteToTexture hands back
 * the sprite's own texture when the sprite covers all of it, and otherwise copies the sprite's
 * rectangle into a new texture. SetMaxDimension resamples the texture bilinearly at the smaller
 * size.
 */
using UnityEngine;

namespace Echo.Shared
{
    public static class TextureUtility
    {
        /// <summary>
        /// The sprite's own part of its texture; a sprite of a whole texture gives that texture.
        /// </summary>
        public static Texture2D SpriteToTexture(Sprite sprite)
        {
            if (sprite == null)
            {
                return null;
            }

            Rect rect = sprite.textureRect;
            // Here the sprite's own texture object is returned, so changing the result changes the
            // sprite's texture too.
            if ((int)rect.width == sprite.texture.width && (int)rect.height == sprite.texture.height)
            {
                return sprite.texture;
            }

            var texture = new Texture2D((int)rect.width, (int)rect.height);
            texture.SetPixels(sprite.texture.GetPixels((int)rect.x, (int)rect.y, (int)rect.width, (int)rect.height));
            texture.Apply();
            return texture;
        }

        public static Sprite TextureToSprite(this Texture2D texture)
        {
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// Scales the texture down in place so its longest side is at most maxDimension.
        /// </summary>
        public static void SetMaxDimension(Texture2D texture, int maxDimension)
        {
            int longest = Mathf.Max(texture.width, texture.height);
            if (longest <= maxDimension)
            {
                return;
            }

            // Example: 2048×1024 with maxDimension 512 gives scale 0.25, so 512×256. Max(1, …)
            // keeps a very thin side from rounding down to 0.
            float scale = (float)maxDimension / longest;
            int width = Mathf.Max(1, Mathf.RoundToInt(texture.width * scale));
            int height = Mathf.Max(1, Mathf.RoundToInt(texture.height * scale));
            var pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Each sample is taken at the pixel centre, in 0–1 texture coordinates.
                    pixels[y * width + x] = texture.GetPixelBilinear((x + 0.5f) / width, (y + 0.5f) / height);
                }
            }

            // Reinitialize discards the old pixels, so they are all sampled into the array before
            // this call.
            texture.Reinitialize(width, height);
            texture.SetPixels(pixels);
            texture.Apply();
        }
    }
}
