using Xunit;

// The simulated loggers are set by an environment variable, so tests that start a manager run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
