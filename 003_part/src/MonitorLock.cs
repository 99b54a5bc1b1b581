/*
 * Holds a Monitor lock on a given object for the life of the instance: the constructor waits
 * without limit to acquire it and Dispose releases it, which fits a using block. The isAcquired
 * flag records whether this instance holds the lock. Enter and TryEnter do nothing when the flag
 * is set, and Exit releases only when it is, so one instance never holds the monitor more than
 * once.
 */
using System;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Threading;

internal class MonitorLock : IDisposable
{
    private object lockObj;
    private bool isAcquired;
    public MonitorLock(object lockObj)
    {
        this.lockObj = lockObj;
        this.isAcquired = false;
        // -1 means wait indefinitely.
        Enter(-1);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool IsLockHeld()
    {
        return this.isAcquired;
    }
    public string GetStateText()
    {
        return this.isAcquired ? StringConstants.Empty : StringConstants.Null;
    }
    public void Enter(TimeSpan timeout)
    {
        if (false == this.isAcquired)
        {
            // Passing the flag by ref lets Monitor set it only when the lock was actually taken.
            Monitor.TryEnter(this.lockObj, timeout, ref this.isAcquired);
            if (false == this.isAcquired)
            {
                // On timeout, throws the exception that Marshal maps from this fixed HRESULT.
                throw Marshal.GetExceptionForHR(-2147024638);
            }
        }
    }
    public void Enter()
    {
        if (false == this.isAcquired)
        {
            Monitor.TryEnter(this.lockObj, -1, ref this.isAcquired);
            if (false == this.isAcquired)
            {
                throw Marshal.GetExceptionForHR(-2147024638);
            }
        }
    }
    public void Enter(int millisecondsTimeout)
    {
        if (false == this.isAcquired)
        {
            Monitor.TryEnter(this.lockObj, millisecondsTimeout, ref this.isAcquired);
            if (false == this.isAcquired)
            {
                throw Marshal.GetExceptionForHR(-2147024638);
            }
        }
    }
    [return: MarshalAs(UnmanagedType.U1)]
    public bool TryEnter(TimeSpan timeout)
    {
        if (false == this.isAcquired)
        {
            Monitor.TryEnter(this.lockObj, timeout, ref this.isAcquired);
            if (false == this.isAcquired)
            {
                return false;
            }
        }
        // Also returns true when this instance already held the lock.
        return true;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    public bool TryEnter(int millisecondsTimeout)
    {
        if (false == this.isAcquired)
        {
            Monitor.TryEnter(this.lockObj, millisecondsTimeout, ref this.isAcquired);
            if (false == this.isAcquired)
            {
                return false;
            }
        }
        return true;
    }
    public void Exit()
    {
        if (this.isAcquired)
        {
            Monitor.Exit(this.lockObj);
            // Cleared so that a second Exit or Dispose does not release the monitor again.
            this.isAcquired = false;
        }
    }
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            Exit();
        }
    }
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
