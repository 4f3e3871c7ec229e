using Xunit;

// The parts keep static state (logger, Excel application, registry) and show forms on the test thread:
// the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
