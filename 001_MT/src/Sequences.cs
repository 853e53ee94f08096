using UnityEngine;
using DG.Tweening;

public class Sequences : MonoBehaviour
{
    public Transform target;

    void Start()
    {   // 순차적 진행
        Sequence mySequence = DOTween.Sequence();
        mySequence.Append(target.DOMoveY(2, 1)); // 순서(1) - 현재 포지션에서 해당 포지션으로 Y값 이동(2, 1)
        mySequence.Join(target.DORotate(new Vector3(0, 135, 0), 1));    // Y축을 기준으로 135도 회전
        mySequence.Append(target.DOScaleY(0.2f, 1));    // 순서(2) - 스케일 Y = 0.2배
        // Duration() is 2 s only once both Appends exist, since Join adds no time; calling it
        // earlier would shorten the X move.
        mySequence.Insert(0, target.DOMoveX(4, mySequence.Duration()).SetRelative());
        // mySequence.Duration() - 시퀀스가 진행 되는 시간을 리턴해주는 메서드
        // 시퀀스의 전체 진행시간(2초) 동안 X 축으로 4칸 움직임. - SetRelative 현재 포지션을 기준으로 상대적으로 계산
        // 시작부터 이 메서드가 이루어 지므로 시작시간은 0초, 2초동안.
        mySequence.SetLoops(4, LoopType.Yoyo);  // 핑퐁
    }
}
