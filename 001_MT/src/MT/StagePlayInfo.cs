using System.Collections.Generic;
using System.Diagnostics;
using Melvezo;
using MT.Common;
using MT.Model;
using MT.Protocol;
using UnityEngine;

namespace MT {
	/// <summary>
	/// 스테이지 시작에 필요한 정보
	/// </summary>
	public struct StagePlayInfo {
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int stageNumber;		// MT.Model에서 찾아서 설정해 주는 값이기 때문에 외부에서 직접 설정하지 말 것

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string group;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool useBooster1;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool useBooster2;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool useBooster3;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool infiniteBooster1;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool infiniteBooster2;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool infiniteBooster3;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int rocket;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int butterfly;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int bomb;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int cube;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private PartnerCharacter partner;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool loadFromHdd;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private StageSpecialty specialty;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string testFunnel;

		/// <summary>
		/// 스테이지 파일 명
		/// </summary>
		public string StageFileName {
			get { return stageFileName; }
			// Assigning this searches StageTable's Main rows for the file and may overwrite the
			// id, number, group and specialty.
			set {
				stageFileName = value;
				UpdateStageInfoByFileName();
			}
		}
		private string stageFileName;			// 스테이지 리소스 파일명, Json 에서 짤러 읽는데 사용됨, load stage에 사용됨
		
		/// <summary>
		/// 게임에서 스테이지를 특정할 수 있는 유일한 식별자
		/// </summary>
		public string StageId {
			get { return stageId; }
			// Assigning an id found in StageTable overwrites file name, number, group and
			// specialty. An unknown id changes only the id itself.
			set {
				stageId = value;
				UpdateStageInfoById();
			}
		}
		private string stageId;					// 스테이지식별 id, stage + stage number, repeat + repeat number , 이벤트일 때는 file name, 스테이지 클리어 판단에 사용됨

		public LevelTestABRow LevelTestAb {
			get { return levelTestAb; }
			// Assigning a row whose StageId resolves in StageTable overwrites id, file name,
			// number, group and specialty. A null row changes nothing else.
			set {
				levelTestAb = value;
				UpdateStageInfoByLevelTestRow();
			}
		}
		private LevelTestABRow levelTestAb;


		// stage 번호
		public int StageNumber {
			get { return stageNumber; }
			private set { stageNumber = value; }
		}

		/// <summary>
		/// 프로토콜 스테이지 그룹
		/// </summary>
		public string Group {
			get { return group; }
			private set { group = value; }
		}

		/// <summary>
		/// 프로토콜 스테이지 종류
		/// </summary>
		public StageKind Kind {
			get {
				// Main must match exactly, while the other kinds match by prefix, e.g. "Repeat3"
				// gives Repeat. Null, empty or unmatched groups give Etc.
				if (group.IsNullOrEmpty())
					return StageKind.Etc;
				if (group == "Main")
					return StageKind.Main;
				if (group.StartsWith("Repeat"))
					return StageKind.Repeat;
				if (group.StartsWith("NonstopA"))
					return StageKind.NonstopA;
				if (group.StartsWith("NonstopB"))
					return StageKind.NonstopB;
				if (group.StartsWith("NonstopC"))
					return StageKind.NonstopC;
				return StageKind.Etc;
			}
		}

		// 프리부스터1 사용 여부
		public bool UseBooster1 {
			get { return useBooster1; }
			set { useBooster1 = value; }
		}

		// 프리부스터2 사용 여부
		public bool UseBooster2 {
			get { return useBooster2; }
			set { useBooster2 = value; }
		}

		// 프리부스터3 사용 여부
		public bool UseBooster3 {
			get { return useBooster3; }
			set { useBooster3 = value; }
		}

		// 프리부스터1 무한 사용 여부
		public bool InfiniteBooster1 {
			get { return infiniteBooster1; }
			set { infiniteBooster1 = value; }
		}

		// 프리부스터2 무한 사용 여부
		public bool InfiniteBooster2 {
			get { return infiniteBooster2; }
			set { infiniteBooster2 = value; }
		}

		// 프리부스터3 무한 사용 여부
		public bool InfiniteBooster3 {
			get { return infiniteBooster3; }
			set { infiniteBooster3 = value; }
		}

		// 로켓 개수
		public int Rocket {
			get { return rocket; }
			set { rocket = value; }
		}

		// 나비 개수
		public int Butterfly {
			get { return butterfly; }
			set { butterfly = value; }
		}

		// 폭탄 개수
		public int Bomb {
			get { return bomb; }
			set { bomb = value; }
		}

		// 큐브 개수
		public int Cube {
			get { return cube; }
			set { cube = value; }
		}

		// 파트너
		public PartnerCharacter Partner {
			get { return partner; }
			private set { partner = value; }
		}

		// Josn 스테이지 파일을 저장소에서 읽을 것인가?
		public bool LoadFromHdd {
			get { return loadFromHdd; }
			set { loadFromHdd = value; }
		}

		/// <summary>
		/// 특수 효과
		/// </summary>
		public StageSpecialty Specialty {
			get { return specialty; }
			private set { specialty = value; }
		}

		/// <summary>
		///  테스트 데이터 추적 경로(매녀는 아님)
		/// </summary>
		public string TestFunnel {
			get { return testFunnel; }
			set { testFunnel = value; }
		}

		// ========================================================================= //
		// 헬퍼 메소드
		// ========================================================================= //

		/// <summary>
		/// 스테이지 배경음악의 이름을 구합니다
		/// </summary>
		public string GetStageBGMName() {
			List<string> bgmList = new List<string> {
				"StageBgm01",
				"StageBgm02",
				"StageBgm03",
				"StageBgm04",
			};

			string bgm;

			// Random.Range with ints excludes its upper bound. So 11–25 picks StageBgm01 or 02,
			// 26–40 one of the first three, and 41 and up any of the four. Stage 0 or below falls
			// back to StageBgm01.
			if (1 <= StageNumber && StageNumber <= 9)
				bgm = bgmList[0];
			else if (10 <= StageNumber && StageNumber <= 10)
				bgm = bgmList[1];
			else if (11 <= StageNumber && StageNumber <= 25)
				bgm = bgmList[Random.Range(0, 2)];
			else if (26 <= StageNumber && StageNumber <= 40)
				bgm = bgmList[Random.Range(0, 3)];
			else if (41 <= StageNumber && StageNumber <= 9999999)
				bgm = bgmList[Random.Range(0, bgmList.Count)];
			else
				bgm = bgmList[0];

			return bgm;
		}

		/// <summary>
		/// 깊은 복사
		/// </summary>
		public StagePlayInfo Copy() {
			// The file name and id fields are assigned directly so their setters don't repeat the
			// table lookups.
			StagePlayInfo newStagePlayInfo = new StagePlayInfo {
				stageFileName = this.stageFileName,
				stageId = this.stageId,

				StageNumber = this.StageNumber,
				Group = this.Group,

				UseBooster1 = this.UseBooster1,
				UseBooster2 = this.UseBooster2,
				UseBooster3 = this.UseBooster3,
				InfiniteBooster1 = this.InfiniteBooster1,
				InfiniteBooster2 = this.InfiniteBooster2,
				InfiniteBooster3 = this.InfiniteBooster3,
				Rocket = this.Rocket,
				Butterfly = this.Butterfly,
				Bomb = this.bomb,
				Cube = this.Cube,

				LoadFromHdd = this.LoadFromHdd,
				Specialty = this.Specialty,
			};

			return newStagePlayInfo;
		}

		/// <summary>
		/// 무한 스테이지인가?
		/// </summary>
		public bool IsNonstopStage() {
			switch (Kind) {
				case StageKind.NonstopA:
				case StageKind.NonstopB:
				case StageKind.NonstopC:
					return true;
			}
			return false;
		}

		/// <summary>
		/// 스테이지 이탈이 허용되는가?
		/// </summary>
		/// <returns></returns>
		public bool IsRetriableStage() {
			return !IsNonstopStage();
		}

		/// <summary>
		/// 어려운 스테이지인가?
		/// </summary>
		public bool IsDifficultStage() {
			return EnumEx.HasFlag(specialty, StageSpecialty.DifficultLevel);
		}

		/// <summary>
		/// 특정 특수효과 유무 판별
		/// </summary>
		/// <param name="specialty"></param>
		/// <returns></returns>
		public bool HasSpecialty(StageSpecialty specialty) {
			return EnumEx.HasFlag(this.specialty, specialty);
		}

		/// <summary>
		/// 스테이지 타이틀을 구해옴
		/// </summary>
		/// <returns></returns>
		public string GetStageTitle() {
			// Non-stop titles come from NonstopEventDataManager. Otherwise a stage without a
			// positive number shows its id instead.
			if (IsNonstopStage()) {
				NonstopEventDataManager manager = GameSystem.FindModule<NonstopEventDataManager>();
				return manager.GetCurrentLevelText();
			} else
				return (0 < StageNumber) ? StageNumber.ToString() : StageId;
		}

		// 강제로 파트너 캐릭터 지정
		public PartnerCharacter GetFixPartnerCharacter() {
			// Jamie is checked first, so a stage carrying both fix flags gets Jamie.
			if (HasSpecialty(StageSpecialty.FixSelectJamie))
				return PartnerCharacter.Jamie;

			if (HasSpecialty(StageSpecialty.FixSelectJerome))
				return PartnerCharacter.Jerome;

			return PartnerCharacter.None;
		}

		// 파트너 캐릭터 변경
		public void UpdatePartnerCharacter() {
			// A partner fixed by the stage overrides the saved selection. When nothing is saved,
			// value 0 is used.
			Partner = GetFixPartnerCharacter();

			if (Partner == PartnerCharacter.None)
				Partner = StashStorage.GetInt("SelectedCharacter", 0).IntToEnum32<PartnerCharacter>();
		}

		// ========================================================================= //
		// private
		// ========================================================================= //

		// 파일명으로 stage 정보 업데이트
		private void UpdateStageInfoByFileName() {
			// A null or empty name leaves every other field unchanged.
			if (stageFileName.IsNullOrEmpty())
				return;

			string targetName = stageFileName;
			// Only Main rows are searched. With no match, number and group are cleared, but id and
			// specialty keep their earlier values.
			int index = GameDB.StageTable.Rows.FindIndex(x => x.File == targetName && x.Group == "Main");
			if (index != -1) {
				StageRow stageRow = GameDB.StageTable.Rows[index];

				stageId = stageRow.Id;
				StageNumber = stageRow.StageNumber;
				Group = "Main";
				Specialty = stageRow.Specialty;
			} else {
				StageNumber = 0;
				Group = null;
			}
		}

		// stage id 로 stage 정보 업데이트
		private void UpdateStageInfoById() {
			if (stageId.IsNullOrEmpty())
				return;

			StageRow row = GameDB.StageTable.IdMap.GetOrDefault(stageId);
			if (row == null)
				return;

			// Written to the field so the file name lookup doesn't run and replace stageId with a
			// Main row sharing this file.
			stageFileName = row.File;
			StageNumber = row.StageNumber;
			Group = row.Group;
			Specialty = row.Specialty;
		}

		// 레벨 테스트 AB 행을 이용해 스테이지 정보 업데이트
		private void UpdateStageInfoByLevelTestRow() {
			if (levelTestAb == null)
				return;

			StageRow row = GameDB.StageTable.IdMap.GetOrDefault(levelTestAb.StageId);
			if (row == null)
				return;

			stageId = row.Id;
			// Written to the field for the same reason, so the id resolved from the AB row is
			// kept.
			stageFileName = row.File;
			// The number comes from the AB row, not the table row, and the group is always Main
			// here.
			StageNumber = levelTestAb.StageNumber;
			Group = "Main";
			Specialty = row.Specialty;
		}
	}
}
