/*
 * Defines sync steps as bit flags, where FORCED_UPLOAD_JOURNAL is 32|1 and PROCESS_TODO is 32|8|1.
 * isSubset holds when semanticDifference leaves no bit of a outside b.
 */
namespace com.amazon.kcp.application.sync.Internal{public class SyncStep
{public const int DOWNLOAD_LPR=16;
public const int FORCED=32;
public const int FORCED_UPLOAD_JOURNAL=33;
public const int PROCESS_TODO=41;
public const int SYNC_METADATA=2;
public const int UPLOAD_JOURNAL=1;
public static bool isSubset(long a, long b)
{return semanticDifference(a, b)==0L;
}public static long semanticDifference(long a, long b)
{long difference=a&~b;
long semanticDifference=difference;
// Bit 4 is never counted as a difference.
semanticDifference&=~4L;
// DOWNLOAD_LPR is forgiven when b shares any bit with PROCESS_TODO: with a=16 and b=1, the
// difference is 16, b&41 is 1, and the result is 0.
if ((difference&DOWNLOAD_LPR)!=0&&(b&PROCESS_TODO)!=0)
{semanticDifference^=DOWNLOAD_LPR;
}return semanticDifference;
}}}
