internal class MxPegFrameFactory
{
	private readonly Gardalor.IBytesMemoryManager _bytesMemoryManager;

	public MxPegFrameFactory (Gardalor.IBytesMemoryManager bytesMemoryManager)
	{
		_bytesMemoryManager = bytesMemoryManager;
	}

	/// <param name="buffer">Буфер с данными</param>
	/// <param name="beginOffset">Смещение, по которому начинаются данные в буфере</param>
	public Gardalor.Frames.Video.RawMxPegFrame CreateFrame (byte[] buffer, int beginOffset, int length)
	{
		Gardalor.IReferencedBytes referencedBytes = _bytesMemoryManager.CreateReferencedBytesFrom(buffer, beginOffset, length);
		// A frame containing the "MXM" marker followed by a zero byte is treated as a P-frame;
		// otherwise it is an I-frame.
		if (ByteSearch.IndexOf(buffer, MxmMarker, beginOffset, length) == -1)
		{
			return new Gardalor.Frames.Video.RawMxPegIFrame(referencedBytes);
		}
		return new Gardalor.Frames.Video.RawMxPegPFrame(referencedBytes);
	}
	private static readonly byte[] MxmMarker = new byte[] { 77, 88, 77, 0 };
}

public class H264NalParser : H264FrameBuilder
{
	private readonly RateLimitedLogger _logger = new RateLimitedLogger(60000, false);
	private readonly System.Collections.Generic.Dictionary<int, byte[]> _pendingSps = new System.Collections.Generic.Dictionary<int, byte[]>();

	public H264NalParser (Gardalor.IBytesMemoryManager bytesMemoryManager)
	: base(bytesMemoryManager)
	{
	}

	protected override bool ShouldProcessNal (byte[] data, int offset, int length)
	{
		// A set top bit is the H.264 forbidden_zero_bit, so the unit is malformed and dropped.
		if (data[offset] >> 7 == 1)
		{
			_logger.ThrottledError("Nal unit skipped", "forbidden_zero_bit", false);
			return false;
		}

		int nal_ref_idc = data[offset] >> 5 & 0x03;
		int nal_unit_type = data[offset] & 0x1F;

		bool is_seq_or_pic_param_set = nal_unit_type == 5 // Coded slice of an IDR picture
				|| nal_unit_type == 7 // Sequence parameter set
				|| nal_unit_type == 8 // Picture parameter set
			;
		bool is_other = nal_unit_type == 6 // Supplemental enhancement information
					|| nal_unit_type == 9 // Access unit delimiter
					|| nal_unit_type == 10 // End of sequence
					|| nal_unit_type == 11 // End of stream
					|| nal_unit_type == 12 // Filler data
			;

		// Types outside both groups pass without a nal_ref_idc check.
		if (!is_seq_or_pic_param_set && !is_other)
			return true; // Other packets types

		// IDR slices and SPS/PPS must carry a nonzero nal_ref_idc, while SEI, delimiters, end
		// markers and filler must carry zero; any other pairing is rejected.
		if ((is_seq_or_pic_param_set && nal_ref_idc!= 0) || (is_other && nal_ref_idc == 0))
		{
			return true;
		}

		_logger.ThrottledError("Nal unit skipped", $"nal_ref_idc is not valid, nal_ref_idc={nal_ref_idc}, nal_unit_type={nal_unit_type}", false);
		return false;
	}

	protected override void OnSpsReceived(byte[] data, int offset, int length, int sps_id)
	{
		byte[] sps;
		// A first-seen SPS is only held as pending; it reaches SpsById when a PPS that refers to
		// it arrives.
		if (!SpsById.TryGetValue(sps_id, out sps))
		{
			sps = new byte[length];
			System.Buffer.BlockCopy(data, offset, sps, 0, length);
			_pendingSps[sps_id] = sps;
			return;
		}

		// Identical repeats are ignored, so unchanged parameter sets never trigger a rebuild.
		if (!ByteSearch.RangeEquals(sps, 0, sps.Length, data, offset, length))
		{
			// A changed SPS goes to a new array, so SpsById keeps the active bytes until a PPS
			// that refers to it arrives.
			sps = new byte[length];
			System.Buffer.BlockCopy(data, offset, sps, 0, length);
			_pendingSps[sps_id] = sps;
		}
	}

	protected override void OnPpsReceived(byte[] data, int offset, int length, int pps_id, int sps_id)
	{
		// A PPS is accepted only when its SPS is active or pending.
		if (!SpsById.ContainsKey(sps_id) && !_pendingSps.ContainsKey(sps_id))
		{
			_logger.ThrottledError("Nal unit skipped", $"PPS refers to a non-existing SPS, pps_id={pps_id}, sps_id={sps_id}", false);
			return;
		}

		byte[] pps;
		if (!PpsById.TryGetValue(pps_id, out pps))
		{
			pps = new byte[length];
			System.Buffer.BlockCopy(data, offset, pps, 0, length);
			PpsById.Add(pps_id, pps);
			ActivateParameterSets(sps_id);
			return;
		}

		// An identical PPS still activates a changed SPS that is pending for its id.
		if (!ByteSearch.RangeEquals(pps, 0, pps.Length, data, offset, length) || _pendingSps.ContainsKey(sps_id))
		{
			if (pps.Length != length)
			{
				pps = new byte[length];
			}
			System.Buffer.BlockCopy(data, offset, pps, 0, length);
			PpsById[pps_id] = pps;
			ActivateParameterSets(sps_id);
		}
	}

	/// <summary>
	/// Promotes the pending SPS for this id, if any, then rebuilds the parameter sets.
	/// </summary>
	private void ActivateParameterSets(int sps_id)
	{
		if (_pendingSps.ContainsKey(sps_id))
		{
			SpsById[sps_id] = _pendingSps[sps_id];
			_pendingSps.Remove(sps_id);
		}

		_logger.ThrottledInfo("H264. Initialize SPS/PPS", $"sps_count={SpsById.Count}, pps_count={PpsById.Count}", true);
		RebuildParameterSets();
	}
}
