/*
 * Keeps wait nodes in a singly linked list from head_ to tail_. insert appends at the tail,
 * extract removes from the head, and putBack pushes a node back onto the front. The query methods
 * walk the whole list and count or report only nodes whose waiting flag is set. Nothing here takes
 * a lock.
 */
using System;
using System.Threading;

using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;

namespace edu.pelsaro.mathcs.backport.java.util.concurrent.helpers
{

/// <summary>
/// First-in-first-out wait queue, using linked nodes.
/// Queuing is FIFO, but subclasses can override mechanics to remove
/// nodes/threads in the middle of the queue on timeouts, interrupts,
/// cancellations, etc.
/// </summary>
public class FIFOWaitQueue : WaitQueue
{
    private const long serialVersionUID = 2416444691925378811L;

    protected internal WaitNode head_;
    protected internal WaitNode tail_;

    public override WaitNode extract()
    {
        if (head_ == null)
        {
            return null;
        }

        WaitNode w = head_;
        head_ = w.next;
        // When the list empties, tail_ must also be cleared, or the next insert would link onto a
        // node that was already removed.
        if (head_ == null)
        {
            tail_ = null;
        }

        // Clearing next stops the returned node from still pointing into the queue.
        w.next = null;
        return w;
    }

    public override int getLength()
    {
        int n = 0;

        for (WaitNode w = head_; w != null; w = w.next)
        {
            if (w.waiting)
            {
                ++n;
            }
        }

        return n;
    }

    public override Collection getWaitingThreads()
    {
        List list = new ArrayList();

        for (WaitNode w = head_; w != null; w = w.next)
        {
            if (w.waiting)
            {
                list.add(w.owner);
            }
        }

        return list;
    }

    public override bool hasNodes()
    {
        return head_ != null;
    }

    public override void insert(WaitNode w)
    {
        if (tail_ == null)
        {
            head_ = tail_ = w;
        }
        else
        {
            tail_.next = w;
            tail_ = w;
        }
    }

    public override bool isWaiting(Thread thread)
    {
        if (thread == null)
        {
            throw new NullReferenceException();
        }

        for (WaitNode w = head_; w != null; w = w.next)
        {
            // Nodes whose waiting flag is cleared stay linked in the list, but this loop and the
            // two counting walks skip them.
            if (w.waiting && (object) w.owner == (object) thread)
            {
                return true;
            }
        }

        return false;
    }

    public override void putBack(WaitNode w)
    {
        w.next = head_;
        head_ = w;
        // A node put back into an empty queue becomes both the head and the tail.
        if (tail_ == null)
        {
            tail_ = w;
        }
    }
}

}
