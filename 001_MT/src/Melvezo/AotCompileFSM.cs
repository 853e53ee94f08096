/*
 * Names closed generic types in code without using their results. PrepareFsmMessages runs
 * dictionary extension calls on Dictionary<int, Action<X>> for four state types, and
 * ReifyFSMMessage does the same for any T. Reify returns typeof(T), and UsingFsmMessage forwards
 * to FSM.Prepare. None of these methods store anything or return data a caller relies on, except
 * Reify's Type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Melvezo
{
    public partial class AotCompile
    {
        public static void UsingFsmMessage<T>() where T : class
        {
            // All the work for T is left to FSM.Prepare; this wrapper adds nothing.
            FSM.Prepare<T>();
        }


        public static void PrepareFsmMessages()
        {
            // Logged as a warning on every call, so each run of this method shows in the log.
            Debug.LogWarning("AotCompile.PrepareFsmMessages(): calling verified.");

            {
                // Each block builds a fresh, empty dictionary; the keys 0, 1 and 2 and the null
                // values are placeholders, and every return value is discarded.
                Dictionary<int, Action<BeginState>> dict = new Dictionary<int, Action<BeginState>>();

                dict.GetOrDefault(0);
                dict.GetOrDefault(0, null);
                dict.TryAdd(0, null);
                dict.AddOrUpdate(0, null);

                dict.Rename(1, 2);
                dict.Dump();
                dict.DumpString(", ");
            }


            {
                Dictionary<int, Action<Updating>> dict = new Dictionary<int, Action<Updating>>();

                dict.GetOrDefault(0);
                dict.GetOrDefault(0, null);
                dict.TryAdd(0, null);
                dict.AddOrUpdate(0, null);

                dict.Rename(1, 2);
                dict.Dump();
                dict.DumpString(", ");
            }


            {
                Dictionary<int, Action<EndState>> dict = new Dictionary<int, Action<EndState>>();

                dict.GetOrDefault(0);
                dict.GetOrDefault(0, null);
                dict.TryAdd(0, null);
                dict.AddOrUpdate(0, null);

                dict.Rename(1, 2);
                dict.Dump();
                dict.DumpString(", ");
            }


            {
                Dictionary<int, Action<Initializing>> dict = new Dictionary<int, Action<Initializing>>();

                dict.GetOrDefault(0);
                dict.GetOrDefault(0, null);
                dict.TryAdd(0, null);
                dict.AddOrUpdate(0, null);

                dict.Rename(1, 2);
                dict.Dump();
                dict.DumpString(", ");
            }
        }


        /// <summary>
        /// No instance of T is created; the closed type argument named at the call site is the
        /// whole effect, with typeof(T) as the result.
        /// </summary>
        public static System.Type Reify<T>()
        {
            return typeof(T);
        }


        static void ReifyFSMMessage<T>()
        {
            // Same call sequence as the blocks in PrepareFsmMessages, but for any T, ending with
            // Clear so the local dictionary holds nothing afterwards.
            Dictionary<int, Action<T>> dict = new Dictionary<int, Action<T>>();

            dict.GetOrDefault(0);
            dict.GetOrDefault(0, null);
            dict.TryAdd(0, null);
            dict.AddOrUpdate(0, null);

            dict.Rename(1, 2);
            dict.Dump();
            dict.DumpString(", ");

            dict.Clear();
        }
    }
}
