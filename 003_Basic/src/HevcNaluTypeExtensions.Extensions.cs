/*
 * Classifies HEVC NAL unit types by comparing them against ranges and members of the HevcNaluType
 * enum, so each range test depends on that enum's numeric order.
 */
using Basic.Parsing.ContentLevel.HEVC;

internal static class HevcNaluTypeExtensions {
	public static bool IsVCL(this HevcNaluType type) {
		// Every type ordered below NAL_VPS counts as VCL.
		return type < HevcNaluType.NAL_VPS;
	}

	public static bool IsIRAP(this HevcNaluType type) {
		return type >= HevcNaluType.NAL_BLA_W_LP && type <= HevcNaluType.NAL_CRA;
	}

	public static bool IsBLA(this HevcNaluType type) {
		return
			type == HevcNaluType.NAL_BLA_W_RADL ||
			type == HevcNaluType.NAL_BLA_W_LP ||
			type == HevcNaluType.NAL_BLA_N_LP;
	}

	/// <summary>
	/// True for the NAL_VPS through NAL_AUD range, both SEI types, and any type Truncated accepts;
	/// &amp;&amp; binds tighter than ||.
	/// </summary>
	public static bool Continuation(this HevcNaluType type) {
		return
			type >= HevcNaluType.NAL_VPS &&
			type <= HevcNaluType.NAL_AUD ||
			type == HevcNaluType.NAL_SEI_PREFIX ||
			type == HevcNaluType.NAL_SEI_SUFFIX ||
			type.Truncated();
	}

	public static bool Truncated(this HevcNaluType type) {
		return
			type >= HevcNaluType.NAL_RSV_VCL41 &&
			type <= HevcNaluType.NAL_RSV_VCL44 ||
			type >= HevcNaluType.NAL_UNSPEC48 &&
			type <= HevcNaluType.NAL_UNSPEC55;
	}

	/// <summary>
	/// Accepts everything up to NAL_RASL_R plus the same range IsIRAP tests.
	/// </summary>
	public static bool IsSkippable(this HevcNaluType type) {
		return
			type <= HevcNaluType.NAL_RASL_R ||
			type >= HevcNaluType.NAL_BLA_W_LP &&
			type <= HevcNaluType.NAL_CRA;
	}
}
