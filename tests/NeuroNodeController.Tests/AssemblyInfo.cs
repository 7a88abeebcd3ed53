using Xunit;

// The tests share Settings.Default and the one simulated NeuroNode.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
