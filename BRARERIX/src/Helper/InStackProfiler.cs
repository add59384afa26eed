/*
 * Times named code sections per thread and reports them as a tree of accumulated time and call
 * counts. Each thread gets its own ThreadLocalNodes, holding a root SectionNode and a current
 * node. StartSection descends to, or creates, a child of the current node and starts its
 * stopwatch. EndSection stops it and climbs back to the parent. Calls must nest and pair like
 * brackets, and Reset and DumpThreadStack only see the calling thread's tree.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace BRARERIX.Helper
{
    public static class InStackProfiler
    {
        // Node in the call stack
        private class SectionNode
        {
            public SectionNode Parent = null;
            public string Name;
            private int CallCount = 0;
            /// <summary>
            /// Children are keyed by name, so repeating a section under the same parent accumulates
            /// into one node, while the same name under a different parent gets its own node.
            /// </summary>
            public Dictionary<string, SectionNode> SubNodes = new Dictionary<string, SectionNode>();

            private Stopwatch Timer = new Stopwatch();

            public SectionNode(SectionNode parent, string name)
            {
                this.Parent = parent;
                this.Name = name;
            }

            public void StartTimer()
            {
                Timer.Start();
            }

            public void StopTimer()
            {
                Timer.Stop();
                // A call is counted only on stop, so a section that is still running adds to the
                // time but not yet to the count.
                ++CallCount;
            }

            public void Reset()
            {
                Timer.Reset();
                CallCount = 0;

                foreach (var node in SubNodes.Values)
                {
                    node.Reset();
                }
            }

            // Find and start node that corresponding to this section
            // Create one if necessary
            public SectionNode StartSubSection(string name)
            {
                SectionNode node;
                if (!SubNodes.TryGetValue(name, out node))
                {
                    node = new SectionNode(this, name);
                    SubNodes.Add(name, node);
                }

                node.StartTimer();

                return node;
            }

            /// <summary>
            /// At the root Parent is null, so an EndSection without a matching StartSection leaves
            /// the thread's current node null, and its next StartSection or EndSection throws a
            /// NullReferenceException.
            /// </summary>
            public SectionNode StopSubSection()
            {
                StopTimer();
                return Parent;
            }

            public void Dump(int depth, DumpCallback cb)
            {
                // The root and sections never stopped are skipped, but their children are still
                // visited. Example: with a Stopwatch frequency of 10,000,000 and 25,000 elapsed
                // ticks, the report is 1,000,000 * 25,000 / 10,000,000 = 2,500 microseconds.
                if (Parent != null && CallCount > 0)
                {
                    long elapsedTimeInMicroseconds = 1000L * 1000L * Timer.ElapsedTicks / Stopwatch.Frequency;   // ticks -> microseconds
                    cb.Invoke(depth, Name, elapsedTimeInMicroseconds, CallCount);
                }

                foreach (var node in SubNodes.Values)
                {
                    node.Dump(depth + 1, cb);
                }
            }
        }  // class SectionNode


        // Thread local storage of the section nodes of a thread
        class ThreadLocalNodes
        {
            private SectionNode RootNode;
            private SectionNode CurrentNode;

            public ThreadLocalNodes()
            {
                // The root name includes the thread's name, which is null for unnamed threads, and
                // the concatenation then gives just Root_.
                CurrentNode = RootNode = new SectionNode(null, "Root_" + Thread.CurrentThread.Name);
            }

            internal void StartSection(string name)
            {
                CurrentNode = CurrentNode.StartSubSection(name);
            }

            internal void EndSection()
            {
                CurrentNode = CurrentNode.StopSubSection();
            }

            internal void Reset()
            {
                RootNode.Reset();
            }

            internal void DumpThreadStack(DumpCallback dumpOperator)
            {
                // Let's search up to real root because sometimes maybe user is trying
                // to dump stack for some section and other section is still running.
                var rootNode = RootNode;
                while (rootNode.Parent != null)
                {
                    rootNode = rootNode.Parent;
                }

                // Starting at depth -1 means the root itself is not reported, since it has no
                // parent, and top-level sections arrive at depth 0.
                rootNode.Dump(-1, dumpOperator);
            }
        }  // class ThreadLocalNodes

        private static ThreadLocal<ThreadLocalNodes> ThreadNodes =
            new ThreadLocal<ThreadLocalNodes>(() => new ThreadLocalNodes());

        // Call this to start timer for a named section
        public static void StartSection(string name)
        {
            ThreadNodes.Value.StartSection(name);
        }

        // Call this to stop timer for last started section
        public static void EndSection()
        {
            ThreadNodes.Value.EndSection();
        }

        // Reset timer to initial status
        public static void Reset()
        {
            ThreadNodes.Value.Reset();
        }

        // Set this to false to disable dumping
        public static bool Enabled { get; set; }

        public delegate void DumpCallback(int depth, string sectionName, long accumulatedTimeInMicroSeconds, int callCount);

        /// <summary>
        /// Dump accumulated times and call counts of all named sections
        /// </summary>
        /// <param name="dumpOperator"></param>
        public static void DumpThreadStack(DumpCallback dumpOperator)
        {
            // Enabled is an auto-property that defaults to false, so nothing is reported until it
            // is set to true; timing runs either way.
            if (!Enabled)
            {
                return;
            }

            ThreadNodes.Value.DumpThreadStack(dumpOperator);
        }


    }  // class InStackProfiler
}
