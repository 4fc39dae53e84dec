using Xunit;

// Windows Forms under Mono is set up once per process and is not safe to start from several threads at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
