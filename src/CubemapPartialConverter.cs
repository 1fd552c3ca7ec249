using UnityEngine;

namespace Thoracle
{
    public static class CubemapPartialConverter
    {

        /// <summary>
        /// Returns a width by width/2 RGBA32 texture. Rows below a third of the height get
        /// backgroundColor, which is transparent by default. The rest span from 30 degrees below
        /// the horizon up to the zenith. The source cubemap's width is used as the face size.
        /// </summary>
        public static Texture2D ConvertUpperTwoThirds(Cubemap sourceCubemap, int width=2048, Color? backgroundColor=null)
        {
            int height = width / 2;

            int cubemapSize = sourceCubemap.width;
            Color bgColor = backgroundColor ?? Color.clear;
            Texture2D outputTexture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[width * height];

            float cutoffFraction = 0.3333f;

            for (int y = 0; y < height; y++)
            {
                float v = y / (float)(height - 1);
                // With width 2048, height is 1024 and v = y/1023. Rows 0 to 340 get the
                // background, and row 341 (v ≈ 0.33333) is the first sampled row.
                if (v < cutoffFraction)
                {
                    // Fill with background for the wasted lower portion
                    for (int x = 0; x < width; x++)
                    {
                        pixels[y * width + x] = bgColor;
                    }
                    continue;
                }

                // Remap v from [cutoffFraction,1] to [0,1]
                float newV = (v - cutoffFraction) / (1 - cutoffFraction);

                // Calculate theta (latitude) from newV
                // 0 = 30 degrees below the horizon, 1 = zenith
                float theta = Mathf.Lerp(-Mathf.PI / 6, Mathf.PI / 2, newV);

                for (int x = 0; x < width; x++)
                {
                    // x = 0 gives u = -π and x = width-1 gives u = π, so the first and last
                    // columns sample the same direction.
                    float u = (x / (float)(width - 1) - 0.5f) * 2 * Mathf.PI; // [-PI,PI]
                                                                               // Convert (theta,u) param coords to 3D direction
                    Vector3 dir = new Vector3(
                        Mathf.Cos(theta) * Mathf.Sin(u),
                        Mathf.Sin(theta),
                        Mathf.Cos(theta) * Mathf.Cos(u)
                    );

                    // Determine which cubemap face we want to sample from
                    // Cubemap faces: PositiveX, NegativeX, PositiveY, NegativeY, PositiveZ, NegativeZ
                    // We'll do a simple nearest face approach:

                    CubemapFace face;
                    float absX = Mathf.Abs(dir.x);
                    float absY = Mathf.Abs(dir.y);
                    float absZ = Mathf.Abs(dir.z);
                    float maxAxis = Mathf.Max(absX, Mathf.Max(absY, absZ));
                    float uc = 0f, vc = 0f;

                    // maxAxis is exactly one of the three values, so one branch always matches. On
                    // ties X wins over Y, and Y over Z.
                    if (maxAxis == absX)
                    {
                        if (dir.x > 0)
                        {
                            face = CubemapFace.PositiveX;
                            uc = -dir.z;
                            vc = dir.y;
                        }
                        else
                        {
                            face = CubemapFace.NegativeX;
                            uc = dir.z;
                            vc = dir.y;
                        }
                    }
                    else if (maxAxis == absY)
                    {
                        if (dir.y > 0)
                        {
                            face = CubemapFace.PositiveY;
                            uc = dir.x;
                            vc = -dir.z;
                        }
                        else
                        {
                            face = CubemapFace.NegativeY;
                            uc = dir.x;
                            vc = dir.z;
                        }
                    }
                    else
                    {
                        if (dir.z > 0)
                        {
                            face = CubemapFace.PositiveZ;
                            uc = dir.x;
                            vc = dir.y;
                        }
                        else
                        {
                            face = CubemapFace.NegativeZ;
                            uc = -dir.x;
                            vc = dir.y;
                        }
                    }

                    // Normalize uc, vc to [0,1] for sampling
                    float uFace = 0.5f * (uc / maxAxis + 1);
                    // dir has unit length, so maxAxis is at least 1/sqrt(3) ≈ 0.577. Dividing by
                    // it puts uc and vc in [-1,1] and the face coordinates in [0,1].
                    float vFace = 0.5f * (vc / maxAxis + 1);

                    // Sample from cubemap
                    Color sample = GetCubemapPixelBilinear(sourceCubemap, face, uFace, vFace, cubemapSize);
                    pixels[y * width + x] = sample;
                }
            }

            // Clamp stops later sampling from wrapping the background bottom rows into the top
            // row.
            outputTexture.wrapMode = TextureWrapMode.Clamp;
            outputTexture.filterMode = FilterMode.Point;
            outputTexture.SetPixels(pixels);
            // Apply uploads the SetPixels data to the GPU; until then rendering uses the texture's
            // previous contents.
            outputTexture.Apply();

            return outputTexture;
        }

        /// <summary>
        /// Bilinear sample within one face only. Neighbours are clamped to the face, so near an
        /// edge the result never blends with the adjacent face. GetPixel needs a readable cubemap.
        /// With faceSize 512 and u = 0.5: fx = 255.5, x0 = 255, x1 = 256, s = 0.5.
        /// </summary>
        private static Color GetCubemapPixelBilinear(Cubemap cube, CubemapFace face, float u, float v, int faceSize)
        {
            // Convert normalized coords (0..1) to continuous pixel coords in the face
            float fx = u * (faceSize - 1);
            float fy = v * (faceSize - 1);

            // x0..y1 define the four neighboring pixels
            int x0 = Mathf.FloorToInt(fx);
            int y0 = Mathf.FloorToInt(fy);
            // At u = 1, x0 is faceSize-1 and the clamp makes x1 equal x0. Then s = 0 and no texel
            // past the edge is read.
            int x1 = Mathf.Clamp(x0 + 1, 0, faceSize - 1);
            int y1 = Mathf.Clamp(y0 + 1, 0, faceSize - 1);

            // Fraction within the two-pixel range
            float s = fx - x0;
            float t = fy - y0;

            // Fetch the 4 neighboring colors from the cube face
            Color c00 = cube.GetPixel(face, x0, y0);
            Color c10 = cube.GetPixel(face, x1, y0);
            Color c01 = cube.GetPixel(face, x0, y1);
            Color c11 = cube.GetPixel(face, x1, y1);

            // Standard bilinear interpolation
            // Interpolate horizontally first, then vertically
            Color cx0 = Color.Lerp(c00, c10, s);
            Color cx1 = Color.Lerp(c01, c11, s);
            Color cFinal = Color.Lerp(cx0, cx1, t);

            return cFinal;
        }




        /// <summary>
        /// Every sampled pixel gets the same colour, taken from the centre of the PositiveY face
        /// with alpha forced to 1. The bottom third is opaque black.
        /// </summary>
        public static Texture2D ConvertUpperTwoThirdsZenithColor(
    Cubemap sourceCubemap,
    int width = 2048)
        {
            int height = width / 2;
            int cubemapSize = sourceCubemap.width;

            // We'll fill the bottom portion with black
            Color bgColor = Color.black;
            Texture2D outputTexture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[width * height];

            // The "upper two-thirds" portion in V will be [1/3..1].
            float cutoffFraction = 0.3333f;

            for (int y = 0; y < height; y++)
            {
                float vEquirect = y / (float)(height - 1); // 0..1
                if (vEquirect < cutoffFraction)
                {
                    // Fill with black
                    for (int x = 0; x < width; x++)
                    {
                        pixels[y * width + x] = bgColor;
                    }
                    continue;
                }

                // Remap vEquirect from [cutoff..1] to [0..1]
                float newV = (vEquirect - cutoffFraction) / (1f - cutoffFraction);

                // We want everything around the horizon => newV=0
                // Let's say theta goes from 0 => horizon, up to PI/2 => zenith
                float theta = Mathf.Lerp(0f, Mathf.PI / 2f, newV);

                for (int x = 0; x < width; x++)
                {
                    // u spans [-PI, PI]
                    float u = ((x / (float)(width - 1)) - 0.5f) * 2f * Mathf.PI;

                    // Convert param coords (theta, u) into a 3D direction
                    // roughly in Valheim's +Y forward orientation
                    Vector3 dir = new Vector3(
                        Mathf.Cos(theta) * Mathf.Sin(u),
                        Mathf.Sin(theta),
                        Mathf.Cos(theta) * Mathf.Cos(u)
                    );

                    /////////////////////////////////////////////////////////////
                    // Decide which cubemap face to sample,
                    // FORCE whichever face has +Y as the main axis
                    /////////////////////////////////////////////////////////////
                    CubemapFace face;

                    face = CubemapFace.PositiveY; // That is face #2

                    // For an even face size, 0.5 falls between the four central texels (512 gives
                    // fx = 255.5), so they are averaged equally.
                    float uf = 0.5f;
                    float vf = 0.5f;
                    // Sample from that face
                    Color sample = GetCubemapPixelBilinear(
                        sourceCubemap,
                        face,
                        uf, // normalized [0..1]
                        vf, // normalized [0..1]
                        cubemapSize
                    );
                    // Forcing alpha to 1 makes the output fully opaque, matching the opaque black
                    // bottom.
                    sample.a = 1f;
                    pixels[y * width + x] = sample;
                }
            }

            outputTexture.wrapMode = TextureWrapMode.Clamp;
            outputTexture.filterMode = FilterMode.Bilinear;
            outputTexture.SetPixels(pixels);
            outputTexture.Apply();

            return outputTexture;
        }






        /// <summary>
        /// Same face lookup as ConvertUpperTwoThirds, but the sampled band starts at the horizon
        /// (theta 0) instead of 30 degrees below. The bottom is opaque black and every sampled
        /// pixel is opaque.
        /// </summary>
        public static Texture2D ConvertUpperTwoThirdsFromHorizon(
    Cubemap sourceCubemap,
    int width = 2048)
        {
            int height = width / 2;
            int cubemapSize = sourceCubemap.width;

            // We'll fill the bottom portion with black
            Color bgColor = Color.black;
            Texture2D outputTexture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[width * height];

            // The "upper two-thirds" portion in V will be [1/3..1].
            float cutoffFraction = 0.3333f;

            for (int y = 0; y < height; y++)
            {
                float vEquirect = y / (float)(height - 1); // 0..1
                if (vEquirect < cutoffFraction)
                {
                    // Fill with black
                    for (int x = 0; x < width; x++)
                    {
                        pixels[y * width + x] = bgColor;
                    }
                    continue;
                }

                // Remap vEquirect from [cutoff..1] to [0..1]
                float newV = (vEquirect - cutoffFraction) / (1f - cutoffFraction);

                // We want everything around the horizon => newV=0
                // Let's say theta goes from 0 => horizon, up to PI/2 => zenith
                float theta = Mathf.Lerp(0f, Mathf.PI / 2f, newV);

                for (int x = 0; x < width; x++)
                {
                    // u spans [-PI, PI]
                    float u = ((x / (float)(width - 1)) - 0.5f) * 2f * Mathf.PI;

                    // Convert param coords (theta, u) into a 3D direction
                    // roughly in Valheim's +Y forward orientation
                    Vector3 dir = new Vector3(
                        Mathf.Cos(theta) * Mathf.Sin(u),
                        Mathf.Sin(theta),
                        Mathf.Cos(theta) * Mathf.Cos(u)
                    );

                    // Pick the nearest cubemap face for this direction
                    CubemapFace face;
                    float absX = Mathf.Abs(dir.x);
                    float absY = Mathf.Abs(dir.y);
                    float absZ = Mathf.Abs(dir.z);
                    float maxAxis = Mathf.Max(absX, Mathf.Max(absY, absZ));
                    float uc = 0f, vc = 0f;

                    if (maxAxis == absX)
                    {
                        if (dir.x > 0)
                        {
                            face = CubemapFace.PositiveX;
                            uc = -dir.z;
                            vc = dir.y;
                        }
                        else
                        {
                            face = CubemapFace.NegativeX;
                            uc = dir.z;
                            vc = dir.y;
                        }
                    }
                    else if (maxAxis == absY)
                    {
                        if (dir.y > 0)
                        {
                            face = CubemapFace.PositiveY;
                            uc = dir.x;
                            vc = -dir.z;
                        }
                        else
                        {
                            face = CubemapFace.NegativeY;
                            uc = dir.x;
                            vc = dir.z;
                        }
                    }
                    else
                    {
                        if (dir.z > 0)
                        {
                            face = CubemapFace.PositiveZ;
                            uc = dir.x;
                            vc = dir.y;
                        }
                        else
                        {
                            face = CubemapFace.NegativeZ;
                            uc = -dir.x;
                            vc = dir.y;
                        }
                    }

                    // Normalize uc, vc to [0,1] for sampling
                    float uFace = 0.5f * (uc / maxAxis + 1);
                    float vFace = 0.5f * (vc / maxAxis + 1);

                    // Sample from cubemap
                    Color sample = GetCubemapPixelBilinear(sourceCubemap, face, uFace, vFace, cubemapSize);
                    sample.a = 1f;
                    pixels[y * width + x] = sample;
                }
            }

            outputTexture.wrapMode = TextureWrapMode.Clamp;
            outputTexture.filterMode = FilterMode.Bilinear;
            outputTexture.SetPixels(pixels);
            outputTexture.Apply();

            return outputTexture;
        }
    }
}
