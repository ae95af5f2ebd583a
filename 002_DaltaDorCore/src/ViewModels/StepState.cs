namespace DaltaDor.Core.ViewModels
{
    public enum StepState
    {
        New,
        InProgress,
        Paused,
        Finished,
        // The pages name a step that is not started yet Default, the engines New.
        Default = New
    }
}
