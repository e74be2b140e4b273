using Xunit;

// Several tests set process-wide state (HOME, the server settings, CatalogTerms): run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
