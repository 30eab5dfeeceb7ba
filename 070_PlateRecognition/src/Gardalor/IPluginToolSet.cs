// The plate files' older name for the client's tool set: DatabaseCommandProcessor's, and the plate visualiser's and
// menu item's Initialize (091), which their bases (017 PluginVisualiser, 038 ClientMenuItem) take as IPluginClientToolSet.
global using IPluginToolSet = Gardalor.IPluginClientToolSet;
