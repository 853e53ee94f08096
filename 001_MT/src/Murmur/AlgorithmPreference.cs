/*
 * Algorithm choice: Auto is 0, X64 is 1 and X86 is 2.
 */
namespace Murmur {
	public enum AlgorithmPreference {
		Auto,
		X64,
		X86
	}
}
