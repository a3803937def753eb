// The options tests set ORIGIN_AUTH_* variables, which every other test would read too.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
