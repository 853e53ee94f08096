#region namespace
using Melvezo;
using MT;
using System.Collections;
using UnityEngine;
#endregion // namespace

namespace MT
{

/// 컷씬 이벤트 종류 중 캐릭터 소환(스폰) 이벤트 정보를 관리합니다.
public class TownCutsceneSpawnAction : TownCutsceneAction
{
    public string CharacterId; // 스폰의 대상이 되는 캐릭터의 ID입니다.
    public bool UseCellCenter; // 캐릭터 스폰 위치 지정에 셀 중앙을 사용할지의 여부입니다.
    public PointF Position; // 스폰될 캐릭터의 좌표입니다.
    public Character.MoveDirection Direction; // 캐릭터가 스폰 후 바라보게 될 방향입니다.

    /// 생성자
    public TownCutsceneSpawnAction()
    {
        Initialize();
    }

    /// 액션을 수행하는 코루틴 메서드입니다. 이 때 instantApply가 참이라면 최대한 빠르게 실행됩니다.
    public override IEnumerator DoAction(bool instantApply = false)
    {
        CharacterViewModule viewModule = GameSystem.FindModule<CharacterViewModule>();
        if (viewModule == null)
            yield break;

        GridMap gridMap = GameObject.Find("2DRoot/GridMap").GetComponent<GridMap>();
        if (gridMap == null)
            yield break;

        // Unlike the sound and speech actions, instantApply only skips the delay here. The
        // character is still spawned, turned and put into cutscene state.
        if (instantApply == false)
        {
            // 실행 대기 시간이 지정되어 있으면 해당 시간만큼 실행을 지연합니다.
            if (0f < Delay)
                yield return WaitFor.GameSeconds(Delay);
        }

        var character = viewModule.FindCharacter(CharacterId);
        if (character == null)
        {
            // The character is unlocked before the temporary instance is created.
            viewModule.UnlockCharacter(CharacterId);

            // 이미 생성된(잠금이 해제된) 캐릭터 인스턴스가 없으면 컷씬 전용 타운 캐릭터 인스턴스로 임시 생성 후 사용합니다.
            var tempTownCharacter = new TownCharacter();
            tempTownCharacter.Name = CharacterId;
            tempTownCharacter.FlipX = false;
            // With UseCellCenter, Position is turned into a PointI cell and the character is
            // placed at that cell's center. Otherwise Position goes to TransCellToWorldCoord as
            // given.
            tempTownCharacter.Position = UseCellCenter ? gridMap.TransCellCenterToWorldCoord(new PointI(Position)) : gridMap.TransCellToWorldCoord(Position);
            tempTownCharacter.Rotation = Quaternion.identity;
            tempTownCharacter.Scale = TownCharacter.DEFAULT_LOCAL_SCALE;
            character = viewModule.CreateCharacter(CharacterId, (CompositeSpineCharacter)tempTownCharacter.CreateObject(viewModule.GetViewObject()));

            // If creation fails, the error is logged and the action ends without setting direction
            // or state.
            if (character == null)
            {
                Debug.LogError("TownCutsceneSpawnAction.DoAction, 캐릭터 스폰에 실패했습니다.");
                yield break;
            }
        }

        // Direction and cutscene state are applied both to an existing character and to a newly
        // created one.
        character.SetDirection(Direction);
        character.ChangeState(Character.State.PlayCutscene, false);
    }

    /// 생성자에서 변수를 초기화하는 메서드입니다.
    private void Initialize()
    {
        Type = ActionType.Spawn;
        CharacterId = string.Empty;
        UseCellCenter = true;
        Position = PointF.Zero;
        Direction = Character.MoveDirection.LeftDown;
        Timing = ActionTiming.Sequential;
        Delay = 0f;
    }

    /// 액션을 복사하는 메서드입니다.
    public override TownCutsceneAction Clone()
    {
        return new TownCutsceneSpawnAction()
        {
            Type = this.Type,
            CharacterId = this.CharacterId,
            UseCellCenter = this.UseCellCenter,
            Position = this.Position,
            Direction = this.Direction,
            Timing = this.Timing,
            Delay = this.Delay
        };
    }
}

}
