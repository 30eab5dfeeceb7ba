// The namespace that ChannelDescription imports ("using"; the report's statistics control) and that no class of the
// build stands in yet.
namespace GUISDK.Controls.StatisticControl { }
