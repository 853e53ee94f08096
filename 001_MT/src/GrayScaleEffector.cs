/*
 * Applies a tinted full-screen post effect to the 2D camera. It hooks the camera through
 * RenderImageAssistant and blits every rendered frame through its own material. The static
 * Activate and Deactive methods find the registered module. Each one starts a chore that fades the
 * material color, and only one fade runs at a time. A fade that ends with near-zero alpha unhooks
 * the camera and clears the active flag. The material is created on registration and released on
 * unregistering.
 */
using UnityEngine;
using Melvezo;
using DG.Tweening;

public class GrayScaleEffector : Module
{
    [SceneObject("2DRoot/Camera")]
    Camera camera = null;
    Material mat;

    bool active = false;

    public static bool IsActivated
    {
        get
        {
            GrayScaleEffector module = GameSystem.FindModule<GrayScaleEffector>();
            // With no registered module, the effect counts as off and CurrentColor returns
            // Color.clear.
            if (module == null) return false;
            return module.active;
        }
    }

    public static Color CurrentColor
    {
        get
        {
            GrayScaleEffector module = GameSystem.FindModule<GrayScaleEffector>();
            if (module == null) return Color.clear;
            return module.mat.color;
        }
    }

    // invoked by GameSystem.cs
    public override void OnRegistered()
    {
        mat = MaterialEx.Instantiate("FX/Mat_FsGrayScale");
    }

    public override void OnUnregistering()
    {
        Smart.Cleanup(ref mat);
    }

    public static void Activate(Color color, float duration = 0.0f, float delay = 0.0f)
    {
        GrayScaleEffector module = GameSystem.FindModule<GrayScaleEffector>();
        if (module == null) return;
        module.DoActivate(color, duration, delay);
    }

    public static void Deactive(float duration = 0.0f, float delay = 0.0f)
    {
        GrayScaleEffector module = GameSystem.FindModule<GrayScaleEffector>();
        if (module == null) return;
        module.DoDeactive(duration, delay);
    }

    Chore fadeChore;

    System.Collections.IEnumerator FadeChore(Color toColor, float duration, float delay)
    {
        Color fromColor = mat.color;
        // If the effect is invisible at both ends, the fade is skipped, but the alpha check below
        // still runs and unhooks the camera.
        if (fromColor.a <= 0.0f && toColor.a <= 0.0f)
        {
            // do nothing
        }
        else
        {

            if (delay > 0.0f)
            {
                yield return WaitFor.Seconds(delay);
            }

            if (duration <= 0.0f)
            {
                mat.color = toColor;
            }
            float startTime = TimeEx.Time;
            // A duration of zero or less starts t at 1, so the loop, and its division by duration,
            // is skipped. For example, with a duration of 2 and 1 second elapsed, t is 0.5.
            float t = duration <= 0.0f ? 1.0f : 0.0f;
            while (t < 1.0f)
            {
                t = Mathf.Clamp01((TimeEx.Time - startTime) / duration);
                mat.color = Color.Lerp(fromColor, toColor, t);
                yield return WaitFor.Update();
            }
        }

        // Any target alpha under 0.001 ends the effect, including an Activate call with a
        // transparent color.
        if (toColor.a < 0.001f)
        {
            RenderImageAssistant.Disable(camera);
            active = false;
        }
    }

    // invoked by render image pipeline
    [Handler]
    void Handler(RenderImageAssistant.Rendered msg)
    {
        mat.SetTexture("_MainTex", msg.Source);
        mat.SetPass(0);
        Graphics.Blit(msg.Source, msg.Dest, mat);
    }

    void DoActivate(Color color, float duration, float delay = 0.0f)
    {
        // When the effect is off, it starts from the target color at zero alpha so that the effect
        // fades in instead of popping.
        if (!active)
        {
            Color startColor = color;
            startColor.a = 0.0f;
            mat.color = startColor;
        }

        RenderImageAssistant.Enable(camera, this);
        active = true;

        // Cancels any running fade so that only one chore writes mat.color.
        if (fadeChore != null)
        {
            fadeChore.Cancel();
        }

        fadeChore = Chore.Execute(FadeChore, color, duration, delay);
    }

    void DoDeactive(float duration, float delay = 0.0f)
    {
        if (!active)
        {
            return;
        }

        // Fades out from the current color, keeping its RGB and taking alpha to zero, which makes
        // FadeChore disable the effect.
        Color color = mat.color;
        color.a = 0.0f;

        if (fadeChore != null)
        {
            fadeChore.Cancel();
        }

        fadeChore = Chore.Execute(FadeChore, color, duration, delay);
    }
}
