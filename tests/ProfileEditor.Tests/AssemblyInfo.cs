using Xunit;

// The tests share the event hub, the seeds and the device stand-in folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
