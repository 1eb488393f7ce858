// Stand-in for Unity.Jobs: a scheduled job runs at the start of the next frame (deterministically, on the main thread), or when Complete asks for it.
using System;
using UnityEngine;

namespace Unity.Jobs
{
    public interface IJob
    {
        void Execute();
    }

    public struct JobHandle
    {
        internal sealed class Run
        {
            public Action Execute;
            public JobHandle DependsOn;
            public bool Done;

            public void Now()
            {
                if (Done) return;
                DependsOn.Complete();
                Done = true;
                Execute();
            }
        }

        internal Run _run;

        /// <summary>A default handle stands for no work and is complete.</summary>
        public bool IsCompleted => _run == null || _run.Done;

        /// <summary>Runs the job now if it has not run yet.</summary>
        public void Complete() => _run?.Now();
    }

    public static class IJobExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, JobHandle dependsOn = default) where T : struct, IJob
        {
            var run = new JobHandle.Run { Execute = jobData.Execute, DependsOn = dependsOn };
            Action atFrame = null;
            atFrame = () =>
            {
                EngineLoop.FrameStarted -= atFrame;
                run.Now();
            };
            EngineLoop.FrameStarted += atFrame;
            return new JobHandle { _run = run };
        }
    }
}
