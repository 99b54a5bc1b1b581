/*
 * Wraps Monitor locking of one target object in a disposable. The constructor blocks until the
 * lock is held. isLocked records ownership, so repeated acquire calls do nothing while the lock is
 * held, and Release exits the monitor only when held. The Acquire variants throw on timeout and
 * the TryAcquire variants return false, and Dispose releases.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

/// <summary>
/// Holds a monitor lock on an object and releases it when disposed.
/// </summary>
internal class MonitorLock : IDisposable
{
    /// <summary>
    /// The HRESULT that Marshal.GetExceptionForHR turns into the exception thrown when an Acquire
    /// call times out.
    /// </summary>
    private const int WaitTimeoutHResult = unchecked((int)0x80070102);

    private object lockedObject;
    private bool isLocked;

    public MonitorLock(object target)
    {
        lockedObject = target;
        isLocked = false;
        // An infinite wait, so construction does not return until the lock is taken.
        Acquire(Timeout.Infinite);
    }

    private void Unlock()
    {
        Release();
    }

    public bool HasLock()
    {
        return isLocked;
    }

    public string StatusText()
    {
        string text;
        if (isLocked)
        {
            text = LockState.Locked;
        }
        else
        {
            text = LockState.Unlocked;
        }
        return text;
    }

    public void Acquire(TimeSpan timeout)
    {
        if (!isLocked)
        {
            // TryEnter sets isLocked through the ref only if it entered. Because an owned lock
            // skips this call, the monitor is never entered twice and one Release balances it.
            Monitor.TryEnter(lockedObject, timeout, ref isLocked);
            if (!isLocked)
            {
                throw Marshal.GetExceptionForHR(WaitTimeoutHResult);
            }
        }
    }

    /// <summary>
    /// Behaves the same as Acquire(Timeout.Infinite).
    /// </summary>
    public void AcquireIndefinitely()
    {
        if (!isLocked)
        {
            Monitor.TryEnter(lockedObject, Timeout.Infinite, ref isLocked);
            if (!isLocked)
            {
                throw Marshal.GetExceptionForHR(WaitTimeoutHResult);
            }
        }
    }

    public void Acquire(int timeout)
    {
        if (!isLocked)
        {
            Monitor.TryEnter(lockedObject, timeout, ref isLocked);
            if (!isLocked)
            {
                throw Marshal.GetExceptionForHR(WaitTimeoutHResult);
            }
        }
    }

    /// <summary>
    /// Returns true at once when already held; otherwise returns false instead of throwing on
    /// timeout.
    /// </summary>
    public bool TryAcquire(TimeSpan timeout)
    {
        if (!isLocked)
        {
            Monitor.TryEnter(lockedObject, timeout, ref isLocked);
            if (!isLocked)
            {
                return false;
            }
        }
        return true;
    }

    public bool TryAcquire(int timeout)
    {
        if (!isLocked)
        {
            Monitor.TryEnter(lockedObject, timeout, ref isLocked);
            if (!isLocked)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Does nothing when the lock is not held, so calling Release and then Dispose exits the
    /// monitor only once.
    /// </summary>
    public void Release()
    {
        if (isLocked)
        {
            Monitor.Exit(lockedObject);
            isLocked = false;
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            Release();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
