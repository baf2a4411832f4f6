using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Galvoza.Core.Utilities
{
    ///<summary>
    /// Helper class implementig Circular buffer
    /// this has a fixed queue size with fixed number of slots
    /// if Queue is empty and a consumer tries to access, thread gets suspended until data is added.
    /// if Queue is full and producer tries to add data, thread will be blocked until a new item is 
    /// released in the Queue.
    ///</summary>
    public class BoundedBuffer<T>
    {
        private int m_consumersWaiting = 0;
        private int m_producersWaiting = 0;

        /// <summary>
        /// The constructor overwrites this default of 256.
        /// </summary>
        private readonly int s_maxBufferSize = 256;
        private Queue<T> m_queue = new Queue<T>();

        public  BoundedBuffer(int queueLen)
        {
            s_maxBufferSize = queueLen; 
        }
        ///<summary>
        ///Adds an item to the Queue 
        ///<para>If the Queue is full, producer thread will get blocked until CB vacates.</para>
        /// </summary>
        ///<param name="obj">item to add to CB</param>
        public void Enqueue(T obj)
        {
            lock (m_queue)
            {
                // Blocks once queueLen items are held, so the capacity equals queueLen.
                while (m_queue.Count == s_maxBufferSize)
                {
                    // full ... must wait
                    m_producersWaiting++;
                    Monitor.Wait(m_queue);
                    m_producersWaiting--;
                }//while 

                m_queue.Enqueue(obj);
                if (m_consumersWaiting > 0)
                {
                    // PulseAll wakes every waiter, producers included; each rechecks its loop
                    // condition, so waking the wrong kind is harmless.
                    Monitor.PulseAll(m_queue);
                }
            }//lock


        }//Enqueue
        /// <summary>
        /// Retrieves & Removes an item from the CB.
        /// if the CB is empty the thread will get suspended until an item is added by the producer.
        /// </summary>
        public T Dequeue()
        {
            T obj;

            lock (m_queue)
            {
                // The while loop, not an if, is needed because another consumer may take the item
                // between the pulse and this thread getting the lock back.
                while (m_queue.Count == 0)
                {
                    m_consumersWaiting++;
                    Monitor.Wait(m_queue);
                    m_consumersWaiting--;
                }//while 

                obj = m_queue.Dequeue();

                if (m_producersWaiting > 0)
                {
                    Monitor.PulseAll(m_queue);
                }

                return obj;
            }//lock
        }//Dequeue
    }//BoundedBuffer
}//namespace
