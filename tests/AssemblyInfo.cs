using Xunit;

// The matchers are process-wide singletons on one broker and one database, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
