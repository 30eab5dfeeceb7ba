// The analysis system factory the interactive search workers take (088's InteractiveSearchWorker; 107's
// cross-camera step processor hands its AnalyseFabric to the same worker): one factory under two names.
global using AnalyseSystemFactory = AnalyseFabric;
