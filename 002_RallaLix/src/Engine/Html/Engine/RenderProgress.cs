/*
 * Tracks how far a render has got and lets another thread stop it. The render calls Enter at each
 * phase boundary and Tick once per unit of work; both pass the phase and fraction to the optional
 * listener, then throw Cancelled if Cancel has been called. Cancellation therefore only takes
 * effect at these check points.
 */
using System;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Engine;

public class RenderProgress
{
    public const string PARSE = "parsing";
    public const string STYLE = "styling";
    public const string LAYOUT = "layout";
    public const string PAGINATE = "pagination";
    public const string PAINT = "painting";

    public class Cancelled : RuntimeException
    {
        internal const long serialVersionUID = 1L;

        public Cancelled() : base("")
        {
        }
    }

    public interface Listener
    {
        void Progress(string phase, float fraction);
    }

    /// <summary>
    /// Volatile so that Cancel, SetListener and the getters can be used from a thread other than
    /// the one rendering.
    /// </summary>
    private volatile bool cancelled;
    private volatile Listener listener;
    private volatile string phase;
    private volatile float fraction;
    private int checkEvery;
    private int tick;

    public RenderProgress()
    {
        phase = "";
        checkEvery = 64;
    }

    public virtual void SetListener(Listener l)
    {
        listener = l;
    }

    public virtual Listener GetListener()
    {
        return listener;
    }

    public virtual void Cancel()
    {
        cancelled = true;
    }

    public virtual bool IsCancelled()
    {
        return cancelled;
    }

    /// <summary>
    /// Clears the cancel flag, phase, fraction and tick count, but keeps the listener and the check
    /// interval.
    /// </summary>
    public virtual void Reset()
    {
        cancelled = false;
        phase = "";
        fraction = 0.0f;
        tick = 0;
    }

    public virtual string GetPhase()
    {
        return phase;
    }

    public virtual float GetFraction()
    {
        return fraction;
    }

    public virtual void Enter(string phase, float fraction)
    {
        this.phase = phase;
        this.fraction = fraction;
        // The listener is read once into a local, so a concurrent SetListener(null) cannot null it
        // between the check and the call.
        var l = listener;
        if (l != null)
        {
            l.Progress(phase, fraction);
        }
        ThrowIfCancelled();
    }

    public virtual void Tick()
    {
        // With the default interval of 64, calls 1 to 63 return at once and the 64th resets the
        // count, reports and checks for cancellation.
        if (++tick < checkEvery)
        {
            return;
        }
        tick = 0;
        var l = listener;
        if (l != null)
        {
            // Passes -1 as the fraction to mean the phase is unchanged and no new fraction is
            // known.
            l.Progress(phase, -1f);
        }
        ThrowIfCancelled();
    }

    public virtual void ThrowIfCancelled()
    {
        if (cancelled)
        {
            throw new Cancelled();
        }
    }

    public virtual void SetCheckInterval(int boxes)
    {
        // Values of zero or below become 1, so every Tick reports and checks.
        checkEvery = Math.Max(1, boxes);
    }
}
