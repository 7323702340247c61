/*
 * Exposes fixed build flags, with DEBUG false and RELEASE true.
 */
namespace com.amazon.kcp.Internal{public sealed class KCPBuildInfo
{
public static readonly bool DEBUG=false;
public static readonly bool RELEASE=true;
}}
