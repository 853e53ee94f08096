using System.Collections.Generic;
using UnityEngine;
using Melvezo;
using System.Diagnostics.Contracts;
using System;
using MT.Model;



#pragma warning disable 0649

namespace MT.Model
{
    // Do Not Edit - Auto-generated file
    public class QuestRow
    {
        /// <summary>아이디 - 아이템 Stage_Id</summary>
		public string Id;
        /// <summary>챕터 아이디 - 미션 아이디</summary>
		public string MissionID;
        /// <summary>챕터 넘버 - </summary>
		public int ChapterNum;
        /// <summary>챕터 Row Id - </summary>
		public int EpisodeNum;
        /// <summary>코스트 - 필요 하트 개수</summary>
		public int Cost;
        /// <summary>아이콘 - </summary>
		public string Icon;
        /// <summary>설명 - 서버에서 변수처리 필요 - 해제조건  {} 서버가 텍스트로 쓰는 곳 때문에 로컬라이제이션으로 분리불가</summary>
		public string Desc;
        /// <summary>이피소드_첫 - 이피소드 처음 퀘스트는 엔딩씬 필요없음</summary>
		public bool IsEpisodeFirst;
        /// <summary>해금조건 - 서버에서 체크 시작</summary>
		public List<string> UnlockCondition;
        /// <summary>해금연출 - 서버에는 value값</summary>
		public List<string> UnlockCutscene;
        /// <summary>클리어 연출 - 서버에는 value값 없을 수 있어서 초기화 필수</summary>
		public List<string> ClearCutscene;
        /// <summary>desc_English - </summary>
		public string Desc_English;
        /// <summary>Desc_EN - </summary>
		public string Desc_EN;
        /// <summary>Desc_ZH_CN - </summary>
		public string Desc_ZH_CN;
        /// <summary>Desc_ZH_TW - </summary>
		public string Desc_ZH_TW;
        /// <summary>Desc_DE - </summary>
		public string Desc_DE;
        /// <summary>Desc_FR - </summary>
		public string Desc_FR;
        /// <summary>Desc_ES - </summary>
		public string Desc_ES;
        /// <summary>마지막 스테이지 여부 - 해당 스테이지 클리어 시 정해진 월드에 말풍선을 띄웁니다.</summary>
		public bool IsFinal;
        /// <summary>클라이언트 전용 - 해금조건과 연결되어있으니 함부로 바꾸지 마세요.</summary>
		public string Client;
    }

    // Do Not Edit - Auto-generated file
    public class QuestTable : TableLoader<QuestRow>
    {
        const string FIRST_LINE = @"ID,MissionID,ChapterNum,EpisodeNum,Cost,Icon,Desc,IsEpisodeFirst,UnlockCondition,UnlockCutscene,ClearCutscene,Desc_English,Desc_EN,Desc_ZH_CN,Desc_ZH_TW,Desc_DE,Desc_FR,Desc_ES,IsFinal,Client";
        const string SECOND_LINE = @"TYPE,string,int,int,int,string,string,bool,List<string>,List<string>,List<string>,string,string,string,string,string,string,string,bool,string";

        public bool LoadCSV(string resourcesPath)
        {
            Rows.Clear(); IdMap.Clear();
            string[] lines = LoadCSV(resourcesPath, FIRST_LINE, SECOND_LINE); if (lines == null) return false;

            var values = new string[OriginalColumnCount];
            for (int lineIndex = 2; lineIndex < lines.Length; ++lineIndex)
            {
                TableLoader.ParseLine(lines[lineIndex], values);
                var row = new QuestRow();
                row.Id = values[0];
                row.MissionID = values[ColumnIndices[1]].Trim();
                row.ChapterNum = int.Parse(values[ColumnIndices[2]]);
                row.EpisodeNum = int.Parse(values[ColumnIndices[3]]);
                row.Cost = int.Parse(values[ColumnIndices[4]]);
                row.Icon = values[ColumnIndices[5]].Trim();
                row.Desc = values[ColumnIndices[6]].Trim();
                row.IsEpisodeFirst = values[ColumnIndices[7]].IsBoolTrueString();
                row.UnlockCondition = ReadStringList(values[ColumnIndices[8]]);
                row.UnlockCutscene = ReadStringList(values[ColumnIndices[9]]);
                row.ClearCutscene = ReadStringList(values[ColumnIndices[10]]);
                row.Desc_English = values[ColumnIndices[11]].Trim();
                row.Desc_EN = values[ColumnIndices[12]].Trim();
                row.Desc_ZH_CN = values[ColumnIndices[13]].Trim();
                row.Desc_ZH_TW = values[ColumnIndices[14]].Trim();
                row.Desc_DE = values[ColumnIndices[15]].Trim();
                row.Desc_FR = values[ColumnIndices[16]].Trim();
                row.Desc_ES = values[ColumnIndices[17]].Trim();
                row.IsFinal = values[ColumnIndices[18]].IsBoolTrueString();
                row.Client = values[ColumnIndices[19]].Trim();
                Rows.Add(row);
                if (!IdMap.TryAdd(row.Id, row)) Debug.LogWarning("QuestTable.LoadCSV(): Id Conflict: " + row.Id);
            }

            return true;
        }
    }
} // namespace MT.Model
