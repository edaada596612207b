// The game keeps per-process state in static systems (as one game runs at a time), so tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
