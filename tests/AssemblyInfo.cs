using Xunit;

// The configuration sources, the Unity container and the thread culture are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
