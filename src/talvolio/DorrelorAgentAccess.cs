/*
 * Keeps a registry of discovered agents, each served by three background SNMP workers on their own
 * threads: user-interface data, accounting and status. The constructor skips agents already
 * registered, starts the workers with itself as argument, waits for three semaphore releases and
 * only then registers itself. It signals the caller's wait handle in both the duplicate and the
 * new case. Abort stops and joins one entry's threads and unregisters it, and endAll does this for
 * every entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace talvolio
{
    class DorrelorAgentAccess : IDisposable
    {
        /// <summary>
        /// Shared by all instances and guarded by locking the list itself.
        /// </summary>
        static List<DorrelorAgentAccess> _list = new List<DorrelorAgentAccess>();

        public De.Lantavo.BroadcastSearch.LantavoDorrelorAgent agent;
        /// <summary>
        /// Counts start signals; it exists only while the constructor runs and is set to null
        /// afterwards.
        /// </summary>
        public Semaphore startSemaphore;

        private Thread UiDataThread;
        private Thread AccountingThread;
        private Thread StatusThread;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (startSemaphore != null)
                startSemaphore.Dispose();
        }

        public static void endAll()
        {
            // Iterates a copy because Abort removes the entry from _list, and removing from a List
            // during enumeration throws.
            foreach (var x in _list.ToArray())
            {
                x.Abort();
            }
        }
        public DorrelorAgentAccess(De.Lantavo.BroadcastSearch.LantavoDorrelorAgent vka, EventWaitHandle ewh)
        {
            lock (_list)
            {
                // An agent already registered by IP or unique id gets no new workers, and the
                // caller's handle is still set so the caller is not left waiting.
                if (FindDorrelorAgentAccess(vka) != null)
                {
                    ewh.Set();
                    return;
                }
            }

            agent = vka;
            // The initial count is 0 and the maximum 3, allowing one release for each of the three
            // threads.
            startSemaphore = new Semaphore(0, 3);
            UiDataThread = new Thread(DrarezoPrinterInfo.DoSnmpWork<drarezoPdUiData>);
            UiDataThread.Name = "SNMP<drarezoPdUiData>";
            UiDataThread.Start(this);
            AccountingThread = new Thread(DrarezoPrinterInfo.DoSnmpWork<drarezoAccountingInfo>);
            AccountingThread.Name = "SNMP<drarezoAccountingInfo>";
            AccountingThread.Start(this);
            StatusThread = new Thread(DrarezoPrinterInfo.DoSnmpWork<drarezoStatusInfo>);
            StatusThread.Name = "SNMP<drarezoStatusInfo>";
            StatusThread.Start(this);
            // Blocks the constructing thread until three releases have arrived; the entry becomes
            // findable only after this.
            startSemaphore.WaitOne();
            startSemaphore.WaitOne();
            startSemaphore.WaitOne();
            startSemaphore.Dispose();
            startSemaphore = null;
            lock (_list)
            {
                _list.Add(this);
            }
            ewh.Set();
        }

        public void Abort()
        {
            // All three threads are aborted first and joined afterwards, so their shutdowns
            // overlap instead of running one after another.
            if (UiDataThread != null)
                UiDataThread.Abort();
            if (AccountingThread != null)
                AccountingThread.Abort();
            if (StatusThread != null)
                StatusThread.Abort();
            if (UiDataThread != null)
                UiDataThread.Join();
            if (AccountingThread != null)
                AccountingThread.Join();
            if (StatusThread != null)
                StatusThread.Join();
            lock (_list)
            {
                _list.Remove(this);
            }
        }

        public static DorrelorAgentAccess FindDorrelorAgentAccess(De.Lantavo.BroadcastSearch.LantavoDorrelorAgent agent)
        {
            if (agent == null) return null;                   
            lock (_list)
            {
                foreach (DorrelorAgentAccess kia in _list)
                {
                    // An IP match wins; otherwise the unique ids are compared element by element
                    // with SequenceEqual, when both agents have one.
                    if (agent.IpAddress != null && kia.agent.IpAddress == agent.IpAddress)
                    {
                        return kia;
                    }

                    var uniqueId = agent.GetUniqueId();
                    if (uniqueId != null && kia.agent.GetUniqueId() != null && kia.agent.GetUniqueId().SequenceEqual(uniqueId))
                    {
                        return kia;
                    }
                }
                return null;
            }
        }
    }
}
