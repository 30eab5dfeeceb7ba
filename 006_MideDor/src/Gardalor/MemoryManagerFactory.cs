// MemoryManagerFactory, as the 006 frame assemblers name it (`GetMemoryFactory()`/`GetDefaultProvider()`
// .CreateBytesMemoryManager(...)), is 003's PluginHostHolder (Host, the plug-in host factory that makes the byte
// memory managers); the two getters are added there.
global using MemoryManagerFactory = PluginHostHolder;
