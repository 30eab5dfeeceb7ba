/// <summary>
/// Defines the four-character type codes that tag boxes, each computed once during type
/// initialization by passing four characters to ByteConverter.ToFourCC; box classes pass them on,
/// as ChunkOffset64Box does with ChunkOffset64Type in both constructors. The fields are static
/// readonly rather than const because C# const cannot hold the result of a method call. Codes
/// shorter than four letters, such as 'url ', 'sdp ' and 'rtp ', carry a trailing space as their
/// fourth character, and upper- and lower-case letters are passed as written, as in 'avc1' and
/// 'avcC'.
/// </summary>
public static class Mp4BoxTypes
{
    public static readonly uint IdentifierType = ByteConverter.
        ToFourCC('8', 'i', 'd', ' ');

    public static readonly uint AppleLosslessType = ByteConverter.
        ToFourCC('a', 'l', 'a', 'c');

    public static readonly uint AliasType = ByteConverter.
        ToFourCC('a', 'l', 'i', 's');

    public static readonly uint AvcSampleEntryType = ByteConverter.
        ToFourCC('a', 'v', 'c', '1');

    public static readonly uint AvcConfigType = ByteConverter.
        ToFourCC('a', 'v', 'c', 'C');

    public static readonly uint ContentDescribesType = ByteConverter.
        ToFourCC('c', 'd', 's', 'c');

    public static readonly uint ChapterReferenceType = ByteConverter.
        ToFourCC('c', 'h', 'a', 'p');

    public static readonly uint ChunkOffset64Type = ByteConverter.
        ToFourCC('c', 'o', '6', '4');

    public static readonly uint CompositionOffsetType = ByteConverter.
        ToFourCC('c', 't', 't', 's');

    public static readonly uint DataInformationType = ByteConverter.
        ToFourCC('d', 'i', 'n', 'f');

    public static readonly uint DependencyType = ByteConverter.
        ToFourCC('d', 'p', 'n', 'd');

    public static readonly uint DataReferenceType = ByteConverter.
        ToFourCC('d', 'r', 'e', 'f');

    public static readonly uint DrmInitType = ByteConverter.
        ToFourCC('d', 'r', 'm', 'i');

    public static readonly uint DrmSampleEntryType = ByteConverter.
        ToFourCC('d', 'r', 'm', 's');

    public static readonly uint EditType = ByteConverter.
        ToFourCC('e', 'd', 't', 's');

    public static readonly uint EditListType = ByteConverter.
        ToFourCC('e', 'l', 's', 't');

    public static readonly uint AudioSampleEntryType = ByteConverter.
        ToFourCC('e', 'n', 'c', 'a');

    public static readonly uint VideoSampleEntryType = ByteConverter.
        ToFourCC('e', 'n', 'c', 'v');

    public static readonly uint ElementaryStreamType = ByteConverter.
        ToFourCC('e', 's', 'd', 's');

    public static readonly uint FreeSpaceType = ByteConverter.
        ToFourCC('f', 'r', 'e', 'e');

    public static readonly uint OriginalFormatType = ByteConverter.
        ToFourCC('f', 'r', 'm', 'a');

    public static readonly uint FileTypeType = ByteConverter.
        ToFourCC('f', 't', 'y', 'p');

    public static readonly uint GroupIdType = ByteConverter.
        ToFourCC('g', 'r', 'p', 'i');

    public static readonly uint HandlerType = ByteConverter.
        ToFourCC('h', 'd', 'l', 'r');

    public static readonly uint HintTrackReferenceType = ByteConverter.
        ToFourCC('h', 'i', 'n', 't');

    public static readonly uint HintMediaHeaderType = ByteConverter.
        ToFourCC('h', 'm', 'h', 'd');

    public static readonly uint HintInfoType = ByteConverter.
        ToFourCC('h', 'n', 't', 'i');

    public static readonly uint ItunesKeyManagementType = ByteConverter.
        ToFourCC('i', 'K', 'M', 'S');

    public static readonly uint ItunesMetadataListType = ByteConverter.
        ToFourCC('i', 'l', 's', 't');

    public static readonly uint ObjectDescriptorBoxType = ByteConverter.
        ToFourCC('i', 'o', 'd', 's');

    public static readonly uint IpmpInfoType = ByteConverter.
        ToFourCC('i', 'p', 'i', 'r');

    public static readonly uint IpmpType = ByteConverter.
        ToFourCC('i', 'p', 'r', 'o');

    public static readonly uint ItunesSfmType = ByteConverter.
        ToFourCC('i', 'S', 'F', 'M');

    public static readonly uint ItunesSltType = ByteConverter.
        ToFourCC('i', 'S', 'L', 'T');

    public static readonly uint ItunesUserType = ByteConverter.
        ToFourCC('u', 's', 'e', 'r');

    public static readonly uint EightByteDataLengthType = ByteConverter.
        ToFourCC('8', 'b', 'd', 'l');

    public static readonly uint MediaDataType = ByteConverter.
        ToFourCC('m', 'd', 'a', 't');

    public static readonly uint MediaHeaderType = ByteConverter.
        ToFourCC('m', 'd', 'h', 'd');

    public static readonly uint MediaType = ByteConverter.
        ToFourCC('m', 'd', 'i', 'a');

    public static readonly uint MediaDataReferenceInfoType = ByteConverter.
        ToFourCC('m', 'd', 'r', 'i');

    public static readonly uint MovieExtendsHeaderType = ByteConverter.
        ToFourCC('m', 'e', 'h', 'd');

    public static readonly uint MetaType = ByteConverter.
        ToFourCC('m', 'e', 't', 'a');

    public static readonly uint MovieFragmentHeaderType = ByteConverter.
        ToFourCC('m', 'f', 'h', 'd');

    public static readonly uint MovieFragmentRandomAccessType = ByteConverter.
        ToFourCC('m', 'f', 'r', 'a');

    public static readonly uint MovieFragmentRandomAccessOffsetType = ByteConverter.
        ToFourCC('m', 'f', 'r', 'o');

    public static readonly uint MediaInformationType = ByteConverter.
        ToFourCC('m', 'i', 'n', 'f');

    public static readonly uint MovieFragmentType = ByteConverter.
        ToFourCC('m', 'o', 'o', 'f');

    public static readonly uint MovieType = ByteConverter.
        ToFourCC('m', 'o', 'o', 'v');

    public static readonly uint Mp4AudioSampleEntryType = ByteConverter.
        ToFourCC('m', 'p', '4', 'a');

    public static readonly uint Mp4SystemSampleEntryType = ByteConverter.
        ToFourCC('m', 'p', '4', 's');

    public static readonly uint Mp4VideoSampleEntryType = ByteConverter.
        ToFourCC('m', 'p', '4', 'v');

    public static readonly uint TrackReferenceMpodType = ByteConverter.
        ToFourCC('m', 'p', 'o', 'd');

    public static readonly uint MovieExtendsType = ByteConverter.
        ToFourCC('m', 'v', 'e', 'x');

    public static readonly uint MovieHeaderType = ByteConverter.
        ToFourCC('m', 'v', 'h', 'd');

    public static readonly uint NameType = ByteConverter.
        ToFourCC('n', 'a', 'm', 'e');

    public static readonly uint NullMediaHeaderType = ByteConverter.
        ToFourCC('n', 'm', 'h', 'd');

    public static readonly uint OmaDrmAccessUnitFormatType = ByteConverter.
        ToFourCC('o', 'd', 'a', 'f');

    public static readonly uint OmaDrmAudioType = ByteConverter.
        ToFourCC('o', 'd', 'd', 'a');

    public static readonly uint OmaDrmHeadersType = ByteConverter.
        ToFourCC('o', 'd', 'h', 'e');

    public static readonly uint OmaDrmKeyManagementType = ByteConverter.
        ToFourCC('o', 'd', 'k', 'm');

    public static readonly uint OmaDrmType = ByteConverter.
        ToFourCC('o', 'd', 'r', 'm');

    public static readonly uint OmaDrmHeaderType = ByteConverter.
        ToFourCC('o', 'h', 'd', 'r');

    public static readonly uint ProgressiveDownloadInfoType = ByteConverter.
        ToFourCC('p', 'd', 'i', 'n');

    public static readonly uint RtpHintSampleEntryType = ByteConverter.
        ToFourCC('r', 't', 'p', ' ');

    public static readonly uint SchemeInformationType = ByteConverter.
        ToFourCC('s', 'c', 'h', 'i');

    public static readonly uint SchemeTypeType = ByteConverter.
        ToFourCC('s', 'c', 'h', 'm');

    public static readonly uint SdpType = ByteConverter.
        ToFourCC('s', 'd', 'p', ' ');

    public static readonly uint SampleDependencyTypeType = ByteConverter.
        ToFourCC('s', 'd', 't', 'p');

    public static readonly uint ProtectionSchemeInfoType = ByteConverter.
        ToFourCC('s', 'i', 'n', 'f');

    public static readonly uint SkipType = ByteConverter.
        ToFourCC('s', 'k', 'i', 'p');

    public static readonly uint SoundMediaHeaderType = ByteConverter.
        ToFourCC('s', 'm', 'h', 'd');

    public static readonly uint SampleTableType = ByteConverter.
        ToFourCC('s', 't', 'b', 'l');

    public static readonly uint ChunkOffsetType = ByteConverter.
        ToFourCC('s', 't', 'c', 'o');

    public static readonly uint SampleToChunkType = ByteConverter.
        ToFourCC('s', 't', 's', 'c');

    public static readonly uint SampleDescriptionType = ByteConverter.
        ToFourCC('s', 't', 's', 'd');

    public static readonly uint SyncSampleType = ByteConverter.
        ToFourCC('s', 't', 's', 's');

    public static readonly uint SampleSizeType = ByteConverter.
        ToFourCC('s', 't', 's', 'z');

    public static readonly uint TimeToSampleType = ByteConverter.
        ToFourCC('s', 't', 't', 's');

    public static readonly uint SyncType = ByteConverter.
        ToFourCC('s', 'y', 'n', 'c');

    public static readonly uint TrackFragmentHeaderType = ByteConverter.
        ToFourCC('t', 'f', 'h', 'd');

    public static readonly uint TrackFragmentRandomAccessType = ByteConverter.
        ToFourCC('t', 'f', 'r', 'a');

    public static readonly uint RtpTimestampType = ByteConverter.
        ToFourCC('t', 'i', 'm', 's');

    public static readonly uint TrackHeaderType = ByteConverter.
        ToFourCC('t', 'k', 'h', 'd');

    public static readonly uint TimestampOffsetType = ByteConverter.
        ToFourCC('t', 's', 'r', 'o');

    public static readonly uint TrackFragmentType = ByteConverter.
        ToFourCC('t', 'r', 'a', 'f');

    public static readonly uint TrackType = ByteConverter.
        ToFourCC('t', 'r', 'a', 'k');

    public static readonly uint TrackReferenceType = ByteConverter.
        ToFourCC('t', 'r', 'e', 'f');

    public static readonly uint TrackExtendsType = ByteConverter.
        ToFourCC('t', 'r', 'e', 'x');

    public static readonly uint TrackRunType = ByteConverter.
        ToFourCC('t', 'r', 'u', 'n');

    public static readonly uint UserDataType = ByteConverter.
        ToFourCC('u', 'd', 't', 'a');

    public static readonly uint DataEntryUrlType = ByteConverter.
        ToFourCC('u', 'r', 'l', ' ');

    public static readonly uint UuidType = ByteConverter.
        ToFourCC('u', 'u', 'i', 'd');

    public static readonly uint VideoMediaHeaderType = ByteConverter.
        ToFourCC('v', 'm', 'h', 'd');

    public static readonly uint WaveType = ByteConverter.
        ToFourCC('w', 'a', 'v', 'e');

    public static readonly uint WideType = ByteConverter.
        ToFourCC('w', 'i', 'd', 'e');
}
