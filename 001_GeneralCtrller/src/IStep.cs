/// <summary>
/// Contract for a step that can be driven, reports its trigger and active state, and shows an
/// inactive error.
/// </summary>
public interface IStep
{
    void DriveStep();
    bool TrigerIsActive { get; }
    bool IsActive { get; }
    void ShowUnactiveError();
}
