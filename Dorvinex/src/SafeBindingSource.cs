/*
 * Overrides the list-reading and list-changing members of BindingSource so that each call runs
 * inside a lock on SyncRoot and then defers to the base implementation. Results are stored in a
 * local inside the lock and returned only after it is released. Any other code that locks the same
 * SyncRoot object waits on these calls. Each override takes the lock on its own, so a series of
 * calls is not held under one lock.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

/// <summary>
/// A thread safe version of the BindingSource class.
/// </summary>
public class SafeBindingSource : BindingSource
{
    #region Constructors

    /// <summary>
    /// Both constructors only pass their arguments on to BindingSource; this class has no state of
    /// its own to set up.
    /// </summary>
    public SafeBindingSource(IContainer container) :
        base(container)
    {
    }

    public SafeBindingSource(object dataSource, string dataMember) :
        base(dataSource, dataMember)
    {
    }
    #endregion Constructors

    #region Methods
    public override int Add(object value)
    {
        int result;
        // SyncRoot is the lock object in every override here, so Add waits while another thread is
        // inside any of them.
        lock (this.SyncRoot)
        {
            result = base.Add(value);
        }
        return result;
    }

    public override void Clear()
    {
        lock (this.SyncRoot)
        {
            base.Clear();
        }
    }

    public override int IndexOf(object value)
    {
        int result;
        lock (this.SyncRoot)
        {
            result = base.IndexOf(value);
        }
        return result;
    }

    public override void Insert(int index, object value)
    {
        lock (this.SyncRoot)
        {
            base.Insert(index, value);
        }
    }

    public override void Remove(object value)
    {
        lock (this.SyncRoot)
        {
            base.Remove(value);
        }
    }

    public override void RemoveAt(int index)
    {
        lock (this.SyncRoot)
        {
            base.RemoveAt(index);
        }
    }
    #endregion Methods

    #region Accessors
    public override int Count
    {
        get
        {
            int result;
            lock (this.SyncRoot)
            {
                result = base.Count;
            }
            return result;
        }
    }

    public override object this[int index]
    {
        get
        {
            object result;
            lock (this.SyncRoot)
            {
                result = base[index];
            }
            return result;
        }
        set
        {
            lock (this.SyncRoot)
            {
                base[index] = value;
            }
        }
    }

    public override IEnumerator GetEnumerator()
    {
        IEnumerator result;
        // Only the creation of the enumerator is locked; stepping through it later happens after
        // the lock has been released.
        lock (this.SyncRoot)
        {
            result = base.GetEnumerator();
        }
        return result;
    }
    #endregion Accessors
}
