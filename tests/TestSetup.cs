using Xunit;

// The libraries keep shared instances (the database controller, application settings): run the tests one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
