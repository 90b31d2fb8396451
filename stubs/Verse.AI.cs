// Stand-in for the game's Verse.AI namespace: jobs, run tick by tick.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Verse.AI;

public enum TargetIndex
{
    A
}

public enum PathEndMode
{
    OnCell,
    InteractionCell
}

public enum ToilCompleteMode
{
    Instant,
    Delay
}

public record Job(JobDef def, Thing targetA);

public class JobDef : Def
{
    public Type driverClass;
}

public abstract class JobDriver
{
    public Pawn pawn;

    protected internal abstract IEnumerable<Toil> MakeNewToils();
}

public class Toil
{
    public Pawn actor;
    public Action initAction;
    public ToilCompleteMode defaultCompleteMode;
    public int defaultDuration;
    public EffecterDef effecter;
    internal List<Func<bool>> failConditions = new();
    internal List<Action> finishActions = new();

    public Toil FailOn(Func<bool> condition)
    {
        failConditions.Add(condition);
        return this;
    }

    /// <summary>
    /// Only the def is recorded and ind is ignored, whereas RimWorld plays the effecter on the
    /// target during the toil.
    /// </summary>
    public Toil WithEffect(EffecterDef effecterDef, TargetIndex ind)
    {
        effecter = effecterDef;
        return this;
    }

    public void AddFinishAction(Action action) => finishActions.Add(action);
}

public static class Toils_Goto
{
    // The stand-in's pawns arrive at once.
    public static Toil GotoThing(TargetIndex ind, PathEndMode peMode)
    {
        var toil = new Toil();
        toil.initAction = () =>
        {
            var target = toil.actor.jobs.curJob.targetA;
            toil.actor.Position = peMode == PathEndMode.InteractionCell ? target.InteractionCell : target.Position;
            Console.WriteLine($"{toil.actor.Label} walks to {toil.actor.Position}");
        };
        return toil;
    }
}

public class Pawn_PathFollower
{
    // Nothing to stop: the stand-in's pawns never stay on a path.
    public void StopDead()
    {
    }
}

public class Pawn_PlayerController
{
    internal Pawn pawn;

    public void TakeOrderedJob(Job job) => pawn.jobs.StartJob(job);
}

// Runs a job's toils in order, a tick at a time, checking FailOn as a toil starts and each tick.
public class Pawn_JobTracker
{
    internal Pawn pawn;
    private IEnumerator<Toil> toils;
    private int ticksLeft;
    public Job curJob;
    public Toil curToil;

    /// <summary>
    /// Unlike RimWorld, a running job is not ended first: its toil's finish actions never run, and
    /// the new job simply replaces it.
    /// </summary>
    public void StartJob(Job job)
    {
        var driver = (JobDriver) Activator.CreateInstance(job.def.driverClass);
        driver.pawn = pawn;
        curJob = job;
        Console.WriteLine($"{pawn.Label} starts {job.def.defName} on {job.targetA.Label}");
        toils = driver.MakeNewToils().GetEnumerator();
        NextToil();
    }

    public void Tick()
    {
        if (curToil == null)
            return;
        ticksLeft--;
        Check();
    }

    private void NextToil()
    {
        curToil = toils.MoveNext() ? toils.Current : null;
        if (curToil == null)
        {
            curJob = null;
            return;
        }
        curToil.actor = pawn;
        curToil.initAction?.Invoke();
        ticksLeft = curToil.defaultCompleteMode == ToilCompleteMode.Delay ? curToil.defaultDuration : 0;
        if (curToil.effecter != null)
            Console.WriteLine($"{pawn.Label} waits {ticksLeft} ticks with the {curToil.effecter.defName} effect");
        Check();
    }

    private void Check()
    {
        var failed = curToil.failConditions.Any(f => f());
        if (!failed && ticksLeft > 0)
            return;
        curToil.finishActions.ForEach(a => a());
        if (failed)
            toils = Enumerable.Empty<Toil>().GetEnumerator();
        NextToil();
    }
}
