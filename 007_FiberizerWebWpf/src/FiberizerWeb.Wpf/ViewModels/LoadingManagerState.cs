namespace FiberizerWeb
{
    // What is being loaded: a new load of the same kind cancels the previous one.
    public enum LoadingManagerState
    {
        LoadingFiles,
        LoadingFileBody
    }
}
