using Xunit;

// The model keeps its configuration, time line and logs in singletons, so the tests run one at
// a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
