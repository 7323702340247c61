/*
 * Holds three static feature switches that are set once, when the class is first used: test hooks
 * follow the debug build flag, and both performance switches are false.
 */
namespace com.amazon.kcp.Internal
{
    public class KCPConditionalLinking
    {
        public static readonly bool PERFORMANCE_COUNTERS;
        public static readonly bool PERFORMANCE_PROFILING;
        public static readonly bool TEST_HOOKS;

        static KCPConditionalLinking()
        {
            TEST_HOOKS = KCPBuildInfo.DEBUG;
            bool flag = KCPBuildInfo.RELEASE;
            PERFORMANCE_PROFILING = false;
            flag = KCPBuildInfo.RELEASE;
            PERFORMANCE_COUNTERS = false;
        }
    }
}
