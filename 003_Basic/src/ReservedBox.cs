/// <summary>
/// A full box of the null media header type with no fields, so WriteContent writes nothing.
/// </summary>
public class ReservedBox : FullBox {
	public ReservedBox() : base(12, Mp4BoxTypes.NullMediaHeaderType) {
	}
	public ReservedBox(uint size, BoxStream stream) : base(size, Mp4BoxTypes.NullMediaHeaderType, 0, stream) {
	}
	public override void WriteContent(BoxStream stream) {
	}
}
