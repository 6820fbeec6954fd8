using Xunit;

// The engine stand-in and the settings file are one per process: run the tests one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
