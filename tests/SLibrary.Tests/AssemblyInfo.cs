// The jobs share working files in the template folder, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
