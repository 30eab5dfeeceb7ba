/// <summary>
/// Configures request processing by adding FrameCategory to the processing builder, registering
/// PayloadHandler as the IChannelSource and giving the scope the default fragment catalog.
/// </summary>
public class DefaultFrameVisitor : FrameVisitorBase
{
    public override void VisitFrame(ProcessingBuilder builder, RequestScope scope)
    {
        builder.Add<FrameCategory>();
    }

    public override void VisitRequest(ChannelBuilder builder, RequestScope scope)
    {
        builder.Register<IChannelSource, PayloadHandler>();
    }

    public override void VisitScope(ScopeBuilder builder, RequestScope scope)
    {
        builder.SetFragments(FragmentCatalog.GetDefault());
    }
}
