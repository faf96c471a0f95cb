// The tests share the host stand-in's store file and the program's settings file, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
