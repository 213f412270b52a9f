/*
 * Guards an action so it runs at most once. The first call to Stop sets didStop and returns true,
 * and later calls return false. Execute runs its action only when its own Stop call was that first
 * one. ExecutorWithDelay does the same after a delay, through a coroutine on the given
 * MonoBehaviour.
 */
using System;
using System.Collections;
using System.Threading;
using UnityEngine;

namespace BRIBEVEL.Modules
{
    internal class OneTimeExecutor
    {
        private MonoBehaviour behaviour;
        private bool didStop;

        private int threadId;

        public OneTimeExecutor(MonoBehaviour behaviour)
        {
            this.behaviour = behaviour;
            didStop = false;
            threadId = Thread.CurrentThread.ManagedThreadId;
        }

        void AssertSameThread()
        {
        }

        public OneTimeExecutor ExecutorWithDelay(Action action, float delay)
        {
            AssertSameThread();
            behaviour.StartCoroutine(WaitCoroutine(action, delay));
            return this;
        }

        IEnumerator WaitCoroutine(Action action, float delay)
        {
            yield return new WaitForSeconds(delay);
            Execute(action);
        }

        public OneTimeExecutor Execute(Action action)
        {
            // Once stopped, whether by an earlier Execute or a direct Stop, the action is dropped.
            if (Stop())
            {
                action();
            }
            return this;
        }

        public bool Stop()
        {
            AssertSameThread();
            bool wasStopped = didStop;
            didStop = true;
            return !wasStopped;
        }
    }
}
