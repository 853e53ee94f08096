using UnityEngine;
using UnityEngine.Playables;

namespace Melvezo
{
    /// <summary>
    /// API의 하위 호환성을 책임지고 API의 이름 변경을 표준화 한다.
    /// 내부의 함수를 대체하는 작업과 새로운 함수를 호출하는 작업을
    /// 분리하여야 필요할 때 old 쪽을 예외처리하여 API의 호환성을 강력하게 폐지 시킬 수 있다.
    /// 또 그렇지 않은 쪽은 늘 유지되는 API로 작성하면 그만이다.
    /// </summary>
    public static class Compatible
    {
        #region Playable 5.5
        /// <summary>
        /// The struct constraint lets any playable handle type call this without being boxed into
        /// IPlayable.
        /// </summary>
        public static void PlayablePlay<U>(this U playable) where U : struct, IPlayable
        {
            playable.Play();
        }

        public static void PlayablePause<U>(this U playable) where U : struct, IPlayable
        {
            playable.Pause();
        }
        #endregion
    }
}
