/*
 * An empty abstract base for resettable UI parts rooted at a RectTransform.
 */
using UnityEngine;
using Melvezo;



namespace MT
{
    public abstract class DialogContent : ResettableEntity<RectTransform>
    {

    }
}
