// The program keeps its state in statics (GlobalVar, IProcess.dicGlobalVars), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
