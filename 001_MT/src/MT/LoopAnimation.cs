/*
 * Serves as the base for looping tile animations. Start sets IsLooping and runs the subclass's
 * OnStart. Stop clears the flag, which the OnStart loops shown here check to finish.
 */
using System.Collections;
using Melvezo;

namespace MT
{
    public abstract class LoopAnimation : TileAnimation
    {
        public bool IsLooping { get; private set; }

        protected abstract IEnumerator OnStart();

        //-----------------------------Public------------------------------//

        public sealed override IEnumerator Start()
        {
            IsLooping = true;
            yield return OnStart();
        }

        public void Stop()
        {
            IsLooping = false;
        }
    }
}
