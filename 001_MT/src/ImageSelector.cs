/*
 * Swaps TargetImage between two sprite-and-type pairs as this component is enabled or disabled,
 * and also does so in the editor outside play mode.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ImageSelector : UIBehaviour
{
    public Image TargetImage;
    public Sprite DisableSprite;
    public Image.Type DisableImageType;
    public Sprite EnableSprite;
    public Image.Type EnableImageType;

    protected override void OnEnable()
    {
        // Unity's bool conversion skips the swap when no image is assigned or it was destroyed.
        if (TargetImage)
        {
            TargetImage.sprite = EnableSprite;
            TargetImage.type = EnableImageType;
        }
    }

    protected override void OnDisable()
    {
        if (TargetImage)
        {
            TargetImage.sprite = DisableSprite;
            TargetImage.type = DisableImageType;
        }
    }
}
