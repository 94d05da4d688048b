// Feature flags and the logger are process-wide; the tests that touch them must not overlap.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
