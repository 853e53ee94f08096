using DG.Tweening;
using UnityEngine;

public class Basics : MonoBehaviour
{
    //타겟할 오브젝트
    public Transform cubeA;
    public Transform cubeB;

    void Start()
    {
        DOTween.Init(false, true, LogBehaviour.ErrorsOnly);   // DOTween 시스템 초기화 (재활용 끄기, 안전 모드, 오류만 로그)

        // A loop count of -1 never ends.
        cubeA.DOMove(new Vector3(-2, 2, 0), 1) // 대상의 포지션으로 이동(-2, 2, 0), 1초
            .SetRelative() // 현재위치로부터
            .SetLoops(-1, LoopType.Yoyo); // 핑퐁

        // Same infinite relative yoyo as cubeA, but driven through getter and setter lambdas.
        DOTween.To( // 게터/세터를 이용한 트윈
            () => cubeB.position, // 현재 위치
            x => cubeB.position = x, // 좌표 조정
            new Vector3(-2, 2, 0), // 좌표
            1 // 시간
        )
        .SetRelative()
        .SetLoops(-1, LoopType.Yoyo);
    }
}
