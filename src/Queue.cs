using System.Collections.Generic;
using System.Threading;

namespace Circuit
{
    // Not an ideal solution, multiple producer single consumer queue
    // Optimized for low contention and producer latency.
    public class Queue<T>
    {

        private class Node
        {
            public Node Next;
            public T Value;
        }

        private Node _head;
        private Node _tail;

        readonly object _lock = new object();
        readonly AutoResetEvent _newNodeEvent = new AutoResetEvent(false);

        public Queue ()
        {
            _head = _tail = null;
        }

        /// <summary>
        /// Blocks until a value is available. Only one consumer is supported.
        /// </summary>
        public T Get ()
        {

            Node prevHead;
            T value;
            for(;;) {
                prevHead = null;

                // acquire the lock, pull off the head if non null and set head to head->next
                lock (_lock) {
                    if (_head != null) {
                        prevHead = _head;
                        _head = prevHead.Next;
                    }
                }

                if (prevHead != null) {
                    value = prevHead.Value;
                    break;
                }

                // The auto-reset event may have been set for several adds at once, so the loop
                // checks the list again before waiting.
                _newNodeEvent.WaitOne ();
            }

            return value;

        }

        public void Add(T value)
        {

            Node newTail = new Node {Next = null, Value = value};

            lock (_lock) {
                if (_head == null) {
                    _head = _tail = newTail;
                } else {
                    // _tail is not cleared when _head empties, but it is reset here as soon as
                    // _head is null.
                    _tail.Next = newTail;
                    _tail = newTail;
                }
            }
            // The signal is sent outside the lock to keep producer hold time short.
            _newNodeEvent.Set ();
        }
    }
}
