// The tests set state the whole process shares (ATLAS_DATA_FILE and the host stand-in's static
// database, the program's settings file), so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
