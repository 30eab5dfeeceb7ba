/// <summary>
/// Callback that tests a DecoderSession and returns true or false.
/// </summary>
public delegate bool DecoderPredicate(DecoderSession decoder);
