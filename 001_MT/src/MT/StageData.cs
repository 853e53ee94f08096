/*
 * Loads the stage file named by the play info and serves its layout, per-cell lookups and
 * objectives to the rest of the game. Setup must run first. It loads the file or builds an 11 by 9
 * all-filled fallback, wraps the file's lists in read-only views, rebuilds the usable colors,
 * places random cherries and records the butterfly baseline. The getters read the loaded file
 * directly, so they depend on Setup having run and on OnCleanup not having cleared it.
 */
using Melvezo;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;
using System.Linq;
using System.Collections.ObjectModel;
using MT.Common;
using MT.Model;

namespace MT
{
	public class StageData : EntityBase,
		IResettableEntity<StagePlayInfo>
	{
		public StagePlayInfo PlayInfo { get; private set; }

		/// <summary>
		/// 게임 크기
		/// </summary>
		public PointI Size { get { return file.Size; } }

		/// <summary>
		/// 게임하는 동안 사용된 컬러 리스트
		/// </summary>
		public ReadOnlyCollection<TileColor> UsableColors { get; private set; }

		/// <summary>
		/// 최대 진행가능한 턴
		/// </summary>
		public int MaxActionCount { get { return file.MaxActionCount; } }

		/// <summary>
		/// 젤라또 스폰 최대 개수
		/// </summary>
		public int IcecreamSpawnMax { get { return file.IcecreamSpawnMax; } }

		/// <summary>
		/// 배치된 타일들
		/// </summary>
		public ReadOnlyCollection<PointI> Cells { get; private set; }

		/// <summary>
		/// 스테이지 목표
		/// </summary>
		public ReadOnlyCollection<ObjectiveInfo> ObjectiveInfos { get; private set; }

		/// <summary>
		/// 스폰타일 위치들
		/// </summary>
		public ReadOnlyCollection<PointI> SpawnCells { get; private set; }

		/// <summary>
		/// 벤트 위치들
		/// </summary>
		public ReadOnlyCollection<PointI> VentCells { get; private set; }

		/// <summary>
		/// 장면들
		/// </summary>
		public ReadOnlyCollection<SceneInfo> Scenes { get; private set; }

		/// <summary>
		/// 오프닝 시작 시 재생할 컷씬
		/// </summary>
		public StageTutorialInfo StageTutorialInfo => file.StageTutorialInfo;
		
		public ReadOnlyCollection<MufflerInfo> Mufflers { get; private set; }

		public ReadOnlyCollection<PortalInfo> Portals { get; private set; }

		/// <summary>
		/// 현재 스테이지에서 사용 가능한 컬러 총 개수
		/// </summary>
		public int UsableColorCount { get { return usableColors.Count; } }

		/// <summary>
		/// The current user record minus the value captured at Setup, which gives the butterflies
		/// used in this stage.
		/// </summary>
		public int UsedButterflyCountOnStage { get { return UserRecord.Get(UserRecordType.UseButterfly).IntArg - usedButterflyCountAtStart; } }

		/// <summary>
		/// 게임 초기 설정
		/// </summary>
		public void Setup(StagePlayInfo playInfo)
		{
			BeginSetup();

			PlayInfo = playInfo;
			// ReadOnlyCollection wraps the live list, so later SetUsableColorCount changes show
			// through this view.
			UsableColors = new ReadOnlyCollection<TileColor>(usableColors);

			LoadFile();

			// These views have to come after LoadFile, because they wrap the newly loaded file's
			// lists.
			Cells = new ReadOnlyCollection<PointI>(file.Cells);
			ObjectiveInfos = new ReadOnlyCollection<ObjectiveInfo>(file.Objectives);
			SpawnCells = new ReadOnlyCollection<PointI>(file.SpawnCells);
			VentCells = new ReadOnlyCollection<PointI>(file.VentCells);
			Scenes = new ReadOnlyCollection<SceneInfo>(file.Scenes);
			Mufflers = new ReadOnlyCollection<MufflerInfo>(file.Mufflers);
			Portals = new ReadOnlyCollection<PortalInfo>(file.Portals);

			SetUsableColorCount(file.UsableColorCount);
			UpdateRandomValues();

			usedButterflyCountAtStart = UserRecord.Get(UserRecordType.UseButterfly).IntArg;

			EndSetup();
		}

		protected override void OnCleanup()
		{
			file = null;
			usableColors.Clear();
		}

		/// <summary>
		/// 그룹 번호 기반 색 조회
		/// </summary>
		public TileColor GetGroupColor(int group)
		{
			// Groups start at 1: group 1 maps to usableColors[0], and group 0 is out of range.
			return usableColors[group - 1];
		}

		/// <summary>
		/// 셀 타입 얻어오기
		/// </summary>
		public CellType GetCellType(PointI cell)
		{
			// Indexes the file's map directly, unlike GetSpawnType, which falls back to Basic.
			return file.CellTypes[cell];
		}

		/// <summary>
		/// 스폰 되는 형식 얻어오기
		/// </summary>
		public SpawnType GetSpawnType(PointI cell)
		{
			return file.SpawnTypes.GetOrDefault(cell, SpawnType.Basic);
		}

		/// <summary>
		/// 타일 색 얻어오기
		/// </summary>
		public TileColor GetCellColor(PointI cell)
		{
			return file.ColorInfo[cell];
		}

		/// <summary>
		/// 폭탄 타입 얻어오기
		/// </summary>
		public BombType GetBombType(PointI cell)
		{
			return file.BombInfo[cell];
		}

		/// <summary>
		/// 셀의 그룹값 얻어오기
		/// </summary>
		public int GetCellGroup(PointI cell)
		{
			return file.GroupInfo[cell];
		}

		public int GetLevel(PointI cell)
		{
			return file.LevelInfo.GetOrDefault(cell);
		}

		public bool IsBlocked(PointI cell)
		{
			// A cell counts as blocked when it is not in Cells, which is checked by a linear
			// search.
			return Cells.Contains(cell) == false;
		}

		public PointI GetGravity(PointI cell)
		{
			// A cell without an entry defaults to PointI.Bottom; GetDirection uses the same
			// default.
			if (file.Gravity.ContainsKey(cell))
				return file.Gravity[cell];
			else
				return PointI.Bottom;
		}

		public PointI GetDirection(PointI cell)
		{
			if (file.DirectionInfo.ContainsKey(cell))
				return file.DirectionInfo[cell];
			else
				return PointI.Bottom;
		}

		public OverlayTileInfo GetOverlayInfo(PointI cell, OverlayTileType type)
		{
			// Returns the first overlay of the requested type, or null when the cell has no
			// overlays or none of that type.
			if (file.OverlayTiles.ContainsKey(cell))
				return file.OverlayTiles[cell].FirstOrDefault(info => info.Type == type);
			else
				return null;
		}

		public List<OverlayTileInfo> GetOverlayInfos(PointI cell)
		{
			return file.OverlayTiles.GetOrDefault(cell);
		}

		public GimmickInfo GetGimmickInfo(PointI cell, GimmickType type)
		{
			if (file.Gimmicks.ContainsKey(cell))
				return file.Gimmicks[cell].FirstOrDefault(info => info.Type == type);
			else
				return null;
		}

		public MagicianHatInfo GetMagicianHatInfo(PointI cell)
		{
			return file.MagicianHatInfos.GetOrDefault(cell);
		}

		/// <summary>
		/// 특정 기믹이 해당 스테이지에 처음부터 존재하는지
		/// </summary>
		public bool ExistGimmick(GimmickType gimmickType)
		{
			foreach (var info in file.Gimmicks)
			{
				if (info.Value.Any(v => v.Type == gimmickType))
					return true;
			}
			return false;
		}

		/// <summary>
		/// 특정 셀 타입이 존재하는지
		/// </summary>
		public bool ExistCell(CellType cellType)
		{
			foreach (var info in file.CellTypes)
			{
				if (info.Value == cellType)
					return true;
			}
			return false;
		}

		public SpawnInfo GetSpawnInfo(PointI cell)
		{
			// A missing cell yields -1. With three SpawnInfos, index 3 also returns null instead
			// of reading past the end.
			var spawnIndex = file.SpawnIndex.GetOrDefault(cell, -1);
			if (spawnIndex < 0 || spawnIndex > file.SpawnInfos.Count - 1)
				return null;

			return file.SpawnInfos[spawnIndex];
		}

		public void SetUsableColorCount(int count)
		{
			// Only the count is compared, so an unchanged count leaves the list as it is and sends
			// no UsableColorChanged.
			if (usableColors.Count == count)
				return;

			usableColors.Clear();

			// Usable colors are always the first count TileColor values, so a count of 3 gives
			// (TileColor)0, 1 and 2.
			for (var i = 0; i < count; ++i)
				usableColors.Add((TileColor)i);
			
			new UsableColorChanged().Dispatch();
		}

		public void GetCells(CellType type, List<PointI> list, bool clearList = true, bool withoutOverlayTiles = true)
		{
			if (clearList)
				list.Clear();

			foreach (var info in file.CellTypes)
			{
				if(info.Value != type)
					continue;

				// When withoutOverlayTiles is true, a cell with an overlay of any type is skipped.
				if(withoutOverlayTiles && file.OverlayTiles.ContainsKey(info.Key))
					continue;

				list.Add(info.Key);
			}
		}

		public class UsableColorChanged : MessageBase
		{
		}

		StageFile file;
		List<TileColor> usableColors = new List<TileColor>();

		int usedButterflyCountAtStart;

		public bool IsMufflerCell(PointI cell)
		{
			foreach (var muffler in Mufflers)
			{
				if (muffler.Cells.Contains(cell))
					return true;
			}

			return false;
		}

		void LoadFile()
		{
			file = StageFile.Load(PlayInfo.StageFileName, false, PlayInfo.LoadFromHdd);

			//스테이지 정보가 없는 경우 임시로 11*9에 모든 셀이 채워진 스테이지 파일 로드.
			if (file == null)
			{
				Debug.LogWarning("기본 스테이지 로드");

				// Nulls file and empties usableColors before the fallback file is built.
				OnCleanup();
				file = new StageFile();

				file.Size = new PointI(11, 9);
				file.UsableColorCount = StageOptions.UsableColorCount;
				file.MaxActionCount = StageOptions.MaxActionCount;

				// Size reads file.Size, so Size must be assigned before these loops.
				for (var x = 0; x < Size.x; x++)
				{
					for (var y = 0; y < Size.y; y++)
						AddCell(new PointI(x, y), CellType.Filled);
				}
			}
			//스테이지 조정 모듈
			if (PlayInfo.Kind == MT.Protocol.StageKind.Main)
				adjustModule.AdjustStage(PlayInfo.StageNumber, file);
		}

		/// <summary>
		/// Applied in LoadFile to Main stages only, including fallback files.
		/// </summary>
		[Injection]
		StageAdjustModule adjustModule;

		void AddCell(PointI cell, CellType cellType)
		{
			if (cellType == CellType.None)
				throw new System.ArgumentException();

			// Both collections are updated together, so Cells stays in step with CellTypes.
			file.CellTypes.Add(cell, cellType);
			file.Cells.Add(cell);
		}

		/// <summary>
		/// For each Cherry objective, turns random Filled cells covered by Cotton into Cherry cells
		/// until the objective's count is met. Example: an objective of 5 with 2 existing cherries
		/// needs 3 more; with only 2 candidates it logs an error and converts both.
		/// </summary>
		void UpdateRandomValues()
		{
			foreach (var objective in file.Objectives)
			{
				if (objective.ObjectiveType == ObjectiveType.Cherry)
				{
					var cherryCount = objective.ObjectiveValue;

					// Cherry가 아닌 타일 중 Cotton이 겹쳐있고 Filled 타입인 타일만 체리로 변경 가능
					var cherryCells = file.CellTypes.Where(cellType => cellType.Value == CellType.Cherry).Select(cellType => cellType.Key).ToList();
					// This break leaves the whole objective loop, so objectives after this one are
					// not processed.
					if (cherryCount <= cherryCells.Count())
						break;

					var lackCount = cherryCount - cherryCells.Count();
					var cells = new List<PointI>();
					foreach (var overlayTile in file.OverlayTiles)
					{
						var hasCotton = overlayTile.Value.Any(info => info.Type == OverlayTileType.Cotton);
						if (hasCotton && cherryCells.Contains(overlayTile.Key) == false && file.CellTypes[overlayTile.Key] == CellType.Filled)
							cells.Add(overlayTile.Key);
					}

					if (cells.Count < lackCount)
						Debug.LogErrorFormat("체리를 랜덤 배치할 자리가 모자랍니다. {0} < {1}", cells.Count, lackCount);

					for (var i = 0; i < lackCount && cells.Count > 0; ++i)
					{
						// Removing each picked cell keeps the picks distinct.
						var pickIndex = Random.Range(0, cells.Count);
						file.CellTypes[cells[pickIndex]] = CellType.Cherry;
						cells.RemoveAt(pickIndex);
					}
				}
			}
		}

		/// <summary>
		/// Useable color 중 하나의 값 추출
		/// </summary>
		public TileColor RandomPickUsableTileColor()
		{
			// Random.Range with integers excludes the upper bound, so every usable color can be
			// picked. The list must not be empty.
			return usableColors[Random.Range(0, usableColors.Count)];
		}

		public TileColor PickUsableTileColorByColorOrder()
		{
			return usableColors[0];
		}
	}
}
