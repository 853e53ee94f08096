// Stand-in for UnityEngine.Gradient: colour and alpha keys, evaluated by linear blending between the keys around a time.
namespace UnityEngine
{
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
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
        private GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            // The given arrays are kept, not copied, so later edits to them change this gradient;
            // Unity copies the keys.
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            time = Mathf.Clamp01(time);
            var c = Color.white;
            for (int i = 0; i < colorKeys.Length; i++)
            {
                if (i == colorKeys.Length - 1 || time <= colorKeys[i].time)
                {
                    c = colorKeys[i].color;
                    if (i > 0 && time <= colorKeys[i].time)
                        c = Color.Lerp(colorKeys[i - 1].color, colorKeys[i].color,
                            Mathf.InverseLerp(colorKeys[i - 1].time, colorKeys[i].time, time));
                    break;
                }
            }
            float a = 1f;
            for (int i = 0; i < alphaKeys.Length; i++)
            {
                if (i == alphaKeys.Length - 1 || time <= alphaKeys[i].time)
                {
                    a = alphaKeys[i].alpha;
                    if (i > 0 && time <= alphaKeys[i].time)
                        a = Mathf.Lerp(alphaKeys[i - 1].alpha, alphaKeys[i].alpha,
                            Mathf.InverseLerp(alphaKeys[i - 1].time, alphaKeys[i].time, time));
                    break;
                }
            }
            c.a = a;
            return c;
        }
    }
}
