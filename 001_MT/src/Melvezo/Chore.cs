/*
 * Runs a coroutine-style job as a stack of nested IEnumerator routines that a ChoreScheduler
 * steps, with a state of Ready, Executing, Done or Canceled. Create builds a chore from a routine
 * or from a factory delegate. Only factory-built chores can be reset and run again, because Reset
 * asks the factory for a fresh routine. Execute hands the chore to a scheduler, which then calls
 * StepExecute. Each step advances the top routine until a yielded value says how to wait, and
 * returns that as a YieldType. Finishing and canceling both go through FinishExecution, which
 * clears the stack and fires OnFinished.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Melvezo
{
    public class Chore
    {
        /// <summary>
        /// Used in error logs. When it is null or empty, starting the chore fills it with the full
        /// type name of the routine at the bottom of the stack.
        /// </summary>
        public string InternalName;
        /// <summary>
        /// Invoked at the end of FinishExecution, after the stack is cleared and State is already
        /// Done or Canceled.
        /// </summary>
        public Action<Chore> OnFinished;
        
        /// <summary>
        /// Call stack of running routines. The last element is the one being advanced. A yielded
        /// IEnumerator is pushed on top and popped when it ends, so its parent resumes afterwards.
        /// </summary>
        private readonly List<IEnumerator> routines = new List<IEnumerator>();
        /// <summary>
        /// Set only through SetFactory. While it is non-null the chore is resettable, and each
        /// Reset calls it for a fresh routine.
        /// </summary>
        private Func<IEnumerator> factoryFunc;

        public static Chore Create(Func<IEnumerator> func) { return new Chore(func); }
        /// <summary>
        /// The argument overloads capture their arguments in a closure, so every Reset calls func
        /// again with the same values.
        /// </summary>
        public static Chore Create<T>(Func<T, IEnumerator> func, T arg1) { return new Chore(() => func(arg1)); }
        public static Chore Create<T1, T2>(Func<T1, T2, IEnumerator> func, T1 arg1, T2 arg2) { return new Chore(() => func(arg1, arg2)); }
        public static Chore Create<T1, T2, T3>(Func<T1, T2, T3, IEnumerator> func, T1 arg1, T2 arg2, T3 arg3) { return new Chore(() => func(arg1, arg2, arg3)); }
        public static Chore Create<T1, T2, T3, T4>(Func<T1, T2, T3, T4, IEnumerator> func, T1 arg1, T2 arg2, T3 arg3, T4 arg4) { return new Chore(() => func(arg1, arg2, arg3, arg4)); }
        /// <summary>
        /// A chore built from a ready-made enumerator has no factory, so after it finishes it
        /// cannot be reset or executed again.
        /// </summary>
        public static Chore Create(IEnumerator routine) { return new Chore(routine); }

        /// <summary>
        /// Each Execute overload creates the chore, schedules it on the scheduler of Cord.Current,
        /// and returns it.
        /// </summary>
        public static Chore Execute(Func<IEnumerator> func) { Chore chore = Create(func); chore.Execute(); return chore; }
        public static Chore Execute<T>(Func<T, IEnumerator> func, T arg1) { Chore chore = Create(func, arg1); chore.Execute(); return chore; }
        public static Chore Execute<T1, T2>(Func<T1, T2, IEnumerator> func, T1 arg1, T2 arg2) { Chore chore = Create(func, arg1, arg2); chore.Execute(); return chore; }
        public static Chore Execute<T1, T2, T3>(Func<T1, T2, T3, IEnumerator> func, T1 arg1, T2 arg2, T3 arg3) { Chore chore = Create(func, arg1, arg2, arg3); chore.Execute(); return chore; }
        public static Chore Execute<T1, T2, T3, T4>(Func<T1, T2, T3, T4, IEnumerator> func, T1 arg1, T2 arg2, T3 arg3, T4 arg4) { Chore chore = Create(func, arg1, arg2, arg3, arg4); chore.Execute(); return chore; }
        public static Chore Execute(IEnumerator routine) { Chore chore = Create(routine); chore.Execute(); return chore; }

        /// <summary>
        /// Wraps the routine in a ChoreReturnEnumerator, which ends that routine at its first
        /// returned value and stores the value in the current return depot.
        /// </summary>
        public static Chore Create<T>(IEnumerator<ChoreReturn<T>> routine) { return new Chore(ChoreReturn.Call(routine)); }
        public static Chore Execute<T>(IEnumerator<ChoreReturn<T>> routine) { var chore = Create(routine); chore.Execute(); return chore; }


        /// <summary>
        /// A null func leaves the stack empty in the default Ready state. SetFactory must then run
        /// before the chore executes, because SetDefaultInternalName reads routines[0].
        /// </summary>
        protected Chore(Func<IEnumerator> func) { if (func != null) SetFactory(func); }
        protected Chore(IEnumerator routine) { State = StateType.Ready; AddContext(routine); }

        public bool Execute() { var scheduler = Cord.Current.GetChoreScheduler(); return Execute(scheduler); }
        public bool Execute(ChoreScheduler scheduler)
        {
            if (IsExecuting) return false;
            // A finished or canceled chore is reset first when it has a factory. Without a factory
            // the call logs and fails.
            if (State != StateType.Ready) { if (IsResettable) { Reset(); } else { Debug.LogError("Chore.Execute(): Unresettable Chore: " + InternalName); return false; } }
            // Signal is cleared so that a wait left over from an earlier run cannot block the
            // first step.
            State = StateType.Executing; SetDefaultInternalName(); Signal = null;
            // Scheduler is stored before Schedule so that Cancel and the exception path in
            // StepExecute can reach it.
            Scheduler = scheduler; Scheduler.Schedule(this);
            return true;
        }

        public bool Cancel()
        {
            // IsOnStack is true while DoStepExecute runs this chore's routines, so a routine
            // cannot cancel its own chore this way. It ends the chore by yielding the Exit
            // instruction instead.
            if (IsOnStack) { Debug.LogError("Chore.Cancel(): Self-Canceled: " + InternalName); return false; }
            if (!IsExecuting) return false;
            // The scheduler drops the chore before FinishExecution runs, so OnFinished sees State
            // as Canceled.
            Scheduler.CancelSchedule(this); Scheduler = null;
            FinishExecution(StateType.Canceled);
            return true;
        }

        public void Reset()
        {
            // Does nothing when the chore is already Ready.
            if (State == StateType.Ready) return; if (!IsResettable) { Debug.LogError("Chore.Reset(): Unresettable Chore: " + InternalName); return; }
            // Cancels a running chore. If the chore already finished, Cancel just returns false,
            // and FinishExecution cleared the stack earlier.
            Cancel();
            State = StateType.Ready;
            // Pushes a fresh routine from the factory.
            AddContext(factoryFunc());
        }


        public enum StateType
        {
            Ready, Executing, Done, Canceled
        }

        public StateType State { get; private set; }
        public bool IsExecuting { get { return State == StateType.Executing; } }
        public bool IsDone { get { return State == StateType.Done; } }
        public bool IsCanceled { get { return State == StateType.Canceled; } }
        /// <summary>
        /// Lowered around an Exitable instruction's Execute so that the action may cancel or finish
        /// the chore.
        /// </summary>
        public bool IsOnStack { get; private set; }
        public bool IsResettable { get { return factoryFunc != null; } }
        /// <summary>
        /// Absolute time on the TimeEx.Time clock at which a WaitForSeconds yield expires.
        /// </summary>
        public float AwakeTime { get; private set; }

        /// <summary>
        /// The signal the chore is blocked on, or null. A step requires it to be triggered before
        /// advancing.
        /// </summary>
        public ChoreSignal Signal { get; private set; }
        public ChoreScheduler Scheduler { get; private set; }

        /// <summary>
        /// Set by CustomExecute. The caller then drives the chore through CustomUpdate instead of
        /// by scheduling.
        /// </summary>
        public bool CustomHosting { get; private set; }
        /// <summary>
        /// Writable within the assembly. CustomUpdate steps the chore only while this is true, and
        /// FinishExecution clears it.
        /// </summary>
        public bool CustomUpdatable { get; internal set; }

        /// <summary>
        /// These methods work only while the chore is executing and the current Signal is a
        /// ChoreSignalData of the same T. Otherwise they return false or default.
        /// </summary>
        public bool FetchInput<T>(T value) { var sig = GetChoreSignalData<T>(); return (sig != null) && sig.FetchInput(value); }
        public bool IsWaitingForFetchInput<T>() { var sig = GetChoreSignalData<T>(); return (sig != null) && sig.IsInput; }
        public bool FetchOutput<T>(out T value) { value = default(T); var sig = GetChoreSignalData<T>(); return (sig != null) && sig.FetchOutput(out value); }
        /// <summary>
        /// Reads the value without consuming it, and only while the signal is in output mode, that
        /// is, not IsInput.
        /// </summary>
        public T PeekOutput<T>() { T value = default(T); var sig = GetChoreSignalData<T>(); if (sig != null && !sig.IsInput) value = sig.Value; return value; }
        public bool IsWaitingForFetchOutput<T>() { var sig = GetChoreSignalData<T>(); return (sig != null) && !sig.IsInput; }

        /// <summary>
        /// Feeds the ResumeType marker value to a chore that is waiting on that input signal.
        /// </summary>
        public bool Resume() { return FetchInput(WaitFor.ResumeType.Value); }
        public bool IsWaitingForResume() { return IsWaitingForFetchInput<WaitFor.ResumeType>(); }

        public bool CustomExecute()
        {
            if (IsExecuting) return false;
            // Uses the same entry checks as Execute. The chore is then passed to the scheduler's
            // CustomExecute instead of Schedule.
            if (State != StateType.Ready) { if (IsResettable) { Reset(); } else { Debug.LogError("Chore.CustomExecute(): Unresettable Chore: " + InternalName); return false; } }
            State = StateType.Executing; SetDefaultInternalName();
            CustomHosting = true; CustomUpdatable = false; Signal = null;
            Scheduler = Cord.Current.GetChoreScheduler(); Scheduler.CustomExecute(this);
            return true;
        }

        public void CustomUpdate()
        {
            // Silently ignored when the chore is not executing, or not yet marked updatable.
            // Calling it on a normally scheduled chore is logged as an error.
            if (!IsExecuting) return;
            if (!CustomHosting) { Debug.LogError("Chore.CustomUpdate(): Only can be called for the chore executed by CustomExecute()."); return; }
            if (!CustomUpdatable) return;
            Scheduler.CustomExecute(this);
        }

        /// <summary>
        /// Assumes at least one routine is on the stack. For factory chores, the reset path just
        /// before this call guarantees one.
        /// </summary>
        private void SetDefaultInternalName() { if (string.IsNullOrEmpty(InternalName)) InternalName = routines[0].GetType().FullName; }
        /// <summary>
        /// Returns the chore to Ready and immediately pushes the first routine produced by func.
        /// </summary>
        protected void SetFactory(Func<IEnumerator> func) { State = StateType.Ready; factoryFunc = func; AddContext(factoryFunc()); }

        public enum YieldType
        {
            /// <summary>
            /// Tells the scheduler what to wait for before the next StepExecute. Done means the
            /// chore is no longer executing.
            /// </summary>
            Done, Update, FixedUpdate, OnDisplaying, Time, Signal
        }

        internal YieldType StepExecute()
        {
            YieldType yield = YieldType.Done;
            // An exception from any routine is logged with InternalName and the chore is canceled.
            // Scheduler is dropped without CancelSchedule, and the step returns the default value
            // Done.
            try { yield = DoStepExecute(); }
            catch (Exception e)
            {
                Debug.LogException(e);
                Debug.LogError("InternalName: " + InternalName);
                IsOnStack = false;
                Scheduler = null;
                FinishExecution(StateType.Canceled);
            }
            return yield;
        }



        private YieldType DoStepExecute()
        {
            // Each pass advances the top routine once. The loop continues in the same frame for a
            // pushed or popped routine, an already-triggered signal, a done child chore or
            // ExitAndContinue. Any wait returns.
            IsOnStack = true;
            while (0 < routines.Count)
            {
                // A step taken while the previous signal is still untriggered is logged, and the
                // chore keeps waiting. Otherwise the consumed signal is cleared.
                if (Signal != null) { if (!Signal.IsTriggered) { Debug.LogError("Chore.StepExecute(): Executed while Signal is not triggered: " + Signal.GetType().Name); return FinishStepExecution(YieldType.Signal); } Signal = null; }
                var enumerator = routines.LastElement();
                // An exhausted routine is popped, and its parent continues in the same pass.
                if (!enumerator.MoveNext()) { RemoveCurrentContext(); }
                else
                {
                    var value = enumerator.Current;
                    var routine = GetEnumerator(value);
                    // A yielded enumerator runs as a nested call. It is pushed and advanced on the
                    // next pass of this loop, without waiting a frame.
                    if (routine != null) { AddContext(routine); }
                    else
                    {
                        Signal = value as ChoreSignal;
                        // An already-triggered signal does not suspend the chore. The loop goes on
                        // at once.
                        if (Signal != null) { if (!Signal.IsTriggered) return FinishStepExecution(YieldType.Signal); Signal = null; }
                        else
                        {
                            var inst = value as ChoreInstruction;
                            if (inst != null)
                            {
                                switch (inst.Type)
                                {
                                    case ChoreInstructionType.WaitForUpdate: { return FinishStepExecution(YieldType.Update); }
                                    case ChoreInstructionType.WaitForFixedUpdate: { return FinishStepExecution(YieldType.FixedUpdate); }
                                    case ChoreInstructionType.WaitForOnDisplaying: { return FinishStepExecution(YieldType.OnDisplaying); }
                                    // For example, yielding a 2-second wait at TimeEx.Time 10.5
                                    // sets AwakeTime to 12.5.
                                    case ChoreInstructionType.WaitForSeconds: { var waitSec = inst as WaitForSecondsInstruction; AwakeTime = TimeEx.Time + waitSec.Time; return FinishStepExecution(YieldType.Time); }
                                    // Ends the whole chore, including the parent routines below
                                    // the current one.
                                    case ChoreInstructionType.Exit: { FinishExecution(StateType.Done); return FinishStepExecution(YieldType.Done); }
                                    // Replaces only the top routine with the instruction's
                                    // enumerator, so its parents still resume when that enumerator
                                    // ends.
                                    case ChoreInstructionType.ExitAndContinue: { RemoveCurrentContext(); var exitAndCont = inst as ExitAndContinueInstrution; AddContext(exitAndCont.Enumerator); continue; }
                                    // If the action leaves the chore executing, the loop
                                    // continues. If it leaves the chore neither executing, done
                                    // nor canceled, the chore is finished as Canceled. In both of
                                    // those last cases the step returns Done.
                                    case ChoreInstructionType.Exitable: { IsOnStack = false; var exitable = inst as ExitableInstrution; exitable.Execute(); if (IsExecuting) { IsOnStack = true; continue; } if (!IsCanceled && !IsDone) FinishExecution(StateType.Canceled); return FinishStepExecution(YieldType.Done); }
                                }
                            }
                            var chore = value as Chore;
                            if (chore != null)
                            {
                                // Starts a child chore that is not running. Execute resets and
                                // reruns a finished resettable child. If the child completes
                                // within that call, the parent continues; otherwise the parent
                                // waits on a signal for the child.
                                if (!chore.IsExecuting) chore.Execute(); if (chore.IsDone) continue;
                                Signal = WaitFor.Chore(chore);
                                return FinishStepExecution(YieldType.Signal);
                            }
                            var yieldInst = value as YieldInstruction;
                            // Unity yield instructions are not honored. After the log they fall
                            // through like any other unknown value, including null, and count as a
                            // wait for the next Update.
                            if (yieldInst != null) { Debug.LogError("Chore.StepExecute(): DO NOT Use Chore with UnityEngine.Coroutine/YieldInstruction together"); }
                            return FinishStepExecution(YieldType.Update);
                        }
                    }
                }
            }
            // Every routine has ended normally, so the chore is Done.
            FinishExecution(StateType.Done);
            return FinishStepExecution(YieldType.Done);
        }

        private void ClearContext() { routines.Clear(); }
        private void AddContext(IEnumerator routine) { routines.Add(routine); }
        private void RemoveCurrentContext() { routines.RemoveLast(); }

        private YieldType FinishStepExecution(YieldType yield)
        {
            // Every return from DoStepExecute passes through here, so IsOnStack is lowered on each
            // exit.
            IsOnStack = false;
            return yield;
        }

        private void FinishExecution(StateType state)
        {
            // The stack and flags are reset and State is final before OnFinished runs, so the
            // callback may Execute or Reset the chore again.
            ClearContext();
            CustomHosting = false;
            CustomUpdatable = false;
            Signal = null;
            State = state;
            IsOnStack = false;
            if (OnFinished != null) OnFinished(this);
        }



        private IEnumerator GetEnumerator(object obj) { return obj as IEnumerator; }
        /// <summary>
        /// Returns null unless the chore is executing, which makes the fetch methods fail on a
        /// finished chore.
        /// </summary>
        private ChoreSignalData<T> GetChoreSignalData<T>() { return (State == StateType.Executing) ? (Signal as ChoreSignalData<T>) : null; }

/// <summary>
/// Checks the assembly of the factory delegate's runtime type first, then the assembly of the
/// bottom routine's type.
/// </summary>
public bool IsFrom(Assembly assem) {
if(factoryFunc != null && factoryFunc.GetType().Assembly == assem) { return true; }
 return 0 < routines.Count && routines[0].GetType().Assembly == assem; }
    }
}
