/*
 * Keeps one process-wide stack of EventHandler callbacks and runs them when the AppDomain unloads
 * or the process exits. AddHandler prepares each delegate and pushes it under a shared lock, and
 * Cleanup takes the same lock while invoking them.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Security;
using System.Security.Permissions;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;

#pragma warning disable 1591 // Ignore missing documentation warnings

internal class HandlerStack : System.Collections.Stack
{
    static object lockObj;

    internal static HandlerStack Instance;

    [SecurityCritical]
    static HandlerStack()
    {
        lockObj = new object();
        Instance = new HandlerStack();
    }

    [SecuritySafeCritical]
    private HandlerStack()
        : base()
    {
        EventHandler exitAction = new EventHandler(Cleanup);

        AppDomain.CurrentDomain.DomainUnload += exitAction;

        AppDomain.CurrentDomain.ProcessExit += exitAction;
    }

    [SecurityCritical]
    [PrePrepareMethod]
    private void Cleanup(object sender, EventArgs e)
    {
        lock (lockObj)
        {
            // A Stack enumerates newest first, so handlers run in reverse order of registration.
            foreach (EventHandler handler in this)
            {
                handler(sender, e);
            }
        }
    }

    [SecuritySafeCritical]
    internal void AddHandler(EventHandler handler)
    {
        lock (lockObj)
        {
            // Prepares the delegate in advance, as PrePrepareMethod does for Cleanup, so it is
            // ready for shutdown-time invocation.
            RuntimeHelpers.PrepareDelegate(handler);
            base.Push(handler);
        }
    }
}

#pragma warning restore 1591 // Ignore missing documentation warnings
