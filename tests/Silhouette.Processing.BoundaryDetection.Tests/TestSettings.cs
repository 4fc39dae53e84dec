using Xunit;

// ONNX Runtime's native sessions and the image code share the process: the classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
