// Stand-in for the Unity engine (stubs/UnityEngine): colour gradients.
namespace UnityEngine
{
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color color, float time)
        {
            this.color = color;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    public class Gradient
    {
        [SerializeField] private GradientColorKey[] colorKeys = new GradientColorKey[0];
        [SerializeField] private GradientAlphaKey[] alphaKeys = new GradientAlphaKey[0];

        public Gradient()
        {
        }

        // Copies the keys, clamping their times to 0..1 and sorting them by time (stable).
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            GradientColorKey[] c = colorKeys == null ? new GradientColorKey[0] : (GradientColorKey[])colorKeys.Clone();
            for (int i = 0; i < c.Length; i++)
            {
                c[i].time = Mathf.Clamp01(c[i].time);
                for (int j = i; j > 0 && c[j - 1].time > c[j].time; j--)
                {
                    GradientColorKey swap = c[j];
                    c[j] = c[j - 1];
                    c[j - 1] = swap;
                }
            }
            GradientAlphaKey[] a = alphaKeys == null ? new GradientAlphaKey[0] : (GradientAlphaKey[])alphaKeys.Clone();
            for (int i = 0; i < a.Length; i++)
            {
                a[i].time = Mathf.Clamp01(a[i].time);
                for (int j = i; j > 0 && a[j - 1].time > a[j].time; j--)
                {
                    GradientAlphaKey swap = a[j];
                    a[j] = a[j - 1];
                    a[j - 1] = swap;
                }
            }
            this.colorKeys = c;
            this.alphaKeys = a;
        }

        // Colour and alpha each interpolated linearly between the keys around t, ends held.
        public Color Evaluate(float time)
        {
            Color result = new Color(1f, 1f, 1f, 1f);
            int n = colorKeys.Length;
            if (n > 0)
            {
                Color c;
                if (time <= colorKeys[0].time)
                {
                    c = colorKeys[0].color;
                }
                else if (time >= colorKeys[n - 1].time)
                {
                    c = colorKeys[n - 1].color;
                }
                else
                {
                    int i = 1;
                    while (colorKeys[i].time < time)
                    {
                        i++;
                    }
                    GradientColorKey k0 = colorKeys[i - 1];
                    GradientColorKey k1 = colorKeys[i];
                    float span = k1.time - k0.time;
                    float f = span > 0f ? (time - k0.time) / span : 1f;
                    c = new Color(
                        k0.color.r + (k1.color.r - k0.color.r) * f,
                        k0.color.g + (k1.color.g - k0.color.g) * f,
                        k0.color.b + (k1.color.b - k0.color.b) * f);
                }
                result.r = c.r;
                result.g = c.g;
                result.b = c.b;
            }
            int m = alphaKeys.Length;
            if (m > 0)
            {
                if (time <= alphaKeys[0].time)
                {
                    result.a = alphaKeys[0].alpha;
                }
                else if (time >= alphaKeys[m - 1].time)
                {
                    result.a = alphaKeys[m - 1].alpha;
                }
                else
                {
                    int i = 1;
                    while (alphaKeys[i].time < time)
                    {
                        i++;
                    }
                    GradientAlphaKey k0 = alphaKeys[i - 1];
                    GradientAlphaKey k1 = alphaKeys[i];
                    float span = k1.time - k0.time;
                    float f = span > 0f ? (time - k0.time) / span : 1f;
                    result.a = k0.alpha + (k1.alpha - k0.alpha) * f;
                }
            }
            return result;
        }
    }
}
