/*
 * A process-wide stack of EventHandlers run when the application domain unloads or the process
 * exits. The static constructor creates the single Instance, whose constructor subscribes OnUnload
 * to both events. Register pushes handlers and OnUnload runs them, both under the shared syncRoot
 * lock. Because Stack enumerates the most recent item first, handlers run in reverse order of
 * registration.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Threading;

/// <summary>
/// Keeps handlers that are run when the application domain unloads or the process exits.
/// </summary>
internal class SafeHandlerStack : Stack
{
    private static object syncRoot;
    internal static SafeHandlerStack Instance;

    [SecuritySafeCritical]
    internal void Register(EventHandler handler)
    {
        bool lockTaken = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            Monitor.Enter(syncRoot, ref lockTaken);
            // Prepares the handler ahead of time so it can be invoked during unload.
            RuntimeHelpers.PrepareDelegate(handler);
            Push(handler);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(syncRoot);
            }
        }
    }

    [SecurityCritical]
    static SafeHandlerStack()
    {
        // syncRoot is assigned before Instance is created, so it exists before any Register call
        // can reach the instance.
        syncRoot = new object();
        Instance = new SafeHandlerStack();
    }

    [SecuritySafeCritical]
    private SafeHandlerStack()
    {
        EventHandler handler = new EventHandler(OnUnload);
        AppDomain.CurrentDomain.DomainUnload += handler;
        AppDomain.CurrentDomain.ProcessExit += handler;
    }

    [SecurityCritical]
    [PrePrepareMethod]
    private void OnUnload(object sender, EventArgs e)
    {
        bool lockTaken = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            Monitor.Enter(syncRoot, ref lockTaken);
            // An exception from one handler stops the remaining handlers; the finally block still
            // releases the lock.
            foreach (EventHandler handler in this)
            {
                handler(sender, e);
            }
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(syncRoot);
            }
        }
    }
}
