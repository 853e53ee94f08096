using System;
using System.Collections.Generic;

namespace Melvezo
{
    /// <summary>
    /// 고정 용량의 순환 목록
    /// 지정된 개수가 차면 가장 먼저 쌓인 것부터 사라진다
    /// </summary>
    public class Lines<T>
    {
        public const int DEFAULT_CAPACITY = 1000;

        private List<T> lines; // 순환 저장용 줄 목록

        /// <summary>
        /// cursorPos stays 0 until the list is full. After that, it is the slot of the oldest line,
        /// which is the next one overwritten.
        /// </summary>
        private int cursorPos = 0; // 가장 오래된 줄의 위치

        /// <summary>
        /// 클래스 인스턴스를 초기화한다
        /// </summary>
        /// <param name="capacity">라인 목록의 최대 용량</param>
        public Lines(int capacity)
        {
            if (capacity <= 0)
            {
                throw new Exception("Lines.Lines(): Capacity shoud be >= 0: " + capacity);
            }

            Capacity = capacity;
            lines = new List<T>(Capacity);
            // The list is filled to Capacity up front so that lines[Count] can be assigned by
            // index.
            lines.Fill(Capacity);
        }

        /// <summary>
        /// 현재 설정된 용량
        /// </summary>
        public int Capacity { get; private set; }

        /// <summary>
        /// 현재 사용된 개수
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// 가득찼는지 여부
        /// </summary>
        public bool IsFull => Count == Capacity;

        /// <summary>
        /// 순서대로 라인을 열거한다
        /// </summary>
        public IEnumerable<T> EveryLines  // 줄들을 순서대로 열거함
        {
            get
            {
                for (int i = 0; i < Count; ++i)
                {
                    // Index 0 is the oldest line. For example, with capacity 3, after appending a,
                    // b, c, d, cursorPos is 1 and the order is b, c, d.
                    yield return lines[(cursorPos + i) % Capacity];
                }
            }
        }

        /// <summary>
        /// 뒤에 라인을 추가한다
        /// </summary>
        public void Append(T line)
        {
            if (Count < Capacity)
            {
                // 저장 공간이 남아있으면, 그 공간에 넣는다
                lines[Count] = line;
                ++Count;
                return;
            }

            // 남아있지 않으면, 기존에 채운 줄 목록 중, 가장 오래된 것(cursorPos)를 덮어 씌우고 커서를 움직인다
            lines[cursorPos] = line;
            cursorPos = (cursorPos + 1) % Capacity;
        }

        /// <summary>
        /// 모든 라인을 지운다
        /// </summary>
        public void Clear()
        {
            lines.Clear();
            lines.Fill(Capacity);

            Count = 0;
            cursorPos = 0;
        }

        /// <summary>
        /// 라인 인덱스에 해당하는 라인을 읽는다
        /// </summary>
        public T GetLine(int index)
        {
            return lines[(cursorPos + index) % Capacity];
        }

        /// <summary>
        /// 최근 추가된 라인을 앞 인덱스로 읽는다
        /// </summary>
        public T GetLatestLine(int index)
        {
            // Index 0 here is the newest line.
            return GetLine(Count - 1 - index);
        }

        /// <summary>
        /// 저장되어 있는 라인 목록의 사이즈를 재설정한다
        /// </summary>
        public void Resize(int newSize)
        {
            if (newSize == Capacity)
            {
                return;
            }

            List<T> newLines = new List<T>(newSize);
            newLines.Fill(newSize);

            int newCount = Math.Min(Count, newSize);
            for (int i = 0; i < newCount; ++i)
            {
                newLines[i] = GetLine(Count - newCount + i);
            }

            lines = newLines;
            Capacity = newSize;
            Count = newCount;
            cursorPos = 0;
        }

        /// <summary>
        /// 다음에 지워질 라인을 찾아 리턴한다
        /// </summary>
        public T FindNextLineToRemove()
        {
            // Returns default until the list is full, because no line is overwritten before then.
            if (Count < Capacity)
            {
                return default(T);
            }

            return lines[cursorPos];
        }

        /// <summary>
        /// 라인 인덱스에 해당하는 줄을 읽거나 쓴다
        /// </summary>
        public T this[int index]
        {
            get => lines[(cursorPos + index) % Capacity];
            set => lines[(cursorPos + index) % Capacity] = value;
        }
    }
}
