// Stand-in for the FastNoise library (FastNoise, FastNoiseUnity; global namespace): seeded 2D gradient (Perlin-style)
// noise written from its callers.
using UnityEngine;

public class FastNoise
{
    public enum NoiseType
    {
        Perlin
    }

    private static readonly float[] gradientX = { 1f, 0.70710678f, 0f, -0.70710678f, -1f, -0.70710678f, 0f, 0.70710678f };
    private static readonly float[] gradientY = { 0f, 0.70710678f, 1f, 0.70710678f, 0f, -0.70710678f, -1f, -0.70710678f };

    private readonly int[] permutation = new int[512];
    private int seed;
    private float frequency = 0.01f;
    private NoiseType noiseType = NoiseType.Perlin;

    public FastNoise(int seed)
    {
        SetSeed(seed);
    }

    /// <summary>Shuffles the lattice permutation from the seed: the same seed gives the same noise.</summary>
    public void SetSeed(int seed)
    {
        this.seed = seed;
        for (int i = 0; i < 256; i++)
        {
            permutation[i] = i;
        }

        ulong state = (ulong)(uint)seed * 0x9E3779B97F4A7C15UL + 0x632BE59BD9B4E019UL;
        for (int i = 255; i > 0; i--)
        {
            state = state * 6364136223846793005UL + 1442695040888963407UL;
            int j = (int)((state >> 33) % (ulong)(i + 1));
            int swap = permutation[i];
            permutation[i] = permutation[j];
            permutation[j] = swap;
        }

        for (int i = 0; i < 256; i++)
        {
            permutation[i + 256] = permutation[i];
        }
    }

    public void SetFrequency(float frequency)
    {
        this.frequency = frequency;
    }

    public void SetNoiseType(NoiseType noiseType)
    {
        this.noiseType = noiseType;
    }

    /// <summary>Gradient noise at (x, y) scaled by the frequency, in -1..1 (0 on lattice points).</summary>
    public float GetNoise(float x, float y)
    {
        x *= frequency;
        y *= frequency;

        int x0 = Mathf.FloorToInt(x);
        int y0 = Mathf.FloorToInt(y);
        float fx = x - x0;
        float fy = y - y0;
        int ix = x0 & 255;
        int iy = y0 & 255;

        float n00 = Corner(ix, iy, fx, fy);
        float n10 = Corner(ix + 1, iy, fx - 1f, fy);
        float n01 = Corner(ix, iy + 1, fx, fy - 1f);
        float n11 = Corner(ix + 1, iy + 1, fx - 1f, fy - 1f);

        float u = Fade(fx);
        float v = Fade(fy);
        float bottom = n00 + (n10 - n00) * u;
        float top = n01 + (n11 - n01) * u;
        // Unit gradients reach at most sqrt(1/2); scale that to 1.
        float value = (bottom + (top - bottom) * v) * 1.41421356f;
        return Mathf.Clamp(value, -1f, 1f);
    }

    private float Corner(int ix, int iy, float dx, float dy)
    {
        int g = permutation[permutation[ix] + iy] & 7;
        return gradientX[g] * dx + gradientY[g] * dy;
    }

    private static float Fade(float t)
    {
        return t * t * t * (t * (t * 6f - 15f) + 10f);
    }

    public override string ToString()
    {
        return noiseType + " noise, seed " + seed + ", frequency " + frequency;
    }
}

/// <summary>Component holding a FastNoise; the field is set on creation, so any Awake can read it.</summary>
public class FastNoiseUnity : MonoBehaviour
{
    public FastNoise fastNoise = new FastNoise(1337);

    public override string ToString()
    {
        return fastNoise == null ? "no noise" : fastNoise.ToString();
    }
}
