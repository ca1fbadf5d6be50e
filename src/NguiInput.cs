/// <summary>
/// Set while an NGUI text input has the keyboard; BaseGame.LateUpdate then skips the game's own
/// input hook so typing does not act on the table.
/// </summary>
public static class NguiInput
{
    public static bool inputGUI;
}
