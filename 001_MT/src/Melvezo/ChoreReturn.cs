/*
 * Lets a routine of type IEnumerator<ChoreReturn<T>> both wait like an ordinary chore routine and
 * hand back a typed result. Each yielded ChoreReturn is one of two things. It may carry a control
 * object, such as an instruction, signal or enumerator, for the chore to act on. Or it may be
 * marked returned and carry a value. ChoreReturnEnumerator adapts such a routine to a plain
 * IEnumerator. It passes control objects through as Current, and on the first returned value it
 * stores that value in the current depot and ends. Callers read the value through Result or the
 * enumerator's Value.
 */
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Melvezo
{
    public class ChoreReturn
    {
        public static ChoreReturnEnumerator<T> Call<T>(IEnumerator<ChoreReturn<T>> enumerator)
        {
            return new ChoreReturnEnumerator<T>(enumerator);
        }

        public static T Result<T>()
        {
            // Reads the value most recently stored in the current Cord's depot. After another
            // returning routine finishes, this gives that routine's value instead.
            return ChoreInstructionDepot.ChoreReturnDepot.Get<T>();
        }

        [ContractAnnotation("=> halt")]
        public static ChoreReturn<T> Return<T>(T value)
        {
            // IsReturned makes ChoreReturnEnumerator stop the routine at this yield.
            return new ChoreReturn<T>() {Value = value, IsReturned = true};
        }

        [ContractAnnotation("=> halt")]
        public static ChoreReturn<T> ReturnNull<T>(T value = null) where T : class
        {
            return new ChoreReturn<T>() { Value = null, IsReturned = true };
        }

        public static ChoreReturn<Null> Control(object obj)
        {
            // A ChoreReturn that is not returned. Its ControlObj reaches DoStepExecute as if the
            // routine had yielded it directly.
            return new ChoreReturn<Null>() {ControlObj = obj};
        }

        /// <summary>
        /// Typed wrappers over Melvezo.WaitFor, so that their results can be yielded from a
        /// ChoreReturn routine.
        /// </summary>
        public class WaitFor
        {
            public static ChoreReturn<Null> Update()
            {
                return Control(Melvezo.WaitFor.Update());
            }

            public static ChoreReturn<Null> Message<T>(object filter = null) where T : MessageBase
            {
                return Control(Melvezo.WaitFor.Message<T>(filter));
            }

            public static ChoreReturn<Null> Reply<T>(T req, object filter = null) where T : RequestBase
            {
                return Control(Melvezo.WaitFor.Reply(req, filter));
            }

            public static ChoreReturn<Null> Chore(Chore chore)
            {
                return Control(Melvezo.WaitFor.Chore(chore));
            }
        }
    }

    public struct ChoreReturn<T>
    {
        public T Value;
        public bool IsReturned;
        /// <summary>
        /// A default ChoreReturn has a null ControlObj, which DoStepExecute treats as a wait for
        /// the next Update.
        /// </summary>
        public object ControlObj;

        public static implicit operator T(ChoreReturn<T> ret) { return ret.Value; }

        /// <summary>
        /// These conversions let a routine yield an instruction, signal or enumerator directly,
        /// with no Control call.
        /// </summary>
        public static implicit operator ChoreReturn<T>(ChoreReturn<Null> ret) { return new ChoreReturn<T>() { ControlObj = ret.ControlObj }; }
        public static implicit operator ChoreReturn<T>(ChoreInstruction instruction) { return new ChoreReturn<T>() { ControlObj = instruction }; }
        public static implicit operator ChoreReturn<T>(ChoreSignal signal) { return new ChoreReturn<T>() { ControlObj = signal }; }
        public static implicit operator ChoreReturn<T>(WaitForEnumerator enumerator) { return new ChoreReturn<T>() { ControlObj = enumerator }; }
        public static implicit operator ChoreReturn<T>(ChoreReturnEnumerator enumerator) { return new ChoreReturn<T>() { ControlObj = enumerator }; }

        /// <summary>
        /// Yielding a plain T also returns it. For example, yield return 5 in a
        /// ChoreReturn&lt;int&gt; routine ends that routine with the value 5.
        /// </summary>
        public static implicit operator ChoreReturn<T>(T ret) { return new ChoreReturn<T>() { Value = ret, IsReturned = true }; }
    }

    public abstract class ChoreReturnEnumerator : IEnumerator
    {
        public abstract bool MoveNext();
        public abstract void Reset();
        public abstract object Current { get; }
    }

    public class ChoreReturnEnumerator<T> : ChoreReturnEnumerator
    {
        private readonly IEnumerator<ChoreReturn<T>> enumerator;
        private ChoreReturn<T> choreRet;

        public T Value { get { return choreRet.Value; } }

        public ChoreReturnEnumerator(IEnumerator<ChoreReturn<T>> enumerator_) { enumerator = enumerator_; }

        /// <summary>
        /// For example, suppose a routine yields WaitFor.Update() and then Return(3). The first
        /// MoveNext returns true, and Current is the update wait. The second MoveNext stores 3 in
        /// the depot and returns false, so the chore pops this routine.
        /// </summary>
        public override bool MoveNext()
        {
            bool ret = enumerator.MoveNext();
            if (ret)
            {
                choreRet = enumerator.Current;
                // If the inner routine ends without returning a value, nothing is stored.
                if (choreRet.IsReturned)
                {
                    ChoreInstructionDepot.ChoreReturnDepot.Set(Value);
                    return false;
                }
            }

            return ret;
        }

        public override object Current
        {
            // Null before the first MoveNext, because choreRet starts as default.
            get { return choreRet.ControlObj; }
        }

        /// <summary>
        /// Does nothing. The inner routine is not restarted.
        /// </summary>
        public override void Reset()
        {
        }

        public static implicit operator T(ChoreReturnEnumerator<T> wait) { return wait.Value; }
    }
}
