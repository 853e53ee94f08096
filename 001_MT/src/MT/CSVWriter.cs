/*
 * Builds a comma-separated table held as columns and writes it to a UTF-8 file. Column names sit
 * in head, and each column's values sit in a list at the same index in tail. Every column
 * operation must touch both lists at that index. Before writing, Write calls Fill to pad short
 * columns with empty strings, then emits the values row by row.
 */
using System.Collections.Generic;
using Melvezo;
using System.IO;
using System.Text;
using UnityEngine;
namespace MT
{
    public class CSVWriter
    {
        /// <summary>
        /// Column names, kept unique by AddLine; the index of a name here selects its value list in
        /// tail.
        /// </summary>
        List<string>                head = new List<string>();
        /// <summary>
        /// One value list per column, kept index-aligned with head.
        /// </summary>
        List<List<string>>          tail = new List<List<string>>();

        public CSVWriter()
        {}
        public void CleanUp()
        {
            head.Clear();
            foreach (var v in tail)
            {
                v.Clear();
            }
            tail.Clear();
        }
        /// <summary>
        /// A pos of -1 or exactly head.Count appends the column; a pos greater than head.Count
        /// fails; a pos between 0 and head.Count - 1 inserts before the existing column there.
        /// Example: with columns a and b, AddLine("c", 1) gives a, c, b.
        /// </summary>
        public bool AddLine(string name, int pos=-1)
        {
            if (head.Contains(name))
            {
                Debug.LogFormat("Line Head {0} is Already Added", name);
                return false;
            }
            if (pos == -1 || head.Count == pos)
            {
                head.Add(name);
                tail.Add(new List<string>());
            }
            else if (head.Count < pos)
            {
                Debug.LogFormat("Add Line Failed. max line = {0} / insert line = {1}", head.Count, pos);
                return false;
            }
            else
            {
                head.Insert(pos, name);
                tail.Insert(pos, new List<string>());
            }

            return true;
        }
        public bool RemoveLine(string name)
        {
            int index = head.IndexOf(name);
            if (index == -1)
            {
                Debug.LogFormat("Line Head {0} is not exists ", name);
                return false;
            }
            return RemoveLine(index);
        }
        /// <summary>
        /// Removes the name and its value list at the same index, so head and tail stay aligned.
        /// </summary>
        public bool RemoveLine(int index)
        {
            if ((0 <= index && index < head.Count))
            {
                head.RemoveAt(index);
                tail[index].Clear();
                tail.RemoveAt(index);
                return true;
            }
            Debug.LogFormat("index {0} is out of lange", index);
            return false;
        }
        public bool InsertValue(string headName, string value, int index)
        {
            int headIndex = head.IndexOf(headName);
            if (headIndex != -1)
            {
                return InsertValue(headIndex, value, index);
            }
            Debug.LogFormat("index {0} is out of lange", headIndex);
            return false;

        }
        /// <summary>
        /// The index must already exist in the column (index &lt; Count), so this cannot append at
        /// the end; AddValue does that.
        /// </summary>
        public bool InsertValue(int headIndex, string value, int index)
        {
            if ((0 <= headIndex && headIndex < head.Count) && (0 <= index && index < tail[headIndex].Count))
            {
                tail[headIndex].Insert(index, value);
                return true;
            }
            Debug.LogFormat("index {0} is out of lange", headIndex);
            return false;
        }
        public bool AddValue(string headName, string value)
        {
            int headIndex = head.IndexOf(headName);
            if (headIndex != -1)
            {
                return AddValue(headIndex, value);
            }
            Debug.LogFormat("index {0} is out of lange", headIndex);
            return false;

        }
        public bool AddValue(int headIndex, string value)
        {
            if ((0 <= headIndex && headIndex < head.Count))
            {
                tail[headIndex].Add(value);
                return true;
            }
            Debug.LogFormat("index {0} is out of lange", headIndex);
            return false;
        }
        /// <summary>
        /// Appends one value per column in column order. The list must have exactly head.Count
        /// entries, otherwise nothing is added.
        /// </summary>
        public bool AddSet(List<string> list)
        {
            if (list.Count == head.Count)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    tail[i].Add(list[i]);
                }
                return true;
            }
            Debug.LogFormat("Field count is not match insert = {0} current = {1}", list.Count, head.Count);
            return false;
        }
        /// <summary>
        /// Fill runs first so that every column has as many entries as tail[0], which sets the row
        /// count.
        /// </summary>
        public bool Write(string path)
        {
            Fill();

            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Join(",", head.ToArray()));
            for (int i = 0; i < tail[0].Count; i++)
            {
                for (int j = 0; j < head.Count; j++)
                {
                    sb.Append(tail[j][i]);
                    if (j != head.Count - 1)
                    {
                        sb.Append(",");
                    }
                    else
                    {
                        sb.AppendLine();
                    }
                }
            }
            // The file is overwritten, not appended. WriteLine adds one more line break after the
            // last row.
            StreamWriter writer = new StreamWriter(path, false, Encoding.UTF8);
            writer.WriteLine(sb);
            writer.Close();
            return true;
        }

        /// <summary>
        /// Finds the longest column and pads each of the others by the difference. Example: lengths
        /// 3, 1 and 2 are padded by 0, 2 and 1 empty strings.
        /// </summary>
        public void Fill()
        {
            int maxCount = 0;
            foreach (var v in tail)
            {
                if (maxCount < v.Count)
                    maxCount = v.Count;
            }
            foreach (var v in tail)
            {
                v.Fill(maxCount - v.Count, string.Empty);
            }
        }
    }
}
