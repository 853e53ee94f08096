/*
 * Moves one character to a map position as a town interaction step, clearing the target cell
 * first. DoAction waits the optional Delay, then DoCharacterMove finds the grid map, the view
 * module and the character, and ends early if any of them is missing. Before moving, it sends away
 * another main-list character that occupies the target cell and sets to idle any other character
 * heading into that cell.
 */
using System.Collections;
using Melvezo;
using MT.Model;
using UnityEngine;

namespace MT
{
  public class TownInteractionMoveAction : TownInteractionAction
  {
    public string CharacterId;
    /// <summary>
    /// When true, the character moves to the cell derived from MoveTo. When false, it moves to
    /// MoveTo as an exact point.
    /// </summary>
    public bool UseCellCenter;
    public PointF MoveTo;

    public TownInteractionMoveAction() : base()
    {
      Initialize();
    }

    /// <summary>
    /// Unlike the direction and speech actions, the delay here is waited before any lookup is made.
    /// </summary>
    public override IEnumerator DoAction()
    {
      if (0 < Delay)
      {
        yield return WaitFor.GameSeconds(Delay);
      }
      yield return DoCharacterMove();
    }

    public override TownInteractionAction Clone()
    {
      return new TownInteractionMoveAction
      {
        Type = Type,
        CharacterId = CharacterId,
        UseCellCenter = UseCellCenter,
        MoveTo = MoveTo,
        Timing = Timing,
        Delay = Delay
      };
    }

    private void Initialize()
    {
      Type = TownInteractionAction.ActionType.Move;

      CharacterId = string.Empty;
      UseCellCenter = true;
      MoveTo = PointF.Zero;

      Timing = ActionTiming.Sequential;
      Delay = 0;
    }

    private IEnumerator DoCharacterMove()
    {
      GridMap gridMap = GameObject.Find("2DRoot/GridMap").GetComponent<GridMap>();
      if (gridMap == null)
      {
        yield break;
      }

      CharacterViewModule viewModule = GameSystem.FindModule<CharacterViewModule>();
      if (viewModule == null)
      {
        yield break;
      }

      Character character = viewModule.FindCharacter(CharacterId);
      if (character == null)
      {
        yield break;
      }

      // Cell coordinates used both for the occupancy checks and for cell-center movement.
      PointI cellMoveTo = new PointI(MoveTo);

      // current cell에 이미 타운 캐릭터가 있는지 확인
      Character cellInCharacter = viewModule.FindCharacterByCellPosition(cellMoveTo);
      if (cellInCharacter != null
          && cellInCharacter != character
          && CharacterViewModule.MAIN_CHARACTER_LIST.Contains(cellInCharacter.CharacterId))
      {
        // 다른 캐릭터를 밀어낸다
        PointI alternativePosition = PointI.MinusOne;
        // Draws random movable positions until it gets one that is neither the MinusOne marker nor
        // the target cell.
        while (alternativePosition == PointI.MinusOne ||
            alternativePosition == cellMoveTo)
        {
          alternativePosition = gridMap.GetRandomMovablePosition();
        }
        // The displaced character's move is started but not awaited, so it runs while this
        // character moves in.
        Chore.Execute(cellInCharacter.PlayMove(alternativePosition, false));
      }

      // 대상 위치가 다른 캐릭터가 이동중인 위치라면 강제로 Idle상태로 변경. (캐릭터의 위치를 바로 타겟 위치로 이동시키기 위해)
      Character moveInCharacter = viewModule.FindCharacterByCellMoveDestination(cellMoveTo);
      if (moveInCharacter != null && moveInCharacter != character)
      {
        moveInCharacter.ChangeState(Character.State.Idle, false);
      }

      if (UseCellCenter)
      {
        yield return character.PlayMove(cellMoveTo, false);
      }
      else
      {
        yield return character.PlayMove(MoveTo, false);
      }
    }
  }
}
