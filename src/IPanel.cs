/// <summary>
/// A full-screen panel that a scene stacks under its top bar: ShowPanel shows it, and closing it
/// hides it and shows the one below.
/// </summary>
public interface IPanel
{
    void Show();
    void Hide();
}
