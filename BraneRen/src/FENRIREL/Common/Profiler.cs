/*
 * Collects timing profiles for methods and named blocks, plus counters and running sums keyed by
 * string, in one lazily created shared Profiler, and writes them to the log sorted largest first.
 * The static Enter/Leave methods find or create a Profile for a key and call its enter or leave,
 * so each Enter should be matched by a Leave with the same function or block name. ProfileSpecial
 * either counts calls per id or adds values per id. Because of the Conditional attribute, calls to
 * the public static methods are dropped at compile time unless the calling code defines
 * PROFILINGENABLED.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;

namespace FENRIREL.Common
{
    class Profiler
    {
        /// <summary>
        /// Created on first read of Instance and reused after that; all profiles and counters live
        /// in this one object.
        /// </summary>
        private static Profiler _instance;
        /// <summary>
        /// Method names and "block_"-prefixed block names share this dictionary, so the prefix
        /// keeps a block from merging with a method of the same name.
        /// </summary>
        private Dictionary<String, Profile> _Profiles = new Dictionary<string, Profile>();
        private Dictionary<String, int> _SpecialCnt = new Dictionary<string, int>();
        private Dictionary<String, long> _SpecialCntSum = new Dictionary<string, long>();

        protected Profiler()
        {
        }

        public static Profiler Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new Profiler();
                return _instance;
            }
        }

        /// <summary>
        /// NoInlining keeps this method as its own stack frame, so StackFrame(1) below points at
        /// the method that called EnterFunction and not one level further up.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [Conditional("PROFILINGENABLED")]
        static public void EnterFunction()
        {
            // Frame 1 is the caller; the true argument asks for file and line information as well.
            StackFrame stack = new StackFrame(1, true);
            Profiler.Instance.monitor(stack, true);
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [Conditional("PROFILINGENABLED")]
        static public void EnterBlock(string blockName)
        {
            Profiler.Instance.monitor(blockName, true);
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [Conditional("PROFILINGENABLED")]
        static public void LeaveFunction()
        {
            // Must resolve to the same method as the matching EnterFunction so that leave reaches
            // the same Profile.
            StackFrame stack = new StackFrame(1, true);
            Profiler.Instance.monitor(stack, false);
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [Conditional("PROFILINGENABLED")]
        static public void LeaveBlock(string blockName)
        {
            Profiler.Instance.monitor(blockName, false);
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [Conditional("PROFILINGENABLED")]
        static public void ProfileSpecial(string id)
        {
            Profiler.Instance.addSpecialCnt(id);
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [Conditional("PROFILINGENABLED")]
        static public void ProfileSpecial(string id, long value)
        {
            Profiler.Instance.addSpecialCntSum(id, value);
        }

        [Conditional("PROFILINGENABLED")]
        static public void ShowInfo()
        {
            Profiler profiler = Instance;
            // Each of the three sections is written only when it has entries.
            if (0 < profiler._Profiles.Count)
            {
                Log.LogLine(Log.Lvl.Info, "FUNCTIONS:", true, Log.OutputType.All);
                List<KeyValuePair<string, Profile>> list = profiler._Profiles.ToList();
                list.Sort(
                    delegate(KeyValuePair<string, Profile> firstPair,
                    KeyValuePair<string, Profile> nextPair)
                    {
                        // Reversed operands give a descending order, so the method with the most
                        // total ticks is listed first.
                        return (int)nextPair.Value.total_ticks - (int)firstPair.Value.total_ticks;
                    }
                );

                // Arguments 1 to 3 are right-aligned into fixed widths and the name (argument 0)
                // comes last, so names of any length do not shift the numbers.
                Log.LogLine(Log.Lvl.Info, string.Format("{1, 10} {2, 9} {3, 12}: {0}", "Function name", "#calls", "avg ticks", "total ticks"), true, Log.OutputType.All);
                foreach (KeyValuePair<string, Profile> pair in list)
                {
                    // The last column is total_ticks divided by Stopwatch.Frequency, which is the
                    // number of Stopwatch ticks per second.
                    Log.LogLine(Log.Lvl.Info, string.Format("{1, 10} {2, 9} {3, 12}: {0}", pair.Key, pair.Value.calls, pair.Value.avg_ticks, ((float)pair.Value.total_ticks / (float)Stopwatch.Frequency)), true, Log.OutputType.All);
                }
            }

            if (0 < profiler._SpecialCnt.Count)
            {
                Log.LogLine(Log.Lvl.Info, "SPECIALS:", true, Log.OutputType.All);
                List<KeyValuePair<string, int>> list = profiler._SpecialCnt.ToList();
                list.Sort(
                    delegate(KeyValuePair<string, int> firstPair,
                    KeyValuePair<string, int> nextPair)
                    {
                        // Descending by count; for example counts 3 and 10 put the id with 10
                        // first.
                        return nextPair.Value - firstPair.Value;
                    }
                );

                foreach (KeyValuePair<string, int> pair in list)
                {
                    Log.LogLine(Log.Lvl.Info, string.Format("{1, 10} : {0}", pair.Key, pair.Value), true, Log.OutputType.All);
                }
            }

            if (0 < profiler._SpecialCntSum.Count)
            {
                Log.LogLine(Log.Lvl.Info, "SPECIALS SUM:", true, Log.OutputType.All);
                List<KeyValuePair<string, long>> list = profiler._SpecialCntSum.ToList();
                list.Sort(
                    delegate(KeyValuePair<string, long> firstPair,
                    KeyValuePair<string, long> nextPair)
                    {
                        // CompareTo with reversed operands sorts the long sums in descending
                        // order.
                        return nextPair.Value.CompareTo(firstPair.Value);
                    }
                );

                foreach (KeyValuePair<string, long> pair in list)
                {
                    Log.LogLine(Log.Lvl.Info, string.Format("{1, 10} : {0}", pair.Key, pair.Value), true, Log.OutputType.All);
                }
            }
        }

        private void monitor(string blockName, bool enter)
        {
            // Name of the key in _Profiles; EnterBlock("x") and LeaveBlock("x") both reach
            // "block_x".
            string name = "block_" + blockName;
                
            // add a new profile if it doesn't exist
            if (!_Profiles.ContainsKey(name))
                _Profiles.Add(name, new Profile());

            if (enter)           
                _Profiles[name].enter();
            else
                _Profiles[name].leave();
        }

        private void monitor(StackFrame stack, bool enter)
        {
            // get function name
            string name = stack.GetMethod().Name;
            // Keys use the bare method name, so methods with the same name in different types
            // share one profile; only constructors, whose name is ".ctor", are keyed by "new "
            // plus the declaring type's full name.
            Type t = stack.GetMethod().DeclaringType;
            // handle constructors
            if (".ctor" == name)
                name = "new " + t.FullName;

            // add a new profile if it doesn't exist
            if (!_Profiles.ContainsKey(name))
                _Profiles.Add(name, new Profile());

            // The Profile is created before this, so a Leave for a key never entered still finds
            // an entry.
            if (enter)
                _Profiles[name].enter();
            else
                _Profiles[name].leave();
        }

        private void addSpecialCnt(string functionName)
        {
            // add a new counter if it doesn't exist
            if (!_SpecialCnt.ContainsKey(functionName))
            {
                // The first call for an id stores 1 and later calls add one, so three calls with
                // "x" give 3.
                _SpecialCnt.Add(functionName, 1);
            }
            else
                _SpecialCnt[functionName]++;
        }

        private void addSpecialCntSum(string functionName,long value)
        {
            // add a new counter if it doesn't exist
            if (!_SpecialCntSum.ContainsKey(functionName))
            {
                // The first value starts the sum and later values are added, so ("x", 5) then
                // ("x", 7) give 12.
                _SpecialCntSum.Add(functionName, value);
            }
            else
                _SpecialCntSum[functionName]+=value;
        }
    }
}
