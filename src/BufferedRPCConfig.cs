/*
 * Holds an RPC name, a reliability flag and a pooled uLink stream together.
 */
using uLink;

public struct BufferedRPCConfig
{
	public string RPCName;
	public bool IsReliable;
	public BitStreamPooled Stream;
}
